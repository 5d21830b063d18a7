using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Host;

namespace Torridor.Ui.ObjectViews;

/// <summary>What a row of an <see cref="ObjectSet"/> stands for.</summary>
internal enum ObjectSetRowKind
{
    Object,

    /// <summary>The header of one group of the result; the row's Index is the group's in Groups.</summary>
    Group,

    // The name the grid gives the same rows.
    GroupHeader = Group,
}

/// <summary>One visible row of an <see cref="ObjectSet"/>.</summary>
internal struct ObjectSetRow
{
    public ObjectSetRowKind Kind;

    /// <summary>The row's object; Guid.Empty for a group header.</summary>
    public Guid ObjId;

    /// <summary>The tree parent the row is listed under; Guid.Empty for a row at the top of the result.</summary>
    public Guid ParentObjId;

    /// <summary>Group levels and tree levels above the row.</summary>
    public int Depth;

    /// <summary>For a group header, the group's index in <see cref="ObjectSet.Groups"/>.</summary>
    public int Index;

    public bool Expanded;
    public bool HasChildren;

    /// <summary>The tree entry points at an object that can't be read.</summary>
    public bool Unreadable;
}

/// <summary>What a tree entry is, as the owner of a tree tells it.</summary>
internal enum TreeEntryKind
{
    /// <summary>Unfolds into its children through the tree's references.</summary>
    Folder,

    /// <summary>Never unfolds.</summary>
    Leaf,

    /// <summary>Points at an object that is gone or can't be read: neither unfolded nor shown unless hidden rows are.</summary>
    SoftCycle,
}

/// <summary>Tells an <see cref="ObjectSet"/> over a tree which entries unfold.</summary>
internal interface ITreeAccess
{
    TreeEntryKind Kind(DbSession session, Guid objId);
}

/// <summary>
/// The rows a view shows of a query. The ids, groups and error come from the live query the host keeps
/// for the query's key, which the server answers and updates; a query over reference lists only is
/// evaluated on the session, whose pending links then show at once, and so is every query when no host
/// is installed. The rows lay the result out: each group's header followed, while it is expanded, by
/// its members, and with a tree each expanded object followed by its children, read from the session.
/// </summary>
internal sealed class ObjectSet
{
    private ObjectQuery? _query;
    private string? _key;

    private ObjectQueryResult? _result;
    private int _resultVersion = -1;
    private string? _resultKey;

    // The local evaluation, redone when the key or the session's data changes.
    private ObjectQueryResult? _local;
    private string? _localKey;
    private int _localDataVersion = -1;
    private int _localCount;

    // What the rows were built from; any change rebuilds them on the next Update.
    private bool _dirty = true;
    private int _builtVersion = -1;
    private bool _builtShowHidden;

    private readonly HashSet<Guid> _expanded = [];
    private readonly HashSet<string> _collapsedGroups = [];
    private string[] _groupKeys = [];
    private readonly List<ObjectSetRow> _rows = [];
    private readonly Dictionary<Guid, int> _indexOf = [];
    private readonly Dictionary<Guid, Guid[]> _children = [];
    private readonly HashSet<Guid> _path = [];

    public ObjectSet()
    {
    }

    public ObjectSet(ObjectQuery query) => SetQuery(query);

    /// <summary>Decides which tree entries unfold; without it every entry does.</summary>
    public ITreeAccess? Access;

    /// <summary>Lists the rows that point at unreadable objects as well.</summary>
    public bool ShowHidden;

    /// <summary>The query the set lists; callers edit it in place and then call <see cref="QueryMightHaveChanged"/>.</summary>
    public ObjectQuery? Query => _query;

    /// <summary>The query's encoding. The same string instance stays while the encoding is unchanged.</summary>
    public string? QueryKey => _key;

    /// <summary>The query the shown result answers, or null before the first result.</summary>
    public ObjectQuery? ResultQuery { get; private set; }

    /// <summary>No result for the current query yet; the previous one is still shown.</summary>
    public bool IsLoading { get; private set; }

    public string? Error => _result?.Error;

    /// <summary>The result's ids: the top level of a tree, the members of every group in group order.</summary>
    public Guid[] Ids => _result?.Ids ?? [];

    public ObjectQueryGroup[] Groups => _result?.Groups ?? [];

    public TreeDefinition? Tree { get; private set; }

    public bool IsTree => Tree is not null;

    public int VisibleCount => _rows.Count;

    public ObjectSetRow RowAt(int index) => _rows[index];

    /// <summary>The first visible row of the object, or -1.</summary>
    public int VisibleIndexOf(Guid objId) => _indexOf.TryGetValue(objId, out var index) ? index : -1;

    /// <summary>The next object row from <paramref name="start"/> in <paramref name="direction"/>, skipping group headers; -1 when there is none.</summary>
    public int NextObjectRow(int start, int direction)
    {
        for (var i = start + direction; i >= 0 && i < _rows.Count; i += direction)
        {
            if (_rows[i].Kind == ObjectSetRowKind.Object)
                return i;
        }

        return -1;
    }

