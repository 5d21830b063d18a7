using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.Model;
using RalnoNia;
using Torridor.Data.PluginInterfaces;

using Torridor.Ui.ObjectViews;

namespace Torridor.Ui;

/// <summary>A command that runs on its own, without objects: from the palette, a shortcut or a button.</summary>
public interface ICommand
{
    string GetTitle();
    /// <summary>The name of the command's icon (<see cref="Icons.GlyphFromName"/>), if it has one.</summary>
    string? IconName { get; }
    /// <summary>The icon's glyph.</summary>
    string? Icon => Icons.GlyphFromName(IconName);
    Task Execute();
}

/// <summary>A command on one or more objects of the entity type <typeparamref name="T"/>, offered in their context menu.</summary>
public interface IContextCommand<T> where T : struct, ITransactionObject
{
    string GetTitle();
    string? IconName => null;
    /// <summary>Whether an answer of <see cref="IsAvailable"/> for one object may be kept until the data changes.</summary>
    bool CacheableAvailability => true;
    Availability IsAvailable(T[] objs, CommandContext context);
    Task Execute(T[] objs, CommandContext context);
}

/// <summary>A command on a list: the objects <paramref name="owner"/> holds in a reference field to <typeparamref name="T"/>.</summary>
public interface IListCommand<T> where T : struct, ITransactionObject
{
    string GetTitle();
    string? IconName { get; }
    Availability IsAvailable(RootEntity owner, ReferenceField field);
    Task Execute(RootEntity owner, ReferenceField field, CommandContext context);
}

/// <summary>Gives the menu entries of a list that depend on the list itself (one per creatable type, say).</summary>
public interface IListCommandProvider
{
    IEnumerable<ContextMenuEntry> GetEntries(RootEntity owner, ReferenceField field, CommandContext context);
}

/// <summary>A registered context command, typed to the root entity: what the registry lists and runs.</summary>
public sealed class ContextCommand
{
    public required string Key { get; init; }
    /// <summary>The entity type the command applies to (and its subtypes).</summary>
    public required Guid TypId { get; init; }
    public required Func<string> Title { get; init; }
    public string? Icon { get; init; }
    public required Func<RootEntity[], CommandContext, Availability> IsAvailable { get; init; }
    public required Func<RootEntity[], CommandContext, Task> Execute { get; init; }
    public bool CacheableAvailability { get; init; } = true;
    /// <summary>The key of the submenu the command sits in, or null for the top level.</summary>
    public string? Parent { get; init; }
    public Group Group { get; init; }
    public float Order { get; init; }
}

/// <summary>A registered list command, typed to the root entity.</summary>
public sealed class ListCommand
{
    public required string Key { get; init; }
    /// <summary>The entity type of the listed objects the command applies to.</summary>
    public required Guid TypId { get; init; }
    public required Func<string> Title { get; init; }
    public string? Icon { get; init; }
    public required Func<RootEntity, ReferenceField, Availability> IsAvailable { get; init; }
    public required Func<RootEntity, ReferenceField, CommandContext, Task> Execute { get; init; }
    public Group Group { get; init; }
    public float Order { get; init; }
}

/// <summary>The list an object is shown in: the owner and the reference field that holds it.</summary>
public readonly record struct ReferenceList(Guid OwnerId, ReferenceField Field);

/// <summary>Where a command runs from, and how it can reach back into the view that offered it.</summary>
public sealed record CommandContext
{
    /// <summary>No list, no pins, no view to call back.</summary>
    public static readonly CommandContext Default = new();

    /// <summary>The list the objects were picked in, if any.</summary>
    public ReferenceList? InList { get; init; }
    /// <summary>The setting that holds the pinned commands of the place the menu opened in.</summary>
    public SettingKey<string[]>? Pins { get; init; }
    /// <summary>Starts an inline edit in the view, if the view offers one.</summary>
    public Action<InlineEdit>? OnInlineEdit { get; init; }
    /// <summary>Called with an object a command created in the view's list.</summary>
    public Action<RootEntity>? OnCreated { get; init; }

    /// <summary>Asks the view to edit <paramref name="fldId"/> of <paramref name="obj"/> where it stands; <paramref name="onCancel"/> runs if the edit is cancelled.</summary>
    public void RequestInlineEdit(RootEntity obj, Guid fldId, Action onCancel) =>
        OnInlineEdit?.Invoke(new InlineEdit { ObjId = obj.ObjId, FldId = fldId, OnCancel = onCancel });
}

/// <summary>Draws a context-menu entry's row in place of the default icon, title and shortcut.</summary>
public delegate void DrawContextMenuEntry(Gui gui, LayoutNode before, LayoutNode after, bool hovered);

/// <summary>One row of a context menu: a command, a submenu (<see cref="Children"/>) or a separator.</summary>
public struct ContextMenuEntry
{
    public string Title;
    /// <summary>The icon's glyph.</summary>
    public string? Icon;
    public Action Execute;
    public Shortcut Shortcut;
    public PgColor? Color;
    /// <summary>The section the entry sorts into; a builder fills in its current section when unset.</summary>
    public Group? Group;
    public float Order;
    public DrawContextMenuEntry? Draw;
    public bool Disabled;
    public string? DisabledReason;
    /// <summary>The key of the command the entry runs, so it can be pinned.</summary>
    public string? CommandKey;
    /// <summary>The pins the entry's command can be pinned to.</summary>
    public SettingKey<string[]>? Pins;
    public ContextMenuEntry[]? Children;
    public bool IsSeparator;
}
