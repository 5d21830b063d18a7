using System.Collections.Immutable;

namespace Torridor.Data.Model;

/// <summary>
/// A <see cref="Model" /> definition item that has labels.
/// </summary>
public interface ILabeled
{
    /// <summary>
    /// The name to use when no label applies.
    /// </summary>
    string DefaultName { get; }

    /// <summary>
    /// Empty when only DefaultName applies.
    /// </summary>
    ImmutableArray<ModelLabel> Labels { get; }
}
