using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;
using MessagePack;

namespace Torridor.BaseModel.Values;

/// <summary>
/// Strongly-typed wrappers over the generic byte-oriented Fld-write surface
/// provided by DbSession. Callers use these in-tree, the rest of the codebase
/// continues to see only bytes.
/// </summary>
public static class BuiltInValueAccessors
{
	public static long GetIntegerFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		using var scope = session.Arena.Scope();
		var bytes = session.GetFldValue(objId, fldId, scope.Arena);
		// Values are stored in native memory layout. An empty value reads as zero, so a value that
		// was never set cannot be told apart from 0.
		return bytes.Length == 0 ? 0 : MemoryMarshal.Read<long>(bytes);
	}

	public static void SetIntegerFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, long value)
	{
		session.SetFldValue(objId, fldId, System.Runtime.InteropServices.MemoryMarshal.AsBytes(new System.ReadOnlySpan<long>(ref value)));
	}

	public static decimal GetDecimalFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		using var scope = session.Arena.Scope();
		var bytes = session.GetFldValue(objId, fldId, scope.Arena);
		// The decimal is stored as its 16-byte in-memory layout, and an empty value reads as 0m.
		return bytes.Length == 0 ? 0m : MemoryMarshal.Read<decimal>(bytes);
	}

	public static void SetDecimalFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, decimal value)
	{
		session.SetFldValue(objId, fldId, System.Runtime.InteropServices.MemoryMarshal.AsBytes(new System.ReadOnlySpan<decimal>(ref value)));
	}

	public static Guid GetEnumFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		using var scope = session.Arena.Scope();
		var bytes = session.GetFldValue(objId, fldId, scope.Arena);
		// An empty value reads as Guid.Empty, which means no enumeration value is selected.
		return bytes.Length == 0 ? Guid.Empty : MemoryMarshal.Read<Guid>(bytes);
	}

	public static void SetEnumFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, Guid enumValue)
	{
		session.SetFldValue(objId, fldId, System.Runtime.InteropServices.MemoryMarshal.AsBytes(new System.ReadOnlySpan<Guid>(ref enumValue)));
	}

	public static bool GetBooleanFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		using var scope = session.Arena.Scope();
		var bytes = session.GetFldValue(objId, fldId, scope.Arena);
		// An empty value reads as false.
		return bytes.Length != 0 && MemoryMarshal.Read<bool>(bytes);
	}

	public static void SetBooleanValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, bool value)
	{
		session.SetFldValue(objId, fldId, System.Runtime.InteropServices.MemoryMarshal.AsBytes(new System.ReadOnlySpan<bool>(ref value)));
	}

	public static string GetStringFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		using var scope = session.Arena.Scope();
		var bytes = session.GetFldValue(objId, fldId, scope.Arena);
		// An empty value decodes to an empty string, not null. Text is stored as UTF-16LE with no
		// length prefix.
		return System.Text.Encoding.Unicode.GetString(bytes);
	}

	/// <summary>
	/// As GetStringFldValue — the string's own UTF-16 units read in place, the decode
	/// allocating nothing, the span carrying no lifetime of its own, the frame's does.
	/// </summary>
	public static ReadOnlySpan<char> GetStringFldValueForFrame(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		// The span lives in the frame arena, so it must not be kept after the frame ends.
		return MemoryMarshal.Cast<byte, char>(session.GetFldValue(objId, fldId, session.FrameArena));
	}

	public static void SetStringFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, string value)
	{
		var bytes = System.Text.Encoding.Unicode.GetBytes(value);
		session.SetFldValue(objId, fldId, bytes);
	}

	public static DateTime GetDateTimeFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		using var scope = session.Arena.Scope();
		var bytes = session.GetFldValue(objId, fldId, scope.Arena);
		// The kind is not part of the stored bytes, so it is set back to Utc on every read.
		return bytes.Length == 0
			? default
			: DateTime.SpecifyKind(MemoryMarshal.Read<DateTime>(bytes), DateTimeKind.Utc);
	}

	public static void SetDateTimeFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, DateTime? value)
	{
		// Null clears the field to the empty encoding, which reads back as default(DateTime).
		if (value is not { } dateTime)
		{
			session.SetFldValue(objId, fldId, []);
			return;
		}

		// Local times are converted, while Unspecified times are only relabelled as UTC, without
		// shifting the clock value.
		var utc = dateTime.Kind == DateTimeKind.Local
			? dateTime.ToUniversalTime()
			: DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
		session.SetFldValue(objId, fldId,
			System.Runtime.InteropServices.MemoryMarshal.AsBytes(new System.ReadOnlySpan<DateTime>(ref utc)));
	}

	public static DateOnly GetDateFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		using var scope = session.Arena.Scope();
		var bytes = session.GetFldValue(objId, fldId, scope.Arena);
		// An empty value reads as default, so a cleared date cannot be told apart from
		// DateOnly.MinValue.
		return bytes.Length == 0 ? default : MemoryMarshal.Read<DateOnly>(bytes);
	}

	public static void SetDateFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, DateOnly? value)
	{
		if (value is not { } date)
		{
			session.SetFldValue(objId, fldId, []);
			return;
		}

		session.SetFldValue(objId, fldId,
			System.Runtime.InteropServices.MemoryMarshal.AsBytes(new System.ReadOnlySpan<DateOnly>(ref date)));
	}

	public static TimeOnly GetTimeFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		using var scope = session.Arena.Scope();
		var bytes = session.GetFldValue(objId, fldId, scope.Arena);
		// An empty value reads as default, so a cleared time cannot be told apart from midnight.
		return bytes.Length == 0 ? default : MemoryMarshal.Read<TimeOnly>(bytes);
	}

	public static void SetTimeFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, TimeOnly? value)
	{
		if (value is not { } time)
		{
			session.SetFldValue(objId, fldId, []);
			return;
		}

		session.SetFldValue(objId, fldId,
			System.Runtime.InteropServices.MemoryMarshal.AsBytes(new System.ReadOnlySpan<TimeOnly>(ref time)));
	}

	public static string[] GetStringListFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		using var scope = session.Arena.Scope();
		// The decoded strings are copied out before the arena scope is released.
		return StringListEncoding.Read(session.GetFldValue(objId, fldId, scope.Arena));
	}

	/// <summary>
	/// As GetStringListFldValue — the value's strings read in place over the frame arena,
	/// the decode allocating nothing.
	/// </summary>
	internal static StringListEncoding.Utf16Enumerator GetStringListFldValueForFrame(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		// The enumerator reads over the frame arena, so it must not outlive the frame.
		return new(session.GetFldValue(objId, fldId, session.FrameArena));
	}

	public static void SetStringListFldValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, IReadOnlyList<string> tags)
	{
		session.SetFldValue(objId, fldId, StringListEncoding.Write(tags));
	}

	/// <summary>
	/// Reads the md5+size handle of a blob currently stored at (objId, fldId);
	/// missing-reference handle on the empty Fld encoding.
	/// </summary>
	public static BlobHandle GetBlobHandleValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		using var scope = session.Arena.Scope();
		return BlobHandle.Read(session.GetFldValue(objId, fldId, scope.Arena));
	}

	/// <summary>
	/// The raw encoding of a Blob Fld value, held in the frame arena. The
	/// projection's binary source consumes it without copying, turning it into a
	/// data URL or mapping it to the blob when that exists uncompressed.
	/// </summary>
	public static ReadOnlySpan<byte> GetBlobValueForFrame(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId)
	{
		return session.GetFldValue(objId, fldId, session.FrameArena);
	}

	/// <summary>
	/// Writes (or replaces) the Fld row's value as a Blob — the md5+size handle of a
	/// blob already in the blob store. A handle missing its reference clears the
	/// property to the empty Fld encoding, the same encoding read back as missing.
	/// </summary>
	public static void SetBlobHandleValue(this Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, BlobHandle blobHandle)
	{
		// A missing handle is stored as empty bytes, and Read turns those back into a missing
		// handle.
		session.SetFldValue(objId, fldId, blobHandle.IsMissing() ? [] : blobHandle.ToBytes());
	}
}

