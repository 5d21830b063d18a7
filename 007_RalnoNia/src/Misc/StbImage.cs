using StbImageSharp;

namespace RalnoNia.Stb;

public enum StbColorComponents
{
    Default = ColorComponents.Default,
    Grey = ColorComponents.Grey,
    GreyAlpha = ColorComponents.GreyAlpha,
    RedGreenBlue = ColorComponents.RedGreenBlue,
    RedGreenBlueAlpha = ColorComponents.RedGreenBlueAlpha,
}

/// <summary>
/// A decoded image (PNG, JPEG, BMP, GIF, TGA, PSD, HDR): pixels row by row, top row first.
/// </summary>
public sealed class StbImageResult
{
    public int Width;
    public int Height;
    public StbColorComponents Components;
    public byte[] Data;

    public static StbImageResult FromByteData(byte[] bytes, StbColorComponents components)
    {
        var image = ImageResult.FromMemory(bytes, (ColorComponents)components);
        return new StbImageResult { Width = image.Width, Height = image.Height, Components = (StbColorComponents)image.Comp, Data = image.Data };
    }
}
