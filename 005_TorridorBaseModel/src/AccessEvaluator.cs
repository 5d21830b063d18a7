using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Predicates;
using Entities = Torridor.BaseModel.Entities;

namespace Torridor.BaseModel;

// The access decisions for one read session: what one user may do. Built from a server snapshot; the
// user's roles are collected into object, field, create and action grants once, and every decision after
// that is taken against those grants and memoized for the life of the evaluator.
public sealed class AccessEvaluator : IAccess
{
    private readonly DbSession _session;
    private readonly PathProgram? _program;
    private readonly PathMemo _memo;
    private string[]? _runnable;
    private readonly (int, AccessLevel)[] _grants = [];
    private readonly Dictionary<Guid, (int, FieldAccess)[]> _fieldGrants = [];
    private readonly Dictionary<Guid, AccessLevel> _levels = [];
    private readonly Dictionary<(Guid, Guid), FieldAccess> _fieldLevels = [];
    private readonly Dictionary<Guid, ReadableIds> _readable = [];
    private readonly (string?, int)[] _actionGrants = [];
    private readonly Dictionary<(string, Guid), bool> _runs = [];

    public DbSession Session => _session;

    public ReadableIds Readable(Guid typId)
    {
        // The null from List is cached as well, so an unknown answer is not recomputed.
        if (!_readable.TryGetValue(typId, out var readable)) _readable[typId] = readable = List(typId);
        return readable;
    }
    // The objects of the type that the object grants let this user read. Null where the type is unknown or a
    // link, or where the planner cannot list one of the grants that bear on the type.
    private ReadableIds? List(Guid typId)
    {
        // No program: nothing is granted.
        if (_program is null) return new(new HashSet<Guid>());
        // A link's readable set follows its ends, so it is not listed here.
        if (!_session.ModelCollection.TryGetById<EntityDefinition>(typId, out var target) || target.IsLink) return null;
        var listed = new List<(EntityDefinition Tested, PathListed Answer)>();
        var complete = false;
        using (var planner = new PathPlanner(_session, _program, null, _memo, false))
        {
            // The grants whose input type lies above or below the target.
            foreach (var (predicate, _) in _grants)
            {
                var tested = _program.Predicates[predicate].InputType;
                if (tested is null || !(target.IsSubtypeOf(tested) || tested.IsSubtypeOf(target))) continue;
                var answer = planner.List(predicate);
                // One grant the planner cannot list makes the whole answer unknown; the loop still
                // runs to dispose the planner normally.
                if (answer is null) complete = true; // known unanswered
                else
                {
                    // A grant on a supertype that covers every object covers every object of the
                    // target, so no listing is needed.
                    if (answer.IsEveryObject && target.IsSubtypeOf(tested)) return ReadableIds.EveryObject;
                    listed.Add((tested, answer));
                }
            }
            // Returned inside the using block, so the planner is still disposed.
            if (complete) return null;
            var content = new HashSet<Guid>();
            var undecided = new HashSet<Guid>();
            foreach (var (tested, answer) in listed)
            {
                if (answer.IsEveryObject)
                {
                    // A grant over every object of a subtype lists that subtype's objects, not the
                    // whole target.
                    content.UnionWith(Searcher.Search(_session, tested.Id, null));
                    continue;
                }
                // Exact, of the input type, and no link type below it: every listed object is taken as is.
                var certain = answer.Exact && answer.OfInput
                    && !_session.ModelCollection.EntityDefinitions.Any(entity
                        => entity.IsLink && entity.IsSubtypeOf(tested));
                foreach (var id in answer.Ids)
                {
                    // An inexact listing, or an object whose type is a link or not under the
                    // tested type, is decided per object below.
                    if (certain || answer.Exact && TypeOf(id) is { IsLink: false } kind && kind.IsSubtypeOf(tested))
                        content.Add(id);
                    else undecided.Add(id);
                }
            }
            // Everything else is decided per object.
            foreach (var id in undecided)
                if (!content.Contains(id) && Level(id) >= AccessLevel.View) content.Add(id);
            return new(content);
        }
    }
    // The model's definition of the object's type, if it knows it.
    private EntityDefinition? TypeOf(Guid objId)
        => _session.ModelCollection.TryGetById<EntityDefinition>(_session.GetTypId(objId), out var type) ? type : null;

