using System.Numerics;

namespace RalnoNia;

public enum TextureFormat
{
    /// <summary>Four bytes a pixel: red, green, blue, alpha.</summary>
    Rgba,
}

public enum TextureFiltering
{
    Nearest,
    Linear,
}

/// <summary>A texture's place in the texture table; zero for none.</summary>
public readonly record struct PgTextureHandle(int Value)
{
    public bool IsNotZero() => Value != 0;
}

/// <summary>
/// An image that shapes are filled with (EffectBuilder.Texture). The renderer stand-in draws from
/// the pixels kept here, RGBA rows top first; textures may be made and filled on any thread.
/// </summary>
public sealed class PgTexture : IDisposable
{
    internal sealed class Pixels(int width, int height, TextureFiltering filtering)
    {
        public readonly int Width = width, Height = height;
        public readonly TextureFiltering Filtering = filtering;
        public readonly byte[] Rgba = new byte[width * height * 4];
    }

    // Slot 0 stands for no texture; slots of disposed textures are not reused, so a stale handle
    // draws nothing rather than another image.
    static readonly List<Pixels?> table = [null];

    public PgTextureHandle Handle;

    public static PgTexture Create(int width, int height, TextureFormat format, TextureFiltering filtering)
    {
        lock (table)
        {
            table.Add(new Pixels(width, height, filtering));
            return new PgTexture { Handle = new PgTextureHandle(table.Count - 1) };
        }
    }

    internal static Pixels? Get(int handle)
    {
        lock (table) return handle > 0 && handle < table.Count ? table[handle] : null;
    }

    public int Width => Get(Handle.Value)?.Width ?? 0;
    public int Height => Get(Handle.Value)?.Height ?? 0;

    /// <summary>Fills the texture with RGBA bytes, rows top first.</summary>
    public void UploadColorsWithRawBytes(ReadOnlySpan<byte> rgba)
    {
        var pixels = Get(Handle.Value) ?? throw new ObjectDisposedException(nameof(PgTexture));
        rgba[..Math.Min(rgba.Length, pixels.Rgba.Length)].CopyTo(pixels.Rgba);
    }

    public void Dispose()
    {
        lock (table)
            if (Handle.Value > 0 && Handle.Value < table.Count) table[Handle.Value] = null;
        Handle = default;
    }
}

/// <summary>
/// How a texture lies on a shape: Size in the shape's units, its centre Offset from the shape's.
/// </summary>
public struct SdTextureArgs
{
    public Vector2 Size;
    public Vector2 Offset;
}