    /// <summary>The listed children of an expanded tree row, in their order.</summary>
    public Guid[] ChildrenOf(Guid objId) => _children.TryGetValue(objId, out var children) ? children : [];

    public void SetQuery(ObjectQuery query)
    {
        _query = query;
        QueryMightHaveChanged();
    }

    public void QueryMightHaveChanged()
    {
        var key = _query?.Encode();
        // The old instance is kept for an equal encoding, so callers comparing the key by
        // reference see no change.
        if (key != _key)
        {
            _key = key;
            _dirty = true;
        }
    }

    public void SetObjectExpanded(Guid objId, bool expanded)
    {
        if (expanded ? _expanded.Add(objId) : _expanded.Remove(objId))
            _dirty = true;
    }

    public void ToggleObject(Guid objId) => SetObjectExpanded(objId, !_expanded.Contains(objId));

    /// <summary>Folds or unfolds the group at <paramref name="groupIndex"/> in <see cref="Groups"/>.</summary>
    public void Toggle(int groupIndex)
    {
        var key = _groupKeys[groupIndex];
        if (!_collapsedGroups.Remove(key))
            _collapsedGroups.Add(key);
        _dirty = true;
    }

    public int GroupCount(int groupIndex) => Groups[groupIndex].Count;

    /// <summary>The text a group is shown with; <paramref name="redacted"/> when it is an object the user may not see.</summary>
    public string GroupLabel(DbSession session, int groupIndex, out bool redacted)
    {
        redacted = false;
        var group = Groups[groupIndex];
        var query = ResultQuery!;
        var model = session.ModelCollection;
        if (group.Kind == ObjectQueryGroupKind.Source)
        {
            return query.Sources[group.Index] switch
            {
                AssocSource { FieldId: var fieldId } when model.TryGetById<ReferenceField>(fieldId, out var field) =>
                    field.Label,
                var source => ListedEntity(model, new ObjectQuery { Sources = [source] }).Label,
            };
        }

        if (group.Kind == ObjectQueryGroupKind.Other)
            return UiText.Other;

        // With several sources the source headers take depth 0, so the levels start one deeper.
        var level = query.Groups[query.Sources.Length > 1 ? group.Depth - 1 : group.Depth];
        if (group.Kind == ObjectQueryGroupKind.Bucket)
            return level.Buckets[group.Index].Label;
        if (group.Key.Length == 0)
            return UiText.None;
        if (model.TryGetById<FieldDefinition>(level.FieldId, out var valueField))
        {
            return ClientInstance.Current.Host is { } host
                ? host.Widgets.FieldTypeUi(valueField.FieldType).DisplayText(valueField, group.Key)
                : valueField.FieldTypeInstance.ConvertToString(group.Key);
        }

        // A reference groups by the object it points at.
        var target = session.LookupObj<RootEntity>(new Guid(group.Key));
        redacted = target.Presence == ObjPresence.NoAccess;
        return target.Presence == ObjPresence.Found
            ? target.Value!.DisplayName
            : ObjPresenceText.AbsentText(target.Presence);
    }

    /// <summary>The owner and reference of a query over one reference list.</summary>
    public bool TryGetReference(ModelCollection model, out Guid ownerId, out ReferenceField field)
    {
        if (_query?.Sources is [AssocSource source] && model.TryGetById(source.FieldId, out field!))
        {
            ownerId = source.OwnerId;
            return true;
        }

        ownerId = Guid.Empty;
        field = null!;
        return false;
    }

    /// <summary>
    /// The entity a query lists: its one type, or the far end of its one reference list; any other query
    /// lists root entities.
    /// </summary>
    public static EntityDefinition ListedEntity(ModelCollection model, ObjectQuery? query)
    {
        switch (query?.Sources)
        {
            case [TypeSource { TypId: var typId }] when model.TryGetById<EntityDefinition>(typId, out var entity):
                return entity;
            case [AssocSource { FieldId: var fieldId }] when model.TryGetById<ReferenceField>(fieldId, out var field):
                return field.OtherEntity;
            default:
                return model.GetById<EntityDefinition>(RootEntity.TypId);
        }
    }

    /// <summary>Takes up the query's current result and rebuilds the rows when it, the session's data or the folding changed.</summary>
    public void Update(DbSession session)
    {
        if (_query is null)
        {
            _result = null;
            ResultQuery = null;
            IsLoading = false;
            Tree = null;
            _rows.Clear();
            _indexOf.Clear();
            return;
        }

        var (result, version) = Evaluate(session);
        if (result is not null && (!ReferenceEquals(result, _result) || version != _resultVersion))
        {
            if (_resultKey != _key)
            {
                _resultKey = _key;
                ResultQuery = _query.Clone();
            }

            _result = result;
            _resultVersion = version;
            _dirty = true;
        }

        IsLoading = result is null || _resultKey != _key;
        if (_dirty || _builtVersion != session.Version || _builtShowHidden != ShowHidden)
            Rebuild(session);
    }

