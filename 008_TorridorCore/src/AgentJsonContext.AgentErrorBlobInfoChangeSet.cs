/*
 * Supplies System.Text.Json metadata and write routines for the AgentError, BlobInfo and ChangeSet
 * message types, within a serializer context whose attributes list every request and response type
 * it handles. For each type, a Create_ method builds the object metadata. A PropInit method
 * describes the properties, and a CtorParamInit method maps JSON members to constructor arguments
 * by position. A SerializeHandler writes the object straight to a Utf8JsonWriter. Reading
 * constructs every object through its parameterized constructor, because no parameterless creator
 * is supplied. Writing follows the context options: camelCase names, indented output, and
 * reference members that are null are left out.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Torridor.Core;
#nullable disable // Generated code doesn't participate in our nullable analysis
#pragma warning disable CS0618 // Suppress false-positive [Obsolete] diagnostics for JsonSerializerOptions.IgnoreNullValues (deprecated .NET Core 3.0)
#pragma warning disable CS1591 // Suppress missing XML comment warnings for generated code

[JsonSerializable(typeof(AgentError))]
[JsonSerializable(typeof(ProjectInfo[]))]
[JsonSerializable(typeof(CreateProjectRequest))]
[JsonSerializable(typeof(CreateProjectResponse))]
[JsonSerializable(typeof(MemberRequest))]
[JsonSerializable(typeof(CreateAccountRequest))]
[JsonSerializable(typeof(CreateAccountResponse))]
[JsonSerializable(typeof(MemberInfo[]))]
[JsonSerializable(typeof(ProjectDescription))]
[JsonSerializable(typeof(CommandState[]))]
[JsonSerializable(typeof(RunCommandRequest))]
[JsonSerializable(typeof(RunCommandResponse))]
[JsonSerializable(typeof(TypeDescription))]
[JsonSerializable(typeof(RouteInfo[]))]
[JsonSerializable(typeof(GuideSummary[]))]
[JsonSerializable(typeof(QueryRequest))]
[JsonSerializable(typeof(GetRequest))]
[JsonSerializable(typeof(ObjectsResponse))]
[JsonSerializable(typeof(ChangeSet))]
[JsonSerializable(typeof(SaveResponse))]
[JsonSerializable(typeof(BlobInfo))]
[JsonSerializable(typeof(HistoryEntry[]))]
[JsonSerializable(typeof(PluginExport))]
[JsonSerializable(typeof(PluginApply))]
[JsonSerializable(typeof(PluginApplyResponse))]
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, WriteIndented = true)]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "11.0.15.3018")]
internal partial class AgentJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds the read and write metadata for AgentError against the given options, and returns the
    /// same JsonTypeInfo whether it came from a custom converter or from the object description
    /// below.
    /// </summary>
    private JsonTypeInfo<AgentError> Create_AgentError(JsonSerializerOptions options)
    {
        // If the options carry a custom converter for AgentError, the library wraps that converter
        // and this method skips all of the object metadata, including the constructor mapping and
        // the fast serialize handler.
        if (!TryGetTypeInfoForRuntimeCustomConverter<AgentError>(options, out JsonTypeInfo<AgentError> jsonTypeInfo))
        {
            // ObjectCreator is null, so deserialization must collect the JSON values into an
            // argument array and call the one-string constructor. args[0] is the value matched to
            // the parameter at Position 0 in AgentErrorCtorParamInit.
            var objectInfo = new JsonObjectInfoValues<AgentError>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new AgentError((string)args[0]),
                PropertyMetadataInitializer = _ => AgentErrorPropInit(options),
                ConstructorParameterMetadataInitializer = AgentErrorCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(AgentError).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[] { typeof(string) }, modifiers: null),
                SerializeHandler = AgentErrorSerializeHandler,
                PolymorphismOptions = new JsonPolymorphismOptions(),
                TypeClassifierFactory = null
            };

            // The property initializer is called lazily through the delegate above, so
            // AgentErrorPropInit runs only when the library first needs property metadata.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<AgentError>(options, objectInfo);
            // Default number handling means numbers quoted as strings are not accepted when
            // reading, and numbers are never written as strings.
            jsonTypeInfo.NumberHandling = default;
        }
        // Marks the metadata as produced by this context, so the library can tell it came from
        // this resolver rather than from another one in the options chain.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Describes the single Error property: its getter, its setter and its CLR name. The key
    /// written on output comes from the naming policy rather than from PropertyName.
    /// </summary>
    private static JsonPropertyInfo[] AgentErrorPropInit(JsonSerializerOptions options)
    {
        // The array length must equal the number of info blocks filled below; here there is one
        // property.
        var properties = new JsonPropertyInfo[1];

        var info0 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(AgentError),
            Converter = null,
            Getter = static obj => ((AgentError)obj).Error,
            Setter = static (obj, value) => __set_AgentError_Error((AgentError)obj, value!),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Error",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(AgentError).GetProperty("Error", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };

        // Turns the plain description into live property metadata bound to the options, which is
        // where the naming policy and ignore condition take effect.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        // Marks Error as non-nullable for both get and set. When the options respect nullable
        // annotations, a null Error is then rejected on write and on read instead of passing
        // through silently.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        return properties;
    }

    /// <summary>
    /// The fast write path, used when the options are compatible with the context's own. It writes
    /// the members directly instead of walking the property metadata, so it must stay in step with
    /// AgentErrorPropInit.
    /// </summary>
    private void AgentErrorSerializeHandler(Utf8JsonWriter writer, AgentError value)
    {
        // A null AgentError is written as the JSON literal null rather than as an empty object.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        string valueError = value.Error;
        // Follows WhenWritingNull: an AgentError whose Error is null is written as an empty
        // object, {}, with no error key.
        if (valueError is not null)
        {
            writer.WriteString(PropName_error, valueError);
        }

        writer.WriteEndObject();
    }
    /// <summary>
    /// Maps the constructor's one parameter to a JSON member by name. The library matches the
    /// incoming key to Name according to the options, and places the value at Position 0 of the
    /// argument array.
    /// </summary>
    private static JsonParameterInfoValues[] AgentErrorCtorParamInit() => new JsonParameterInfoValues[]
    {
        new()
        {
            // HasDefaultValue is false, so a JSON object with no error member still calls the
            // constructor, passing null for this parameter.
            Name = "Error",
            ParameterType = typeof(string),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        }
    };

    /// <summary>
    /// The typed accessor resolves the BlobInfo metadata through Options on the first call and
    /// caches it in _BlobInfo. Later calls return the cached instance without asking Options again.
    /// </summary>
    public JsonTypeInfo<BlobInfo> BlobInfo => _BlobInfo ??= (JsonTypeInfo<BlobInfo>)Options.GetTypeInfo(typeof(BlobInfo));

    /// <summary>
    /// Builds BlobInfo metadata in the same way as Create_AgentError, but here the constructor
    /// takes six arguments: Guid, string, long, int, int and string, in that order.
    /// </summary>
    private JsonTypeInfo<BlobInfo> Create_BlobInfo(JsonSerializerOptions options)
    {
        // When a custom converter for BlobInfo is present, the six-argument constructor mapping
        // and BlobInfoSerializeHandler are both bypassed.
        if (!TryGetTypeInfoForRuntimeCustomConverter<BlobInfo>(options, out JsonTypeInfo<BlobInfo> jsonTypeInfo))
        {
            // The constructor lambda unboxes args[0], args[2], args[3] and args[4] into Guid, long
            // and int. Missing JSON members arrive as default values: for example, a blob with no
            // size key is built with Size 0.
            var objectInfo = new JsonObjectInfoValues<BlobInfo>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new BlobInfo((global::System.Guid)args[0], (string)args[1], (long)args[2], (int)args[3], (int)args[4], (string)args[5]),
                PropertyMetadataInitializer = _ => BlobInfoPropInit(options),
                ConstructorParameterMetadataInitializer = BlobInfoCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(BlobInfo).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[] { typeof(global::System.Guid), typeof(string), typeof(long), typeof(int), typeof(int), typeof(string) }, modifiers: null),
                SerializeHandler = BlobInfoSerializeHandler,
                PolymorphismOptions = new JsonPolymorphismOptions(),
                TypeClassifierFactory = null
            };

            // The object metadata ties together the constructor creator, the lazy property
            // initializer and the fast serialize handler defined in this file.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<BlobInfo>(options, objectInfo);
            jsonTypeInfo.NumberHandling = default;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Describes the six BlobInfo properties in the same order as the constructor parameters.
    /// Indexes 0 to 5 here line up with Positions 0 to 5 in BlobInfoCtorParamInit.
    /// </summary>
    private static JsonPropertyInfo[] BlobInfoPropInit(JsonSerializerOptions options)
    {
        // Six slots, one for each info block below. Adding a property means growing this array and
        // filling the new index.
        var properties = new JsonPropertyInfo[6];

        var info0 = new JsonPropertyInfoValues<global::System.Guid>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(BlobInfo),
            Converter = null,
            Getter = static obj => ((BlobInfo)obj).Id,
            Setter = static (obj, value) => __set_BlobInfo_Id((BlobInfo)obj, value!),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Id",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(BlobInfo).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Guid), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };

        // Id is a Guid, so nullability flags do not apply; a Guid value can never be null.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.Guid>(options, info0);

        var info1 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(BlobInfo),
            Converter = null,
            Getter = static obj => ((BlobInfo)obj).Name,
            Setter = static (obj, value) => __set_BlobInfo_Name((BlobInfo)obj, value!),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Name",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(BlobInfo).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };

        // Unlike MediaType, Name keeps the default nullable flags. This matches IsNullable = true
        // on its constructor parameter, so a null Name is allowed in both directions.
        properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

        var info2 = new JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(BlobInfo),
            Converter = null,
            Getter = static obj => ((BlobInfo)obj).Size,
            Setter = static (obj, value) => __set_BlobInfo_Size((BlobInfo)obj, value!),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Size",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(BlobInfo).GetProperty("Size", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(long), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };

        // Size is a long, so it can hold lengths beyond the int range. With default number
        // handling, it must appear in JSON as a bare number.
        properties[2] = JsonMetadataServices.CreatePropertyInfo<long>(options, info2);

        var info3 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(BlobInfo),
            Converter = null,
            Getter = static obj => ((BlobInfo)obj).Width,
            Setter = static (obj, value) => __set_BlobInfo_Width((BlobInfo)obj, value!),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Width",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(BlobInfo).GetProperty("Width", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };

        // Width and Height are separate int properties, and each is read and written as a plain
        // JSON number.
        properties[3] = JsonMetadataServices.CreatePropertyInfo<int>(options, info3);

        var info4 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(BlobInfo),
            Converter = null,
            Getter = static obj => ((BlobInfo)obj).Height,
            Setter = static (obj, value) => __set_BlobInfo_Height((BlobInfo)obj, value!),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Height",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(BlobInfo).GetProperty("Height", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };

        properties[4] = JsonMetadataServices.CreatePropertyInfo<int>(options, info4);

        var info5 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(BlobInfo),
            Converter = null,
            Getter = static obj => ((BlobInfo)obj).MediaType,
            Setter = static (obj, value) => __set_BlobInfo_MediaType((BlobInfo)obj, value!),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "MediaType",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(BlobInfo).GetProperty("MediaType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };

        properties[5] = JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
        // MediaType is marked non-nullable for both get and set, so under nullable-annotation
        // enforcement a null MediaType is rejected. Name, by contrast, may be null.
        properties[5].IsGetNullable = false;
        properties[5].IsSetNullable = false;

        return properties;
    }

    /// <summary>
    /// Writes a BlobInfo in a fixed key order: id, name, size, width, height, mediaType. It skips
    /// only the two string members, and only when they are null.
    /// </summary>
    private void BlobInfoSerializeHandler(Utf8JsonWriter writer, BlobInfo value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // Id is written unconditionally as a Guid string. An empty Guid is still emitted, because
        // value types are never dropped by WhenWritingNull.
        writer.WriteString(PropName_id, value.Id);
        string valueName = value.Name;
        if (valueName is not null)
        {
            writer.WriteString(PropName_name, valueName);
        }

        // The three numbers are always written. For example, a blob with Name null, Size 2048,
        // Width 0 and Height 0 gives id, size 2048, width 0, height 0 and mediaType, with no name
        // key.
        writer.WriteNumber(PropName_size, value.Size);

        writer.WriteNumber(PropName_width, value.Width);

        writer.WriteNumber(PropName_height, value.Height);
        // MediaType is declared non-nullable, but the writer still tests it for null and omits the
        // key rather than writing JSON null.
        string valueMediaType = value.MediaType;
        if (valueMediaType is not null)
        {
            writer.WriteString(PropName_mediaType, valueMediaType);
        }

        writer.WriteEndObject();
    }
    /// <summary>
    /// The six entries must keep Positions 0 through 5 in the exact order of the constructor
    /// signature, because the creator lambda reads args by index.
    /// </summary>
    private static JsonParameterInfoValues[] BlobInfoCtorParamInit() => new JsonParameterInfoValues[]
    {
        new()
        {
            // Only Name, at Position 1, has IsNullable set to true. Every other parameter is
            // flagged non-nullable: Id, Size, Width and Height because they are value types, and
            // MediaType to match its property flags.
            Name = "Id",
            ParameterType = typeof(global::System.Guid),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "Name",
            ParameterType = typeof(string),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true
        },
        new()
        {
            Name = "Size",
            ParameterType = typeof(long),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "Width",
            ParameterType = typeof(int),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "Height",
            ParameterType = typeof(int),
            Position = 4,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "MediaType",
            ParameterType = typeof(string),
            Position = 5,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        }
    };

    /// <summary>
    /// The typed accessor resolves and caches ChangeSet metadata on first use in the same way as
    /// the BlobInfo accessor.
    /// </summary>
    public JsonTypeInfo<ChangeSet> ChangeSet => _ChangeSet ??= (JsonTypeInfo<ChangeSet>)Options.GetTypeInfo(typeof(ChangeSet));

    /// <summary>
    /// Builds ChangeSet metadata. Its constructor takes an array of objects to create, an array of
    /// objects to update, and an array of strings to delete.
    /// </summary>
    private JsonTypeInfo<ChangeSet> Create_ChangeSet(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<ChangeSet>(options, out JsonTypeInfo<ChangeSet> jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<ChangeSet>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new ChangeSet((global::System.Text.Json.Nodes.JsonObject[])args[0], (global::System.Text.Json.Nodes.JsonObject[])args[1], (global::System.String[])args[2]),
                PropertyMetadataInitializer = _ => ChangeSetPropInit(options),
                ConstructorParameterMetadataInitializer = ChangeSetCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(ChangeSet).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[] { typeof(global::System.Text.Json.Nodes.JsonObject[]), typeof(global::System.Text.Json.Nodes.JsonObject[]), typeof(global::System.String[]) }, modifiers: null),
                SerializeHandler = ChangeSetSerializeHandler,
                PolymorphismOptions = new JsonPolymorphismOptions(),
                TypeClassifierFactory = null
            };

            // The object metadata is created before the unmapped-member setting, which then
            // changes it in place.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<ChangeSet>(options, objectInfo);
            jsonTypeInfo.NumberHandling = default;
            // Any JSON key that does not match Create, Update or Delete makes deserialization fail
            // with a JsonException instead of being ignored. This applies only when no custom
            // converter replaced this metadata.
            jsonTypeInfo.UnmappedMemberHandling = global::System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Describes the three ChangeSet members. Because ConverterFor is null, the element objects are
    /// handled by the library's JsonObject support rather than by a typed model.
    /// </summary>
    private static JsonPropertyInfo[] ChangeSetPropInit(JsonSerializerOptions options)
    {
        var properties = new JsonPropertyInfo[3];

        // Create holds free-form JsonObject entries, so their shape is not checked against any
        // typed model at this layer.
        var info0 = new JsonPropertyInfoValues<global::System.Text.Json.Nodes.JsonObject[]>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ChangeSet),
            Converter = null,
            Getter = static obj => ((ChangeSet)obj).Create,
            Setter = static (obj, value) => __set_ChangeSet_Create((ChangeSet)obj, value!),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Create",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(ChangeSet).GetProperty("Create", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Text.Json.Nodes.JsonObject[]), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };

        properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.Text.Json.Nodes.JsonObject[]>(options, info0);

        var info1 = new JsonPropertyInfoValues<global::System.Text.Json.Nodes.JsonObject[]>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ChangeSet),
            Converter = null,
            Getter = static obj => ((ChangeSet)obj).Update,
            Setter = static (obj, value) => __set_ChangeSet_Update((ChangeSet)obj, value!),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Update",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(ChangeSet).GetProperty("Update", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Text.Json.Nodes.JsonObject[]), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };

        properties[1] = JsonMetadataServices.CreatePropertyInfo<global::System.Text.Json.Nodes.JsonObject[]>(options, info1);

        // Delete is a plain string array. Its elements are passed through exactly as they appear
        // in the JSON.
        var info2 = new JsonPropertyInfoValues<global::System.String[]>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ChangeSet),
            Converter = null,
            Getter = static obj => ((ChangeSet)obj).Delete,
            Setter = static (obj, value) => __set_ChangeSet_Delete((ChangeSet)obj, value!),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Delete",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(ChangeSet).GetProperty("Delete", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String[]), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };

        properties[2] = JsonMetadataServices.CreatePropertyInfo<global::System.String[]>(options, info2);

        return properties;
    }

    /// <summary>
    /// Writes a ChangeSet by writing each array's property name first and then handing the array to
    /// its own handler, so the key and the array value stay paired in the output.
    /// </summary>
    private void ChangeSetSerializeHandler(Utf8JsonWriter writer, ChangeSet value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // Null arrays are skipped entirely, while an empty array is still written as []. For
        // example, a Create of length zero produces a create key with an empty array, and a null
        // Update produces no update key.
        global::System.Text.Json.Nodes.JsonObject[] valueCreate = value.Create;
        if (valueCreate is not null)
        {
            writer.WritePropertyName(PropName_create);
            JsonObjectArraySerializeHandler(writer, valueCreate);
        }

        global::System.Text.Json.Nodes.JsonObject[] valueUpdate = value.Update;
        if (valueUpdate is not null)
        {
            writer.WritePropertyName(PropName_update);
            JsonObjectArraySerializeHandler(writer, valueUpdate);
        }

        // Delete goes through the string-array handler rather than the JsonObject-array handler,
        // matching its declared type string[].
        string[] valueDelete = value.Delete;
        if (valueDelete is not null)
        {
            writer.WritePropertyName(PropName_delete);
            StringArraySerializeHandler(writer, valueDelete);
        }

        // Closes the object opened by WriteStartObject. Each branch above writes a complete key
        // and value pair, so the object is balanced whatever combination of arrays is null.
        writer.WriteEndObject();
    }
}
