using System.Reflection;
using System.Runtime.Loader;
using Torridor.Data.Model;

namespace Torridor.Core.Plugins;

/// <summary>
/// Collectible load context for one plugin's compiled assemblies. References resolve by simple name against the
/// assemblies loaded here and those of the plugins it imports.
/// </summary>
public sealed class PluginAssemblyContext : AssemblyLoadContext
{
    public string PluginKey { get; }

    /// <summary>
    /// Simple names are compared ordinally, and a later assembly with the same name replaces an
    /// earlier one.
    /// </summary>
    private readonly Dictionary<string, Assembly> _resolvable = new(StringComparer.Ordinal);

    public PluginAssemblyContext(string pluginKey) : base($"Plugin.{pluginKey}", isCollectible: true)
    {
        PluginKey = pluginKey;
        Unloading += OnUnloading;
    }

    /// <summary>
    /// Dropping these references on unload keeps this context from holding assemblies of other
    /// plugins or its own shared model.
    /// </summary>
    private void OnUnloading(AssemblyLoadContext _)
    {
        _resolvable.Clear();
        Shared = null;
    }

    public ModelAssembly? Shared { get; private set; }

    /// <summary>Loads an assembly from compiled bytes; the first one loaded becomes the shared model assembly.</summary>
    public void LoadImage(byte[] image)
    {
        using MemoryStream stream = new(image);
        Assembly assembly = LoadFromStream(stream);
        // Only the first loaded image sets Shared; later images, such as the client assembly,
        // leave it unchanged.
        Shared ??= new ModelAssembly(PluginKey, assembly);
        if (assembly.GetName().Name is { } name)
        {
            _resolvable[name] = assembly;
        }
    }

    /// <summary>
    /// Makes the assemblies of an imported plugin resolvable from this context.
    /// </summary>
    public void AddImport(PluginAssemblyContext imported)
    {
        // Only assemblies already loaded into the imported context are taken, so an import has to
        // be loaded first.
        foreach (Assembly assembly in imported.Assemblies)
        {
            if (assembly.GetName().Name is { } name)
            {
                _resolvable[name] = assembly;
            }
        }
    }

    /// <summary>
    /// A null result falls back to the default context, so framework and host assemblies still
    /// resolve.
    /// </summary>
    protected override Assembly? Load(AssemblyName assemblyName)
    {
        if (assemblyName.Name is not { } name ||
            !_resolvable.TryGetValue(name, out Assembly? resolved))
        {
            return null;
        }

        return resolved;
    }
}
