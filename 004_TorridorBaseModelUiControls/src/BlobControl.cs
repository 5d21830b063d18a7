using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Edits a Blob field: the stored file as its table cell shows it (a preview or a type-and-size
/// chip) with its file menu on a click, or an upload button while the field is empty.
/// </summary>
internal sealed class BlobControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;
    private readonly BlobFieldUi _ui = new();

    public BlobControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        ReadOnlySpan<byte> blob = BuiltInValueAccessors.GetBlobValueForFrame(_session, _objId, _field.Id);
        using (gui.Node().Width(Size.Expand()).FlowX().ContentAlignY(0.5f).Gap(6f).Enter())
        {
            var interactable = gui.CurrentNode.GetInteractable();
            _ui.DrawTableCellValue(gui, _session, _objId, (FieldDefinition)_field);
            if (blob.Length == 0)
            {
                if (!context.ReadOnly && gui.Button(UiText.UploadFile, icon: Icons.Upload))
                    FileField.Upload(_session, _objId, _field.Id);
            }
            else if (interactable.OnClick(MouseButtons.Left) || interactable.OnContextClick())
            {
                FileField.OpenMenu(gui, _session, _objId, _field.Id, blob, context.ReadOnly);
            }
        }
        return WidgetResult.None;
    }
}
