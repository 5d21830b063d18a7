/*
 * Converts a Text to and from a two-element MessagePack array holding its Id and then its
 * Arguments. Each element is written and read by a formatter resolved in Initialize, which has to
 * run first. Text is a struct, so writing has no nil case, and reading a nil throws a
 * MessagePackSerializationException instead of producing a value.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// Text is written as its Id and its Arguments; it is read back as the text of that id in the loaded texts.
/// </summary>
internal sealed class Torridor_Data_Localization_TextFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Localization.Text> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Id = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string[]> f_Arguments = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Id = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Arguments = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string[]>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Localization.Text value)
    {
        state.Enter();
        // Two elements give the one-byte fixarray header 0x92. Id must stay first and Arguments
        // second to match the cases in Deserialize.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));
        f_Id.Serialize(ref buffer, ref state, value.Id);
        f_Arguments.Serialize(ref buffer, ref state, value.Arguments);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Localization.Text value)
    {
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.Localization.Text'.");
        string __Id__ = default!;
        string[] __Arguments__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // Elements past the second are skipped. A missing element leaves its local null until the
        // final step replaces it.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Id.Deserialize(ref buffer, ref state, ref __Id__);
                    continue;
                case 1:
                    f_Arguments.Deserialize(ref buffer, ref state, ref __Arguments__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // A null Id becomes the empty string and null Arguments become an empty array, so a Text
        // read here never carries null members. For example, the one-element array ["x"] yields Id
        // "x" with no arguments.
        value = new global::Torridor.Data.Localization.Text(__Id__ ?? "", __Arguments__ ?? []);
    }
}
