using MessagePack;

namespace Torridor.Data.Querying;

// A single-field sort key.
[MessagePackObject]
public record struct QuerySort([property: Key(0)] Guid FieldId, [property: Key(1)] bool Descending);
