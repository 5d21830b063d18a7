/*
 * Picks a file type for uploaded content by testing content signatures, and reads pixel dimensions
 * for the image formats. FileTypes.Detect hands each IFileType the first HeadLength bytes and the
 * file name, walking the candidate array from its end so that later entries win. BuiltIn lists
 * TextFileType first, so it is checked last and acts as the fallback. Each PixelSize reads the
 * full content and returns (0, 0) when the data is too short or not laid out as expected.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Text;
using Torridor.Data.Localization;

namespace Torridor.BaseModel.Files;

public interface IFileType {
    string MediaType { get; }

    Text Label { get; }

    string ShortLabel { get; }

    string IconName { get; }

    string Extension { get; }

    /// <summary>
    /// Receives at most FileTypes.HeadLength bytes when called from Detect, so a type must
    /// recognise its content from that prefix.
    /// </summary>
    bool Matches(ReadOnlySpan<byte> head, ReadOnlySpan<char> fileName);

    (int Width, int Height) PixelSize(ReadOnlySpan<byte> content) => default;
}

/// <summary>Signature-based detection and metadata for the built-in file types.</summary>
public static class FileTypes {
    /// <summary>
    /// Media type for content that no type matched.
    /// </summary>
    public const string Unknown = "application/octet-stream";

    /// <summary>Bytes of file content inspected for type detection.</summary>
    public const int HeadLength = 8192;

    /// <summary>
    /// Returns null when nothing matches. Empty content still matches TextFileType when it is among
    /// the types, because its decode loop never runs.
    /// </summary>
    public static IFileType? Detect(
        ReadOnlySpan<IFileType> types, ReadOnlySpan<byte> content, ReadOnlySpan<char> fileName
    ) {
        var head = content[..Math.Min(content.Length, HeadLength)];
        // Scans from the last entry down. With BuiltIn, "%PDF-" is valid UTF-8 and would satisfy
        // TextFileType, but the PDF entry sits at the end and is tested first.
        for (var i = types.Length - 1; i >= 0; i--) {
            if (types[i].Matches(head, fileName)) {
                return types[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Order matters: Detect gives precedence to later entries, so broad matchers belong near the
    /// front.
    /// </summary>
    internal static readonly IFileType[] BuiltIn = [
        new TextFileType(),
        new PngFileType(),
        new JpegFileType(),
        new GifFileType(),
        new WebpFileType(),
        new SignatureFileType(
            "application/pdf", BaseModelText.PdfDocument, "PDF", "Blob", "pdf", "%PDF-"u8
        ),
    ];
}

/// <summary>Content-signature (magic-bytes) detection via byte-exact prefix comparison.</summary>
internal sealed class SignatureFileType: IFileType {
    public SignatureFileType(
        string mediaType, Text label, string shortLabel, string iconName, string extension,
        ReadOnlySpan<byte> signature
    ) {
        MediaType = mediaType;
        Label = label;
        ShortLabel = shortLabel;
        IconName = iconName;
        Extension = extension;
        // A span cannot be stored in a class field, so the signature is copied into an array.
        _signature = signature.ToArray();
    }

    public string MediaType { get; }

    public Text Label { get; }

    public string ShortLabel { get; }

    public string IconName { get; }

    public string Extension { get; }

    /// <summary>
    /// A head shorter than the signature fails StartsWith, so truncated content is not matched.
    /// </summary>
    public bool Matches(ReadOnlySpan<byte> head, ReadOnlySpan<char> fileName) =>
        head.StartsWith(_signature);

    private readonly byte[] _signature;
}

internal sealed class PngFileType: IFileType {
    public string MediaType => "image/png";

    public Text Label => BaseModelText.PngImage;

    public string ShortLabel => "PNG";

    public string IconName => "Image";

    public string Extension => "png";

    public bool Matches(ReadOnlySpan<byte> head, ReadOnlySpan<char> fileName) =>
        head.StartsWith<byte>([137, 80, 78, 71, 13, 10, 26, 10]);

    public (int Width, int Height) PixelSize(ReadOnlySpan<byte> content) {
        // The 8-byte PNG signature is followed by a 4-byte chunk length and the "IHDR" type, so
        // width and height sit as big-endian 32-bit values at offsets 16 and 20. At least 24 bytes
        // are therefore required.
        if (content.Length >= 24 && content[12..16].SequenceEqual("IHDR"u8)) {
            return (
                BinaryPrimitives.ReadInt32BigEndian(content[16..]),
                BinaryPrimitives.ReadInt32BigEndian(content[20..])
            );
        }

        return default;
    }
}

internal sealed class JpegFileType: IFileType {
    public string MediaType => "image/jpeg";

    public Text Label => BaseModelText.JpegImage;

    public string ShortLabel => "JPEG";

    public string IconName => "Image";

    public string Extension => "jpg";

    public bool Matches(ReadOnlySpan<byte> head, ReadOnlySpan<char> fileName) =>
        head.StartsWith<byte>([255, 216, 255]);

    public (int Width, int Height) PixelSize(ReadOnlySpan<byte> content) {
        // Starts at 2 to skip the FF D8 start-of-image marker. Each pass needs four bytes for the
        // marker and its length.
        var i = 2;
        while (i + 4 <= content.Length) {
            // Any byte other than FF where a marker should be ends the walk with (0, 0).
            if (content[i] != 0xFF) {
                return default;
            }

            var marker = content[i + 1];
            // An FF FF pair is fill: advance by one and look at the next byte as the marker.
            if (marker == 0xFF) {
                i++;
                continue;
            }

            // RST0–RST7, SOI, EOI and TEM markers carry no length field, so only the two marker
            // bytes are skipped.
            if (marker is >= 0xD0 and <= 0xD9 or 0x01) {
                i += 2;
                continue;
            }

            // The segment length counts its own two bytes but not the marker, hence the step of 2
            // + length below.
            var length = BinaryPrimitives.ReadUInt16BigEndian(content[(i + 2)..]);
            // SOF markers C0–CF, minus C4, C8 and CC, carry a frame header of length, precision,
            // height and width. For a marker at i = 20, height is read at 25 and width at 27, and
            // the result is (width, height).
            if (marker is >= 0xC0 and <= 0xCF and not (0xC4 or 0xC8 or 0xCC)) {
                return i + 9 > content.Length
                    ? default
                    : (
                        BinaryPrimitives.ReadUInt16BigEndian(content[(i + 7)..]),
                        BinaryPrimitives.ReadUInt16BigEndian(content[(i + 5)..])
                    );
            }

            i += 2 + length;
        }

        return default;
    }
}

internal sealed class GifFileType: IFileType {
    public string MediaType => "image/gif";

    public Text Label => BaseModelText.GifImage;

    public string ShortLabel => "GIF";

    public string IconName => "Image";

    public string Extension => "gif";

    public bool Matches(ReadOnlySpan<byte> head, ReadOnlySpan<char> fileName) =>
        head.StartsWith("GIF8"u8);

    /// <summary>
    /// The GIF header is six bytes, followed by little-endian 16-bit screen width and height at
    /// offsets 6 and 8. Bytes 20 03 there give 800.
    /// </summary>
    public (int Width, int Height) PixelSize(ReadOnlySpan<byte> content) {
        var size = content.Length >= 10
            ? (
                BinaryPrimitives.ReadUInt16LittleEndian(content[6..]),
                BinaryPrimitives.ReadUInt16LittleEndian(content[8..])
            )
            : default;
        return (size.Item1, size.Item2);
    }
}

internal sealed class WebpFileType: IFileType {
    public string MediaType => "image/webp";

    public Text Label => BaseModelText.WebpImage;

    public string ShortLabel => "WebP";

    public string IconName => "Image";

    public string Extension => "webp";

    /// <summary>
    /// The RIFF container puts a size at bytes 4–7, so "WEBP" is checked at 8–11 rather than as a
    /// plain prefix.
    /// </summary>
    public bool Matches(ReadOnlySpan<byte> head, ReadOnlySpan<char> fileName) =>
        head.Length >= 12 && head.StartsWith("RIFF"u8) && head[8..12].SequenceEqual("WEBP"u8);

    public (int Width, int Height) PixelSize(ReadOnlySpan<byte> content) {
        // Thirty bytes cover the furthest offset read by any branch, the VP8X height ending at
        // byte 29.
        if (content.Length < 30) {
            return default;
        }

        var chunk = content[12..16];
        // The chunk FourCC at 12–15 selects the bitstream. Lossy VP8 stores 14-bit sizes at 26 and
        // 28, with the top two bits masked off. Lossless VP8L packs width−1 and height−1 as 14-bit
        // fields from byte 21. VP8X stores 24-bit width−1 and height−1 at 24 and 27, so bytes FF
        // 01 00 give 0x1FF + 1 = 512.
        return chunk.SequenceEqual("VP8 "u8)
            ? (
                BinaryPrimitives.ReadUInt16LittleEndian(content[26..]) & 0x3FFF,
                BinaryPrimitives.ReadUInt16LittleEndian(content[28..]) & 0x3FFF
            )
            : chunk.SequenceEqual("VP8L"u8)
                ? (
                    ((int)BinaryPrimitives.ReadUInt32LittleEndian(content[21..]) & 0x3FFF) + 1,
                    (int)(BinaryPrimitives.ReadUInt32LittleEndian(content[21..]) >> 14 & 0x3FFF) + 1
                )
                : chunk.SequenceEqual("VP8X"u8)
                    ? (
                        (content[24] | content[25] << 8 | content[26] << 16) + 1,
                        (content[27] | content[28] << 8 | content[29] << 16) + 1
                    )
                    : default;
    }
}

internal sealed class TextFileType: IFileType {
    public string MediaType => "text/plain";

    public Text Label => BaseModelText.TextFile;

    public string ShortLabel => "Text";

    public string IconName => "String";

    public string Extension => "txt";

    /// <summary>
    /// Accepts only well-formed UTF-8 with no NUL characters, so binary data and UTF-16 text
    /// containing zero bytes are rejected.
    /// </summary>
    public bool Matches(ReadOnlySpan<byte> head, ReadOnlySpan<char> fileName) {
        while (!head.IsEmpty) {
            var status = Rune.DecodeFromUtf8(head, out var rune, out var consumed);
            // A multi-byte sequence cut off at the end of the head, for example by the HeadLength
            // limit, still counts as text.
            if (status == OperationStatus.NeedMoreData) {
                return true;
            }

            if (status != OperationStatus.Done || rune.Value == 0) {
                return false;
            }

            head = head[consumed..];
        }

        return true;
    }
}
