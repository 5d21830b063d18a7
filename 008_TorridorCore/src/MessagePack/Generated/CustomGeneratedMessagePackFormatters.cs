#pragma warning disable 168 // variable declared but not used
#pragma warning disable 8631 // type does not satisfy the constraint in a nullability spec

using SerializerFoundation;
namespace MessagePack.Generated
{
    using IWriteBuffer = global::SerializerFoundation.IWriteBuffer;
    using IReadBuffer = global::SerializerFoundation.IReadBuffer;

    /// <summary>
    /// Writes and reads PluginFile as a two-element array in the order Path, Content. Array
    /// position is the only thing linking a value to its member, so reordering the writes breaks
    /// payloads already stored.
    /// </summary>
    internal sealed class Torridor_Core_PluginFileFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.PluginFile> where TWriteBuffer : struct, IWriteBuffer, allows ref struct where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Path;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]> f_Content;
        /// <summary>
        /// Copied from the resolver once in Initialize. When it is false, null members are written
        /// and read without complaint.
        /// </summary>
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            f_Path = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
            f_Content = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]>();
            this.validateNull = resolver.ValidateNullableAnnotations;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.PluginFile value)
        {
            // Enter and Exit bracket the whole body and must stay paired. A throw between them
            // skips Exit.
            state.Enter();
            // Reserves one byte, which is enough for a fixarray header because the count (2) is
            // below 16.
            buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference<TWriteBuffer>(ref buffer, 1), (uint)2));
            {
                string _v0 = value.Path;
                if (_v0 is null && this.validateNull)
                {
                    ThrowNullValueForNonNullableMemberOnSerialize("Path");
                }

                // When the resolver returns the built-in string formatter, the string is written
                // directly instead of through the interface call. Both branches must produce the
                // same bytes.
                if (this.f_Path is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
                {
                    WriteBufferExtensions.WriteString(ref buffer, _v0);
                }
                else
                {
                    f_Path.Serialize(ref buffer, ref state, _v0);
                }
            }

            byte[] _v1 = value.Content;
            if (_v1 is null && this.validateNull)
            {
                ThrowNullValueForNonNullableMemberOnSerialize("Content");
            }

            // Content is never null-checked here unless validation is on, so a null array reaches
            // the byte[] formatter as is.
            f_Content.Serialize(ref buffer, ref state, _v1);
            state.Exit();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.PluginFile value)
        {
            // A nil in place of the array is rejected because PluginFile is a struct and has no
            // null to hold it.
            if (ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                throw new MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.PluginFile'.");
            }

            // Fields are filled into a copy and assigned back only at the end. If a member throws,
            // the caller's value is left untouched.
            var _value = value;
            state.Enter();
            // The count comes from the payload, not from the member count. A shorter array leaves
            // the later members as they were in the incoming value. For example, a count of 1 sets
            // Path and keeps Content.
            var ____count = ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
            // Each array index selects a member, so the order must match Serialize.
            for (int ____i = 0; ____i < ____count; ____i++)
            {
                switch (____i)
                {
                case 0:
                    string _x;
                    if (this.f_Path is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
                    {
                        _x = ReadBufferExtensions.ReadString<TReadBuffer>(ref buffer);
                        if (this.validateNull && _x is null)
                        {
                            ThrowNullValueForNonNullableMember("Path");
                        }

                        _value.Path = _x;
                        break;
                    }

                    string _v0 = _value.Path;
                    this.f_Path.Deserialize(ref buffer, ref state, ref _v0);
                    if (this.validateNull && _v0 is null)
                    {
                        ThrowNullValueForNonNullableMember("Path");
                    }

                    _value.Path = _v0;
                    break;
                case 1:
                    {
                        byte[] _v1 = _value.Content;
                        f_Content.Deserialize(ref buffer, ref state, ref _v1);
                        if (this.validateNull && _v1 is null)
                        {
                            ThrowNullValueForNonNullableMember("Content");
                        }

                        _value.Content = _v1;
                        break;
                    }

                // Indices beyond the known members are skipped one value at a time. This lets a
                // longer array from a writer with more members still be read.
                default:
                    ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
                    break;
                }
            }

            state.Exit();
            value = _value;
        }

        /// <summary>
        /// NoInlining keeps the throw out of the hot read path. It is called only after a nil was
        /// read and validation is on.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new MessagePackSerializationException($"Member '{member}' of 'global::Torridor.Core.PluginFile' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        /// <summary>
        /// Called from Serialize before anything is written for that member. The header and earlier
        /// members may already be in the buffer.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new MessagePackSerializationException($"Member '{member}' of 'global::Torridor.Core.PluginFile' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }

    /// <summary>
    /// Writes and reads ModelSaveResult as a four-element array: Success, Error, ModelVersion,
    /// Stale.
    /// </summary>
    internal sealed class Torridor_Core_ModelSaveResultFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.ModelSaveResult> where TWriteBuffer : struct, IWriteBuffer, allows ref struct where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Error;
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            f_Error = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
            this.validateNull = resolver.ValidateNullableAnnotations;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.ModelSaveResult value)
        {
            state.Enter();
            // Reserves two bytes: one for the fixarray header and one for the boolean, since
            // MessagePack writes true and false as a single byte.
            ref byte _ref = ref global::SerializerFoundation.WriteBufferExtensions.GetReference<TWriteBuffer>(ref buffer, 2);
            int hcount = 0;
            // hcount accumulates the bytes written so each primitive lands right after the
            // previous one. It is advanced once, after both writes.
            hcount += MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref _ref, hcount), (uint)4);
            hcount += MessagePackPrimitives.UnsafeWriteBoolean(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref _ref, hcount), value.Success);
            buffer.Advance(hcount);
            {
                string _v0 = value.Error;
                if (_v0 is null && this.validateNull)
                {
                    ThrowNullValueForNonNullableMemberOnSerialize("Error");
                }

                if (this.f_Error is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
                {
                    WriteBufferExtensions.WriteString(ref buffer, _v0);
                }
                else
                {
                    f_Error.Serialize(ref buffer, ref state, _v0);
                }
            }
            {
                // Reserves six bytes: up to five for an Int32, which is a marker byte plus four
                // bytes, and one for the trailing boolean.
                ref byte _ref0 = ref global::SerializerFoundation.WriteBufferExtensions.GetReference<TWriteBuffer>(ref buffer, 6);
                int hcount0 = 0;
                // An Int32 may take fewer than five bytes. hcount0 records the actual length, so
                // only that many bytes are advanced. For example, 3 takes one byte, giving a total
                // of 2.
                hcount0 += MessagePackPrimitives.UnsafeWriteInt32(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref _ref0, hcount0), value.ModelVersion);
                hcount0 += MessagePackPrimitives.UnsafeWriteBoolean(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref _ref0, hcount0), value.Stale);
                buffer.Advance(hcount0);
            }

            state.Exit();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.ModelSaveResult value)
        {
            if (ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                throw new MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.ModelSaveResult'.");
            }

            var _value = value;
            state.Enter();
            // A payload with fewer than four elements keeps the incoming values for the missing
            // trailing members.
            var ____count = ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
            for (int ____i = 0; ____i < ____count; ____i++)
            {
                switch (____i)
                {
                case 0:
                    // Index 0 must hold a boolean. Any other type makes the read throw.
                    _value.Success = ReadBufferExtensions.ReadBoolean<TReadBuffer>(ref buffer);
                    break;
                case 1:
                    string _x;
                    if (this.f_Error is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
                    {
                        _x = ReadBufferExtensions.ReadString<TReadBuffer>(ref buffer);
                        if (this.validateNull && _x is null)
                        {
                            ThrowNullValueForNonNullableMember("Error");
                        }

                        _value.Error = _x;
                        break;
                    }

                    string _v0 = _value.Error;
                    this.f_Error.Deserialize(ref buffer, ref state, ref _v0);
                    if (this.validateNull && _v0 is null)
                    {
                        ThrowNullValueForNonNullableMember("Error");
                    }

                    _value.Error = _v0;
                    break;
                case 2:
                    // Index 2 is read as Int32 and must match the Int32 written as ModelVersion.
                    _value.ModelVersion = ReadBufferExtensions.ReadInt32<TReadBuffer>(ref buffer);
                    break;
                case 3:
                    _value.Stale = ReadBufferExtensions.ReadBoolean<TReadBuffer>(ref buffer);
                    break;
                default:
                    ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
                    break;
                }
            }

            state.Exit();
            value = _value;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new MessagePackSerializationException($"Member '{member}' of 'global::Torridor.Core.ModelSaveResult' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new MessagePackSerializationException($"Member '{member}' of 'global::Torridor.Core.ModelSaveResult' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }

    /// <summary>
    /// Writes and reads ModelDocuments as a three-element array: Documents, ModelVersion,
    /// ActiveModelKey.
    /// </summary>
    internal sealed class Torridor_Core_ModelDocumentsFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.ModelDocuments> where TWriteBuffer : struct, IWriteBuffer, allows ref struct where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string[]> f_Documents;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_ActiveModelKey;
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            f_Documents = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string[]>();
            f_ActiveModelKey = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
            this.validateNull = resolver.ValidateNullableAnnotations;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.ModelDocuments value)
        {
            state.Enter();
            // The header count of 3 must equal the number of values written below.
            buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference<TWriteBuffer>(ref buffer, 1), (uint)3));
            {
                string[] _v0 = value.Documents;
                if (_v0 is null && this.validateNull)
                {
                    ThrowNullValueForNonNullableMemberOnSerialize("Documents");
                }

                // The whole string array goes through the resolver's string[] formatter.
                // Individual elements are not checked for null here.
                f_Documents.Serialize(ref buffer, ref state, _v0);
            }

            // Reserves five bytes, the largest encoding of an Int32. Only the bytes actually
            // written are advanced.
            buffer.Advance(MessagePackPrimitives.UnsafeWriteInt32(ref global::SerializerFoundation.WriteBufferExtensions.GetReference<TWriteBuffer>(ref buffer, 5), value.ModelVersion));
            {
                string _v2 = value.ActiveModelKey;
                if (_v2 is null && this.validateNull)
                {
                    ThrowNullValueForNonNullableMemberOnSerialize("ActiveModelKey");
                }

                if (this.f_ActiveModelKey is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
                {
                    WriteBufferExtensions.WriteString(ref buffer, _v2);
                }
                else
                {
                    f_ActiveModelKey.Serialize(ref buffer, ref state, _v2);
                }
            }

            state.Exit();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.ModelDocuments value)
        {
            if (ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                throw new MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.ModelDocuments'.");
            }

            var _value = value;
            state.Enter();
            var ____count = ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
            for (int ____i = 0; ____i < ____count; ____i++)
            {
                switch (____i)
                {
                // Index order must match Serialize: Documents first, then ModelVersion, then
                // ActiveModelKey.
                case 0:
                    {
                        string[] _v0 = _value.Documents;
                        f_Documents.Deserialize(ref buffer, ref state, ref _v0);
                        if (this.validateNull && _v0 is null)
                        {
                            ThrowNullValueForNonNullableMember("Documents");
                        }

                        _value.Documents = _v0;
                        break;
                    }

                case 1:
                    // ModelVersion is written inline in Serialize, but it is read with the generic
                    // Int32 reader. Any integer encoding that fits an Int32 is accepted.
                    _value.ModelVersion = ReadBufferExtensions.ReadInt32<TReadBuffer>(ref buffer);
                    break;
                case 2:
                    string _x0;
                    if (this.f_ActiveModelKey is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
                    {
                        _x0 = ReadBufferExtensions.ReadString<TReadBuffer>(ref buffer);
                        if (this.validateNull && _x0 is null)
                        {
                            ThrowNullValueForNonNullableMember("ActiveModelKey");
                        }

                        _value.ActiveModelKey = _x0;
                        break;
                    }

                    string _v2 = _value.ActiveModelKey;
                    this.f_ActiveModelKey.Deserialize(ref buffer, ref state, ref _v2);
                    if (this.validateNull && _v2 is null)
                    {
                        ThrowNullValueForNonNullableMember("ActiveModelKey");
                    }

                    _value.ActiveModelKey = _v2;
                    break;
                default:
                    ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
                    break;
                }
            }

            state.Exit();
            value = _value;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new MessagePackSerializationException($"Member '{member}' of 'global::Torridor.Core.ModelDocuments' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new MessagePackSerializationException($"Member '{member}' of 'global::Torridor.Core.ModelDocuments' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }

    /// <summary>
    /// Writes and reads LiveQuery as a two-element array: Id, then Query.
    /// </summary>
    internal sealed class Torridor_Core_LiveQueryFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.LiveQuery> where TWriteBuffer : struct, IWriteBuffer, allows ref struct where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_Id;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQuery> f_Query;
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            f_Id = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            f_Query = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQuery>();
            this.validateNull = resolver.ValidateNullableAnnotations;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.LiveQuery value)
        {
            state.Enter();
            buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference<TWriteBuffer>(ref buffer, 1), (uint)2));
            // Id is a Guid, which is a value type, so it has no null check.
            f_Id.Serialize(ref buffer, ref state, value.Id);
            {
                global::Torridor.Data.Querying.ObjectQuery _v1 = value.Query;
                if (_v1 is null && this.validateNull)
                {
                    ThrowNullValueForNonNullableMemberOnSerialize("Query");
                }

                // With validation off, a null Query is handed to the ObjectQuery formatter as is.
                f_Query.Serialize(ref buffer, ref state, _v1);
            }

            state.Exit();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.LiveQuery value)
        {
            if (ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                throw new MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.LiveQuery'.");
            }

            var _value = value;
            state.Enter();
            var ____count = ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
            for (int ____i = 0; ____i < ____count; ____i++)
            {
                switch (____i)
                {
                case 0:
                    // The current Id is passed by ref so the formatter can fill it in place. It is
                    // then stored back into the copy.
                    global::System.Guid _v0 = _value.Id;
                    f_Id.Deserialize(ref buffer, ref state, ref _v0);
                    _value.Id = _v0;
                    break;
                case 1:
                    {
                        global::Torridor.Data.Querying.ObjectQuery _v1 = _value.Query;
                        f_Query.Deserialize(ref buffer, ref state, ref _v1);
                        if (this.validateNull && _v1 is null)
                        {
                            ThrowNullValueForNonNullableMember("Query");
                        }

                        _value.Query = _v1;
                        break;
                    }

                default:
                    ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
                    break;
                }
            }

            state.Exit();
            value = _value;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new MessagePackSerializationException($"Member '{member}' of 'global::Torridor.Core.LiveQuery' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new MessagePackSerializationException($"Member '{member}' of 'global::Torridor.Core.LiveQuery' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }

    /// <summary>
    /// Writes and reads LiveQueryResult as a three-element array: Id, Result, At.
    /// </summary>
    internal sealed class Torridor_Core_LiveQueryResultFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.LiveQueryResult> where TWriteBuffer : struct, IWriteBuffer, allows ref struct where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_Id;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQueryResult> f_Result;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId> f_At;
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            f_Id = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            f_Result = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQueryResult>();
            f_At = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId>();
            this.validateNull = resolver.ValidateNullableAnnotations;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.LiveQueryResult value)
        {
            state.Enter();
            // The condition depends only on the size of CommitId, so it is fixed for each build.
            // EnsureStack runs only when 24 plus that size reaches 512 bytes. For example, a
            // 16-byte CommitId gives 40, and the call is skipped.
            if (24 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.DatabaseLayer.CommitId>() >= 512)
            {
#pragma warning disable CS0162 // unreachable code detected.
                SourceGeneratorHelper.EnsureStack();
#pragma warning restore CS0162 // unreachable code detected.
            }

            buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference<TWriteBuffer>(ref buffer, 1), (uint)3));
            f_Id.Serialize(ref buffer, ref state, value.Id);
            {
                global::Torridor.Data.Querying.ObjectQueryResult _v1 = value.Result;
                if (_v1 is null && this.validateNull)
                {
                    ThrowNullValueForNonNullableMemberOnSerialize("Result");
                }

                f_Result.Serialize(ref buffer, ref state, _v1);
            }

            // At is written last and read at index 2. No null check is made, because it is passed
            // straight to its formatter.
            f_At.Serialize(ref buffer, ref state, value.At);
            state.Exit();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.LiveQueryResult value)
        {
            if (ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                throw new MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.LiveQueryResult'.");
            }

            var _value = value;
            state.Enter();
            // This uses the same fixed size test as Serialize, so reading and writing take the
            // same stack path.
            if (24 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.DatabaseLayer.CommitId>() >= 512)
            {
#pragma warning disable CS0162 // unreachable code detected.
                SourceGeneratorHelper.EnsureStack();
#pragma warning restore CS0162 // unreachable code detected.
            }

            // A two-element payload leaves At unchanged from the incoming value. A one-element
            // payload also keeps Result unchanged.
            var ____count = ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
            for (int ____i = 0; ____i < ____count; ____i++)
            {
                switch (____i)
                {
                case 0:
                    global::System.Guid _v0 = _value.Id;
                    f_Id.Deserialize(ref buffer, ref state, ref _v0);
                    _value.Id = _v0;
                    break;
                case 1:
                    {
                        global::Torridor.Data.Querying.ObjectQueryResult _v1 = _value.Result;
                        f_Result.Deserialize(ref buffer, ref state, ref _v1);
                        if (this.validateNull && _v1 is null)
                        {
                            ThrowNullValueForNonNullableMember("Result");
                        }

                        _value.Result = _v1;
                        break;
                    }

                case 2:
                    {
                        // The existing At is passed in by ref, so the formatter may fill it
                        // starting from the caller's value.
                        global::Torridor.Data.DatabaseLayer.CommitId _v2 = _value.At;
                        f_At.Deserialize(ref buffer, ref state, ref _v2);
                        _value.At = _v2;
                        break;
                    }

                // Elements past index 2 are skipped, not rejected.
                default:
                    ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
                    break;
                }
            }

            state.Exit();
            value = _value;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new MessagePackSerializationException($"Member '{member}' of 'global::Torridor.Core.LiveQueryResult' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new MessagePackSerializationException($"Member '{member}' of 'global::Torridor.Core.LiveQueryResult' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }
}
