/*
 * Converts an IdsSource to and from a one-element MessagePack array whose only element is the Ids
 * array. Initialize resolves the Guid[] formatter. Serialize writes nil for a null source and
 * otherwise a header and Ids. Deserialize returns null on nil and otherwise reads position 0 and
 * skips anything after it.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// IdsSource is written as a one-element array holding its Ids.
/// </summary>
internal sealed class Torridor_Data_Querying_IdsSourceFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.IdsSource?> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// The single field stays null until Initialize runs. A non-null serialize or non-nil
    /// deserialize before that fails at the Ids call.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]> f_Ids = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Ids = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Querying.IdsSource? value)
    {
        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }

        state.Enter();
        // Even with one member, the value is wrapped in an array. The one-byte header is 0x90 | 1
        // = 0x91.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 1));
        // A null Ids on a non-null source is handed to the Guid[] formatter, which decides how it
        // is written.
        f_Ids.Serialize(ref buffer, ref state, value.Ids);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Querying.IdsSource? value)
    {
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer))
        {
            value = null;
            return;
        }

        // Ids stays null when the array is empty. A zero-length array therefore gives an IdsSource
        // whose Ids is null, not an empty array.
        global::System.Guid[] __Ids__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Ids.Deserialize(ref buffer, ref state, ref __Ids__);
                    continue;
                // Any element after position 0 is skipped. A three-element array keeps only the
                // first and discards two values.
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The source is created after the whole array, including skipped extras, has been
        // consumed.
        value = new global::Torridor.Data.Querying.IdsSource { Ids = __Ids__ };
    }
}
