/*
 * Draws image previews. A file over 50 MB gets a message instead of a preview. Otherwise the
 * texture is requested from the client image service, keyed by object, field and blob. It is
 * scaled to fit the current node's inner rect without upscaling and centred there. While the
 * texture loads, the fitted area is reserved using the dimensions recorded in the blob handle, and
 * a spinner is shown. The service receives this object, whose overridable Decode turns bytes into
 * an RGBA texture with nearest filtering.
 */
using System;
using RalnoNia;
using RalnoNia.Stb;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Ui.Files;

/// <summary>Handles the common transformation for images.</summary>
public class ImageFileTypeUi : IFileTypeUi
{
    /// <summary>
    /// 50 * 1024 * 1024 = 52,428,800 bytes, which FileSize.ToText shows as "50 MB".
    /// </summary>
    private const long PreviewLimit = 50L * 1024 * 1024;

    public virtual PgTexture Decode(byte[] bytes)
    {
        StbImageResult stb = StbImageResult.FromByteData(bytes, StbColorComponents.RedGreenBlueAlpha);
        var texture = PgTexture.Create(stb.Width, stb.Height, TextureFormat.Rgba, TextureFiltering.Nearest);
        texture.UploadColorsWithRawBytes(stb.Data);
        return texture;
    }

    public void DrawPreview(Gui gui, Guid objId, Guid fieldId, ReadOnlySpan<byte> file)
    {
        // Big pictures could actually crash each client of Torridor when we are rendering the texture, so don't do that.
        if (BlobHandle.SizeOf(file) > PreviewLimit)
        {
            FilePreview.DrawMessage(gui, UiText.TooLargeToPreview, UiText.PreviewsUpTo(FileSize.ToText(PreviewLimit)));
            return;
        }

        var textureThing = ClientData.ImageService.GetTexture(new HeldBlob(objId, fieldId, BlobHandle.GuidOf(file)), this);
        var rect = gui.CurrentNode.ComputeInnerRect();

        if (textureThing.Failed)
        {
            FilePreview.DrawMessage(gui, UiText.CouldNotLoadFile, null);
            return;
        }

        // Fit within the preview area and never upscale.
        System.Numerics.Vector2 size = new(BlobHandle.WidthOf(file), BlobHandle.HeightOf(file));
        // Once loaded, the texture's real size replaces the dimensions recorded in the handle.
        if (!textureThing.IsLoading)
            size = new(textureThing.PgTexture!.Width, textureThing.PgTexture.Height);

        // A non-positive size, such as no recorded dimensions while loading, shows the plain
        // loading view. It also keeps the scale below from dividing by zero.
        if (size.X <= 0 || size.Y <= 0)
        {
            FilePreview.DrawLoading(gui);
            return;
        }

        // Example: a 400x300 area and an 800x400 image give min(1, 0.5, 0.75) = 0.5, so 400x200. A
        // 100x100 image stays at scale 1.
        float scale = MathF.Min(1, MathF.Min(rect.Width / size.X, rect.Height / size.Y));

        var dest = PgRect.FromCenterPoint(rect.Center, size * scale);

        if (textureThing.IsLoading)
        {
            gui.DrawSdRect(dest, 4f).SolidColor(Colors.SurfaceHover);
            using (gui.Node().Width(Size.Expand()).Height(Size.Expand()).ContentAlign(0.5f).Enter())
                gui.DrawSpinner(16f, Colors.Accent);
            return;
        }

        gui.DrawSdRect(dest, 4f).Texture(textureThing.PgTexture!, new SdTextureArgs { Size = dest.Size });
    }
}
