using System.Text.Json.Serialization;
using System.Collections.Immutable;

namespace Torridor.Core;

/// <summary>
/// The source-generated JSON context for the agent's request and response types. Every type
/// the agent reads or writes is declared here, so it is serialized through generated metadata.
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, WriteIndented = true)]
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
internal partial class AgentJsonContext : JsonSerializerContext {}
