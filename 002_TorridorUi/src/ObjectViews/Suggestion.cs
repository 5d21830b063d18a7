namespace Torridor.Ui.ObjectViews;

/// <summary>What the user did with the suggestions this frame.</summary>
internal enum SuggestionAction
{
    None,

    /// <summary>Picked the object in ObjId.</summary>
    Pick,

    /// <summary>Asked for a new object named by the draft.</summary>
    Create,

    /// <summary>Asked to browse every object.</summary>
    Browse,
}

internal readonly record struct Suggestion(SuggestionAction Action, Guid ObjId);
