using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A scalar field type that may refuse the bytes it is about to be written with.
/// </summary>
public interface IValidatedFieldType
{
    /// <summary>
    /// The message to refuse the write with, or null to let it.
    /// </summary>
    Text? Validate(ReadOnlySpan<byte> value, DbSession session);
}
