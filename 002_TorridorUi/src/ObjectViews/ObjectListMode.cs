namespace Torridor.Ui.ObjectViews;

/// <summary>What a click and Enter do in an <see cref="ObjectList"/>.</summary>
internal enum ObjectListMode
{
    /// <summary>Rows select and open; Enter unfolds.</summary>
    Browse,

    /// <summary>A click or Enter picks one row.</summary>
    PickOne,

    /// <summary>Rows are checked in and out of the selection.</summary>
    PickMany,

    // The names the pickers give the same modes.
    Single = PickOne,
    Multi = PickMany,
}
