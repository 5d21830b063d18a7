namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// The statically declared shape of one navigation route.
/// </summary>
public interface IRoute
{
    /// <summary>
    /// Static abstract, so the path is known from the route type without an instance.
    /// </summary>
    static abstract string Path { get; }
}
