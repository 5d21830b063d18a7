namespace Torridor.BaseModel;

/// <summary>The precompiled form of a <see cref="Entities.ObjectRule"/>: its predicate's
/// index in <see cref="AccessRules.Program"/>.</summary>
internal readonly record struct CompiledObjectRule(int PredicateIndex);
