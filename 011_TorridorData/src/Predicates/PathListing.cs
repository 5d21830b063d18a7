/*
 * Turns a compiled path predicate into a list of candidate object ids, so that a search checks
 * only those candidates rather than every object of a type. A per-node cost estimate, memoized in
 * _costs, decides whether listing is worth doing, which operand of an And to list from, and which
 * side of an Or to list first. Listing then recurses through And, Or, call, path and leaf nodes,
 * and path chains are walked backward from their end or from a step pinned to the current user.
 * Each result records whether its ids are exact and whether they are known to be of the input
 * type. Find uses those two flags to skip the type check and the per-object evaluation in the
 * batch.
 */
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Data.Predicates;

/// <summary>
/// Ids null means no narrowing, so every object qualifies. Exact means each listed id satisfies the
/// node, so no per-object evaluation is needed; otherwise the list is only a superset. OfInput
/// means the ids are already known to be of the predicate's input type.
/// </summary>
public sealed record PathListed(List<Guid>? Ids, bool Exact, bool OfInput = false)
{
    public bool IsEveryObject => Ids == null;
    /// <summary>
    /// Exact because an unrestricted listing leaves nothing to confirm; Find then takes every
    /// object of the type, or every member of the given set.
    /// </summary>
    public static readonly PathListed EveryObject = new(null, true);
}

// Enumerates the objects for which a program predicate's body holds. Where no listing can be
// produced, the body is decided for one known object at a time.
internal sealed class PathPlanner : IDisposable
{
    /// <summary>
    /// Cost of a node that cannot be listed; int.MaxValue also sorts such operands last in ListAnd.
    /// </summary>
    private const int Unlistable = int.MaxValue;
    /// <summary>
    /// Cost of a full scan of a type. Or costs are capped at this value, and Find skips listing
    /// when a set is given and the body costs this much or more.
    /// </summary>
    private const int Scan = 1000;
    /// <summary>
    /// Negative markers kept in _costs, which can never collide with real costs of zero or more:
    /// Unknown for a node not yet costed, Pending for one whose cost is being computed.
    /// </summary>
    private const int Unknown = -1;
    private const int Pending = -2;
    private readonly DbSession _session;
    private readonly PathProgram _program;
    private readonly PathEvaluation.Batch _batch;
    private readonly Guid _currentUser;
    private readonly IAccess? _reader;
    /// <summary>
    /// When false, ScanCost yields Unlistable, so no listing falls back to reading every object of
    /// a type.
    /// </summary>
    private readonly bool _scans;
    private readonly int[] _costs;
    /// <summary>
    /// Predicates whose bodies are being listed right now, which ListCall uses to refuse recursive
    /// listing.
    /// </summary>
    private readonly HashSet<int> _listing = [];

    public PathPlanner(DbSession session, PathProgram program, IAccess? reader, PathMemo memo, bool scans)
    {
        _session = session;
        _program = program;
        _currentUser = memo.CurrentUser;
        _reader = reader;
        _scans = scans;
        _batch = new PathEvaluation.Batch(session, program, reader, memo);
        _costs = new int[program.Nodes.Length];
        // Every node starts Unknown, so Cost computes each one only on first demand.
        Array.Fill(_costs, Unknown);
    }

    public void Dispose() => _batch.Dispose();

    // The objects of the given type, within the given set where there is one, for which the
    // program's first predicate holds.
    public static Guid[] Find(DbSession session, PathProgram program, Guid typId, IAccess? reader,
        Guid currentUser, IReadOnlySet<Guid>? within)
    {
        // Scans are allowed here, so a body whose only listing is a full type scan is still
        // listed.
        using var planner = new PathPlanner(session, program, reader, new PathMemo(currentUser), true);
        return planner.Find(0, typId, within);
    }

    public PathListed? List(int predicate) =>
        PathEvaluation.CanRun(_session, _program, predicate) ? ListCall(predicate) : null;

