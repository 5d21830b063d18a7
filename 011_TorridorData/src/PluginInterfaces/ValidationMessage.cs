using MessagePack;
using Torridor.Data.Localization;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A message a validator reports for an entity.
/// </summary>
[MessagePackObject]
public struct ValidationMessage
{
   /// <summary>
   /// How serious the message is. Unset reads as Info.
   /// </summary>
   [Key(0)]
   public Severity Severity = Severity.Info;

   /// <summary>
   /// The localized message text shown to admins.
   /// </summary>
   [Key(1)]
   public Text Message;

   /// <summary>
   /// GUID of the field the message refers to, or null if the message is entity-wide (e.g. "license dates are in reverse order").
   /// </summary>
   [Key(2)]
   public Guid? FieldGuid = null;

   /// <summary>
   /// Plugin id that produced the message. Unset on messages created through the constructor.
   /// </summary>
   [Key(3)]
   public string? Validator = null;

   /// <summary>
   /// Validator is not set by this constructor and stays null, so messages reported through
   /// ValidationContext carry no plugin id unless something fills it in later.
   /// </summary>
   public ValidationMessage(Severity severity, Text message, Guid? fieldGuid = null)
   {
      Severity = severity;
      Message = message;
      FieldGuid = fieldGuid;
   }
}
