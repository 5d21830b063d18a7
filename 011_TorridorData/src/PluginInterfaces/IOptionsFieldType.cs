using System.Collections.Immutable;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A scalar whose value is one of a defined set of options.
/// </summary>
public interface IOptionsFieldType
{
    /// <summary>
    /// The complete set of values the field may hold.
    /// </summary>
    ImmutableArray<FieldOption> Options { get; }
}
