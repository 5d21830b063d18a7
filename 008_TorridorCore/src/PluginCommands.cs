/*
 * Holds the route templates an agent uses to reach account-level and per-project endpoints, plus
 * the small records exchanged on them. Per-project routes all share the api/p/{project:guid}
 * prefix, which Of fills in for a concrete project. The records carry errors, project listings and
 * the bodies for creating projects, members and accounts.
 */
using System.Runtime.CompilerServices;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Diagnostics;

namespace Torridor.Core;

/// <summary>What an agent must be able to call another account's project through: same routes, different address and key.</summary>
internal static class AgentPaths {
  public const string Projects = "api/projects";
  public const string Accounts = "api/accounts";

  /// <summary>
  /// Every per-project route starts with this template; Of yields the same prefix for a concrete
  /// Guid, as api/p/ followed by the Guid's default hyphenated form.
  /// </summary>
  public const string Project = "api/p/{project:guid}";
  public const string Describe = "api/p/{project:guid}/describe";
  public const string DescribeType = "api/p/{project:guid}/describe/{type}";
  public const string Query = "api/p/{project:guid}/query";
  public const string Get = "api/p/{project:guid}/get";
  public const string Save = "api/p/{project:guid}/save";
  public const string Blobs = "api/p/{project:guid}/blobs";
  public const string FieldBlob = "api/p/{project:guid}/objects/{obj:guid}/{field}";
  public const string History = "api/p/{project:guid}/history/{obj:guid}";
  public const string Plugin = "api/p/{project:guid}/plugin";
  public const string Members = "api/p/{project:guid}/members";
  public const string Member = "api/p/{project:guid}/members/{email}";
  public const string Routes = "api/p/{project:guid}/routes";
  public const string Guides = "api/p/{project:guid}/guides";
  public const string Guide = "api/p/{project:guid}/guides/{key}";
  public const string TestData = "api/p/{project:guid}/test-data";
  public const string TestDataGenerator = "api/p/{project:guid}/test-data/{name}";
  public const string Commands = "api/p/{project:guid}/commands";
  public const string Command = "api/p/{project:guid}/commands/{key}";
  /// <summary>
  /// Not a route but the name of a query parameter.
  /// </summary>
  public const string DryRunQueryParameter = "dryRun";

  /// <summary>The route prefix of one project.</summary>
  public static string Of(Guid project) => "api/p/" + project;
}

internal sealed record AgentError(string Error);
internal sealed record ProjectInfo(Guid Id, string Name, string Shorthand, int Members, DateTime? LastOpened);
/// <summary>
/// Members is optional and defaults to null, so a request may name no members.
/// </summary>
internal sealed record CreateProjectRequest(string Name, string[]? Members = null);
internal sealed record CreateProjectResponse(Guid Id);
internal sealed record MemberRequest(string Email);
internal sealed record CreateAccountRequest(string Email, string? Name = null);
