using MessagePack;
using System.Text.Json;
using Torridor.Diagnostics;
namespace Torridor.Core;
/// <summary>
/// Complete plugin file state with its model version.
/// </summary>
[MessagePackObject]
internal sealed record PluginExport(
    [property: Key(0)] int ModelVersion,
    [property: Key(1)] PluginFileData[] Files);
/// <summary>
/// Plugin files sent to be applied.
/// </summary>
[MessagePackObject]
internal sealed record PluginApply(
    [property: Key(0)] int ModelVersion,
    [property: Key(1)] PluginFileData[] Files);
/// <summary>
/// Result of applying plugin files.
/// </summary>
[MessagePackObject]
internal sealed record PluginApplyResponse(
    [property: Key(0)] bool Applied,
    [property: Key(1)] int ModelVersion,
    [property: Key(2)] string? Error = null);
