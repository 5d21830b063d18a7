namespace Torridor.Client.Utility;

internal static class ListExtensions
{
    /// <summary>Whether <paramref name="index"/> is a valid index into the list.</summary>
    public static bool ContainsIndex<T>(this IReadOnlyList<T> list, int index) => index >= 0 && index < list.Count;

    /// <summary>The index of the last element; -1 for an empty list.</summary>
    public static int LastIndex<T>(this IReadOnlyList<T> list) => list.Count - 1;

    /// <summary>The index after <paramref name="index"/>, wrapping from the last to the first.</summary>
    public static int GetNextIndex<T>(this IReadOnlyList<T> list, int index) => (index + 1) % list.Count;

    /// <summary>The index before <paramref name="index"/>, wrapping from the first to the last.</summary>
    public static int GetPrevIndex<T>(this IReadOnlyList<T> list, int index) => (index - 1 + list.Count) % list.Count;
}
