/*
 * Converts the GroupBucket struct to and from a two-element MessagePack array holding Label then
 * Values. Initialize resolves a string formatter and a byte[][] formatter. Because the target is a
 * non-nullable value type, Serialize has no nil branch, and Deserialize rejects a nil token with
 * an exception instead of returning null.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// GroupBucket is written as Label then Values.
/// </summary>
internal sealed class Torridor_Data_Querying_GroupBucketFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.GroupBucket> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Label = null!;
    /// <summary>
    /// Values is a jagged array of byte arrays. Its whole encoding, including empty or null inner
    /// arrays, is left to the formatter the resolver returns for byte[][].
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[][]> f_Values = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Label = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Values = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[][]>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Querying.GroupBucket value)
    {
        // No null check is needed because a struct value is never null. The array header is always
        // written, even for a default GroupBucket.
        state.Enter();
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 2));
        f_Label.Serialize(ref buffer, ref state, value.Label);
        f_Values.Serialize(ref buffer, ref state, value.Values);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Querying.GroupBucket value)
    {
        // A nil token cannot become a struct. The exception stops the read before any local is
        // declared or state is entered.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.Querying.GroupBucket'.");
        string __Label__ = default!;
        byte[][] __Values__ = default!;

        state.Enter();
        // A missing Label or Values leaves the local at null. For example, a one-element array
        // yields a bucket with a Label and a null Values.
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Label.Deserialize(ref buffer, ref state, ref __Label__);
                    continue;
                case 1:
                    f_Values.Deserialize(ref buffer, ref state, ref __Values__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The struct is assigned through the ref parameter only after the loop. If a member
        // formatter throws, the caller's existing value is left unchanged.
        value = new global::Torridor.Data.Querying.GroupBucket { Label = __Label__, Values = __Values__ };
    }
}
