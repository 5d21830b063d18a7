/*
 * A MessagePack record describing a widget: required key, name and Guid, plus optional icon, size,
 * type lists, flags and a schema string, under integer keys 0 to 12.
 */
using Torridor.Data.Model;

namespace Torridor.Data.PluginInterfaces;

[MessagePack.MessagePackObject]
public class WidgetDeclaration
{
    [MessagePack.Key(0)]
    public required string Key;
    [MessagePack.Key(1)]
    public required string Name;
    [MessagePack.Key(2)]
    public required Guid Id;
    [MessagePack.Key(3)]
    public string? Icon;
    [MessagePack.Key(4)]
    public WidgetContext Context;
    [MessagePack.Key(5)]
    public int Width;
    [MessagePack.Key(6)]
    public int Height;
    [MessagePack.Key(7)]
    public string[] SupportedFieldTypes;
    [MessagePack.Key(8)]
    public ReferenceSupport[] SupportedReferenceTypes;
    [MessagePack.Key(9)]
    public string[] AppliesTo;
    [MessagePack.Key(10)]
    public bool Growable;
    [MessagePack.Key(11)]
    public bool DrawsOwnLabel;

    /// <summary>
    /// Integer keys set each field's position in the serialized array, so renumbering a key breaks
    /// reading data written earlier.
    /// </summary>
    [MessagePack.Key(12)]
    public string? DataSchema;
}
