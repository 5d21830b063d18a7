/*
 * Converts a CommitId to and from a one-element MessagePack array that holds its unsigned 64-bit
 * Value. Initialize must run before Deserialize, because the required-member check reads the flag
 * that Initialize copies from the resolver. Serialize writes the array header and the number
 * straight into a span reserved in advance. Deserialize reads the array by position, skips any
 * extra elements and builds the struct from the single value it read.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;
using Torridor.Data.DatabaseLayer;
using MessagePack.Generated;
using System.Buffers;

#pragma warning disable SA1403

namespace MessagePack.Generated;

#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 219
#pragma warning disable 168

internal sealed class Torridor_Data_DatabaseLayer_CommitIdFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// Copied from the resolver in Initialize. When false, an empty array still deserializes,
    /// giving a CommitId whose Value is 0.
    /// </summary>
    private  bool validateRequired;


    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        validateRequired = resolver.ValidateRequiredMembers;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.DatabaseLayer.CommitId value)
    {


        state.Enter();
        // Reserves 10 bytes: 1 for the fixarray header plus at most 9 for a MessagePack uint64 (a
        // marker byte and eight data bytes). Both unchecked writes below therefore stay inside the
        // reserved span.
        ref var __bytes__ = ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 10);
        var __offset__ = 0;

        __offset__ += MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref __bytes__, __offset__), 1);
        __offset__ += MessagePackPrimitives.UnsafeWriteUInt64(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref __bytes__, __offset__), value.Value);
        // Commits __offset__ bytes, the sum of the two write sizes, rather than the whole
        // reservation.
        buffer.Advance(__offset__);
        state.Exit();
    }

    /// <summary>
    /// Nil is rejected because CommitId is a struct. Elements are matched by index: index 0 is
    /// Value and every later element is skipped, so an array with extra trailing elements still
    /// reads.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.DatabaseLayer.CommitId value) { if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.DatabaseLayer.CommitId'.");
        // Keeps its default of 0 when the array has no elements.
        ulong __Value__ = default;

        state.Enter();



        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);


        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    __Value__ = global::SerializerFoundation.ReadBufferExtensions.ReadUInt64(ref buffer);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        // Only an empty array can fail this check, since one element supplies the only member.
        // With validation off, the result carries Value 0.
        if (validateRequired && length < 1) ThrowMissingRequiredMember(length);
        state.Exit();
        var ____result = new global::Torridor.Data.DatabaseLayer.CommitId(__Value__);
        value = ____result; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ThrowMissingRequiredMember(int count)
    {
        // The message always names Value, because it is the only member that can be absent.
        string member = "Value";
        throw new global::MessagePack.MessagePackSerializationException("Required member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.CommitId' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
    }
}

#pragma warning restore 168
#pragma warning restore 219
#pragma warning restore 414
#pragma warning restore 612
#pragma warning restore 618
