namespace Torridor.Client.Utility;

internal static class ListExtensions
{
    /// <summary>Whether <paramref name="index"/> is a valid index into the list.</summary>
    public static bool ContainsIndex<T>(this IReadOnlyList<T> list, int index) => index >= 0 && index < list.Count;

    /// <summary>The index of the last element; -1 for an empty list.</summary>
    public static int LastIndex<T>(this IReadOnlyList<T> list) => list.Count - 1;
}
