using Torridor.Core;
using Torridor.Data.Querying;

namespace Torridor.Client.ProjectLifetime;

/// <summary>
/// Tracks live queries by cache key and by subscription id; both maps always hold the same entries,
/// added and removed together.
/// </summary>
internal sealed class LiveQueries
{
    private ProjectSync sm;
    private long _sweptAt;
    private readonly Dictionary<string, Entry> _byKey = new Dictionary<string, Entry>();
    private readonly Dictionary<Guid, Entry> _byId = new Dictionary<Guid, Entry>();
    private int _version;

    public LiveQueries(ProjectSync sync)
    {
        this.sm = sync;
        _sweptAt = Torridor.Ui.Host.ClientData.Time.GetTimestamp();
    }

    // Synchronous: installs this query if the view is new, hands back the current result.
    public (ObjectQueryResult Result, int Version) Use(ObjectQuery query, string key)
    {
        if (!_byKey.TryGetValue(key, out Entry? entry))
        {
            entry = Add(query.Clone(), key, pinned: false);
            // The entry is returned immediately with an empty result; the server result arrives
            // later through Apply.
            sm.Context.RunAsync(() => SubscribeAsync(entry));
        }
        // Stamped with the clock, so a query used in a pass survives that pass's sweep however long
        // the app sat idle before it, while one unused for over 5 seconds is dropped.
        entry.LastUsed = Torridor.Ui.Host.ClientData.Time.GetTimestamp();
        return (entry.Result, entry.Version);
    }

    /// <summary>
    /// Pinned queries are never swept and are keyed by their encoded form.
    /// </summary>
    public void Pin(ObjectQuery query)
    {
        Add(query, query.Encode(), pinned: true);
    }

    public Torridor.Core.LiveQuery[] All() =>
        _byId.Values.Select(entry => new Torridor.Core.LiveQuery { Id = entry.Id, Query = entry.Query })
            .ToArray();

    public void Apply(LiveQueryResult result)
    {
        // Results older than the entry's current commit are ignored, so a late reply cannot
        // overwrite newer data; equal commits still apply.
        if (_byId.TryGetValue(result.Id, out Entry? entry) && !(result.At < entry.At))
        {
            Set(entry, result.Result, result.At);
        }
    }

    public void ApplyOpened(LiveQueryResult[] results)
    {
        foreach (LiveQueryResult result in results)
        {
            // Unlike Apply, no commit check here: results from opening replace whatever the entry
            // holds.
            if (_byId.TryGetValue(result.Id, out Entry? entry))
            {
                Set(entry, result.Result, result.At);
            }
        }
    }

    private async Task SubscribeAsync(Entry entry)
    {
        try
        {
            LiveQueryResult result = await sm.ServerProcedures.Subscribe(new Torridor.Core.LiveQuery { Id = entry.Id, Query = entry.Query });
            Apply(result);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Torridor.Diagnostics.Logging.LogException(ex);
            // Keeps the old commit so any later server result still passes the ordering check in
            // Apply.
            Set(entry, new ObjectQueryResult { Error = ex.Message }, entry.At);
        }
    }

    private void Set(Entry entry, ObjectQueryResult result, Torridor.Data.DatabaseLayer.CommitId at)
    {
        entry.Result = result;
        entry.At = at;
        // A single counter shared by all entries, so callers can compare versions to detect any
        // change.
        entry.Version = ++this._version;
        // A view draws its header before it takes the answer up, and a frame whose rows read as
        // before asks for no other, so one more frame is asked for after the one that takes it up.
        Torridor.Client.AppLifetime.Ui.GuiRoot.ManagedGui?.RunAfterFrame(() => { });
    }

    public void Sweep()
    {
        var clock = Torridor.Ui.Host.ClientData.Time;
        _sweptAt = clock.GetTimestamp();
        List<Entry>? stale = null;
        foreach (var entry in _byId.Values)
        {
            if (!entry.Pinned && clock.GetElapsedTime(entry.LastUsed, _sweptAt) > TimeSpan.FromSeconds(5))
            {
                (stale ??= new List<Entry>()).Add(entry);
            }
        }
        if (stale is null)
        {
            return;
        }
        // Removal happens after the scan because the dictionary cannot be modified while it is
        // enumerated.
        foreach (Entry entry in stale)
        {
            _byId.Remove(entry.Id);
            _byKey.Remove(entry.Key);
            // Copies the id so the queued unsubscribe does not capture the loop entry.
            Guid id = entry.Id;
            sm.Context.RunAsync(() => sm.ServerProcedures.Unsubscribe(id));
        }
    }

    private Entry Add(ObjectQuery query, string key, bool pinned)
    {
        var entry = new Entry(Guid.NewGuid(), query, key, pinned);
        _byKey[key] = entry;
        _byId[entry.Id] = entry;
        return entry;
    }

    private sealed class Entry(Guid id, ObjectQuery query, string key, bool pinned)
    {
        public readonly Guid Id = id;
        public readonly ObjectQuery Query = query;
        public readonly string Key = key;
        public readonly bool Pinned = pinned;
        public long LastUsed;
        public ObjectQueryResult Result;
        public Torridor.Data.DatabaseLayer.CommitId At;
        public int Version;
    }
}
