using System.Runtime.InteropServices;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Predicates;

namespace Torridor.Data.Querying;

/// <summary>
/// Runs an <see cref="ObjectQuery"/>: gathers candidates per source, filters them against the
/// criterion tree, sorts them, nests them per the group levels, and limits the result.
/// </summary>
internal static class ObjectQueryExecutor
{
    public static ObjectQueryResult Execute(
        DbSession session,
        ObjectQuery query,
        int start = 0,
        int count = int.MaxValue,
        IAccess? reader = null,
        Guid? currentUser = null)
    {
        if (Prepare(session, query, out var programs) is { } error)
            return new ObjectQueryResult { Error = error };

        var ids = Evaluate(session, query, programs, out var groups, reader, currentUser ?? session.CurrentUserId);
        // A start past the end yields an empty page while TotalCount still reports every match.
        start = Math.Clamp(start, 0, ids.Length);
        // Subtraction is done in long so a large count or start cannot overflow; e.g. 10 ids,
        // start 8, count int.MaxValue gives length 2.
        var length = (int)Math.Min(count, ids.Length - (long)start);

        return new ObjectQueryResult
        {
            TotalCount = ids.Length,
            Start = start,
            Ids = ids.AsSpan(start, length).ToArray(),
            Groups = groups,
        };
    }

    /// <summary>
    /// Evaluates a query and returns all of its matching ids; throws if the query does not compile.
    /// </summary>
    public static Guid[] Evaluate(DbSession session, ObjectQuery query, IAccess? reader = null)
    {
        if (Prepare(session, query, out var programs) is { } error)
            throw new InvalidOperationException(error);

        return Evaluate(session, query, programs, out _, reader, session.CurrentUserId);
    }

    private static Guid[] Evaluate(DbSession session, ObjectQuery query, PathProgram[] programs, out ObjectQueryGroup[] groups, IAccess? reader, Guid user)
    {
        var matched = new List<Guid>();
        var found = new List<ObjectQueryGroup>();
        var separateSources = query.Sources.Length > 1;
        var tree = TreeOf(session, query);

        for (var index = 0; index < query.Sources.Length; index++)
        {
            var source = query.Sources[index];
            var link = LinkOf(session, source);
            // With a tree the readable set is taken for the tree's root entity, since that is the
            // type the candidates are searched on.
            var readableType = source is TypeSource typeSource ? reader?.Readable(tree?.RootEntity.Id ?? typeSource.TypId) : null;

            var candidates = Candidates(session, source, programs[index], tree, reader, readableType?.Ids, user);
            // When Readable gives no set for the type, access is checked object by object instead.
            if (reader is not null && readableType is null)
                candidates = candidates.Where(id => reader.Level(id) >= AccessLevel.View).ToArray();

            // With a reader, a type source never lists the service user; the slice removes only
            // its first occurrence.
            if (reader is not null && source is TypeSource && Array.IndexOf(candidates, session.DbEnvironment.ServiceUserId) is var autoIndex and >= 0)
                candidates = [.. candidates.AsSpan(0, autoIndex), .. candidates.AsSpan(autoIndex + 1)];

            var sorted = Sort(session, candidates, query.Sorts, link, reader);
            if (!separateSources)
            {
                Nest(session, query.Groups, 0, 0, sorted, link, matched, found, reader);
                continue;
            }

            var sourceIndex = found.Count;
            found.Add(new ObjectQueryGroup { Kind = ObjectQueryGroupKind.Source, Index = index, Key = [], Start = matched.Count });
            // With several sources each source becomes a depth-0 header, so the group levels start
            // at depth 1; with one source they start at depth 0.
            Nest(session, query.Groups, 0, 1, sorted, link, matched, found, reader);
            // The source header is added before its members are nested, so its count is patched in
            // place afterwards; AsSpan is used because ObjectQueryGroup is mutated through the
            // list's storage rather than through a copy.
            CollectionsMarshal.AsSpan(found)[sourceIndex].Count = matched.Count - found[sourceIndex].Start;
        }

        groups = found.ToArray();
        return matched.ToArray();
    }

