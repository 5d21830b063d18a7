using System.Globalization;
using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.DirectoryModel.FieldTypes;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.DirectoryModel.Ui.Controls;

/// <summary>
/// Form widget for a colour field: a swatch beside a hex text box that keeps the text typed into it
/// and writes back a whole colour.
/// </summary>
internal class ColorControl : IWidget
{
    private readonly DbSession _session;
    private readonly System.Guid _objId;
    private readonly IField _field;

    public ColorControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        using var _ = gui.Node().Width(Size.Expand()).FlowX().Gap(8f).ContentAlignY(0.5f).Enter();
        // Read every frame so the swatch, and the text while it isn't being typed in, follow the
        // stored value, including edits made elsewhere.
        uint color = ColorField.Read(_session, _objId, _field.Id);

        using (gui.Node().Width(20f).Height(20f).Enter())
        {
            gui.DrawSdBackgroundRect(5f).SolidColor((PgColor)color);
        }

        // Shown as eight hex digits, e.g. 0xFF3366CC becomes "#FF3366CC".
        var editor = gui.ParsedField(color, value => $"#{value:X8}", TryParse, context.Errors, readOnly: context.ReadOnly);
        editor.LayoutNode.Width(Size.Expand()).MinWidth(0f);

        if (context.Focus)
        {
            editor.ValueInteractable.RequestFocus();
        }

        // Invalid or partial text is never saved, and read-only forms never write even when the
        // text changed.
        if (editor.Changed && !context.ReadOnly && editor.Value != color)
        {
            // Stored as the raw bytes of the uint in BitConverter's machine byte order.
            _session.SetFldValue(_objId, _field.Id, System.BitConverter.GetBytes(editor.Value));
        }

        return WidgetResult.None;
    }

    /// <summary>Takes only "#" and eight hex digits, the field's own pattern, so text typed before a
    /// colour is whole never parses.</summary>
    private static bool TryParse(System.ReadOnlySpan<char> text, out uint color)
    {
        color = 0;
        return text is ['#', _, _, _, _, _, _, _, _]
            && uint.TryParse(text[1..], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out color);
    }
}
