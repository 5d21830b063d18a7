using System.Buffers;
using Torridor.Data.DatabaseLayer;

namespace Torridor.Data;

/// <summary>
/// A scalar field type whose values can be indexed, so a filter on it can be answered from the index.
/// </summary>
public interface IIndexedFieldType : ISearchableFieldType
{
    /// <summary>
    /// Every key the value belongs in.
    /// </summary>
    void GetIndexKeys(ReadOnlySpan<byte> value, FieldIndexKeys keys);

    /// <summary>
    /// Whether <see cref="SearchIndex" /> will answer for this filter.
    /// </summary>
    bool CanSearchIndex(object filter);

    /// <summary>
    /// The identifiers of the objects carrying a value the filter matches, calling the function for each and
    /// stopping when it returns false.
    /// </summary>
    bool SearchIndex(object filter, FieldIndexReader index, Func<Guid, bool> addResult);
}
