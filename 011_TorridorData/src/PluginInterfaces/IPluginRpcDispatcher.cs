using System.ComponentModel;
using MessagePack;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Guest;
using Torridor.Data.Querying;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Dispatches remote calls to the methods of a plugin service.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public interface IPluginRpcDispatcher
{
    /// <summary>
    /// The service type the calls are dispatched to.
    /// </summary>
    Type Service { get; }

    /// <summary>
    /// The method names that only read, as opposed to those that also write.
    /// </summary>
    string[] Reads { get; }

    /// <param name="service">The same instance <see cref="Service" /> reports the type of.</param>
    /// <param name="method">The name of the method called.</param>
    byte[] Call(object service, string method, ReadOnlySpan<byte> arguments, RpcWire wire);
}
