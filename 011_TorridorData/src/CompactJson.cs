/*
 * Shared System.Text.Json options that write unindented output and also serialize public fields.
 */
using System.Text.Json;

namespace Torridor.Data;

public static class CompactJson
{
    public static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = false, IncludeFields = true
    };
}
