/*
 * Converts a NetworkChangeSetContainer to and from a one-element MessagePack array that holds its
 * Data bytes. The bytes go through a byte-array formatter resolved in Initialize, which must be
 * called first. The container is a struct, so writing has no nil case, and reading a nil throws
 * instead of yielding a value.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// NetworkChangeSetContainer is written as a one-element array holding its Data bytes.
/// </summary>
internal sealed class Torridor_Data_NetworkChangeSetContainerFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.NetworkChangeSetContainer> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]> f_Data = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Data = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.NetworkChangeSetContainer value)
    {
        state.Enter();
        // One element gives the single-byte header 0x91. The bytes follow as that one element, in
        // whatever encoding the byte-array formatter uses.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 1));
        f_Data.Serialize(ref buffer, ref state, value.Data);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.NetworkChangeSetContainer value)
    {
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.NetworkChangeSetContainer'.");
        byte[] __Data__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // An empty array leaves Data null in the result, and any elements after the first are
        // skipped.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Data.Deserialize(ref buffer, ref state, ref __Data__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        value = new global::Torridor.Data.NetworkChangeSetContainer { Data = __Data__ };
    }
}
