/*
 * Turns an ObjectQueryResult into a MessagePack array of Error, TotalCount, Start, Ids and Groups,
 * and turns such an array back into an ObjectQueryResult. Initialize asks the resolver once for
 * the formatter of each member type. Both directions then hand each member to its formatter in
 * that same order, so a member's position in the array is its key. A null result is nil on the
 * wire. Reading collects members in locals and builds a new object only once the array is
 * consumed, so members the data lacks stay at their defaults.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// ObjectQueryResult is written as a five-element array of its keyed fields, in key order.
/// </summary>
internal sealed class Torridor_Data_Querying_ObjectQueryResultFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQueryResult?> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// Null until Initialize runs, so Serialize and Deserialize need Initialize called first.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string?> f_Error = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, int> f_TotalCount = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, int> f_Start = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]> f_Ids = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQueryGroup[]> f_Groups = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Error = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string?>();
        f_TotalCount = resolver.GetFormatter<TWriteBuffer, TReadBuffer, int>();
        f_Start = resolver.GetFormatter<TWriteBuffer, TReadBuffer, int>();
        f_Ids = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]>();
        f_Groups = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQueryGroup[]>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Querying.ObjectQueryResult? value)
    {
        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }

        // Enter here pairs with the Exit after the last member, bracketing the nested members
        // within state.
        state.Enter();
        // A fixarray header is one byte holding counts up to 15, so reserving 1 byte through
        // GetReference is enough. The count 5 is written into that byte and Advance moves past it.
        // Up to fifteen members would still fit, but more would need another header form.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 5));
        f_Error.Serialize(ref buffer, ref state, value.Error);
        f_TotalCount.Serialize(ref buffer, ref state, value.TotalCount);
        f_Start.Serialize(ref buffer, ref state, value.Start);
        f_Ids.Serialize(ref buffer, ref state, value.Ids);
        f_Groups.Serialize(ref buffer, ref state, value.Groups);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Querying.ObjectQueryResult? value)
    {
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer))
        {
            value = null;
            return;
        }

        // The members are collected in locals rather than in the incoming value, so whatever value
        // held before is ignored and replaced.
        string? __Error__ = default!;
        int __TotalCount__ = default!;
        int __Start__ = default!;
        global::System.Guid[] __Ids__ = default!;
        global::Torridor.Data.Querying.ObjectQueryGroup[] __Groups__ = default!;

        state.Enter();
        // The loop walks whatever count the data holds, not 5. With a 3-element array, Error,
        // TotalCount and Start are read while Ids and Groups stay null; with 7 elements, indexes 5
        // and 6 fall to Skip.
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Error.Deserialize(ref buffer, ref state, ref __Error__);
                    continue;
                case 1:
                    f_TotalCount.Deserialize(ref buffer, ref state, ref __TotalCount__);
                    continue;
                case 2:
                    f_Start.Deserialize(ref buffer, ref state, ref __Start__);
                    continue;
                case 3:
                    f_Ids.Deserialize(ref buffer, ref state, ref __Ids__);
                    continue;
                case 4:
                    f_Groups.Deserialize(ref buffer, ref state, ref __Groups__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // Built only after Exit, with an object initializer, so each member must be settable at
        // construction.
        value = new global::Torridor.Data.Querying.ObjectQueryResult { Error = __Error__, TotalCount = __TotalCount__, Start = __Start__, Ids = __Ids__, Groups = __Groups__ };
    }
}
