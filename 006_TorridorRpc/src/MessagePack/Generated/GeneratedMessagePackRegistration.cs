/*
 * Registers a MessagePack formatter for Torridor.Rpc.EmptyResponse when the module loads. The
 * module initializer hands the factory's singleton to the source-generated formatter factory under
 * EmptyResponse. When asked, that factory builds a formatter for the requested write and read
 * buffer pair, and returns null for every other type and for the non-generic overload. The
 * formatter writes an empty array. On read it rejects nil and skips every element of the incoming
 * array, so an array with extra items still reads as an empty value. Serialize and Deserialize
 * both wrap their work in state.Enter and state.Exit.
 */
#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

#pragma warning disable CS1591 // document public APIs
#pragma warning disable SA1600 // elements should be documented
#pragma warning disable SA1629 // elements should be documented

namespace MessagePack.Generated
{
    using global::System;
    using global::SerializerFoundation;

    // Registration field on the generated module enables MessagePack to resolve these types.
    // generated Formatter implement IMessagePackFormatter, interface implements decided by the code generator.
    // generated Formatter has two implementations of Serialize/Deserialize because value types can be used normally and
    // in Nullable<T>.
    
    internal sealed class Torridor_Rpc_EmptyResponseFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Rpc.EmptyResponse>
        where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct
        where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
    {

        public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
        {
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Rpc.EmptyResponse value)
        {
            state.Enter();
            // A MessagePack fixarray header for a count of 0 takes a single byte, so
            // GetReference(1) asks for one byte and Advance commits whatever length the primitive
            // reports.
            buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 0));
            state.Exit();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Rpc.EmptyResponse value)
        {
            // Nil is an error here because EmptyResponse is filled in as a non-nullable struct, so
            // there is no null value to return.
            if (buffer.TryReadNil())
            {
                throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Rpc.EmptyResponse'.");
            }

            var v = value;

            state.Enter();
            var length = buffer.ReadArrayHeader(ref state);

            // Each element is skipped without being read. A three-element array is consumed fully,
            // and value keeps what it held before the call.
            for (int i = 0; i < length; i++)
            {
                buffer.Skip();
            }
            state.Exit();

            value = v;
        }
    }
    
    internal sealed class GeneratedMessagePackFormatterFactory : global::MessagePack.MessagePackFormatterFactory
    {
        GeneratedMessagePackFormatterFactory()
        {
        }

        public static readonly GeneratedMessagePackFormatterFactory Instance = new GeneratedMessagePackFormatterFactory();

        public override object? CreateFormatter<TWriteBuffer, TReadBuffer>(global::System.Type type)
        {
            // EmptyResponse is the only type this factory matches.
            if (type == typeof(global::Torridor.Rpc.EmptyResponse)) return new Torridor_Rpc_EmptyResponseFormatter<TWriteBuffer, TReadBuffer>();
            return null;
        }

        public override object? CreateFormatter(global::System.Type writeBufferType, global::System.Type readBufferType, global::System.Type valueType)
        {
            // The overload that takes runtime Type arguments returns null for every request.
            return null;
        }
    }
    
    internal static class GeneratedMessagePackRegistration
    {
        /// <summary>
        /// A module initializer runs once when the module loads, so no explicit call is needed to
        /// make EmptyResponse resolvable.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializerAttribute]
        internal static void Register()
        {
            var instance = global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance;
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Rpc.EmptyResponse>(instance);
        }
    }
}

#pragma warning restore 168
#pragma warning restore 414
#pragma warning restore 612
#pragma warning restore 618
#pragma warning restore CS1591 // document public APIs
#pragma warning restore SA1600 // elements should be documented
#pragma warning restore SA1629 // elements should be documented
