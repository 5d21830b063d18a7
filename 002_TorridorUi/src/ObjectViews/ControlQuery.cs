using System.Text.Json;
using Torridor.Data;
using Torridor.Data.Querying;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// How a table or kanban board's own query is stored in <c>Control.Data</c>, always as
/// a nested query.
/// </summary>
internal static class ControlQuery
{
    /// Reads the query over the given source, empty when nothing is stored.
    public static ObjectQuery Read(string? controlData, QuerySource source)
    {
        // Item1 is the parsed value; when parsing gives null the query falls back to an empty one.
        ReferenceQuery? nested = string.IsNullOrEmpty(controlData)
            ? null
            : SafeJson.Deserialize<ReferenceQuery>(controlData, QueryJson.Options).Item1;
        return (nested ?? new ReferenceQuery()).Over(source);
    }

    /// <summary>
    /// Always wrapped as a reference query, so Read can handle every value this writes.
    /// </summary>
    public static string Write(ObjectQuery query) =>
        JsonSerializer.Serialize(ReferenceQuery.Of(query), QueryJson.Options);
}
