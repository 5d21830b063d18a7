/*
 * Converts a ModelExportResult to a two-element MessagePack array and back, with Success at index
 * 0 and Error at index 1. Initialize resolves a bool formatter and a string formatter, and it must
 * run before either method is called. Serialize always writes both elements. Deserialize accepts
 * an array of any length: it fills the members that are present by position and skips any extra
 * elements.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// ModelExportResult is written as Success then Error.
/// </summary>
internal sealed class Torridor_Core_ModelExportResultFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.ModelExportResult> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, bool> f_Success = null!;
    /// <summary>
    /// Error is declared as a non-nullable string, but it is passed straight to the string
    /// formatter, so that formatter alone decides how a null value is written or read.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Error = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Success = resolver.GetFormatter<TWriteBuffer, TReadBuffer, bool>();
        f_Error = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.ModelExportResult value)
    {
        state.Enter();
        // The count 2 fits a one-byte fixarray header, so one byte is requested and Advance moves
        // past it.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));
        // Success must stay first and Error second, because the case numbers in Deserialize assume
        // this order.
        f_Success.Serialize(ref buffer, ref state, value.Success);
        f_Error.Serialize(ref buffer, ref state, value.Error);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.ModelExportResult value)
    {
        // A nil in place of the array throws instead of producing a default result.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.ModelExportResult'.");
        // If the array is too short to reach a member, Success stays false and Error stays null.
        bool __Success__ = default!;
        string __Error__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // With length 1, only Success is read and Error stays null. With length 0, both keep their
        // defaults. With length 4, indices 2 and 3 are skipped.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Success.Deserialize(ref buffer, ref state, ref __Success__);
                    continue;
                case 1:
                    f_Error.Deserialize(ref buffer, ref state, ref __Error__);
                    continue;
                default:
                    // Skip consumes an extra element whole so the reader stays aligned.
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // Both members are set together after the loop, replacing value as a whole.
        value = new global::Torridor.Core.ModelExportResult { Success = __Success__, Error = __Error__ };
    }
}