    private (ObjectQueryResult? Result, int Version) Evaluate(DbSession session)
    {
        if (ClientInstance.Current.Host is { } host && !OverReferenceLists(_query!))
            return host.LiveQuery(_query!, _key!);

        if (_localKey != _key || _localDataVersion != session.Version)
        {
            _localKey = _key;
            _localDataVersion = session.Version;
            // Reading an owner that isn't here yet asks for it; its arrival changes the version.
            _local = _query!.Sources.Any(source => source is AssocSource { OwnerId: var owner } &&
                                                   session.LookupObj<RootEntity>(owner).Presence == ObjPresence.Loading)
                ? null
                : ObjectQueryExecutor.Execute(session, _query!);
            _localCount++;
        }

        return (_local, _localCount);
    }

    private static bool OverReferenceLists(ObjectQuery query) =>
        query.Sources.Length > 0 && query.Sources.All(source => source is AssocSource);

    private void Rebuild(DbSession session)
    {
        _dirty = false;
        _builtVersion = session.Version;
        _builtShowHidden = ShowHidden;
        _rows.Clear();
        _indexOf.Clear();
        _children.Clear();
        Tree = ResultQuery?.TreeId is { } treeId &&
               session.ModelCollection.TryGetById<TreeDefinition>(treeId, out var tree)
            ? tree
            : null;

        var ids = Ids;
        var groups = Groups;
        _groupKeys = new string[groups.Length];
        // The groups come outermost first, each followed by its subgroups; the stack holds the open
        // ones with the end of their members, whether their members show, and their folding key.
        var open = new List<(int End, bool Visible, string Key)>();
        var next = 0;
        for (var i = 0; i < groups.Length; i++)
        {
            var group = groups[i];
            while (open.Count > group.Depth)
            {
                AddObjects(session, ids, ref next, open[^1].End, open);
                open.RemoveAt(open.Count - 1);
            }

            AddObjects(session, ids, ref next, group.Start, open);
            var shown = open.Count == 0 || open[^1].Visible;
            // Keyed by the path of groups, so folding one group folds no equal one elsewhere.
            var key = $"{(open.Count == 0 ? "" : open[^1].Key)}/{group.Kind}:{group.Index}:{Convert.ToBase64String(group.Key ?? [])}";
            _groupKeys[i] = key;
            var expanded = !_collapsedGroups.Contains(key);
            if (shown)
            {
                _rows.Add(new ObjectSetRow
                {
                    Kind = ObjectSetRowKind.Group,
                    Index = i,
                    Depth = group.Depth,
                    Expanded = expanded,
                    HasChildren = group.Count > 0,
                });
            }

            open.Add((group.Start + group.Count, shown && expanded, key));
        }

        while (open.Count > 0)
        {
            AddObjects(session, ids, ref next, open[^1].End, open);
            open.RemoveAt(open.Count - 1);
        }

        AddObjects(session, ids, ref next, ids.Length, open);
    }

    private void AddObjects(DbSession session, Guid[] ids, ref int next, int end,
        List<(int End, bool Visible, string Key)> open)
    {
        var shown = open.Count == 0 || open[^1].Visible;
        for (; next < end && next < ids.Length; next++)
        {
            if (shown)
                AddObject(session, ids[next], Guid.Empty, open.Count);
        }
    }

    private void AddObject(DbSession session, Guid objId, Guid parent, int depth)
    {
        var kind = Access?.Kind(session, objId) ?? TreeEntryKind.Folder;
        var unreadable = kind == TreeEntryKind.SoftCycle;
        if (unreadable && !ShowHidden)
            return;

        // An object already open above this row is listed again but not unfolded, so a cycle ends.
        var unfolds = Tree is not null && kind == TreeEntryKind.Folder && !_path.Contains(objId);
        var expanded = unfolds && _expanded.Contains(objId);
        var hasChildren = unfolds && ObjectQueryExecutor.HasChildren(session, Tree!, objId);
        _indexOf.TryAdd(objId, _rows.Count);
        _rows.Add(new ObjectSetRow
        {
            Kind = ObjectSetRowKind.Object,
            ObjId = objId,
            ParentObjId = parent,
            Depth = depth,
            Expanded = expanded,
            HasChildren = hasChildren,
            Unreadable = unreadable,
        });
        if (!expanded || !hasChildren)
            return;

        Guid[] children;
        using (var scope = session.Arena.Scope())
            children = ObjectQueryExecutor.ChildrenOf(session, Tree!, objId, ResultQuery!.Sorts, scope.Arena);
        _children[objId] = children;
        _path.Add(objId);
        foreach (var child in children)
            AddObject(session, child, objId, depth + 1);
        _path.Remove(objId);
    }
}
