namespace Torridor.Client.AppLifetime;

/// <summary>
/// Where back and forward go: the host's own history where it has one, else a plain list (HistoryList).
/// </summary>
internal interface IHistoryEntries
{
    bool CanGoBack { get; }
    bool CanGoForward { get; }
    /// <summary>Records a new location after the current one, dropping those ahead of it.</summary>
    void Push(NavigationLocation location, string address);
    /// <summary>Overwrites the current location.</summary>
    void Replace(NavigationLocation location, string address);
    void Back();
    void Forward();
    /// <summary>Undoes the last move.</summary>
    void Return();
    /// <summary>The location the last move arrived at, once; null when none is pending.</summary>
    NavigationLocation? TakeArrival();
}