    private Guid[]? Find(int predicate, Guid typId, IReadOnlySet<Guid>? within)
    {
        // With a set given, a body costing a scan or more is not listed, because checking each
        // member of the set is cheaper than reading the whole type. Example: a path whose last
        // step has no filter costs 50 + 1000, so the given set is evaluated directly.
        var listed = within != null && Cost(_program.Predicates[predicate].Body) >= Scan ? null : List(predicate);
        if (listed is { IsEveryObject: true } && within == null)
            return Searcher.AllOfType(_session, typId).ToArray();
        var listedIds = listed?.Ids;
        // Candidates come from the listing first, then from the given set, then from a scan of the
        // type.
        IEnumerable<Guid> candidates = listedIds ?? within ?? (IEnumerable<Guid>)Searcher.AllOfType(_session, typId);
        // A type scan yields only objects of the type, so those skip the type check; members of a
        // given set are still type-checked.
        var candidateOfInput = listedIds != null ? listed!.OfInput : within == null;
        var candidateExact = listed?.Exact == true;
        var result = new List<Guid>();
        foreach (var candidate in candidates)
        {
            // A listing was produced even though a set was given, so the listing is intersected
            // with the set here.
            if (listedIds != null && within != null && !within.Contains(candidate)) continue;
            if (!candidateOfInput && !_session.Model.IsAssignable(_session.GetTypId(candidate), typId))
                continue;
            // Candidates from an inexact listing, or with no listing at all, are evaluated one by
            // one.
            if (!candidateExact && !_batch.Holds(predicate, candidate, Guid.Empty)) continue;
            result.Add(candidate);
        }
        return result.ToArray();
    }

    private PathListed? ListCall(int predicate)
    {
        // A call from within its own body is not listable.
        if (!_listing.Add(predicate)) return null;
        var result = ListNode(_program.Predicates[predicate].Body);
        // The marker is removed afterwards so that a later, non-nested call to the same predicate
        // can still be listed.
        _listing.Remove(predicate);
        return result;
    }

    private PathListed? ListNode(int node)
    {
        ref var current = ref _program.Nodes[node];
        switch (current.Kind)
        {
            case PathNodeKind.And:
                return ListAnd(node);
            case PathNodeKind.Or:
                // Listable where both sides are, the cheaper side first; a union is exact only
                // if both of its sides are exact.
                var first = Cost(current.Left) <= Cost(current.Right) ? current.Left : current.Right;
                var second = first == current.Left ? current.Right : current.Left;
                var firstListed = ListNode(first);
                // An unrestricted side makes the whole union unrestricted, so the other side is
                // never listed.
                if (firstListed is { IsEveryObject: true }) return firstListed;
                // When the cheaper side is unlistable, only an unrestricted other side can still
                // give a result, so that side is tried only when it costs 0.
                if (firstListed == null && Cost(second) != 0) return null;
                var secondListed = ListNode(second);
                if (secondListed is { IsEveryObject: true }) return secondListed;
                if (firstListed == null || secondListed == null) return null;
                var unified = new HashSet<Guid>(firstListed.Ids!);
                // Ids from the second side are appended to the first side's list in place,
                // deduplicated, and the first side's order is kept.
                foreach (var id in secondListed.Ids!) if (unified.Add(id)) firstListed.Ids!.Add(id);
                return new(firstListed.Ids, firstListed.Exact && secondListed.Exact,
                    firstListed.OfInput && secondListed.OfInput);
            case PathNodeKind.Path:
                return ListPath(current.Step);
            case PathNodeKind.Call:
                // A called predicate's list is kept only as a superset: it is marked inexact and
                // not of the input type, so Find checks both for each candidate. An unrestricted
                // result from the call is treated as unlistable.
                var listed = Cost(node) != Unlistable ? ListCall(current.Predicate) : null;
                return listed is { IsEveryObject: false } ? new(listed.Ids!, false) : null;
            default:
                // Leaves that touch separately controlled fields are not listed while a reader is
                // given. Any exception raised inside a leaf listing counts as unlistable rather
                // than propagating.
                if (Cost(node) == Unlistable || Hidable(in current)) return null;
                try { return ListLeaf(in current); }
                catch (Exception) { return null; }
        }
    }

    private PathListed? ListLeaf(in PathNode current)
    {
        switch (current.Kind)
        {
            case PathNodeKind.Id:
                // An id whose type lookup yields Guid.Empty lists nothing, which gives an exact
                // empty result.
                var listed = _session.GetTypId(current.Object) != Guid.Empty ? [current.Object] : new List<Guid>();
                return new(listed, true);
            case PathNodeKind.CurrentUser:
                return new([_currentUser], true);
            case PathNodeKind.FieldFilter:
                return new(Searcher.FieldMatches(_session, current.Definition, current.Filter), true,
                    current.Definition.OwningEntity.IsSubtypeOf(current.Input));
            case PathNodeKind.FullText:
                // An empty search text matches every object.
                if (current.Text.Length == 0) return PathListed.EveryObject;
                // Without a full-text index for the text, the leaf is unlistable. The matches
                // count as being of the input type only when no object is given.
                return Searcher.HasFullTextIndex(_session, current.Text)
                    ? new(Searcher.FullTextMatches(_session, current.Input.Id, current.Text, current.Object), true,
                        current.Object == Guid.Empty)
                    : null;
            case PathNodeKind.Compare:
                // An equality lookup in the index is returned as inexact, so each id is still
                // evaluated; a null lookup makes the leaf unlistable.
                var equal = Searcher.EqualInIndex(_session, current.Definition, current.Literal, current.Default);
                return equal == null ? null :
                    new PathListed(equal, false, current.Definition.OwningEntity.IsSubtypeOf(current.Input));
            case PathNodeKind.HasReference:
                return new(Searcher.WithReferences(_session, current.Reference, current.Expected), true,
                    current.Reference.OwningEntity.IsSubtypeOf(current.Input));
            default:
                return null;
        }
    }

