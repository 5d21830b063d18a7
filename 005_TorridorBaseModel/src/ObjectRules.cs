using System;
using System.Collections.Generic;
using System.Linq;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.PathLayer;
using Torridor.Data.Model;
using Torridor.Data.Predicates;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel;

/// <summary>
/// Binds the source text of an access rule's predicate.
/// </summary>
internal static class RuleBinding
{
    /// <summary>
    /// The predicate body, taking whitespace source to mean every object — the body the empty predicate names.
    /// </summary>
    internal static string PredicateBody(string source) => string.IsNullOrWhiteSpace(source) ? "this" : source;

    /// <summary>
    /// Why the predicate source names nothing on objects of the target entity, or <see langword="null"/> when it parses to a runnable one.
    /// </summary>
    internal static string? PredicateProblem(ModelCollection model, EntityDefinition target, string source)
    {
        // Binds a single predicate, so the result list holds exactly the one at index zero.
        var predicate = PathLangBinder.Bind(model, [(target, PredicateBody(source))]).Predicates[0];
        return predicate.IsRunnable ? null : Diagnostics(predicate);
    }

    /// <summary>
    /// The language's own diagnostics, read back as one line of text.
    /// </summary>
    internal static string Diagnostics(PathPredicate predicate) =>
        string.Join("; ", predicate.Diagnostics.Select(x => x.Message));

    /// <summary>
    /// The fields a field rule names, or why it names none, taking an empty name to mean every separately controlled field of the target that
    /// it bears, own or inherited.
    /// </summary>
    internal static (Guid[], string?) ControlledFields(ModelCollection model, EntityDefinition target, string text)
    {
        // An empty name selects fields in either direction of inheritance: those the target
        // inherits and those its subtypes add.
        if (text.Length == 0)
        {
            var fields = new List<Guid>();
            foreach (var id in model.SeparatelyControlledFieldIds)
            {
                if (model.TryGetById<IField>(id, out var field) &&
                    (target.IsSubtypeOf(field.OwningEntity) || field.OwningEntity.IsSubtypeOf(target)))
                {
                    fields.Add(id);
                }
            }

            // This can be an empty array with no problem, when the target bears no separately
            // controlled field.
            return (fields.ToArray(), null);
        }

        // The field must be given by guid and be known to the model.
        if (!Guid.TryParse(text, out var fieldId) || !model.TryGetById<IField>(fieldId, out var chosen))
        {
            return ([], $"its field '{text}' is not a field of the model");
        }

        // Unlike the empty case, a named field must be borne by the target itself, not only by a
        // subtype.
        if (!target.IsSubtypeOf(chosen.OwningEntity))
        {
            return ([], $"its field '{chosen.FullKey}' is not a field of {target.FullKey}");
        }

        // A field that is not separately controlled is rejected, since object rules already govern
        // it.
        return chosen.IsSeparatelyControlled
            ? ([chosen.Id], null)
            : ([], $"its field '{chosen.FullKey}' is not separately controlled, so it follows the object rules");
    }

    /// <summary>
    /// The entity a rule's target type names, or why the type names none.
    /// </summary>
    internal static (EntityDefinition?, string?) Target(ModelCollection model, string targetType) =>
        Guid.TryParse(targetType, out var guid) && model.TryGetById<EntityDefinition>(guid, out var entity)
            ? (entity, null)
            : (null, $"its target type '{targetType}' is not an entity of the model");
}

internal sealed class ObjectRuleValidator : IValidator<ObjectRule>
{
    public void Validate(ObjectRule obj, ValidationContext context)
    {
        var model = obj.DbSession.ModelCollection;
        var (target, problem) = RuleBinding.Target(model, obj.TargetType);
        // Without a target, neither field nor predicate can be bound, so only the target is
        // reported.
        if (target is null)
        {
            context.Report(Severity.Error, BaseModelText.RuleGrantsNothing(problem!), ObjectRule.Fields.TargetType);
            return;
        }

        // A blank predicate binds as "this", so it is not reported as a problem.
        if (RuleBinding.PredicateProblem(model, target, obj.Predicate) is { } predicateProblem)
        {
            context.Report(Severity.Error, BaseModelText.RuleGrantsNothing(predicateProblem), ObjectRule.Fields.Predicate);
        }
    }
}

internal sealed class CreateRuleValidator : IValidator<CreateRule>
{
    public void Validate(CreateRule obj, ValidationContext context)
    {
        // Create rules carry no predicate, so only the target is checked.
        if (RuleBinding.Target(obj.DbSession.ModelCollection, obj.TargetType).Item2 is { } problem)
        {
            context.Report(Severity.Error, BaseModelText.RuleGrantsNothing(problem), CreateRule.Fields.TargetType);
        }
    }
}

internal sealed class FieldRuleValidator : IValidator<FieldRule>
{
    public void Validate(FieldRule obj, ValidationContext context)
    {
        var model = obj.DbSession.ModelCollection;
        var (target, problem) = RuleBinding.Target(model, obj.TargetType);
        if (target is null)
        {
            context.Report(Severity.Error, BaseModelText.RuleGrantsNothing(problem!), FieldRule.Fields.TargetType);
            return;
        }

        // Field and predicate are checked independently, so both can be reported at once.
        if (RuleBinding.ControlledFields(model, target, obj.Field).Item2 is { } fieldProblem)
        {
            context.Report(Severity.Error, BaseModelText.RuleGrantsNothing(fieldProblem), FieldRule.Fields.Field);
        }

        if (RuleBinding.PredicateProblem(model, target, obj.Predicate) is { } predicateProblem)
        {
            context.Report(Severity.Error, BaseModelText.RuleGrantsNothing(predicateProblem), FieldRule.Fields.Predicate);
        }
    }
}
