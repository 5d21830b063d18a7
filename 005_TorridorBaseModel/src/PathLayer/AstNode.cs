namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

/// <summary>
/// Base for every node the parser builds; Range locates the node's source text.
/// </summary>
public abstract record AstNode(TextView Range);
