/*
 * Writes a TypeSource as a one-element MessagePack array holding its TypId, and reads that array
 * back into a new TypeSource. A null TypeSource is nil in both directions. Initialize must fetch
 * the Guid formatter before either direction runs.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// TypeSource is written as a one-element array holding its TypId.
/// </summary>
internal sealed class Torridor_Data_Querying_TypeSourceFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.TypeSource?> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_TypId = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_TypId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Querying.TypeSource? value)
    {
        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }

        state.Enter();
        // A count of 1 fits the one-byte fixarray header, so one byte is reserved and passed with
        // Advance before TypId is written.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 1));
        f_TypId.Serialize(ref buffer, ref state, value.TypId);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Querying.TypeSource? value)
    {
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer))
        {
            value = null;
            return;
        }

        // TypId is kept in a local until the loop ends, so a failing read builds no TypeSource and
        // leaves value as it was.
        global::System.Guid __TypId__ = default!;

        state.Enter();
        // Only index 0 is read. An empty array leaves TypId at its default, and extra elements are
        // skipped, so [id, x, y] reads as id alone.
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_TypId.Deserialize(ref buffer, ref state, ref __TypId__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // A new object is built each time; the incoming value is never reused.
        value = new global::Torridor.Data.Querying.TypeSource { TypId = __TypId__ };
    }
}
