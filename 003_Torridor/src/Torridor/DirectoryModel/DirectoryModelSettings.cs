using System.Collections.Generic;
using Torridor.Data.PluginInterfaces;

namespace Torridor.DirectoryModel;

public static class DirectoryModelSettings
{
    // A per-user setting: the keyboard shortcuts you set.
    public static readonly SettingKey<Dictionary<string, string[]>> Shortcuts = new(
        "Directory::Shortcuts", SettingScope.User,
        "Your keyboard shortcuts: an action or command key and the shortcuts it gets instead of its defaults (\"Ctrl+K\"); an empty list removes its shortcuts.", false);
}

// Tells the host the Directory plugin's settings exist.
internal sealed class DirectoryModelSettingDeclarations : ISharedPlugin
{
    public void Configure(SharedConfigureContext ctx)
    {
        // Without this the host does not know the shortcuts setting.
        ctx.RegisterSetting(DirectoryModelSettings.Shortcuts);
    }
}
