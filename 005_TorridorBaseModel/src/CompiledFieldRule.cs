namespace Torridor.BaseModel;

/// <summary>The precompiled form of a <see cref="Entities.FieldRule"/>: the field ids
/// and its predicate's index in <see cref="AccessRules.Program"/>.</summary>
internal readonly record struct CompiledFieldRule(Guid[] FieldIds, int PredicateIndex);
