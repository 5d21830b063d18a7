using System.Collections.Immutable;
using Torridor.BaseModel.FieldTypes;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// The control for editing a <see cref="CommandRefField"/> value: a picker for one of the model's commands, or for all of them.
/// </summary>
internal sealed class CommandRefControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly Data.Model.IField _field;

    /// <summary>
    /// Creates a command reference control.
    /// </summary>
    /// <param name="setup">The setup.</param>
    public CommandRefControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    /// <inheritdoc />
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        ReadOnlySpan<byte> value = _session.GetFldValue(_objId, _field.Id);
        bool all = CommandRefField.IsAll(value);
        CommandDeclaration? command = CommandRefField.Command(value, _session.ModelCollection);
        // A non-empty value that is neither the all marker nor a known command key refers to a
        // command the model no longer has, so it is shown as an error choice.
        bool missing = !all && command is null && value.Length > 0;

        ImmutableArray<CommandDeclaration> commands = _session.ModelCollection.Commands.Values;
        Choice current = new(command, all, missing);
        // The source only holds a span over the model's commands, which is why it is a ref struct
        // and lives no longer than this draw.
        Source source = new(commands.AsSpan());
        Control<Choice> picker = GuiControls.DropDown(gui, source, current, new GuiControls.DropDownOptions
        {
            HasIcons = true,
            Readonly = context.ReadOnly
        });
        if (picker.Changed && !context.ReadOnly)
        {
            // "All" is stored as "*", a command as its key, and no command as an empty string; the
            // read-only check is repeated so a change never writes when the control is read-only.
            Values.BuiltInValueAccessors.SetStringFldValue(_session, _objId, _field.Id,
                picker.Value.All ? "*" : picker.Value.Command?.Key ?? "");
        }
        return WidgetResult.None;
    }

    /// <summary>
    /// One choice: a model command, or all commands.
    /// </summary>
    private readonly record struct Choice(CommandDeclaration? Command, bool All, bool Missing);

    /// <summary>
    /// The choices of the command reference.
    /// </summary>
    private readonly ref struct Source : IDropDownSource<Choice>
    {
        private readonly ReadOnlySpan<CommandDeclaration> _commands;

        public Source(ReadOnlySpan<CommandDeclaration> commands) => _commands = commands;

        /// <summary>The all-commands choice, then each command.</summary>
        public int Count => _commands.Length + 1;
        public Choice this[int index] => index == 0 ? new(null, true, false) : new(_commands[index - 1], false, false);

        /// <inheritdoc />
        public GuiControls.DropDownItem Describe(Choice option)
        {
            // Missing is checked first, because a missing choice has no command and would
            // otherwise be described as no command.
            if (option.Missing)
                return new GuiControls.DropDownItem(BaseModelText.CommandNotInModel, Icons.Error);
            if (option.All)
                return new GuiControls.DropDownItem(BaseModelText.AllCommands);
            return option.Command is { } command
                ? new GuiControls.DropDownItem(command.Name, Icons.GlyphFromName(command.Icon))
                : new GuiControls.DropDownItem(BaseModelText.NoCommand);
        }
    }
}
