namespace Torridor.Core;

/// <summary>
/// What a plugin project is made of, and what along with that must not become part of it.
///
/// A plugin is data: a model description, a manifest, and, when the engine is compiled, the services attached to
/// it. Everything else is tooling, and anything else still is probably a mistake: a change that will be ignored
/// is better reported than lost.
/// </summary>
internal static class PluginLayout {
  /// <summary>What the rule covers, for the message that reports breaking it.</summary>
  public const string Description =
    "Model.json, manifest.json and the folders FieldTypes, Shared, Client, Server, Text, Guides and seed";

  /// <summary>Whether a path under the plugin root stays on this computer: never distributed, never tracked.</summary>
  public static bool IsTooling(string path) =>
    path.Split('/').Any(x => x is ".torridor" or "Generated" or "bin" or "obj") ||
    path.EndsWith(".csproj", StringComparison.Ordinal) || path.EndsWith(".slnx", StringComparison.Ordinal);

  /// <summary>What kind of thing a path under the plugin root is, if it breaks the rule, and null if it is fine.</summary>
  public static string? UnknownEntry(string path) {
    // Only the first segment decides; anything deeper in an allowed folder is fine.
    int slash = path.IndexOf('/');
    // At the root only the two files are allowed, and they are compared case-sensitively.
    if (slash < 0) return path is "Model.json" or "manifest.json" ? null : path;

    string directory = path[..slash];
    // The offending folder is reported with its trailing slash, e.g. "docs/" for "docs/a.md", so
    // every file under it reports the same entry.
    return directory is "FieldTypes" or "Shared" or "Client" or "Server" or "Guides" or "Text" or "seed" ? null : path[..(slash + 1)];
  }
}
