using System;
using Torridor.Data.Model;

namespace Torridor.Data.Predicates;

/// <summary>Walks a predicate's trees for the analyses each one carries out once:
/// which fields it reads, the type each node is checked against, which
/// steps only start from their own node, and which ones pin the current user.
/// </summary>
internal static class PathAnalysis
{
  /// <summary>What a node reads beyond the node it is checked on.</summary>
  [Flags]
  private enum NodeReads : byte
  {
    /// <summary>Reads only the node it is checked on.</summary>
    Node = 0,
    /// <summary>Reads the object the predicate was given.</summary>
    This = 1 << 0,
    /// <summary>Reads a link's hop.</summary>
    Hop = 1 << 1,
    /// <summary>Walks a path away from the node.</summary>
    Path = 1 << 2,
  }

  /// <summary>The fields and user-defined predicates a tree reads, depth-first.</summary>
  public static IEnumerable<PathUse> Uses(PathNode[] nodes, PathStep[] steps, int node, bool negated)
  {
    // A negative index marks an absent child, so an empty branch yields nothing.
    if (node < 0)
      yield break;
    PathNode current = nodes[node];

    switch (current.Kind)
    {
      case PathNodeKind.And:
      case PathNodeKind.Or:
        foreach (PathUse use in Uses(nodes, steps, current.Left, negated))
          yield return use;
        foreach (PathUse use in Uses(nodes, steps, current.Right, negated))
          yield return use;
        break;
      case PathNodeKind.Not:
        // Everything under a "not" is reported as negated, and once set the flag stays set for the
        // whole subtree.
        foreach (PathUse use in Uses(nodes, steps, current.Left, true))
          yield return use;
        break;
      case PathNodeKind.Path:
        foreach (PathUse use in StepUses(nodes, steps, current.Step, negated))
          yield return use;
        break;
      case PathNodeKind.Call:
        // A call reads no field of its own, so it carries an empty field id and the predicate's
        // index instead.
        yield return new PathUse(PathUseKind.Call, Guid.Empty, current.Predicate, negated);
        break;
      case PathNodeKind.Compare:
      case PathNodeKind.LinkCompare:
      case PathNodeKind.FieldFilter:
      case PathNodeKind.LinkFieldFilter:
        // Field reads carry -1 as the predicate index, since no user-defined predicate is
        // involved.
        yield return new PathUse(PathUseKind.Read, current.Definition.Id, -1, negated);
        break;
      case PathNodeKind.HasReference:
        yield return new PathUse(PathUseKind.Read, current.Reference.Id, -1, negated);
        break;
      case PathNodeKind.FullText:
        foreach (Guid field in current.Fields)
          yield return new PathUse(PathUseKind.Read, field, -1, negated);
        break;
    }
  }

  /// <summary>What a step's path reads — its references, and what its filters read.</summary>
  private static IEnumerable<PathUse> StepUses(PathNode[] nodes, PathStep[] steps, int index, bool negated)
  {
    // A repetition's body ends at its RepeatEnd step, so the walk stops there instead of following
    // Next past the body.
    for (; index >= 0 && steps[index].Kind != PathStepKind.RepeatEnd; index = steps[index].Next)
    {
      PathStep step = steps[index];

      // Only a plain step follows a reference; other step kinds contribute just their filter and
      // body.
      if (step.Kind == PathStepKind.Step)
        yield return new PathUse(PathUseKind.Read, step.Reference.Id, -1, negated);

      foreach (PathUse use in Uses(nodes, steps, step.Filter, negated))
        yield return use;

      if (step.Kind == PathStepKind.Repeat)
        foreach (PathUse use in StepUses(nodes, steps, step.Body, negated))
          yield return use;
    }
  }

  /// <summary>Marks each step with whether it can be cached and whether it pins the current user,
  /// then stamps each node of the predicates' bodies with the type it is checked against.
  /// </summary>
  public static void Finish(PathPredicate[] predicates, PathNode[] nodes, PathStep[] steps)
  {
    // Shared memo for every step, because each call also settles the answers for the steps after
    // it, which keeps the walk linear in the number of steps.
    bool?[] known = new bool?[steps.Length];
    for (int index = 0; index < steps.Length; index++)
    {
      steps[index].Memoizable = StartsOnlyFromItsNode(nodes, steps, index, known);
      // Each step's filter is checked on its own, so a current-user check in a later step's filter
      // pins only that step.
      steps[index].PinsCurrentUser = IsPinned(nodes, steps[index].Filter);
    }

    foreach (PathPredicate predicate in predicates)
    {
      EntityDefinition type = predicate.InputType;
      // Predicates with no input type or no body are left unstamped.
      if (type is not null && predicate.Body >= 0)
        Place(nodes, steps, predicate.Body, type, atThis: true);
    }
  }

