/*
 * Converts a CommandRunResult to a MessagePack array and back by passing each member to its own
 * formatter. Initialize must run first: it asks the resolver for one formatter per member and
 * stores each in its own field. Serialize writes the header, then Outcome, Message, Open and
 * Errors by position. Deserialize reads them back by those same positions, so the two orders must
 * change together. Both methods pass one state object through every member call.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// CommandRunResult is written as a four-element array of its keyed fields, in key order.
/// </summary>
internal sealed class Torridor_Core_CommandRunResultFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CommandRunResult> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// Each of these four fields holds the formatter for one member and is filled once by
    /// Initialize; the null! initializer only silences nullability warnings until then, so
    /// Initialize has to run before Serialize or Deserialize.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CommandOutcome> f_Outcome = null!;
    /// <summary>
    /// Message is declared as a nullable Text, and a null Message is handed to this formatter like
    /// any other value.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Localization.Text?> f_Message = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_Open = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.ValidationError[]> f_Errors = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Outcome = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CommandOutcome>();
        f_Message = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Localization.Text?>();
        f_Open = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_Errors = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.ValidationError[]>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.CommandRunResult value)
    {
        state.Enter();
        // A MessagePack fixarray header is one byte holding a count from 0 to 15, so a one-byte
        // reference is requested and Advance moves past the size the helper reports; the count 4
        // fits in that range.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 4));
        // Members go out as indices 0 to 3 in this order, and the case numbers in Deserialize
        // depend on it.
        f_Outcome.Serialize(ref buffer, ref state, value.Outcome);
        f_Message.Serialize(ref buffer, ref state, value.Message);
        f_Open.Serialize(ref buffer, ref state, value.Open);
        f_Errors.Serialize(ref buffer, ref state, value.Errors);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.CommandRunResult value)
    {
        // A nil where the array should be is rejected with an exception instead of yielding a
        // default result.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.CommandRunResult'.");
        // The locals start at their defaults, so a member missing from a shorter array keeps its
        // default value.
        global::Torridor.Core.CommandOutcome __Outcome__ = default!;
        global::Torridor.Data.Localization.Text? __Message__ = default!;
        global::System.Guid __Open__ = default!;
        global::Torridor.Data.ValidationError[] __Errors__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // Elements are matched by position. With length 2, only Outcome and Message are read, and
        // Open and Errors keep their defaults (Errors stays null). With length 6, indices 4 and 5
        // fall to the default case.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Outcome.Deserialize(ref buffer, ref state, ref __Outcome__);
                    continue;
                case 1:
                    f_Message.Deserialize(ref buffer, ref state, ref __Message__);
                    continue;
                case 2:
                    f_Open.Deserialize(ref buffer, ref state, ref __Open__);
                    continue;
                case 3:
                    f_Errors.Deserialize(ref buffer, ref state, ref __Errors__);
                    continue;
                default:
                    // Skip consumes an unknown element whole, so the reader stays aligned on the
                    // next element or whatever follows the array.
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The result is built only after every element has been consumed, and it replaces value
        // entirely instead of updating its members one by one.
        value = new global::Torridor.Core.CommandRunResult { Outcome = __Outcome__, Message = __Message__, Open = __Open__, Errors = __Errors__ };
    }
}
