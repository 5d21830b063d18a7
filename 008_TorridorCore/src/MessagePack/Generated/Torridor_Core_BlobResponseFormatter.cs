/*
 * Converts BlobResponse to and from a MessagePack array that holds its fields by position: element
 * 0 is Found and element 1 is Data. Initialize gets both element formatters from a resolver. It
 * must run before Serialize or Deserialize, because the fields start out null. Serialize writes
 * the array header and then hands each field to its formatter. Deserialize reads the elements into
 * locals and builds the struct only at the end.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// BlobResponse is written as Found then Data.
/// </summary>
internal sealed class Torridor_Core_BlobResponseFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.BlobResponse> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, bool> f_Found = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]> f_Data = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Found = resolver.GetFormatter<TWriteBuffer, TReadBuffer, bool>();
        f_Data = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.BlobResponse value)
    {
        state.Enter();
        // The header for a two-element fixarray fits in one byte, so one byte is reserved. Advance
        // then moves past the byte count that the write reports.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));
        f_Found.Serialize(ref buffer, ref state, value.Found);
        f_Data.Serialize(ref buffer, ref state, value.Data);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.BlobResponse value)
    {
        // Nil is refused because the struct has no null form to read it into.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.BlobResponse'.");
        bool __Found__ = default!;
        byte[] __Data__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // Elements are matched by position, not by name. If the length is 1, Data stays null; if
        // it is 3, the third element is skipped.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Found.Deserialize(ref buffer, ref state, ref __Found__);
                    continue;
                case 1:
                    f_Data.Deserialize(ref buffer, ref state, ref __Data__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The caller's value is replaced only after every element has been read, so a throw
        // partway through leaves it unchanged.
        value = new global::Torridor.Core.BlobResponse { Found = __Found__, Data = __Data__ };
    }
}
