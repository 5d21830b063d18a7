/*
 * Shows a command-reference field in a table cell. An empty value gets a hint-coloured no-command
 * text, and a value marking all commands gets the all-commands label. A value that resolves in the
 * session's model collection shows the command's name; anything else shows an error-coloured
 * not-in-model message.
 */
using RalnoNia;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.BaseModel.FieldTypes;
using Torridor.Ui;

namespace Torridor.BaseModel.Ui.Controls;

internal sealed class CommandRefFieldUi : IFieldTypeUi
{
	public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
	{
		ReadOnlySpan<byte> value = session.GetFldValue(objId, field.Id);
		// The empty check comes first, so IsAll and Command are only ever called with a non-empty
		// value.
		if (value.Length == 0)
			gui.SetTextColor(ref Colors.TextHint).DrawText(BaseModelText.NoCommand);
		else if (CommandRefField.IsAll(value))
			gui.DrawText(BaseModelText.AllCommands);
		else if (CommandRefField.Command(value, session.ModelCollection) is { } command)
			gui.DrawText(command.Name);
		else
			gui.SetTextColor(ref Colors.ErrorText).DrawText(BaseModelText.CommandNotInModel);
	}
}
