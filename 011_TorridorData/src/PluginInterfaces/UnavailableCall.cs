namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Asks why a command is unavailable for the given objects.
/// </summary>
internal delegate string[] UnavailableCall(RpcContext context, ReadOnlySpan<Guid> objIds);
