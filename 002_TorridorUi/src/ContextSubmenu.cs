namespace Torridor.Ui;

/// <summary>A context menu submenu group. Created during client-side command gathering. Contains its own entries.</summary>
/// <param name="Key">A unique key to identify the submenu (menu entry) for GPU control ids.</param>
/// <param name="Title">Used only for nested submenus</param>
public readonly record struct ContextSubmenu(
  string Key,
  Func<string> Title,
  string? Icon,
  Group Group,
  float Order
);
