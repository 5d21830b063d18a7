/*
 * Draws three titled sections for the widget's object, listing the name of each object linked from
 * its validators, save actions and test data generators fields. Draw checks the object's type
 * first and returns before any layout when it is not a plugin. Each section reads one association
 * field into an arena scope and draws one line per linked id, skipping missing objects and showing
 * a loading mark for pending ones. Nothing is written back.
 */
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Ui;
using Torridor.Ui.Controls;
using RalnoNia;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Read-only overview of a <see cref="Plugin"/>: the validators, save actions and
/// test data generators contributed by the plugin's attached code. In edit mode,
/// shows a hint when the object is not a plugin.
/// </summary>
class PluginOverviewWidget : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;

    public PluginOverviewWidget(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
    }

    /// <inheritdoc/>
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        // Any other type ends the draw here, and outside edit mode the widget draws nothing at
        // all.
        if (_session.GetTypId(_objId) != Plugin.TypId)
        {
            if (context.IsEditMode)
                gui.DrawText(BaseModelText.PluginOverviewHint);
            return WidgetResult.None;
        }

        // The column fills the width and is at least the available height; the text size set next
        // applies to all three sections.
        using (gui.Node(Size.Expand(), Size.Fit).MinHeight(context.AvailableHeight).Gap(8).Enter())
        {
            gui.SetTextSize(12);
            DrawSection(gui, BaseModelText.Validators, Plugin.Fields.Validators, Validator.Fields.Name);
            DrawSection(gui, BaseModelText.SaveActions, Plugin.Fields.SaveActions, SaveAction.Fields.Name);
            DrawSection(gui, BaseModelText.TestDataGenerators, Plugin.Fields.TestDataGenerators,
                TestDataGenerator.Fields.Name);
        }

        return WidgetResult.None;
    }

    /// <summary>
    /// listField is read from the plugin, while nameField is read from each linked object.
    /// </summary>
    private void DrawSection(Gui gui, string title, Guid listField, Guid nameField)
    {
        using (gui.Node(Size.Expand(), Size.Fit).Gap(2).Enter())
        {
            gui.SetTextColor(Colors.TextHint);
            gui.DrawText(title);
            gui.SetTextColor(Colors.Text);

            // The ids are read into this scope's arena, so they live only until this block ends.
            using var scope = _session.Arena.Scope();
            var items = _session.GetAsoValues(_objId, listField, scope.Arena);
            // The empty case shows the none text, and the loop below then draws nothing.
            if (items.Length == 0)
                gui.DrawText(UiText.None);
            foreach (var item in items)
            {
                // Not-found ids are skipped, so a list whose linked objects are all missing shows
                // neither names nor the none text.
                switch (_session.LookupObj<RootEntity>(item).Presence)
                {
                    case ObjPresence.NotFound:
                        continue;
                    case ObjPresence.Loading:
                        gui.DrawText(UiText.LoadingDots);
                        break;
                    default:
                        GuiControls.DrawFrameText(gui, _session,
                            BuiltInValueAccessors.GetStringFldValueForFrame(_session, item, nameField));
                        break;
                }
            }
        }
    }
}
