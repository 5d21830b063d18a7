/*
 * Turns a search criterion tree into two flat lists, nodes and steps, that refer to each other by
 * index, wraps the root node in one unnamed predicate, and hands the arrays to PathAnalysis.Finish
 * before building the program. Compilation walks the tree recursively, and each case appends its
 * nodes and returns the index of the node that stands for it. An error does not stop the walk:
 * Fail keeps only the first message and puts a True node in place of the bad criterion, so a
 * program comes back beside the error. Steps point to their filter node and their next step by
 * index, and -1 means none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Data.Predicates;

/// <summary>
///     Compiles a search criterion into a <see cref="PathProgram" /> with a single predicate,
///     in the same shape a path predicate is compiled into.
/// </summary>
internal static class CriterionCompiler
{
    /// <summary>
    ///     Compiles the criterion; the first error met, if any, comes back beside the program.
    /// </summary>
    public static (PathProgram? Program, string? Error) Compile(
        DbSession session, ISearchCriterion filter,
        Model.EntityDefinition input, Model.ReferenceField? incoming = null)
    {
        // One Compilation holds the node and step lists and the first error for the whole tree, so
        // it must not be reused for a second criterion.
        var compilation = new Compilation(session);
        // Linked is true only when an incoming reference is given, and only then can field tests
        // on a link entity's fields become the Link node kinds.
        var body = compilation.Node(filter, input, incoming is not null);
        // The lists are copied only after the whole tree is built; the indices stored in nodes and
        // steps stay valid because the lists are only ever appended to.
        var nodes = compilation.Nodes.ToArray();
        var steps = compilation.Steps.ToArray();

        PathPredicate[] predicates =
        [
            new PathPredicate
            {
                Name = "", InputType = input, IsRunnable = true,
                Diagnostics = [],
                Body = body, Incoming = incoming
            }
        ];

        PathAnalysis.Finish(predicates, nodes, steps);

        var program = new PathProgram { Model = session.ModelCollection, Nodes = nodes, Steps = steps, Predicates = predicates };
        // The program is built and returned even when Error is set, so a caller has to check the
        // error before trusting the program.
        return (program, compilation.Error);
    }

    // A step along the reference to its other entity.
    private static PathStep Step(Model.ReferenceField reference, int filter, int next) => new()
    {
        Kind = PathStepKind.Reference, Reference = reference, Target = reference.OtherEntity,
        Filter = filter, Next = next, Body = -1
    };

    private sealed class Compilation(DbSession session)
    {
        public readonly List<PathNode> Nodes = [];
        public readonly List<PathStep> Steps = [];
        /// <summary>
        /// Holds the first error met, or null when every criterion compiled.
        /// </summary>
        public string? Error;

        private ModelCollection Model => session.ModelCollection;

        /// <summary>
        /// Returns the index of the node that tests criterion on objects of type; linked says
        /// whether the test runs on the entity at the far end of the incoming reference.
        /// </summary>
        public int Node(ISearchCriterion? criterion, Model.EntityDefinition type, bool linked)
        {
            switch (criterion)
            {
                case null:
                    return True();
                case FieldCriterion fieldCriterion:
                {
                    if (!Model.TryGetById(fieldCriterion.FieldId, out Model.FieldDefinition? field))
                        return Fail($"Can only filter by a field, and {fieldCriterion.FieldId} is none.");
                    ISearchFilter read;
                    try
                    {
                        // GetFilter may throw when the stored filter does not match the field
                        // type, and its message is carried into the error.
                        read = fieldCriterion.GetFilter(field);
                    }
                    catch (Exception exception)
                    {
                        return Fail($"The filter on {field.Key} does not read as one of its field type's filters: {exception.Message}");
                    }
                    return Add(new PathNode
                    {
                        Kind = linked && field.OwningEntity.IsLink
                            ? PathNodeKind.LinkFieldFilter
                            : PathNodeKind.FieldFilter,
                        Definition = field, Filter = read
                    });
                }
                case ValueCriterion { FieldId: var fldId, ValueData: var data, Op: var op }:
                {
                    if (!Model.TryGetById(fldId, out Model.FieldDefinition? field))
                        return Fail($"Can only compare a field, and {fldId} is none.");
                    // An empty ValueData is parsed as JSON null; the document is disposed only
                    // after PathCompare has read both the element and its raw text, which is used
                    // in error messages.
                    using (var doc = JsonDocument.Parse(data.Length > 0 ? data : "null"u8.ToArray()))
                    {
                        var kind = linked && field.OwningEntity.IsLink ? PathNodeKind.LinkCompare : PathNodeKind.Compare;
                        var (node, error) =
                            PathCompare.Node(
                                Model, field, op, doc.RootElement, doc.RootElement.GetRawText(), kind);
                        return error is null ? Add(node) : Fail(error.Value.Message);
                    }
                }
                case FullTextCriterion { Value: var text }:
                    // The text is also tried as an identifier, with Guid.Empty when it does not
                    // parse, and the node gets the identifiers of the type's searchable string
                    // fields.
                    return Add(new PathNode
                    {
                        Kind = PathNodeKind.FullText, Text = text,
                        Object = Guid.TryParse(text, out var parsed) ? parsed : Guid.Empty,
                        Fields = Searcher.GetSearchableStringFields(session, type.Id).Select(x => x.Id).ToArray()
                    });
                case IdCriterion { Guid: var objectId }:
                    return Add(new PathNode { Kind = PathNodeKind.Id, Object = objectId });
                case NotCriterion { Criterion: var inner }:
                    return Add(new PathNode { Kind = PathNodeKind.Not, Left = Node(inner, type, linked) });
                case MultiCriterion { Type: var multi, Criterions: var criterions }:
                {
                    // An empty AND compiles to True and an empty OR to Not(True), so an empty OR
                    // matches nothing.
                    if (criterions.Count == 0)
                        return multi == MultiCriterion.MultiType.AND ? True() : Add(new PathNode { Kind = PathNodeKind.Not, Left = True() });
                    var kind = multi == MultiCriterion.MultiType.AND ? PathNodeKind.And : PathNodeKind.Or;
                    // Builds a left-deep chain: for [a, b, c], a is node 0, b node 1, And(0,1)
                    // node 2, c node 3 and And(2,3) node 4, which is returned.
                    var node = Node(criterions[0], type, linked);
                    for (var index = 1; index < criterions.Count; index++)
                        node = Add(new PathNode { Kind = kind, Left = node, Right = Node(criterions[index], type, linked) });
                    return node;
                }
                case AssocCriterion { FieldId: var fldId } assoc:
                {
                    if (!Model.TryGetById(fldId, out Model.ReferenceField? reference))
                        return Fail($"There is no reference {fldId}.");
                    // The Null and NotNull types become one HasReference node, and Expected is
                    // true only for NotNull.
                    if (assoc.Type != AssocCriterion.AssocCriterionType.Subquery)
                        return Add(new PathNode
                        {
                            Kind = PathNodeKind.HasReference, Reference = reference,
                            Expected = assoc.Type == AssocCriterion.AssocCriterionType.NotNull
                        });
                    return assoc.SearchCriterion is null
                        // A bound query without a criterion binds no object, so nothing is linked.
                        ? Add(new PathNode { Kind = PathNodeKind.Not, Left = True() })
                        : Add(new PathNode
                        {
                            Kind = PathNodeKind.Path,
                            Step = AddStep(CriterionCompiler.Step(
                                reference, Node(assoc.SearchCriterion, reference.OtherEntity, linked: false), -1))
                        });
                }
                case TargetsCriterion { FieldId: var fldId, Targets: var targets, Match: var match }:
                {
                    if (!Model.TryGetById(fldId, out Model.ReferenceField? reference))
                        return Fail($"There is no reference {fldId}.");
                    // An empty target list compiles to True, so it places no condition at all.
                    if (targets.Length == 0)
                        return True();

                    if (match == TargetsCriterion.MatchType.Any)
                    {
                        // Linked to any one of the targets: an 'or' of the identifier tests around
                        // the one step.
                        var any = -1;
                        foreach (var target in targets)
                        {
                            var id = Add(new PathNode { Kind = PathNodeKind.Id, Object = target });
                            var node = any < 0 ? id : Add(new PathNode { Kind = PathNodeKind.Or, Left = any, Right = id });
                            any = node;
                        }
                        return Add(new PathNode
                            { Kind = PathNodeKind.Path, Step = AddStep(CriterionCompiler.Step(reference, any, -1)) });
                    }

                    // Linked to every one of the targets: one step per target, joined by 'and'.
                    var all = -1;
                    foreach (var target in targets)
                    {
                        var thereIsOne = Add(new PathNode { Kind = PathNodeKind.Id, Object = target });
                        var step = AddStep(CriterionCompiler.Step(reference, thereIsOne, -1));
                        var path = Add(new PathNode { Kind = PathNodeKind.Path, Step = step });
                        var node = all < 0 ? path : Add(new PathNode { Kind = PathNodeKind.And, Left = all, Right = path });
                        all = node;
                    }
                    return all;
                }
                case CurrentUserCriterion:
                    return Add(new PathNode { Kind = PathNodeKind.CurrentUser, Expected = true });
                case TypeCriterion { TypId: var typId }:
                    return !Model.TryGetById(typId, out Model.EntityDefinition? entity)
                        ? Fail($"There is no entity {typId}.")
                        : Add(new PathNode { Kind = PathNodeKind.TypeTest, Type = entity });
                case RepeatCriterion { FieldId: var fldId } repeat:
                {
                    if (!Model.TryGetById(fldId, out Model.ReferenceField? reference))
                        return Fail($"There is no reference {fldId}.");
                    // The element is read at the more derived of the two types, or at the root
                    // entity where they are unrelated.
                    var element = Model.GetByKey<Model.EntityDefinition>("BaseModel::RootEntity");
                    if (reference.OtherEntity.IsSubtypeOf(type))
                        element = type;
                    else if (type.IsSubtypeOf(reference.OtherEntity))
                        element = reference.OtherEntity;
                    var body = Node(repeat.SearchCriterion, element, linked: false);
                    // Builds a loop: the Repeat step filters on body, RepeatEnd goes back to the
                    // Repeat step, and the reference step goes on to RepeatEnd.
                    var unroll = AddStep(new PathStep { Kind = PathStepKind.Repeat, Target = element, Filter = body, Next = -1, Body = -1 });
                    var end = AddStep(new PathStep { Kind = PathStepKind.RepeatEnd, Filter = -1, Next = unroll, Body = -1 });
                    AddStep(CriterionCompiler.Step(reference, -1, end));
                    // The reference step was added last, so Steps.Count - 1 is its index, and the
                    // Repeat step's Body is set to it; with an empty list the steps are 0, 1 and
                    // 2, and step 0 gets Body 2. The write goes through a span into the list's
                    // storage, so the stored step itself changes.
                    CollectionsMarshal.AsSpan(Steps)[unroll].Body = Steps.Count - 1;
                    // The Path node enters at the Repeat step, not at the reference step.
                    return Add(new PathNode { Kind = PathNodeKind.Path, Step = unroll });
                }
                default:
                    // An unknown criterion kind is reported like any other error, and compiling
                    // goes on.
                    return Fail($"A filter of kind {criterion.GetType().Name} is not supported.");
            }
        }

        /// <summary>
        /// A Path node with no step (Step -1), which the compiler uses as the test that always
        /// holds.
        /// </summary>
        private int True() => Add(new PathNode { Kind = PathNodeKind.Path, Step = -1 });

        private int Fail(string error)
        {
            // The ??= keeps the first error, so errors found later in the walk never overwrite it.
            this.Error ??= error;
            return True();
        }

        private int Add(PathNode node)
        {
            Nodes.Add(node);
            // The index just written is returned for a parent node or step to use as its
            // reference.
            return Nodes.Count - 1;
        }

        private int AddStep(PathStep step)
        {
            Steps.Add(step);
            return Steps.Count - 1;
        }
    }
}