    private PathListed? ListAnd(int node)
    {
        var operands = new List<int>();
        Flatten(node, operands);
        // Nested Ands are flattened so that all the conjuncts compete together, and sorting by
        // cost tries the cheapest listing first.
        operands.Sort((a, b) => Cost(a).CompareTo(Cost(b)));
        PathListed? listed = null;
        var listedOperand = Unknown;
        var allOperandsListable = true;
        // Only one operand is listed: the first one, in cost order, whose listing is restricted.
        // Operands before it that list as unrestricted, or that fail, only affect
        // allOperandsListable.
        foreach (var operand in operands)
        {
            var operandListed = Cost(operand) == Unlistable ? null : ListNode(operand);
            if (operandListed != null && !operandListed.IsEveryObject)
            {
                listed = operandListed;
                listedOperand = operand;
                break;
            }
            allOperandsListable &= operandListed != null;
        }
        if (listed == null)
        {
            // With no restricted listing, the conjunction is unrestricted only if every operand
            // listed as unrestricted; a single failure makes it unlistable.
            return allOperandsListable ? PathListed.EveryObject : null;
        }
        var ids = listed.Ids!;
        var exact = true;
        // Every other operand is checked on each listed id where it can be decided per object; so
        // is the chosen operand when its own listing was inexact. Any operand that cannot be
        // decided that way keeps the result inexact. Example: A listed exactly from an index, B
        // isolated and C not gives A's ids filtered by B, marked inexact because of C.
        foreach (var operand in operands)
        {
            if (operand == listedOperand && listed.Exact) continue;
            if (Isolated(operand))
            {
                // Filters the chosen operand's list in place.
                ids.RemoveAll(id => !_batch.HoldsAt(operand, id));
                continue;
            }
            exact = false;
        }
        return new(ids, exact, listed.OfInput);
    }

    private void Flatten(int node, List<int> operands)
    {
        if (_program.Nodes[node].Kind == PathNodeKind.And)
        {
            Flatten(_program.Nodes[node].Left, operands);
            Flatten(_program.Nodes[node].Right, operands);
        }
        else
        {
            operands.Add(node);
        }
    }

    private bool Isolated(int node) => PathAnalysis.IsIsolated(_program.Nodes, _program.Steps, node);

    // Each node's cost is decided at most once; a node met again while its cost is pending is
    // unlistable.
    private int Cost(int node)
    {
        if (_costs[node] == Pending) return Unlistable;
        if (_costs[node] == Unknown)
        {
            _costs[node] = Pending;
            // An exception while costing marks the node unlistable instead of propagating, and the
            // computed value replaces the Pending marker.
            try { _costs[node] = CostOf(node); } catch (Exception) { _costs[node] = Unlistable; }
        }
        return _costs[node];
    }

    /// <summary>
    /// Hiding applies only when a reader is given and the model has separately controlled fields. A
    /// reference counts as hidable when either of its ids is controlled, and full text when any of
    /// its fields is.
    /// </summary>
    private bool Hidable(in PathNode node)
    {
        if (_reader == null) return false;
        var disabled = _session.ModelCollection.SeparatelyControlledFieldIds;
        if (disabled.Count == 0) return false;
        switch (node.Kind)
        {
            case PathNodeKind.Compare:
            case PathNodeKind.FieldFilter:
                return disabled.Contains(node.Definition!.Id);
            case PathNodeKind.HasReference:
                return disabled.Contains(node.Reference.Id) || disabled.Contains(node.Reference.OtherId);
            case PathNodeKind.FullText:
                foreach (var fieldId in node.Fields!)
                {
                    if (disabled.Contains(fieldId)) return true;
                }
                return false;
            default:
                return false;
        }
    }

