/*
 * Reinterprets unmanaged values as their raw bytes for byte-wise comparison, and copies spans in
 * reversed order.
 */
using System.Runtime.InteropServices;
namespace Torridor.Data;

public static class SpanExtensions
{
	/// <summary>
	/// The span aliases the caller's variable, so writes through it change the value itself.
	/// </summary>
	public static Span<byte> AsSpan<T>(this ref T value) where T : unmanaged
	{
		return MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));
	}

	internal static bool MemoryEquals<T>(T val, T other) where T : unmanaged
	{
		ReadOnlySpan<byte> left = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref val, 1));
		ReadOnlySpan<byte> right = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref other, 1));
		return left.SequenceEqual(right);
	}

	internal static bool MemoryEquals<T>(this ref T left, T right) where T : unmanaged
	{
		return AsSpan(ref left).SequenceEqual(AsSpan(ref right));
	}

	/// <summary>
	/// Copies [1,2,3] into the first three slots as [3,2,1]; any further destination elements are
	/// left untouched.
	/// </summary>
	internal static void CopyToReverse<T>(this ReadOnlySpan<T> source, Span<T> destination)
	{
		if (destination.Length < source.Length)
		{
			throw new ArgumentException("Destination too small");
		}
		for (int i = 0, j = source.Length - 1; i < source.Length; i++, j--)
		{
			destination[i] = source[j];
		}
	}
}