/// <summary>
/// The accessors above as plain calls, the other form the generated entities use them in; a
/// <c>using static</c> brings in only this form, not extension methods.
/// </summary>
public static class BuiltInValueCalls
{
	public static string GetStringFldValue(Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId) => session.GetStringFldValue(objId, fldId);

	public static DateTime GetDateTimeFldValue(Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId) => session.GetDateTimeFldValue(objId, fldId);

	public static void SetDateTimeFldValue(Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, DateTime? value) => session.SetDateTimeFldValue(objId, fldId, value);

	public static Guid GetEnumFldValue(Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId) => session.GetEnumFldValue(objId, fldId);

	public static void SetEnumFldValue(Torridor.Data.DatabaseLayer.DbSession session, Guid objId, Guid fldId, Guid enumValue) => session.SetEnumFldValue(objId, fldId, enumValue);
}

/// <summary>
/// Handle to a blob stored by md5 in the blob store. In addition the file name, the
/// tracked file name is only a reference and does not create an additional 1-1 blob store relationship.
/// Guid = identifier in the blob store
/// Size = total file length in bytes
/// Width = if known, the pixel width (0 if not)
/// Height = if known, the pixel height (0 if not)
/// MediaType = RFC 2046 media type of the blob
/// </summary>
[MessagePackObject(false)]
public struct BlobHandle
{
    /// <summary>
    /// Layout: Guid at offset 0, Size at 16, Width at 24, Height at 28, then the media type from
    /// 32. A handle whose type is "image/png", for example, takes 32 + 9×2 = 50 bytes.
    /// </summary>
    private const int FixedLength = 32; // Guid (16) + Size (8) + Width (4) + Height (4)

