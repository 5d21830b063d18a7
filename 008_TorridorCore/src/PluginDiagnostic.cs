namespace Torridor.Core;

/// <summary>A problem with a plugin, found before anything of it loaded.</summary>
public struct PluginDiagnostic {
  /// <summary>The plugin it is about, or empty if the problem concerns the whole set.</summary>
  public string PluginKey;
  public PluginDiagnosticSeverity Severity;

  /// <summary>A category, so the same problem reads the same however it is reported. Empty when there is none yet.</summary>
  public string Code;
  public string Message;

  /// <summary>Where the problem was found, when it was found somewhere.</summary>
  public string FilePath;
  public int Line, Character;

  public static PluginDiagnostic Error(string pluginKey, string message) =>
    Of(PluginDiagnosticSeverity.Error, pluginKey, message);

  public static PluginDiagnostic Info(string pluginKey, string message) =>
    Of(PluginDiagnosticSeverity.Info, pluginKey, message);

  /// <summary>
  /// String fields are set to empty rather than left null, so ToString and consumers never see
  /// null.
  /// </summary>
  static PluginDiagnostic Of(PluginDiagnosticSeverity severity, string pluginKey, string message) => new() {
    PluginKey = pluginKey, Severity = severity, Code = "", Message = message,
    FilePath = "", Line = 0, Character = 0,
  };

  /// <summary>
  /// Line and character are only shown when a file path is set, e.g. "p: Model.json(3,5): Error :
  /// msg".
  /// </summary>
  public override string ToString() => string.IsNullOrEmpty(FilePath)
    ? $"{PluginKey}: {Severity} {Code}: {Message}"
    : $"{PluginKey}: {FilePath}({Line},{Character}): {Severity} {Code}: {Message}";
}
