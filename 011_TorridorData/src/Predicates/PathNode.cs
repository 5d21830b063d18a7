/*
 * Holds one node of a compiled path expression as a flat struct: every node carries the same
 * members, and `Kind` marks what the node is, so code reading a node decides from `Kind` which
 * members to use.
 */
using Torridor.Data.Model;

namespace Torridor.Data.Predicates;

/// <summary>
/// One node of a compiled path expression.
/// </summary>
internal struct PathNode
{
    public PathNodeKind Kind;
    public int Left;
    public int Right;
    public int Step;
    public int Predicate;
    public bool OnThis;
    public FieldDefinition Definition;
    public ReferenceField Reference;
    public Guid Object;
    public CompareOp Op;
    public byte[] Literal;
    public byte[][] Domain;
    public byte[] Default;
    public bool Expected;
    public EntityDefinition Type;
    public ISearchFilter Filter;
    public string Text;
    public Guid[] Fields;
    public EntityDefinition Input;
    public bool AtThis;
}
