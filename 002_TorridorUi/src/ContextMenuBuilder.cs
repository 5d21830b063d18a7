using RalnoNia;

namespace Torridor.Ui;

/// <summary>
/// Defines context menu entries. If not overridden, entries belong to the newest common default group, in order of
/// creation. Use <see cref="Add(ContextMenuEntry)"/> with a custom <see cref="ContextMenuEntry.Group"/> to add an entry
/// to a specific group.
/// </summary>
public sealed class ContextMenuBuilder
{
  /// <summary>If set to true, the client must wait for server responses before it can build the context menu.</summary>
  internal bool AsksServer { get; private set; }
  /// <summary>
  /// Kept in insertion order; Build relies on it for section order among equal Order values.
  /// </summary>
  private readonly List<ContextMenuEntry> entries = [];
  private int anonymousSection;
  /// <summary>
  /// Anonymous sections have no key and use the separator count as Order, so the first is 0 and
  /// equals DefaultGroup.
  /// </summary>
  private Group CurrentSection => new(null, anonymousSection);

  /// <summary>The arguments forwarded to a new <see cref="ContextMenuEntry"/>.</summary>
  public ContextMenuBuilder Add(
    string title,
    string icon,
    Action execute,
    Shortcut shortcut = default,
    PgColor? color = null,
    Group? group = null,
    DrawContextMenuEntry? draw = null
  ) =>
    Add(
      new ContextMenuEntry
      {
        Title = title,
        Icon = icon,
        Execute = execute,
        Shortcut = shortcut,
        Color = color,
        Group = group,
        Draw = draw,
      }
    );

  /// <summary>An entry without a glyph; <paramref name="drawIcon"/>, when given, draws beside its title.</summary>
  public ContextMenuBuilder Add(string title, Action onClick, DrawContextMenuEntry? drawIcon = null) =>
    Add(new ContextMenuEntry { Title = title, Icon = Icons.None, Execute = onClick, Draw = drawIcon });

  /// <summary>Adds a (root) context menu entry to the <see cref="CurrentSection"/>.</summary>
  public ContextMenuBuilder Add(ContextMenuEntry entry)
  {
    // Only fills in a missing group; an explicit group is kept even after later Separator calls.
    entry.Group ??= CurrentSection;
    entries.Add(entry);
    return this;
  }

  /// <summary>The arguments forwarded to a new disabled <see cref="ContextMenuEntry"/>.</summary>
  public ContextMenuBuilder AddDisabled(
    string title,
    string icon,
    string reason,
    Shortcut shortcut = default,
    Group? group = null
  ) =>
    Add(
      new ContextMenuEntry
      {
        Title = title,
        Icon = icon,
        Execute = () => { },
        Disabled = true,
        DisabledReason = reason,
        Shortcut = shortcut,
        Group = group,
      }
    );

  /// <summary>
  /// Enter a new section of the menu. If you don't explicitly set the group of an added <see
  /// cref="ContextMenuEntry"/>, the latest section is assumed.
  /// </summary>
  /// <remarks>
  /// Current implementation is a group, meaning context-menu entries are rendered in a row when nested. This can
  /// change in the future.
  /// </remarks>
  public ContextMenuBuilder Separator()
  {
    // Entries added afterwards get a section with Order one higher, sorting after earlier
    // anonymous sections.
    anonymousSection++;
    return this;
  }

  /// <param name="objIds">
  /// Must be the exact same objects on the client as well
  /// since commands are both asked from the server and generated on the client.
  /// </param>
  public ContextMenuBuilder ObjectCommands(
    CommandContext context,
    params Guid[] objIds
  )
  {
    // Asked before gathering so server answers can arrive while the client builds its own entries.
    Torridor.Ui.Host.ClientData.AskCommandAvailability(objIds);
    AsksServer = true;
    foreach (var entry in Torridor.Ui.Host.ClientData.GetObjectContextCommands(context, objIds))
    {
      Add(entry);
    }

    return this;
  }

  public ContextMenuBuilder ListCommands(
    CommandContext context,
    Torridor.BaseModel.Entities.RootEntity owner,
    Torridor.Data.Model.ReferenceField field
  )
  {
    foreach (var entry in Torridor.Ui.Host.ClientData.GetListContextCommands(context, owner, field))
    {
      Add(entry);
    }

    return this;
  }

  /// <summary>
  /// Groups entries by section, sorts sections and entries by Order, and inserts a separator
  /// between non-empty sections. Returns an empty array when nothing was added.
  /// </summary>
  public ContextMenuEntry[] Build()
  {
    var section = new List<Group>();
    var sectionEntries = new Dictionary<Group, List<ContextMenuEntry>>();
    foreach (var entry in entries)
    {
      // Defensive: Add always sets a group, so this fallback only matters for entries stored
      // otherwise.
      var sectionKey = entry.Group ?? Group.DefaultGroup;
      if (!sectionEntries.TryGetValue(sectionKey, out var list))
      {
        list = [];
        sectionEntries.Add(sectionKey, list);
        // Records first appearance so OrderBy, which is stable, keeps creation order for sections
        // with equal Order.
        section.Add(sectionKey);
      }

      list.Add(entry);
    }

    var merged = new List<ContextMenuEntry>();
    foreach (var sectionKey in section.OrderBy(x => x.Order))
    {
      // No leading separator before the first section, and none trailing after the last.
      if (merged.Count > 0)
      {
        merged.Add(
          new ContextMenuEntry
          {
            Title = "",
            Execute = () => { },
            IsSeparator = true,
          }
        );
      }

      // Stable sort: entries with equal Order keep the order they were added in.
      foreach (var entry in sectionEntries[sectionKey].OrderBy(x => x.Order))
      {
        merged.Add(entry);
      }
    }

    return merged.ToArray();
  }
}
