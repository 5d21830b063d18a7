using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
namespace Torridor.Core;
/// <summary>Pagination envelope used by list, audit and history reads.</summary>
internal sealed record ObjectsResponse(
    JsonObject[] Objects,
    Dictionary<Guid, JsonObject>? Included = null,
    string? Next = null,
    int? Total = null);
/// <summary>
/// A change set as accepted as the tool argument: creates, updates and deletes. The shape is
/// spelled out as <see cref="Shape"/>, so a client that sends something else can be told exactly
/// what was expected. Unknown members are rejected.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
internal sealed record ChangeSet(
    JsonObject[]? Create = null,
    JsonObject[]? Update = null,
    string?[]? Delete = null)
{
    /// <summary>Describes the change set so a rejected shape can be corrected without guessing.</summary>
    public const string Shape = """
        A change set is an object with "create", "update" or "delete": {"create":[{"type":...}],"update":[{"id":...}],"delete":["<id>"]}.
        """;
}
/// <summary>One diagnostic raised while saving.</summary>
internal sealed record SaveMessage(string Object, string? Field, string Message);
/// <summary>The result of committing a change set; unlike the rest of the surface it reports violations instead of throwing.</summary>
internal sealed record SaveResponse(
    bool Saved,
    bool DryRun,
    Dictionary<string, Guid>? Created = null,
    SaveMessage[]? Errors = null,
    SaveMessage[]? Warnings = null);
/// <summary>Metadata of a stored attachment, without its content.</summary>
internal sealed record BlobInfo(Guid Id, string Name, long Size, int Width, int Height, string MediaType);
/// <summary>Value-level view of one change.</summary>
internal sealed record HistoryChange(
    string Kind,
    string? Field = null,
    string? Old = null,
    string? New = null,
    Guid? Target = null);
