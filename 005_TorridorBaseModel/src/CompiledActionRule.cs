namespace Torridor.BaseModel;

/// <summary>The precompiled form of a <see cref="Entities.ActionRule"/>: the command,
/// its binding flag and its predicate's index in <see cref="AccessRules.Program"/>.</summary>
internal readonly record struct CompiledActionRule(string Command, bool Binds,
    int PredicateIndex);
