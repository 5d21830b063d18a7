using Torridor.Data.DatabaseLayer;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A plugin-authored way of building a project's starting content.
/// </summary>
public interface ITestDataGenerator
{
    /// <summary>
    /// The name shown for the generator.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Writes the content through the session.
    /// </summary>
    void Generate(DbSession session);
}
