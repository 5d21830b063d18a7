using MessagePack;

namespace Torridor.Data.Querying;

// What the query ranges over.
[MessagePackObject]
[Union(0, typeof(TypeSource))]
[Union(1, typeof(AssocSource))]
[Union(2, typeof(IdsSource))]
public partial class QuerySource;

// Ranges over the objects of one type.
[MessagePackObject]
public partial class TypeSource : QuerySource
{
  // the type object's uuid
  [Key(0)]
  public Guid TypId = Guid.Empty;
}

[MessagePackObject]
public partial class AssocSource : QuerySource
{
  // the object whose assoc field is walked
  [Key(0)]
  public Guid OwnerId = Guid.Empty;
  // the assoc field whose view is walked
  [Key(1)]
  public Guid FieldId = Guid.Empty;
}
