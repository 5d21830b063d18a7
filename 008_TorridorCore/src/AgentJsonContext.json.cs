#pragma warning disable CS8618, CS0649, CS0169, CA1050, CA1861, CA1869, CS1591, SA1402, SA1649, SA1502

namespace Torridor.Core
{
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    internal partial class AgentJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Describes FieldDescription's 13 constructor parameters, positions 0 to 12, in the order
        /// its constructor takes them. Every entry except Id has a default, so a payload may leave
        /// those members out and the constructor then gets null, false or a null bool? for them.
        /// Link is a dictionary of FieldDescription values, so one description can hold nested
        /// descriptions keyed by string.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] FieldDescriptionCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Id is the one FieldDescription parameter with HasDefaultValue false, and it is
                // not nullable. If options enforce required constructor parameters, a payload
                // without it fails to read; otherwise the constructor gets the Guid type's
                // default.
                Name = "Id",
                ParameterType = typeof(global::System.Guid),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Type",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = true,
                DefaultValue = default(string),
                IsNullable = true,
            },
            new()
            {
                Name = "Reference",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = true,
                DefaultValue = default(string),
                IsNullable = true,
            },
            new()
            {
                Name = "Cardinality",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = true,
                DefaultValue = default(string),
                IsNullable = true,
            },
            new()
            {
                Name = "Inverse",
                ParameterType = typeof(string),
                Position = 4,
                HasDefaultValue = true,
                DefaultValue = default(string),
                IsNullable = true,
            },
            new()
            {
                Name = "Mandatory",
                ParameterType = typeof(bool),
                Position = 5,
                HasDefaultValue = true,
                DefaultValue = false,
                IsNullable = false,
            },
            new()
            {
                Name = "ReadOnly",
                ParameterType = typeof(bool),
                Position = 6,
                HasDefaultValue = true,
                DefaultValue = false,
                IsNullable = false,
            },
            new()
            {
                Name = "Computed",
                ParameterType = typeof(bool),
                Position = 7,
                HasDefaultValue = true,
                DefaultValue = false,
                IsNullable = false,
            },
            new()
            {
                Name = "WhenDeleted",
                ParameterType = typeof(string),
                Position = 8,
                HasDefaultValue = true,
                DefaultValue = default(string),
                IsNullable = true,
            },
            new()
            {
                Name = "Value",
                ParameterType = typeof(global::System.Text.Json.Nodes.JsonObject),
                Position = 9,
                HasDefaultValue = true,
                DefaultValue = default(global::System.Text.Json.Nodes.JsonObject),
                IsNullable = true,
            },
            new()
            {
                Name = "PartOfObject",
                ParameterType = typeof(bool?),
                Position = 10,
                HasDefaultValue = true,
                DefaultValue = default(bool?),
                IsNullable = true,
            },
            new()
            {
                Name = "SeparatelyControlled",
                ParameterType = typeof(bool),
                Position = 11,
                HasDefaultValue = true,
                DefaultValue = false,
                IsNullable = false,
            },
            new()
            {
                Name = "Link",
                ParameterType = typeof(global::System.Collections.Generic.Dictionary<string, global::Torridor.Core.FieldDescription>),
                Position = 12,
                HasDefaultValue = true,
                DefaultValue = default(global::System.Collections.Generic.Dictionary<string, global::Torridor.Core.FieldDescription>),
                IsNullable = true,
            },
        };

        /// <summary>
        /// The ??= fills the backing field on first read, and later reads reuse that cached
        /// instance. The cast fits because Options.GetTypeInfo is asked for this exact type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.FieldTypeDescription> FieldTypeDescription => _FieldTypeDescription ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.FieldTypeDescription>)Options.GetTypeInfo(typeof(global::Torridor.Core.FieldTypeDescription));

        /// <summary>
        /// Builds the JsonTypeInfo for FieldTypeDescription against the given options, so its
        /// converters and policies apply to every member built below.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.FieldTypeDescription> Create_FieldTypeDescription(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When this helper succeeds, the jsonTypeInfo it produces is used as it is, and none
            // of the object metadata below is built. That converter then decides the JSON shape
            // alone.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Torridor.Core.FieldTypeDescription>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.FieldTypeDescription> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Torridor.Core.FieldTypeDescription>
                {
                    // There is no parameterless creator, so reading a FieldTypeDescription always
                    // calls the three-argument constructor. The creator unboxes args by index:
                    // args[0] is Description, args[1] is Sortable and args[2] is Filter. These
                    // indices must stay in step with the Position values in
                    // FieldTypeDescriptionCtorParamInit.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Torridor.Core.FieldTypeDescription((string?)args[0], (bool)args[1], (global::System.Text.Json.Nodes.JsonObject?)args[2]),
                    PropertyMetadataInitializer = _ => FieldTypeDescriptionPropInit(options),
                    ConstructorParameterMetadataInitializer = FieldTypeDescriptionCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldTypeDescription).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, [typeof(string), typeof(bool), typeof(global::System.Text.Json.Nodes.JsonObject)], null),
                    SerializeHandler = FieldTypeDescriptionSerializeHandler,
                    PolymorphismOptions = new(),
                    TypeClassifierFactory = null,
                };

                // Joins the creator, the initializers and the handler into one type info bound to
                // these options. The property and parameter initializers run later, when the
                // metadata is first needed.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Torridor.Core.FieldTypeDescription>(options, objectInfo);
                // A null value leaves number handling to the options, because this type sets no
                // rule of its own.
                jsonTypeInfo.NumberHandling = null;
            }

            // This runs on both branches, including the custom-converter one, so every result
            // records this context as its source.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the read/write metadata for the three members in the same order the serialize
        /// handler writes them: Description, Sortable, Filter. The options passed in are the ones
        /// captured by Create_FieldTypeDescription.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] FieldTypeDescriptionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            // Converter is null, so the string converter comes from the options. Writes into the
            // object go through the __set_FieldTypeDescription_Description helper and not a direct
            // assignment.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldTypeDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldTypeDescription)obj).Description,
                Setter = static (obj, value) => __set_FieldTypeDescription_Description((global::Torridor.Core.FieldTypeDescription)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Description",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldTypeDescription).GetProperty("Description", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);

            // WhenWritingDefault makes the metadata path leave out Sortable when it is false. The
            // serialize handler below does the same, so both write paths give the same JSON.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldTypeDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldTypeDescription)obj).Sortable,
                Setter = static (obj, value) => __set_FieldTypeDescription_Sortable((global::Torridor.Core.FieldTypeDescription)obj, value!),
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Sortable",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldTypeDescription).GetProperty("Sortable", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Text.Json.Nodes.JsonObject?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.FieldTypeDescription),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.FieldTypeDescription)obj).Filter,
                Setter = static (obj, value) => __set_FieldTypeDescription_Filter((global::Torridor.Core.FieldTypeDescription)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Filter",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.FieldTypeDescription).GetProperty("Filter", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Text.Json.Nodes.JsonObject), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Text.Json.Nodes.JsonObject?>(options, info2);
            // Filter is marked non-nullable for reading and for writing. When the options respect
            // nullable annotations, a JSON null for Filter is rejected. The fast handler below
            // avoids the problem on output by skipping a null Filter.
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Writes a FieldTypeDescription as an object and drops members that hold null or false.
        /// For example, Description "Name", Sortable false and Filter null give only the
        /// Description property. Reading that output back gives the same values, because the
        /// missing members reach the constructor as null and false.
        /// </summary>
        private void FieldTypeDescriptionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Torridor.Core.FieldTypeDescription? value)
        {
            // A null instance becomes a JSON null, not an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // A null Description is left out and not written as null. Reading the object back
            // passes null to the constructor for the missing member anyway.
            var __valueDescription = value.Description;
            if (__valueDescription != null)
            {
                writer.WriteString(PropName_description, __valueDescription);
            }

            // Compares against false through the default comparer, so only a true Sortable is
            // written.
            var __valueSortable = value.Sortable;
            if (!global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(false, __valueSortable))
            {
                writer.WriteBoolean(PropName_sortable, __valueSortable);
            }

            var __valueFilter = value.Filter;
            if (__valueFilter != null)
            {
                // The nested object is written through the context's JsonObject type info, so the
                // node tree keeps its own content and shape.
                writer.WritePropertyName(PropName_filter);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __valueFilter, JsonObject);
            }

            // Closes the object opened by WriteStartObject. Every branch above writes only
            // complete name/value pairs, so the writer stays balanced.
            writer.WriteEndObject();
        }

        /// <summary>
        /// None of these parameters has a default value. A member missing from the payload reaches
        /// the constructor as the type default: null, false or null. Filter alone is marked
        /// non-nullable.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] FieldTypeDescriptionCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // The Position values 0, 1 and 2 must match the args indices cast in the creator
                // in Create_FieldTypeDescription. Swapping two entries would hand a value to the
                // wrong constructor argument.
                Name = "Description",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "Sortable",
                ParameterType = typeof(bool),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Filter",
                ParameterType = typeof(global::System.Text.Json.Nodes.JsonObject),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Same lazy caching as the FieldTypeDescription property: the first read resolves the
        /// metadata through Options, and later reads return the stored instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.GetRequest> GetRequest => _GetRequest ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.GetRequest>)Options.GetTypeInfo(typeof(global::Torridor.Core.GetRequest));

        /// <summary>
        /// Builds the GetRequest metadata the same way: a custom converter in the options takes
        /// over when the helper finds one, and otherwise a three-argument constructor delegate is
        /// used.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.GetRequest> Create_GetRequest(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Torridor.Core.GetRequest>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.GetRequest> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Torridor.Core.GetRequest>
                {
                    // Ids is cast as a non-nullable Guid[], while Fields and Include are cast as
                    // nullable string arrays. This matches the nullability declared in
                    // GetRequestCtorParamInit.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Torridor.Core.GetRequest((global::System.Guid[])args[0], (string[]?)args[1], (string[]?)args[2]),
                    PropertyMetadataInitializer = _ => GetRequestPropInit(options),
                    ConstructorParameterMetadataInitializer = GetRequestCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Torridor.Core.GetRequest).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, [typeof(global::System.Guid[]), typeof(string[]), typeof(string[])], null),
                    SerializeHandler = GetRequestSerializeHandler,
                    PolymorphismOptions = new(),
                    TypeClassifierFactory = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Torridor.Core.GetRequest>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches, so even converter-backed metadata records this context as its
            // resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the property metadata for Ids, Fields and Include, in the order the serialize
        /// handler writes them.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] GetRequestPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Guid[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.GetRequest),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.GetRequest)obj).Ids,
                Setter = static (obj, value) => __set_GetRequest_Ids((global::Torridor.Core.GetRequest)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Ids",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.GetRequest).GetProperty("Ids", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Guid[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Guid[]>(options, info0);
            // Ids is marked non-nullable for reading and for writing. When the options respect
            // nullable annotations, a JSON null for Ids is rejected instead of reaching the
            // constructor.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            // Fields keeps the nullable flags, so a JSON null or a missing member leaves it null,
            // and its elements may be null too.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?[]?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.GetRequest),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.GetRequest)obj).Fields,
                Setter = static (obj, value) => __set_GetRequest_Fields((global::Torridor.Core.GetRequest)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Fields",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.GetRequest).GetProperty("Fields", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string?[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?[]?>(options, info1);

            // Include is set up exactly like Fields: nullable array, nullable elements, no ignore
            // condition.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?[]?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Torridor.Core.GetRequest),
                Converter = null,
                Getter = static obj => ((global::Torridor.Core.GetRequest)obj).Include,
                Setter = static (obj, value) => __set_GetRequest_Include((global::Torridor.Core.GetRequest)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Include",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Torridor.Core.GetRequest).GetProperty("Include", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string?[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?[]?>(options, info2);

            return properties;
        }

        /// <summary>
        /// Writes a GetRequest directly and hands each array to the matching array handler. A
        /// property is left out only when its array is null.
        /// </summary>
        private void GetRequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Torridor.Core.GetRequest? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // A null Ids is skipped rather than written as null, even though the metadata marks it
            // non-nullable. The object then has no Ids member, and reading it back hands the
            // constructor a null Ids array unless required parameters are enforced.
            var __value_Ids = value.Ids;
            if (__value_Ids != null)
            {
                writer.WritePropertyName(PropName_ids);
                GuidArraySerializeHandler(writer, __value_Ids);
            }

            // Only a null array is left out. An empty array is still non-null, so its name is
            // written and the array handler writes its (empty) contents.
            var __value_Fields = value.Fields;
            if (__value_Fields != null)
            {
                writer.WritePropertyName(PropName_fields);
                StringArraySerializeHandler(writer, __value_Fields);
            }

            // Include follows the same rule as Fields and goes through the same string-array
            // handler.
            var __value_Include = value.Include;
            if (__value_Include != null)
            {
                writer.WritePropertyName(PropName_include);
                StringArraySerializeHandler(writer, __value_Include);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Of the three GetRequest parameters, only Ids has no default. Fields and Include default
        /// to null when the payload leaves them out.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] GetRequestCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Position 0 lines up with args[0] in the GetRequest creator. Being non-nullable
                // with no default, it is the one member a payload must carry when required
                // parameters are enforced.
                Name = "Ids",
                ParameterType = typeof(global::System.Guid[]),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Fields",
                ParameterType = typeof(string?[]),
                Position = 1,
                HasDefaultValue = true,
                DefaultValue = default(string?[]),
                IsNullable = true,
            },
            new()
            {
                Name = "Include",
                ParameterType = typeof(string?[]),
                Position = 2,
                HasDefaultValue = true,
                DefaultValue = default(string?[]),
                IsNullable = true,
            },
        };

        /// <summary>
        /// Caches the GuideSummary metadata with the same lazy ??= pattern as the other type
        /// properties.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.GuideSummary> GuideSummary => _GuideSummary ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.GuideSummary>)Options.GetTypeInfo(typeof(global::Torridor.Core.GuideSummary));

        /// <summary>
        /// Builds the GuideSummary metadata. When no runtime converter is found, it uses a
        /// constructor taking two strings and a string array.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.GuideSummary> Create_GuideSummary(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Torridor.Core.GuideSummary>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Torridor.Core.GuideSummary> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Torridor.Core.GuideSummary>
                {
                    // All three arguments are cast as non-nullable. Their matching entries, the
                    // reflection lookup on the next lines and the handler must keep the order
                    // string, string, string[].
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Torridor.Core.GuideSummary((string)args[0], (string)args[1], (string[])args[2]),
                    PropertyMetadataInitializer = _ => GuideSummaryPropInit(options),
                    ConstructorParameterMetadataInitializer = GuideSummaryCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Torridor.Core.GuideSummary).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, [typeof(string), typeof(string), typeof(string[])], null),
                    SerializeHandler = GuideSummarySerializeHandler,
                    PolymorphismOptions = new(),
                    TypeClassifierFactory = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Torridor.Core.GuideSummary>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // As with the other types, the result records this context as its originating resolver
            // on either branch.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS8618, CS0649, CS0169, CA1050, CA1861, CA1869, CS1591, SA1402, SA1649, SA1502
