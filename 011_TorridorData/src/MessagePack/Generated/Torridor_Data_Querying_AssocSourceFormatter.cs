/*
 * Converts an AssocSource to and from a two-element MessagePack array: OwnerId at position 0 and
 * FieldId at position 1. Initialize stores a Guid formatter for each. Serialize writes nil for
 * null and otherwise the header and both ids. Deserialize reads by position and builds the object
 * after the loop.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// AssocSource is written as OwnerId then FieldId.
/// </summary>
internal sealed class Torridor_Data_Querying_AssocSourceFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.AssocSource?> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// Both fields hold the same resolved Guid formatter type. They stay null until Initialize
    /// runs, so that call must come before any non-null serialize or non-nil deserialize.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_OwnerId = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_FieldId = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_OwnerId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_FieldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Querying.AssocSource? value)
    {
        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }

        state.Enter();
        // The fixarray header for two elements is the single byte 0x90 | 2 = 0x92.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));
        // OwnerId must be written before FieldId. Both are Guids, so swapping these calls would
        // still read back without error but with the two ids exchanged.
        f_OwnerId.Serialize(ref buffer, ref state, value.OwnerId);
        f_FieldId.Serialize(ref buffer, ref state, value.FieldId);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Querying.AssocSource? value)
    {
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer))
        {
            value = null;
            return;
        }

        // Both ids default to Guid.Empty. An empty array, or one holding only OwnerId, leaves the
        // missing id at Guid.Empty.
        global::System.Guid __OwnerId__ = default!;
        global::System.Guid __FieldId__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_OwnerId.Deserialize(ref buffer, ref state, ref __OwnerId__);
                    continue;
                case 1:
                    f_FieldId.Deserialize(ref buffer, ref state, ref __FieldId__);
                    continue;
                // Elements beyond position 1 are skipped. A three-element array therefore reads
                // its first two ids and discards the third.
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The object is created only after the whole array has been read, including skipped
        // extras.
        value = new global::Torridor.Data.Querying.AssocSource { OwnerId = __OwnerId__, FieldId = __FieldId__ };
    }
}
