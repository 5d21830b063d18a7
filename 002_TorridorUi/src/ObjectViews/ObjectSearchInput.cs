namespace Torridor.Ui.ObjectViews;

/// <summary>The keys the search box took this frame, for the list under it.</summary>
internal struct ObjectSearchInput
{
    /// <summary>Enter was pressed in the box.</summary>
    public bool Activate;

    /// <summary>-1 or 1 when Up or Down moved the selection, otherwise 0.</summary>
    public int Move;
}
