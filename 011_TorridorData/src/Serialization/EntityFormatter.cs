/*
 * Writes a transaction object as just its Guid id, and reads an id back into an object bound to
 * the session of the wire being read. The buffer type decides the extra steps: a WireWriteBuffer
 * records each written id in its wire's written set, and reading succeeds only through a
 * WireReadBuffer whose wire has a session, while any other reader throws. Initialize must run
 * first, since it fetches the Guid formatter.
 */
#pragma warning disable CS8182

using System.Runtime.CompilerServices;

using LightningDB;

using MessagePack;
using SerializerFoundation;

using Torridor.Data.DatabaseLayer;

namespace Torridor.Data.Serialization;

public class EntityFormatter<TWriteBuffer, TReadBuffer, T>
    : IMessagePackFormatter<TWriteBuffer, TReadBuffer, T>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
    where T : struct, ITransactionObject
{
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, Guid> _guid;

    public void Initialize(MessagePackFormatterResolver resolver)
    {
        _guid = resolver.GetFormatter<TWriteBuffer, TReadBuffer, Guid>();
    }

    public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, T value)
    {
        // The test compares generic type parameters, so the Unsafe.As reinterpretation runs only
        // when the buffer really is that type.
        if (typeof(TWriteBuffer) == typeof(WireWriteBuffer))
        {
            // Note the entity's id in the wire's written set.
            Unsafe.As<TWriteBuffer, WireWriteBuffer>(ref buffer)
                .Wire.Written.Add(value.ObjId);
        }
        _guid.Serialize(ref buffer, ref state, value.ObjId);
    }

    public void Deserialize(
        ref TReadBuffer buffer, ref DeserializeState state, ref T value)
    {
        Guid id = Guid.Empty;
        _guid.Deserialize(ref buffer, ref state, ref id);

        if (typeof(TReadBuffer) == typeof(WireReadBuffer))
        {
            // Only a wire with a session can bind the id to an entity.
            var wire = Unsafe.As<TReadBuffer, WireReadBuffer>(ref buffer).Wire.Session;
            if (wire != null)
            {
                value = new() { ObjId = id, DbSession = wire };
                return;
            }
        }

        throw new InvalidOperationException(
            "Entities can only be returned from a plugin RPC method; pass " +
            "the id.");
    }
}
