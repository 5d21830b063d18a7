/*
 * Picks the label shown in place of an object that isn't displayed, keyed on why it is absent.
 */
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;

namespace Torridor.Ui;

/// <summary>
/// Display labels for <see cref="ObjPresence"/>.
/// </summary>
public static class ObjPresenceText
{
	public static string AbsentText(this ObjPresence presence)
	{
		// Any presence other than NotVisible or Pending falls through to the deleted label.
		return presence switch
		{
			ObjPresence.NotVisible => UiText.NoAccess,
			ObjPresence.Pending => UiText.LoadingEllipsis,
			_ => UiText.Deleted,
		};
	}
}
