using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.Client.PluginLifetime;

/// <summary>
/// Maps an entity type id to the one EntityUi registered for it; lookups fall back along the type's
/// parent chain.
/// </summary>
internal sealed class EntityUiRegistry
{
    private readonly Dictionary<Guid, EntityUi> _byTypId = new();

    /// <summary>Fails fast on a doubly registered type.</summary>
    public EntityUiRegistry(ClientConfigureContext registrations)
    {
        foreach (var registration in registrations.EntityUis)
        {
            // TryAdd rather than the indexer, so a second registration for the same type throws
            // instead of silently replacing the first.
            if (!_byTypId.TryAdd(registration.TypId, registration))
            {
                throw new ArgumentException(
                    $"An EntityUi for type '{registration.TypId}' is already registered");
            }
        }
    }

    /// <summary>Walks the parent chain from the object's own type up until a registration
    /// gives a route; none: the object's detail route.</summary>
    public IRoute OpenRoute(RootEntity obj)
    {
        for (EntityDefinition? type = obj.GetEntityDefinition(); type != null; type = type.Parent)
        {
            if (_byTypId.TryGetValue(type.Id, out EntityUi? registration))
            {
                // A registration may decline by returning null; the walk then continues to the
                // parent type rather than stopping.
                IRoute? route = registration.OpenRouteOf(obj);
                if (route != null)
                {
                    return route;
                }
            }
        }

        // Reached when no type in the chain is registered or every registration returned null.
        return new DetailRoute(obj.ObjId);
    }

    /// <summary>The object's icon, walking the chain up from its own type until a registration's
    /// DrawIconOf claims it. No claim: the type's declared <see cref="Icons"/> glyph.</summary>
    public void DrawIcon(Gui gui, RootEntity obj, float size)
    {
        EntityDefinition type = obj.GetEntityDefinition();
        for (EntityDefinition? account = type; account != null; account = account.Parent)
        {
            // A registration that returns false from DrawIconOf is treated like no registration,
            // so an ancestor can still draw.
            if (_byTypId.TryGetValue(account.Id, out EntityUi? registration)
                && registration.DrawIconOf(gui, obj, size))
            {
                return;
            }
        }

        // Uses the object's own type, not the last ancestor walked, so the declared glyph is the
        // most specific one.
        GuiControls.DrawGlyphIcon(gui, type.Icon ?? Icons.Default, size);
    }

    /// <summary>The type's flows, none if it's unregistered.</summary>
    public CreationFlow[] CreationFlows(EntityDefinition type)
    {
        return _byTypId.TryGetValue(type.Id, out EntityUi? registration)
            ? registration.CreationFlows()
            : Array.Empty<CreationFlow>();
    }
}