    /// <summary>
    /// Checks that every source, the tree, every sort field and every group level exist, then
    /// compiles the criterion once per source against the entity it will be evaluated on.
    /// Stores the programs and returns null if everything compiled; otherwise returns the error
    /// message.
    /// </summary>
    private static string? Prepare(DbSession session, ObjectQuery query, out PathProgram[] programs)
    {
        var model = session.ModelCollection;
        programs = [];

        foreach (var source in query.Sources)
        {
            if (source is TypeSource typeSource)
            {
                if (!model.TryGetById(typeSource.TypId, out EntityDefinition? _))
                    return $"There is no entity {typeSource.TypId}.";
            }
            else if (source is AssocSource association)
            {
                if (!model.TryGetById(association.FieldId, out ReferenceField? _))
                    return $"There is no reference {association.FieldId}.";
            }
        }

        if (query.TreeId is { } treeId && !model.TryGetById(treeId, out TreeDefinition? _))
            return $"There is no tree {treeId}.";

        foreach (var sort in query.Sorts)
        {
            if (!model.TryGetById(sort.FieldId, out FieldDefinition? _))
                return $"Can only sort by a field, and {sort.FieldId} is none.";
        }

        foreach (var level in query.Groups)
        {
            if (model.TryGetById(level.FieldId, out FieldDefinition? _))
                continue;
            // A multiple reference cannot group, because each object must land in exactly one
            // group per level.
            if (model.TryGetById(level.FieldId, out ReferenceField? reference) && reference.RefType != RefType.Multiple)
                continue;
            return $"Can only group by a field or a single reference, and {level.FieldId} is neither.";
        }

        var tree = TreeOf(session, query);
        programs = new PathProgram[query.Sources.Length];
        for (var index = 0; index < query.Sources.Length; index++)
        {
            var association = query.Sources[index] as AssocSource;
            var opposite = association is null ? null : model.GetById<ReferenceField>(association.FieldId);
            // Sources that are neither type nor association are compiled against the root entity;
            // an association compiles against the entity on the reference's other side.
            var entity = model.GetByKey<EntityDefinition>("BaseModel::RootEntity")!;
            if (opposite is not null)
                entity = opposite.OtherEntity;
            else if (query.Sources[index] is TypeSource typed)
                entity = tree?.RootEntity ?? model.GetById<EntityDefinition>(typed.TypId)!;

            (programs[index], var programError) = CriterionCompiler.Compile(session, query.Filter, entity, opposite);
            if (programError is not null)
                return programError;
        }

        return null;
    }

    /// <summary>
    /// The types and fields a query's result depends on: the source types and references, what the
    /// criterion reads, the sort and group fields, the display names of referenced group objects,
    /// and the tree's references on both sides.
    /// </summary>
    public static DataFootprint ReadSet(DbSession session, ObjectQuery query)
    {
        var model = session.ModelCollection;
        var footprint = new DataFootprint([], []);
        var tree = TreeOf(session, query);

        foreach (var source in query.Sources)
        {
            switch (source)
            {
                case TypeSource typeSource:
                    footprint.Types.Add(tree?.RootEntity.Id ?? typeSource.TypId);
                    break;
                case AssocSource association:
                    footprint.Fields.Add(association.FieldId);
                    break;
            }
        }

        // The criterion's fields are added only when the query compiles; the other parts are
        // collected regardless.
        if (Prepare(session, query, out var programs) is null)
        {
            foreach (var program in programs)
                footprint.Fields.UnionWith(program.ReadSet(0));
        }

        foreach (var sort in query.Sorts)
            footprint.Fields.Add(sort.FieldId);

        foreach (var level in query.Groups)
        {
            footprint.Fields.Add(level.FieldId);
            if (model.TryGetById<ReferenceField>(level.FieldId, out var reference))
            {
                // Empty groups list every object of the referenced entity, so that entity's type
                // becomes a dependency too.
                if (level.IncludeEmpty)
                    footprint.Types.Add(reference.OtherEntity.Id);

                foreach (var entity in model.EntityDefinitions)
                {
                    // Any entity assignable to the referenced one may be a group object, so each
                    // such display name field counts.
                    if (entity.DisplayNameField is { } displayName && session.Model.IsAssignable(entity.Id, reference.OtherEntity.Id))
                        footprint.Fields.Add(displayName.Id);
                }
            }
        }

        if (tree is not null)
        {
            foreach (var reference in tree.References)
            {
                footprint.Fields.Add(reference.Id);
                footprint.Fields.Add(reference.OtherId);
            }
        }

        return footprint;
    }

