/*
 * Converts an ObjectQuery to and from a five-element MessagePack array: Sources, Filter, Sorts,
 * Groups and TreeId at positions 0 to 4. Initialize resolves a formatter per member, including one
 * for the ISearchCriterion interface type. How a concrete criterion is told apart on the wire is
 * therefore up to the resolver's formatter for that type. Serialize writes nil for a null query.
 * Deserialize returns null on nil, fills locals by position, and builds the query after the loop.
 * Nested GroupLevel values reach their own formatter through the GroupLevel[] formatter.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// ObjectQuery is written as a five-element array of its keyed fields, in key order.
/// </summary>
internal sealed class Torridor_Data_Querying_ObjectQueryFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQuery?> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.QuerySource[]> f_Sources = null!;
    /// <summary>
    /// Filter is typed as a nullable interface, not a concrete class. The resolver must be able to
    /// supply a formatter for ISearchCriterion, or the Filter lookup cannot provide one.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ISearchCriterion?> f_Filter = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.QuerySort[]> f_Sorts = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.GroupLevel[]> f_Groups = null!;
    /// <summary>
    /// TreeId is a nullable Guid, so the resolver supplies a formatter for Guid? that can represent
    /// the absent case separately from Guid.Empty.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid?> f_TreeId = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Sources = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.QuerySource[]>();
        f_Filter = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ISearchCriterion?>();
        f_Sorts = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.QuerySort[]>();
        f_Groups = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.GroupLevel[]>();
        f_TreeId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid?>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Querying.ObjectQuery? value)
    {
        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }

        state.Enter();
        // The five-element fixarray header is the single byte 0x90 | 5 = 0x95.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 5));
        // Write order defines positions 0 to 4. Sources, Sorts and Groups are all arrays of
        // different element types, so reordering these calls would make the element formatters
        // read values meant for another member.
        f_Sources.Serialize(ref buffer, ref state, value.Sources);
        f_Filter.Serialize(ref buffer, ref state, value.Filter);
        f_Sorts.Serialize(ref buffer, ref state, value.Sorts);
        f_Groups.Serialize(ref buffer, ref state, value.Groups);
        f_TreeId.Serialize(ref buffer, ref state, value.TreeId);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Querying.ObjectQuery? value)
    {
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer))
        {
            value = null;
            return;
        }

        global::Torridor.Data.Querying.QuerySource[] __Sources__ = default!;
        // A missing Filter stays null and a missing TreeId stays null. A missing array member also
        // stays null rather than becoming empty.
        global::Torridor.Data.DatabaseLayer.ISearchCriterion? __Filter__ = default!;
        global::Torridor.Data.Querying.QuerySort[] __Sorts__ = default!;
        global::Torridor.Data.Querying.GroupLevel[] __Groups__ = default!;
        global::System.Guid? __TreeId__ = default!;

        state.Enter();
        // With length 3, for example, only Sources, Filter and Sorts are read. Groups and TreeId
        // keep their null defaults.
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Sources.Deserialize(ref buffer, ref state, ref __Sources__);
                    continue;
                case 1:
                    f_Filter.Deserialize(ref buffer, ref state, ref __Filter__);
                    continue;
                case 2:
                    f_Sorts.Deserialize(ref buffer, ref state, ref __Sorts__);
                    continue;
                case 3:
                    f_Groups.Deserialize(ref buffer, ref state, ref __Groups__);
                    continue;
                case 4:
                    f_TreeId.Deserialize(ref buffer, ref state, ref __TreeId__);
                    continue;
                // Positions 5 and above are skipped, so the read tolerates arrays with extra
                // trailing elements.
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The query is built only after state.Exit, so a failure in any member formatter leaves
        // value unassigned by this call.
        value = new global::Torridor.Data.Querying.ObjectQuery { Sources = __Sources__, Filter = __Filter__, Sorts = __Sorts__, Groups = __Groups__, TreeId = __TreeId__ };
    }
}