    [Key(0)]
    public Guid Guid;
    [Key(1)]
    public long Size;
    [Key(2)]
    public int Width;
    [Key(3)]
    public int Height;
    [Key(4)]
    public string MediaType;

    public bool IsMissing() => Guid == Guid.Empty;

    /// <summary>
    /// Serializes to a fixed 32-byte layout followed by the media type encoded as little-endian
    /// UTF-16 characters.
    /// </summary>
    public byte[] ToBytes()
    {
        // Each UTF-16 unit takes 2 bytes. MediaType must not be null here.
        var bytes = new byte[FixedLength + MediaType.Length * 2];
        MemoryMarshal.Write(bytes, in Guid);
        MemoryMarshal.Write(bytes.AsSpan(16), in Size);
        MemoryMarshal.Write(bytes.AsSpan(24), in Width);
        MemoryMarshal.Write(bytes.AsSpan(28), in Height);
        // .NET on Linux/macOS/Windows all use UTF-16LE as the internal memory layout of System.String,
        // so AsBytes reinterprets the characters bit-for-bit as the on-disk encoding.
		MemoryMarshal.AsBytes(MediaType.AsSpan()).CopyTo(bytes.AsSpan(FixedLength));
        return bytes;
    }

    /// <summary>
    /// Parses a handle, a missing reference handle on a value shorter than the fixed part.
    /// </summary>
    public static BlobHandle Read(ReadOnlySpan<byte> value)
    {
	    // Anything shorter than the fixed 32 bytes reads as a missing handle whose media type is
	    // empty rather than null.
	    if (value.Length >= FixedLength)
	    {
		    return new BlobHandle()
		    {
			    Guid = GuidOf(value),
			    Size = SizeOf(value),
			    Width = WidthOf(value),
			    Height = HeightOf(value),
			    MediaType = new string(MediaTypeOf(value)),
		    };
	    }
	    return new BlobHandle()
	    {
		    MediaType = "",
	    };
    }

    /// <summary>
    /// The blob GUID of a handle, Guid.Empty for missing or corrupt handle encodings.
    /// </summary>
    public static Guid GuidOf(ReadOnlySpan<byte> value)
    {
	    return (value.Length >= 16) ? MemoryMarshal.Read<Guid>(value) : Guid.Empty;
    }

    /// <summary>
    /// The total size of the blob in bytes, 0 for missing or corrupt handle encodings.
    /// </summary>
    public static long SizeOf(ReadOnlySpan<byte> value)
    {
	    return (value.Length >= FixedLength) ? MemoryMarshal.Read<long>(value[16..]) : 0;
    }

    /// <summary>
    /// The pixel width of the blob, 0 when unknown or for missing or corrupt handle encodings.
    /// </summary>
    public static int WidthOf(ReadOnlySpan<byte> value)
    {
	    return (value.Length >= FixedLength) ? MemoryMarshal.Read<int>(value[24..]) : 0;
    }

