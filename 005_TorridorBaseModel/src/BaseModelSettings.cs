using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel;

/// <summary>
/// The settings the platform declares: the new-tab link is global configuration; the
/// pins and column layouts are model settings.</summary>
public static class BaseModelSettings
{
    /// <summary>
    /// What a new tab opens: "search" or "detail/(GUID)"; unset opens the browser's
    /// plain new tab page.
    /// </summary>
    public static readonly SettingKey<string> NewTabUri =
        new("BaseModel::NewTabUri", SettingScope.Global,
            "The link a new tab opens (\"search\", \"detail/<id>\"); unset opens the plain new tab page.");

    /// <summary>Command keys pinned to the header of an object's page.</summary>
    public static readonly SettingKey<string[]> ObjectHeaderPins =
        new("BaseModel::Pins.ObjHeader", SettingScope.Model,
            "Command keys pinned to the header of an object's page.");

    /// <summary>Command keys pinned to the rows of object lists.</summary>
    public static readonly SettingKey<string[]> ListPins =
        new("BaseModel::Pins.List", SettingScope.Model,
            "Command keys pinned to the rows of object lists.");

    /// <summary>
    /// The columns of object lists of one type, keyed by the type's id after the prefix:
    /// each column's field id and width weight.
    /// </summary>
    public static readonly SettingKey<ObjectListState> ObjectListColumns =
        new("BaseModel::ObjectListColumns.", SettingScope.Model,
            "The columns of object lists of one type, keyed by the type's id after the "
            + "prefix: each column's field id and width weight.", prefix: true);
}

/// <summary>The persisted columns of object lists of one type.</summary>
public sealed record ObjectListState(ObjectListColumn[] Columns);

/// <summary>A plugin that declares the built-in <see cref="BaseModelSettings"/>.</summary>
internal sealed class BaseModelSettingDeclarations : ISharedPlugin
{
    /// <summary>
    /// Only settings registered here can be read or written through the settings system.
    /// </summary>
    public void Configure(SharedConfigureContext ctx)
    {
        ctx.RegisterSetting(BaseModelSettings.NewTabUri);
        ctx.RegisterSetting(BaseModelSettings.ObjectHeaderPins);
        ctx.RegisterSetting(BaseModelSettings.ListPins);
        ctx.RegisterSetting(BaseModelSettings.ObjectListColumns);
    }
}
