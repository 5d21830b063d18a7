/*
 * Writes the QuerySource union as a two-element MessagePack array, an integer tag naming the case
 * followed by that case as its own formatter writes it, and reads it back the same way. The tag
 * and formatter are chosen by the value's exact runtime type: 0 for TypeSource, 1 for AssocSource
 * and 2 for IdsSource. Initialize must resolve the three case formatters before use. A null source
 * is nil, and anything outside the three cases throws in either direction.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// A source is written as a two-element array: its union tag, then the source's own encoding.
/// </summary>
internal sealed class Torridor_Data_Querying_QuerySourceFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.QuerySource?> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// f0, f1 and f2 line up with the tags 0, 1 and 2 they serve.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.TypeSource?> f0 = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.AssocSource?> f1 = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.IdsSource?> f2 = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f0 = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.TypeSource?>();
        f1 = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.AssocSource?>();
        f2 = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.IdsSource?>();
    }

    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Querying.QuerySource? value)
    {
        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }

        state.Enter();
        // Types are compared for equality rather than with is, so a subclass of a case type is not
        // matched and reaches the throw.
        var runtimeType = value.GetType();
        // For a TypeSource the output is the header for 2, then the integer 0, then the
        // TypeSource's own one-element array.
        if (runtimeType == typeof(global::Torridor.Data.Querying.TypeSource)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 0); f0.Serialize(ref buffer, ref state, (global::Torridor.Data.Querying.TypeSource)value); }
        else if (runtimeType == typeof(global::Torridor.Data.Querying.AssocSource)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 1); f1.Serialize(ref buffer, ref state, (global::Torridor.Data.Querying.AssocSource)value); }
        else if (runtimeType == typeof(global::Torridor.Data.Querying.IdsSource)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 2); f2.Serialize(ref buffer, ref state, (global::Torridor.Data.Querying.IdsSource)value); }
        else { throw new global::MessagePack.MessagePackSerializationException($"Runtime type '{runtimeType}' is not a [UnionTag] case of 'global::Torridor.Data.Querying.QuerySource'."); }
        state.Exit();
    }

    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Querying.QuerySource? value)
    {
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer))
        {
            value = null;
            return;
        }

        state.Enter();
        // Any header other than 2 is rejected before the tag is read. Extra elements are not
        // tolerated here, unlike the keyed objects, which skip them.
        if (global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state) != 2) throw new global::MessagePack.MessagePackSerializationException("Invalid Union data was detected.");
        switch (global::SerializerFoundation.ReadBufferExtensions.ReadInt32(ref buffer))
        {
            case 0:
            {
                // The case formatter may itself read nil, so [0, nil] gives a null value even
                // though the outer data was not nil.
                global::Torridor.Data.Querying.TypeSource? ____result = null;
                f0.Deserialize(ref buffer, ref state, ref ____result);
                // The concrete case is stored through the QuerySource reference, so callers get
                // the case type back at run time.
                value = ____result;
                break;
            }
            case 1:
            {
                global::Torridor.Data.Querying.AssocSource? ____result = null;
                f1.Deserialize(ref buffer, ref state, ref ____result);
                value = ____result;
                break;
            }
            case 2:
            {
                global::Torridor.Data.Querying.IdsSource? ____result = null;
                f2.Deserialize(ref buffer, ref state, ref ____result);
                value = ____result;
                break;
            }
            // A tag outside 0 to 2 throws, and the case's data is left unread.
            default:
                throw new global::MessagePack.MessagePackSerializationException("Invalid Union data was detected.");
        }

        state.Exit();
    }
}
