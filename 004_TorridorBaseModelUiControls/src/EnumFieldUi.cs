/*
 * Defines how an enum field appears and is edited in the UI, reading the field's options from its
 * EnumField instance and its stored value as an option id. Table cells, display text and the cell
 * editor all find the option index for the stored id and show that option's label. The editor
 * writes the picked id back through the built-in value accessors. The options editor works on a
 * per-scope copy of the option list, and returns newly serialized option data only when a row was
 * renamed, removed or added. The search filter keeps a list of selected options that is toggled
 * one entry at a time.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using RalnoNia;
using Torridor.BaseModel.FieldTypes;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.BaseModel.Ui.Controls;

internal sealed class EnumFieldUi : IFieldTypeUi
{
    public IReadOnlyList<FieldTypeLabel> Labels(FieldDefinition field)
    {
        var labels = new List<FieldTypeLabel>();
        // Each label pairs the option's key with its name, in option order.
        labels.AddRange(((EnumField)field.FieldTypeInstance).Options.Select(x => new FieldTypeLabel(EnumField.KeyOf(x), x.Name)));
        return labels;
    }

    /// <summary>Resolves the stored value id to its option label.</summary>
    public string DisplayText(FieldDefinition field, ReadOnlySpan<byte> value)
    {
        var f   = (EnumField)field.FieldTypeInstance;
        // An empty value has no id to read, so it maps to -1 and the result is an empty string
        // rather than a lookup.
        var idx = value.Length == 0 ? -1 : f.GetOptionIdxFromId(MemoryMarshal.Read<Guid>(value));
        return idx >= 0 ? EnumOptionSource.Label(field, f.Options[idx]) : "";
    }

    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        var f = (EnumField)field.FieldTypeInstance;
        // The arena scope stays open for both the value read and the draw, and closes when the
        // method returns.
        using var arenaScope = session.Arena.Scope();
        var       idx        = f.GetOptionIdxFromId(BuiltInValueAccessors.GetEnumFldValue(session, objId, field.Id));
        // An id that matches no option draws nothing, so the cell stays blank.
        if (idx != -1)
            gui.DrawText(EnumOptionSource.Label(field, f.Options[idx]));
    }

    public ICellEditor CreateCellEditor(DbSession session, Guid objId, FieldDefinition field) => new CellEditor(session, objId, field);

    public bool DrawDataOptions(Gui gui, FieldDefinition field, string? publishedData, ref string? data, bool readOnly)
    {
        var options = ((EnumField)field.FieldTypeInstance).Options;
        // With no published data, every option counts as new, so the code at the name-change step
        // gives each renamed option a key derived from its label.
        var published =
            publishedData == null ? ImmutableArray<FieldOption>.Empty : new EnumField(publishedData).Options;
        FieldOption[]? edited = null;
        using (gui.ControlGrouping(BaseModelText.Options).Enter())
        {
            // Rows are keyed by option id, so a remove button acts on that option's row.
            var rows = gui.GetRowList<Guid>();
            var working = ScopedGui.Current.StoreList<FieldOption>();
            // The stored list is cleared and refilled from the current options each frame, so it
            // starts every draw as an exact copy that edits and removals then change.
            working.Clear();
            working.AddRange(options);
            var changed = false;
            using (rows.Begin(gui, 2f))
            for (var i = 0; i < options.Length; i++)
            {
                var option = options[i];
                using (rows.Row(gui, option.Id, !readOnly))
                {
                    var name = gui.TextInput(option.Name,
                                             new GuiControls.TextInputOptions
                                             {
                                                 BorderOnlyOnHover = true,
                                                 Readonly          = readOnly,
                                                 Width             = Size.Expand(),
                                                 MinWidth          = 0f
                                             });
                    if (name.Changed)
                    {
                        // The key is saved data: only an option that isn't published yet takes a key derived from its label.
                        var key = option.Key;
                        if (!published.Any(x => x.Id == option.Id)) // A genuinely-new option (has no published id): its key follows its label
                            key = ModelKeys.Derive(name.Value, candidate => options.Any(x => x.Id != option.Id && x.Key == candidate));
                        // The record copy keeps the option's id, so its row and its published
                        // identity stay the same after a rename.
                        working[i] = option with { Name = name.Value, Key = key };
                        changed    = true;
                    }

                    // The key, beside the label, as muted text.
                    using (gui.Node().Enter())
                    {
                        gui.SetTextSize(12f);
                        gui.SetTextColor(Colors.TextMuted);
                        gui.DrawText(working[i].Key ?? "");
                    }

                    if (!readOnly)
                        rows.RemoveButton(gui, BaseModelText.RemoveOption);
                }
            }

            // The non-short-circuit | makes rows.Apply run on every frame, so a pending removal is
            // applied even when a rename already set changed.
            if (rows.Apply(working) | changed)
                edited = working.ToArray();
            if (!readOnly && gui.Link(BaseModelText.AddOption, Icons.Plus) == true)
                edited = [..edited ?? options.AsSpan().ToArray(),
                                        new FieldOption { Name = "", Id = Guid.NewGuid() }];
        }

        // Returning false leaves data untouched when nothing changed.
        if (edited == null)
            return false;
        data = EnumField.SerializeOptions(edited);
        return true;
    }

    public bool DrawSearchFilter(Gui gui, FieldDefinition field, ISearchFilter filter)
    {
        var f         = (EnumField)field.FieldTypeInstance;
        var efilter   = (EnumSearchFilter)filter;
        // The selected values passed in are the filter's current options, so the drop-down shows
        // them as checked.
        var  options = gui.MultiDropDown(new EnumOptionSource(field, f, true), efilter.Options.AsSpan(),
                              new DropDownOptions
                              {
                                  MinWidth = 0f
                              });
        options.LayoutNode.Width(Size.Expand());
        if (!options.Changed)
            return false;
        var toggled = options.Value;
        // The drop-down reports one toggled option, which is removed if present or appended if
        // not: with [A, B], toggling B gives [A] and toggling C gives [A, B, C].
        efilter.Options = efilter.Options.Contains(toggled)
                        ? [..efilter.Options.Where(x => x != toggled)]
                        : [..efilter.Options, toggled];
        return true;
    }

    /// <summary>
    /// Holds only the session, object id and field, and reads the current value afresh on every
    /// Draw.
    /// </summary>
    private sealed class CellEditor : ICellEditor
    {
        private readonly DbSession  _session;
        private readonly FieldDefinition _field;
        private readonly Guid       _objId;

        public CellEditor(DbSession session, Guid objId, FieldDefinition field)
        {
            _session   = session;
            _objId     = objId;
            _field     = field;
        }

        public void Draw(Gui gui, EditContext editContext)
        {
            var f            = (EnumField)_field.FieldTypeInstance;
            using var _      = _session.Arena.Scope();
            var       valueId = BuiltInValueAccessors.GetEnumFldValue(_session, _objId, _field.Id);
            var idx            = f.GetOptionIdxFromId(valueId);
            var popup      = gui.GetPopup();
            using (gui.Node(Size.Expand()).Enter())
            {
                var interactable = gui.CurrentNode.GetInteractable();
                if (interactable.OnClick())
                    popup.Open();
                // The popup is opened by a click on the node and drawn anchored to it, with
                // valueId as the current selection.
                var (newOpen, newValueId) = GuiControls.DropDownPopUp<Guid, EnumOptionSource>(gui, popup, gui.CurrentNode, new EnumOptionSource(_field, f, false), valueId);
                // The label drawn is the one read at the start of this frame, so it does not yet
                // reflect a value picked in this frame.
                if (idx >= 0)
                    gui.DrawText(EnumOptionSource.Label(_field, f.Options[idx]));
                if (newOpen)
                {
                    BuiltInValueAccessors.SetEnumFldValue(_session, _objId, _field.Id, newValueId);
                    editContext.HasChanged();
                }
            }
        }
    }
}
