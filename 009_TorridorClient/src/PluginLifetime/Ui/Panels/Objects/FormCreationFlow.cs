using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;
using Torridor.Client.ProjectLifetime;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

/// <summary>
/// A creation flow that shows the create-new layout of the object's entity
/// definition as a form, and lets that layout be edited in place.
/// </summary>
internal sealed class FormCreationFlow(ProjectScope projectScope) : CreationFlow, IDisposable
{
    private BlockLayoutView? _layout;
    private ObjectLayoutSource? _source;

    // The text shown in the header while the layout is edited.
    private string _editScope = "";

    public override string Name => UiText.Form;

    public override CreationStep Draw(Gui gui, CreationDraft draft)
    {
        // Built lazily on the first draw, because the entity definition comes from the draft
        // rather than from the constructor.
        if (_layout == null || _source == null)
        {
            var ed = draft.Object.GetEntityDefinition();

            // The source holds the create-new layout of the entity definition, so edits apply to
            // every new object of that type.
            _source = new ObjectLayoutSource(projectScope,
                ed, projectScope.LayoutManager
                    .GetLayout(ed,
                        ObjectLayout.KindEnum.CreateNew));

            _layout = new BlockLayoutView(draft.Object, projectScope, draft.Session, _source);
            _editScope = UiText.EditingFormForEveryNew(ed.Label);
        }

        using (CreationFlow.EnterContent(gui))
            _layout.Draw(gui);

        using (gui.EnterPopupFooter())
        {
            // While editing, the footer shows only the edit controls and returns Working, so the
            // object cannot be created in the middle of an edit.
            if (_layout.IsEditMode)
            {
                _layout.DrawEditHeader(gui, _editScope);

                // An expanding empty node pushes the buttons that follow to the far side of the
                // footer.
                gui.Node().Width(Size.Expand());

                if (gui.Button(UiText.Cancel))
                    _layout.CancelEdit();

                if (gui.Button(UiText.Done, true))
                {
                    _layout.CommitLayout();

                    // The committed layout is saved right away.
                    projectScope.Autosaver.SaveNow();
                }

                return CreationStep.Working;
            }

            // The last argument disables the button when the layout manager reports the layout as
            // not editable.
            if (gui.IconButtonText(
                Icons.Edit,
                UiText.EditLayout,
                default(Tooltip),
                !projectScope.LayoutManager.IsEditable(_source.Layout)))
            {
                _layout.EnterEditMode();
            }

            return CancelAndCreate(gui, draft);
        }
    }

    public void Dispose()
    {
        _layout?.Dispose();
    }
}
