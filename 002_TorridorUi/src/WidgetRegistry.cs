using RalnoNia;
using Torridor.Data;
using Torridor.Data.Localization;
using System.Diagnostics.CodeAnalysis;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui.Host;

namespace Torridor.Ui;

/// <summary>
/// Everything the host knows about a widget at runtime — its shape plus the
/// Gui callbacks the host invokes. The shape lives in the PluginInterfaces
/// declaration; the callbacks live here so that project stays Gui-free.
/// </summary>
public sealed record WidgetDefinition
{
    public required WidgetDeclaration Declaration { get; init; }

    /// <summary>The declared label, falling back to the declared name.</summary>
    public string Label =>
        Loc.Named(Declaration.Key.AsSpan(..Math.Max(0, Declaration.Key.IndexOf("::", StringComparison.Ordinal))),
            Declaration.Name);

    /// <summary>
    /// The preferred size comes straight from the declared width and height.
    /// </summary>
    public LayoutSize PreferredSize => new(Declaration.Width, Declaration.Height);

    public required Func<WidgetSetup, IWidget> Create { get; init; }

    public DrawDataOptions DrawDataOptions { get; init; } =
        (Gui gui, IField field, ref string data, bool readOnly) => false;
}

/// <summary>
/// The runtime UI record for one widget: the shared declaration (found by key)
/// plus its show callback and data-options editor. Its Gui code lives in the UI
/// (host) project. Mirrors <see cref="FieldTypeUiDefinition"/>.
/// </summary>
public sealed record WidgetUiDefinition
{
    public required string Key { get; init; }

    public required Func<WidgetSetup, IWidget> Create { get; init; }

    public DrawDataOptions DrawDataOptions { get; init; } =
        (Gui gui, IField field, ref string data, bool readOnly) => false;
}

/// <summary>
/// The runtime UI record for one built-in field type: its display/editor bundle
/// (an <see cref="IFieldTypeUi"/>) plus the widget it renders with by default.
/// The widget is named by a <c>subfolder::name</c> key (resolved against the
/// <see cref="WidgetRegistry"/> at startup), and <see cref="FieldTypeUiDefinition"/> is
/// the source-generated runtime analogue of <c>FieldTypeDeclaration</c> — it
/// ties a stable field-type key to that widget and to its UI behaviour.
/// </summary>
public sealed record FieldTypeUiDefinition
{
    public required string FieldTypeKey { get; init; }

    /// <summary>
    /// The widget this field type renders with by default — overridable per
    /// column via <c>FieldDefinition.ControlOverride</c>.
    /// </summary>
    public required WidgetRef DefaultWidget { get; init; }

    public required IFieldTypeUi Ui { get; init; }
}

/// <summary>
/// Maps a field to the widget that renders it: a field's default widget unless
/// its control override names another, resolving whichever widget those
/// coordinates name. Every defined widget is bound to itself at startup, so a
/// key that resolves to a widget nothing defines never keys a dictionary and
/// falls into <c>Unavailable</c> — an explicit placeholder the host draws in-place.
///
/// Fields are declared by (plugin, name) and bound to an index when the
/// workbook loads (see <c>WidgetId</c>) — so match on those coordinates,
/// never on the index.
/// </summary>
public sealed class WidgetRegistry
{
    private readonly Dictionary<string, WidgetDefinition> _byKey = new(StringComparer.Ordinal);
    private readonly Dictionary<Guid, WidgetDefinition> _byId = [];
    private readonly Dictionary<string, FieldTypeUiDefinition> _fieldTypeUis = new(StringComparer.Ordinal);

    // One shared placeholder per key, cached so a missing widget draws one
    // UnavailableWidget for that key rather than a fresh allocation per call.
    private readonly Dictionary<string, WidgetDefinition> _unavailable = new(StringComparer.Ordinal);

    /// <summary>Fallback a field type with no registered UI draws with, so every field is always visible.</summary>
    private static readonly FieldTypeUiDefinition NoFieldTypeUi = new()
    {
        FieldTypeKey = "",
        DefaultWidget = default,
        Ui = new NoUi(),
    };

