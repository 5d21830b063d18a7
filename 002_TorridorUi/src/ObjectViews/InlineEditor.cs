using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Ui.ObjectViews;

/// <summary>An edit of one object's text field in place of its row label, as a command asks for it.</summary>
public sealed class InlineEdit
{
    public Guid ObjId;
    public Guid FldId;

    /// <summary>Runs on Escape, the field's text left as it was.</summary>
    public Action? OnCancel;
}

/// <summary>
/// Draws the running <see cref="InlineEdit"/> of a view as a text box. Enter or leaving the box writes the
/// typed text to the field and saves, Escape leaves the old text and cancels; the field is written only
/// then, so a row that a filtered list shows for its text stays in the list while it is typed.
/// </summary>
internal sealed class InlineEditor
{
    private InlineEdit? _edit;
    private string? _original;
    private string _text = "";
    private bool _focusPending;
    private bool _returnFocus;

    public void Begin(Gui gui, InlineEdit edit)
    {
        _edit = edit;
        _original = null;
        _focusPending = true;
        gui.RequestPass("inline edit");
    }

    public bool IsEditing(Guid objId) => _edit is { } edit && edit.ObjId == objId;

    /// <summary>Whether an edit ended since the last call, so the view takes the focus back.</summary>
    public bool TakeReturnFocus()
    {
        var take = _returnFocus;
        _returnFocus = false;
        return take;
    }

    public void Draw(Gui gui, DbSession session)
    {
        var edit = _edit!;
        // The text is read on the first frame, because Begin has no session.
        if (_original is null)
        {
            _original = session.GetStringFldValue(edit.ObjId, edit.FldId);
            _text = _original;
        }

        var input = gui.TextInput(_text, new GuiControls.TextInputOptions { Width = Size.Expand(), MinWidth = 0 });
        var actable = input.ValueInteractable;
        if (_focusPending)
        {
            actable.RequestFocus();
            _focusPending = false;
        }

        if (input.Changed)
        {
            _text = input.Value;
        }

        // The text box gives up its focus on Escape, so an Escape it lost the focus to counts too.
        if (actable.OnKeyDown(Key.Escape, KeyPropagationSettings.WhenBoxing) || actable.OnLostFocus() && gui.Input.OnKeyDown(Key.Escape))
        {
            End();
            edit.OnCancel?.Invoke();
            return;
        }

        if (actable.OnKeyDown(Key.Enter, KeyPropagationSettings.WhenBoxing) || actable.OnLostFocus())
        {
            session.SetStringFldValue(edit.ObjId, edit.FldId, _text);
            End();
            ClientData.TrySave();
        }
    }

    private void End()
    {
        _edit = null;
        _returnFocus = true;
    }
}
