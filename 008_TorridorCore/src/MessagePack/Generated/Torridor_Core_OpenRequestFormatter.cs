/*
 * Converts an OpenRequest to a five-element MessagePack array and back, one formatter per member.
 * Initialize must fill those formatters before Serialize or Deserialize is called. Serialize
 * writes Queries, HeldObjs, Position, ModelId and PluginsId as indices 0 to 4. Deserialize reads
 * any array length and assigns elements by those indices, skipping extras and leaving absent
 * members at their defaults.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// OpenRequest is written as a five-element array of its keyed fields, in key order.
/// </summary>
internal sealed class Torridor_Core_OpenRequestFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.OpenRequest> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// Each of these fields is filled by Initialize. ModelId and PluginsId are both strings but use
    /// separate fields and separate resolver calls.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.LiveQuery[]> f_Queries = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]> f_HeldObjs = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId> f_Position = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_ModelId = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_PluginsId = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Queries = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.LiveQuery[]>();
        f_HeldObjs = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]>();
        f_Position = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId>();
        f_ModelId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_PluginsId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.OpenRequest value)
    {
        state.Enter();
        // The count 5 fits a one-byte fixarray header, so only one byte is requested before
        // advancing.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 5));
        // Queries is index 0 and PluginsId is index 4; the cases in Deserialize rely on this exact
        // sequence.
        f_Queries.Serialize(ref buffer, ref state, value.Queries);
        f_HeldObjs.Serialize(ref buffer, ref state, value.HeldObjs);
        f_Position.Serialize(ref buffer, ref state, value.Position);
        f_ModelId.Serialize(ref buffer, ref state, value.ModelId);
        f_PluginsId.Serialize(ref buffer, ref state, value.PluginsId);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.OpenRequest value)
    {
        // A nil in place of the array is rejected with an exception.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.OpenRequest'.");
        // Each local keeps its default until an element reaches its index, so a short array leaves
        // the later members null, or default in the case of Position.
        global::Torridor.Core.LiveQuery[] __Queries__ = default!;
        global::System.Guid[] __HeldObjs__ = default!;
        global::Torridor.Data.DatabaseLayer.CommitId __Position__ = default!;
        string __ModelId__ = default!;
        string __PluginsId__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // With length 2, only Queries and HeldObjs are read, and ModelId and PluginsId stay null.
        // With length 7, indices 5 and 6 are skipped.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Queries.Deserialize(ref buffer, ref state, ref __Queries__);
                    continue;
                case 1:
                    f_HeldObjs.Deserialize(ref buffer, ref state, ref __HeldObjs__);
                    continue;
                case 2:
                    f_Position.Deserialize(ref buffer, ref state, ref __Position__);
                    continue;
                case 3:
                    f_ModelId.Deserialize(ref buffer, ref state, ref __ModelId__);
                    continue;
                case 4:
                    f_PluginsId.Deserialize(ref buffer, ref state, ref __PluginsId__);
                    continue;
                default:
                    // Skip consumes an unmatched element whole so the next read starts at the
                    // right place.
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The request is built after the loop, replacing value instead of merging into it.
        value = new global::Torridor.Core.OpenRequest { Queries = __Queries__, HeldObjs = __HeldObjs__, Position = __Position__, ModelId = __ModelId__, PluginsId = __PluginsId__ };
    }
}
