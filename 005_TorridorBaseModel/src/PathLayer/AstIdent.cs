namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

/// <summary>
/// A name as written, '<c>model::key</c>' taken whole. Text is empty where the parser found no
/// name; the binder then marks the predicate incomplete without a message of its own.
/// </summary>
public sealed record AstIdent(TextView Text) : AstNode(Text)
{
    /// <summary>The name itself, as messages quote it.</summary>
    public override string ToString() => Text.ToString();
}
