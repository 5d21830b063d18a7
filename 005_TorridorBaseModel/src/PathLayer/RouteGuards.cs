namespace Torridor.BaseModel.PathLayer;

/// <summary>The conditions the base model's routes are guarded by, and the reasons given when one does not hold.</summary>
public static class RouteGuards
{
    public const string HasSignedIn = nameof(HasSignedIn);
    public const string HasProjectConnection = nameof(HasProjectConnection);
    public const string IsDebugBuild = nameof(IsDebugBuild);
    public const string HasUiState = nameof(HasUiState);

    public const string NeedsSignInReason = "This page needs a signed-in account.";
    public const string NeedsConnectionReason = "This page needs a connection to the project.";
    public const string NeedsDebugBuildReason = "This page is only in debug builds.";
    public const string NeedsUiStateReason = "This page needs the project's open tabs.";
}
