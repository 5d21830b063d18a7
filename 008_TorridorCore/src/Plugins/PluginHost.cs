/*
 * Hosts compiled plugins, one collectible context per plugin, and answers model-code queries by
 * forwarding to a scoped resolver whose callbacks read this host's context and import tables at
 * call time. Load must run on an empty host. It records every plugin's imports and then loads
 * plugins in set order, so a context can only reach imported plugins loaded before it. Unload
 * first drops MessagePack cache entries for each context's types, then unloads the contexts and
 * resets both tables. It returns weak references so callers can watch the contexts get collected.
 */
using System.Reflection;
using Torridor.BaseModel;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;

namespace Torridor.Core.Plugins;

/// <summary>
/// Owns one collectible context per plugin and resolves model code through the plugins each one imports.
/// </summary>
public sealed class PluginHost : IModelCodeResolver
{
    /// <summary>
    /// The resolver's lambdas read _imports and _contexts on every call, so they follow the
    /// dictionaries that Load and Unload swap in or clear.
    /// </summary>
    private readonly ScopedModelCodeResolver _scoped;
    internal IModelCodeResolver Resolver => this;
    private readonly Dictionary<string, PluginAssemblyContext> _contexts = new(StringComparer.Ordinal);
    /// <summary>
    /// This field is not readonly because Load and Unload replace the whole dictionary rather than
    /// mutating it.
    /// </summary>
    private Dictionary<string, string[]> _imports = new(StringComparer.Ordinal);

    public PluginHost(ModelAssembly[]? builtInModels = null)
    {
        // A null argument falls back to the base model assembly, while an empty array leaves no
        // built-in models at all.
        _scoped = new ScopedModelCodeResolver(builtInModels ?? [BaseModelPlugin.ModelAssembly],
            key => _imports.GetValueOrDefault(key) ?? [],
            AssembliesOf,
            key => _contexts.GetValueOrDefault(key)?.Shared);
    }

    /// <summary>
    /// The cast is required because ScopedModelCodeResolver implements these members explicitly.
    /// </summary>
    IReadOnlyList<FieldTypeDefinition> IModelCodeResolver.FieldTypes(string modelKey) => ((IModelCodeResolver)_scoped).FieldTypes(modelKey);
    IReadOnlyList<WidgetDeclaration> IModelCodeResolver.Widgets(string modelKey) => ((IModelCodeResolver)_scoped).Widgets(modelKey);
    IReadOnlyList<RouteDeclaration> IModelCodeResolver.Routes(string modelKey) => ((IModelCodeResolver)_scoped).Routes(modelKey);
    IReadOnlyList<SettingDeclaration> IModelCodeResolver.Settings(string modelKey) => ((IModelCodeResolver)_scoped).Settings(modelKey);
    IReadOnlyList<CommandDeclaration> IModelCodeResolver.Commands(string modelKey) => ((IModelCodeResolver)_scoped).Commands(modelKey);
    public Type? Resolve(string modelKey, string fullyQualifiedName) => _scoped.Resolve(modelKey, fullyQualifiedName);

    /// <summary>
    /// Returns an UnavailableFieldType carrying the full key, without consulting any plugin.
    /// </summary>
    IFieldType IModelCodeResolver.CreateUndeclaredStandIn(string fullKey) => new UnavailableFieldType(fullKey);

    public IReadOnlyCollection<string> LoadedPluginKeys => _contexts.Keys;

    /// <summary>The collectible contexts of the loaded plugins.</summary>
    public IEnumerable<PluginAssemblyContext> LoadedPlugins => _contexts.Values;

    /// <summary>Writes a load result's diagnostics to the log and names what was loaded.</summary>
    public static void LogResult(PluginLoadResult result)
    {
        foreach (PluginDiagnostic diagnostic in result.Diagnostics)
        {
            // Errors are logged at Error level, and every other severity is logged at Info.
            Logging.Log(diagnostic.Severity == PluginDiagnosticSeverity.Error ? LogFlags.Error : LogFlags.Info, diagnostic.ToString());
        }
        Logging.Log(LogFlags.Info, result.LoadedPluginKeys.Length == 0
            ? "No plugins loaded."
            : "Loaded plugins: " + string.Join(", ", result.LoadedPluginKeys));
    }

