namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// The scopes a setting is stored in.
/// </summary>
public enum SettingScope
{
    /// <summary>
    /// The scopes differ in who shares a value; ProjectUser is per person within one project.
    /// </summary>
    User,
    Project,
    ProjectUser,
    Device,

    // Other names callers give the same values.
    Account = User, Global = User, Model = Project, Shared = Project, Session = User,
}
