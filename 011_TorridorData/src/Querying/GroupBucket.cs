using MessagePack;

namespace Torridor.Data.Querying;

// One bucket of a grouped query result: a printed key value and the member object ids that fall in it.
[MessagePackObject]
public record struct GroupBucket(
  [property: Key(0)] string Label,
  [property: Key(1)] byte[][] Values);