  /// <summary>Stamps each node of one tree with the type it is being checked against.</summary>
  private static void Place(PathNode[] nodes, PathStep[] steps, int node, EntityDefinition type, bool atThis)
  {
    if (node < 0)
      return;
    nodes[node].Input = type;
    // The root is stamped as the object passed in; everything reached through a path is stamped
    // with atThis false.
    nodes[node].AtThis = atThis;

    switch (nodes[node].Kind)
    {
      case PathNodeKind.And:
      case PathNodeKind.Or:
        Place(nodes, steps, nodes[node].Left, type, atThis);
        Place(nodes, steps, nodes[node].Right, type, atThis);
        break;
      case PathNodeKind.Not:
        Place(nodes, steps, nodes[node].Left, type, atThis);
        break;
      case PathNodeKind.Path:
        PlaceSteps(nodes, steps, nodes[node].Step, type);
        break;
    }
  }

  /// <summary>Places a path's filters, each under the type its own step reaches,
  /// and a repetition's body again.</summary>
  private static void PlaceSteps(
    PathNode[] nodes, PathStep[] steps, int index, EntityDefinition type)
  {
    for (; index >= 0 && steps[index].Kind != PathStepKind.RepeatEnd;
         index = steps[index].Next)
    {
      // A step with no target keeps the type reached so far, so filters on such steps see the
      // previous step's type.
      type = steps[index].Target ?? type;
      Place(nodes, steps, steps[index].Filter, type, atThis: false);

      if (steps[index].Kind == PathStepKind.Repeat)
        PlaceSteps(nodes, steps, steps[index].Body, type);
    }
  }

  /// <summary>Whether <paramref name="step"/> and the steps after it read only the node they start from, and
  /// not the object the caller passed in — these can be answered from one node and cached.
  /// </summary>
  private static bool StartsOnlyFromItsNode(
    PathNode[] nodes, PathStep[] steps, int step, bool?[] known)
  {
    if (step < 0)
      return true;
    if (known[step] is { } answer)
      return answer;

    // Only plain steps qualify, so any repetition step, or any step after one, is never
    // memoizable. A filter that walks its own path also disqualifies the step, as does one that
    // reads the passed-in object.
    bool result = steps[step].Kind == PathStepKind.Step &&
      (Reads(nodes, steps, steps[step].Filter) & (NodeReads.This | NodeReads.Path)) == 0 &&
      StartsOnlyFromItsNode(nodes, steps, steps[step].Next, known);

    known[step] = result;
    return result;
  }

  /// <summary>Whether a tree's result is pinned to the current user: a current-user check that is
  /// expected to hold, in either branch of an "and" or in both branches of an "or".
  /// </summary>
  private static bool IsPinned(PathNode[] nodes, int node)
  {
    if (node < 0)
      return false;
    PathNode current = nodes[node];

    switch (current.Kind)
    {
      case PathNodeKind.And:
      {
        // Under "and", one pinned branch is enough because the whole result needs both branches to
        // hold.
        return IsPinned(nodes, current.Left) || IsPinned(nodes, current.Right);
      }
      case PathNodeKind.Or:
        // Under "or", either branch can satisfy the tree, so both have to be pinned.
        return IsPinned(nodes, current.Left) && IsPinned(nodes, current.Right);
      case PathNodeKind.CurrentUser:
        // A current-user check expected to fail does not pin the tree.
        return current.Expected;
      default:
        return false;
    }
  }

  /// <summary>Whether a tree reads neither the object it was given nor a link's hop.
  /// </summary>
  public static bool IsIsolated(PathNode[] nodes, PathStep[] steps, int node) =>
    (Reads(nodes, steps, node) & (NodeReads.This | NodeReads.Hop)) == 0;

  private static NodeReads Reads(PathNode[] nodes, PathStep[] steps, int node)
  {
    if (node < 0)
      return NodeReads.Node;
    PathNode current = nodes[node];

    switch (current.Kind)
    {
      case PathNodeKind.And:
      case PathNodeKind.Or:
        return Reads(nodes, steps, current.Left) | Reads(nodes, steps, current.Right);
      case PathNodeKind.Not:
        return Reads(nodes, steps, current.Left);
      case PathNodeKind.Path:
        // Of a nested path only its use of the passed-in object is passed up. Hop reads inside it
        // stay local to the nodes it walks.
        return NodeReads.Path | (StepReads(nodes, steps, current.Step) & NodeReads.This);
      case PathNodeKind.Call:
        // Only something called on the object itself can depend on it.
        return current.OnThis ? NodeReads.This : NodeReads.Node;
      case PathNodeKind.LinkCompare:
      case PathNodeKind.LinkFieldFilter:
        return NodeReads.Hop;
      default:
        // Compares, checks and searches read fields of the node they're checked against.
        return NodeReads.Node;
    }
  }

  /// <summary>What a path's filters read, repetitions included.
  /// </summary>
  private static NodeReads StepReads(PathNode[] nodes, PathStep[] steps, int index)
  {
    // An empty path, meaning a negative start index, reads nothing beyond its node.
    NodeReads result = NodeReads.Node;

    for (; index >= 0 && steps[index].Kind != PathStepKind.RepeatEnd;
         index = steps[index].Next)
    {
      result |= Reads(nodes, steps, steps[index].Filter);

      if (steps[index].Kind == PathStepKind.Repeat)
        result |= StepReads(nodes, steps, steps[index].Body);
    }

    return result;
  }
}
