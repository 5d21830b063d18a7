using System.Text.Json.Serialization;

using MessagePack;

namespace Torridor.Data.Querying;

// One input to an object query.
//
// This hierarchy serializes twice, and the two must stay in lock-step: JSON
// and MessagePack. Each derived class carries both its attributes.
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$t")]
[JsonDerivedType(typeof(TypeSource), typeDiscriminator: "type")]
[JsonDerivedType(typeof(AssocSource), typeDiscriminator: "assoc")]
[JsonDerivedType(typeof(IdsSource), typeDiscriminator: "ids")]
[UnionTag<TypeSource>(0)]
[UnionTag<AssocSource>(1)]
[UnionTag<IdsSource>(2)]
[MessagePackObject]
internal abstract class QuerySource;

// The objects of a type.
[MessagePackObject]
internal sealed class TypeSource : QuerySource
{
    [Key(0)]
    public Guid TypId;
}

// The members of a reference field on one object.
[MessagePackObject]
internal sealed class AssocSource : QuerySource
{
    /// <summary>
    /// The owner picks the object, and the field picks which of its reference lists to read.
    /// </summary>
    [Key(0)]
    public Guid OwnerId;

    [Key(1)]
    public Guid FieldId;
}

// An explicit object list.
[MessagePackObject]
internal sealed class IdsSource : QuerySource
{
    /// <summary>
    /// Being a Guid[], Ids goes over MessagePack as a single bin block through the block formatter.
    /// </summary>
    [Key(0)]
    public Guid[] Ids = [];
}
