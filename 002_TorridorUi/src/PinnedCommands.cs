using Torridor.Data.PluginInterfaces;
using Torridor.Ui.Host;

namespace Torridor.Ui;

/// <summary>
/// Pinned-command lists, each stored as a client setting under a <see cref="SettingKey{T}"/> that holds
/// the pinned commands' <c>Key</c>s in order.
/// </summary>
public static class PinnedCommands
{
    /// <summary>The pinned command <c>Key</c>s, in order.</summary>
    public static string[] Get(SettingKey<string[]> pins) {
        // A setting that isn't stored reads as an empty list.
        return ClientData.GetSetting(pins) ?? [];
    }

    /// <summary>Whether the command <c>Key</c> is pinned.</summary>
    public static bool IsPinned(SettingKey<string[]> pins, string commandKey) {
        return Array.IndexOf(Get(pins), commandKey) >= 0;
    }

    /// <summary>Toggles the command with the command <c>Key</c> <paramref name="commandKey"/> in or out of the pins.</summary>
    public static void Toggle(SettingKey<string[]> pins, string commandKey) {
        string[] pinned = Get(pins);
        // Adding appends to the end, keeping existing order; removing drops every copy of the key.
        string[] updated = Array.IndexOf(pinned, commandKey) < 0
            ? [..pinned, commandKey]
            : pinned.Where(x => x != commandKey).ToArray();
        ClientData.SetSetting(pins, updated);
    }
}
