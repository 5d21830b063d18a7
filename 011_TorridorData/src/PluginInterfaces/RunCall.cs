using Torridor.Data.DatabaseLayer;
using Torridor.Data.Guest;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Runs a command on an object.
/// </summary>
internal delegate GuestCommandResult RunCall(RpcContext context, Guid objId, DbSession input, Guid inputId);
