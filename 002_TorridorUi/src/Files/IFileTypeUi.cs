/*
 * Draws a file type's preview. Unless an implementation supplies its own DrawThumbnail, thumbnails
 * draw the full preview.
 */
using System;
using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Data.Localization;

namespace Torridor.Ui.Files;

public interface IFileTypeUi
{
    void DrawPreview(Gui gui, Guid objId, Guid fieldId, ReadOnlySpan<byte> file);
    void DrawThumbnail(Gui gui, Guid objId, Guid fieldId, ReadOnlySpan<byte> file) =>
        DrawPreview(gui, objId, fieldId, file);
}
