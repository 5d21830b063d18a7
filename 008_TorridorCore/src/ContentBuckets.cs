namespace Torridor.Core;

/// <summary>The file buckets a project shares as content: the ones the desktop keeps its own copies of.</summary>
internal static class ContentBuckets {
  public const string Plugins = "plugins";
  public const string Models = "models";

  /// <summary>
  /// Exact, case-sensitive match; any other bucket name is not shared as content.
  /// </summary>
  public static bool Contains(string bucket) => bucket == Plugins || bucket == Models;
}
