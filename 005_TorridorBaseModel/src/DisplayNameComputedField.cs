using System.Buffers;
using System.Text;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel;

/// <summary>
/// The implementation of the built-in DisplayName ComputedField: the entity's
/// display-name field's display string, or a generic fallback for an entity declaring
/// none.
/// </summary>
internal sealed class DisplayNameComputedField : IComputedField
{
    /// <summary>
    /// Writes nothing when the object's type is not in the model, leaving the output empty.
    /// </summary>
    public void Compute(DbSession session, Guid objId, IBufferWriter<byte> output)
    {
        EntityInfo entity = default;
        if (!session.Model.TryGetEntity(session.GetTypId(objId), out entity))
            return;
        using ArenaScope scope = session.Arena.Scope();
        string display = entity.DisplayNameFieldId is { } nameId
            ? session.Model.GetField(nameId).ToDisplayString(
                session.GetFldValue(objId, nameId, scope.Arena))
            : $"Instance of {entity.Key}";
        // The result is written as UTF-16 (Encoding.Unicode), two bytes per code unit, not UTF-8.
        Encoding.Unicode.GetBytes(display, output);
    }
}
