namespace Torridor.BaseModel;

/// <summary>
/// The built-in rule instances, with stable ids.
/// </summary>
internal static class BuiltInRules
{
    /// <summary>Access to all objects.</summary>
    public static readonly Guid AllObjects =
        new("6f1b2c3d-8e4a-4b5c-9d6e-7f8a9b0c1d2e");

    /// <summary>Creating instances.</summary>
    public static readonly Guid CreateAll =
        new("a2c4e6f8-1b3d-4f5a-8c7e-9d0b2a4c6e8f");

    /// <summary>Writing one's own favorites.</summary>
    public static readonly Guid OwnFavorites =
        new("dadc6e8e-3565-448b-a2dd-14863720fa4c");

    /// <summary>Creating favorites.</summary>
    public static readonly Guid CreateFavorites =
        new("6baf1836-e392-46c7-8978-0dd87e4917b4");

    /// <summary>Writing one's own user object.</summary>
    public static readonly Guid OwnAccount =
        new("ea8a061c-9f8f-4bb4-abc2-9f15273d5983");

    /// <summary>Writing fields.</summary>
    public static readonly Guid AllFields =
        new("12a300b6-0a11-41e5-a86f-7f4434392732");

    /// <summary>Writing one's own settings.</summary>
    public static readonly Guid OwnSettings =
        new("f12632b5-950f-4421-8d6d-ce4627a8f70c");

    /// <summary>Executing commands.</summary>
    public static readonly Guid AllCommands =
        new("da32a17d-cb01-4680-b7bf-8e03fd2282aa");

    /// <summary>Executing the restricted model command
    /// (<see cref="BaseModelCommands.EditModel"/>).</summary>
    public static readonly Guid EditModel =
        new("6bd60cea-acce-497f-98d3-10fd9bf36465");

    /// <summary>Managing members (<see cref="BaseModelCommands.ManageMembers"/>).</summary>
    public static readonly Guid ManageMembers =
        new("32316880-439d-465d-bb9a-de2fbbaff20b");

    /// <summary>Downloading backups (<see cref="BaseModelCommands.DownloadBackup"/>).</summary>
    public static readonly Guid DownloadBackup =
        new("9327a2fb-e892-41b7-af3f-aa2c3269d19f");

    /// <summary>Viewing history (<see cref="BaseModelCommands.ViewHistory"/>).</summary>
    public static readonly Guid ViewHistory =
        new("b3cfc4e5-0964-4e2b-b30f-4dd466d0ab9c");

    /// <summary>Creating users.</summary>
    public static readonly Guid CreateUsers =
        new("273d6525-82a4-4c67-8f95-7565c222b03a");

    /// <summary>Creating projects.</summary>
    public static readonly Guid CreateProjects =
        new("9a3bc948-4ef3-4e59-8d45-b643708212ef");

    /// <summary>Managing roles and access (<see cref="BaseModelCommands.ManageAccess"/>).</summary>
    public static readonly Guid ManageAccess =
        new("1e7dfdf6-aec8-4cba-bda7-f1abcc208923");

    /// <summary>Managing users.</summary>
    public static readonly Guid ManageUsers =
        new("6cb7d748-6743-4579-a612-666f04da19c5");
}
