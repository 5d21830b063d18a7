/*
 * Shows a file field as an image slot. It reads the field's blob, draws an upload placeholder when
 * the blob is empty, and otherwise draws a preview from the UI registered for the blob's media
 * type. A left click uploads through FileField unless the widget is read-only. A right click on a
 * stored file opens FileField's menu.
 */
using System;
using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Files;
using Torridor.Ui.Host;

namespace Torridor.BaseModel.Ui.Controls;

internal class ImageControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;
    
    public ImageControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    /// <inheritdoc />
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        // The blob value as seen through the current frame.
        ReadOnlySpan<byte> blob = 
            BuiltInValueAccessors.GetBlobValueForFrame(_session, _objId, _field.Id);
        
        using (gui.Node().Width(Size.Expand()).Height(Size.Expand()).MinHeight(context.AvailableHeight).ContentAlign(0.5f).Gap(8f).Enter())
        {
            var interactable = gui.CurrentNode.GetInteractable();
            // An empty blob means no file is stored. The placeholder highlights on hover only when
            // it can be edited.
            if (blob.Length == 0)
            {
                gui.DrawSdBackgroundRect(8f).SolidColor(interactable.OnHover() && !context.ReadOnly
                    ? Colors.SurfaceHover
                    : Colors.SurfaceSubtle);
                
                gui.SetTextColor(Colors.TextMuted);
                GuiControls.DrawGlyphIcon(gui, Icons.Image, 28f);
                if (!context.ReadOnly)
                    gui.DrawText(UiText.UploadAnImage);
            }
            else
            {
                // A known media type draws its preview in a data scope of its own; anything else shows a generic
                // file icon.
                if (ClientData.Host.FileTypes.UiOf(BlobHandle.MediaTypeOf(blob)) is { } previewUi)
                {
                    // The scope is keyed on the hash of the guid stored in the blob, giving the
                    // preview's GUI state a scope tied to that file.
                    using var _ = gui.EnterDataScope(BlobHandle.GuidOf(blob).GetHashCode());
                    previewUi.DrawPreview(gui, _objId, _field.Id, blob);
                }
                else
                {
                    gui.SetTextColor(Colors.TextMuted);
                    GuiControls.DrawGlyphIcon(gui, Icons.Blob, 28f);
                }
            }

            // Left click uploads unless read-only; right click on an existing file opens its menu.
            if (!context.ReadOnly && interactable.OnClick(MouseButtons.Left))
            {
                FileField.Upload(_session, _objId, _field.Id);
            }
            // The menu receives the read-only flag, so a read-only widget can still open it on an
            // existing file.
            if (blob.Length > 0 && interactable.OnContextClick())
            {
                FileField.OpenMenu(gui, _session, _objId, _field.Id, blob, context.ReadOnly);
            }
        }

        return WidgetResult.None;
    }
}
