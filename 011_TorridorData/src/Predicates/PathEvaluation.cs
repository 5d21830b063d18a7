using System.Buffers;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Diagnostics;


namespace Torridor.Data.Predicates;


/// <summary>Drives a bound path program.</summary>
public static class PathEvaluation
{
    /// <summary>How deep calls, walks and repetitions nest before an evaluation answers unknown.</summary>
    private const int MaxDepth = 256;


    /// <summary>The field types and searches whose comparison or filtering has thrown, so one failure per type is logged.</summary>
    private static readonly ConcurrentDictionary<object, byte> FailedFieldTypes = new();


    /// <summary>Tells whether this is the first failure logged for the field type.</summary>
    internal static bool FirstFailure(object fieldType) => FailedFieldTypes.TryAdd(fieldType, 0);


    /// <summary>
    /// The checks of one object against several predicates, sharing their traversals.
    /// </summary>
    /// <remarks>
    /// One evaluation serves every check, so its tables are allocated and grown once rather than anew with every check.
    /// </remarks>
    internal sealed class Batch: IDisposable
    {
        private PathEvaluation.Evaluation _evaluation;


        /// <summary>Creates a batch reading through the given reader.</summary>
        public Batch(DbSession session, PathProgram program, IAccess reader, PathMemo memo)
        {
            // Batches keep no witness, so their evaluation always shares memoized walks.
            _evaluation = new PathEvaluation.Evaluation(session, program, memo.CurrentUser, reader, false, memo);
        }


        /// <summary>Tells whether the predicate holds of the object.</summary>
        public bool Holds(int predicate, Guid objId, Guid from = default) =>
            _evaluation.Call(predicate, objId, Guid.Empty, from) == PathEvaluation.Truth.True;


        /// <summary>Tells whether the node holds of the object, evaluated outside any predicate call.</summary>
        public bool HoldsAt(int node, Guid objId) => _evaluation.EvalIsolated(node, objId, Guid.Empty) == PathEvaluation.Truth.True;


        public void Dispose() => _evaluation.Return();
    }


    private enum Truth: byte
    {
        False,
        True,
        Unknown
    }


    private readonly record struct Frame(int Predicate, Guid Obj, Guid TypId);


    /// <summary>One object a repetition reached, with the queue position it was reached from and the range of the hops that led to it.</summary>
    private readonly record struct Reached(Guid Node, Guid TypId, int Parent, int HopStart, int HopCount, bool Tainted);


    /// <summary>One entry of the visited log, which the open addressed buckets index into.</summary>
    /// <remarks>An entry holds no reference, so clearing a table the backing array keeps is enough to forget its previous contents.</remarks>
    private readonly record struct Visited(int Serial, Guid Node, bool Tainted);


    public static PathCheck Check(DbSession session, PathProgram program, int predicate, Guid objId, Guid currentUser, bool witness = false)
    {
        int _;
        return Check(session, program, predicate, objId, currentUser, witness, null, out _);
    }


    /// <summary>Tells whether the predicate holds of the object, sharing the memo's walks.</summary>
    public static bool Holds(DbSession session, PathProgram program, int predicate, Guid objId, PathMemo memo)
    {
        int _;
        return Check(session, program, predicate, objId, memo.CurrentUser, false, memo, out _).Holds;
    }


    /// <summary>Tells whether the predicate can run with the program, logging once a program bound against another model than the session's.</summary>
    internal static bool CanRun(DbSession session, PathProgram program, int predicate)
    {
        // The unsigned cast rejects negative indices in the same comparison as ones that are too
        // large.
        if ((uint) predicate >= (uint) program.Predicates.Length || !program.Predicates[predicate].IsRunnable)
        {
            return false;
        }
        if (ReferenceEquals(session.ModelCollection, program.Model))
        {
            return true;
        }
        // The exchange lets only the first mismatch per program log, even across threads.
        if (Interlocked.Exchange(ref program.MismatchLogged, 1) == 0)
        {
            Logging.Log(LogFlags.Falsified,
                $"PathLang: a program with '{program.Predicates[predicate].Name}' was bound against another model than the session's; rebind it after a model change");
        }
        return false;
    }


