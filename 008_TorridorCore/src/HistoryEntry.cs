using MessagePack;
using System.Text.Json;
using Torridor.Diagnostics;
namespace Torridor.Core;
/// <summary>
/// One commit has a time, author, and ordered changes.
/// </summary>
[MessagePackObject]
internal sealed record HistoryEntry(
    [property: Key(0)] ulong Commit,
    [property: Key(1)] DateTime Time,
    [property: Key(2)] Guid User,
    [property: Key(3)] string UserName,
    [property: Key(4)] HistoryChange[] Changes);