    public bool CanCreate(Guid typId)
        => _session.ModelCollection.IsCreatable(typId, CreateTargets);
    public Guid[] CreateTargets { get; } = [];
    // The fields the decisions depend on: each granted predicate's read set, and the fields of the role and
    // rule entities themselves.
    public HashSet<Guid> ReadSet()
    {
        // The user's roles field is always read, even when no program exists.
        var requirements = new HashSet<Guid> { Entities.User.Fields.Roles };
        if (_program is not null)
        {
            foreach (var (predicate, _) in _grants) requirements.UnionWith(_program.ReadSet(predicate));
            foreach (var fields in _fieldGrants.Values)
                foreach (var (predicate, _) in fields) requirements.UnionWith(_program.ReadSet(predicate));
            foreach (var (_, predicate) in _actionGrants)
                if (predicate >= 0) requirements.UnionWith(_program.ReadSet(predicate));
        }
        // The rules taking effect are the roles, the rules they link to and those links, so a change to any of
        // their own fields re-evaluates the set.
        foreach (var kind in (ReadOnlySpan<Guid>)[
            Entities.Role.TypId, Entities.ObjectRule.TypId, Entities.CreateRule.TypId,
            Entities.FieldRule.TypId, Entities.ActionRule.TypId,
            Entities.RoleObjectRulesLink.TypId, Entities.RoleFieldRulesLink.TypId])
        {
            if (_session.ModelCollection.TryGetById<EntityDefinition>(kind, out var entity))
                foreach (var field in entity.GetAllFields())
                    if (field.OwningEntity.Id != Entities.RootEntity.TypId) requirements.Add(field.Id);
        }
        return requirements;
    }
    // Instrumentation, no behavior: how many decisions were asked for, and how many distinct objects were
    // evaluated (the rest hit the memo).
    public int Checks { get; private set; }
    public int Evaluations => _levels.Count;
    public AccessLevel Level(Guid objId)
    {
        Checks++;
        if (_levels.TryGetValue(objId, out var hit)) return hit;
        var level = Evaluate(objId);
        _levels[objId] = level;
        return level;
    }
    // Can the user view or edit this field? A field that is not separately controlled follows the object's
    // level; a separately controlled one needs at least View on the object and its own grant, memoized.
    public FieldAccess Field(Guid objId, Guid fieldId)
    {
        var level = Level(objId);
        if (!_session.ModelCollection.SeparatelyControlledFieldIds.Contains(fieldId))
            return ObjAccess.Follow(level);
        // A separately controlled field is hidden whenever the object itself is not viewable,
        // whatever its own grants say.
        if (level < AccessLevel.View) return FieldAccess.No;
        // Memoized per object and field pair.
        return _fieldLevels.TryGetValue((objId, fieldId), out var hit) ? hit
            : _fieldLevels[(objId, fieldId)] = Granted(_session, objId, fieldId, _memo);
    }
    // A field's grant against another session's state, such as one holding a pending write.
    public FieldAccess FieldAfter(DbSession state, Guid objId, Guid fieldId)
        => state.ModelCollection.SeparatelyControlledFieldIds.Contains(fieldId) is false
            ? FieldAccess.Edit
            // A fresh memo: the planner memoizes predicate work on current facts — keeping it would grant
            // from pre-write rows.
            : Granted(state, objId, fieldId, new(_memo.CurrentUser));

    // The first field-level grant whose predicate the object meets; none: hidden.
    private FieldAccess Granted(DbSession state, Guid objId, Guid fieldId, PathMemo memo)
        => _program is not null && _fieldGrants.TryGetValue(fieldId, out var fields)
            && fields.FirstOrDefault(h => PathEvaluation.Holds(state, _program, h.Item1, objId, memo)) is { Item2: var x and not 0 } ? x : FieldAccess.No;
    // One object's whole envelope in one call: its level, and the access to each separately controlled field
    // of its type.
    public ObjAccess Of(Guid objId)
    {
        var level = Level(objId);
        // An unreadable object or one of unknown type reports no field columns.
        if (level == AccessLevel.No || _session.ModelCollection.TryGetById<EntityDefinition>(_session.GetTypId(objId), out var describes) is false)
            return new(level, null);

        var gated = describes.GetSeparatelyControlledFields();
        if (gated.IsEmpty) return new(level, null);
        var columns = new FieldLevel[gated.Length];
        for (var i = 0; i < columns.Length; i++)
            columns[i] = new(gated[i].Id, Field(objId, gated[i].Id));
        return new(level, columns);
    }
    public bool ShowsHistory(Guid objId) => CanRun(BaseModelCommands.ViewHistory.Key, objId);