    internal static PathCheck Check(DbSession session, PathProgram program, int predicate, Guid objId, Guid currentUser, bool witness, PathMemo? memo, out int expansions)
    {
        expansions = 0;
        if (!CanRun(session, program, predicate))
        {
            return default;
        }
        // A witnessed check skips the memo, because a memoized answer brings no hops with it.
        var evaluation = new Evaluation(session, program, currentUser, null, witness, witness ? null : memo);
        try
        {
            var holds = evaluation.CallChecked(predicate, objId, Guid.Empty) == Truth.True;
            expansions = evaluation.Expansions;
            // The witness is returned only when the predicate holds.
            return new PathCheck(holds, holds ? evaluation.Witness?.ToArray() : null);
        }
        finally
        {
            evaluation.Return();
        }
    }


    internal static bool Holds(CompareOp op, int comparison) => op switch
    {
        CompareOp.Less           => comparison < 0,
        CompareOp.LessOrEqual    => comparison <= 0,
        CompareOp.Equals         => comparison == 0,
        CompareOp.NotEquals      => comparison != 0,
        CompareOp.Greater        => comparison > 0,
        CompareOp.GreaterOrEqual => comparison >= 0,
        _                        => false
    };


    private static Truth Of(bool value) => value ? Truth.True : Truth.False;


    /// <summary>
    /// Truth is ordered False, True, Unknown, so the larger value wins: Worst(True, False) is True
    /// and Worst(False, Unknown) is Unknown. Callers handle a True they want to keep before they
    /// get here, so what reaches this point mostly ranks Unknown above False.
    /// </summary>
    private static Truth Worst(Truth a, Truth b) => a >= b ? a : b;


    /// <summary>One active repetition on the evaluation's path.</summary>
    /// <remarks>
    /// A structure so that it sits in a buffer borrowed per evaluation; it is assigned whole when the repetition is entered.
    /// </remarks>
    private struct Activation
    {
        /// <summary>The index of the repetition.</summary>
        public int Repeat;


        /// <summary>The activation's stamp in the visited log.</summary>
        public int Serial;


        /// <summary>The doubling array backing the queue of objects reached, borrowed from the pool.</summary>
        public Reached[] Queue;


        /// <summary>The fill position, bounded by the length of the array.</summary>
        public int Count;


        /// <summary>The queue position of the object its body is expanding, recorded as the parent of what the body reaches.</summary>
        public int Expanding;


        /// <summary>The witness length the expansion began at, so the hops taken since can be recorded with what it reaches.</summary>
        public int ExpandMark;


        /// <summary>The taint count the expansion began at, so an object reached under a further unknown filter is marked tainted.</summary>
        public int TaintMark;


        /// <summary>The expansion hops, indexable; <see langword="null"/> when the check keeps no witness.</summary>
        public List<PathHop>? Hops;
    }


    /// <summary>The state of one evaluation; return its buffers with <see cref="Return"/>.</summary>
    private struct Evaluation
    {
        private readonly DbSession _session;
        private readonly ModelCollection _model;
        private readonly PathPredicate[] _predicates;
        private readonly PathNode[] _nodes;
        private readonly PathStep[] _steps;
        private readonly Guid _currentUser;
        private readonly IAccess? _reader;
        private readonly Dictionary<(int Step, Guid Object), bool>? _memo;
        private readonly Frame[] _frames;
        private readonly Activation[] _activations;


        /// <summary>The doubling array backing the visited log, borrowed from the pool.</summary>
        private Visited[]? _log;


        /// <summary>The open address table of buckets holding a one plus an index into the log, borrowed from the pool.</summary>
        private int[]? _slots;


        private int _slotCapacity;
        private int _logCount;
        private int _frameCount;
        private int _activationCount;


        /// <summary>The next serial number, never reused within the evaluation.</summary>
        private int _activationSerial;


        private int _depth;


        /// <summary>How many enclosing filters were found unknown, so what is reached under them is marked tainted.</summary>
        private int _taint;


        /// <summary>How often a recursion or the depth limit cut a walk short, so the memo can tell whether an answer depended on it.</summary>
        private int _cutShort;


        /// <summary>The justifying traversals, or <see langword="null"/> when the check keeps no witness.</summary>
        /// <remarks>Rewound to its length before an alternative is tried, hops taken from evaluations an argument later failed having no place in the witness.</remarks>
        public readonly List<PathHop>? Witness;


        /// <summary>The expansions the closures of the evaluation ran.</summary>
        public int Expansions;


