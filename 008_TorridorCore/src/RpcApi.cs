using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection.Metadata.Ecma335;
using Torridor.BaseModel;
using Torridor.Data;
using Torridor.Rpc;

namespace Torridor.Core;

/// <summary>
/// The response from running a command: an optional message and an optional item to open.
/// </summary>
internal sealed record RunCommandResponse(
    string? Message = null,
    Guid? Open = null);

/// <summary>
/// The wire description of a single route.
/// </summary>
internal sealed record RouteInfo(
    string Key,
    string Template,
    string Description,
    bool   AnyView,
    RouteParameterInfo[] Parameters);

/// <summary>
/// The wire description of one parameter inside a <see cref="RouteInfo.Parameters"/>.
/// </summary>
internal sealed record RouteParameterInfo(
    string Name,
    string Kind,
    bool Optional);

/// <summary>
/// The wire description of a single schema type.
/// </summary>
internal sealed record TypeDescription(
    string Type,
    Guid Id,
    string Model,
    string? Base,
    bool Abstract,
    bool CanCreate,
    string DisplayName,
    Dictionary<string, FieldDescription> Fields,
    string[] Subtypes,

    // Per-field wire-format type info (sortable flag + filter shape as a JSON object).
    Dictionary<string, FieldTypeDescription> FieldTypes,

    // Keys of the guides that cover this type, or null when there are none.
    string[]? Guides);

/// <summary>
/// The wire description of one guide and the types it covers.
/// </summary>
internal sealed record GuideSummary(
    string Key,
    string Title,
    string[] Types);

/// <summary>
/// The wire description of one field's type: a description, a sortable flag and an optional filter shape.
/// </summary>
internal sealed record FieldTypeDescription(
    string Description,
    [property: System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault)]
    bool Sortable,
    System.Text.Json.Nodes.JsonObject? Filter);
