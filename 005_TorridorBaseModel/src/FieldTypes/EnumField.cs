/*
 * Stores a choice among fixed options as a 16-byte guid. The options come from a JSON parameter
 * given when the field is built. JSON shows each option by its key (or its guid when it has none)
 * and accepts either key or guid back. Sorting follows the order the options are declared in.
 * Search filters hold resolved option guids, and an empty filter matches everything. Code
 * generation emits a typed struct wrapping the guid, with a static member for each keyed option.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;

namespace Torridor.BaseModel.FieldTypes;

internal class EnumField : IFieldType, ISearchableFieldType, IOptionsFieldType
{
    private Parameter _parameter;

    public Type FilterType { get; } = typeof(EnumSearchFilter);

    /// <summary>
    /// IncludeFields is needed because Parameter.Options is a public field, and System.Text.Json
    /// skips fields by default.
    /// </summary>
    static readonly JsonSerializerOptions ParameterJsonOptions = new() { IncludeFields = true };

    public class Parameter
    {
        public required FieldOption[] Options;
    }

    public EnumField()
    {
        _parameter = new Parameter { Options = [] };
    }

    public EnumField(string param)
    {
        // The text is expected in the same shape SerializeOptions writes, an object with an
        // "Options" array.
        _parameter = JsonSerializer.Deserialize<Parameter>(param, ParameterJsonOptions)!;
    }

    /// <summary>
    /// Wraps the option array as an ImmutableArray without copying it.
    /// </summary>
    public ImmutableArray<FieldOption> Options => ImmutableCollectionsMarshal.AsImmutableArray(_parameter.Options);

    internal static string SerializeOptions(FieldOption[] options) =>
        JsonSerializer.Serialize(new Parameter { Options = options }, ParameterJsonOptions);

    public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly)
    {
        // The generated value type is named after the property: a property "Status" gets a struct
        // "StatusEnum" wrapping the option guid.
        string typeName = propertyName + "Enum";
        FieldType.GenerateSimpleProperty(
            builder,
            readOnly,
            typeName,
            propertyName,
            $"new {typeName}(DbSession.GetEnumFldValue(ObjId, Fields.{propertyName}))",
            $"DbSession.SetEnumFldValue(ObjId, Fields.{propertyName}, value.Id)"
        );
        builder.AppendLine();
        builder.AppendLine($"public struct {typeName}(Guid id) : IEquatable<{typeName}>");
        builder.AppendLine("{");
        builder.AddIndent();
        builder.AppendLine("public Guid Id = id;");
        builder.AppendLine();
        // Generated equality compares only the guid, matching the way Equal compares stored
        // values.
        builder.AppendLine($"public static bool operator ==({typeName} a, {typeName} b) => a.Id == b.Id;");
        builder.AppendLine($"public static bool operator !=({typeName} a, {typeName} b) => a.Id != b.Id;");
        builder.AppendLine($"public bool Equals({typeName} other) => this == other;");
        builder.AppendLine(
            $"public override bool Equals(object? obj) => obj is {typeName} other && Equals(other);"
        );
        builder.AppendLine("public override int GetHashCode() => Id.GetHashCode();");

        // Each keyed option gets a static field carrying its exact id
        if (_parameter.Options.Length != 0)
            builder.AppendLine();
        foreach (FieldOption opt in _parameter.Options)
        {
            // Options without a key get no static member, because there is no name to give it.
            if (string.IsNullOrEmpty(opt.Key))
                continue;
            // The guid is emitted as its ToByteArray bytes, and the Guid byte constructor in the
            // generated code reads them back in the same layout, so the generated id equals
            // opt.Id.
            string guidLiteral = string.Join(", ", opt.Id.ToByteArray());
            builder.AppendLine($"///{opt.Id}");
            builder.AppendLine(
                $"public static readonly {typeName} {opt.Key} = new(new Guid([{guidLiteral}]));"
            );
        }

        builder.RemoveIndent();
        builder.AppendLine("}");
    }

    public string ConvertToString(ReadOnlySpan<byte> value)
    {
        if (value.Length == 0)
        {
            return "";
        }
        // Both an empty value and an id that matches no option give "", unlike WriteJson, which
        // writes the unmatched guid.
        Guid id = MemoryMarshal.Read<Guid>(value);
        foreach (FieldOption opt in _parameter.Options)
        {
            if (opt.Id == id)
            {
                return opt.Name;
            }
        }
        return "";
    }

    // A value that matches no option goes out as its guid.
    public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
    {
        // IdOf treats fewer than 16 bytes as Guid.Empty, so both an empty value and a stored empty
        // guid are written as null.
        Guid id = IdOf(value);
        if (id == Guid.Empty)
        {
            writer.WriteNullValue();
            return;
        }
        foreach (FieldOption option in _parameter.Options)
        {
            if (option.Id == id)
            {
                writer.WriteStringValue(KeyOf(option));
                return;
            }
        }
        writer.WriteStringValue(id.ToString());
    }

    /// <summary>
    /// An empty string resolves to Guid.Empty and is stored as 16 zero bytes, which IdOf, WriteJson
    /// and Match all treat as unset.
    /// </summary>
    public byte[] ReadJson(JsonElement value, ModelCollection model) =>
        value.ValueKind != JsonValueKind.String || !TryReadOption(value.GetString(), out Guid id) ? [] : FieldJson.Bytes(id);

    public JsonObject ValueSchema(ModelCollection model) =>
        new()
        {
            ["type"] = "string",
            ["enum"] = new JsonArray(
                _parameter.Options.Select(x => (JsonNode)KeyOf(x)).ToArray()
            ),
        };

    // The key is the option's own code, or its id where it has none; stored values keep
    // the id.
    public static string KeyOf(FieldOption option) =>
        option.Key ?? option.Id.ToString();

    // The two shapes a reference takes on this wire: the exact guid, or the option's key.
    // "" stands for the unset value; anything unresolvable returns false.
    private bool TryReadOption(string? text, out Guid id)
    {
        if (string.IsNullOrEmpty(text))
        {
            id = Guid.Empty;
            return true;
        }
        // Guid text is tried before option keys, so a key that happens to parse as a guid is read
        // as that guid.
        if (Guid.TryParse(text, out id))
        {
            return true;
        }
        foreach (FieldOption option in _parameter.Options)
        {
            if (KeyOf(option) == text)
            {
                id = option.Id;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Values sort by option position. Empty, short or unknown values all get int.MaxValue, so they
    /// sort after every option and equal to each other.
    /// </summary>
    public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) =>
        OrderOf(a).CompareTo(OrderOf(b));

    public bool Equal(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => IdOf(a) == IdOf(b);

    /// <summary>
    /// Anything shorter than a guid reads as Guid.Empty rather than failing.
    /// </summary>
    private static Guid IdOf(ReadOnlySpan<byte> value) =>
        value.Length >= 16 ? MemoryMarshal.Read<Guid>(value) : Guid.Empty;

    private int OrderOf(ReadOnlySpan<byte> value)
    {
        if (value.Length < 16)
        {
            return int.MaxValue;
        }
        Guid id = MemoryMarshal.Read<Guid>(value);
        int idx = GetOptionIdxFromId(id);
        return idx >= 0 ? idx : int.MaxValue;
    }

    /// <summary>
    /// The closed domain is exactly the option ids, in declaration order.
    /// </summary>
    public FieldDomain GetDomain() =>
        FieldDomain.Closed([.. _parameter.Options.Select(x => x.Id.ToByteArray())]);

    /// <summary>
    /// The loop does not stop at the first hit, so with duplicate ids the last index wins, and -1
    /// means no option has the id.
    /// </summary>
    public int GetOptionIdxFromId(Guid id)
    {
        int idx = -1;
        for (int i = 0; i < _parameter.Options.Length; i++)
        {
            if (_parameter.Options[i].Id == id)
            {
                idx = i;
            }
        }
        return idx;
    }

    public ISearchFilter CreateDefaultFilter() => new EnumSearchFilter();

    public ISearchFilter ReadFilter(ReadOnlySpan<byte> json)
    {
        // "options": the option keys to match. A value matches iff it is one of these; none
        // means every value, including unset.
        var reader = new Utf8JsonReader(json);
        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        if (document.RootElement.ValueKind != JsonValueKind.Object)
        {
            throw new JsonException("An enum filter is an object: {\"options\":[\"<key>\"]}");
        }
        var filter = new EnumSearchFilter();
        if (!document.RootElement.TryGetProperty("options", out JsonElement options))
        {
            return filter;
        }
        // GetArrayLength throws if "options" is not an array, so a non-array is rejected before
        // any option is read.
        filter.Options = new Guid[options.GetArrayLength()];
        int i = 0;
        foreach (JsonElement option in options.EnumerateArray())
        {
            // i advances for every element, keeping each guid at its source position. With options
            // a and b, the filter ["c"] throws: "c" is not an option; the options are a, b.
            if (option.ValueKind != JsonValueKind.String || !TryReadOption(option.GetString(), out filter.Options[i++]))
            {
                throw new JsonException(
                    option.GetRawText()
                        + " is not an option; the options are "
                        + string.Join(", ", _parameter.Options.Select(KeyOf))
                );
            }
        }
        return filter;
    }

    public JsonObject FilterSchema() =>
        new()
        {
            ["type"] = "object",
            ["description"] = "Matches a value that is any of the options. No options matches everything.",
            ["properties"] = new JsonObject
            {
                ["options"] = new JsonObject
                {
                    ["type"] = "array",
                    ["items"] = new JsonObject { ["type"] = "string" },
                    ["description"] =
                        "Option keys, as the field's value schema lists them; \"\" stands for an unset field.",
                },
            },
        };

    public bool Match(ISearchFilter filter, ReadOnlySpan<byte> value)
    {
        Guid[] options = ((EnumSearchFilter)filter).Options;
        // An empty filter matches everything. An empty stored value maps to Guid.Empty, so a
        // filter entry "" (resolved to Guid.Empty) matches unset fields.
        return options.Length == 0
            || options.Contains(value.Length == 0 ? Guid.Empty : MemoryMarshal.Read<Guid>(value));
    }
}

/// <summary>
/// Holds the resolved option guids a search matches; the empty default matches every value.
/// </summary>
internal class EnumSearchFilter : ISearchFilter
{
    public Guid[] Options = [];
}