        /// <summary>Binds an evaluation to the session.</summary>
        public Evaluation(DbSession session, PathProgram program, Guid currentUser, IAccess? reader, bool witness, PathMemo? memo)
        {
            _log = null;
            _slots = null;
            _slotCapacity = 0;
            _logCount = 0;
            _frameCount = 0;
            _activationCount = 0;
            _activationSerial = 0;
            _depth = 0;
            _taint = 0;
            _cutShort = 0;
            Expansions = 0;
            _reader = reader;
            _memo = memo?.Walks;
            _session = session;
            _model = program.Model;
            _predicates = program.Predicates;
            _nodes = program.Nodes;
            _steps = program.Steps;
            _currentUser = currentUser;
            _frames = ArrayPool<Frame>.Shared.Rent(MaxDepth);
            _activations = ArrayPool<Activation>.Shared.Rent(MaxDepth);
            Witness = witness ? new List<PathHop>() : null;
        }


        /// <summary>Returns the borrowed buffers, clearing the active entries so they retain no queue or hops.</summary>
        public readonly void Return()
        {
            ArrayPool<Frame>.Shared.Return(_frames);
            // Only entries below the active count can still hold queues. After a finished check
            // the count is zero.
            Array.Clear(_activations, 0, _activationCount);
            ArrayPool<Activation>.Shared.Return(_activations);

            if (_log != null)
            {
                ArrayPool<Visited>.Shared.Return(_log);
            }
            if (_slots != null)
            {
                ArrayPool<int>.Shared.Return(_slots);
            }
        }


        /// <summary>Calls a predicate checking only that the object's type satisfies its input type.</summary>
        public Truth CallChecked(int predicate, Guid obj, Guid typId)
        {
            if (typId == Guid.Empty)
            {
                typId = _session.GetTypId(obj);
            }
            // An object of the wrong type makes the predicate false, not unknown.
            return IsInstance(typId, _predicates[predicate].InputType) ? Call(predicate, obj, typId, Guid.Empty) : Truth.False;
        }


        /// <summary>Calls a predicate, answering false for one already called on the object further up and unknown beyond the depth limit.</summary>
        /// <remarks>An object arrived at from another one is evaluated against the predicate's incoming reference.</remarks>
        public Truth Call(int predicate, Guid obj, Guid typId, Guid from)
        {
            // A repeated call of the same predicate on the same object is taken as false. This
            // makes recursive predicates take their least answer, and it counts as a cut.
            for (var i = 0; i < _frameCount; i++)
            {
                var present = _frames[i];
                if (present.Predicate == predicate && present.Obj == obj)
                {
                    _cutShort++;
                    return Truth.False;
                }
            }
            // _depth is shared with reference walks. MaxDepth also bounds _frames, which is rented
            // at that size.
            if (_depth >= MaxDepth)
            {
                _cutShort++;
                return Truth.Unknown;
            }
            _depth++;
            _frames[_frameCount++] = new Frame(predicate, obj, typId);
            // The incoming reference is only passed when there is a previous object, so link
            // filters in the body can see the edge.
            var on = from == Guid.Empty ? null : _predicates[predicate].Incoming;
            var truth = Eval(_predicates[predicate].Body, obj, typId, from, on);
            _frameCount--;
            _depth--;
            return truth;
        }


