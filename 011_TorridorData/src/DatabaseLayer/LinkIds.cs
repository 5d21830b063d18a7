using System;
using System.Runtime.InteropServices;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// The two ends of a link, each an object id and the id of its field.
/// </summary>
public readonly record struct LinkEnds(Guid A, Guid FldA, Guid B, Guid FldB);

/// <summary>
/// Derives stable ids for links and their entities.
/// </summary>
public static partial class LinkIds
{
    /// <summary>
    /// The id of the link between one object's field and another object's field, the same
    /// whichever end is given first.
    /// </summary>
    public static Guid Of(Guid a, Guid fldA, Guid b, Guid fldB)
    {
        // The key buffer has to be ReferenceKeyLength bytes long, because WriteCanonical fills
        // both ends of it.
        Span<byte> key = stackalloc byte[ReferenceKeyLength];
        WriteCanonical(key, a, fldA, b, fldB);
        // A fixed namespace keeps link ids apart from entity ids made from the same bytes.
        // Changing either constant changes every derived id.
        return Create(new Guid(new byte[] {
            0x5a, 0xb4, 0xc5, 0x6d, 0x12, 0x25, 0xf9, 0x47, 0xbe, 0xf8, 0x63, 0x34, 0x4c, 0xca, 0xdf, 0x0e
        }), key);
    }

    /// <summary>
    /// The id derived from the given reference id.
    /// </summary>
    public static Guid EntityId(Guid referenceId)
    {
        Span<byte> key = stackalloc byte[16];
        // Only the 16 bytes of the reference id are used as the key.
        referenceId.TryWriteBytes(key);
        return Create(new Guid(new byte[] {
            0x99, 0xa9, 0x2d, 0xf3, 0x2f, 0xf0, 0xe5, 0x48, 0xbc, 0x4e, 0xe0, 0x09, 0xaf, 0xb3, 0xd5, 0x6c
        }), key);
    }

    /// <summary>
    /// The length of both ends of a link's encoded bytes.
    /// </summary>
    public const int ReferenceKeyLength = 64;

    /// <summary>
    /// Writes the two ends of a link, each as the object's id then the field's id, the lesser
    /// end first, so both orders of the ends give the same bytes.
    /// </summary>
    /// <param name="destination">The link's bytes, the two ends one after the other.</param>
    public static void WriteCanonical(Span<byte> destination, Guid a, Guid fldA, Guid b, Guid fldB)
    {
        Span<byte> firstEnd = stackalloc byte[ReferenceKeyLength / 2];
        Span<byte> secondEnd = stackalloc byte[ReferenceKeyLength / 2];
        // The ids are written in their in-memory byte layout, so the order depends on that layout
        // and not on the ids' text form.
        MemoryMarshal.Write(firstEnd, ref a);
        MemoryMarshal.Write(firstEnd[16..], ref fldA);
        MemoryMarshal.Write(secondEnd, ref b);
        MemoryMarshal.Write(secondEnd[16..], ref fldB);

        // Comparing each end as a whole, object and then field, puts the ends in a fixed order.
        // For example (b, fldB) before (a, fldA) gives the same 64 bytes as the reverse, and equal
        // ends are simply copied in their given order.
        if (firstEnd.SequenceCompareTo(secondEnd) <= 0)
        {
            firstEnd.CopyTo(destination);
            secondEnd.CopyTo(destination[(ReferenceKeyLength / 2)..]);
        }
        else
        {
            secondEnd.CopyTo(destination);
            firstEnd.CopyTo(destination[(ReferenceKeyLength / 2)..]);
        }
    }
}
