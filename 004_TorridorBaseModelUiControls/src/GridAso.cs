/*
 * Draws the items linked to one owner object through a reference field, inside a framed panel with
 * a title bar. The constructor builds a single ObjectSet whose query reads the association for
 * this owner id and field id, and the same set is drawn every frame. Each Draw creates a command
 * context from the list, the set and the owner. The title bar's "new" button, the three-dots
 * button and a right click on the grid all take their commands from that one context, so they
 * offer matching entries.
 */
using System;
using System.Linq;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using Torridor.Ui.ObjectViews;

namespace Torridor.BaseModel.Ui.Controls;

// Shows the values of an association field as a grid with a title bar, a "new" button and a context menu. When a
// tree id is given, the items are queried as a tree.
internal class GridAso : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly ReferenceField _field;

    private readonly ObjectList _list;
    private readonly ObjectSet _set;
    
    public GridAso(WidgetSetup setup, Guid? treeId)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        // The cast requires a ReferenceField; any other field type throws InvalidCastException
        // here, at construction rather than at draw time.
        _field = (ReferenceField)setup.Field;
        _list = new();

        // The set is built once, so later Draw calls reuse its query instead of building a new one
        // each frame.
        _set = new ObjectSet(new ObjectQuery
        {
            Sources = [new AssocSource { OwnerId = setup.ObjId, FieldId = setup.Field.Id, }],
            TreeId = treeId,
        });
    }
    
    /// <summary>
    /// Passes a null tree id, so the query built by this overload has no TreeId.
    /// </summary>
    public GridAso(WidgetSetup setup) : this(setup, null) { }

    /// <inheritdoc />
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {        
        // Rebuilt each frame so the commands reflect the list's current state. It is then shared
        // by the title bar and the grid's context menu.
        var commandContext = _list.ListCommandContext(gui, _set, _objId);
 
        // The panel is at least as tall as the space the host offers.
        using (gui.Node().Width(Size.Expand()).MinHeight(context.AvailableHeight).MaxHeight(Size.Expand()).Enter())
        {
            // The background goes in before the children, and the border stroke after them, so the
            // border is drawn over the content.
            gui.DrawSdBackgroundRect(4f).SolidColor(Colors.Surface);
            DrawTitleBar(
                gui,
                new RootEntity { DbSession = _session, ObjId = _objId }, 
                _field, 
                commandContext);

            using (gui.Node().Width(Size.Expand()).MinHeight(Size.Expand()).MaxHeight(Size.Expand()).Enter())
            {
                // The interactable is taken from the node that wraps the list, so a context click
                // anywhere on that node opens the menu.
                var interactable = gui.CurrentNode.GetInteractable();
                _list.Draw(gui, _session, _field.OtherEntity, _set, 0, false);
                if (interactable.OnContextClick())
                {
                    // Clears the list's selection before opening the menu, so the commands are
                    // listed while nothing is selected.
                    _list.Selection.Selected.Clear();
                    
                    GuiControls.OpenContextMenu(gui, 
                        menu => menu.ListCommands(
                        commandContext, 
                        new RootEntity { DbSession = _session, ObjId = _objId }, 
                        _field));
                }
            }
            
            gui.DrawSdBackgroundRect(4f).Stroke(Colors.Border, 1f);
        }

        return WidgetResult.None;
    }
    
    private static void DrawTitleBar(
        Gui gui, 
        RootEntity owner, 
        ReferenceField field, 
        CommandContext commandContext)
    {
        using (gui.Node().Height(30f).Width(Size.Expand()).FlowX().PaddingX(8f).ContentAlignY(0.5f).Gap(4f).Enter())
        {
            // A one-pixel divider runs along the bottom edge of the title row.
            var rect = gui.CurrentNode.Rect;
            gui.DrawRect(rect.X, rect.Bottom - 1, rect.Width, 1, Colors.Divider);
            
            gui.SetTextFont(Fonts.FontMedium);
            gui.DrawText(field.Label);
            gui.SetTextFont(Fonts.FontRegular);
            // An empty node that expands to fill the row, pushing the "new" and three-dots buttons
            // to the right.
            using (gui.Node().Width(Size.Expand()).Height(Size.Fit).Enter())
            {
            }
            DrawNewButton(gui, owner, field, commandContext);

            // Opens the same command menu as a right click on the grid.
            if (GuiControls.IconButton(gui, Icons.ThreeDots, default, 22f))
            {
                GuiControls.OpenContextMenu(gui, 
                    menu => menu.ListCommands(
                        commandContext, 
                        owner, 
                        field));
            }
        }
    }
    
    private static void DrawNewButton(
        Gui gui, 
        RootEntity owner,
        ReferenceField field,
        CommandContext commandContext)
    {
        using (gui.Node().Height(22f).Width(Size.Fit).FlowX().PaddingX(7f).ContentAlignY(0.5f).Gap(4f).Enter())
        {
            var interactable = gui.CurrentNode.GetInteractable();

            // On click, keeps only the enabled commands in the "new" group. With exactly one, it
            // runs directly. With several, they appear as a menu. With none, the click does
            // nothing.
            if (interactable.OnClick(MouseButtons.Left))
            {
                var entries = ClientData.GetListContextCommands(commandContext, owner, field)
                    .Where(x => x.Group == Group.NewGroup && !x.Disabled).ToArray();
                
                if (entries.Length == 1)
                {
                    entries[0].Execute();
                }
                else if (entries.Length > 1)
                {
                    GuiControls.OpenContextMenu(gui, entries);
                }
            }
            
            // The held state is checked before hover, so the darker fill wins while the button is
            // pressed.
            if (interactable.OnHold(MouseButtons.Left))
            {
                gui.DrawSdBackgroundRect(3f).SolidColor(Colors.SurfaceActive);
            }
            else if (interactable.OnHover())
            {
                gui.DrawSdBackgroundRect(3f).SolidColor(Colors.SurfaceHover);
            }
                
            // The label is a plus icon, the text, and a down chevron that marks the button as
            // possibly opening a menu.
            gui.SetTextColor(Colors.TextSecondary);
            Icons.DrawIcon(gui, Icons.Plus, 12f);
            gui.DrawText(UiText.New);
            Icons.DrawIcon(gui, Icons.ChevronDown, 10f);
        }
    }
}
