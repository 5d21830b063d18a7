/*
 * Resolves model code for one model key from the built-in models plus that model's plugin and its
 * imports. Plugin state is read through the supplied callbacks on every call. The declaration
 * lists combine only the built-in assemblies whose model key matches and the model's own shared
 * assembly. Imported plugins take part only in type resolution, which searches built-ins, then the
 * model's assemblies, then each direct import in listed order, with the first match winning.
 */
using System.Reflection;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Core.Plugins;

/// <summary>
/// The model-scoped code universe: the built-in models, plus the model's own plugin and the plugins it imports. Types
/// outside that set do not resolve, because field and UI type strings are only meaningful where their declaring plugin
/// is usable.
/// </summary>
public sealed class ScopedModelCodeResolver : IModelCodeResolver
{
    private IReadOnlyList<ModelAssembly> _builtIn;
    /// <summary>
    /// These callbacks are invoked on each query, so the results follow whatever plugin state the
    /// owner currently holds.
    /// </summary>
    private Func<string, IReadOnlyList<string>> _importsOf;
    private Func<string, IReadOnlyList<Assembly>> _assembliesOf;
    private Func<string, ModelAssembly?> _sharedOf;
    private readonly Assembly[] _builtInAssemblies;

    public ScopedModelCodeResolver(
        IReadOnlyList<ModelAssembly> builtIn,
        Func<string, IReadOnlyList<string>> importsOf,
        Func<string, IReadOnlyList<Assembly>> assembliesOf,
        Func<string, ModelAssembly?> sharedOf)
    {
        _builtIn = builtIn;
        _importsOf = importsOf;
        _assembliesOf = assembliesOf;
        _sharedOf = sharedOf;
        // The built-in assembly list is fixed at construction and cached once, because built-ins
        // never change.
        _builtInAssemblies = _builtIn.Select(x => x.Assembly).ToArray();
    }

    IReadOnlyList<FieldTypeDefinition> IModelCodeResolver.FieldTypes(string modelKey)
    {
        // The shared assembly may be null when the model has no loaded plugin, and OfType drops
        // it. Such a model then yields only the matching built-in field types.
        return _builtIn.Where(x => x.ModelKey == modelKey).Append(_sharedOf(modelKey))
            .OfType<ModelAssembly>()
            .SelectMany(x => x.Registered.FieldTypes)
            .ToArray();
    }

    /// <summary>
    /// Widgets, routes, settings and commands follow the same matching-built-ins-plus-shared
    /// pattern as field types.
    /// </summary>
    IReadOnlyList<WidgetDeclaration> IModelCodeResolver.Widgets(string modelKey) => _builtIn.Where(x => x.ModelKey == modelKey).Append(_sharedOf(modelKey)).OfType<ModelAssembly>().SelectMany(x => x.Widgets).ToArray();
    IReadOnlyList<RouteDeclaration> IModelCodeResolver.Routes(string modelKey) => _builtIn.Where(x => x.ModelKey == modelKey).Append(_sharedOf(modelKey)).OfType<ModelAssembly>().SelectMany(x => x.Routes).ToArray();
    IReadOnlyList<SettingDeclaration> IModelCodeResolver.Settings(string modelKey) => _builtIn.Where(x => x.ModelKey == modelKey).Append(_sharedOf(modelKey)).OfType<ModelAssembly>().SelectMany(x => x.Settings).ToArray();
    IReadOnlyList<CommandDeclaration> IModelCodeResolver.Commands(string modelKey) => _builtIn.Where(x => x.ModelKey == modelKey).Append(_sharedOf(modelKey)).OfType<ModelAssembly>().SelectMany(x => x.Commands).ToArray();

    /// <summary>
    /// The search order means a name declared both in a built-in and in a plugin always resolves to
    /// the built-in type.
    /// </summary>
    public Type? Resolve(string modelKey, string fullyQualifiedName)
    {
        // Built-in models win, then the model's own plugin, then its imports in order.
        if (Find(_builtInAssemblies, fullyQualifiedName) is { } builtIn) return builtIn;

        if (Find(_assembliesOf(modelKey), fullyQualifiedName) is { } ownType) return ownType;
        // Only direct imports are searched; imports of imports are not followed.
        foreach (string upstream in _importsOf(modelKey))
        {
            if (Find(_assembliesOf(upstream), fullyQualifiedName) is { } type) return type;
        }

        return null;
    }

    private static Type? Find(IReadOnlyList<Assembly> assemblies, string fullyQualifiedName)
    {
        foreach (Assembly assembly in assemblies)
        {
            // With throwOnError false, a missing name yields null, and the first assembly in list
            // order containing the name wins.
            if (assembly.GetType(fullyQualifiedName, throwOnError: false) is { } type)
            {
                return type;
            }
        }

        return null;
    }
}
