/*
 * Writes a ValidationError struct as a two-element MessagePack array, ObjId then
 * ValidationMessage, and reads it back by position. Initialize fetches the Guid formatter and the
 * ValidationMessage formatter from the resolver. The message is handed whole to its formatter, so
 * the message's own layout is decided there. Being a struct, ValidationError has no nil form:
 * Serialize always writes the array and Deserialize throws on nil.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// ValidationError is written as ObjId then its ValidationMessage.
/// </summary>
internal sealed class Torridor_Data_ValidationErrorFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.ValidationError> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_ObjId = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.PluginInterfaces.ValidationMessage> f_ValidationMessage = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_ObjId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_ValidationMessage = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.PluginInterfaces.ValidationMessage>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.ValidationError value)
    {
        state.Enter();
        // Two elements fit the one-byte fixarray header, so one byte is reserved through
        // GetReference and passed with Advance.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));
        // This write order must match the case order in Deserialize, which reads index 0 as ObjId
        // and index 1 as the message.
        f_ObjId.Serialize(ref buffer, ref state, value.ObjId);
        f_ValidationMessage.Serialize(ref buffer, ref state, value.ValidationMessage);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.ValidationError value)
    {
        // The throw comes before Enter, so state is not entered for nil data.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.ValidationError'.");
        global::System.Guid __ObjId__ = default!;
        global::Torridor.Data.PluginInterfaces.ValidationMessage __ValidationMessage__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // A one-element array gives only ObjId and leaves ValidationMessage at its default;
        // elements from the third on are skipped.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_ObjId.Deserialize(ref buffer, ref state, ref __ObjId__);
                    continue;
                case 1:
                    f_ValidationMessage.Deserialize(ref buffer, ref state, ref __ValidationMessage__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // Both members are written together only after Exit, so a failed member read leaves value
        // unchanged.
        value = new global::Torridor.Data.ValidationError { ObjId = __ObjId__, ValidationMessage = __ValidationMessage__ };
    }
}
