using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Data;

/// <summary>
///     The collection of models, their version and the entity hooks that are published
///     together for a database environment.
/// </summary>
internal sealed record PublishedModel
{
    /// <summary>
    ///     The collection of models.
    /// </summary>
    public required Model.ModelCollection Collection { get; init; }

    /// <summary>
    ///     The version of the published models.
    /// </summary>
    public required int Version { get; init; }

    /// <summary>
    ///     The hooks that run around data operations in the database, or <see langword="null"/> when
    ///     there are none.
    /// </summary>
    public IEntityHooks? Hooks { get; init; }
}
