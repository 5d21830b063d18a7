/*
 * Extension helpers for arrays, lists, sequences, nullable structs and service providers. They
 * share no state, and AssertTrue, OrThrow and GetRequiredService throw a plain Exception instead
 * of returning a default.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace Torridor.Data;

internal static class CollectionExtensions
{
    public static T[] Add<T>(this T[] array, T item)
    {
        // Copies into a new array one slot longer and leaves the original unchanged; an empty
        // array gives a one-element result.
        var newArray = new T[array.Length + 1];
        array.AsSpan().CopyTo(newArray);
        newArray[^1] = item;

        return newArray;
    }

    public static T GetOrDefault<T>(this T[] arr, int index, T @default)
    {
        // An index out of range on either side gives the default, e.g. index 3 of a 3-element
        // array returns @default.
        return arr.Length > index && index >= 0 ? arr[index] : @default;
    }

    public static T? GetOrNull<T>(this T[] arr, int index) where T : struct
    {
        return arr.Length > index ? arr[index] : null;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T[] GetArray<T>(this List<T> list)
    {
        // Returns the list's own backing array, not a copy, so its length is the capacity and
        // slots past Count are not list items.
        return ListAccessor<T>.GetItems(list);
    }
    
    private static class ListAccessor<T>
    {
        /// <summary>
        /// Binds by name to List&lt;T&gt;'s private _items field and returns it by ref.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_items")]
        public static extern ref T[] GetItems(List<T> list);
    }
    
    public static bool TryGetFirst<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate,
        out T value)
    {
        foreach (var item in enumerable)
            if (predicate(item))
            {
                value = item;
                return true;
            }

        value = default;
        return false;
    }

    public static IEnumerable<T> TakeMax<T>(this IEnumerable<T> enumerable, int count)
    {
        var i = 0;

        foreach (var item in enumerable)
        {
            // With count 0 or less, the first item is still enumerated before the loop breaks, and
            // nothing is yielded.
            if (i < count)
                yield return item;
            else
                break;

            i++;
        }
    }

    public static int FindIndex<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
    {
        var index = 0;
        foreach (var item in enumerable)
        {
            if (predicate(item)) return index;

            index++;
        }

        return -1;
    }

    public static IOrderedEnumerable<T> Then<T>(
        this IOrderedEnumerable<T> source,
        IComparer<T>? comparer = null) =>
        source.CreateOrderedEnumerable(x => x, comparer, false);

    public static void AssertTrue(this bool b)
    {
        if (!b)
            throw new Exception("should be true!!!");
    }

    public static T OrThrow<T>(this T? s) where T : struct
    {
        if (!s.HasValue)
            throw new Exception("womp :(");

        return s.Value;
    }

    public static T GetRequiredService<T>(this IServiceProvider serviceProvider)
    {
        var service = serviceProvider.GetService(typeof(T));

        if (service == null)
            throw new Exception($"Missing service {typeof(T)}");

        return (T)service;
    }
}