    public bool CanRun(string command, Guid objId = default)
    {
        // An unknown command runs nowhere.
        if (_session.ModelCollection.Commands.TryGetValue(command, out var x) is false) return false;
        // An unbound command has no object, so only grants that hold for any run can match it.
        if (x.IsBound is false) return Granted(x, Guid.Empty);
        return _runs.TryGetValue((command, objId), out var hit) ? hit
            : _runs[(command, objId)] = _session.Model.IsAssignable(_session.GetTypId(objId), x.BoundType!)
                && Level(objId) >= AccessLevel.View && Granted(x, objId);
    }

    // The unbound commands this principal may run.
    public string[] RunnableCommands
        => _runnable ??= [.. _session.ModelCollection.Commands.Values.Where(x => x.IsBound is false
            && Granted(x, Guid.Empty)).Select(x => x.Key).Order(StringComparer.Ordinal)];
    // Whether an action grant matches the command and either holds for any run or, given an object, its
    // predicate holds for that object.
    private bool Granted(CommandDeclaration command, Guid objId)
    {
        foreach (var (grant, predicate) in _actionGrants)
        {
            if (Matches(grant, command))
            {
                // A negative predicate index marks a grant with no condition.
                if (predicate < 0) return true;   // the grant holds for any run.
                // A predicate grant needs an object; with the empty id it never matches, so
                // unbound commands pass only on predicate-free grants.
                if (objId != Guid.Empty && PathEvaluation.Holds(_session, _program!, predicate, objId, _memo)) return true;
            }
        }
        return false;
    }
    // A named grant matches exactly its command; an unnamed grant matches every non-restricted command.
    private static bool Matches(string? grant, CommandDeclaration command) => grant is not null ? grant == command.Key
        : command.Restricted is false;
    // The access level the rules grant over an object: for a link, the more restrictive of its two ends;
    // otherwise the level of the first grant, highest first, whose predicate the object meets.
    private AccessLevel Evaluate(Guid objId)
    {
        if (_program is null) return AccessLevel.No;
        if (_session.ModelCollection.TryGetById<EntityDefinition>(_session.GetTypId(objId), out var describes) && describes.IsLink)
        {
            // A link without readable ends grants nothing.
            if (_session.GetLinkEnds(objId) is { A: var a, B: var b, FldA: var fa, FldB: var fb })
            {
                var first = End(a, fa);
                var second = End(b, fb);
                // The lower of the two end levels; equal ends give that level.
                return first >= second ? second : first;
            }
            return AccessLevel.No;
        }
        foreach (var (predicate, level) in _grants)
            if (PathEvaluation.Holds(_session, _program, predicate, objId, _memo)) return level;
        return AccessLevel.No;
    }
    private AccessLevel End(Guid objId, Guid fieldId)
    {
        // This recurses into Level for the end object, so an end's level is memoized too.
        var overall = Level(objId);
        if (!_session.ModelCollection.SeparatelyControlledFieldIds.Contains(fieldId)) return overall;

        var fields = Field(objId, fieldId);
        // Edit on the end field keeps the object's own level when that is already Edit or above;
        // otherwise the field grant caps it.
        if (fields == FieldAccess.Edit && overall >= AccessLevel.Edit) return overall;
        if (fields == FieldAccess.Edit) return AccessLevel.Edit;
        if (fields is FieldAccess.View) return AccessLevel.View;
        return AccessLevel.No;
    }

    private sealed class Grants
    {
        public readonly Dictionary<int, AccessLevel> Objects = [];
        public readonly Dictionary<Guid, Dictionary<int, FieldAccess>> Fields = [];
        public readonly List<EntityDefinition> Creatable = [];
        public readonly HashSet<(string?, int)> Actions = [];
    }

