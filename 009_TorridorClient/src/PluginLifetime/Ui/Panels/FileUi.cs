/*
 * Draws a file entity's icon by reading the media type of its content blob and mapping it to a
 * file type and then to a glyph.
 */
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Ui;
using Torridor.Ui.Controls;
using static Torridor.Ui.Host.ClientData;
using File = Torridor.BaseModel.Entities.File;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal sealed class FileUi : EntityUi<File>
{
    public override bool DrawIcon(Gui gui, File file, float size)
    {
        var mimeType = BlobHandle.MediaTypeOf(
            file.DbSession
                .GetBlobValueForFrame(file.ObjId, File.Fields.Content));

        var fileType = Host.FileTypes.Of(mimeType);

        // Returns false without drawing when the media type has no known file type or that file
        // type's icon name has no glyph.
        if (fileType is null || Icons.GlyphFromName(fileType.IconName) is not { } glyph)
            return false;

        GuiControls.DrawGlyphIcon(gui, glyph, size);
        return true;
    }
}
