// Part of a small working replacement for the MessagePack library, written from its callers
// (stubs/, see the README): the formatter contract, its exception and the primitive writers the
// generated formatters call.
using SerializerFoundation;

namespace MessagePack
{
    /// <summary>Writes and reads one type over a pair of buffer types.</summary>
    public interface IMessagePackFormatter<TWriteBuffer, TReadBuffer, T>
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        /// <summary>Takes the formatters of the members from the resolver; called once, before any other use.</summary>
        void Initialize(MessagePackFormatterResolver resolver);
        void Serialize(ref TWriteBuffer buffer, ref SerializeState state, T value);
        /// <summary><paramref name="value"/> comes in as the value to fill, and goes out as the value read.</summary>
        void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref T value);
    }

    /// <summary>A type whose generated formatter calls it around writing and reading.</summary>
    public interface IMessagePackSerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class MessagePackSerializationException : Exception
    {
        public MessagePackSerializationException(string message) : base(message)
        {
        }

        public MessagePackSerializationException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Writers at a reference to bytes already reserved (through GetReference); each returns the
    /// bytes it wrote, for the caller to advance by.
    /// </summary>
    public static class MessagePackPrimitives
    {
        /// <summary>A header of an array of at most 15 elements: one byte.</summary>
        public static int UnsafeWriteFixArrayHeader(ref byte destination, uint count)
        {
            ArgumentOutOfRangeException.ThrowIfGreaterThan(count, 15u);
            destination = (byte)(0x90 | count);
            return 1;
        }

        public static int UnsafeWriteFixArrayHeader(ref byte destination, int count) =>
            UnsafeWriteFixArrayHeader(ref destination, checked((uint)count));

        /// <summary>At most five bytes.</summary>
        public static int UnsafeWriteInt32(ref byte destination, int value) => Primitives.WriteInt64(ref destination, value);

        /// <summary>At most nine bytes.</summary>
        public static int UnsafeWriteInt64(ref byte destination, long value) => Primitives.WriteInt64(ref destination, value);

        /// <summary>At most nine bytes.</summary>
        public static int UnsafeWriteUInt64(ref byte destination, ulong value) => Primitives.WriteUInt64(ref destination, value);

        public static int UnsafeWriteBoolean(ref byte destination, bool value) => Primitives.WriteBoolean(ref destination, value);
    }
}

namespace MessagePack.Internal
{
    public static class SourceGeneratorHelper
    {
        /// <summary>Called before going deeper with large values on the stack.</summary>
        public static void EnsureStack() => System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
    }
}
