/*
 * Shows and edits a field-reference value, stored as a field id string where an empty value means
 * all fields. The table cell resolves the stored id against the session's model collection and
 * shows the field's label, or an error text when it no longer resolves. The widget finds an input
 * type through PathLangPredicateControl, using a field name read from its setup JSON, and offers
 * that type's separately controlled fields in a drop-down with a leading all-fields entry. It also
 * defines a gallery widget that is an association view fixed to the gallery kind.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Torridor.BaseModel.FieldTypes;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.Controls;
using RalnoNia;

namespace Torridor.BaseModel.Ui.Controls;

internal sealed class FieldRefFieldUi : IFieldTypeUi
{
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        var reference = session.GetFldValue(objId, field.Id);
        // An empty stored value is the all-fields choice, not a missing field.
        if (reference.Length == 0)
        {
            gui.DrawText(BaseModelText.AllFields);
            return;
        }

        // Name the target field's label, or say the target is gone.
        var referenced = FieldRefField.Field(reference, session.ModelCollection);
        if (referenced != null)
            gui.DrawText(referenced.Label);
        else
        {
            gui.SetTextColor(Colors.ErrorText);
            gui.DrawText(BaseModelText.FieldNotInModel);
        }
    }
}

internal sealed class FieldRefControl : IWidget
{
    private readonly DbSession  _session;
    private readonly Guid       _objId;
    private readonly IField     _field;
    private readonly string?    _inputTypeField;

    public FieldRefControl(WidgetSetup setup)
    {
        _session        = setup.Session;
        _objId          = setup.ObjId;
        _field          = setup.Field;
        // Widget data is JSON whose InputTypeField property names the field that gives the input
        // type; without data, the name passed on is null.
        _inputTypeField = setup.Data == null ? null
                                : JsonDocument.Parse(setup.Data).RootElement.GetProperty("InputTypeField").GetString();
    }

    /// <summary>
    /// Missing flags a stored reference that no longer resolves, so the drop-down can show it as an
    /// error instead of as all fields.
    /// </summary>
    private readonly record struct Choice(IField? Field, bool Missing);

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        var reference = _session.GetFldValue(_objId, _field.Id);
        var referenced = FieldRefField.Field(reference, _session.ModelCollection);
        // Missing is true only when there is a stored id and it fails to resolve.
        var missing    = referenced == null && reference.Length > 0;

        // No resolvable input type: offer nothing to pick, only the current state.
        var target = PathLangPredicateControl.InputType(_session, _objId, _inputTypeField);
        if (target == null)
        {
            gui.SetTextColor(missing ? Colors.ErrorText : Colors.TextHint);
            gui.DrawText(missing ? BaseModelText.FieldNotInModel
                                        : referenced?.Label ?? BaseModelText.ChooseTargetTypeFirst);
            return WidgetResult.None;
        }

        var choices = target.GetSeparatelyControlledFields();
        // The current value is built from the resolved field and the missing flag, so a broken
        // reference shows as the error item in the drop-down.
        var current = gui.DropDown(new Source(choices.AsSpan()),
                              new Choice(referenced, missing), new GuiControls.DropDownOptions
                              {
                                  HasIcons = true,
                                  Readonly = context.ReadOnly
                              });
        if (current.Changed && !context.ReadOnly)
            BuiltInValueAccessors.SetStringFldValue(_session, _objId, _field.Id, current.Value.Field?.Id.ToString() ?? "");
        return WidgetResult.None;
    }

    /// <summary>
    /// A ref struct, because it keeps a span of the type's fields.
    /// </summary>
    private readonly ref struct Source : IDropDownSource<Choice>
    {
        private readonly ReadOnlySpan<IField> _fields;

        public Source(ReadOnlySpan<IField> fields)
        {
            _fields = fields;
        }

        /// <summary>The all-fields choice, then each field.</summary>
        public int Count => _fields.Length + 1;
        /// <summary>
        /// Index 0 is all fields and index i is field i - 1: with three fields, Count is 4 and
        /// index 3 is the last field.
        /// </summary>
        public Choice this[int index] => index == 0 ? new(null, false) : new(_fields[index - 1], false);

        public GuiControls.DropDownItem Describe(Choice option)
        {
            // Missing is checked first, since a missing choice also carries a null field and would
            // otherwise read as all fields.
            if (option.Missing) return new GuiControls.DropDownItem(BaseModelText.FieldNotInModel, Icons.Error);
            return option.Field == null ? new GuiControls.DropDownItem(BaseModelText.AllFields) : new GuiControls.DropDownItem(option.Field.Label, option.Field.TypeIcon);
        }
    }
}

/// <summary>
/// Passes the gallery kind to the association-view base, with the widget setup unchanged.
/// </summary>
public class GalleryControl : AssocViewWidget
{
    public GalleryControl(WidgetSetup setup) : base(setup, Entities.View.KindEnum.Gallery)
    {
    }
}