    /// <summary>Loads a compiled set in order; each plugin resolves the assemblies of the imported plugins loaded before it.</summary>
    public PluginLoadResult Load(CompiledPluginSet set)
    {
        if (_contexts.Count > 0)
        {
            throw new InvalidOperationException("This host already has plugins loaded.");
        }

        List<PluginDiagnostic> diagnostics = [];
        // Imports are recorded for every plugin in the set, including ones later skipped or
        // failing to load. ToDictionary throws if two plugins share a key.
        _imports = set.Plugins.ToDictionary(x => x.Key, x => x.Imports, StringComparer.Ordinal);
        List<string> loaded = [];

        foreach (CompiledPlugin plugin in set.Plugins)
        {
            // A plugin with an empty shared image gets no context and no diagnostic, and it is not
            // listed as loaded.
            if (plugin.SharedImage.Length == 0)
            {
                continue;
            }

            PluginAssemblyContext context = new(plugin.Key);
            // Only imports already loaded earlier in the set are wired in; others are skipped
            // silently. For example, with order [B, A] where B imports A, B's context resolves
            // none of A's assemblies.
            foreach (string upstream in plugin.Imports)
            {
                if (_contexts.TryGetValue(upstream, out PluginAssemblyContext? imported))
                {
                    context.AddImport(imported);
                }
            }

            try
            {
                context.LoadImage(plugin.SharedImage);
            }
            catch (Exception exception)
            {
                diagnostics.Add(PluginDiagnostic.Error(plugin.Key, $"Could not load the compiled assembly: {exception.Message}"));
                // A failed context is unloaded and never registered, and its error diagnostic
                // makes the result unsuccessful.
                context.Unload();
                continue;
            }

            // Shared is non-null here because the first successful LoadImage sets it. Registration
            // problems become errors, but the plugin is still kept and listed as loaded.
            foreach (string problem in context.Shared!.Registered.Problems)
            {
                diagnostics.Add(PluginDiagnostic.Error(plugin.Key, problem));
            }

            // The client assembly is optional and loaded into the same context; Shared stays the first assembly loaded.
            if (plugin.ClientImage.Length != 0)
            {
                try
                {
                    context.LoadImage(plugin.ClientImage);
                }
                catch (Exception exception)
                {
                    // A client-image failure is recorded as an error, yet the plugin stays
                    // registered with its shared assembly.
                    diagnostics.Add(PluginDiagnostic.Error(plugin.Key, $"Could not load the compiled client assembly: {exception.Message}"));
                }
            }
            _contexts[plugin.Key] = context;
            loaded.Add(plugin.Key);
        }

        // Success means no error diagnostics. A set whose plugins were all skipped yields success
        // with no loaded keys.
        return new PluginLoadResult
        {
            Success = diagnostics.All(x => x.Severity != PluginDiagnosticSeverity.Error),
            LoadedPluginKeys = loaded.ToArray(),
            Diagnostics = diagnostics.ToArray(),
        };
    }

    /// <summary>Unloads every plugin context and clears the host; the weak references let callers watch the contexts go.</summary>
    public UnloadingPlugin[] Unload()
    {
        UnloadingPlugin[] unloading = new UnloadingPlugin[_contexts.Count];
        int index = 0;
        foreach ((string key, PluginAssemblyContext context) in _contexts)
        {
            // The weak reference is taken before unloading, and the true argument makes it track
            // resurrection.
            unloading[index++] = new UnloadingPlugin(key, new(context, true));
            // MessagePack's caches are cleared first so they do not keep the plugin's types alive.
            MessagePackFormatters.Forget(context);
            context.Unload();
        }
        // Clearing the table drops the host's strong references, which the contexts need before
        // they can be collected.
        _contexts.Clear();
        _imports = new(StringComparer.Ordinal);
        return unloading;
    }

    /// <summary>
    /// Snapshots the context's assemblies, and an unknown key yields an empty list.
    /// </summary>
    private IReadOnlyList<Assembly> AssembliesOf(string key) => _contexts.GetValueOrDefault(key)?.Assemblies.ToArray() ?? [];
}

public readonly record struct UnloadingPlugin(string Key, WeakReference Context);
