using Torridor.Data.Model;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A plugin's configuration shared by client and server.
/// </summary>
public interface ISharedPlugin
{
    /// <summary>
    /// Configures the plugin's model definition.
    /// </summary>
    void Configure(SharedConfigureContext ctx);
}
