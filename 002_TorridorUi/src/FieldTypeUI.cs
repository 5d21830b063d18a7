using RalnoNia;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui.Controls;

namespace Torridor.Ui;

/// <summary>
/// Every member has a default body, so an implementation overrides only what its field type needs.
/// </summary>
public interface IFieldTypeUi
{
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field) { }

    public ICellEditor? CreateCellEditor(DbSession session, Guid objId, FieldDefinition field) => null;
    public bool DrawLargePreview(Gui gui, DbSession session, Guid objId, FieldDefinition field) => false;

    /// <summary>
    /// By default only string filters get a control; any other filter kind reports false and draws
    /// nothing here.
    /// </summary>
    public bool DrawSearchFilter(Gui gui, FieldDefinition field, ISearchFilter filter) => filter is StringSearchFilter sff && SearchFilterControls.DrawStringFilter(gui, sff);
    public bool DrawDataOptions(Gui gui, FieldDefinition field, string publishedData, ref string data,
        bool readOnly) => false;

    public IReadOnlyList<FieldTypeLabel> Labels(FieldDefinition field) => [];

    /// <summary> Converts a value to text to use in a table or in a search. Use ConvertToString to convert a field to it's non-localized form. </summary>
    public string DisplayText(FieldDefinition field, ReadOnlySpan<byte> value) => field.FieldTypeInstance.ConvertToString(value);
}

public readonly record struct FieldTypeLabel(string SubKey, string Name);
