namespace Torridor.Data.Predicates;

/// <summary>Whether a predicate holds for an object and, when asked for, the hops that show it.</summary>
public readonly record struct PathCheck(bool Holds, PathHop[]? Witness);

/// <summary>One reference followed: from an object through a field to the other object.</summary>
public readonly record struct PathHop(Guid Obj, Guid Field, Guid Other);

/// <summary>A problem found in a predicate's source, at a line and column (from 1) and a span of it.</summary>
public readonly record struct PathLangDiagnostic(PathLangDiagnosticSeverity Severity, string Message, int Line, int Column, TextView Span);

/// <summary>A stretch of a source text: where a token, node or problem stands.</summary>
public readonly record struct TextView(string Source, int Start, int Length)
{
    public ReadOnlySpan<char> Span => Source.AsSpan(Start, Length);

    public bool IsEmpty => Length == 0;

    /// <summary>The stretch from the start of one view to the end of a later one in the same source.</summary>
    public static TextView From(TextView first, TextView last) => new(first.Source, first.Start, last.Start + last.Length - first.Start);

    public override string ToString() => Source.Substring(Start, Length);
}
