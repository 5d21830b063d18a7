using Torridor.Data.Model;

namespace Torridor.BaseModel;

/// <summary>The precompiled form of a <see cref="Entities.CreateRule"/>: the target entity
/// (resolved).</summary>
internal readonly record struct CompiledCreateRule(EntityDefinition Target);
