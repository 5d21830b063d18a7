using System.Buffers;
using MessagePack;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Guest;
using Torridor.Data.Localization;
using Torridor.Data.Querying;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// The behaviour attached to an entity type, without its generated struct.
/// </summary>
internal interface IEntityHooks
{
    /// <summary>
    /// Why the save should not be applied, or null to let it.
    /// </summary>
    string? OnSave(DbSession session, Guid objId, bool isNew);

    /// <summary>
    /// Why the deletion should not be applied, or null to let it.
    /// </summary>
    Text? OnDelete(DbSession session, Guid objId, Guid typId);

    /// <summary>
    /// Every rule the current state of the object breaks.
    /// </summary>
    void Validate(DbSession session, Guid objId, List<ValidationMessage> into);
}
