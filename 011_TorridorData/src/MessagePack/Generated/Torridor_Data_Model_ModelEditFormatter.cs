/*
 * Converts a ModelEdit to and from a four-element MessagePack array that holds ModelKey, Kind,
 * TargetId and Payload by position. Initialize resolves the string, enum and Guid formatters and
 * must run before either method. ModelEdit is a struct: writing has no nil case, and reading a nil
 * throws. Reading fills locals slot by slot and builds the value only at the end, so extra
 * elements are skipped and missing ones keep their defaults.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// ModelEdit is written as a four-element array of its keyed fields, in key order.
/// </summary>
internal sealed class Torridor_Data_Model_ModelEditFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Model.ModelEdit> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_ModelKey = null!;
    /// <summary>
    /// How Kind is encoded is left to whatever formatter the resolver supplies for ModelEditKind.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Model.ModelEditKind> f_Kind = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_TargetId = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Payload = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_ModelKey = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Kind = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Model.ModelEditKind>();
        f_TargetId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_Payload = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Model.ModelEdit value)
    {
        state.Enter();
        // Four elements give the one-byte header 0x94. The four writes below must keep the same
        // order as the cases in Deserialize.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 4));
        f_ModelKey.Serialize(ref buffer, ref state, value.ModelKey);
        f_Kind.Serialize(ref buffer, ref state, value.Kind);
        f_TargetId.Serialize(ref buffer, ref state, value.TargetId);
        f_Payload.Serialize(ref buffer, ref state, value.Payload);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Model.ModelEdit value)
    {
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.Model.ModelEdit'.");
        string __ModelKey__ = default!;
        // Nothing here replaces missing values. An absent element leaves ModelKey or Payload null,
        // Kind at its zero value and TargetId as Guid.Empty.
        global::Torridor.Data.Model.ModelEditKind __Kind__ = default!;
        global::System.Guid __TargetId__ = default!;
        string __Payload__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // Example: a two-element array sets only ModelKey and Kind, and a five-element array skips
        // its last element.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_ModelKey.Deserialize(ref buffer, ref state, ref __ModelKey__);
                    continue;
                case 1:
                    f_Kind.Deserialize(ref buffer, ref state, ref __Kind__);
                    continue;
                case 2:
                    f_TargetId.Deserialize(ref buffer, ref state, ref __TargetId__);
                    continue;
                case 3:
                    f_Payload.Deserialize(ref buffer, ref state, ref __Payload__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        value = new global::Torridor.Data.Model.ModelEdit { ModelKey = __ModelKey__, Kind = __Kind__, TargetId = __TargetId__, Payload = __Payload__ };
    }
}
