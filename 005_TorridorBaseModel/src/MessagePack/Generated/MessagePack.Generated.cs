/*
 * Supplies MessagePack formatters for the Torridor base-model types and hooks them into the
 * library when the assembly loads. The two value types get formatters written out here: each
 * writes its members as a positional array and reads them back by array index.
 * GeneratedMessagePackFormatterFactory maps a requested type to a fresh formatter instance, and
 * GeneratedMessagePackRegistration registers every supported type with that single factory from a
 * module initializer. A formatter's Initialize must run before Serialize or Deserialize, because
 * both read the fields it sets. The disabled warnings stay suppressed across the whole file and
 * are restored after the namespace closes.
 */
#pragma warning disable CS9273
#pragma warning disable CS0105

using SerializerFoundation;
namespace MessagePack.Generated
{
    /// <summary>
    /// Encodes BlobHandle as a five-element array in a fixed order: Guid, Size, Width, Height,
    /// MediaType. Deserialize assigns each element to a member chosen by its position, so
    /// reordering the writes in Serialize without changing the switch cases would put values into
    /// the wrong members.
    /// </summary>
    internal sealed class Torridor_BaseModel_Values_BlobHandleFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.BaseModel.Values.BlobHandle> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
    {
        /// <summary>
        /// Resolved once in Initialize and reused on every call. It stays null until Initialize
        /// runs, so calling Serialize or Deserialize first would fail when they reach this field.
        /// </summary>
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_Guid;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_MediaType;
        /// <summary>
        /// Copied from the resolver in Initialize, so changing the resolver's setting afterwards
        /// has no effect on a formatter that is already initialized. When true, a null MediaType
        /// throws in both directions.
        /// </summary>
        private bool validateNull;
        
        /// <summary>
        /// Asks the resolver for a formatter for each member type that is not written inline, then
        /// caches the nullable-annotation setting. The other methods rely on all three assignments
        /// having been made.
        /// </summary>
        public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
        {
            this.f_Guid = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            this.f_MediaType = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
            this.validateNull = resolver.ValidateNullableAnnotations;
        }
        
