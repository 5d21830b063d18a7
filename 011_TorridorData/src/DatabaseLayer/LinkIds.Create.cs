namespace Torridor.Data.DatabaseLayer;

public static partial class LinkIds
{
    /// <summary>
    /// A name-based id (RFC 4122 version 5): the SHA-1 hash of the namespace id and the name,
    /// so the same namespace and name always give the same id.
    /// </summary>
    private static Guid Create(Guid namespaceId, ReadOnlySpan<byte> name)
    {
        Span<byte> input = stackalloc byte[16 + name.Length];
        namespaceId.TryWriteBytes(input, bigEndian: true, out _);
        name.CopyTo(input[16..]);
        Span<byte> hash = stackalloc byte[20];
        Sha1.HashData(input, hash);
        hash[6] = (byte)((hash[6] & 0x0F) | 0x50);
        hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
        return new Guid(hash[..16], bigEndian: true);
    }
}
