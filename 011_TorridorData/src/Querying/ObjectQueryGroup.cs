using MessagePack;

namespace Torridor.Data.Querying;

// One render group of a query result.
[MessagePackObject]
public record struct ObjectQueryGroup(
  [property: Key(0)] ObjectQueryGroupKind Kind,
  [property: Key(1)] int Depth,
  [property: Key(2)] int Index,
  [property: Key(3)] byte[] Key,
  [property: Key(4)] int Start,
  [property: Key(5)] int Count);
