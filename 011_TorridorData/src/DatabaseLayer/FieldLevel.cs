/*
 * MessagePack-serialized pairing of a field id with its access level.
 */
using MessagePack;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
public readonly record struct FieldLevel([property: Key(0)] Guid FieldId, [property: Key(1)] FieldAccess Access);
