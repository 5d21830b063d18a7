using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Per-validate-call context handed to validators. The API is append-only: a validator adds messages, it never removes ones already reported.
/// Holds the database reference internally so validators don't have to capture one in their constructors.
/// </summary>
public readonly struct ValidationContext
{
   /// <summary>
   /// The session and object id are captured per call, so IsNew and IsChanged always refer to the
   /// entity being validated.
   /// </summary>
   private readonly DbSession _session;
   private readonly Guid _objId;
   /// <summary>
   /// Every validator registered for the same entity writes into this list, which is shared with
   /// the caller; Report only ever appends to it.
   /// </summary>
   private readonly List<ValidationMessage> _into;

   /// <summary>
   /// The constructor is internal, so only the validator hook registered in SharedConfigureContext
   /// creates contexts.
   /// </summary>
   internal ValidationContext(DbSession session, Guid objId, List<ValidationMessage> into)
   {
      _session = session;
      _objId = objId;
      _into = into;
   }

   /// <summary>
   /// Whether the entity has no committed state yet (a save in flight is the creation) — the same signal a save action receives.
   /// </summary>
   public bool IsNew => _session.IsNew(_objId);

   /// <summary>
   /// Whether <paramref name="fldId" /> was set in this save — see <see cref="SaveContext.IsChanged" />.
   /// </summary>
   public bool IsChanged(Guid fldId) => _session.IsChanged(_objId, fldId);

   /// <summary>
   /// Add a message describing a validation outcome; <paramref name="fldId" /> marks the field it refers to, entity-wide when omitted.
   /// </summary>
   public void Report(Severity severity, Text message, Guid? fldId = null) => _into.Add(new ValidationMessage(severity, message, fldId));
}
