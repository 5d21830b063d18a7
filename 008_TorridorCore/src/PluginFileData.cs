using MessagePack;
using System.Text.Json;
using Torridor.Diagnostics;
namespace Torridor.Core;
/// <summary>
/// One relative plugin file and its content.
/// </summary>
[MessagePackObject]
internal sealed record PluginFileData(
    [property: Key(0)] string Path,
    [property: Key(1)] string Content);
