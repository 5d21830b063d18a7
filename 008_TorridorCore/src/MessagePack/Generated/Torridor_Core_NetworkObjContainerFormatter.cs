/*
 * Moves a NetworkObjContainer to and from a seven-element MessagePack array, passing each member
 * to a formatter resolved for its exact declared type. Initialize fills the seven formatter fields
 * and must run before Serialize or Deserialize. Serialize writes Data, AccessIds, AccessLevels,
 * NotFound, CreateTargets, FieldLevels and RunnableCommands as indices 0 to 6, and the switch in
 * Deserialize maps the same indices back. Adding or reordering a member therefore means editing
 * the fields, Initialize, both sequences and the final initializer together. Extra elements are
 * skipped, and missing trailing elements keep their defaults.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// NetworkObjContainer is written as a seven-element array of its keyed fields, in key order.
/// </summary>
internal sealed class Torridor_Core_NetworkObjContainerFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.NetworkObjContainer> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// The first four fields are resolved for non-nullable types and the last three for nullable
    /// ones. Each field is null until Initialize runs.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]> f_Data = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]> f_AccessIds = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.AccessLevel[]> f_AccessLevels = null!;
    /// <summary>
    /// This field has the same type as f_AccessIds but is kept separately and filled by its own
    /// resolver call, so each position has its own formatter reference.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]> f_NotFound = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]?> f_CreateTargets = null!;
    /// <summary>
    /// FieldLevels is a dictionary keyed by Guid with arrays as values, and its whole encoding,
    /// including keys, values and null, is left to the resolved formatter.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Collections.Generic.Dictionary<global::System.Guid, global::Torridor.Data.DatabaseLayer.FieldLevel[]>?> f_FieldLevels = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string[]?> f_RunnableCommands = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Data = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]>();
        f_AccessIds = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]>();
        f_AccessLevels = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.AccessLevel[]>();
        f_NotFound = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]>();
        f_CreateTargets = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]?>();
        f_FieldLevels = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Collections.Generic.Dictionary<global::System.Guid, global::Torridor.Data.DatabaseLayer.FieldLevel[]>?>();
        f_RunnableCommands = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string[]?>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.NetworkObjContainer value)
    {
        state.Enter();
        // The count 7 is below the fixarray limit of 15, so the header is a single byte written
        // through a one-byte reference.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 7));
        // This write order defines the indices that the cases in Deserialize expect, from Data at
        // 0 to RunnableCommands at 6.
        f_Data.Serialize(ref buffer, ref state, value.Data);
        f_AccessIds.Serialize(ref buffer, ref state, value.AccessIds);
        f_AccessLevels.Serialize(ref buffer, ref state, value.AccessLevels);
        f_NotFound.Serialize(ref buffer, ref state, value.NotFound);
        f_CreateTargets.Serialize(ref buffer, ref state, value.CreateTargets);
        f_FieldLevels.Serialize(ref buffer, ref state, value.FieldLevels);
        f_RunnableCommands.Serialize(ref buffer, ref state, value.RunnableCommands);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.NetworkObjContainer value)
    {
        // A nil in place of the container array is rejected before any member is read.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.NetworkObjContainer'.");
        // Every local starts as null, so any member the array does not reach comes out null.
        byte[] __Data__ = default!;
        global::System.Guid[] __AccessIds__ = default!;
        global::Torridor.Data.DatabaseLayer.AccessLevel[] __AccessLevels__ = default!;
        global::System.Guid[] __NotFound__ = default!;
        global::System.Guid[]? __CreateTargets__ = default!;
        global::System.Collections.Generic.Dictionary<global::System.Guid, global::Torridor.Data.DatabaseLayer.FieldLevel[]>? __FieldLevels__ = default!;
        string[]? __RunnableCommands__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // With length 4, Data through NotFound are read, and CreateTargets, FieldLevels and
        // RunnableCommands stay null. With length 9, all seven members are read and indices 7 and
        // 8 are skipped.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Data.Deserialize(ref buffer, ref state, ref __Data__);
                    continue;
                case 1:
                    f_AccessIds.Deserialize(ref buffer, ref state, ref __AccessIds__);
                    continue;
                case 2:
                    f_AccessLevels.Deserialize(ref buffer, ref state, ref __AccessLevels__);
                    continue;
                case 3:
                    f_NotFound.Deserialize(ref buffer, ref state, ref __NotFound__);
                    continue;
                case 4:
                    f_CreateTargets.Deserialize(ref buffer, ref state, ref __CreateTargets__);
                    continue;
                case 5:
                    f_FieldLevels.Deserialize(ref buffer, ref state, ref __FieldLevels__);
                    continue;
                case 6:
                    f_RunnableCommands.Deserialize(ref buffer, ref state, ref __RunnableCommands__);
                    continue;
                default:
                    // Skip consumes an unknown element whole so the buffer stays aligned for the
                    // next one.
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        // Exit comes only after every element, including skipped ones, has been consumed.
        state.Exit();
        // The container is built once, after the loop, and it replaces value rather than merging
        // into what value held before.
        value = new global::Torridor.Core.NetworkObjContainer { Data = __Data__, AccessIds = __AccessIds__, AccessLevels = __AccessLevels__, NotFound = __NotFound__, CreateTargets = __CreateTargets__, FieldLevels = __FieldLevels__, RunnableCommands = __RunnableCommands__ };
    }
}
