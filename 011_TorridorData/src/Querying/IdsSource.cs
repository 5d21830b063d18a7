using MessagePack;

namespace Torridor.Data.Querying;

// Ranges over an explicit list of object ids.
[MessagePackObject]
public partial class IdsSource : QuerySource
{
  /// <summary>
  /// Key 0 is the only serialized member; defaults to empty, never null.
  /// </summary>
  [Key(0)]
  public Guid[] Ids = [];
}
