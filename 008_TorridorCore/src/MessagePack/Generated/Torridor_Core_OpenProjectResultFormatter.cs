/*
 * Writes an OpenProjectResult as an eight-element MessagePack array and reads it back by position.
 * Initialize resolves one formatter per member, including a CommitId formatter for Position and an
 * array formatter for Queries. Initialize must be called before Serialize or Deserialize.
 * Serialize emits UserId, ServiceUserId, ModelId, Model, PluginsId, Plugins, Position and Queries
 * as indices 0 to 7, and Deserialize assigns by the same indices. Both methods share the state
 * passed in with every member formatter.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// OpenProjectResult is written as an eight-element array of its keyed fields, in key order.
/// </summary>
internal sealed class Torridor_Core_OpenProjectResultFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.OpenProjectResult> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// Several members share a type (two Guids, two strings, two byte arrays), but each has its own
    /// field and its own resolver call. Each field must be set by Initialize before use.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_UserId = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_ServiceUserId = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_ModelId = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]> f_Model = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_PluginsId = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]> f_Plugins = null!;
    /// <summary>
    /// Position is a CommitId, and its encoding belongs entirely to the resolved formatter.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId> f_Position = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.LiveQueryResult[]> f_Queries = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_UserId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_ServiceUserId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_ModelId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Model = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]>();
        f_PluginsId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Plugins = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]>();
        f_Position = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId>();
        f_Queries = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.LiveQueryResult[]>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.OpenProjectResult value)
    {
        state.Enter();
        // The count 8 fits a one-byte fixarray header, so one byte is requested and Advance moves
        // past it.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 8));
        // The order from UserId at index 0 through Queries at index 7 must match the case numbers
        // in Deserialize exactly.
        f_UserId.Serialize(ref buffer, ref state, value.UserId);
        f_ServiceUserId.Serialize(ref buffer, ref state, value.ServiceUserId);
        f_ModelId.Serialize(ref buffer, ref state, value.ModelId);
        f_Model.Serialize(ref buffer, ref state, value.Model);
        f_PluginsId.Serialize(ref buffer, ref state, value.PluginsId);
        f_Plugins.Serialize(ref buffer, ref state, value.Plugins);
        f_Position.Serialize(ref buffer, ref state, value.Position);
        f_Queries.Serialize(ref buffer, ref state, value.Queries);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.OpenProjectResult value)
    {
        // A nil where the array belongs throws instead of producing a default result.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.OpenProjectResult'.");
        // The locals start at their defaults, so members beyond the array's length keep them; the
        // reference-typed ones stay null.
        global::System.Guid __UserId__ = default!;
        global::System.Guid __ServiceUserId__ = default!;
        string __ModelId__ = default!;
        byte[] __Model__ = default!;
        string __PluginsId__ = default!;
        byte[] __Plugins__ = default!;
        global::Torridor.Data.DatabaseLayer.CommitId __Position__ = default!;
        global::Torridor.Core.LiveQueryResult[] __Queries__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // With length 3, UserId, ServiceUserId and ModelId are read. Model, PluginsId, Plugins and
        // Queries stay null, and Position keeps its default. With length 10, indices 8 and 9 are
        // skipped.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_UserId.Deserialize(ref buffer, ref state, ref __UserId__);
                    continue;
                case 1:
                    f_ServiceUserId.Deserialize(ref buffer, ref state, ref __ServiceUserId__);
                    continue;
                case 2:
                    f_ModelId.Deserialize(ref buffer, ref state, ref __ModelId__);
                    continue;
                case 3:
                    f_Model.Deserialize(ref buffer, ref state, ref __Model__);
                    continue;
                case 4:
                    f_PluginsId.Deserialize(ref buffer, ref state, ref __PluginsId__);
                    continue;
                case 5:
                    f_Plugins.Deserialize(ref buffer, ref state, ref __Plugins__);
                    continue;
                case 6:
                    f_Position.Deserialize(ref buffer, ref state, ref __Position__);
                    continue;
                case 7:
                    f_Queries.Deserialize(ref buffer, ref state, ref __Queries__);
                    continue;
                default:
                    // Skip consumes an element with no matching member whole, so the reader stays
                    // aligned.
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        // Exit runs only after the whole array, including any skipped elements, has been read.
        state.Exit();
        // All eight members are assigned together after the loop, replacing value as a whole.
        value = new global::Torridor.Core.OpenProjectResult { UserId = __UserId__, ServiceUserId = __ServiceUserId__, ModelId = __ModelId__, Model = __Model__, PluginsId = __PluginsId__, Plugins = __Plugins__, Position = __Position__, Queries = __Queries__ };
    }
}
