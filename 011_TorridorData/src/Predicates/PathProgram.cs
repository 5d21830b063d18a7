/*
 * Holds a compiled set of named predicates whose bodies are stored as flat arrays of nodes and
 * steps that refer to each other by index, where a negative index means none. ReadSet follows a
 * predicate's uses, including calls, to collect the fields they read, and caches that answer per
 * predicate. IndexOf finds a predicate by name.
 */
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Data.Predicates;

public sealed class PathProgram
{
    internal int MismatchLogged;
    internal PathNode[] Nodes { get; init; } = [];
    internal PathStep[] Steps { get; init; } = [];
    public required ModelCollection Model { get; init; }
    public required PathPredicate[] Predicates { get; init; }
    private Guid[][]? _readSets;

    /// <summary>
    /// Visits the predicate and each predicate it calls, transitively, exactly once, so call cycles
    /// end. The array is built on first request and reused afterwards.
    /// </summary>
    public Guid[] ReadSet(int predicate)
    {
        _readSets ??= new Guid[Predicates.Length][];
        var answer = _readSets[predicate];
        if (answer != null) return answer;
        var fields = new HashSet<Guid>();
        var seen = new HashSet<int> { predicate };
        var remaining = new Stack<int>([predicate]);
        while (remaining.TryPop(out var current))
        {
            // A predicate without a body reads nothing.
            if (Predicates[current].Body < 0) continue;
            foreach (var use in PathAnalysis.Uses(Nodes, Steps, Predicates[current].Body, false))
            {
                if (use.Kind == PathUseKind.Read) fields.Add(use.Field);
                else if (seen.Add(use.Callee)) remaining.Push(use.Callee);
            }
        }
        return _readSets[predicate] = [..fields];
    }

    // A body consisting of nothing but an empty path holds for every object.
    internal bool Always(int predicate)
    {
        var body = Nodes[Predicates[predicate].Body];
        return body.Kind == PathNodeKind.Path && body.Step < 0;
    }

    public int IndexOf(string name)
    {
        for (var index = 0; index < Predicates.Length; index++)
        {
            if (Predicates[index].Name == name) return index;
        }
        return -1;
    }
}

public sealed class PathPredicate
{
    public required string Name { get; init; }
    public required EntityDefinition InputType { get; init; }
    public required bool IsRunnable { get; init; }
    public required PathLangDiagnostic[] Diagnostics { get; init; }
    /// <summary>
    /// Index into the program's Nodes; negative when the predicate has no body.
    /// </summary>
    internal int Body { get; init; }
    internal ReferenceField? Incoming { get; init; }
}

public sealed class PathMemo(Guid currentUser)
{
    internal Guid CurrentUser { get; } = currentUser;
    internal Dictionary<(int Predicate, Guid Object), bool> Walks { get; } = [];
}

/// <summary>
/// When Kind is Read, Field names the field read; otherwise Callee is the index of the called
/// predicate, which is how ReadSet uses them.
/// </summary>
internal readonly record struct PathUse(PathUseKind Kind, Guid Field, int Callee, bool Negated);
