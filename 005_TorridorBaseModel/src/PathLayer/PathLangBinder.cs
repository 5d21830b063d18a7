/*
 * Binds parsed path predicates against an entity model and builds one program whose nodes and
 * steps sit in pools shared by every predicate; bind methods return pool indices, with -1 for
 * nothing bound. The first overload takes each input type from the source, and the second parses
 * bare bodies paired with given input types. A single Binding then works in passes: it records
 * names, duplicates and input types; binds each body and checks its 'not' placement; gathers each
 * predicate's calls to find recursion through 'not'; and marks callers of erroneous predicates
 * until nothing changes. Errors are collected per predicate through a current list that is
 * switched before each predicate is handled.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Torridor.BaseModel.Entities;
using Torridor.Data.Model;
using Torridor.Data.Predicates;

namespace Torridor.BaseModel.PathLayer;

/// <summary>
/// Binds the AST produced by <see cref="PathLangParser"/> onto a model.  Every named member is
/// resolved, and every literal goes through <see cref="PathCompare"/>.  Problems do not
/// stop the binding: they come back as diagnostics on the predicates they belong to.
/// </summary>
public static class PathLangBinder
{
    /// <summary>Binds every predicate defined in the source.</summary>
    public static PathProgram Bind (ModelCollection model, PathLangParseResult parse)
    {
        // No given types, so each predicate's input type is resolved from the name written in its
        // source.
        return new Binding (model, parse.Predicates, null).Bind ();
    }

    /// <summary>Binds predicate bodies, each against its given input type.</summary>
    public static PathProgram Bind (
        ModelCollection model,
        IReadOnlyList<(EntityDefinition InputType, string Body)> bodies)
    {
        // Bodies are parsed in order, so predicate i and types[i] stay paired by index all the way
        // through the binder.
        var predicates = new List<AstPredicate> (bodies.Count);
        var types = new EntityDefinition[bodies.Count];
        for (var i = 0 ; i < bodies.Count ; i++)
        {
            types[i] = bodies[i].InputType;
            predicates.Add (PathLangParser.ParseBody (bodies[i].Body));
        }
        return new Binding (model, predicates, types).Bind ();
    }

    /// <summary>One run of the binder; fields instead of threading a context through every method.</summary>
    private sealed class Binding
    {
        private ModelCollection _model;
        private List<AstPredicate> _predicates;
        private EntityDefinition[]? _givenTypes;
        /// <summary>
        /// Node pool for every predicate; a node refers to others by their position here, and
        /// positions never change because nodes are only appended.
        /// </summary>
        private readonly List<PathNode> _nodes;
        /// <summary>
        /// Step pool; steps link to each other by index through Next and Body, and a repeat's last
        /// step links back to its loop step.
        /// </summary>
        private readonly List<PathStep> _steps;
        /// <summary>
        /// Maps a name to its predicate's position, only for non-empty names defined exactly once.
        /// </summary>
        private readonly Dictionary<string, int> _predicateIndex;
        /// <summary>
        /// Names defined more than once; calls to them are refused rather than bound to either
        /// definition.
        /// </summary>
        private readonly HashSet<string> _duplicates;
        /// <summary>
        /// Input type per predicate, null when it could not be resolved; in that case the body is
        /// not bound.
        /// </summary>
        private readonly EntityDefinition?[] _inputTypes;
        /// <summary>
        /// Entries stay null until the first pass of Bind fills them, which is why later reads use
        /// '!'.
        /// </summary>
        private readonly List<PathLangDiagnostic>?[] _diagnostics;
        /// <summary>
        /// Root node index of each predicate's body, or -1 when the body did not bind.
        /// </summary>
        private readonly int[] _bodies;
        /// <summary>
        /// The model's User entity when it holds one under User.TypId; without it every CurrentUser
        /// comparison is refused.
        /// </summary>
        private readonly EntityDefinition? _user;
        /// <summary>Where the next diagnostic goes; switched per predicate.</summary>
        private List<PathLangDiagnostic> _current;
        /// <summary>The 'this' of the predicate being bound.</summary>
        private EntityDefinition _input;
        /// <summary>Set by <see cref="Invalid"/>; reported once per predicate when no error explains it.</summary>
        private bool _incomplete;

        /// <summary>One run of the binder over the predicates.</summary>
        public Binding (
            ModelCollection model, List<AstPredicate> predicates, EntityDefinition[]? inputTypes)
        {
            _nodes = new List<PathNode> ();
            _steps = new List<PathStep> ();
            _predicateIndex = new Dictionary<string, int> (StringComparer.Ordinal);
            _duplicates = new HashSet<string> (StringComparer.Ordinal);
            _model = model;
            _predicates = predicates;
            _givenTypes = inputTypes;
            _inputTypes = new EntityDefinition?[_predicates.Count];
            _diagnostics = new List<PathLangDiagnostic>?[_predicates.Count];
            _bodies = new int[_predicates.Count];
            _user = _model.TryGetById<EntityDefinition> (User.TypId, out var user) ? user : null;
            // Placeholder only; Bind points this at each predicate's own list before anything can
            // report into it.
            _current = new List<PathLangDiagnostic> ();
        }

        /// <summary>Runs it.</summary>
        public PathProgram Bind ()
        {
            var count = _predicates.Count;
            // Names are gathered up front so the duplicate check also sees predicates defined
            // later in the source.
            var names = _predicates.Select (x => x.Name.Text.ToString ()).ToArray ();

            for (var p = 0 ; p < count ; p++)
            {
                // Starts from the parser's diagnostics, copied, so the binder's errors go into a
                // new list and not into the parse result.
                _diagnostics[p] = _predicates[p].Diagnostics.ToList ();
                _current = _diagnostics[p]!;
                var name = _predicates[p].Name.Text;
                // A duplicate is reported on every copy and none of them is indexed; for example,
                // two predicates named 'a' both get the error and neither can be called. Empty
                // names are neither indexed nor checked.
                if (
                    !name.IsEmpty
                    && Array.FindAll (names, x => x == names[p]).Length > 1
                    )
                {
                    _duplicates.Add (names[p]);
                    Error ($"Predicate '{name}' is defined more than once", name);
                }
                else if (!name.IsEmpty)
                    _predicateIndex.Add (names[p], p);
                // A failed resolution is reported by ResolveType and leaves null, except for an
                // empty type name, which adds no message.
                _inputTypes[p] = _givenTypes == null ? ResolveType (_predicates[p].InputType) : _givenTypes[p];
            }

            // Bodies are bound in a second pass because a call looks up the callee's index and
            // input type, and the callee may be defined later.
            for (var p = 0 ; p < count ; p++)
            {
                _current = _diagnostics[p]!;
                // Reset per predicate so that only Invalid calls made while binding this body
                // count.
                _incomplete = false;
                // Runs on the AST alone, so 'not' placement is checked even when the input type
                // did not resolve.
                CheckNegation (_predicates[p].Body, false);
                if (_inputTypes[p] is { } input)
                {
                    _input = input;
                    // _input must be set first, since BindPath and calls on 'this' read it instead
                    // of the narrowed type.
                    _bodies[p] = Bind (_predicates[p].Body, input, null).Index;
                }
                else
                {
                    // Nothing is bound without an input type; the -1 body later gives an empty
                    // call list.
                    _bodies[p] = Invalid ();
                }
                // A generic error appears only when a missing node has no error to explain it,
                // such as an empty input type name with no parse error.
                if (_incomplete && !HasErrors (p))
                    Error ("The predicate is incomplete", _predicates[p].Range);
            }

            // The pools are frozen here; every index taken while binding still points at the same
            // entry in the arrays.
            var nodes = _nodes.ToArray ();
            var steps = _steps.ToArray ();
            // For each predicate, the predicate calls found in its body together with whether each
            // sits under a negation.
            var calls = new (int Callee, bool Negated) [count][];
            for (var p = 0 ; p < count ; p++)
            {
                calls[p] = _bodies[p] < 0
                    ? Array.Empty<(int, bool)> ()
                    : PathAnalysis.Uses (nodes, steps, _bodies[p], false)
                        .Where (x => x.Kind == PathUseKind.PredicateCall)
                        .Select (x => (x.Callee, x.Negated))
                        .ToArray ();
            }
            for (var p = 0 ; p < count ; p++)
            {
                foreach (var (callee, negated) in calls[p])
                {
                    // A negated call is a cycle when the callee can reach the caller again;
                    // Reachable includes its start, so 'not p' inside p is caught. For a calling
                    // 'not b' and b calling a, Reachable(b) holds a, so a is reported; b is
                    // reported only if it negates a call too.
                    if (negated && Reachable (callee, calls) [p])
                    {
                        // Error writes into _current, so it must point at this predicate's list
                        // first.
                        _current = _diagnostics[p]!;
                        Error ($"Predicate '{_predicates[p].Name}' depends on itself through 'not'", _predicates[p].Name.Text);
                        // One report per predicate is enough, whatever the number of negated calls
                        // that close a cycle.
                        break;
                    }
                }
            }

            // Computed after the cycle check, so a predicate flagged there counts as erroneous
            // too.
            var erred = new bool[count];
            for (var p = 0 ; p < count ; p++)
                erred[p] = HasErrors (p);
            // Repeats until a full pass marks nothing, so errors reach callers in any order of
            // definition. With a calling b, b calling c, and c in error, one pass may mark only b
            // and the next marks a. Each repeat marks at least one more predicate and none is
            // unmarked, so the loop ends.
            for (var changed = true; changed ;)
            {
                changed = false;
                for (var p = 0 ; p < count ; p++)
                {
                    if (erred[p])
                        continue;
                    foreach (var (callee, _) in calls[p])
                    {
                        // Only the first erroneous callee is named; the caller is then skipped in
                        // later passes.
                        if (erred[callee])
                        {
                            _current = _diagnostics[p]!;
                            Error ($"Calls '{_predicates[callee].Name}', which has errors", _predicates[p].Name.Text);
                            erred[p] = true;
                            changed = true;
                            break;
                        }
                    }
                }
            }

            // A predicate is runnable only if neither it nor anything it calls, directly or
            // indirectly, has an error.
            var predicates = new PathPredicate[count];
            for (var p = 0 ; p < count ; p++)
            {
                predicates[p] = new PathPredicate
                {
                    Name = _predicates[p].Name.Text.ToString (),
                    InputType = _inputTypes[p],
                    IsRunnable = !erred[p],
                    Diagnostics = _diagnostics[p]!.ToArray (),
                    Body = _bodies[p],
                };
            }
            // The predicates and the frozen pools go to PathAnalysis.Finish before being wrapped
            // in the program.
            PathAnalysis.Finish (predicates, nodes, steps);

            return new PathProgram
            {
                Model = _model,
                Predicates = predicates,
                Nodes = nodes,
                Steps = steps,
            };
        }

        /// <summary>Binds a condition to the current node; <paramref name="link"/> is the reference a <c>link</c> names.</summary>
        private (int Index, EntityDefinition Type) Bind (AstExpr expr, EntityDefinition type, ReferenceField? link)
        {
            // Returns the node index together with the type that holds after this condition; only
            // guards, and ANDs that contain them, change the type.
            switch (expr)
            {
                case AstLogicalExpr { Op: AstLogicalOp.And }:
                    return BindAnd (expr, type, link);
                case AstLogicalExpr logical:
                    {
                        // Both sides get the same incoming type, and the OR returns it unchanged,
                        // so a guard on one side narrows nothing outside the OR.
                        var left = Bind (logical.Left, type, link).Index;
                        var right = Bind (logical.Right, type, link).Index;
                        return (
                            AddNode (new PathNode
                            {
                                Kind = PathNodeKind.Or,
                                Left = left,
                                Right = right,
                            }),
                            type);
                    }
                // The type after a NOT is its incoming type, so a guard inside it narrows nothing
                // outside.
                case AstNotExpr { Operand: var operand }:
                    return (
                        AddNode (new PathNode { Kind = PathNodeKind.Not, Left = Bind (operand, type, link).Index }),
                        type);
                case AstCallExpr call:
                    return (BindCall (call, type), type);
                case AstPathExpr path:
                    // A path always starts from the predicate's input, not from the current type,
                    // so a path inside a step filter still starts at this object.
                    return (BindPath (path), type);
                case AstTypeTestExpr test:
                    return BindGuard (test.TypeName, type);
                // The guard is bound first and the field is looked up on the narrowed type; both
                // are joined by an AND, and the narrowed type flows outward.
                case AstFieldCompareExpr { TypeGuard: { } guard } compare:
                    {
                        var (guardIndex, narrowed) = BindGuard (guard, type);
                        var compareIndex = BindFieldCompare (compare, narrowed);
                        return (
                            AddNode (
                                new PathNode
                                {
                                    Kind = PathNodeKind.And,
                                    Left = guardIndex,
                                    Right = compareIndex,
                                }),
                            narrowed);
                    }
                case AstFieldCompareExpr compare:
                    return (BindFieldCompare (compare, type), type);
                case AstLinkCompareExpr compare:
                    // link is non-null only inside the filter of a reference step, where BindSteps
                    // passes the reference down.
                    return (BindLinkCompare (compare, link), type);
                default:
                    // Any other expression, such as an error node, binds to -1 and marks the
                    // predicate incomplete.
                    return (Invalid (), type);
            }
        }

        /// <summary>
        /// Binds an AND: the type guards among its operands first, left to right, each narrowing the
        /// type, then the other operands against the narrowed type; the operands are joined left to right.
        /// </summary>
        private (int Index, EntityDefinition Type) BindAnd (AstExpr expr, EntityDefinition type, ReferenceField? link)
        {
            // For example, 'x = 1 and $(Sub)' on Base gives two operands; the guard is bound
            // first, so x is looked up on Sub when Sub is a subtype of Base.
            var operands = new List<AstExpr> ();
            FlattenAnd (expr, operands);

            var indices = new int[operands.Count];
            var current = type;
            for (var i = 0 ; i < operands.Count ; i++)
            {
                // Guards narrow one after another, each starting from the type the previous guard
                // left.
                if (IsGuard (operands[i]))
                    (indices[i], current) = Bind (operands[i], current, link);
            }
            for (var i = 0 ; i < operands.Count ; i++)
            {
                if (!IsGuard (operands[i]))
                    indices[i] = Bind (operands[i], current, link).Index;
            }

            // An AND always flattens to at least two operands; the result nests to the left, so a,
            // b, c become And(And(a, b), c). An operand index may be -1.
            var node = indices[0];
            for (var i = 1 ; i < indices.Length ; i++)
                node = AddNode (new PathNode { Kind = PathNodeKind.And, Left = node, Right = indices[i] });
            return (node, current);
        }

        /// <summary>Whether an operand names a type to narrow to.</summary>
        private static bool IsGuard (AstExpr expr)
        {
            return expr is AstTypeTestExpr
                   || expr is AstFieldCompareExpr { TypeGuard: not null };
        }

        /// <summary>The operands of a run of <c>and</c>s, left to right; other operators are left.</summary>
        private static void FlattenAnd (AstExpr expr, List<AstExpr> operands)
        {
            // Only ANDs are opened; 'a and (b or c) and d' gives a, (b or c), d.
            if (expr is AstLogicalExpr { Op: AstLogicalOp.And } logical)
            {
                FlattenAnd (logical.Left, operands);
                FlattenAnd (logical.Right, operands);
            }
            else
            {
                operands.Add (expr);
            }
        }

        /// <summary>A call to another predicate, on the object or on a member reference field's target.</summary>
        private int BindCall (AstCallExpr call, EntityDefinition current)
        {
            // No message is added here for an erroneous argument, only the incomplete mark.
            if (call.Argument is AstErrorExpr)
                return Invalid ();

            var onThis = call.Argument is AstThisExpr;
            // A call on 'this' checks against the predicate's input; otherwise against the current
            // type, which inside a reference filter is the narrowed target.
            var input = onThis ? _input : current;
            var name = call.PredicateName.Text.ToString ();
            // Checked before the index lookup, because duplicates are missing from the index and
            // would otherwise be reported as unknown.
            if (_duplicates.Contains (name))
            {
                Error ($"Predicate '{name}' is defined more than once, so a call to it does not bind", call.PredicateName.Text);
                return Invalid ();
            }
            if (!_predicateIndex.TryGetValue (name, out var callee))
            {
                // An empty name adds no message and only marks the predicate incomplete.
                if (name.Length > 0)
                    Error ($"Unknown predicate '{name}'", call.PredicateName.Text);
                return Invalid ();
            }

            var takes = _inputTypes[callee];
            // Types are compatible when either is a subtype of the other: with takes Base, both
            // Sub and Base pass, and only unrelated types fail. The node is still added after the
            // error, and no check is made when the callee's type is unknown.
            if (takes != null && !input.IsSubtypeOf (takes) && !takes.IsSubtypeOf (input))
                Error ($"Predicate '{name}' takes '{takes.FullKey}', which '{input.FullKey}' can never be", call.PredicateName.Text);

            return AddNode (new PathNode { Kind = PathNodeKind.PredicateCall, Predicate = callee, OnThis = onThis });
        }

        /// <summary>A path from this object: its filter, if any, joined with a root node over its steps.</summary>
        private int BindPath (AstPathExpr path)
        {
            // Starts from the predicate's input type, and a leading filter may narrow it for the
            // steps.
            var type = _input;

            var prior = -1;
            if (path.Filter is { } filter)
            {
                var (condition, narrowed) = Bind (filter.Condition, type, null);
                prior = condition;
                type = narrowed;
            }

            var first = -1;
            var last = -1;
            // The type reached is not used here; when a step fails, first keeps whatever was
            // chained before it.
            BindSteps (path.Steps, type, ref first, ref last);

            // Without a filter the result is always a Root node, even when no step bound and first
            // is -1.
            if (prior < 0)
                return AddNode (new PathNode { Kind = PathNodeKind.Root, Step = first });
            // A filter with no bound steps stands alone.
            if (first < 0)
                return prior;
            var root = AddNode (new PathNode { Kind = PathNodeKind.Root, Step = first });
            // Both present: the filter on this object must hold and the steps must match.
            return AddNode (new PathNode { Kind = PathNodeKind.And, Left = prior, Right = root });
        }

        /// <summary>
        /// Binds steps in chain order, following references and narrowing through filters on the way.
        /// Returns the type reached, or null when a step could not be bound.
        /// </summary>
        private EntityDefinition? BindSteps (IReadOnlyList<AstPathStep> steps, EntityDefinition type, ref int first, ref int last)
        {
            foreach (var step in steps)
            {
                switch (step)
                {
                    case AstAsoStep aso:
                        {
                            // A failed lookup stops the chain; steps already chained stay in the
                            // pool.
                            if (ResolveMember<ReferenceField> (type, aso.AssocName, "reference") is not { } reference)
                            {
                                Invalid ();
                                return null;
                            }
                            type = reference.OtherEntity;
                            var filter = -1;
                            if (aso.Filter is { } asoFilter)
                            {
                                // The filter sees the referenced entity and gets the reference as
                                // link, so 'link' comparisons inside it resolve against the link
                                // entity.
                                var (condition, narrowed) = Bind (asoFilter.Condition, type, reference);
                                filter = condition;
                                type = narrowed;
                            }
                            // Target records the reference's declared target even when the filter
                            // narrowed it; only the steps that follow use the narrowed type.
                            Chain (ref first, ref last, AddStep (new PathStep
                            {
                                Kind = PathStepKind.Aso,
                                Reference = reference,
                                Target = reference.OtherEntity,
                                Filter = filter,
                                Next = -1,
                                Body = -1,
                            }));
                            break;
                        }
                    case AstRepeatStep repeat:
                        {
                            if (repeat.Steps.Length == 0)
                            {
                                Error ("A repeat needs at least one step", repeat.Range);
                                return null;
                            }
                            // The loop step is added before its body so RepeatEnd can point back
                            // at its index.
                            var loop = AddStep (new PathStep
                            {
                                Kind = PathStepKind.Repeat,
                                Target = type,
                                Filter = -1,
                                Next = -1,
                                Body = -1,
                            });
                            var bodyFirst = -1;
                            var bodyLast = -1;
                            // The body is bound as its own chain starting from the loop's type.
                            if (BindSteps (repeat.Steps, type, ref bodyFirst, ref bodyLast) is not { } end)
                                return null;
                            // The body must end on a type that can start it again; if it starts at
                            // type A and ends at an unrelated type B, this error is raised, and
                            // binding goes on.
                            if (!end.IsSubtypeOf (type))
                                Error ($"The steps in repeat end at '{end.FullKey}', which is not assignable to '{type.FullKey}' where they start", repeat.Range);
                            // RepeatEnd closes the body and points back to the loop, making a
                            // cycle in the step graph.
                            Chain (ref bodyFirst, ref bodyLast, AddStep (new PathStep
                            {
                                Kind = PathStepKind.RepeatEnd,
                                Filter = -1,
                                Next = loop,
                                Body = -1,
                            }));
                            var filter = -1;
                            if (repeat.Filter is { } repeatFilter)
                            {
                                // The repeat's filter is bound after its body, against the
                                // starting type, and narrows the type for the steps that follow.
                                var (condition, narrowed) = Bind (repeatFilter.Condition, type, null);
                                filter = condition;
                                type = narrowed;
                            }
                            // The span is taken only after the body and filter are bound, because
                            // adding to the list can move its storage; writing through it changes
                            // the stored entries.
                            var pool = CollectionsMarshal.AsSpan (_steps);
                            pool[loop].Body = bodyFirst;
                            pool[loop].Filter = filter;
                            // The loop's own Next is set later by Chain, only if another step
                            // follows it.
                            Chain (ref first, ref last, loop);
                            break;
                        }
                }
            }
            return type;
        }

        /// <summary>Appends a step to a chain.</summary>
        private void Chain (ref int first, ref int last, int index)
        {
            // An empty chain has first -1; for example, adding 5 and then 7 sets first to 5, step
            // 5's Next to 7, and last to 7.
            if (first < 0)
                first = index;
            else
                CollectionsMarshal.AsSpan (_steps) [last].Next = index;
            last = index;
        }

        /// <summary>A type guard; it narrows the type only when the guard is a subtype of it.</summary>
        private (int Index, EntityDefinition Type) BindGuard (AstIdent name, EntityDefinition type)
        {
            // An unknown type leaves the incoming type unchanged.
            if (ResolveType (name) is not { } guard)
                return (Invalid (), type);
            // An unrelated guard is reported but still yields an IsType node.
            if (!guard.IsSubtypeOf (type) && !type.IsSubtypeOf (guard))
                Error ($"Type guard '{guard.FullKey}' can never match '{type.FullKey}'", name.Text);
            var index = AddNode (new PathNode { Kind = PathNodeKind.IsType, Type = guard });
            // With type Sub and guard Base the type stays Sub; it becomes the guard only when the
            // guard is the more specific type.
            return (index, guard.IsSubtypeOf (type) ? guard : type);
        }

        /// <summary>A comparison of a stored field with a literal, on this object.</summary>
        private int BindFieldCompare (AstFieldCompareExpr compare, EntityDefinition type)
        {
            // The editor's own marker, defined on BaseModel::User and its subtypes.
            if (compare.FieldName.Text.Span.SequenceEqual ("CurrentUser".AsSpan ()))
            {
                // Only the exact name CurrentUser takes this path, so 'Model::CurrentUser' skips
                // it and resolves as a normal field.
                if (type.GetAllFieldDefinitions ().Any (x => x.Key == "CurrentUser"))
                {
                    Error ($"'{type.FullKey}' has a field named 'CurrentUser', which the CurrentUser pseudo-field would shadow; qualify the field as 'Model::CurrentUser'", compare.FieldName.Text);
                    return Invalid ();
                }
                // The object must be known to be a User, for example by an earlier guard in the
                // same AND.
                if (_user == null || !type.IsSubtypeOf (_user))
                {
                    Error ($"'CurrentUser' is defined on 'BaseModel::User' and its subtypes, not on '{type.FullKey}'; narrow it with a type guard such as $(User)", compare.FieldName.Text);
                    return Invalid ();
                }
                // The editor compares it to nothing else.
                if (compare.Value is not AstBoolLiteral { Value: var expected } ||
                    (compare.Op is not CompareOp.Eq and not CompareOp.NotEq))
                {
                    Error ("'CurrentUser' compares with '=' or '!=' against true or false", compare.Range);
                    return Invalid ();
                }
                // Expected folds the operator into one flag: '= true' and '!= false' give true, '=
                // false' and '!= true' give false.
                return AddNode (new PathNode
                {
                    Kind = PathNodeKind.CurrentUser,
                    Expected = (compare.Op == CompareOp.Eq) == expected,
                });
            }
            // An unresolved field has already been reported by ResolveMember.
            if (ResolveMember<FieldDefinition> (type, compare.FieldName, "field") is not { } field)
                return Invalid ();
            return BindCompare (field, compare.FieldName, compare.Op, compare.Value, PathNodeKind.Field);
        }

        /// <summary>A comparison written after <c>link</c>, against the reference being followed.</summary>
        private int BindLinkCompare (AstLinkCompareExpr compare, ReferenceField? link)
        {
            if (link == null)
            {
                Error ("'link' is only valid in the filter of a reference step", compare.Range);
                return Invalid ();
            }
            // Link fields are looked up on the reference's link entity, not on the target entity.
            if (ResolveMember<FieldDefinition> (link.Reference.LinkEntity, compare.FieldName, "link field") is not { } field)
                return Invalid ();
            return BindCompare (field, compare.FieldName, compare.Op, compare.Value, PathNodeKind.Link);
        }

        /// <summary>A literal against a stored field, converted and checked by <see cref="PathCompare"/>.</summary>
        private int BindCompare (FieldDefinition field, AstIdent name, CompareOp op, AstLiteral literal, PathNodeKind kind)
        {
            // No message is added here for an erroneous literal, only the incomplete mark.
            if (literal is AstErrorLiteral)
                return Invalid ();

            using var json = LiteralJson (literal);
            // The literal's source text is passed along with its JSON value.
            var (node, error) = PathCompare.Node (_model, field, op, json.RootElement, literal.Range.ToString (), kind);
            if (error is { } e)
            {
                // The error is placed on the field name or on the literal, whichever PathCompare
                // marks.
                Error (e.Message, e.AtField ? name.Text : literal.Range);
                return Invalid ();
            }
            return AddNode (node);
        }

        /// <summary>The literal as JSON, for <see cref="PathCompare"/>.</summary>
        private static JsonDocument LiteralJson (AstLiteral literal)
        {
            try
            {
                var buffer = new ArrayBufferWriter<byte> ();
                // Disposing the writer flushes it, so the buffer is complete only after this
                // statement.
                using (var writer = new Utf8JsonWriter (buffer))
                    WriteJson (writer, literal);
                // Nothing is written for an unmatched literal kind, and parsing that empty buffer
                // throws, which leads to the fallback below.
                return JsonDocument.Parse (buffer.WrittenMemory);
            }
            catch (Exception)
            {
                // A value the converters do not know: they answer with an error message like any other.
                return JsonDocument.Parse ("null");
            }
        }

        /// <summary>The token as the JSON that means the same value.</summary>
        private static void WriteJson (Utf8JsonWriter writer, AstLiteral literal)
        {
            switch (literal)
            {
                case AstBoolLiteral { Value: var value }: writer.WriteBooleanValue (value); break;
                // The number's source text is copied as-is, with validation enabled by the false
                // argument.
                case AstNumberLiteral { Raw: var raw }: writer.WriteRawValue (raw.Span, false); break;
                case AstStringLiteral { Raw: var raw }: writer.WriteStringValue (Unescape (raw.Span)); break;
                case AstEnumLiteral { Option: var option }: writer.WriteStringValue (option.Text.Span); break;
            }
        }

        /// <summary>The characters inside a quoted token, with each backslash escape reduced to the character it escapes.</summary>
        private static string Unescape (ReadOnlySpan<char> raw)
        {
            // Without a backslash the text is returned as it is.
            if (raw.IndexOf ('\\') < 0)
                return raw.ToString ();
            var builder = new StringBuilder (raw.Length);
            for (var i = 0 ; i < raw.Length ; i++)
            {
                // The backslash is dropped and the next character kept as it stands: 'a\"b' gives
                // 'a"b' and '\n' gives 'n'; a trailing lone backslash is kept.
                if (raw[i] == '\\' && i + 1 < raw.Length)
                    i++;
                builder.Append (raw[i]);
            }
            return builder.ToString ();
        }

        /// <summary>A type name, or null after reporting that it is unknown.</summary>
        private EntityDefinition? ResolveType (AstIdent name)
        {
            var text = name.Text.ToString ();
            // An empty name, usually left after a parse error, returns null without a message.
            if (text.Length == 0)
                return null;
            var result = ModelNames.ResolveType (_model, text, out var problem);
            // The result is returned even when a problem was reported.
            if (problem != null)
                Error (problem, name.Text);
            return result;
        }

        /// <summary>A member reachable from a type, or null after reporting why it is not.</summary>
        private T? ResolveMember<T> (EntityDefinition type, AstIdent name, string what) where T : class, IField
        {
            var text = name.Text.ToString ();
            // Empty names return null without a message, as in ResolveType.
            if (text.Length == 0)
                return null;
            var result = ModelNames.ResolveMember<T> (type, text, what, out var problem);
            if (problem != null)
                Error (problem, name.Text);
            return result;
        }

        /// <summary>
        /// Reports a <c>not</c> with nothing that could match alongside it, where <paramref name="covered"/>
        /// is whether an enclosing AND has another term to supply the match.  The operand itself is
        /// still checked.
        /// </summary>
        private void CheckNegation (AstExpr expr, bool covered)
        {
            // Only NOT and the logical operators are visited; other expressions, including paths
            // and their filters, are not entered, so a 'not' inside a filter is never reported
            // here.
            switch (expr)
            {
                case AstNotExpr { Operand: var operand, Range: var range }:
                    if (!covered)
                    {
                        // For example, 'not a' alone, or either side of 'not a or b' at the top
                        // level, is reported.
                        Error ("'not' needs a positive part next to it: use it inside a filter, or under an AND that has a term without 'not'", range);
                    }
                    // The operand inherits the same cover, so in 'not not a' at the top both NOTs
                    // are reported.
                    CheckNegation (operand, covered);
                    break;
                case AstLogicalExpr { Op: AstLogicalOp.And }:
                    {
                        var operands = new List<AstExpr> ();
                        FlattenAnd (expr, operands);
                        // A NOT operand is covered by any positive operand; a positive one needs
                        // another positive beside it. In 'a and not b' the 'not b' is covered; in
                        // 'not a and not b' both are reported; in '(not a or b) and c' the OR has
                        // c beside it, so its 'not a' is covered.
                        var positives = operands.Count (x => x is not AstNotExpr);
                        foreach (var operand in operands)
                            CheckNegation (operand, covered || positives > (operand is AstNotExpr ? 0 : 1));
                        break;
                    }
                case AstLogicalExpr logical:
                    CheckNegation (logical.Left, covered);
                    CheckNegation (logical.Right, covered);
                    break;
            }
        }

        /// <summary>Predicates reachable from <paramref name="from"/> through the calls, itself included.</summary>
        private static bool[] Reachable (int from, (int Callee, bool Negated)[][] calls)
        {
            // Depth-first with an explicit stack; a predicate is marked when popped, so cycles end
            // at the visited check.
            var reached = new bool[calls.Length];
            var pending = new Stack<int> ();
            pending.Push (from);
            while (pending.TryPop (out var current))
            {
                if (reached[current])
                    continue;
                reached[current] = true;
                foreach (var (callee, _) in calls[current])
                    pending.Push (callee);
            }
            return reached;
        }

        /// <summary>Whether a predicate already has an error diagnostic.</summary>
        private bool HasErrors (int predicate)
        {
            // Parser diagnostics count too, since they are copied into the same list.
            return _diagnostics[predicate]!.Exists (x => x.Severity == PathLangDiagnosticSeverity.Error);
        }

        /// <summary>Adds a node to the shared pool.</summary>
        private int AddNode (PathNode node)
        {
            _nodes.Add (node);
            return _nodes.Count - 1;
        }

        /// <summary>Adds a step to the shared pool.</summary>
        private int AddStep (PathStep step)
        {
            _steps.Add (step);
            return _steps.Count - 1;
        }

        /// <summary>No node: marks the predicate incomplete and returns -1.</summary>
        private int Invalid ()
        {
            // -1 is the no-node index throughout; no message is added here, so the caller or the
            // final incomplete check reports it.
            _incomplete = true;
            return -1;
        }

        /// <summary>
        /// Adds an error positioned in the predicate's source, with its line and column.
        /// </summary>
        private void Error (string message, TextView span)
        {
            var line = 1;
            var column = 1;
            // Start is clamped into the source, so a negative start gives 1:1 and one past the end
            // counts the whole text.
            for (var i = 0 ; i < Math.Clamp (span.Start, 0, span.Source.Length) ; i++)
            {
                if (span.Source[i] == '\n')
                {
                    line++;
                    column = 1;
                }
                else
                {
                    // Every other UTF-16 character, including a carriage return, adds one column.
                    column++;
                }
            }
            _current.Add (new PathLangDiagnostic (PathLangDiagnosticSeverity.Error, message, line, column, span));
        }
    }
}