    /// <summary>
    /// The link an <see cref="AssocSource"/> was reached over; the default link for other sources.
    /// </summary>
    private static LinkContext LinkOf(DbSession session, QuerySource source) =>
        source is AssocSource association && session.ModelCollection.TryGetById<ReferenceField>(association.FieldId, out var reference)
            ? new LinkContext(association.OwnerId, association.FieldId, reference.OtherId)
            : default;

    private static TreeDefinition? TreeOf(DbSession session, ObjectQuery query) =>
        query.TreeId is { } treeId && session.ModelCollection.TryGetById<TreeDefinition>(treeId, out var tree) ? tree : null;

    /// <summary>
    /// The objects a source supplies, filtered by the criterion: a type source its matching objects
    /// (with a tree only the tops of that tree), an association the values the
    /// <paramref name="reader"/> may see, and a fixed set its ids that still exist.
    /// </summary>
    private static Guid[] Candidates(DbSession session, QuerySource source, PathProgram program, TreeDefinition? tree, IAccess? reader, IReadOnlySet<Guid>? readable, Guid user)
    {
        switch (source)
        {
            // Only objects with no parent through any of the tree's references are returned, so
            // each tree is listed from its tops; pending changes are not merged on this path.
            case TypeSource when tree is not null:
                return PathPlanner
                    .Find(session, program, tree.RootEntity.Id, reader, user, readable)
                    .Where(id => !HasParent(session, tree, id))
                    .ToArray();
            case TypeSource typeSource:
                return WithPendingChanges(session, typeSource.TypId, program,
                    PathPlanner.Find(session, program, typeSource.TypId, reader, user, readable), reader, readable, user);
            case AssocSource association:
            {
                using var scope = session.Arena.Scope();
                var values = session.GetAsoValues(association.OwnerId, association.FieldId, scope.Arena).ToArray();
                if (reader is not null)
                {
                    // An owner the reader cannot view yields no values at all, before any
                    // per-target check.
                    if (reader.Level(association.OwnerId) < AccessLevel.View)
                        return [];
                    var reference = session.ModelCollection.GetById<ReferenceField>(association.FieldId);
                    values = values.Where(target => !HiddenReferences.HidesReference(reader, reference, association.OwnerId, target)).ToArray();
                }
                return Filter(session, values, program, association.OwnerId, reader, user);
            }
            case IdsSource idsSource:
                // Ids whose type is empty no longer exist and are left out; the criterion runs
                // with no originating owner.
                return Filter(session, idsSource.Ids.Where(id => session.GetTypId(id) != Guid.Empty).ToArray(), program, default, reader, user);
            default:
                throw new ArgumentOutOfRangeException(nameof(source), source, null);
        }
    }

