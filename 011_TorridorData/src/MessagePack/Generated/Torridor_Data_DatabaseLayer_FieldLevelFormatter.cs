/*
 * Converts a FieldLevel struct to and from a two-element MessagePack array: FieldId (a Guid)
 * first, then Access. Each element is handled by a formatter fetched from the resolver. Initialize
 * must run first, because it fills both formatter fields and the required-member flag that
 * Serialize and Deserialize read. Elements are tied to members by position, not by name, so
 * reordering the writes in Serialize or the cases in Deserialize makes already stored data read
 * back into the wrong members.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;
using Torridor.Data.DatabaseLayer;
using System;
using System.Buffers;
using MessagePack.Generated;

#pragma warning disable SA1403

namespace MessagePack.Generated;

internal sealed class Torridor_Data_DatabaseLayer_FieldLevelFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.FieldLevel> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// This field and f_Access are null until Initialize assigns them, and both methods below call
    /// through them without a check.
    /// </summary>
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_FieldId;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.FieldAccess> f_Access;
    private  bool validateRequired;





    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_FieldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_Access = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.FieldAccess>();
        validateRequired = resolver.ValidateRequiredMembers;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.DatabaseLayer.FieldLevel value)
    {


        state.Enter();
        // Only the one-byte fixarray header is written directly. The element formatters then
        // reserve their own space, so the header must be advanced past before they run.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));
        f_FieldId.Serialize(ref buffer, ref state, value.FieldId);
        f_Access.Serialize(ref buffer, ref state, value.Access);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.DatabaseLayer.FieldLevel value) { if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.DatabaseLayer.FieldLevel'.");
        global::System.Guid __FieldId__ = default;
        // These are the values used when the array is short and validation is off: an empty Guid
        // and FieldAccess.None.
        global::Torridor.Data.DatabaseLayer.FieldAccess __Access__ = global::Torridor.Data.DatabaseLayer.FieldAccess.None;

        state.Enter();



        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);


        // Elements beyond index 1 are skipped, so an array that carries more than two elements
        // still reads.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_FieldId.Deserialize(ref buffer, ref state, ref __FieldId__);
                    continue;
                case 1:
                    f_Access.Deserialize(ref buffer, ref state, ref __Access__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        // With validation on, fewer than two elements throws. For example, a one-element array
        // reports Access as missing, and an empty array reports FieldId.
        if (validateRequired && length < 2) ThrowMissingRequiredMember(length);
        state.Exit();
        var ____result = new global::Torridor.Data.DatabaseLayer.FieldLevel(__FieldId__, __Access__);
        value = ____result; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ThrowMissingRequiredMember(int count)
    {
        // count is the number of elements read, which equals the index of the first absent member:
        // 0 maps to FieldId and any larger count to Access.
        string member = count <= 0 ? "FieldId" : "Access";
        throw new global::MessagePack.MessagePackSerializationException("Required member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.FieldLevel' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
    }
}