    internal AccessEvaluator(DbSession committed, Guid userId)
    {
        Access.RequireServerSnapshot(committed);
        _session = committed;
        _memo = new(userId);
        // The scope's arena backs the role and rule traversal, which all happens inside it.
        using var scope = committed.Arena.Scope();
        // An unknown user leaves the program null and every grant empty, so every decision is No.
        if (committed.TryGetObjFromGuid<Entities.User>(userId, out var user) is false) return;
        var rules = Access.CachedRules(committed);
        var grants = new Grants();
        // Stale rules are rebuilt once and collected again; the second pass's result is not
        // checked.
        if (Collect(rules, user, scope.Arena, grants) is false)
        {
            rules = Access.Rebuild(committed);
            grants = new();
            Collect(rules, user, scope.Arena, grants);
        }
        _program = rules.Program;
        // Highest level first, so Evaluate's first matching predicate yields the highest level any
        // role grants for it.
        _grants = [.. grants.Objects.Select(g => (g.Key, g.Value)).OrderByDescending(g => g.Value)];
        CreateTargets = [.. grants.Creatable.Select(target => target.Id).Distinct().Order()];
        _actionGrants = [.. grants.Actions];
        foreach (var (fieldId, fields) in grants.Fields)
            _fieldGrants[fieldId] = [.. fields.Select(g => (g.Key, g.Value)).OrderByDescending(g => g.Value)];
    }
    // Gathers the grants of every role the user holds; false when the compiled rules turn out to be stale.
    private static bool Collect(AccessRules rules, Entities.User user, Arena arena, Grants grants)
    {
        var session = user.DbSession;
        foreach (var role in user.Roles.In(arena))
        {
            foreach (var rule in role.ObjectRules.In(arena))
            {
                if (Reach(rules.ObjectRules, Entities.ObjectRule.TypId, rules, session, rule.ObjId, out var compiled) is false) return false;
                // A rule without a predicate, or whose predicate cannot run, grants nothing but
                // does not stop collection.
                if (compiled is { PredicateIndex: >= 0 and var p } && rules.Program.Predicates[p].IsRunnable)
                {
                    var level = Access.ToAccessLevel(role.ObjectRulesLink(rule).Level);
                    // Several roles may grant the same predicate; only the highest level is kept,
                    // and a missing key reads as the default level.
                    if (level > grants.Objects.GetValueOrDefault(p)) grants.Objects[p] = level;
                }
            }
            foreach (var rule in role.FieldRules.In(arena))
            {
                if (Reach(rules.FieldRules, Entities.FieldRule.TypId, rules, session, rule.ObjId, out var compiled) is false) return false;
                // Field grants of level No are dropped, so a field with only those has no entry
                // and reads as hidden.
                if (compiled is { PredicateIndex: var p } compiledRule && p >= 0 && rules.Program.Predicates[p].IsRunnable
                    && Access.ToFieldAccess(role.FieldRulesLink(rule).Level) is { } access and not FieldAccess.No)
                    foreach (var field in compiledRule.FieldIds)
                    {
                        if (grants.Fields.TryGetValue(field, out var byPredicate) is false) grants.Fields[field] = byPredicate = [];
                        // As with object grants, the highest access per predicate and field wins.
                        if (access > byPredicate.GetValueOrDefault(p)) byPredicate[p] = access;
                    }
            }
            foreach (var rule in role.CreateRules.In(arena))
            {
                if (Reach(rules.CreateRules, Entities.CreateRule.TypId, rules, session, rule.ObjId, out var compiled) is false) return false;
                if (compiled is { } access && access.Target is { } created) grants.Creatable.Add(created);
            }
            foreach (var rule in role.ActionRules.In(arena))
            {
                if (Reach(rules.ActionRules, Entities.ActionRule.TypId, rules, session, rule.ObjId, out var compiled) is false) return false;
                // Only rules that bind are kept; a negative predicate index is kept as an
                // unconditional grant.
                if (compiled is { Binds: true } actionRule
                    && (actionRule.PredicateIndex < 0 || rules.Program.Predicates[actionRule.PredicateIndex].IsRunnable))
                    grants.Actions.Add((actionRule.Command, actionRule.PredicateIndex));
            }
        }
        return true;
    }
    // Looks one rule up in its compiled table; false when the compiled rules are older than the rule.
    private static bool Reach<T>(Dictionary<Guid, T> compiled, Guid kind, AccessRules rules,
        DbSession session, Guid ruleId, out T? rule) where T : struct
    {
        // A rule compiled before its last change counts as stale, which makes the constructor
        // rebuild the rules and collect again.
        if (compiled.TryGetValue(ruleId, out var value)) { rule = value; return rules.BuiltAt >= session.LastChanged(ruleId); }
        rule = null;
        // Missing from the table is only right for an object that is not a rule of this kind.
        return session.Model.IsAssignable(session.GetTypId(ruleId), kind) is false;
    }
}