    internal WidgetRegistry(IReadOnlyList<WidgetDeclaration> declarations, IEnumerable<WidgetUiDefinition> widgetUis,
        IEnumerable<FieldTypeUiDefinition> fieldTypeUis)
    {
        // Build each widget's definition from its declaration (the single source of
        // truth for shape) plus its UI callbacks, rejecting a key that was
        // given a UI record twice (boot-time duplicate check).
        Dictionary<string, WidgetDeclaration> declared = new(StringComparer.Ordinal);
        // TryAdd keeps the first declaration of a duplicated key and silently skips later ones.
        foreach (WidgetDeclaration d in declarations) declared.TryAdd(d.Key, d);

        foreach (WidgetUiDefinition ui in widgetUis)
        {
            // A UI record needs a declaration, but a declaration without a UI is allowed and
            // simply never becomes a defined widget.
            if (!declared.TryGetValue(ui.Key, out WidgetDeclaration declaration))
                throw new InvalidOperationException($"Widget '{ui.Key}' has a UI but no declaration in shared code (RegisterWidget).");
            WidgetDefinition defn = new()
            {
                Declaration = declaration,
                Create = ui.Create,
                DrawDataOptions = ui.DrawDataOptions,
            };
            if (!_byKey.TryAdd(defn.Declaration.Key, defn))
                throw new InvalidOperationException($"Widget '{defn.Declaration.Key}' has its UI registered twice.");
            // Two keys sharing one id are rejected too, so lookups by id and by key always agree.
            if (!_byId.TryAdd(defn.Declaration.Id, defn))
                throw new InvalidOperationException($"Widget '{defn.Declaration.Key}' has the id of '{_byId[defn.Declaration.Id].Declaration.Key}'.");
        }

        // Field-type UIs are keyed by the field type's full key, which is also what
        // FieldTypeUiDefinition looks up.
        foreach (FieldTypeUiDefinition fieldTypeUi in fieldTypeUis)
            if (!_fieldTypeUis.TryAdd(fieldTypeUi.FieldTypeKey, fieldTypeUi))
                throw new InvalidOperationException($"Field type '{fieldTypeUi.FieldTypeKey}' has its UI registered twice.");
    }

    public static readonly WidgetRef PickerAso = WidgetRef.Create("BaseModel", "PickerAso");
    public static readonly WidgetRef GridAso = WidgetRef.Create("BaseModel", "GridAso");
    /// <summary>Every defined widget.</summary>
    public IEnumerable<WidgetDefinition> All => _byKey.Values;

    /// <summary>
    /// Unlike the WidgetRef overload, this returns null for an unknown id rather than a
    /// placeholder.
    /// </summary>
    public WidgetDefinition? Get(Guid id) => _byId.GetValueOrDefault(id);

    /// <summary>
    /// A missing key never returns null here; it always yields the cached placeholder for that key.
    /// </summary>
    public WidgetDefinition Get(WidgetRef widget) =>
        _byKey.TryGetValue(widget.Key, out WidgetDefinition? def) ? def : Unavailable(widget.Key);

    /// <summary>The display/editor bundle registered for a field type, or a harmless null-object fallback if it has none.</summary>
    public IFieldTypeUi FieldTypeUi(FieldType fieldType) => FieldTypeUiDefinition(fieldType).Ui;

    public WidgetRef DefaultWidget(FieldType fieldType) => FieldTypeUiDefinition(fieldType).DefaultWidget;

    /// <summary>The ref a field renders with when it carries no <see cref="IField.ControlOverride"/>: its field type's <see cref="DefaultWidget"/>, else a fixed association widget.</summary>
    public WidgetRef DefaultFor(IField field) => field switch
    {
        FieldDefinition f => DefaultWidget(f.FieldType),
        // Reference columns have no declared FieldType (DefaultFieldType = Default), so
        // DefaultFieldType() would hit the Assert(false) and reference columns would vanish.
        ReferenceField { RefType: RefType.Multiple } => GridAso,
        _ => PickerAso,
    };

    /// <summary>
    /// Resolves a field's widget and data: its own <see cref="IField.ControlOverride"/>
    /// when set, else its <see cref="DefaultFor">default</see>. A widget that no
    /// longer fits the column is returned as <see cref="Unavailable"/>, which
    /// reports why in-place.
    /// </summary>
    public (WidgetDefinition Ui, string? data) For(IField field)
    {
        (WidgetRef widget, string? data) = field.ControlOverride is { } over
            ? (over.Ref, over.Data)
            : (DefaultFor(field), null);

        WidgetDefinition def = Get(widget);

        // A widget that exists but no longer fits the field is swapped for the placeholder, while
        // the override's data is still passed through.
        return (def.Declaration.Fits(field) ? def : Unavailable(widget.Key), data);
    }

    /// <summary>
    /// A field type with no registered UI gets the shared NoFieldTypeUi, whose default widget is
    /// the default WidgetRef.
    /// </summary>
    private FieldTypeUiDefinition FieldTypeUiDefinition(FieldType fieldType) =>
        _fieldTypeUis.GetValueOrDefault(fieldType.FullKey) ?? NoFieldTypeUi;

    /// <summary>
    /// Placeholders are built once per key and reused, so repeated lookups of the same missing key
    /// return the same instance.
    /// </summary>
    private WidgetDefinition Unavailable(string fullKey)
    {
        if (!_unavailable.TryGetValue(fullKey, out WidgetDefinition? def))
        {
            def = new WidgetDefinition
            {
                Declaration = new WidgetDeclaration { Key = fullKey, Id = Guid.Empty, Name = "Unavailable" },
                Create = _ => new UnavailableWidget(fullKey),
            };
            _unavailable[fullKey] = def;
        }

        return def;
    }

    private sealed class NoUi : IFieldTypeUi;
}
