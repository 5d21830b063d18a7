/*
 * Reads and writes a MembershipResult as a MessagePack array whose only element is Error. That
 * element is delegated to a formatter resolved for a nullable Text. Initialize must fill that
 * formatter field before Serialize or Deserialize uses it. Both methods pass the same state
 * through to the formatter.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// MembershipResult is written as a one-element array holding its Error.
/// </summary>
internal sealed class Torridor_Core_MembershipResultFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.MembershipResult> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// Set only in Initialize; the null! initializer holds until then.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Localization.Text?> f_Error = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Error = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Localization.Text?>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.MembershipResult value)
    {
        state.Enter();
        // Writes a one-byte fixarray header with count 1 through a one-byte reference, then
        // advances past the bytes the helper reports.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 1));
        f_Error.Serialize(ref buffer, ref state, value.Error);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.MembershipResult value)
    {
        // This check covers only a nil in place of the whole array; a nil stored as the element
        // itself goes to the Error formatter.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.MembershipResult'.");
        global::Torridor.Data.Localization.Text? __Error__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // An empty array leaves Error null. An array of length 3 reads element 0 into Error and
        // skips elements 1 and 2.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Error.Deserialize(ref buffer, ref state, ref __Error__);
                    continue;
                default:
                    // Skipping extra elements keeps the reader positioned after the array.
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The result is assembled after the loop, so every element has been consumed before value
        // is replaced.
        value = new global::Torridor.Core.MembershipResult { Error = __Error__ };
    }
}
