/*
 * Turns a PluginTextFile into a two-element MessagePack array of Name then Content, and back.
 * Initialize resolves a separate string formatter for each member and must run before Serialize or
 * Deserialize. Deserialize matches elements by position, skips extra elements and leaves absent
 * members null.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// PluginTextFile is written as Name then Content.
/// </summary>
internal sealed class Torridor_Core_PluginTextFileFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.PluginTextFile> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// Both fields hold string formatters, but each is filled by its own resolver call, and each
    /// stays null until Initialize runs.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Name = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Content = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Name = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Content = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.PluginTextFile value)
    {
        state.Enter();
        // The count 2 fits a one-byte fixarray header, so one byte is requested and Advance moves
        // past it.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));
        // Name is index 0 and Content is index 1, matching the cases in Deserialize.
        f_Name.Serialize(ref buffer, ref state, value.Name);
        f_Content.Serialize(ref buffer, ref state, value.Content);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.PluginTextFile value)
    {
        // A nil in place of the array throws instead of yielding an empty file.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.PluginTextFile'.");
        // Both locals start null and stay null if the array does not reach them.
        string __Name__ = default!;
        string __Content__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // With length 1, only Name is read and Content stays null. With length 0, both stay null.
        // With length 3, index 2 is skipped.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Name.Deserialize(ref buffer, ref state, ref __Name__);
                    continue;
                case 1:
                    f_Content.Deserialize(ref buffer, ref state, ref __Content__);
                    continue;
                default:
                    // Skip consumes an unmatched element whole so the reader stays aligned after
                    // the array.
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The result is built once after the loop, replacing value as a whole.
        value = new global::Torridor.Core.PluginTextFile { Name = __Name__, Content = __Content__ };
    }
}
