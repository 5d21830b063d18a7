/*
 * Resolves the namespace a plugin's generated code goes in, maps each model to its namespace, and
 * lists the assemblies the shared code, the client and the server each use.
 */
#nullable enable

using Torridor.Data.Model;

namespace Torridor.Data.CodeGen;

internal static class PluginApi
{
    /// <summary>
    /// An empty or null generated namespace falls back to the plugin key: ("Maps", "") gives
    /// "Maps".
    /// </summary>
    public static string NamespaceOf(string pluginKey, string? generatedNamespace) =>
        generatedNamespace is { Length: > 0 } generated ? generated : pluginKey;

    public static Func<Model.Model, string> NamespaceLookup(IEnumerable<(string ModelKey, string Namespace)> plugins)
    {
        // A later plugin with the same model key replaces an earlier one, including the preset
        // BaseModel entry; keys compare ordinally.
        var byModelKey = new Dictionary<string, string>(StringComparer.Ordinal) { ["BaseModel"] = "Torridor.BaseModel.Entities" };
        foreach (var (modelKey, ns) in plugins)
            byModelKey[modelKey] = ns;
        return model => byModelKey.GetValueOrDefault(model.Key);
    }

    public static readonly string[] SharedAssemblies =
        {
            "Torridor.Diagnostics",
            "Torridor.Data",
            "Torridor.BaseModel",
            "MessagePack",
            "SerializerFoundation",
            "LightningDB"
        };

    public static readonly string[] ClientAssemblies = { "Torridor.Ui", "Torridor.BaseModel.Ui", "RalnoNia" };

    public static readonly string[] ServerAssemblies = { "Bogus" };
}
