/*
 * Shows a row of buttons, each of which either runs a command on the widget's object or starts
 * creating a new object of an entity type, and lets the user edit that list in the options view.
 * The constructor reads the list from the setup's JSON data. Draw renders the buttons. DrawOptions
 * changes the same `_buttons` list in place, by removing rows or by adding a button chosen in a
 * picker. After any change it returns the list, serialized again, as a save result.
 */
using System.Text.Json;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// The widget that shows a row of action buttons: model commands and buttons that create new objects.
/// </summary>
internal sealed class CommandWidget : IWidget
{
    private WidgetSetup _setup;
    /// <summary>
    /// The list order is the display order, and the button at index 0 is drawn as the primary one.
    /// </summary>
    private readonly List<ActionButton> _buttons;

    /// <summary>
    /// Creates a command widget.
    /// </summary>
    /// <param name="setup">The setup.</param>
    public CommandWidget(WidgetSetup setup)
    {
        _setup = setup;
        // Null or empty data gives an empty list, and so does a deserialization whose first result
        // item is null.
        _buttons = Read(_setup.Data);
    }

    /// <inheritdoc />
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        // Runs on every draw, before any button is drawn. When the widget has no object, both ids
        // passed are `Guid.Empty`.
        ClientData.AskCommandAvailability([_setup.ObjIdOrNull ?? Guid.Empty, Guid.Empty]);
        using EnteredLayoutNodeScope root = gui.Node().Width(Size.Expand()).MinHeight(context.AvailableHeight)
            .PaddingX(12).FlowX().Gap(8).ContentAlignY(0.5f).Enter();
        gui.DrawSdBackgroundRect(4f).Stroke(Colors.Border, 1);
        for (int i = 0; i < _buttons.Count; i++)
        {
            ActionButton button = _buttons[i];
            // Keys each button's UI state by a tag taken from the hash of its id, so the state
            // follows the button rather than its position in the list.
            using var action = gui.EnterDataScope((TagId)button.Id.GetHashCode());
            // The create type is checked first, so a button with both values set draws as a create
            // button. A button with neither value draws nothing.
            if (button.CreateType is { } typ)
                DrawCreateButton(gui, typ, primary: i == 0);
            else if (button.Command is { } key)
                DrawCommandButton(gui, key, primary: i == 0);
        }
        if (_buttons.Count == 0)
            gui.DrawText(BaseModelText.NoButtons);
        return WidgetResult.None;
    }

    /// <inheritdoc />
    public WidgetResult DrawOptions(Gui gui)
    {
        // The rows are keyed by button id. Removals requested through `RemoveButton` only reach
        // `_buttons` when `Apply` runs after the loop.
        RowList<Guid> rows = gui.GetRowList<Guid>();
        bool changed;
        using (rows.Begin(gui))
        {
            foreach (ActionButton button in _buttons)
            {
                using (rows.Row(gui, button.Id))
                {
                    using (gui.Node().Width(Size.Expand()).Height(28f).FlowX().Gap(6).ContentAlignY(0.5f).Enter())
                    {
                        if (button.CreateType is { } typ)
                        {
                            Icons.DrawIcon(gui, Icons.Plus, 14);
                            gui.DrawText(_setup.Session.ModelCollection.TryGetById(typ, out EntityDefinition? def)
                                ? def.Label : typ.ToString());
                        }
                        else if (button.Command is { } key)
                        {
                            ICommand? command = ClientData.Host.GetCommand(key);
                            Icons.DrawIcon(gui, command?.Icon ?? Icons.Default, 14);
                            gui.DrawText(command?.GetTitle() ?? key);
                        }
                    }
                    using (gui.Node().Enter())
                    {
                        gui.SetTextSize(12f);
                        gui.SetTextColor(Colors.TextMuted);
                        gui.DrawText(button.CreateType is not null ? UiText.Create : BaseModelText.Command);
                    }
                    rows.RemoveButton(gui, BaseModelText.RemoveButton);
                }
            }
        }
        // Its result starts the changed flag, and a picked button further down can only set that
        // flag, never clear it.
        changed = rows.Apply(_buttons);
        Picker<ActionButton> picker = gui.GetPicker<ActionButton>();
        using (gui.Node().FlowX().Gap(16).PaddingLeft(4).Enter())
        {
            if (GuiControls.Link(gui, UiText.CommandButton, Icons.Plus))
                picker.Open(PickCommand(_setup.ObjIdOrNull));
            if (GuiControls.Link(gui, UiText.CreateButton, Icons.Plus))
                picker.Open(PickCreateButton());
        }
        // The picked button is appended, so it shows last and is primary only when the list was
        // empty.
        if (picker.TryGetPicked(out ActionButton? picked) && picked is not null)
        {
            _buttons.Add(picked);
            changed = true;
        }
        // The whole list is written back only when something changed; otherwise the widget reports
        // no result.
        return changed ? WidgetResult.Save(Write(_buttons)) : WidgetResult.None;
    }

    /// <summary>
    /// Draws a button for a model command — greyed out while the command is not available.
    /// </summary>
    private void DrawCommandButton(Gui gui, string key, bool primary)
    {
        Guid objId = _setup.ObjIdOrNull ?? Guid.Empty;
        CommandButton button = default;
        // A key the host cannot resolve on this object still gets a button, disabled, non-primary
        // and labelled with the raw key.
        if (!ClientData.Host.TryGetCommandOn(key, objId, CommandContext.Default, out button))
        {
            GuiControls.Button(gui, key, primary: false, disabled: true);
            return;
        }
        // Only the `GreyedOut` availability type disables the button; any other type leaves it
        // clickable.
        bool greyedOut = button.Availability.AvailabilityType == AvailabilityType.GreyedOut;
        if (GuiControls.Button(gui, button.Title, primary, greyedOut, icon: button.Icon,
                tooltip: greyedOut ? new Tooltip(button.Availability.GreyedOutReason) : default))
            ClientData.Host.RunCommandOn(key, objId, CommandContext.Default);
    }

    /// <summary>
    /// Draws a button that creates a new object of a type — greyed out without the permission to create.
    /// </summary>
    private void DrawCreateButton(Gui gui, Guid typId, bool primary)
    {
        // A type that is missing from the model shows its id on a disabled, non-primary button.
        if (!_setup.Session.ModelCollection.TryGetById(typId, out EntityDefinition? entity))
        {
            GuiControls.Button(gui, typId.ToString(), primary: false, disabled: true);
            return;
        }
        bool enabled = Access.CanCreate(_setup.Session, typId);
        if (!GuiControls.Button(gui, entity.Label, primary, !enabled, icon: Icons.Plus,
                tooltip: enabled ? default : new Tooltip(BaseModelText.MayNotCreateType))) return;
        // Creation runs as a background action titled with the entity label. A new object is
        // opened only when the create dialog returns a root.
        ClientData.Run(UiText.NewEntity(entity.Label), async () =>
        {
            RootEntity? root = await ClientData.PickCreateObject(entity, new CreationContext());
            if (root is not null) ClientData.Open(root.Value.ObjId);
        });
    }

    /// <summary>
    /// Picks one of the currently possible commands on this object (or the model's commands when new).
    /// </summary>
    private static async Task<ActionButton?> PickCommand(Guid? objId)
    {
        // The host's commands come first. When there is an object, its context commands follow,
        // and entries without a key are dropped, so a key can appear twice.
        List<(string? Key, string Title, string Icon)> items =
            ClientData.Host.Commands.Select(x => (x.Key, x.Command.GetTitle(), x.Command.Icon)).ToList();
        if (objId is { } id)
        {
            items.AddRange(ClientData.GetObjectContextCommands(CommandContext.Default, [id])
                .Where(x => x.CommandKey is not null)
                .Select(x => (x.CommandKey, x.Title, x.Icon)));
        }
        // A default tuple from the list, or an item whose key is null, yields a null key, and so
        // no button.
        string? pickedKey = (await ClientData.PickFromList(BaseModelText.Command, items.ToArray(),
            x => x.Title, x => x.Icon)).Key;
        return pickedKey is null ? null : new ActionButton(Command: pickedKey, CreateType: null);
    }

    /// <summary>
    /// Picks a type of which to create new objects.
    /// </summary>
    private async Task<ActionButton?> PickCreateButton()
    {
        // Only non-abstract types without links are offered, because only those can be created
        // directly.
        EntityDefinition[] entities = _setup.Session.ModelCollection.EntityDefinitionsWithoutLinks
            .Where(x => !x.IsAbstract).ToArray();
        EntityDefinition? entity = await ClientData.PickFromList(UiText.Create, entities,
            x => x.Label, x => x.Icon);
        return entity is null ? null : new ActionButton(Command: null, CreateType: entity.Id);
    }

    private static List<ActionButton> Read(string? data) =>
        string.IsNullOrEmpty(data) ? [] : SafeJson.Deserialize<List<ActionButton>>(data, CompactJson.Options).Item1 ?? [];

    /// <summary>
    /// Uses the same `CompactJson` options as `Read`, so a saved list reads back in the same shape.
    /// </summary>
    private static string Write(List<ActionButton> buttons) => JsonSerializer.Serialize(buttons, CompactJson.Options);
}
