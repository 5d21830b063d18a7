using Torridor.Data.Model;

namespace Torridor.Data.Predicates;

/// <summary>
/// One step of a compiled path.
/// </summary>
internal struct PathStep
{
    /// <summary>
    /// Next and Body are indexes into the step array, linking steps into a chain or a loop body.
    /// </summary>
    public PathStepKind Kind;
    public ReferenceField Reference;
    public EntityDefinition Target;
    public int Filter;
    public int Next;
    public int Body;
    /// <summary>
    /// A memoizable step's results may be reused, unless PinsCurrentUser ties them to one user.
    /// </summary>
    public bool Memoizable;
    public bool PinsCurrentUser;
}
