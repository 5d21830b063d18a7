/*
 * Converts the GroupLevel struct to and from a four-element MessagePack array: FieldId, Buckets,
 * HideOther and IncludeEmpty at positions 0 to 3. Initialize resolves one formatter per member.
 * Serialize always writes the header and all four members. Deserialize throws on nil, reads by
 * position into locals, skips extra elements, and assigns a new GroupLevel once the loop ends.
 * Buckets is encoded by whatever formatter the resolver returns for GroupBucket[], so each nested
 * bucket goes through that formatter inside this level's Enter/Exit pair.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// GroupLevel is written as a four-element array of its keyed fields, in key order.
/// </summary>
internal sealed class Torridor_Data_Querying_GroupLevelFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.GroupLevel> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_FieldId = null!;
    /// <summary>
    /// Buckets is resolved as an array of GroupBucket. Each element is a struct, so the element
    /// formatter handles non-nullable values.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.GroupBucket[]> f_Buckets = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, bool> f_HideOther = null!;
    /// <summary>
    /// HideOther and IncludeEmpty share the bool formatter type but keep separate fields so each
    /// position has its own formatter reference.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, bool> f_IncludeEmpty = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_FieldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_Buckets = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.GroupBucket[]>();
        f_HideOther = resolver.GetFormatter<TWriteBuffer, TReadBuffer, bool>();
        f_IncludeEmpty = resolver.GetFormatter<TWriteBuffer, TReadBuffer, bool>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Querying.GroupLevel value)
    {
        state.Enter();
        // The four-element fixarray header is the single byte 0x90 | 4 = 0x94.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 4));
        // The call order sets positions 0 to 3. HideOther and IncludeEmpty are both bools, so
        // swapping their calls would read back silently with the two flags exchanged.
        f_FieldId.Serialize(ref buffer, ref state, value.FieldId);
        f_Buckets.Serialize(ref buffer, ref state, value.Buckets);
        f_HideOther.Serialize(ref buffer, ref state, value.HideOther);
        f_IncludeEmpty.Serialize(ref buffer, ref state, value.IncludeEmpty);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Querying.GroupLevel value)
    {
        // Nil is rejected because GroupLevel is a struct. Callers that may meet nil must handle
        // MessagePackSerializationException.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.Querying.GroupLevel'.");
        global::System.Guid __FieldId__ = default!;
        global::Torridor.Data.Querying.GroupBucket[] __Buckets__ = default!;
        // Missing flags default to false and missing Buckets to null. A two-element array, for
        // instance, yields HideOther = false and IncludeEmpty = false.
        bool __HideOther__ = default!;
        bool __IncludeEmpty__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_FieldId.Deserialize(ref buffer, ref state, ref __FieldId__);
                    continue;
                case 1:
                    f_Buckets.Deserialize(ref buffer, ref state, ref __Buckets__);
                    continue;
                case 2:
                    f_HideOther.Deserialize(ref buffer, ref state, ref __HideOther__);
                    continue;
                case 3:
                    f_IncludeEmpty.Deserialize(ref buffer, ref state, ref __IncludeEmpty__);
                    continue;
                // Positions from 4 upward are skipped one value each, so arrays longer than four
                // still read.
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // Assignment happens after state.Exit. A throw during the loop leaves the caller's value
        // untouched.
        value = new global::Torridor.Data.Querying.GroupLevel { FieldId = __FieldId__, Buckets = __Buckets__, HideOther = __HideOther__, IncludeEmpty = __IncludeEmpty__ };
    }
}
