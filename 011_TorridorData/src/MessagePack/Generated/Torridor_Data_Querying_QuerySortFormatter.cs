/*
 * Writes a QuerySort struct as a two-element MessagePack array, FieldId first and Descending
 * second, and reads it back by position. The member formatters come from the resolver in
 * Initialize, which must run before either direction. QuerySort is a struct, so there is no null
 * to write, and nil on reading is an error rather than a default value.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// QuerySort is written as FieldId then Descending.
/// </summary>
internal sealed class Torridor_Data_Querying_QuerySortFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.QuerySort> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_FieldId = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, bool> f_Descending = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_FieldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_Descending = resolver.GetFormatter<TWriteBuffer, TReadBuffer, bool>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Querying.QuerySort value)
    {
        state.Enter();
        // A count of 2 fits the one-byte fixarray header, so a single byte is reserved and then
        // advanced past.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));
        f_FieldId.Serialize(ref buffer, ref state, value.FieldId);
        f_Descending.Serialize(ref buffer, ref state, value.Descending);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Querying.QuerySort value)
    {
        // Unlike the reference-type formatters, nil cannot become a value here, so this throws
        // instead of returning.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.Querying.QuerySort'.");
        global::System.Guid __FieldId__ = default!;
        bool __Descending__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // Elements past the second are skipped. If the array is shorter, the missing members keep
        // their defaults, so an empty array gives a QuerySort with both members at default and
        // Descending false.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_FieldId.Deserialize(ref buffer, ref state, ref __FieldId__);
                    continue;
                case 1:
                    f_Descending.Deserialize(ref buffer, ref state, ref __Descending__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // Swapping the case order here, or the write order in Serialize, changes what existing
        // data decodes to.
        value = new global::Torridor.Data.Querying.QuerySort { FieldId = __FieldId__, Descending = __Descending__ };
    }
}
