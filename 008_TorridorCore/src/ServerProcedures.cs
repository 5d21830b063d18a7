using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using MessagePack;

using Torridor.BaseModel.Values;
using Torridor.Data;
using HCS = Torridor.Data.DatabaseLayer.HistoryCommitSummary;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Rpc;

namespace Torridor.Core;

/// <summary>
/// Fields are matched by their Key numbers on the wire, so a key must never be renumbered or reused
/// for another meaning once both sides ship.
/// </summary>
[MessagePackObject(false)]
internal struct OpenRequest {
    public OpenRequest() { }

    [Key(0)] public LiveQuery[] Queries = [];
    /// <summary>
    /// Objects the client already holds; sent along with the open so the server knows what the
    /// client has.
    /// </summary>
    [Key(1)] public Guid[] HeldObjs = [];
    /// <summary>
    /// The commit the client's held data reflects.
    /// </summary>
    [Key(2)] public CommitId Position;
    // the client's NetworkModel.Id
    [Key(3)] public string ModelId = string.Empty;
    /// <summary>
    /// Paired with ModelId: the server answers with its current model and plugin ids so the client
    /// can tell whether its copies are current.
    /// </summary>
    [Key(4)] public string PluginsId = string.Empty;
}

[MessagePackObject(false)]
internal struct CommandOnObj {
    [Key(0)] public string Command;
    [Key(1)] public Guid ObjId;
    [Key(2)] public Availability Availability;
}

/// <summary>
/// Values travel as numbers, so existing ones must keep their values; new outcomes take new
/// numbers.
/// </summary>
internal enum CommandOutcome {
    Ran = 0,
    NotFound = 1,
    NotGranted = 2,
    Unavailable = 3,
    Invalid = 4,
    Refused = 5,

    // Other names callers give the same outcomes.
    Done = Ran,
    Replay = Invalid,
}

/// <summary>
/// Key names the plugin; Imports lists other plugin keys it depends on.
/// </summary>
[MessagePackObject(false)]
public struct CompiledPlugin {
    [Key(0)] public string Key;
    [Key(1)] public string[] Imports;
    /// <summary>
    /// Shared, client and server images are kept apart so each side loads only what it runs; any of
    /// them may be empty.
    /// </summary>
    [Key(2)] public byte[] SharedImage;
    [Key(3)] public byte[] ClientImage;
    [Key(4)] public byte[] ServerImage;
    [Key(5)] public PluginTextFile[] TextFiles;
    [Key(6)] public PluginTextFile[] GuideFiles;
}

// a plugin text resource, a translation document or a guide document
[MessagePackObject(false)]
public struct PluginTextFile {
    [Key(0)] public string Name;
    [Key(1)] public string Content;
}

[MessagePackObject(false)]
public struct CompiledPluginSet {
    [Key(0)] public CompiledPlugin[] Plugins;
}

[MessagePackObject(false)]
public struct PluginFile {
    [Key(0)] public string Path;
    [Key(1)] public byte[] Content;
}

public enum PluginDiagnosticSeverity {
    Info = 0,
    Warning = 1,
    Error = 2,
}

/// <summary>
/// Not a MessagePack object, so this and the source types below are not sent through these
/// procedures in this form.
/// </summary>
public struct PluginLoadResult {
    public bool Success;
    public string[] LoadedPluginKeys;
    public PluginDiagnostic[] Diagnostics;
}

public struct PluginSet {
    public string[] ModelDocuments;
    public PluginSource[] Plugins;
}

public struct PluginSource {
    public string Key;
    public string GeneratedNamespace;
    public PluginSourceFile[] CustomDataTypesSources;
    public PluginSourceFile[] SourceFiles;
    public PluginSourceFile[] ClientSourceFiles;
    public PluginSourceFile[] ServerSourceFiles;
    public PluginTextFile[] TextFiles;
    public PluginTextFile[] GuideFiles;
}

public struct PluginSourceFile {
    public string Path;
    public string Content;
}

[MessagePackObject(false)]
internal struct OpenProjectResult {
    public OpenProjectResult() { }

