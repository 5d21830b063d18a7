namespace Torridor.Core;

/// <summary>
/// Where each platform's native installer is published: one installer per version, no bundling and no
/// selection beyond the platform.
/// </summary>
internal static class Downloads
{
  public const string Feed = "https://downloads.vendor.example/torridor/";

  public static bool HasDesktopApp(string userAgent) => IsWindows(userAgent) || IsLinux(userAgent);

  public static string? Installer(string version, string userAgent)
  {
    // Checked before Linux, so a user agent naming both platforms gets the Windows installer.
    if (IsWindows(userAgent)) return $"{Feed}{version}/Torridor-Setup-{version}-win-x64.exe";
    if (IsLinux(userAgent)) return $"{Feed}{version}/Torridor-{version}-linux-x64.AppImage";
    // Any other platform, including Android and macOS, has no desktop installer and gets null.
    return null;
  }

  /// <summary>
  /// Ordinal and case-sensitive: a user agent spelling it "windows" does not match.
  /// </summary>
  static bool IsWindows(string userAgent) => userAgent.Contains("Windows", StringComparison.Ordinal);

  // `Android` contains `Linux`, so that has to be ruled out explicitly.
  static bool IsLinux(string userAgent) =>
    userAgent.Contains("Linux", StringComparison.Ordinal) &&
    !userAgent.Contains("Android", StringComparison.Ordinal);
}
