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

    /// <summary>Runs on Escape, after the field's text has been put back.</summary>
    public Action? OnCancel;
}

/// <summary>
/// Draws the running <see cref="InlineEdit"/> of a view as a text box. Typing writes the field as it goes;
/// Enter or leaving the box keeps the text and saves, Escape puts the old text back and cancels.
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
            session.SetStringFldValue(edit.ObjId, edit.FldId, _text);
        }

        // The text box gives up its focus on Escape, so an Escape it lost the focus to counts too.
        if (actable.OnKeyDown(Key.Escape, KeyPropagationSettings.WhenBoxing) || actable.OnLostFocus() && gui.Input.OnKeyDown(Key.Escape))
        {
            session.SetStringFldValue(edit.ObjId, edit.FldId, _original);
            End();
            edit.OnCancel?.Invoke();
            return;
        }

        if (actable.OnKeyDown(Key.Enter, KeyPropagationSettings.WhenBoxing) || actable.OnLostFocus())
        {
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
