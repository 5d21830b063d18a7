using System.Runtime.CompilerServices;
using System.Threading;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;

namespace Torridor.Client.ProjectLifetime;

/// <summary>
/// The user's settings of a project, as the plugins see them.
/// <br/>
/// The data it reads lives in a live query held by the project sync, and the value stamp
/// is derived from the session version and that holding's version.
/// <br/>
/// Non thread safe. Entries are distinguished by key and author: each entry carries the author
/// in the DB, so mine and shared lookups query precisely.
/// </summary>
internal sealed class SettingsManager : ISettingStore
{
    /// <summary>
    /// Counts the stores made in this process, so each instance takes a distinct value for the
    /// upper half of its stamp.
    /// </summary>
    private static int stores;

    private readonly ProjectSync _sync;
    private readonly Query _query;
    private readonly long _store;
    private readonly string _queryKey;
    private readonly Dictionary<string, List<Setting>> _byKey;

    private int _readVersion;



    /// <summary>
    /// The query of this user's own setting entries.
    /// </summary>
    public static readonly Query Mine =
        Query.OfType(Setting.TypId).Where(Criterion.Linked(Setting.Fields.User, Criterion.IsCurrentUser()));

    /// <summary>
    /// The query of this user's own setting entries and of shared entries, which have no user.
    /// </summary>
    public static readonly Query MineOrShared =
        Query.OfType(Setting.TypId).Where(Criterion.Or([
            Criterion.Linked(Setting.Fields.User, Criterion.IsCurrentUser()),
            Criterion.HasNoLink(Setting.Fields.User),
        ]));



    public SettingsManager(ProjectSync sync, Query query)
    {
        _sync = sync;
        _query = query;
        // The counter goes into the high 32 bits; for example the second store gets 2 << 32,
        // leaving the low half to the version sum.
        _store = (long)Interlocked.Increment(ref stores) << 32;
        // The encoded query is computed once and reused as the live query key on every access.
        _queryKey = _query.Value.Encode();
        _byKey = [];
        // -1 matches no version from the held query, so the first Find rebuilds the cache.
        _readVersion = -1;
    }



    private (ObjectQueryResult? result, int newVersion) Held => _sync.LiveQueries.Use(_query.Value, _queryKey);



    /// <summary>
    /// Whether the held query has a result to read from.
    /// </summary>
    public bool IsOpen => Held.result is not null;

    /// <summary>
    /// The version sum is cast to uint, so it fills only the low 32 bits and cannot spread into the
    /// store bits.
    /// </summary>
    public long Stamp => _store | (uint)(_sync.Session.Version + Held.newVersion);



    public string? Get(string key, bool mine)
    {
        // A stored empty JSON string reads the same as a missing entry.
        if (Find(key, mine) is { JsonData: { Length: > 0 } value })
        {
            return value;
        }
        return null;
    }

    public void Set(string key, bool mine, string? json)
    {
        var session = _sync.Session;

        if (Find(key, mine) is { } found)
        {
            if (json is null)
            {
                // The entry leaves the cache before the delete, so a later Find before the next
                // rebuild does not return it.
                _byKey[key].Remove(found);
                session.DeleteObj(found.ObjId);
                return;
            }
            found.JsonData = json;
            return;
        }
        if (json is null)
        {
            return;
        }
        var user = mine ? session.GetObjFromGuid<User>(_sync.UserId) : null;
        // A personal setting is skipped when the current user is not in the session.
        if (mine && user is not { } author)
        {
            return;
        }
        var entry = new Setting(session) { Key = key, JsonData = json };
        if (user is { } editor)
        {
            entry.User = editor;
        }
        Add(entry);
    }



    /// <summary>
    /// The setting of the given key and author from the project, or null if there is none.
    /// </summary>
    private Setting? Find(string key, bool mine)
    {
        var (result, newVersion) = Held;
        // The cache rebuilds only when the held version moves and a result exists; otherwise the
        // previous cache is read.
        if (newVersion != _readVersion && result is not null)
        {
            _readVersion = newVersion;

            // rebuild from the latest query result, dropping deletions
            var session = _sync.Session;
            foreach (var list in _byKey.Values)
            {
                list.RemoveAll(x => session.GetObjFromGuid<Setting>(x.ObjId) is null);
            }
            foreach (var id in result.Ids)
            {
                var obj = session.GetObjFromGuid<Setting>(id);
                // An id already cached under any key is skipped, so an entry is never added twice.
                if (obj is { } setting && _byKey.Values.Any(x => x.Exists(y => y.ObjId == id)) is false)
                {
                    Add(setting);
                }
            }
        }
        if (!_byKey.TryGetValue(key, out var entries))
        {
            return null;
        }
        foreach (var entry in entries)
        {
            // Personal lookups match the current user id; shared lookups match entries that have
            // no user.
            if (mine ? entry.User?.ObjId == _sync.UserId : entry.User is null)
            {
                return entry;
            }
        }
        return null;
    }

    private void Add(Setting setting)
    {
        if (_byKey.TryGetValue(setting.Key, out var list) is false)
        {
            _byKey[setting.Key] = list = [];
        }
        list.Add(setting);
    }
}