        /// <summary>
        /// Writes the array header, delegates Guid to its formatter, writes the three integers
        /// directly into reserved space, and writes MediaType either directly or through its
        /// formatter. The Enter and Exit calls on the shared state bracket the whole object.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.BaseModel.Values.BlobHandle value)
        {
            state.Enter();
            // One byte is reserved because a MessagePack fixarray header for a count of 5 fits in
            // a single byte. Advance then moves past exactly the bytes the primitive reports it
            // wrote.
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 5));
            this.f_Guid.Serialize(ref buffer, ref state, value.Guid);
            // Reserves 19 bytes for the three integers in one block. That is enough for the
            // largest MessagePack encodings of one Int64 (up to 9 bytes) and two Int32 values (up
            // to 5 bytes each): 9 + 5 + 5 = 19.
            ref byte dataRef = ref buffer.GetReference(19);
            var offset = 0;
            // Each write returns the number of bytes it produced, and the running offset places
            // the next value right after it. For example, if Size needed 3 bytes and Width 1,
            // Height starts at offset 4.
            offset += global::MessagePack.MessagePackPrimitives.UnsafeWriteInt64(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref dataRef, offset), value.Size);
            offset += global::MessagePack.MessagePackPrimitives.UnsafeWriteInt32(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref dataRef, offset), value.Width);
            offset += global::MessagePack.MessagePackPrimitives.UnsafeWriteInt32(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref dataRef, offset), value.Height);
            // Commits only the bytes actually written, not the full 19 reserved. For example, if
            // the three values took 5 bytes, the buffer moves forward by 5.
            buffer.Advance(offset);
            string member4 = value.MediaType;
            // With validation off, a null MediaType goes on to the writer below unchanged. With
            // validation on, serialization stops here before anything for this member is written.
            if (member4 is null && this.validateNull)
            {
                global::MessagePack.Generated.Torridor_BaseModel_Values_BlobHandleFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("MediaType");
            }
            // When the resolver returned the built-in string formatter, the string is written
            // straight to the buffer and the interface call is skipped. Any other resolved
            // formatter is called instead, so a substitute string formatter is still honored.
            if (f_MediaType is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
            {
                global::SerializerFoundation.WriteBufferExtensions.WriteString(ref buffer, member4);
            }
            else
            {
                this.f_MediaType.Serialize(ref buffer, ref state, member4);
            }

            // Only reached when every member was written; an exception thrown above leaves this
            // call unmade.
            state.Exit();
        }
        
        /// <summary>
        /// Reads an array and fills members by element index, starting from the incoming value.
        /// Members whose index falls beyond the array length keep whatever value held. For example,
        /// a 3-element array sets Guid, Size and Width, while Height and MediaType are left as
        /// passed in.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.BaseModel.Values.BlobHandle value)
        {
            // A nil in place of the array is rejected outright, since the target is a non-nullable
            // struct with no null state to store.
            if (buffer.TryReadNil())
            {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.BaseModel.Values.BlobHandle'.");
            }

            // Works on a local copy and writes it back to value only after the loop completes, so
            // an exception partway through leaves the caller's value untouched.
            global::Torridor.BaseModel.Values.BlobHandle result = value;
            state.Enter();
            var length = buffer.ReadArrayHeader(ref state);
            // The element count comes from the payload itself. The switch maps indices 0 to 4 onto
            // members, and every further index falls through to the default case.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        // The Guid formatter takes its target by ref, so the current Guid is
                        // copied out, deserialized in place, and assigned back to the struct's
                        // member.
                        global::System.Guid member0 = result.Guid;
                        this.f_Guid.Deserialize(ref buffer, ref state, ref member0);
                        result.Guid = member0;
                        break;
                    case 1:
                        result.Size = buffer.ReadInt64();
                        break;
                    case 2:
                        result.Width = buffer.ReadInt32();
                        break;
                    case 3:
                        result.Height = buffer.ReadInt32();
                        break;
                    case 4:
                        // Mirrors the serialize-side check. The built-in string formatter's path
                        // reads the string directly, and the null check runs afterward so a nil
                        // string triggers the exception only when validation is on.
                        if (f_MediaType is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
                        {
                            string member4d = buffer.ReadString();
                            if (this.validateNull && member4d is null)
                            {
                                global::MessagePack.Generated.Torridor_BaseModel_Values_BlobHandleFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("MediaType");
                            }

                            result.MediaType = member4d;
                        }
                        else
                        {
                            // Seeds the local with the current MediaType before delegating,
                            // because the substitute formatter receives the value by ref and may
                            // read it.
                            string member4d = result.MediaType;
                            this.f_MediaType.Deserialize(ref buffer, ref state, ref member4d);
                            if (this.validateNull && member4d is null)
                            {
                                global::MessagePack.Generated.Torridor_BaseModel_Values_BlobHandleFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("MediaType");
                            }

                            result.MediaType = member4d;
                        }

                        break;
                        // Elements past index 4 are read past and discarded, so an array longer
                        // than five elements still deserializes without error.
                        default:
                        buffer.Skip();
                        break;
                }
            }

            state.Exit();
            // Copies the fully built local back to the caller's ref parameter in a single
            // assignment.
            value = result;
            return;
        }

        /// <summary>
        /// The throw is kept in its own non-inlined method, which keeps the exception-building code
        /// out of the Deserialize body that calls it.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.BaseModel.Values.BlobHandle' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        /// <summary>
        /// Serialize-side counterpart of the helper above, with a message that describes a null
        /// value rather than a nil in the payload.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.BaseModel.Values.BlobHandle' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }

    /// <summary>
    /// Encodes HeldBlob as a three-element array of Guids: ObjId, FieldId, Blob. Unlike BlobHandle,
    /// it builds a new value through the constructor instead of updating the incoming one, and it
    /// can reject arrays that are too short.
    /// </summary>
    internal sealed class Torridor_BaseModel_Values_HeldBlobFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.BaseModel.Values.HeldBlob> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
    {
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_ObjId;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_FieldId;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_Blob;
        /// <summary>
        /// Copied from the resolver's ValidateRequiredMembers during Initialize. When true,
        /// Deserialize throws if the payload array has fewer than three elements.
        /// </summary>
        private bool validateRequired;
        
        public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
        {
            this.f_ObjId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            this.f_FieldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            this.f_Blob = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            this.validateRequired = resolver.ValidateRequiredMembers;
        }
        
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.BaseModel.Values.HeldBlob value)
        {
            state.Enter();
            // The count written here, 3, must equal the number of Serialize calls below, and their
            // order must match cases 0, 1 and 2 in Deserialize.
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 3));
            this.f_ObjId.Serialize(ref buffer, ref state, value.ObjId);
            this.f_FieldId.Serialize(ref buffer, ref state, value.FieldId);
            this.f_Blob.Serialize(ref buffer, ref state, value.Blob);
            state.Exit();
        }
        
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.BaseModel.Values.HeldBlob value)
        {
            if (buffer.TryReadNil())
            {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.BaseModel.Values.HeldBlob'.");
            }

            // Each term starts as Guid.Empty, so any member absent from a short array ends up as
            // Guid.Empty when validation is off.
            global::System.Guid term_ObjId;
            term_ObjId = global::System.Guid.Empty;
            global::System.Guid term_FieldId;
            term_FieldId = global::System.Guid.Empty;
            global::System.Guid term_Blob;
            term_Blob = global::System.Guid.Empty;
            // Enter is called only after the nil check has passed, so a rejected nil never touches
            // the state.
            state.Enter();
            var length = buffer.ReadArrayHeader(ref state);
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        this.f_ObjId.Deserialize(ref buffer, ref state, ref term_ObjId);
                        break;
                    case 1:
                        this.f_FieldId.Deserialize(ref buffer, ref state, ref term_FieldId);
                        break;
                    case 2:
                        this.f_Blob.Deserialize(ref buffer, ref state, ref term_Blob);
                        break;
                        default:
                        buffer.Skip();
                        break;
                }
            }

            // Checked after the loop, so every element present has already been consumed from the
            // buffer before the exception is thrown. For example, a 2-element payload with
            // validation on throws, naming Blob as the missing member.
            if (this.validateRequired && length < 3)
            {
                global::MessagePack.Generated.Torridor_BaseModel_Values_HeldBlobFormatter<TWriteBuffer, TReadBuffer>.ThrowMissingRequiredMember(length);
            }

            state.Exit();
            // Constructed from the three terms in declaration order. The incoming value is ignored
            // entirely and replaced.
            value = new global::Torridor.BaseModel.Values.HeldBlob(term_ObjId, term_FieldId, term_Blob);
            return;
        }

        /// <summary>
        /// Maps the element count to the first member that is missing: a count of 0 or less gives
        /// ObjId, 1 gives FieldId, and 2 gives Blob. The default arm also covers larger counts, but
        /// the only caller passes counts below 3.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowMissingRequiredMember(int count)
        {
            string member = count switch
            {
                <= 0 => "ObjId",
                <= 1 => "FieldId",
                _ => "Blob",
            };
            throw new global::MessagePack.MessagePackSerializationException("Required member '" + member + "' of 'global::Torridor.BaseModel.Values.HeldBlob' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
        }
    }

    /// <summary>
    /// Single shared factory that the registration code hands to the library for every supported
    /// type. It has no state of its own and only builds new formatter objects.
    /// </summary>
    internal sealed class GeneratedMessagePackFormatterFactory : global::MessagePack.MessagePackFormatterFactory
    {
        /// <summary>
        /// The private constructor below means this field holds the only instance the factory can
        /// have.
        /// </summary>
        public static readonly GeneratedMessagePackFormatterFactory Instance = new GeneratedMessagePackFormatterFactory();

        private GeneratedMessagePackFormatterFactory()
        {
        }
        
        /// <summary>
        /// Compares the requested type against each supported type in turn and returns a new,
        /// uninitialized formatter for the first match. Entity types get the EntityWireFormatter
        /// nested in that type, and the two value types get the formatters defined above. Adding a
        /// type requires both a branch here and a matching Register call.
        /// </summary>
        public override object CreateFormatter<TWriteBuffer, TReadBuffer>(global::System.Type type)
        {
            if (type == typeof(global::Torridor.BaseModel.Entities.ActionRule))
            {
                return new global::Torridor.BaseModel.Entities.ActionRule.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.CreateRule))
            {
                return new global::Torridor.BaseModel.Entities.CreateRule.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.Dashboard))
            {
                return new global::Torridor.BaseModel.Entities.Dashboard.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.Favorite))
            {
                return new global::Torridor.BaseModel.Entities.Favorite.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.FieldRule))
            {
                return new global::Torridor.BaseModel.Entities.FieldRule.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.File))
            {
                return new global::Torridor.BaseModel.Entities.File.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.FileSystemEntry))
            {
                return new global::Torridor.BaseModel.Entities.FileSystemEntry.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.Folder))
            {
                return new global::Torridor.BaseModel.Entities.Folder.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.NavigationEntry))
            {
                return new global::Torridor.BaseModel.Entities.NavigationEntry.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.NavigationItem))
            {
                return new global::Torridor.BaseModel.Entities.NavigationItem.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.ObjectLayout))
            {
                return new global::Torridor.BaseModel.Entities.ObjectLayout.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.ObjectRule))
            {
                return new global::Torridor.BaseModel.Entities.ObjectRule.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.Plugin))
            {
                return new global::Torridor.BaseModel.Entities.Plugin.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.ProjectRoot))
            {
                return new global::Torridor.BaseModel.Entities.ProjectRoot.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.Role))
            {
                return new global::Torridor.BaseModel.Entities.Role.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.RoleFieldRulesLink))
            {
                return new global::Torridor.BaseModel.Entities.RoleFieldRulesLink.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.RoleObjectRulesLink))
            {
                return new global::Torridor.BaseModel.Entities.RoleObjectRulesLink.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.RoleUsersLink))
            {
                return new global::Torridor.BaseModel.Entities.RoleUsersLink.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.RootEntity))
            {
                return new global::Torridor.BaseModel.Entities.RootEntity.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.Rule))
            {
                return new global::Torridor.BaseModel.Entities.Rule.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.SaveAction))
            {
                return new global::Torridor.BaseModel.Entities.SaveAction.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.Setting))
            {
                return new global::Torridor.BaseModel.Entities.Setting.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.Tag))
            {
                return new global::Torridor.BaseModel.Entities.Tag.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.TestDataGenerator))
            {
                return new global::Torridor.BaseModel.Entities.TestDataGenerator.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.User))
            {
                return new global::Torridor.BaseModel.Entities.User.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.Validation))
            {
                return new global::Torridor.BaseModel.Entities.Validation.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.Validator))
            {
                return new global::Torridor.BaseModel.Entities.Validator.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Entities.View))
            {
                return new global::Torridor.BaseModel.Entities.View.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Values.BlobHandle))
            {
                return new global::MessagePack.Generated.Torridor_BaseModel_Values_BlobHandleFormatter<TWriteBuffer, TReadBuffer>();
            }

            if (type == typeof(global::Torridor.BaseModel.Values.HeldBlob))
            {
                return new global::MessagePack.Generated.Torridor_BaseModel_Values_HeldBlobFormatter<TWriteBuffer, TReadBuffer>();
            }

            // Returns null for any type not listed above.
            return null;
        }
        
        /// <summary>
        /// The non-generic overload returns null for every input, so formatters come only from the
        /// generic CreateFormatter above.
        /// </summary>
        public override object CreateFormatter(global::System.Type writeBufferType, global::System.Type readBufferType, global::System.Type valueType)
        {
            return null;
        }
    }

    /// <summary>
    /// Links every supported type to the shared factory. The list of types here matches the
    /// branches in CreateFormatter one for one.
    /// </summary>
    internal static class GeneratedMessagePackRegistration
    {
        /// <summary>
        /// As a module initializer, Register runs when the module loads, before other code in the
        /// module executes, so the registrations are already in place before any serializer call
        /// inside this module.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializerAttribute]
        internal static void Register()
        {
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.ActionRule>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.CreateRule>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.Dashboard>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.Favorite>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.FieldRule>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.File>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.FileSystemEntry>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.Folder>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.NavigationEntry>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.NavigationItem>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.ObjectLayout>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.ObjectRule>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.Plugin>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.ProjectRoot>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.Role>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.RoleFieldRulesLink>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.RoleObjectRulesLink>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.RoleUsersLink>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.RootEntity>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.Rule>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.SaveAction>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.Setting>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.Tag>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.TestDataGenerator>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.User>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.Validation>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.Validator>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Entities.View>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            // The two value types are registered with the same factory instance as the entities,
            // which serves them the formatters defined in this namespace.
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Values.BlobHandle>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.BaseModel.Values.HeldBlob>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        }
    }
}
#pragma warning restore CS9273
#pragma warning restore CS0105
