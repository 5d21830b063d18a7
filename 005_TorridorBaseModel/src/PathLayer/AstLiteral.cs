/*
 * Abstract base for every literal node, passing each subtype's range up to AstNode.
 */
namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

public abstract record AstLiteral(TextView Range) : AstNode(Range);
