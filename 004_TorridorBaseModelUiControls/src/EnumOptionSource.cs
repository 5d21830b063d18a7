using System;
using RalnoNia;
using Torridor.BaseModel.FieldTypes;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.BaseModel.Ui.Controls;
using Torridor.Data.Localization;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Supplies the dropdown items for an enum field. The list holds each option id in declaration
/// order and, when withEmpty is set, one extra empty (Guid.Empty) entry at the end.
/// </summary>
internal readonly struct EnumOptionSource(
    IField field, EnumField enumField, bool withEmpty)
    : IDropDownSource<Guid>
{
    public static string Label(IField field, FieldOption option)
    {
        return Loc.Label(field, EnumField.KeyOf(option), option.Name);
    }

    /// <summary>
    /// For example, 3 options with withEmpty give Count 4. Index 3 is past Options, so the indexer
    /// returns Guid.Empty.
    /// </summary>
    public int Count => enumField.Options.Length + (withEmpty ? 1 : 0);

    public Guid this[int index] =>
        index < enumField.Options.Length ? enumField.Options[index].Id : Guid.Empty;

	public GuiControls.DropDownItem Describe(Guid option)
	{
        // The empty entry gets its own text and extra arguments that the other items do not pass.
        if (option == Guid.Empty)
            return new GuiControls.DropDownItem(BaseModelText.Empty, null, 1);
        var idx = enumField.GetOptionIdxFromId(option);
        // An id that is no longer among the options is labelled as deleted, not dropped.
        return new(idx < 0 ? BaseModelText.DeletedOption : Label(field, enumField.Options[idx]));
	}
}
