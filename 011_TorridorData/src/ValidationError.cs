/*
 * A validation message tied to an object id, serialized by MessagePack and printed as severity
 * then message.
 */
using MessagePack;

using Torridor.Data.PluginInterfaces;

namespace Torridor.Data;

[MessagePackObject]
public struct ValidationError
{
    [Key(0)]
    public Guid ObjId;

    [Key(1)]
    public ValidationMessage ValidationMessage;

    public override string ToString() =>
        $"{ValidationMessage.Severity}: {ValidationMessage.Message}";
}
