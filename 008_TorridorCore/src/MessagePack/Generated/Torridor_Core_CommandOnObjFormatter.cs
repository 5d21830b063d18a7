/*
 * Converts CommandOnObj to and from a three-element MessagePack array holding Command, ObjId and
 * Availability in that order. Readers find fields by position alone, so the call order in
 * Serialize and the case numbers in Deserialize must stay in step. Initialize must run first,
 * since it fetches the three element formatters from the resolver. Deserialize fills locals and
 * assigns the whole struct only once all elements are read.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// CommandOnObj is written as Command, ObjId, then Availability.
/// </summary>
internal sealed class Torridor_Core_CommandOnObjFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CommandOnObj> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Command = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_ObjId = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Availability> f_Availability = null!;

    /// <summary>
    /// Each formatter is looked up once here and kept in a field, so Serialize and Deserialize
    /// reuse it on every call.
    /// </summary>
    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Command = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_ObjId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_Availability = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Availability>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.CommandOnObj value)
    {
        state.Enter();
        // The count 3 here must equal the number of field writes that follow. A one-byte fixarray
        // header covers counts up to 15.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 3));
        f_Command.Serialize(ref buffer, ref state, value.Command);
        f_ObjId.Serialize(ref buffer, ref state, value.ObjId);
        f_Availability.Serialize(ref buffer, ref state, value.Availability);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.CommandOnObj value)
    {
        // A nil value is rejected outright, because CommandOnObj is a non-nullable struct.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.CommandOnObj'.");
        string __Command__ = default!;
        global::System.Guid __ObjId__ = default!;
        // Elements missing from a short array keep these defaults: Command stays null, ObjId stays
        // the default Guid, and Availability keeps its default value.
        global::Torridor.Data.Availability __Availability__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // Extra elements past the third reach the default case and are skipped, so an array with
        // more trailing fields still reads.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Command.Deserialize(ref buffer, ref state, ref __Command__);
                    continue;
                case 1:
                    f_ObjId.Deserialize(ref buffer, ref state, ref __ObjId__);
                    continue;
                case 2:
                    f_Availability.Deserialize(ref buffer, ref state, ref __Availability__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        // This Exit pairs with the Enter before the header read, so it is reached only when no
        // element throws.
        state.Exit();
        value = new global::Torridor.Core.CommandOnObj { Command = __Command__, ObjId = __ObjId__, Availability = __Availability__ };
    }
}
