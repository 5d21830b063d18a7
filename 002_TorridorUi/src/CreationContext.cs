using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;

namespace Torridor.Ui;

public sealed class CreationContext
{
  /// <summary>
  /// Raw serialized field values written to the new object in Apply, in list order.
  /// </summary>
  public readonly List<(Guid FieldId, byte[] Value)> Values = [];

  /// <summary>
  /// Asso the new object to this owner as soon as it exists, which is required for not-null and sorting constraints
  /// based on the relation. Do this even when the owner itself is still being created: if the owner is a draft
  /// (<see cref="DbSession.IsNew"/>), it might end up being dropped if the user decides to cancel creation, and the
  /// not-applied asso is removed as well. But when the owner is saved, the draft of the child still exists and <see
  /// cref="LinkCreated"/> is able to link it to the persistent owner.
  /// </summary>
  public (DbSession session, Guid ownerId, ReferenceField reference)? Owner;
  /// <summary>
  /// An empty assoId means the reference is cleared rather than linked.
  /// </summary>
  public readonly List<(Guid refFieldId, Guid otherId, Guid assoId)> Links = [];

  /// <remarks>
  /// Expected to be called after values are set. Your own flows that are definition-dependent must set all values.
  /// </remarks>
  public void Apply(DbSession session, Guid objId)
  {
    foreach (var (fieldId, value) in Values)
    {
      session.SetFldValue(objId, fieldId, value);
    }

    foreach (var (refFld, other, aso) in Links)
    {
      if (aso == Guid.Empty)
      {
        session.ClearAso(objId, refFld);
      }
      else
      {
        session.LinkAso(objId, refFld, aso, other);
      }
    }

    // A draft owner in another session is linked later by LinkCreated instead, so it is never
    // linked twice.
    if (Owner is { } owner && !OwnerIsDraftOutside(session))
    {
      // Links from the child side: the owner reference's OtherId is the field on the child.
      session.LinkAso(objId, owner.reference.OtherId, owner.ownerId, owner.reference.Id);
    }
  }

  /// <summary>
  /// Links the new object to its owner if that's a draft in another session. This is separate from <see
  /// cref="Apply"/> as the child is likely created before the owner is.
  /// </summary>
  public void LinkCreated(DbSession session, Guid objId)
  {
    if (Owner is { } owner && OwnerIsDraftOutside(session))
    {
      // Links from the owner side inside the owner's own session, using the reference's own Id.
      owner.session.LinkAso(owner.ownerId, owner.reference.Id, objId, owner.reference.OtherId);
    }
  }

  /// <summary>
  /// True only when the owner lives in a different session and is still unsaved there.
  /// </summary>
  private bool OwnerIsDraftOutside(DbSession session) =>
    Owner is { } owner
    && owner.session != session
    && owner.session.IsNew(owner.ownerId);

  /// <summary>Every new object created in a different session will be asso-ed to this owner.</summary>
  public void AddOwner(DbSession session, Guid ownerId, ReferenceField reference)
  {
    Owner = (session, ownerId, reference);
  }

  /// <summary>Should have a matching num of (or at least not more than) open <see cref="DbSession"/>.</summary>
  internal static CreationContext FromObjectQuery(ObjectQuery query, DbSession session)
  {
    var context = new CreationContext();
    // Only a query with exactly one association source yields an owner; any other source shape
    // leaves the context without one.
    if (query.Sources is [AssocSource aso]
      // Should only ever be user reference field: we're creating a new object from this query.
      // We therefore never warrant reference field ids.
      && session.ModelCollection.TryGetById(aso.FieldId, out ReferenceField? refFld))
    {
      context.AddOwner(session, aso.OwnerId, refFld);
    }

    return context;
  }

  /// <summary>Sets the group value to the creation context, by index in grouping tree.</summary>
  internal void AddGroup(ObjectViews.ObjectSet set, int groupIndex, ModelCollection model)
  {
    // groupIndex indexes set.Groups; only the first grouping level of the result query is used.
    var group = set.Groups[groupIndex];
    var groupLevel = set.ResultQuery.Groups[0];
    var setValue = group.Key;
    // A union group takes its first bucket value; an empty bucket leaves the context unchanged.
    if (group.Kind == ObjectQueryGroupKind.Bucket)
    {
      if (groupLevel.Buckets[group.Index].Values is [var first, ..])
      {
        setValue = first;
      }
      else
      {
        return;
      }
    }
    else if (group.Kind != ObjectQueryGroupKind.Value)
    {
      return;
    }

    // Replaces any earlier value or link for the same field so only the latest group applies.
    Values.RemoveAll(x => x.FieldId == groupLevel.FieldId);
    Links.RemoveAll(x => x.refFieldId == groupLevel.FieldId);
    // The group now sets the field the owner link would set, so the owner is dropped to avoid a
    // conflicting link.
    if (Owner?.reference.OtherId is { } targetId && groupLevel.FieldId == targetId)
    {
      Owner = null;
    }

    if (model.TryGetById(groupLevel.FieldId, out FieldDefinition? _))
    {
      Values.Add((groupLevel.FieldId, setValue));
    }
    else if (model.TryGetById(groupLevel.FieldId, out ReferenceField? refFld))
    {
      // An empty value clears the link; otherwise the bytes must be a 16-byte Guid, or the Guid
      // constructor throws.
      Links.Add(
        (
          refFld.Id,
          refFld.OtherId,
          setValue.Length == 0 ? Guid.Empty : new(setValue)
        )
      );
    }
  }
}
