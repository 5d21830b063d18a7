using System.Text.Json;
using MessagePack;
using Torridor.Data.Model;
using Torridor.Data.Querying;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A widget a plugin contributes.  The server reads <see cref="Context"/> to validate a
/// binding and <see cref="Width"/>/<see cref="Height"/> to lay a card out; everything it
/// draws is the widget's own to interpret, from an optional typed JSON document it
/// persists and hands back.
/// </summary>
[MessagePackObject]
public sealed record WidgetDeclaration
{
    /// <summary>
    /// Key indices fix the MessagePack wire layout; new members need fresh indices.
    /// </summary>
    [Key(0)]
    public required string Key { get; init; }

    [Key(1)]
    public required string Name { get; init; }

    [Key(2)]
    public required Guid Id { get; init; }

    /// <summary>An svg body; the client rasterizes and adds the palette accent.</summary>
    [Key(3)]
    public string? Icon { get; init; }

    /// <summary>
    /// Defaults to a field binding, so a declaration that sets no context is matched only by
    /// Fits(IField).
    /// </summary>
    [Key(4)]
    public WidgetContext Context { get; init; } = WidgetContext.Field;

    /// <summary>Grid cells; a card's height stretches along its section's content.</summary>
    [Key(5)]
    public int Width { get; init; } = 1;

    [Key(6)]
    public int Height { get; init; } = 1;

    /// <summary>The field type keys a Field card takes; the first is its new-card default.</summary>
    [Key(7)]
    public string[] SupportedFieldTypes { get; init; } = Array.Empty<string>();

    [Key(8)]
    public ReferenceSupport[] SupportedReferenceTypes { get; init; } = Array.Empty<ReferenceSupport>();

    /// <summary>
    /// A field card's forms, as field keys or containing object keys (subtypes inherit).  Empty is
    /// every form, which is what a declaration probing a lambda without a receiver gets, since it
    /// can't know which form the lambda reads through.
    /// </summary>
    [Key(9)]
    public string[] AppliesTo { get; init; } = Array.Empty<string>();

    [Key(10)]
    public bool Growable { get; init; }

    /// <summary>
    /// True when the widget lets a field's name section stand empty instead of drawing the
    /// label with no widget; a widget without it is handed the label along with its space.
    /// </summary>
    [Key(11)]
    public bool DrawsOwnLabel { get; init; }

    /// <summary>The wire type's JSON schema, applied to the declaration's key and keys below it.</summary>
    [Key(12)]
    public string? DataSchema { get; init; }

    /// <summary>
    /// Not serialized; the client receives only DataSchema, so both are set together in WithData.
    /// </summary>
    [IgnoreMember]
    public IJsonShape? Data { get; init; }

    /// <summary>
    /// Attaches <typeparamref name="T"/> as the wire type: reads coerce every malformation
    /// to the type's own default, and the client gets the same schema via <see cref="DataSchema"/>.
    /// Pass <paramref name="queryJson"/> for ported query types, whose numbers are strings.
    /// </summary>
    public WidgetDeclaration WithData<T>(bool queryJson = false)
    {
        // Both Data and DataSchema use these options, so what the server reads and what the client
        // validates agree.
        var options = queryJson ? QueryJson.Options : CompactJson.Options;

        return this with
        {
            Data = new TypedJsonShape(typeof(T), options),
            DataSchema = JsonSchemas.For(typeof(T), options).ToJsonString()
        };
    }

    /// <summary>
    /// Qualifies <see cref="Key"/> under its model, and <see cref="SupportedFieldTypes"/> and
    /// <see cref="AppliesTo"/> (whose references contributors write unqualified), seals the
    /// declaration against every other model.
    /// </summary>
    public WidgetDeclaration Qualified(string modelKey)
        => this with
        {
            Key = QualifiedName.Qualify(Key, modelKey),
            SupportedFieldTypes = SupportedFieldTypes.Select(x => QualifiedName.Qualify(x, modelKey)).ToArray(),
            AppliesTo = AppliesTo.Select(x => QualifiedName.Qualify(x, modelKey)).ToArray()
        };

    /// <summary>
    /// Compared by the field type's full key, so SupportedFieldTypes must already be qualified.
    /// </summary>
    public bool Supports(FieldType fieldType)
        => SupportedFieldTypes.Contains(fieldType.FullKey);

    /// <summary>
    /// Any reference kind other than Multiple counts as singular.
    /// </summary>
    public bool Supports(RefType refType)
        => SupportedReferenceTypes.Contains(refType == RefType.Multiple
            ? ReferenceSupport.Multiple
            : ReferenceSupport.Singular);

    /// <summary>
    /// AppliesTo is matched against the field's full key, so it must go through Qualified first.
    /// </summary>
    public bool Fits(IField field)
        => Context == WidgetContext.Field
           && (field is FieldDefinition fieldDef ? Supports(fieldDef.FieldType)
               : field is ReferenceField refField && Supports(refField.RefType))
           && (AppliesTo.Length == 0 || AppliesTo.Contains(field.FullKey));

    /// <summary>
    /// True for any object based widget when the contributor listed no forms, or when its form
    /// list reaches this entity through inheritance.
    /// </summary>
    public bool Fits(EntityDefinition entity)
        => Context == WidgetContext.None
           || (Context == WidgetContext.Object
               && (AppliesTo.Length == 0
                   || AppliesTo.Any(key => entity.Model.Collection.GetByKey<EntityDefinition>(key) is { } form
                       && entity.IsSubtypeOf(form))));

    /// <summary>True when the widget isn't bound to any definition.</summary>
    public bool Fits() => Context == WidgetContext.None;
}
