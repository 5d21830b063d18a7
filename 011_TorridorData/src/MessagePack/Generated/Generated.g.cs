using SerializerFoundation;
namespace MessagePack.Generated
{
    internal sealed class Torridor_Data_AvailabilityFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Availability> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
    {
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_GreyedOutReason;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.AvailabilityType> f_AvailabilityType;
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            this.f_GreyedOutReason = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
            this.f_AvailabilityType = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.AvailabilityType>();
            this.validateNull = resolver.ValidateNullableAnnotations;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Availability value)
        {
            state.Enter();
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));

            var GreyedOutReason = value.GreyedOutReason;
            if (GreyedOutReason == null && validateNull) {
                Torridor_Data_AvailabilityFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("GreyedOutReason");
            }
            if (this.f_GreyedOutReason is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>) {
                buffer.WriteString(GreyedOutReason);
            } else {
                this.f_GreyedOutReason.Serialize(ref buffer, ref state, GreyedOutReason);
            }

            this.f_AvailabilityType.Serialize(ref buffer, ref state, value.AvailabilityType);

            state.Exit();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Availability value)
        {
            if (buffer.TryReadNil())
            {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.Availability'.");
            }

            global::Torridor.Data.Availability __ = value;
            state.Enter();
            var ____count = buffer.ReadArrayHeader(ref state);
            

            for (int ____i = 0; ____i < ____count; ++____i)
            {
                switch (____i)
                {
                    case 0:
                        if (this.f_GreyedOutReason is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>) {
                            var tempStr = buffer.ReadString();
                            if (validateNull && tempStr == null) {
                                Torridor_Data_AvailabilityFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("GreyedOutReason");
                            }
                            __.GreyedOutReason = tempStr;
                        } else {
                            var __s = __.GreyedOutReason;
                            this.f_GreyedOutReason.Deserialize(ref buffer, ref state, ref __s);
                            if (validateNull && __s == null) {
                                Torridor_Data_AvailabilityFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("GreyedOutReason");
                            }
                            __.GreyedOutReason = __s;
                        }
                        
                        break;
                    case 1:
                        var __AvailabilityType__ = __.AvailabilityType;
                        this.f_AvailabilityType.Deserialize(ref buffer, ref state, ref __AvailabilityType__);
                        __.AvailabilityType = __AvailabilityType__;
                        break;
                    default:
                        buffer.Skip();
                        break;
                }
            }

            state.Exit();
            value = __;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.Availability' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.Availability' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }

    internal sealed class Torridor_Data_DatabaseLayer_HistoryEventFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.HistoryEvent> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
    {
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ChangeKind> f_Type;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_FldId;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_ObjBId;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_FldBId;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_OldValue;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_NewValue;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_TypId;
        private bool validateRequired;
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            this.f_Type = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ChangeKind>();
            this.f_FldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            this.f_ObjBId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            this.f_FldBId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            this.f_OldValue = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
            this.f_NewValue = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
            this.f_TypId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            this.validateRequired = resolver.ValidateRequiredMembers;
            this.validateNull = resolver.ValidateNullableAnnotations;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.DatabaseLayer.HistoryEvent value)
        {
            state.Enter();
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 7));

            this.f_Type.Serialize(ref buffer, ref state, value.Type);

            this.f_FldId.Serialize(ref buffer, ref state, value.FldId);

            this.f_ObjBId.Serialize(ref buffer, ref state, value.ObjBId);

            this.f_FldBId.Serialize(ref buffer, ref state, value.FldBId);

            var OldValue = value.OldValue;
            if (OldValue == null && validateNull) {
                Torridor_Data_DatabaseLayer_HistoryEventFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("OldValue");
            }
            if (this.f_OldValue is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>) {
                buffer.WriteString(OldValue);
            } else {
                this.f_OldValue.Serialize(ref buffer, ref state, OldValue);
            }

            var NewValue = value.NewValue;
            if (NewValue == null && validateNull) {
                Torridor_Data_DatabaseLayer_HistoryEventFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("NewValue");
            }
            if (this.f_NewValue is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>) {
                buffer.WriteString(NewValue);
            } else {
                this.f_NewValue.Serialize(ref buffer, ref state, NewValue);
            }

            this.f_TypId.Serialize(ref buffer, ref state, value.TypId);

            state.Exit();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.DatabaseLayer.HistoryEvent value)
        {
            if (buffer.TryReadNil())
            {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.DatabaseLayer.HistoryEvent'.");
            }

            global::Torridor.Data.DatabaseLayer.ChangeKind __Type__ = default;
            global::System.Guid __FldId__ = default;
            global::System.Guid __ObjBId__ = default;
            global::System.Guid __FldBId__ = default;
            string __OldValue__ = default;
            string __NewValue__ = default;
            global::System.Guid __TypId__ = default;
            state.Enter();
            var ____count = buffer.ReadArrayHeader(ref state);
            
            global::Torridor.Data.DatabaseLayer.HistoryEvent ____result = default;

            for (int ____i = 0; ____i < ____count; ++____i)
            {
                switch (____i)
                {
                    case 0:
                        
                        this.f_Type.Deserialize(ref buffer, ref state, ref __Type__);
                        break;
                    case 1:
                        
                        this.f_FldId.Deserialize(ref buffer, ref state, ref __FldId__);
                        break;
                    case 2:
                        
                        this.f_ObjBId.Deserialize(ref buffer, ref state, ref __ObjBId__);
                        break;
                    case 3:
                        
                        this.f_FldBId.Deserialize(ref buffer, ref state, ref __FldBId__);
                        break;
                    case 4:
                        
                        if (this.f_OldValue is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>) {
                            __OldValue__ = buffer.ReadString();
                        } else {
                            this.f_OldValue.Deserialize(ref buffer, ref state, ref __OldValue__);
                        }
                        if (validateNull && __OldValue__ == null) {
                            Torridor_Data_DatabaseLayer_HistoryEventFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("OldValue");
                        }
                        break;
                    case 5:
                        
                        if (this.f_NewValue is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>) {
                            __NewValue__ = buffer.ReadString();
                        } else {
                            this.f_NewValue.Deserialize(ref buffer, ref state, ref __NewValue__);
                        }
                        if (validateNull && __NewValue__ == null) {
                            Torridor_Data_DatabaseLayer_HistoryEventFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("NewValue");
                        }
                        break;
                    case 6:
                        
                        this.f_TypId.Deserialize(ref buffer, ref state, ref __TypId__);
                        break;
                    default:
                        buffer.Skip();
                        break;
                }
            }

            if (validateRequired && ____count < 7) {
                Torridor_Data_DatabaseLayer_HistoryEventFormatter<TWriteBuffer, TReadBuffer>.ThrowMissingRequiredMember(____count);
            }
            state.Exit();
            ____result = new global::Torridor.Data.DatabaseLayer.HistoryEvent(__Type__, __FldId__, __ObjBId__, __FldBId__, __OldValue__, __NewValue__, __TypId__);
            value = ____result;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowMissingRequiredMember(int count)
        {
            string member = count <= 0 ? "Type" : count <= 1 ? "FldId" : count <= 2 ? "ObjBId" : count <= 3 ? "FldBId" : count <= 4 ? "OldValue" : count <= 5 ? "NewValue" : "TypId";
            throw new global::MessagePack.MessagePackSerializationException("Required member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.HistoryEvent' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.HistoryEvent' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.HistoryEvent' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }

    internal sealed class Torridor_Data_DatabaseLayer_HistoryCommitSummaryFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.HistoryCommitSummary> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
    {
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId> f_CommitId;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.DateTime> f_TimestampUtc;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_UserId;
        private bool validateRequired;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            this.f_CommitId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId>();
            this.f_TimestampUtc = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.DateTime>();
            this.f_UserId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            this.validateRequired = resolver.ValidateRequiredMembers;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.DatabaseLayer.HistoryCommitSummary value)
        {
            if (value == null)
            {
                buffer.WriteNil();
                return;
            }
            state.Enter();

            if (32 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.DatabaseLayer.CommitId>() >= 512)
            {
                global::MessagePack.Internal.SourceGeneratorHelper.EnsureStack();
            }

            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 4));

            this.f_CommitId.Serialize(ref buffer, ref state, value.CommitId);

            this.f_TimestampUtc.Serialize(ref buffer, ref state, value.TimestampUtc);

            this.f_UserId.Serialize(ref buffer, ref state, value.UserId);

            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteInt32(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 5), value.ObjectCount));

            state.Exit();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.DatabaseLayer.HistoryCommitSummary value)
        {
            if (buffer.TryReadNil())
            {
                value = null;
                return;
            }

            global::Torridor.Data.DatabaseLayer.CommitId __CommitId__ = default;
            global::System.DateTime __TimestampUtc__ = default;
            global::System.Guid __UserId__ = default;
            int __ObjectCount__ = default;
            state.Enter();

            if (32 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.DatabaseLayer.CommitId>() >= 512)
            {
                global::MessagePack.Internal.SourceGeneratorHelper.EnsureStack();
            }
            var ____count = buffer.ReadArrayHeader(ref state);
            
            global::Torridor.Data.DatabaseLayer.HistoryCommitSummary ____result = default;

            for (int ____i = 0; ____i < ____count; ++____i)
            {
                switch (____i)
                {
                    case 0:
                        
                        this.f_CommitId.Deserialize(ref buffer, ref state, ref __CommitId__);
                        break;
                    case 1:
                        
                        this.f_TimestampUtc.Deserialize(ref buffer, ref state, ref __TimestampUtc__);
                        break;
                    case 2:
                        
                        this.f_UserId.Deserialize(ref buffer, ref state, ref __UserId__);
                        break;
                    case 3:
                        
                        __ObjectCount__ = buffer.ReadInt32();
                        break;
                    default:
                        buffer.Skip();
                        break;
                }
            }

            if (validateRequired && ____count < 4) {
                Torridor_Data_DatabaseLayer_HistoryCommitSummaryFormatter<TWriteBuffer, TReadBuffer>.ThrowMissingRequiredMember(____count);
            }
            state.Exit();
            ____result = new global::Torridor.Data.DatabaseLayer.HistoryCommitSummary() { CommitId = __CommitId__, TimestampUtc = __TimestampUtc__, UserId = __UserId__, ObjectCount = __ObjectCount__ };
            value = ____result;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowMissingRequiredMember(int count)
        {
            string member = count <= 0 ? "CommitId" : count <= 1 ? "TimestampUtc" : count <= 2 ? "UserId" : "ObjectCount";
            throw new global::MessagePack.MessagePackSerializationException("Required member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.HistoryCommitSummary' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
        }
    }

    internal sealed class Torridor_Data_DatabaseLayer_HistoryObjectChangesFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.HistoryObjectChanges> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
    {
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_ObjId;
        private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.HistoryEvent[]> f_Events;
        private bool validateRequired;
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            this.f_ObjId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            this.f_Events = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.HistoryEvent[]>();
            this.validateRequired = resolver.ValidateRequiredMembers;
            this.validateNull = resolver.ValidateNullableAnnotations;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.DatabaseLayer.HistoryObjectChanges value)
        {
            if (value == null)
            {
                buffer.WriteNil();
                return;
            }
            state.Enter();
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));

            this.f_ObjId.Serialize(ref buffer, ref state, value.ObjId);

            var Events = value.Events;
            if (Events == null && validateNull) {
                Torridor_Data_DatabaseLayer_HistoryObjectChangesFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("Events");
            }
            this.f_Events.Serialize(ref buffer, ref state, Events);

            state.Exit();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.DatabaseLayer.HistoryObjectChanges value)
        {
            if (buffer.TryReadNil())
            {
                value = null;
                return;
            }

            global::System.Guid __ObjId__ = default;
            global::Torridor.Data.DatabaseLayer.HistoryEvent[] __Events__ = default;
            state.Enter();
            var ____count = buffer.ReadArrayHeader(ref state);
            
            global::Torridor.Data.DatabaseLayer.HistoryObjectChanges ____result = default;

            for (int ____i = 0; ____i < ____count; ++____i)
            {
                switch (____i)
                {
                    case 0:
                        
                        this.f_ObjId.Deserialize(ref buffer, ref state, ref __ObjId__);
                        break;
                    case 1:
                        
                        this.f_Events.Deserialize(ref buffer, ref state, ref __Events__);
                        if (validateNull && __Events__ == null) {
                            Torridor_Data_DatabaseLayer_HistoryObjectChangesFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("Events");
                        }
                        break;
                    default:
                        buffer.Skip();
                        break;
                }
            }

            if (validateRequired && ____count < 2) {
                Torridor_Data_DatabaseLayer_HistoryObjectChangesFormatter<TWriteBuffer, TReadBuffer>.ThrowMissingRequiredMember(____count);
            }
            state.Exit();
            ____result = new global::Torridor.Data.DatabaseLayer.HistoryObjectChanges() { ObjId = __ObjId__, Events = __Events__ };
            value = ____result;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowMissingRequiredMember(int count)
        {
            string member = count <= 0 ? "ObjId" : "Events";
            throw new global::MessagePack.MessagePackSerializationException("Required member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.HistoryObjectChanges' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.HistoryObjectChanges' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.HistoryObjectChanges' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }
}
