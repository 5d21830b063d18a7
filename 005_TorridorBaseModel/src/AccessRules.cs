using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Predicates;
using Torridor.BaseModel.Entities;

namespace Torridor.BaseModel;

/// <summary>A committed state's compiled predicates and rules. Immutable once built.</summary>
internal sealed class AccessRules
{
    /// <summary>The commit this state was built for.</summary>
    public required CommitId BuiltAt { get; init; }

    /// <summary>Every rule predicate.</summary>
    public required PathProgram Program { get; init; }

    // The grant tables.
    public required Dictionary<Guid, CompiledObjectRule> ObjectRules { get; init; }
    /// <summary>
    /// Keyed by the rule object's id; each value holds only resolved data, so checks never look the
    /// rule up again.
    /// </summary>
    public required Dictionary<Guid, CompiledCreateRule> CreateRules { get; init; }
    public required Dictionary<Guid, CompiledFieldRule> FieldRules { get; init; }
    /// <summary>
    /// Each predicate index points into Program, so Program must be built before these tables are
    /// filled.
    /// </summary>
    public required Dictionary<Guid, CompiledActionRule> ActionRules { get; init; }

    /// <summary>What has been reported already, so it is logged once.</summary>
    public required HashSet<string> Reported { get; init; }
}