    private int CostOf(int node)
    {
        ref var current = ref _program.Nodes[node];
        // A hidable leaf is costed as a scan, but ListNode still refuses to list it.
        if (Hidable(in current)) return ScanCost();
        switch (current.Kind)
        {
            case PathNodeKind.And:
                // An And needs only its cheapest side listed.
                return Math.Min(Cost(current.Left), Cost(current.Right));
            case PathNodeKind.Or:
                var left = Cost(current.Left);
                var right = Cost(current.Right);
                // An Or must list both of its sides, so their costs add, capped at Scan. Example:
                // 0 and 1 give 1, and two scans give 1000 rather than 2000.
                return left == Unlistable || right == Unlistable ? Unlistable : Math.Min(Scan, left + right);
            case PathNodeKind.Path:
                return PathCost(current.Step);
            case PathNodeKind.Call:
                // Only a call evaluated at this object takes the cost of its callee's body; any
                // other call is unlistable.
                return current is { AtThis: true } ? Cost(_program.Predicates[current.Predicate].Body) : Unlistable;
            case PathNodeKind.Id:
                return 0;
            case PathNodeKind.CurrentUser:
                return current.Expected ? 0 : Unlistable;
            case PathNodeKind.FieldFilter:
                var definition = current.Definition!;
                // When the filter matches an empty value and the input type is not a subtype of
                // the field's owner, the leaf is unlistable. Otherwise an index search costs 0 and
                // anything else costs a scan.
                if (!current.Input.IsSubtypeOf(definition.OwningEntity) &&
                    definition.Search.Match(current.Filter, ReadOnlySpan<byte>.Empty))
                    return Unlistable;
                return Searcher.CanSearchIndex(_session, definition, current.Filter) ? 0 : ScanCost();
            case PathNodeKind.FullText:
                return Searcher.HasFullTextIndex(_session, current.Text) ? 0 : ScanCost();
            case PathNodeKind.Compare:
                // Only an equality on an indexed field costs 1, and only when the input is a
                // subtype of the field's owner or the literal differs from the default. Every
                // other Compare is unlistable.
                if (current.Op == CompareOp.Equals && current.Definition is { } compared &&
                    Searcher.IsIndexed(_session, compared) &&
                    (current.Input.IsSubtypeOf(compared.OwningEntity) ||
                        !compared.FieldTypeInstance.Equal(current.Literal, current.Default)))
                    return 1;
                break;
            case PathNodeKind.HasReference:
                // A reference check never costs less than a scan. It is unlistable unless it is
                // expected or the input is a subtype of the reference's owner.
                return current.Expected || current.Input.IsSubtypeOf(current.Reference.OwningEntity)
                    ? ScanCost() : Unlistable;
        }
        return Unlistable;
    }

    private int ScanCost() => _scans ? Scan : Unlistable;

    /// <summary>
    /// A path costs 0 with no steps, 50 when any step pins the current user, and otherwise 50 plus
    /// the cost of the last step's filter, or of a scan when there is none. Example: a last filter
    /// costing 0 gives 50, no filter with scans allowed gives 1050, and an unlistable filter makes
    /// the whole path unlistable.
    /// </summary>
    private int PathCost(int first)
    {
        if (first < 0) return 0;
        var last = first;
        var current = first;
        while (current >= 0)
        {
            if (_program.Steps[current].PinsCurrentUser) return 50;
            last = current;
            current = _program.Steps[current].Next;
        }
        var filter = _program.Steps[last].Filter;
        var coreCost = filter < 0 ? ScanCost() : Cost(filter);
        return coreCost == Unlistable ? Unlistable : 50 + coreCost;
    }

    /// <summary>
    /// Starts from the objects the chain ends at, or from the current user where a step pins it,
    /// and walks the steps backward to the path's start objects. Each step's filter is applied to
    /// the objects that step arrives at. Exactness is lost wherever a filter cannot be checked per
    /// object, a repeat is not plain, or a step passes through a controlled reference.
    /// </summary>
    private PathListed? ListPath(int first)
    {
        if (first < 0) return PathListed.EveryObject;
        var chain = new List<int>();
        var anchor = -1;
        var current = first;
        // The chain stops at the first step that pins the current user, so later steps are never
        // walked.
        while (current >= 0)
        {
            chain.Add(current);
            if (_program.Steps[current].PinsCurrentUser)
            {
                anchor = chain.Count - 1;
                break;
            }
            current = _program.Steps[current].Next;
        }
        List<Guid> nodes;
        bool exact;
        if (anchor >= 0)
        {
            nodes = [_currentUser];
            // Exact only when the pinned step ends the chain, since steps after it are not
            // enforced here.
            exact = Confirm(_program.Steps[chain[anchor]].Filter, nodes) && _program.Steps[chain[anchor]].Next < 0;
        }
        else
        {
            anchor = chain.Count - 1;
            ref var step = ref _program.Steps[chain[anchor]];
            var objects = step.Filter < 0 ? PathListed.EveryObject : ListNode(step.Filter);
            // An unlistable filter forces a scan of the step's target type, which is refused when
            // scans are off.
            if (objects?.Ids == null && !_scans) return null;
            nodes = objects?.Ids ?? Searcher.AllOfType(_session, step.Target.Id);
            exact = objects?.Exact == true || Confirm(step.Filter, nodes);
        }
        for (var step = anchor; step >= 0; step--)
        {
            exact &= PlainSteps(chain[step]) && !ThroughHidable(chain[step]);
            nodes = Back(chain[step], nodes);
            // After stepping back, nodes are the objects the previous step arrived at, so that
            // step's filter is confirmed on them.
            if (step > 0) exact &= Confirm(_program.Steps[chain[step - 1]].Filter, nodes);
        }
        return new PathListed(nodes, exact);
    }

