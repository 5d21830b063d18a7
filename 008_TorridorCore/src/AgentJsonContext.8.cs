/*
 * Declares a compile-time System.Text.Json serializer context. It supplies generated metadata for
 * the agent's request, response and listing payloads, along with a few primitive and array types,
 * all under one shared set of options.
 */
using System;
using System.Text.Json.Serialization;

namespace Torridor.Core;

// These options apply to every listed type: output is indented, property names become camelCase
// (ProjectId is written as projectId), and null-valued properties are omitted when writing. A
// collection needs its array type listed, such as ProjectInfo[], because listing only the element
// type does not cover the array.
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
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
[JsonSerializable(typeof(TypeSummary[]))]
[JsonSerializable(typeof(PluginExport))]
[JsonSerializable(typeof(PluginApply))]
[JsonSerializable(typeof(PluginApplyResponse))]
[JsonSerializable(typeof(Guid))]
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(long))]
[JsonSerializable(typeof(int?))]
[JsonSerializable(typeof(string))]
[JsonSerializable(typeof(string[]))]
[JsonSerializable(typeof(ulong))]
internal partial class AgentJsonContext : JsonSerializerContext;
