using System;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.FieldTypes;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel;

/// <summary>
/// Establishes and checks the object a navigation item <see cref="NavigationItem.Uri">points at</see>, through the object that uri can uniquely name.
/// </summary>
/// <remarks>
/// A uri whose route names an existing object links the item to that object. A uri that names no such kind, or no object, leaves the item without an object.
/// </remarks>
internal static class NavigationTargets
{
    /// <summary>
    /// Links the item to the object its uri names, writing only when the stored link differs, so an
    /// unchanged item is never marked edited.
    /// </summary>
    public static void SetObject(NavigationItem item)
    {
        var context = item.DbSession;
        // A parse that fails, a declaration naming no object, or a guid with no stored object
        // (type id default) all give null, which clears the link.
        var expected = LinkField.Parse(context.ModelCollection, item.Uri) is (var declaration, var values, _)
                       && declaration.ObjectOf(values) is { } guid && context.GetTypId(guid) != default
                           ? guid
                           : (Guid?)null;

        if (context.GetSingleAsoValue(item.ObjId, NavigationItem.Fields.Object) != expected)
        {
            // The link is also registered under the root's navigation items, so set and clear go
            // through this one call.
            context.SetSingleAso(item.ObjId, NavigationItem.Fields.Object, expected, RootEntity.Fields.NavigationItems);
        }
    }
}

internal sealed class NavigationTargetSaveAction : ISaveAction<NavigationItem>
{
    public void OnSave(NavigationItem obj, SaveContext context) => NavigationTargets.SetObject(obj);
}

internal sealed class NavigationTargetValidator : IValidator<NavigationItem>
{
    public void Validate(NavigationItem obj, ValidationContext context)
    {
        var dbSession = obj.DbSession;
        var model = dbSession.ModelCollection;
        // A uri that does not parse gets no warning here; only parameters of a parsed route are
        // checked.
        if (LinkField.Parse(model, obj.Uri) is not (var declaration, var values, _))
        {
            return;
        }

        foreach (var (name, text) in values)
        {
            // Parameters that are not guids are not checked for existence.
            if (!Guid.TryParse(text, out var guid))
            {
                continue;
            }

            // Pages are looked up among stored objects, entities among the model's definitions;
            // any other kind counts as existing.
            var exists = Array.Find(declaration.Segments, x => x.IsParameter && x.Text == name).Kind switch
                {
                    RouteParameterKind.Page => dbSession.GetTypId(guid) != default,
                    RouteParameterKind.Entity or RouteParameterKind.EntityPublic => model.TryGetById<EntityDefinition>(guid, out _),
                    _ => true,
                };
            if (!exists)
            {
                context.Report(Severity.Warning, BaseModelText.LinkTargetMissing(obj.Uri, guid), NavigationItem.Fields.Uri);
            }
        }
    }
}