    /// <summary>
    /// The pixel height of the blob, 0 when unknown or for missing or corrupt handle encodings.
    /// </summary>
    public static int HeightOf(ReadOnlySpan<byte> value)
    {
	    return (value.Length >= FixedLength) ? MemoryMarshal.Read<int>(value[28..]) : 0;
    }

    /// <summary>
    /// The RFC 2046 media type of the blob, empty for missing or corrupt handle encodings.
    /// </summary>
    public static ReadOnlySpan<char> MediaTypeOf(ReadOnlySpan<byte> value)
    {
	    return (value.Length >= FixedLength) ? MemoryMarshal.Cast<byte, char>(value[FixedLength..]) : default;
    }
}

/// <summary>
/// Key of a held blob: the value of field during the blob transaction.
/// Master = the object and field of the holding
/// Blob = the blob behind that value at that time
/// </summary>
/// <param name="ObjId">The object id of the holding value</param>
/// <param name="FieldId">The field id holding the value</param>
/// <param name="Blob">The md5-size blob id held during the transaction</param>
[MessagePackObject]
public readonly record struct HeldBlob([property: Key(0)] Guid ObjId, [property: Key(1)] Guid FieldId, [property: Key(2)] Guid Blob);

/// <summary>
/// The Value encoding of a StringList: a count, then for each string its size in
/// bytes (encoding.GetByteCount) followed by the bytes.
/// </summary>
internal static class StringListEncoding
{
    public static string[] Read(ReadOnlySpan<byte> value)
    {
        // Fewer than 4 bytes, including the empty encoding, read as an empty list.
        if (value.Length < 4)
            return [];
        var count = MemoryMarshal.Read<int>(value);
        if (count == 0)
            return [];
        var result = new string[count];
        var position = 4;
        for (var i = 0; i < count; i++)
        {
            // Each entry is a 4-byte byte length followed by that many UTF-16LE bytes. The list
            // ["ab"], for example, is 4 + 4 + 4 = 12 bytes.
            var size = MemoryMarshal.Read<int>(value.Slice(position));
            position += 4;
            result[i] = System.Text.Encoding.Unicode.GetString(value.Slice(position, size));
            position += size;
        }

        return result;
    }

    /// <summary>
    /// The strings of the value, read in place — each yields its UTF-16 units over the
    /// frame arena, the decode allocating nothing. Forward only; a thread static
    /// enumerator like hit, row or write, so a nested decode finishes before the outer
    /// one continues.
    /// </summary>
    public ref struct Utf16Enumerator
    {
        private readonly ReadOnlySpan<byte> _value;
        private int _pos;
        private int _remaining;

        public Utf16Enumerator(ReadOnlySpan<byte> value)
        {
            _value = value;
            // Reading starts after the 4-byte count. A value too short to hold the count yields no
            // strings.
            _pos = 4;
            _remaining = value.Length < 4 ? 0 : MemoryMarshal.Read<int>(value);
        }

        public ReadOnlySpan<byte> Current { readonly get; private set; }

        public Utf16Enumerator GetEnumerator() => this;

        /// <summary>Steps to the next string: its 4-byte byte length, then its bytes.</summary>
        public bool MoveNext()
        {
            if (_remaining <= 0)
                return false;
            var size = MemoryMarshal.Read<int>(_value.Slice(_pos));
            Current = _value.Slice(_pos + 4, size);
            _pos += 4 + size;
            _remaining--;
            return true;
        }
    }

    public static byte[] Write(IReadOnlyList<string> tags)
    {
        // Every string's size is computed first so the buffer is allocated once, with 4 bytes for
        // the count and 4 for each length.
        var total = 4;
        foreach (var tag in tags)
            total += 4 + Encoding.Unicode.GetByteCount(tag);

        var result = new byte[total];
        var count = tags.Count;
        MemoryMarshal.Write(result, in count);
        var position = 4;
        foreach (var tag in tags)
        {
	        // The length is written in bytes, not characters, because Read slices by bytes.
	        var length = Encoding.Unicode.GetByteCount(tag);
            MemoryMarshal.Write(result.AsSpan(position), in length);
            position += 4;
            Encoding.Unicode.GetBytes(tag.AsSpan(), result.AsSpan(position));
            position += length;
        }

        return result;
    }

}
