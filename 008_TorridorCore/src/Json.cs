using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Torridor.Core;

/// <summary>
/// Source-generated JSON metadata for the agent-facing contract: camelCase property names, indented output,
/// null values omitted.
/// </summary>
[JsonSerializable(typeof(AgentError))]
[JsonSerializable(typeof(ProjectInfo[]))]
[JsonSerializable(typeof(CreateProjectRequest))]
[JsonSerializable(typeof(CreateProjectResponse))]
[JsonSerializable(typeof(MemberRequest))]
[JsonSerializable(typeof(CreateAccountRequest))]
[JsonSerializable(typeof(CreateAccountResponse))]
[JsonSerializable(typeof(MemberInfo[]))]
[JsonSerializable(typeof(ProjectDescription))]
[JsonSerializable(typeof(CommandState[]))]
[JsonSerializable(typeof(RunCommandRequest))]
[JsonSerializable(typeof(RunCommandResponse))]
[JsonSerializable(typeof(TypeDescription))]
[JsonSerializable(typeof(RouteInfo[]))]
[JsonSerializable(typeof(GuideSummary[]))]
[JsonSerializable(typeof(QueryRequest))]
[JsonSerializable(typeof(GetRequest))]
[JsonSerializable(typeof(ObjectsResponse))]
[JsonSerializable(typeof(ChangeSet))]
[JsonSerializable(typeof(SaveResponse))]
[JsonSerializable(typeof(BlobInfo))]
[JsonSerializable(typeof(HistoryEntry[]))]
[JsonSerializable(typeof(PluginExport))]
[JsonSerializable(typeof(PluginApply))]
[JsonSerializable(typeof(PluginApplyResponse))]
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
internal partial class AgentJsonContext : JsonSerializerContext;
