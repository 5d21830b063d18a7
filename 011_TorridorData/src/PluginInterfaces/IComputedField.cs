using System.Buffers;
using Torridor.Data.DatabaseLayer;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Computes a field's value rather than storing it.
/// </summary>
public interface IComputedField
{
    /// <summary>
    /// Computes the field's value for one object, reading whatever is wanted through the session.
    /// </summary>
    void Compute(DbSession session, Guid objId, IBufferWriter<byte> output);
}