        /// <summary>Evaluates a subprogram under a three valued logic, extending the witness with the evidence of the traversals it considers.</summary>
        /// <remarks>
        /// <paramref name="from" /> is the object that led to the one evaluated, <see cref="Guid.Empty" /> where the node is the body of a predicate or of a traversal,
        /// and <paramref name="arrivedBy" /> is the reference leading to it, where there is one.
        /// </remarks>
        private Truth Eval(int node, Guid obj, Guid typId, Guid from, ReferenceField? arrivedBy)
        {
            ref readonly var n = ref _nodes[node];
            switch (n.Kind)
            {
                case PathNodeKind.And:
                {
                    // An operand that fails after a fruitful one proves nothing, so the hops of both are retracted.
                    var mark = Mark();
                    // If left is False, right is never evaluated. If left is Unknown and right is
                    // False, the result is still False.
                    var left = Eval(n.Left, obj, typId, from, arrivedBy);
                    if (left == Truth.False)
                    {
                        return Truth.False;
                    }
                    var right = Eval(n.Right, obj, typId, from, arrivedBy);
                    if (left == Truth.True && right == Truth.True)
                    {
                        return Truth.True;
                    }
                    // Anything other than both True loses the hops of both operands.
                    Truncate(mark);
                    return right == Truth.False ? Truth.False : Truth.Unknown;
                }
                case PathNodeKind.Or:
                {
                    var left = Eval(n.Left, obj, typId, from, arrivedBy);
                    if (left == Truth.True)
                    {
                        return Truth.True;
                    }
                    var right = Eval(n.Right, obj, typId, from, arrivedBy);
                    // Left False with right Unknown gives Unknown. Left Unknown with right False
                    // also gives Unknown.
                    return right == Truth.True ? Truth.True : Worst(left, right);
                }
                case PathNodeKind.Not:
                {
                    var mark = Mark();
                    var operand = Eval(n.Left, obj, typId, from, arrivedBy);
                    // Hops are always dropped, since a negation never proves through its operand's
                    // traversals.
                    Truncate(mark);
                    return operand switch
                    {
                        Truth.False   => Truth.True,
                        Truth.True => Truth.False,
                        _          => Truth.Unknown
                    }; // ¬? = ?, and the traversals of a failed negation prove nothing
                }
                case PathNodeKind.Path:
                    return Walk(n.Step, obj, typId);
                case PathNodeKind.Call:
                    // On-this calls target the object of the innermost predicate call, so they
                    // require an enclosing call frame.
                    return n.OnThis ? CallChecked(n.Predicate, _frames[_frameCount - 1].Obj, _frames[_frameCount - 1].TypId) :
                        CallChecked(n.Predicate, obj, typId);
                case PathNodeKind.Compare:
                    return Compare(n, obj);
                case PathNodeKind.LinkCompare:
                    // arrivedBy is assumed set. Link comparisons are only meant for filters
                    // evaluated on a reference hop, where the link id comes from both ends and
                    // both reference directions.
                    return Compare(n, LinkIds.Of(from, arrivedBy!.Id, obj, arrivedBy.OtherId));
                case PathNodeKind.CurrentUser:
                    // This parses as (obj == _currentUser) == n.Expected. With Expected false, the
                    // node holds for every object except the current user.
                    return Of(obj == _currentUser == n.Expected);
                case PathNodeKind.TypeTest:
                    var test = typId == Guid.Empty ? _session.GetTypId(obj) : typId;
                    return Of(IsInstance(test, n.Type));
                case PathNodeKind.FieldFilter:
                    return Match(n, obj);
                case PathNodeKind.LinkFieldFilter:
                    return Match(n, LinkIds.Of(from, arrivedBy!.Id, obj, arrivedBy.OtherId));
                case PathNodeKind.FullText:
                    return Of(ContainsText(n, obj));
                case PathNodeKind.Id:
                    return Of(obj == n.Object);
                case PathNodeKind.HasReference:
                    // Derived from the database's count index where it can be, rather than by reading the links into a walk and discarding them.
                    return Of(HasTargets(obj, n.Reference!) == n.Expected);
                default:
                    return Truth.False;
            }
        }


        /// <summary>Evaluates a comparison of one field of the owner against the node's literal, unknown where comparing fails or the value lies outside the domain.</summary>
        private readonly Truth Compare(in PathNode node, Guid owner)
        {
            try
            {
                using var localizer = _session.Arena.Scope();
                var value = Value(owner, node.Definition!.Id, localizer.Arena);
                // A hidden field also reads as empty, so it compares as the default.
                if (value.Length == 0)
                {
                    // An unset field compares as its default.
                    value = node.Default;
                }
                if (node.Op is CompareOp.Equals or CompareOp.NotEquals)
                {
                    // Equality tests ignore the domain. Only ordered comparisons need the value
                    // inside it.
                    return Of(node.Definition!.FieldTypeInstance.Equal(value, node.Literal!) == (node.Op == CompareOp.Equals));
                }
                if (node.Domain != null && !InDomain(node.Domain, value))
                {
                    return Truth.Unknown; // unordered against the literal
                }
                return Of(Holds(node.Op, node.Definition.FieldTypeInstance.Compare(value, node.Literal!)));
            }
            catch (Exception error)
            {
                // Logged once per field type, using the shared failure set.
                if (FirstFailure(node.Definition!.FieldTypeInstance))
                {
                    Logging.Log(LogFlags.Falsified, $"PathLang: comparing field {node.Definition.Id} failed, so the comparison is unknown: {error.Message}");
                }
                return Truth.Unknown;
            }
        }


        /// <summary>Evaluates a full text expression over one field, deciding by the same matching a search uses.</summary>
        private readonly Truth Match(in PathNode node, Guid owner)
        {
            try
            {
                using var localizer = _session.Arena.Scope();
                return Of(node.Definition!.Search!.Match(node.Filter!, Value(owner, node.Definition.Id, localizer.Arena)));
            }
            catch (Exception error)
            {
                if (FirstFailure(node.Definition!.Search!))
                {
                    Logging.Log(LogFlags.Falsified, $"Filtering field {node.Definition.Id} failed, so the filter is unknown: {error.Message}");
                }
                return Truth.Unknown;
            }
        }


