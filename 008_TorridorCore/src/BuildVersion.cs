/*
 * Reads the entry assembly's informational version and drops any '+' build-metadata suffix.
 */
namespace Torridor.Core;

using System.Reflection;

internal static class BuildVersion
{
    /// <summary>
    /// Empty when there is no entry assembly or attribute.
    /// </summary>
    public static readonly string Current =
        Assembly.GetEntryAssembly()
            ?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion
            .Split('+')[0]
        ?? "";
}
