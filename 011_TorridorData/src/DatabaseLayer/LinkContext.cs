using System;
using Torridor.Data.Model;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// The context a field value is read in: the owner, field and other field of the link it is
/// reached through, or an empty <see cref="FieldId"/> when it is not reached through a link.
/// </summary>
internal readonly record struct LinkContext(Guid OwnerId, Guid FieldId, Guid OtherFieldId)
{
    /// <summary>
    /// The object the field with the given id gets its value from: the link's own id, see
    /// <see cref="LinkIds.Of"/>, when the context has a field and the field belongs to a link
    /// entity, otherwise the object itself.
    /// </summary>
    public Guid ValueOwner(DbSession session, Guid fieldId, Guid obj)
    {
        // With an empty FieldId the value is read from the object itself, even for fields of a
        // link entity.
        return FieldId != Guid.Empty &&
               session.ModelCollection.TryGetById(fieldId, out FieldDefinition? field) &&
               field.OwningEntity.IsLink
            ? LinkIds.Of(OwnerId, FieldId, obj, OtherFieldId)
            : obj;
    }
}