        /// <summary>Tells whether one of the node's fields of the object contains the node's text; vacuous without text or over the node's own object.</summary>
        private readonly bool ContainsText(in PathNode node, Guid obj)
        {
            // No text, or the node's own object, always matches.
            if (node.Text.Length == 0 || obj == node.Object)
            {
                return true;
            }
            foreach (var fieldId in node.Fields!)
            {
                using var localizer = _session.Arena.Scope();
                // The bytes are read as UTF-16 characters. An odd trailing byte is dropped by the
                // cast.
                var value = MemoryMarshal.Cast<byte, char>(Value(obj, fieldId, localizer.Arena));
                if (value.Contains(node.Text.AsSpan(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>Reads a field through the traversal's filter, so a field hidden from the reader reads as blank.</summary>
        private readonly ReadOnlySpan<byte> Value(Guid owner, Guid fieldId, Arena arena)
        {
            return _reader != null && HiddenReferences.HidesField(_reader, _model, owner, fieldId)
                ? ReadOnlySpan<byte>.Empty
                : _session.GetFldValue(owner, fieldId, arena);
        }


        /// <summary>Tells whether the object has a link over the reference, counting only those the reader may see where the reference is separately controlled.</summary>
        private readonly bool HasTargets(Guid obj, ReferenceField reference)
        {
            // && binds before ||. The count index is used when there is no reader, or when neither
            // direction of the reference is separately controlled.
            if (_reader == null || !reference.IsSeparatelyControlled && !reference.OtherReferenceField!.IsSeparatelyControlled)
            {
                return _session.GetAsoCount(obj, reference.Id) > 0;
            }
            foreach (var link in _session.EnumerateAso(obj, reference.Id))
            {
                if (!HiddenReferences.HidesReference(_reader, reference, obj, link.ObjId, false))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>Tells whether the value is one of a model's domain, compared element by element.</summary>
        private static bool InDomain(byte[][] domain, ReadOnlySpan<byte> value)
        {
            foreach (var element in domain)
            {
                if (value.SequenceEqual(element))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>Continues a path from a node, using the memoized truth of it where the step can be shared between objects.</summary>
        /// <remarks>
        /// A step is shared when the truth of the walk depends only on the object it is walked from, which <see cref="PathStep.Memoizable"/> tells.
        /// </remarks>
        private Truth Walk(int index, Guid obj, Guid typId)
        {
            if (index < 0)
            {
                return Truth.True;
            }
            // The memo is bypassed without shared walks, for steps whose truth depends on more
            // than the starting object, and for walks from the checked object itself at the
            // outermost call. An answer from that object can be cut short by the frame check on
            // its own call.
            if (_memo == null || !_steps[index].Memoizable || (_frameCount == 1 && obj == _frames[0].Obj))
            {
                return WalkStep(index, obj, typId);
            }
            if (_memo.TryGetValue((index, obj), out var known))
            {
                return Of(known);
            }
            // A snapshot of the cut-short counter. If it changes during the walk, the answer
            // depended on where the walk started.
            var cutShort = _cutShort;
            var verdict = WalkStep(index, obj, typId);
            // Only definite answers reached without any cut are stored. The memo keeps a bool, so
            // it cannot hold Unknown.
            if (verdict != Truth.Unknown && cutShort == _cutShort)
            {
                // Unknown answers and those a recursion or the depth limit cut short depend on the path taken, so they are not memoized.
                _memo[(index, obj)] = verdict == Truth.True;
            }
            return verdict;
        }


        /// <summary>Continues a path from a node of its steps, which all replaces the object by a related one and continues from there.</summary>
        private Truth WalkStep(int index, Guid obj, Guid typId)
        {
            ref readonly var step = ref _steps[index];
            switch (step.Kind)
            {
                case PathStepKind.Reference:
                {
                    // Each reference hop counts against the same depth budget as predicate calls.
                    if (_depth >= MaxDepth)
                    {
                        _cutShort++;
                        return Truth.Unknown;
                    }
                    _depth++;
                    var result = Truth.False;
                    foreach (var link in _session.EnumerateAso(obj, step.Reference!.Id))
                    {
                        var other = link.ObjId;
                        var otherTyp = _session.GetTypId(other);
                        // Deleted objects, whose type is empty, are skipped, as are those the reader may not see.
                        if (otherTyp != Guid.Empty && (_reader == null || _reader.Level(other) >= AccessLevel.Read
                            && !HiddenReferences.HidesReference(_reader, step.Reference, obj, other, false)))
                        {
                            // Hops from a failed target are retracted, so the witness only ever
                            // holds the proving route.
                            var mark = Mark();
                            Witness?.Add(new PathHop(obj, step.Reference.Id, other));
                            var outcome = Continue(step.Filter, step.Next, other, otherTyp, obj, step.Reference);
                            if (outcome == Truth.True)
                            {
                                result = Truth.True;
                                break;
                            }
                            Truncate(mark);
                            result = Worst(result, outcome);
                        }
                    }
                    _depth--;
                    return result;
                }
                case PathStepKind.Repeat:
                    // At most MaxDepth repetitions may be active, since the activation buffer is
                    // rented at that size. Beyond it the walk is cut short and answers unknown.
                    if (_activationCount == MaxDepth)
                    {
                        _cutShort++;
                        return Truth.Unknown;
                    }

                    // Serials only increase, so a finished repetition's leftover log entries can
                    // never match a later activation.
                    var level = _activationCount++;
                    _activations[level] = new Activation
                    {
                        Repeat = index,
                        Serial = ++_activationSerial,
                        Queue = ArrayPool<Reached>.Shared.Rent(16),
                        Hops = Witness == null ? null : new List<PathHop>()
                    };
                    var closed = Closure(level, obj, typId);
                    // The queue goes back to the pool before the slot is reset. Clearing the slot
                    // drops its references, so Return has nothing stale to clear.
                    ArrayPool<Reached>.Shared.Return(_activations[level].Queue);
                    _activations[level] = default;
                    _activationCount--;
                    // The visits the closure logged are dropped with it.
                    Forget();
                    return closed;
                case PathStepKind.RepeatEnd:
                {
                    // The end of a repetition's body hands the object reached to the repetition it closes.
                    return Collect(step.Next, obj, typId);
                }
                default:
                    return Truth.False;
            }
        }


        /// <summary>Continues a path with one object: the filter is evaluated before walking so filtering failures prune the walk, only the object's own filter applying.</summary>
        private Truth Continue(int filter, int next, Guid obj, Guid typId, Guid from, ReferenceField? arrivedBy)
        {
            var mark = Mark();
            var pass = filter < 0 ? Truth.True : Eval(filter, obj, typId, from, arrivedBy);
            if (pass == Truth.False)
            {
                return Truth.False;
            }
            if (pass == Truth.Unknown)
            {
                _taint++;
            }
            // A walk under an unknown filter runs with the taint raised, so objects a repetition
            // reaches there are marked only possible.
            var rest = Walk(next, obj, typId);
            if (pass == Truth.Unknown)
            {
                _taint--;
            }
            if (pass == Truth.True && rest == Truth.True)
            {
                return Truth.True;
            }
            Truncate(mark);
            // A True rest under an unknown filter becomes Unknown, and its hops are retracted.
            return rest == Truth.False ? Truth.False : Truth.Unknown;
        }


        /// <summary>Evaluates a repetition breadth first from its start, trying the rest of the path from each object reached and expanding its body from there.</summary>
        /// <remarks>
        /// An object reached only under an unknown filter is tainted: the rest of the path holding from it is only possible, so it is expanded further.
        /// </remarks>
        private Truth Closure(int level, Guid start, Guid startTypId)
        {
            ref readonly var step = ref _steps[_activations[level].Repeat];
            var mark = Mark();
            var result = Truth.False;
            // The start is logged untainted under this activation's serial, so a body that loops
            // back to it adds nothing to the queue.
            Visit(_activations[level].Serial, start, false);
            Enqueue(level, new Reached(start, startTypId, -1, 0, 0, false));
            for (var index = 0; index < _activations[level].Count; index++)
            {
                // Copied by value, since Enqueue may replace the queue array during the body walk.
                var considered = _activations[level].Queue[index];
                var taint = _taint;
                // Every queued element counts as one expansion, including the start.
                Expansions++;
                if (considered.Tainted)
                {
                    _taint++;
                }
                if (Witness != null)
                {
                    AppendChain(level, index);
                }
                // Queued elements carry no arriving reference here, so the rest of the path
                // evaluates without link context. A link filter needs arrivedBy to be set.
                var proved = Continue(step.Filter, step.Next, considered.Node, considered.TypId, Guid.Empty, null);
                // A proved element needs no expansion, the result already holding of it; a tainted one is only possibly proved and still needs expanding.
                if (proved == Truth.True && !considered.Tainted)
                {
                    return Truth.True;
                }
                Truncate(mark);
                if (proved == Truth.True)
                {
                    proved = Truth.Unknown;
                }
                _activations[level].Expanding = index;
                // The witness was rewound to the mark, so hops the body adds from here on are
                // exactly this element's expansion.
                _activations[level].ExpandMark = mark;
                // The outer taint count is saved before this element's own taint was added. An
                // object reached from a tainted element is therefore tainted too.
                _activations[level].TaintMark = taint;
                var reach = Walk(step.Body, considered.Node, considered.TypId);
                Truncate(mark);
                if (considered.Tainted)
                {
                    _taint--;
                }
                // Definite falsehood needs every element to fail. Any unknown proof or expansion
                // makes the whole repetition unknown.
                result = Worst(result, Worst(proved, reach));
            }
            return result;
        }


        /// <summary>Folds the body of a step into the active repetition for its start, reporting no hit itself, by adding the object unless its entry already exists.</summary>
        private Truth Collect(int repeat, Guid obj, Guid typId)
        {
            // The innermost activation of this repetition is searched for, since nested
            // repetitions share the stack.
            var level = _activationCount - 1;
            while (level >= 0 && _activations[level].Repeat != repeat)
            {
                level--;
            }
            if (level < 0)
            {
                // With no active repetition, a stray repetition end contributes nothing.
                return Truth.False;
            }
            ref var activation = ref _activations[level];
            // An object reached under a filter found unknown since the expansion began is only possibly reached.
            var tainted = _taint > activation.TaintMark;
            // An object already reached under this activation is not queued again, which bounds
            // the closure on cyclic data.
            if (!Visit(activation.Serial, obj, tainted))
            {
                return Truth.False;
            }
            var from = 0;
            var length = 0;
            if (Witness != null)
            {
                from = activation.Hops!.Count;
                // The hops since the expansion began are those from the expanding element to this
                // object. An element's own chain is rebuilt from its parents.
                length = Witness.Count - activation.ExpandMark;
                // The hops the expansion took are kept, so a chain assembles later from index ranges of its elements.
                for (var mark = activation.ExpandMark; mark < Witness.Count; mark++)
                {
                    activation.Hops.Add(Witness[mark]);
                }
            }
            Enqueue(level, new Reached(obj, typId, activation.Expanding, from, length, tainted));
            // Reaching an object is not a proof. It only queues the object for the closure to
            // test.
            return Truth.False;
        }


        /// <summary>Appends an outcome to an activation's queue, renting a doubled array when it overflows its capacity.</summary>
        private readonly void Enqueue(int level, Reached reached)
        {
            ref var activation = ref _activations[level];
            if (activation.Count == activation.Queue.Length)
            {
                // The requested size doubles the count, for example 16 to 32. The pool may hand
                // back a larger array, and the check above compares against the actual length.
                var doubled = ArrayPool<Reached>.Shared.Rent(activation.Count * 2);
                Array.Copy(activation.Queue, doubled, activation.Count);
                ArrayPool<Reached>.Shared.Return(activation.Queue);
                activation.Queue = doubled;
            }
            activation.Queue[activation.Count++] = reached;
        }


        /// <summary>Traces an outcome's chain from its root inward and appends the hops along it in traversal order.</summary>
        /// <remarks>A reached object appears once in a breadth first search, so a chain is the first route by which its expansion reached it, at most the number of outcomes long.</remarks>
        private readonly void AppendChain(int level, int index)
        {
            ref var activation = ref _activations[level];
            var chain = new List<int>();
            // The start's parent is -1, which ends the trace. Hops are collected innermost first
            // and then replayed in reverse.
            for (var position = index; position >= 0;)
            {
                chain.Add(position);
                position = activation.Queue[position].Parent;
            }
            for (var place = chain.Count - 1; place >= 0; place--)
            {
                var along = activation.Queue[chain[place]];
                for (var offset = 0; offset < along.HopCount;)
                {
                    Witness!.Add(activation.Hops![along.HopStart + offset]);
                    offset++;
                }
            }
        }


        /// <summary>Evaluates a node of the program on an object outside any predicate call.</summary>
        public Truth EvalIsolated(int node, Guid obj, Guid typId) => Eval(node, obj, typId, Guid.Empty, null);


        private readonly bool IsInstance(Guid typId, EntityDefinition type)
        {
            return typId == type.Id || (_model.TryGetById<EntityDefinition>(typId, out var concrete) && concrete.IsSubtypeOf(type));
        }


        /// <summary>Records a node as visited under a serial number, telling whether the visit is new.</summary>
        /// <remarks>
        /// The log is backed by an open-addressed hash table of buckets holding a one plus an index into it, grown on demand. An untainted visit of a node first
        /// visited tainted clears the taint and counts as new, so the surer route is expanded too.
        /// </remarks>
        private bool Visit(int serial, Guid node, bool tainted)
        {
            // The table is kept at most half full, so a probe always meets an empty bucket. With a
            // half-full table, 31 entries fit in 64 buckets and the 32nd triggers growth.
            if ((_logCount + 1) * 2 > _slotCapacity)
            {
                Grow();
            }
            // Masking relies on the capacity being a power of two: 64 at first, then doubled. It
            // uses the capacity, not the rented length, which may be larger.
            var mask = _slotCapacity - 1;
            for (var slot = HashCode.Combine(serial, node) & mask;;)
            {
                var bucket = _slots![slot];
                if (bucket == 0)
                {
                    _log![_logCount++] = new Visited(serial, node, tainted);
                    // The stored value is the index plus one, so zero marks an empty bucket. The
                    // log slot just written is at index _logCount - 1.
                    _slots[slot] = _logCount;
                    return true;
                }
                var entry = _log![bucket - 1];
                if (entry.Serial == serial && entry.Node == node)
                {
                    // A repeat visit is refused unless it is untainted and upgrades a tainted
                    // entry. That upgrade lets the surer route expand the node again.
                    if (tainted || !entry.Tainted)
                    {
                        return false;
                    }
                    _log[bucket - 1] = entry with { Tainted = false };
                    return true;
                }
                slot = (slot + 1) & mask;
            }
        }


        /// <summary>Trims the visited log back over its newest entries while their serial numbers belong to no active repetition, clearing their buckets.</summary>
        private void Forget()
        {
            var mask = _slotCapacity - 1;
            // Trimming only from the tail works because serials nest like a stack. The newest
            // entries belong to the innermost repetition that just ended, and older live
            // activations logged their entries earlier.
            while (_logCount > 0 && !IsLive(_log![_logCount - 1].Serial))
            {
                var last = _log[--_logCount];
                var slot = HashCode.Combine(last.Serial, last.Node) & mask;
                // A bucket holds the log index plus one, so the bucket of the entry just popped
                // holds the old count. Probing from its hash finds it.
                while (_slots![slot] != _logCount + 1)
                {
                    slot = (slot + 1) & mask;
                }
                _slots[slot] = 0;
            }
        }


        private readonly bool IsLive(int serial)
        {
            for (var level = _activationCount - 1; level >= 0; level--)
            {
                if (_activations[level].Serial == serial)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>Doubles the buckets of the visited log, holding at most half filled, and rehashes the entries into the new table.</summary>
        private void Grow()
        {
            var capacity = _slotCapacity == 0 ? 64 : _slotCapacity * 2;
            var slots = ArrayPool<int>.Shared.Rent(capacity);
            // Half the bucket count suffices for the log, because the load rule keeps the entry
            // count at or below half the capacity.
            var log = ArrayPool<Visited>.Shared.Rent(capacity / 2);

            // Rented arrays may hold old contents and be longer than asked, so only the used
            // capacity is cleared.
            Array.Clear(slots, 0, capacity);
            if (_log != null)
            {
                Array.Copy(_log, log, _logCount);
                ArrayPool<Visited>.Shared.Return(_log);
                ArrayPool<int>.Shared.Return(_slots!);
            }
            _log = log;
            _slots = slots;
            _slotCapacity = capacity;

            var mask = capacity - 1;
            // Entries are rehashed under the new mask. Their log indices stay the same, so queued
            // state referring to visits stays valid.
            for (var entry = 0; entry < _logCount; entry++)
            {
                var slot = HashCode.Combine(log[entry].Serial, log[entry].Node) & mask;
                while (slots[slot] != 0)
                {
                    slot = (slot + 1) & mask;
                }
                slots[slot] = entry + 1;
            }
        }


        private readonly int Mark() => Witness?.Count ?? 0;


        /// <summary>Removes the hops a failed alternative has contributed, taken since an earlier one.</summary>
        private readonly void Truncate(int mark)
        {
            if (Witness != null && Witness.Count > mark)
            {
                Witness.RemoveRange(mark, Witness.Count - mark);
            }
        }
    }
}
