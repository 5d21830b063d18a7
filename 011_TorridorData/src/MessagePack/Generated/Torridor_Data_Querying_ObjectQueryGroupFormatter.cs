/*
 * Converts the ObjectQueryGroup struct to and from a six-element MessagePack array: Kind, Depth,
 * Index, Key, Start and Count at positions 0 to 5. Initialize resolves one formatter per member;
 * four of them are int formatters. Serialize always writes the header and all six members because
 * a struct is never null. Deserialize throws on nil, reads by position into locals, skips extras,
 * and assigns a new struct at the end.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// ObjectQueryGroup is written as a six-element array of its keyed fields, in key order.
/// </summary>
internal sealed class Torridor_Data_Querying_ObjectQueryGroupFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQueryGroup> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// Kind uses the formatter the resolver returns for ObjectQueryGroupKind. Its wire form, for
    /// example a number or a name, depends on that formatter.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQueryGroupKind> f_Kind = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, int> f_Depth = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, int> f_Index = null!;
    /// <summary>
    /// Key is a single byte array. Its null or empty handling is left to the resolved byte[]
    /// formatter.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]> f_Key = null!;
    /// <summary>
    /// Depth, Index, Start and Count are all ints. Only their position in the array tells them
    /// apart.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, int> f_Start = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, int> f_Count = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Kind = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Querying.ObjectQueryGroupKind>();
        f_Depth = resolver.GetFormatter<TWriteBuffer, TReadBuffer, int>();
        f_Index = resolver.GetFormatter<TWriteBuffer, TReadBuffer, int>();
        f_Key = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]>();
        f_Start = resolver.GetFormatter<TWriteBuffer, TReadBuffer, int>();
        f_Count = resolver.GetFormatter<TWriteBuffer, TReadBuffer, int>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Querying.ObjectQueryGroup value)
    {
        state.Enter();
        // The six-element fixarray header is the single byte 0x90 | 6 = 0x96.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 6));
        f_Kind.Serialize(ref buffer, ref state, value.Kind);
        // The order Depth, Index, then Key, Start, Count must match the switch cases below.
        // Swapping two int calls would still read without error but put, for example, Start into
        // Count.
        f_Depth.Serialize(ref buffer, ref state, value.Depth);
        f_Index.Serialize(ref buffer, ref state, value.Index);
        f_Key.Serialize(ref buffer, ref state, value.Key);
        f_Start.Serialize(ref buffer, ref state, value.Start);
        f_Count.Serialize(ref buffer, ref state, value.Count);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Querying.ObjectQueryGroup value)
    {
        // Nil is rejected because ObjectQueryGroup is a non-nullable struct. The exception is
        // thrown before any state is entered.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.Querying.ObjectQueryGroup'.");
        global::Torridor.Data.Querying.ObjectQueryGroupKind __Kind__ = default!;
        int __Depth__ = default!;
        int __Index__ = default!;
        byte[] __Key__ = default!;
        int __Start__ = default!;
        // Missing ints default to 0, Kind to its default, and Key to null. A four-element array,
        // for example, yields Start = 0 and Count = 0.
        int __Count__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Kind.Deserialize(ref buffer, ref state, ref __Kind__);
                    continue;
                case 1:
                    f_Depth.Deserialize(ref buffer, ref state, ref __Depth__);
                    continue;
                case 2:
                    f_Index.Deserialize(ref buffer, ref state, ref __Index__);
                    continue;
                case 3:
                    f_Key.Deserialize(ref buffer, ref state, ref __Key__);
                    continue;
                case 4:
                    f_Start.Deserialize(ref buffer, ref state, ref __Start__);
                    continue;
                case 5:
                    f_Count.Deserialize(ref buffer, ref state, ref __Count__);
                    continue;
                // Elements from position 6 onward are each skipped, so an array longer than six
                // still reads its first six values.
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The struct is assigned through the ref parameter only after the loop and state.Exit
        // complete. If a member read throws, the caller's previous value stays in place.
        value = new global::Torridor.Data.Querying.ObjectQueryGroup { Kind = __Kind__, Depth = __Depth__, Index = __Index__, Key = __Key__, Start = __Start__, Count = __Count__ };
    }
}