    /// <summary>
    /// UserId is the signed-in person; ServiceUserId is a separate account id.
    /// </summary>
    [Key(0)] public System.Guid UserId;      // the logged-in user
    [Key(1)] public Guid ServiceUserId;
    [Key(2)] public String ModelId = string.Empty;
    /// <summary>
    /// Serialized NetworkModel and CompiledPluginSet bytes; the client decodes them itself, so the
    /// ids say which version these bytes are.
    /// </summary>
    [Key(3)] public byte[] Model = [];       // NetworkModel
    [Key(4)] public string PluginsId = string.Empty;
    [Key(5)] public byte[] Plugins = [];     // CompiledPluginSet
    [Key(6)] public CommitId Position;
    [Key(7)] public LiveQueryResult[] Queries = [];
}

[MessagePackObject(false)]
internal struct LiveQuery {
    [Key(0)] public Guid Id;
    [Key(1)] public ObjectQuery Query;
}

/// <summary>
/// At is the commit the result was computed at, so a later change set can be applied on top of it.
/// </summary>
[MessagePackObject(false)]
internal struct LiveQueryResult {
    [Key(0)] public Guid Id;
    [Key(1)] public ObjectQueryResult Result;
    [Key(2)] public CommitId At;
}

// A blob's bytes off the store, Found false when the store has no such key
[MessagePackObject(false)]
internal struct BlobResponse {
    public BlobResponse() { }

    [Key(0)] public bool Found;
    [Key(1)] public byte[] Data = [];
}
/// <summary>
/// Success false with Stale false is a data rejection listed in Errors; with Stale true the client
/// must rebase on ModelVersion and retry.
/// </summary>
[MessagePackObject(false)]
internal struct SaveResult {
    [Key(0)] public bool Success;
    [Key(1)] public ValidationError[] Errors;
    [Key(2)] public ValidationError[] Warnings;
    // on a rejection, the sender's new basis
    [Key(3)] public int ModelVersion;
    /// <summary>
    /// Count of entries left out of the save.
    /// </summary>
    [Key(4)] public int DroppedEntryCount;
    // on a rejection, Stale tells a stale model save apart from a plain data rejection
    [Key(5)] public bool Stale;
}

[MessagePackObject(false)]
public struct ModelSaveResult {
    [Key(0)] public bool Success;
    [Key(1)] public string Error;
    [Key(2)] public int ModelVersion;
    [Key(3)] public bool Stale;
}

[MessagePackObject(false)]
public struct ModelExportResult {
    public ModelExportResult() { }

    [Key(0)] public bool Success;
    [Key(1)] public string Error = string.Empty;
}

[MessagePackObject(false)]
internal struct CommandRunResult {
    [Key(0)] public CommandOutcome Outcome;
    // a command may answer text
    [Key(1)] public Text? Message;
    // the object (if any) the client should open; `Guid.Empty` when the run named none
    [Key(2)] public Guid Open;
    [Key(3)] public ValidationError[] Errors;
}

[MessagePackObject(false)]
internal struct MembershipResult {
    [Key(0)] public Text? Error;
}

[MessagePackObject(false)]
internal struct Person {
    [Key(0)] public Guid UserId;     // the matched account's id
    [Key(1)] public string Name;
    [Key(2)] public string Email;
}

[MessagePackObject(false)]
internal struct PersonResult {
    /// <summary>
    /// Error and Found are separate: a null Found with a null Error means the lookup ran and
    /// matched nobody.
    /// </summary>
    [Key(0)] public Text? Error;    // null when the lookup ran
    [Key(1)] public Person? Found;  // null when no account has that address
}

[MessagePackObject(false)]
internal struct CreatedUser {
    [Key(0)] public Guid AccountId;
    [Key(1)] public string Name;
    [Key(2)] public string Email;
    // null on success; set when the account was created but the confirmation mail did not leave
    [Key(3)] public Text? EmailError;
}

[MessagePackObject(false)]
internal struct CreateUserResult {
    [Key(0)] public Text? Error;       // null when the account was made
    [Key(1)] public CreatedUser? Created;
}

[MessagePackObject(false)]
internal struct CreateProjectResult {
    [Key(0)] public Text? Error;    // null when the project was created
    /// <summary>
    /// Only meaningful when Error is null.
    /// </summary>
    [Key(1)] public Guid ProjectId; // the new project
}