    /// <summary>
    /// Merges uncommitted changes into a type source's committed candidates: changed objects that
    /// no longer match are dropped, the committed ones keep their order, and changed objects that
    /// match follow them.
    /// </summary>
    private static Guid[] WithPendingChanges(
        DbSession session, Guid typId, PathProgram program, Guid[] committed, IAccess? reader, IReadOnlySet<Guid>? readable, Guid user)
    {
        if (!session.HasChanges())
            return committed;

        var pending = new HashSet<Guid>();
        var checkedIn = new List<Guid>();
        using var batch = new PathEvaluation.Batch(session, program, reader, new PathMemo(user));
        foreach (var id in session.EnumerateChangedObjs())
        {
            // A changed object enters only if it is of the source type, readable (no readable set
            // means no restriction) and matches the criterion; every other changed object is
            // dropped from the committed list.
            if (session.Model.IsAssignable(session.GetTypId(id), typId) && readable?.Contains(id) != false && (program.Always(0) || batch.Holds(0, id)))
                checkedIn.Add(id);
            else
                pending.Add(id);
        }

        var merged = new List<Guid>(committed.Length + checkedIn.Count);
        var seen = new HashSet<Guid>();
        foreach (var id in committed)
        {
            // The seen set also drops duplicates among the committed ids, so each id appears once,
            // and matching changed objects that were already committed keep their committed
            // position.
            if (!pending.Contains(id) && seen.Add(id))
                merged.Add(id);
        }
        foreach (var id in checkedIn)
        {
            if (seen.Add(id))
                merged.Add(id);
        }
        return merged.ToArray();
    }

    /// <summary>
    /// Keeps the candidates the criterion holds for, in the order they came.
    /// </summary>
    private static Guid[] Filter(DbSession session, Guid[] candidates, PathProgram program, Guid from, IAccess? reader, Guid user)
    {
        // A criterion that always holds keeps every candidate without opening a batch.
        if (program.Always(0))
            return candidates;

        using var batch = new PathEvaluation.Batch(session, program, reader, new PathMemo(user));
        return candidates.Where(id => batch.Holds(0, id, from)).ToArray();
    }

    /// <summary>
    /// Sorts ids by the query's sort fields. Ties keep the ids' existing order. Blank values -
    /// those never supplied - sort before everything else.
    /// </summary>
    public static Guid[] Sort(DbSession session, Guid[] ids, QuerySort[] sorts) =>
        Sort(session, ids, sorts, default, reader: null);

