namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Checks JSON against a declared shape.
/// </summary>
public interface IJsonShape
{
    /// <summary>
    /// Null when the JSON fits, or the message refusing it.
    /// </summary>
    string? Read(string json);
}
