namespace Torridor.Client.AppLifetime;

internal sealed class HistoryList : IHistoryEntries
{
    private readonly List<NavigationLocation> _locations = new();
    private int _current = -1;
    private int _lastMove;
    private NavigationLocation? _arrival;

    public bool CanGoBack => _current > 0;
    public bool CanGoForward => _current < _locations.Count - 1;

    public void Push(NavigationLocation location, string address)
    {
        // Pushing after moving back drops every forward entry, as a browser does; with _current at
        // -1 the range is the whole list.
        _locations.RemoveRange(_current + 1, _locations.Count - (_current + 1));
        _locations.Add(location);
        _current = _locations.Count - 1;
    }

    public void Replace(NavigationLocation location, string address)
    {
        // Replacing with nothing recorded yet has no entry to overwrite, so it adds the first one.
        if (_current < 0)
        {
            Push(location, address);
            return;
        }
        _locations[_current] = location;
    }

    public void Back() => Move(-1);
    public void Forward() => Move(1);
    /// <summary>
    /// Reverses the last successful move, e.g. after Back, Return goes forward one; a no-op before
    /// any move.
    /// </summary>
    public void Return() => Move(-_lastMove);

    public NavigationLocation? TakeArrival()
    {
        var arrival = _arrival;
        _arrival = null;
        return arrival;
    }

    private void Move(int delta)
    {
        var next = _current + delta;
        // Out-of-range moves are ignored, so _current, _lastMove and the pending arrival stay as
        // they were.
        if (delta == 0 || next < 0 || next >= _locations.Count) return;
        _current = next;
        _lastMove = delta;
        // Held until TakeArrival so the caller applies the view exactly once.
        _arrival = _locations[next];
    }
}