    private static bool HasParent(DbSession session, TreeDefinition tree, Guid objId)
    {
        foreach (var reference in tree.References)
        {
            if (session.GetAsoCount(objId, reference.OtherId) > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// One level of children through the tree's references, sorted by the given sorts and not
    /// filtered.
    /// </summary>
    public static Guid[] ChildrenOf(DbSession session, TreeDefinition tree, Guid objId, QuerySort[] sorts, Arena arena)
    {
        // An object whose type is not in the model has no children.
        if (TypeOf(session, objId) is not { } type)
            return [];

        var children = new List<Guid>();
        foreach (var reference in tree.References)
        {
            // Only references whose owning entity the object's type belongs to are followed.
            if (type.IsSubtypeOf(reference.OwningEntity))
                children.AddRange(session.GetAsoValues(objId, reference.Id, arena));
        }
        return Sort(session, [.. children], sorts);
    }

    public static bool HasChildren(DbSession session, TreeDefinition tree, Guid objId)
    {
        if (TypeOf(session, objId) is not { } type)
            return false;

        foreach (var reference in tree.References)
        {
            if (type.IsSubtypeOf(reference.OwningEntity) && session.GetAsoCount(objId, reference.Id) > 0)
                return true;
        }
        return false;
    }

    private static EntityDefinition? TypeOf(DbSession session, Guid objId) =>
        session.ModelCollection.TryGetById<EntityDefinition>(session.GetTypId(objId), out var type) ? type : null;

    private static Guid[] Sort(DbSession session, Guid[] ids, QuerySort[] sorts, LinkContext link, IAccess? reader)
    {
        // Nothing to order with no sorts or fewer than two ids; the same array is returned.
        if (sorts.Length == 0 || ids.Length < 2)
            return ids;

        var fields = new FieldDefinition[sorts.Length];
        var values = new byte[sorts.Length][][];
        using (var scope = session.Arena.Scope())
        {
            for (var sortIndex = 0; sortIndex < sorts.Length; sortIndex++)
            {
                fields[sortIndex] = session.ModelCollection.GetById<FieldDefinition>(sorts[sortIndex].FieldId);
                values[sortIndex] = new byte[ids.Length][];
                for (var index = 0; index < ids.Length; index++)
                {
                    // Hidden fields sort like any other blank value.
                    values[sortIndex][index] = reader is not null && HiddenReferences.HidesField(reader, session.ModelCollection, ids[index], fields[sortIndex].Id)
                        ? []
                        : session.GetFldValue(link.ValueOwner(session, fields[sortIndex].Id, ids[index]), fields[sortIndex].Id, scope.Arena).ToArray();
                }
            }
        }

        var order = new int[ids.Length];
        for (var index = 0; index < order.Length; index++)
            order[index] = index;

        Array.Sort(order, (a, b) =>
        {
            for (var sortIndex = 0; sortIndex < sorts.Length; sortIndex++)
            {
                var comparison = CompareValues(fields[sortIndex], values[sortIndex][a], values[sortIndex][b]);
                if (comparison != 0)
                    return sorts[sortIndex].Descending ? -comparison : comparison;
            }
            // Falling back to the original index makes Array.Sort, which is unstable, behave
            // stably, so ties keep the order the candidates arrived in.
            return a.CompareTo(b);
        });

        var result = new Guid[ids.Length];
        for (var index = 0; index < order.Length; index++)
            result[index] = ids[order[index]];

        return result;
    }

    /// <summary>A blank value sorts before any filled one; two blank values tie.</summary>
    private static int CompareValues(FieldDefinition field, byte[] a, byte[] b)
    {
        // Gives -1, 0 or 1 when either side is blank: blank against filled is (0 - 1) = -1, two
        // blanks are (0 - 0) = 0, so blanks lead regardless of direction until Descending negates
        // the result.
        if (a.Length == 0 || b.Length == 0)
            return (a.Length != 0 ? 1 : 0) - (b.Length != 0 ? 1 : 0);
        return field.FieldTypeInstance.Compare(a, b);
    }

    /// <summary>
    /// Splits the candidates by the level's field - by value, or by buckets' value lists first -
    /// and recurses with the remaining levels. Produces the ids in this subtree's report order.
    /// </summary>
    private static void Nest(
        DbSession session, GroupLevel[] levels, int level, int depth, Guid[] sorted, LinkContext link,
        List<Guid> ids, List<ObjectQueryGroup> groups, IAccess? reader)
    {
        if (level == levels.Length)
        {
            ids.AddRange(sorted);
            return;
        }

        var groupLevel = levels[level];
        // A level without buckets groups by value; one with them by bucket first, and what no
        // bucket claims falls into "other" unless the level hides it.
        var buckets = groupLevel.Buckets ?? [];
        var groupOfName = new Dictionary<string, int>();
        for (var index = 0; index < buckets.Length; index++)
            foreach (var value in buckets[index].Values)
                groupOfName.TryAdd(Convert.ToBase64String(value), index);

        var groupOfCandidate = new Dictionary<string, int>();
        var found = new List<ObjectQueryGroup>();
        var members = new List<List<Guid>>();
        using (var scope = session.Arena.Scope())
        {
            foreach (var id in sorted)
            {
                var key = GroupKey(session, groupLevel.FieldId, id, link, reader, scope.Arena);
                var groupName = Convert.ToBase64String(key);
                var group = new ObjectQueryGroup { Kind = ObjectQueryGroupKind.Value, Key = key };
                if (buckets.Length > 0)
                {
                    if (groupOfName.TryGetValue(groupName, out var bucket))
                    {
                        group = new ObjectQueryGroup { Kind = ObjectQueryGroupKind.Bucket, Index = bucket, Key = [] };
                        // All objects of one bucket share the name "bucket"+index, so they merge
                        // into one group whatever their value.
                        groupName = "bucket" + bucket;
                    }
                    else
                    {
                        // Objects claimed by no bucket are skipped entirely when HideOther is set,
                        // and do not appear in the result ids.
                        if (groupLevel.HideOther)
                            continue;
                        group = new ObjectQueryGroup { Kind = ObjectQueryGroupKind.Other, Key = [] };
                        groupName = "other";
                    }
                }

                // Groups are created in the order their first member appears, and members keep the
                // sorted order within each group.
                if (!groupOfCandidate.TryGetValue(groupName, out var groupIndex))
                {
                    groupIndex = found.Count;
                    groupOfCandidate[groupName] = groupIndex;
                    found.Add(group);
                    members.Add([]);
                }
                members[groupIndex].Add(id);
            }
        }

        if (groupLevel.IncludeEmpty)
            AddEmptyGroups(session, groupLevel, buckets, groupOfCandidate, found, members, reader);

        var reportOrder = new int[found.Count];
        for (var index = 0; index < reportOrder.Length; index++)
            reportOrder[index] = index;
        Array.Sort(reportOrder, (a, b) => CompareGroups(session, groupLevel.FieldId, found[a], found[b]));

        foreach (var groupIndex in reportOrder)
        {
            var group = found[groupIndex];
            group.Depth = depth;
            group.Start = ids.Count;
            var groupOrdinal = groups.Count;
            groups.Add(group);
            Nest(session, levels, level + 1, depth + 1, members[groupIndex].ToArray(), link, ids, groups, reader);
            // The group's count is known only after its subgroups and ids have been appended, so
            // the entry added at groupOrdinal is updated in place; group.Start was captured before
            // recursion.
            CollectionsMarshal.AsSpan(groups)[groupOrdinal].Count = ids.Count - group.Start;
        }
    }

    /// <summary>
    /// Adds the groups that no matching object produced: every bucket and, without buckets, every
    /// value of the level's domain. Their member lists stay empty.
    /// </summary>
    private static void AddEmptyGroups(
        DbSession session, GroupLevel groupLevel, GroupBucket[] buckets, Dictionary<string, int> groupOfName,
        List<ObjectQueryGroup> found, List<List<Guid>> members, IAccess? reader)
    {
        if (buckets.Length > 0)
        {
            for (var index = 0; index < buckets.Length; index++)
            {
                // The "bucket"+index names match the ones Nest uses, so buckets already produced
                // by objects are not added twice.
                if (groupOfName.TryAdd("bucket" + index, found.Count))
                {
                    found.Add(new ObjectQueryGroup { Kind = ObjectQueryGroupKind.Bucket, Index = index, Key = [] });
                    members.Add([]);
                }
            }
            return;
        }

        foreach (var value in Domain(session, groupLevel.FieldId, reader))
        {
            // A domain value already seen as a key is not added again; the new group takes the
            // next index in found.
            if (groupOfName.TryAdd(Convert.ToBase64String(value), found.Count))
            {
                found.Add(new ObjectQueryGroup { Kind = ObjectQueryGroupKind.Value, Key = value });
                members.Add([]);
            }
        }
    }

    /// <summary>
    /// Every value a level can group by: every value of a closed field's domain, every object of
    /// the entity a reference points to. Open domains supply none. Objects a
    /// <paramref name="reader"/> can't see don't appear.
    /// </summary>
    private static byte[][] Domain(DbSession session, Guid groupBy, IAccess? reader)
    {
        var model = session.ModelCollection;
        if (model.TryGetById<FieldDefinition>(groupBy, out var field))
        {
            var domain = field.FieldTypeInstance.GetDomain();
            // An open domain cannot be enumerated, so it adds no empty groups.
            return domain.IsClosed ? domain.Values : [];
        }

        if (model.TryGetById<ReferenceField>(groupBy, out var reference))
        {
            var ids = Searcher.Search(session, reference.OtherEntity.Id);
            var readableObjects = reader?.Readable(reference.OtherEntity.Id);
            if (readableObjects?.Ids is { } known)
                ids = ids.Where(known.Contains).ToArray();
            else if (reader is not null && readableObjects is null)
                ids = ids.Where(id => reader.Level(id) >= AccessLevel.View).ToArray();
            return ids.Select(id => id.ToByteArray()).ToArray();
        }

        return [];
    }

    /// <summary>
    /// One object's group value at a level: its field value, or its first referenced object's id.
    /// Blank - <see cref="Array.Empty{T}"/> - when nothing supplies it.
    /// </summary>
    private static byte[] GroupKey(DbSession session, Guid groupBy, Guid id, LinkContext link, IAccess? reader, Arena arena)
    {
        var model = session.ModelCollection;
        if (model.TryGetById<FieldDefinition>(groupBy, out var field))
        {
            if (reader is not null && HiddenReferences.HidesField(reader, model, id, field.Id))
                return [];
            return session.GetFldValue(link.ValueOwner(session, field.Id, id), field.Id, arena).ToArray();
        }

        var references = session.GetAsoValues(id, groupBy, arena);
        // Only the first referenced object supplies the key; objects with no reference fall into
        // the blank group.
        if (references.Length == 0)
            return [];

        // A group is supplied only by objects the reader can see.
        if (reader is not null && HiddenReferences.HidesReference(reader, model.GetById<ReferenceField>(groupBy), id, references[0]))
            return [];

        return references[0].ToByteArray();
    }

    /// <summary>
    /// Groups order by kind first, buckets by their index, and the rest by key: blank keys last,
    /// then by the field's comparer, or by the display name of the object each references.
    /// </summary>
    private static int CompareGroups(DbSession session, Guid groupBy, ObjectQueryGroup a, ObjectQueryGroup b)
    {
        // Kinds order by their enum value, so all groups of one kind stay together.
        if (a.Kind != b.Kind)
            return a.Kind.CompareTo(b.Kind);
        if (a.Kind == ObjectQueryGroupKind.Bucket)
            return a.Index.CompareTo(b.Index);
        return CompareGroupKeys(session, groupBy, a.Key, b.Key);
    }

    private static int CompareGroupKeys(DbSession session, Guid groupBy, byte[] a, byte[] b)
    {
        // Blank keys rank after filled ones here, unlike CompareValues, where blank values sort
        // first: (0 - 1) for a filled a against a blank b gives -1, so filled comes first.
        if (a.Length == 0 || b.Length == 0)
            return (a.Length == 0 ? 1 : 0) - (b.Length == 0 ? 1 : 0);

        if (session.ModelCollection.TryGetById<FieldDefinition>(groupBy, out var field))
            return field.FieldTypeInstance.Compare(a, b);

        var comparison = string.Compare(DisplayNameOf(session, new Guid(a)), DisplayNameOf(session, new Guid(b)), StringComparison.CurrentCultureIgnoreCase);
        // Equal display names, including two empty ones, tie-break on the id, so the order stays
        // deterministic.
        return comparison != 0 ? comparison : new Guid(a).CompareTo(new Guid(b));
    }

    private static string DisplayNameOf(DbSession session, Guid objId)
    {
        var typId = session.GetTypId(objId);
        // A missing type, unknown entity or missing display name field gives "" as the name.
        if (typId == Guid.Empty || !session.ModelCollection.TryGetById<EntityDefinition>(typId, out var entity) || entity.DisplayNameField is not { } displayName)
            return "";
        return session.GetFldValueAsString(objId, displayName.Id);
    }
}