    /// <summary>
    /// A repeat is plain only when its body holds nothing but filterless relays; otherwise the
    /// listed start objects are only a superset.
    /// </summary>
    private bool PlainSteps(int step)
    {
        if (_program.Steps[step].Kind != PathStepKind.Repeat) return true;
        for (var segment = _program.Steps[step].Body;
             _program.Steps[segment].Kind != PathStepKind.RepeatEnd;
             segment = _program.Steps[segment].Next)
        {
            if (_program.Steps[segment].Kind != PathStepKind.Relay || _program.Steps[segment].Filter >= 0)
                return false;
        }
        return true;
    }

    private bool ThroughHidable(int step)
    {
        if (_reader == null) return false;
        var disabled = _session.ModelCollection.SeparatelyControlledFieldIds;
        if (disabled.Count == 0) return false;
        if (_program.Steps[step].Kind == PathStepKind.Relay)
            return disabled.Contains(_program.Steps[step].Reference.Id) ||
                disabled.Contains(_program.Steps[step].Reference.OtherId);
        // For a repeat, any relay in its body through a controlled reference counts.
        for (var segment = _program.Steps[step].Body;
             _program.Steps[segment].Kind != PathStepKind.RepeatEnd;
             segment = _program.Steps[segment].Next)
        {
            if (_program.Steps[segment].Kind == PathStepKind.Relay && (disabled.Contains(_program.Steps[segment].Reference.Id) ||
                    disabled.Contains(_program.Steps[segment].Reference.OtherId)))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Removes, in place, the ids that fail an isolated filter. A filter that cannot be decided per
    /// object leaves the list untouched and returns false, so the caller marks the result inexact.
    /// </summary>
    private bool Confirm(int filter, List<Guid> nodes)
    {
        if (filter < 0) return true;
        if (!Isolated(filter)) return false;
        nodes.RemoveAll(id => !_batch.HoldsAt(filter, id));
        return true;
    }

    private List<Guid> Back(int index, List<Guid> after)
    {
        ref var step = ref _program.Steps[index];
        if (step.Kind != PathStepKind.Relay)
        {
            // A repeat is undone to a fixed point. The result keeps the arrival objects, covering
            // zero repetitions, and adds each newly reached predecessor; only new ones are walked
            // again, so cycles end. Example: from A, with one pass back leading A to B, B to C and
            // C to A, the result is A, B, C.
            var visited = new HashSet<Guid>();
            foreach (var node in after) visited.Add(node);
            var result = after.ToList();
            var remaining = after;
            while (remaining.Count > 0)
            {
                var cutoffs = BackThrough(step.Body, remaining);
                remaining = [];
                foreach (var cutoff in cutoffs)
                {
                    if (visited.Add(cutoff))
                    {
                        result.Add(cutoff);
                        remaining.Add(cutoff);
                    }
                }
            }
            return result;
        }
        // Predecessors are deduplicated only for multiple references.
        var seen = step.Reference.RefType == RefType.Multiple ? new HashSet<Guid>() : null;
        var previous = new List<Guid>();
        foreach (var result in after)
        {
            // Objects the reader cannot list are not stepped back from.
            if (_reader != null && _reader.Level(result) < AccessLevel.List) continue;
            foreach (var enlisted in _session.EnumerateAso(result, step.Reference.OtherId))
            {
                if (seen == null || seen.Add(enlisted.ObjId)) previous.Add(enlisted.ObjId);
            }
        }
        return previous;
    }

    private List<Guid> BackThrough(int step, List<Guid> nodes)
    {
        // Recurses to the segment before RepeatEnd first, so segments are undone from last to
        // first.
        if (_program.Steps[step].Kind != PathStepKind.RepeatEnd) return Back(step, BackThrough(_program.Steps[step].Next, nodes));
        return nodes;
    }
}
