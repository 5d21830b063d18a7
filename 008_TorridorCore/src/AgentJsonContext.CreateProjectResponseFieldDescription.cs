/*
 * Supplies System.Text.Json metadata and direct writers for CreateProjectResponse and
 * FieldDescription inside a serializer context. The FieldDescription property gets its type info
 * from Options, which reaches Create_FieldDescription. That method joins three things: the
 * property table from FieldDescriptionPropInit, the thirteen-argument constructor used when
 * reading, and FieldDescriptionSerializeHandler used when writing. Reading builds each object
 * through its parameterized constructor, so the property indexes, the constructor parameter order
 * and the args indexes must stay aligned. Each serialize handler writes JSON straight from
 * property values and repeats the omission rules the property metadata declares, so a change to
 * one must be copied to the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Converters;
using System.Text.Json.Serialization.Metadata;


namespace Torridor.Core
{
    // These options are the defaults for every type this context describes. Property names go
    // through the camelCase policy because each property's JsonPropertyName is left null. A
    // property with no ignore condition of its own is dropped when it is null. Output is indented.
    // Only the types listed here, and the types they reach, resolve from this context. Arrays are
    // listed where a collection is the root value.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "11.0.15.3018")]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, WriteIndented = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.AgentError))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.ProjectInfo[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.CreateProjectRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.CreateProjectResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.MemberRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.CreateAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.CreateAccountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.MemberInfo[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.ProjectDescription))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.CommandState[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.RunCommandRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.RunCommandResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.TypeDescription))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.RouteInfo[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.GuideSummary[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.QueryRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.GetRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.ObjectsResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.ChangeSet))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.SaveResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.BlobInfo))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.HistoryEntry[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.PluginExport))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.PluginApply))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Torridor.Core.PluginApplyResponse))]
    internal partial class AgentJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Builds the property table for CreateProjectResponse, which has one property. The array
        // length must match the number of slots filled below, so adding a property means growing
        // the array as well as filling the new index.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateProjectResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Index 0 is the only slot. It holds Id, matching the single constructor parameter
            // declared in CreateProjectResponseCtorParamInit.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Guid>
            {
                // The Getter casts the boxed object and reads Id. The Setter writes through the
                // __set_CreateProjectResponse_Id helper rather than assigning the property.
                // PropertyName is the CLR name; with JsonPropertyName null, the camelCase policy
                // gives the JSON key. AttributeProviderFactory looks up the property by reflection
                // only when its attributes are asked for.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.CreateProjectResponse),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.CreateProjectResponse)obj).Id,
                Setter = static (obj, value) => __set_CreateProjectResponse_Id((global::Torridor.Core.CreateProjectResponse)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.CreateProjectResponse).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Guid), global::System.Array.Empty<global::System.Type>(), null)
            };

            // Converter is null, so the Guid converter comes from the options when this property
            // info is built. IgnoreCondition is null, so the context-wide null rule applies, and a
            // Guid is never null.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Guid>(options, info0);
            // The returned array is used as the property list for the type; its order is the order
            // metadata-driven writing follows.
            return properties;
        }

        // Writes a CreateProjectResponse straight to the writer without going through property
        // metadata. The output must agree with what the metadata above describes.
        private void CreateProjectResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Torridor.Core.CreateProjectResponse? value)
        {
            // A null response becomes the JSON literal null instead of an empty object, and
            // nothing else is written.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Id is a non-nullable Guid, so it is always written, even when it equals Guid.Empty.
            // The writer emits it as a quoted string.
            writer.WriteString(PropName_id, value.Id);

            // Closes the object opened above. Any property added to the type has to be written
            // between these two calls.
            writer.WriteEndObject();
        }

        // Describes the constructor parameters used when reading a CreateProjectResponse. Position
        // 0 makes Id the first constructor argument. HasDefaultValue false records no default for
        // it, and IsNullable false reflects that Guid is a value type.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CreateProjectResponseCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // The reader pairs this parameter with the Id property by name, so renaming the
                // property or the parameter means changing both.
                Name = "Id",
                ParameterType = typeof(global::System.Guid),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        // Exposes the cached type info for FieldDescription. It resolves on first use, and later
        // reads return the same instance from _FieldDescription.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.FieldDescription> FieldDescription
        {
            // On the first read, Options.GetTypeInfo resolves the type through the options'
            // resolver, which for this context ends in Create_FieldDescription; the result is
            // stored in the field. The null check and the store are not locked, so two threads
            // reading at once may each resolve before either stores. The cast and the
            // null-forgiving operator assume the resolver returns a JsonTypeInfo for this exact
            // type.
            get => _FieldDescription ?? (_FieldDescription = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.FieldDescription>)Options.GetTypeInfo(typeof(global::Torridor.Core.FieldDescription))!);
        }

        // Builds the type info for FieldDescription. A converter registered in the options at run
        // time takes priority. Otherwise the info is built from the creator, the property and
        // constructor initializers, and the serialize handler below.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.FieldDescription> Create_FieldDescription(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the options hold a runtime custom converter for FieldDescription, jsonTypeInfo
            // comes back already built around that converter. The whole object-metadata block is
            // then skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Torridor.Core.FieldDescription>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.FieldDescription> jsonTypeInfo))
            {
                // ObjectCreator is null, so there is no parameterless path. Deserialization always
                // collects the JSON values into an argument array and calls the constructor below.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Torridor.Core.FieldDescription>
                {
                    // The args indexes follow the constructor's parameter order, and the casts
                    // must match each slot's type. For example, args[0] is the Guid Id, args[5] to
                    // args[7] and args[11] are bools, args[9] is a JsonObject, args[10] is a
                    // nullable bool, and args[12] is the nested dictionary. Reordering the
                    // constructor means updating these casts, the type array in
                    // ConstructorAttributeProviderFactory and FieldDescriptionCtorParamInit
                    // together.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Torridor.Core.FieldDescription((global::System.Guid)args[0], (string?)args[1], (string?)args[2], (string?)args[3], (string?)args[4], (bool)args[5], (bool)args[6], (bool)args[7], (string?)args[8], (global::System.Text.Json.Nodes.JsonObject?)args[9], (bool?)args[10], (bool)args[11], (global::System.Collections.Generic.Dictionary<string, global::Torridor.Core.FieldDescription>?)args[12]),
                    PropertyMetadataInitializer = _ => FieldDescriptionPropInit(options),
                    ConstructorParameterMetadataInitializer = FieldDescriptionCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[]{typeof(global::System.Guid), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(bool), typeof(string), typeof(global::System.Text.Json.Nodes.JsonObject), typeof(bool?), typeof(bool), typeof(global::System.Collections.Generic.Dictionary<string, global::Torridor.Core.FieldDescription>)}, null),
                    SerializeHandler = FieldDescriptionSerializeHandler,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory = null
                };

                // CreateObjectInfo joins the values above to the options. The property initializer
                // is a lambda that captures options, so FieldDescriptionPropInit runs only when
                // the properties are first needed.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Torridor.Core.FieldDescription>(options, objectInfo);
                // Null NumberHandling at the type level leaves number handling to whatever the
                // options specify.
                jsonTypeInfo.NumberHandling = null;
            }
            // OriginatingResolver is set in both branches, including the custom-converter branch.
            // This records that the info came from this context.
            jsonTypeInfo.OriginatingResolver = this;
            // The returned info is what the FieldDescription property caches.
            return jsonTypeInfo;
        }
        // Builds the thirteen property infos for FieldDescription. Index i here is the same
        // position as args[i] in the constructor creator and the same order in which
        // FieldDescriptionSerializeHandler writes the properties.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] FieldDescriptionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The length 13 must equal the number of properties filled below and the number of
            // constructor arguments.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[13];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Guid>
            {
                // Id carries no ignore condition of its own. Because it is a non-nullable Guid,
                // the context's null rule never removes it, so every written FieldDescription has
                // an id.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).Id,
                Setter = static (obj, value) => __set_FieldDescription_Id((global::Torridor.Core.FieldDescription)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Guid), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Guid>(options, info0);
            // Type is a nullable string. The Setter's null-forgiving operator only silences the
            // compiler; a JSON null still reaches __set_FieldDescription_Type as null. With no
            // ignore condition of its own, the context rule omits Type when it is null. Reference,
            // Cardinality and Inverse below follow the same pattern.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).Type,
                Setter = static (obj, value) => __set_FieldDescription_Type((global::Torridor.Core.FieldDescription)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Type",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).Reference,
                Setter = static (obj, value) => __set_FieldDescription_Reference((global::Torridor.Core.FieldDescription)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Reference",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("Reference", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).Cardinality,
                Setter = static (obj, value) => __set_FieldDescription_Cardinality((global::Torridor.Core.FieldDescription)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Cardinality",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("Cardinality", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).Inverse,
                Setter = static (obj, value) => __set_FieldDescription_Inverse((global::Torridor.Core.FieldDescription)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Inverse",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("Inverse", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info4);
            // Mandatory uses WhenWritingDefault, so false is omitted and only true appears in
            // output. A missing key therefore reads back as false. ReadOnly, Computed and
            // SeparatelyControlled use the same rule.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).Mandatory,
                Setter = static (obj, value) => __set_FieldDescription_Mandatory((global::Torridor.Core.FieldDescription)obj, value),
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Mandatory",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("Mandatory", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).ReadOnly,
                Setter = static (obj, value) => __set_FieldDescription_ReadOnly((global::Torridor.Core.FieldDescription)obj, value),
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ReadOnly",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("ReadOnly", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info6);
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).Computed,
                Setter = static (obj, value) => __set_FieldDescription_Computed((global::Torridor.Core.FieldDescription)obj, value),
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Computed",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("Computed", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info7);
            // WhenDeleted names WhenWritingNull itself, the same effect as the context default: a
            // null value is left out of the output.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).WhenDeleted,
                Setter = static (obj, value) => __set_FieldDescription_WhenDeleted((global::Torridor.Core.FieldDescription)obj, value!),
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WhenDeleted",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("WhenDeleted", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info8);
            // Value holds an arbitrary JsonObject. With no converter set, it is read and written
            // by the options' JsonObject handling. It is omitted only through the context-wide
            // null rule.
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Text.Json.Nodes.JsonObject?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).Value,
                Setter = static (obj, value) => __set_FieldDescription_Value((global::Torridor.Core.FieldDescription)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Value",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Text.Json.Nodes.JsonObject), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Text.Json.Nodes.JsonObject?>(options, info9);
            // PartOfObject is a nullable bool under WhenWritingNull rather than
            // WhenWritingDefault. An explicit false is therefore written and kept distinct from an
            // unset value, which is left out.
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).PartOfObject,
                Setter = static (obj, value) => __set_FieldDescription_PartOfObject((global::Torridor.Core.FieldDescription)obj, value!),
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PartOfObject",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("PartOfObject", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool?), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool?>(options, info10);
            // SeparatelyControlled, like the other plain bools, is omitted when false.
            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).SeparatelyControlled,
                Setter = static (obj, value) => __set_FieldDescription_SeparatelyControlled((global::Torridor.Core.FieldDescription)obj, value),
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SeparatelyControlled",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("SeparatelyControlled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info11);
            // Link maps strings to further FieldDescription values, so the type is recursive and a
            // description can nest others to any depth. A null Link is omitted, while an empty
            // dictionary is still written.
            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::Torridor.Core.FieldDescription>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldDescription)obj).Link,
                Setter = static (obj, value) => __set_FieldDescription_Link((global::Torridor.Core.FieldDescription)obj, value!),
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Link",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldDescription).GetProperty("Link", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.Dictionary<string, global::Torridor.Core.FieldDescription>), global::System.Array.Empty<global::System.Type>(), null)
            };

            // Index 12 is the last slot, which completes the table sized at 13.
            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, global::Torridor.Core.FieldDescription>?>(options, info12);
            // The returned order matches the constructor's parameter order, so each property can
            // be paired with its argument.
            return properties;
        }
        // Writes a FieldDescription directly, one property at a time, in the same order as the
        // metadata table. Each branch repeats the ignore rule declared for that property. For
        // example, a value with Type "text", Mandatory true, ReadOnly false, PartOfObject false
        // and Link null writes id, type, mandatory and partOfObject. ReadOnly is skipped because
        // it is false, and link because it is null.
        private void FieldDescriptionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Torridor.Core.FieldDescription? value)
        {
            // A null FieldDescription becomes the JSON literal null, which also covers null values
            // met inside a Link dictionary if they are written through this handler.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Id is written without a check, because the Guid can't be null and carries no
            // default-value rule.
            writer.WriteString(PropName_id, value.Id);
            // The string properties are each read once into a local, then written only when not
            // null. This mirrors the context-wide WhenWritingNull default for Type, Reference,
            // Cardinality and Inverse.
            string? typeValue = value.Type;
            if (typeValue != null)
            {
                writer.WriteString(PropName_type, typeValue);
            }

            string? referenceValue = value.Reference;
            if (referenceValue != null)
            {
                writer.WriteString(PropName_reference, referenceValue);
            }

            string? cardinalityValue = value.Cardinality;
            if (cardinalityValue != null)
            {
                writer.WriteString(PropName_cardinality, cardinalityValue);
            }

            string? inverseValue = value.Inverse;
            if (inverseValue != null)
            {
                writer.WriteString(PropName_inverse, inverseValue);
            }

            bool mandatoryValue = value.Mandatory;
            // Comparing against default(bool) is the WhenWritingDefault rule from the metadata.
            // False is skipped, and true is written as a JSON boolean.
            if (!global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(default, mandatoryValue))
            {
                writer.WriteBoolean(PropName_mandatory, mandatoryValue);
            }

            bool readOnlyValue = value.ReadOnly;
            if (!global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(default, readOnlyValue))
            {
                writer.WriteBoolean(PropName_readOnly, readOnlyValue);
            }

            bool computedValue = value.Computed;
            if (!global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(default, computedValue))
            {
                writer.WriteBoolean(PropName_computed, computedValue);
            }

            // WhenDeleted is skipped when null, matching its explicit WhenWritingNull.
            string? whenDeletedValue = value.WhenDeleted;
            if (whenDeletedValue != null)
            {
                writer.WriteString(PropName_whenDeleted, whenDeletedValue);
            }

            // Value is skipped when null. Otherwise the property name is written first and the
            // JsonObject is handed to the serializer.
            global::System.Text.Json.Nodes.JsonObject? valueValue = value.Value;
            if (valueValue != null)
            {
                writer.WritePropertyName(PropName_value);
                // The object is written through the context's JsonObject type info rather than a
                // direct write call, so its whole subtree goes through the serializer.
                global::System.Text.Json.JsonSerializer.Serialize(writer, valueValue, JsonObject);
            }

            bool? partOfObjectValue = value.PartOfObject;
            // HasValue, not a false check, decides whether PartOfObject is written. An explicit
            // false still appears, matching WhenWritingNull on the metadata.
            if (partOfObjectValue.HasValue)
            {
                writer.WritePropertyName(PropName_partOfObject);
                // The nullable bool is passed to the serializer with the context's NullableBoolean
                // type info, after the name has already been written.
                global::System.Text.Json.JsonSerializer.Serialize(writer, partOfObjectValue, NullableBoolean);
            }

            bool separatelyControlledValue = value.SeparatelyControlled;
            // SeparatelyControlled is dropped when false, like the other plain bool flags.
            if (!global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(default, separatelyControlledValue))
            {
                writer.WriteBoolean(PropName_separatelyControlled, separatelyControlledValue);
            }

            // Link is skipped when null. Otherwise the name is written and the dictionary is
            // passed to its own handler, which writes the nested descriptions inside it.
            global::System.Collections.Generic.Dictionary<string, global::Torridor.Core.FieldDescription>? linkValue = value.Link;
            if (linkValue != null)
            {
                writer.WritePropertyName(PropName_link);
                // Passing the writer directly keeps the nested dictionary inside the object opened
                // above, rather than starting a separate JSON document.
                DictionaryStringFieldDescriptionSerializeHandler(writer, linkValue);
            }

            // Closes the object. Every property written above sits between this call and
            // WriteStartObject, in table order.
            writer.WriteEndObject();
        }
    }
}
