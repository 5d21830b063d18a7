using System;
using System.Buffers;
using MessagePack;
using SerializerFoundation;

namespace MessagePack.Generated {
    internal sealed class Torridor_Core_CreateProjectResultFormatter<TWriteBuffer,TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.CreateProjectResult> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.Localization.Text?> f_Error;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::System.Guid> f_ProjectId;

        public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
            f_Error = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.Localization.Text?>();
            f_ProjectId = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::System.Guid>();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.CreateProjectResult value)
        {
            state.Enter();
            if (16 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.Localization.Text?>() >= 512) {
                SourceGeneratorHelper.EnsureStack();
            }
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 2));
            f_Error.Serialize(ref buffer, ref state, value.@Error);
            f_ProjectId.Serialize(ref buffer, ref state, value.@ProjectId);
            state.Exit();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.CreateProjectResult value)
        {
            if (buffer.TryReadNil()) {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.CreateProjectResult'.");
            }
            global::Torridor.Core.CreateProjectResult deserializeTemp000 = value;
            state.Enter();
            if (16 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.Localization.Text?>() >= 512) {
                SourceGeneratorHelper.EnsureStack();
            }
            var length = buffer.ReadArrayHeader(ref state);
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                    var tmp0 = deserializeTemp000.@Error;
                    f_Error.Deserialize(ref buffer, ref state, ref tmp0);
                    deserializeTemp000.@Error = tmp0;
                    break;
                    case 1:
                    var tmp1 = deserializeTemp000.@ProjectId;
                    f_ProjectId.Deserialize(ref buffer, ref state, ref tmp1);
                    deserializeTemp000.@ProjectId = tmp1;
                    break;
                    default:
                        buffer.Skip();
                        continue;
                }
            }
            
            state.Exit();
            value = deserializeTemp000;
        }
    }
    internal sealed class Torridor_Core_CreateUserResultFormatter<TWriteBuffer,TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.CreateUserResult> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.Localization.Text?> f_Error;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.CreatedUser?> f_Created;

        public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
            f_Error = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.Localization.Text?>();
            f_Created = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.CreatedUser?>();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.CreateUserResult value)
        {
            state.Enter();
            if (global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.Localization.Text?>() + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Core.CreatedUser?>() >= 512) {
                SourceGeneratorHelper.EnsureStack();
            }
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 2));
            f_Error.Serialize(ref buffer, ref state, value.@Error);
            f_Created.Serialize(ref buffer, ref state, value.@Created);
            state.Exit();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.CreateUserResult value)
        {
            if (buffer.TryReadNil()) {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.CreateUserResult'.");
            }
            global::Torridor.Core.CreateUserResult deserializeTemp000 = value;
            state.Enter();
            if (global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.Localization.Text?>() + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Core.CreatedUser?>() >= 512) {
                SourceGeneratorHelper.EnsureStack();
            }
            var length = buffer.ReadArrayHeader(ref state);
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                    var tmp0 = deserializeTemp000.@Error;
                    f_Error.Deserialize(ref buffer, ref state, ref tmp0);
                    deserializeTemp000.@Error = tmp0;
                    break;
                    case 1:
                    var tmp1 = deserializeTemp000.@Created;
                    f_Created.Deserialize(ref buffer, ref state, ref tmp1);
                    deserializeTemp000.@Created = tmp1;
                    break;
                    default:
                        buffer.Skip();
                        continue;
                }
            }
            
            state.Exit();
            value = deserializeTemp000;
        }
    }
    internal sealed class Torridor_Core_CreatedUserFormatter<TWriteBuffer,TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.CreatedUser> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::System.Guid> f_AccountId;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,string> f_Name;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,string> f_Email;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.Localization.Text?> f_EmailError;
        private bool validateNull;

        public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
            f_AccountId = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::System.Guid>();
            f_Name = resolver.GetFormatter<TWriteBuffer,TReadBuffer,string>();
            f_Email = resolver.GetFormatter<TWriteBuffer,TReadBuffer,string>();
            f_EmailError = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.Localization.Text?>();
            validateNull = resolver.ValidateNullableAnnotations;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.CreatedUser value)
        {
            state.Enter();
            if (32 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.Localization.Text?>() >= 512) {
                SourceGeneratorHelper.EnsureStack();
            }
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 4));
            f_AccountId.Serialize(ref buffer, ref state, value.@AccountId);
            var tmp_Name = value.@Name;
            if (tmp_Name == null && validateNull) {
                ThrowNullValueForNonNullableMemberOnSerialize("Name");
            }
            if (f_Name is global::MessagePack.Formatters.StringFormatter<TWriteBuffer,TReadBuffer>) {
                buffer.WriteString(tmp_Name);
            } else {
                f_Name.Serialize(ref buffer, ref state, tmp_Name);
            }
            var tmp_Email = value.@Email;
            if (tmp_Email == null && validateNull) {
                ThrowNullValueForNonNullableMemberOnSerialize("Email");
            }
            if (f_Email is global::MessagePack.Formatters.StringFormatter<TWriteBuffer,TReadBuffer>) {
                buffer.WriteString(tmp_Email);
            } else {
                f_Email.Serialize(ref buffer, ref state, tmp_Email);
            }
            f_EmailError.Serialize(ref buffer, ref state, value.@EmailError);
            state.Exit();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.CreatedUser value)
        {
            if (buffer.TryReadNil()) {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.CreatedUser'.");
            }
            global::Torridor.Core.CreatedUser deserializeTemp000 = value;
            state.Enter();
            if (32 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.Localization.Text?>() >= 512) {
                SourceGeneratorHelper.EnsureStack();
            }
            var length = buffer.ReadArrayHeader(ref state);
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                    var tmp0 = deserializeTemp000.@AccountId;
                    f_AccountId.Deserialize(ref buffer, ref state, ref tmp0);
                    deserializeTemp000.@AccountId = tmp0;
                    break;
                    case 1:
                    if (f_Name is global::MessagePack.Formatters.StringFormatter<TWriteBuffer,TReadBuffer>) {
                        deserializeTemp000.@Name = buffer.ReadString();
                        if (validateNull && deserializeTemp000.@Name == null) {
                            ThrowNullValueForNonNullableMember("Name");
                        }
                    } else {
                        var tmp1 = deserializeTemp000.@Name;
                        f_Name.Deserialize(ref buffer, ref state, ref tmp1);
                        if (validateNull && tmp1 == null) {
                            ThrowNullValueForNonNullableMember("Name");
                        }
                        deserializeTemp000.@Name = tmp1;
                    }
                    break;
                    case 2:
                    if (f_Email is global::MessagePack.Formatters.StringFormatter<TWriteBuffer,TReadBuffer>) {
                        deserializeTemp000.@Email = buffer.ReadString();
                        if (validateNull && deserializeTemp000.@Email == null) {
                            ThrowNullValueForNonNullableMember("Email");
                        }
                    } else {
                        var tmp2 = deserializeTemp000.@Email;
                        f_Email.Deserialize(ref buffer, ref state, ref tmp2);
                        if (validateNull && tmp2 == null) {
                            ThrowNullValueForNonNullableMember("Email");
                        }
                        deserializeTemp000.@Email = tmp2;
                    }
                    break;
                    case 3:
                    var tmp3 = deserializeTemp000.@EmailError;
                    f_EmailError.Deserialize(ref buffer, ref state, ref tmp3);
                    deserializeTemp000.@EmailError = tmp3;
                    break;
                    default:
                        buffer.Skip();
                        continue;
                }
            }
            
            state.Exit();
            value = deserializeTemp000;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member) {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Core.CreatedUser' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member) {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Core.CreatedUser' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }
    internal sealed class Torridor_Core_PersonResultFormatter<TWriteBuffer,TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.PersonResult> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.Localization.Text?> f_Error;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.Person?> f_Found;

        public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
            f_Error = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.Localization.Text?>();
            f_Found = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.Person?>();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.PersonResult value)
        {
            state.Enter();
            if (global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.Localization.Text?>() + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Core.Person?>() >= 512) {
                SourceGeneratorHelper.EnsureStack();
            }
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 2));
            f_Error.Serialize(ref buffer, ref state, value.@Error);
            f_Found.Serialize(ref buffer, ref state, value.@Found);
            state.Exit();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.PersonResult value)
        {
            if (buffer.TryReadNil()) {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.PersonResult'.");
            }
            global::Torridor.Core.PersonResult deserializeTemp000 = value;
            state.Enter();
            if (global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.Localization.Text?>() + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Core.Person?>() >= 512) {
                SourceGeneratorHelper.EnsureStack();
            }
            var length = buffer.ReadArrayHeader(ref state);
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                    var tmp0 = deserializeTemp000.@Error;
                    f_Error.Deserialize(ref buffer, ref state, ref tmp0);
                    deserializeTemp000.@Error = tmp0;
                    break;
                    case 1:
                    var tmp1 = deserializeTemp000.@Found;
                    f_Found.Deserialize(ref buffer, ref state, ref tmp1);
                    deserializeTemp000.@Found = tmp1;
                    break;
                    default:
                        buffer.Skip();
                        continue;
                }
            }
            
            state.Exit();
            value = deserializeTemp000;
        }
    }
    internal sealed class Torridor_Core_PersonFormatter<TWriteBuffer,TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.Person> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::System.Guid> f_UserId;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,string> f_Name;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,string> f_Email;
        private bool validateNull;

        public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
            f_UserId = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::System.Guid>();
            f_Name = resolver.GetFormatter<TWriteBuffer,TReadBuffer,string>();
            f_Email = resolver.GetFormatter<TWriteBuffer,TReadBuffer,string>();
            validateNull = resolver.ValidateNullableAnnotations;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.Person value)
        {
            state.Enter();
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 3));
            f_UserId.Serialize(ref buffer, ref state, value.@UserId);
            var tmp_Name = value.@Name;
            if (tmp_Name == null && validateNull) {
                ThrowNullValueForNonNullableMemberOnSerialize("Name");
            }
            if (f_Name is global::MessagePack.Formatters.StringFormatter<TWriteBuffer,TReadBuffer>) {
                buffer.WriteString(tmp_Name);
            } else {
                f_Name.Serialize(ref buffer, ref state, tmp_Name);
            }
            var tmp_Email = value.@Email;
            if (tmp_Email == null && validateNull) {
                ThrowNullValueForNonNullableMemberOnSerialize("Email");
            }
            if (f_Email is global::MessagePack.Formatters.StringFormatter<TWriteBuffer,TReadBuffer>) {
                buffer.WriteString(tmp_Email);
            } else {
                f_Email.Serialize(ref buffer, ref state, tmp_Email);
            }
            state.Exit();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.Person value)
        {
            if (buffer.TryReadNil()) {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.Person'.");
            }
            global::Torridor.Core.Person deserializeTemp000 = value;
            state.Enter();
            var length = buffer.ReadArrayHeader(ref state);
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                    var tmp0 = deserializeTemp000.@UserId;
                    f_UserId.Deserialize(ref buffer, ref state, ref tmp0);
                    deserializeTemp000.@UserId = tmp0;
                    break;
                    case 1:
                    if (f_Name is global::MessagePack.Formatters.StringFormatter<TWriteBuffer,TReadBuffer>) {
                        deserializeTemp000.@Name = buffer.ReadString();
                        if (validateNull && deserializeTemp000.@Name == null) {
                            ThrowNullValueForNonNullableMember("Name");
                        }
                    } else {
                        var tmp1 = deserializeTemp000.@Name;
                        f_Name.Deserialize(ref buffer, ref state, ref tmp1);
                        if (validateNull && tmp1 == null) {
                            ThrowNullValueForNonNullableMember("Name");
                        }
                        deserializeTemp000.@Name = tmp1;
                    }
                    break;
                    case 2:
                    if (f_Email is global::MessagePack.Formatters.StringFormatter<TWriteBuffer,TReadBuffer>) {
                        deserializeTemp000.@Email = buffer.ReadString();
                        if (validateNull && deserializeTemp000.@Email == null) {
                            ThrowNullValueForNonNullableMember("Email");
                        }
                    } else {
                        var tmp2 = deserializeTemp000.@Email;
                        f_Email.Deserialize(ref buffer, ref state, ref tmp2);
                        if (validateNull && tmp2 == null) {
                            ThrowNullValueForNonNullableMember("Email");
                        }
                        deserializeTemp000.@Email = tmp2;
                    }
                    break;
                    default:
                        buffer.Skip();
                        continue;
                }
            }
            
            state.Exit();
            value = deserializeTemp000;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member) {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Core.Person' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member) {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Core.Person' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }
    internal sealed class Torridor_Core_SaveResultFormatter<TWriteBuffer,TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.SaveResult> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.ValidationError[]> f_Errors;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.ValidationError[]> f_Warnings;
        private bool validateNull;

        public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
            f_Errors = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.ValidationError[]>();
            f_Warnings = resolver.GetFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Data.ValidationError[]>();
            validateNull = resolver.ValidateNullableAnnotations;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Core.SaveResult value)
        {
            state.Enter();
            ref var writeSpan000 = ref buffer.GetReference(2);
            var spanLength000 = 0;
            spanLength000 += global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref writeSpan000, spanLength000), 6);
            spanLength000 += global::MessagePack.MessagePackPrimitives.UnsafeWriteBoolean(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref writeSpan000, spanLength000), value.@Success);
            buffer.Advance(spanLength000);
            var tmp_Errors = value.@Errors;
            if (tmp_Errors == null && validateNull) {
                ThrowNullValueForNonNullableMemberOnSerialize("Errors");
            }
            f_Errors.Serialize(ref buffer, ref state, tmp_Errors);
            var tmp_Warnings = value.@Warnings;
            if (tmp_Warnings == null && validateNull) {
                ThrowNullValueForNonNullableMemberOnSerialize("Warnings");
            }
            f_Warnings.Serialize(ref buffer, ref state, tmp_Warnings);
            ref var writeSpan001 = ref buffer.GetReference(11);
            var spanLength001 = 0;
            spanLength001 += global::MessagePack.MessagePackPrimitives.UnsafeWriteInt32(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref writeSpan001, spanLength001), value.@ModelVersion);
            spanLength001 += global::MessagePack.MessagePackPrimitives.UnsafeWriteInt32(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref writeSpan001, spanLength001), value.@DroppedEntryCount);
            spanLength001 += global::MessagePack.MessagePackPrimitives.UnsafeWriteBoolean(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref writeSpan001, spanLength001), value.@Stale);
            buffer.Advance(spanLength001);
            state.Exit();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Core.SaveResult value)
        {
            if (buffer.TryReadNil()) {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.SaveResult'.");
            }
            global::Torridor.Core.SaveResult deserializeTemp000 = value;
            state.Enter();
            var length = buffer.ReadArrayHeader(ref state);
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                    deserializeTemp000.@Success = buffer.ReadBoolean();
                    break;
                    case 1:
                    var tmp1 = deserializeTemp000.@Errors;
                    f_Errors.Deserialize(ref buffer, ref state, ref tmp1);
                    if (validateNull && tmp1 == null) {
                        ThrowNullValueForNonNullableMember("Errors");
                    }
                    deserializeTemp000.@Errors = tmp1;
                    break;
                    case 2:
                    var tmp2 = deserializeTemp000.@Warnings;
                    f_Warnings.Deserialize(ref buffer, ref state, ref tmp2);
                    if (validateNull && tmp2 == null) {
                        ThrowNullValueForNonNullableMember("Warnings");
                    }
                    deserializeTemp000.@Warnings = tmp2;
                    break;
                    case 3:
                    deserializeTemp000.@ModelVersion = buffer.ReadInt32();
                    break;
                    case 4:
                    deserializeTemp000.@DroppedEntryCount = buffer.ReadInt32();
                    break;
                    case 5:
                    deserializeTemp000.@Stale = buffer.ReadBoolean();
                    break;
                    default:
                        buffer.Skip();
                        continue;
                }
            }
            
            state.Exit();
            value = deserializeTemp000;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member) {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Core.SaveResult' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member) {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Core.SaveResult' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }
}
