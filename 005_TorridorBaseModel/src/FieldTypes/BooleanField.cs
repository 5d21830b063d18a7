/*
 * Stores a boolean field as a single byte and treats a missing value as false in strings,
 * comparisons, filters and index keys. Read is the one place where bytes become a bool. Only the
 * JSON output tells unset (null) apart from false. Match and SearchIndex use the same 0/1 mapping,
 * so filtering and index search agree on which objects a filter finds.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes;

/// <summary>A boolean as one byte per value; an unset field counts as false.</summary>
class BooleanField : IFieldType, IIndexedFieldType, ISearchableFieldType
{
    /// <summary>
    /// The setter expression is null, so no setter code is supplied for the generated property.
    /// </summary>
    public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly) =>
        FieldType.GenerateSimpleProperty(builder, readOnly, "bool", propertyName,
            "DbSession.GetBooleanFldValue(ObjId, Fields." + propertyName + ")", null);

    public string ConvertToString(ReadOnlySpan<byte> value) => Read(value).ToString();

    public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
    {
        if (value.Length == 0) { writer.WriteNullValue(); return; }
        writer.WriteBooleanValue(Read(value));
    }

    public byte[] ReadJson(JsonElement value, ModelCollection model) =>
        value.ValueKind is JsonValueKind.True or JsonValueKind.False ? FieldJson.Bytes(value.GetBoolean()) : [];

    public JsonObject ValueSchema(ModelCollection model) => new(){ ["type"] = "boolean" };

    /// <summary>
    /// false sorts before true, and unset values sort together with false.
    /// </summary>
    public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => Read(a).CompareTo(Read(b));

    public ISearchFilter CreateDefaultFilter() => new BooleanSearchFilter();
    public Type FilterType => typeof(BooleanSearchFilter);
    public bool Match(ISearchFilter filter, ReadOnlySpan<byte> value) => Read(value) == ((BooleanSearchFilter)filter).Value;

    public void GetIndexKeys(ReadOnlySpan<byte> value, FieldIndexKeys keys)
    {
        // Unset values get key 0 and so are indexed, and found, as false.
        byte key = (byte)(Read(value) ? 1 : 0);
        keys.Add(new ReadOnlySpan<byte>(ref key));
    }

    public bool CanSearchIndex(object filter) => true;
    public bool SearchIndex(object filter, FieldIndexReader index, Func<Guid, bool> addResult)
    {
        byte key = (byte)(((BooleanSearchFilter)filter).Value ? 1 : 0);
        return index.Exact(new ReadOnlySpan<byte>(ref key), addResult);
    }

    bool Read(ReadOnlySpan<byte> value) => value.Length == 0 ? false : MemoryMarshal.Read<bool>(value);
}
