using System.Linq;

using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.BaseModel.Widgets;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Client.ProjectLifetime;

/// <summary>
/// The project's <see cref="ObjectLayout"/>s: the stored ones (per entity and kind, in the
/// project's session), and the generated defaults, kept apart in their own session and never
/// committed; storing a generated default creates a stored copy of it in the project's session.
/// </summary>
internal class LayoutManager
{
    private readonly ProjectScope _projectScope;
    /// <summary>
    /// Layouts stored in the session but not yet seen by the search, so GetLayout finds them until
    /// the search does.
    /// </summary>
    private readonly Dictionary<(Guid EntityDefId, Guid Kind), ObjectLayout> _storedNotCommitted;

    public LayoutManager(ProjectScope projectScope)
    {
        _projectScope = projectScope;
        _storedNotCommitted =
            [];
    }

    public ObjectLayout GetLayout(EntityDefinition entityDefinition, ObjectLayout.KindEnum kind) =>
        Stored(entityDefinition, kind)
        ?? Generated(entityDefinition, kind);

    /// <summary>
    /// Whether <paramref name="layout"/> may be edited: never when it was seeded by another model
    /// than the active one; a generated default when layouts may be created, a stored one when
    /// the user may edit it.
    /// </summary>
    public bool IsEditable(ObjectLayout layout)
    {
        // A layout seeded by another model is read-only whatever access the user has.
        if (!string.IsNullOrEmpty(layout.SeededBy) && layout.SeededBy != _projectScope.ActiveModelKey)
        {
            return false;
        }

        return IsGenerated(layout)
            ? Torridor.BaseModel.Access.CanCreate(layout.DbSession, ObjectLayout.TypId)
            : Torridor.BaseModel.Access.GetAccess(layout.DbSession, layout.ObjId)
                .Can(Torridor.Data.DatabaseLayer.AccessLevel.Edit);
    }

    /// <summary>
    /// Stored layouts live in the project's session; anything else is a generated default.
    /// </summary>
    private bool IsGenerated(ObjectLayout layout) => layout.DbSession != _projectScope.Session;

    /// <summary>
    /// Store <paramref name="layout"/> as the layout of its kind and entity: <i>itself</i> when
    /// it's a stored layout of this project, a new object in the project's session (created with
    /// the generated layout's <c>ObjId</c>) when it's a generated default.
    /// </summary>
    public ObjectLayout Store(ObjectLayout layout)
    {
        if (!IsGenerated(layout))
        {
            return layout;
        }

        DbSession session = _projectScope.Session;
        ObjectLayout stored = new()
            { DbSession = session, ObjId = session.CreateObj(ObjectLayout.TypId, layout.ObjId) };
        stored.EntityDefinitionId = layout.EntityDefinitionId;
        stored.Name = layout.Name;
        stored.Kind = layout.Kind;
        stored.SortOrder = layout.SortOrder;
        stored.JsonData = layout.JsonData;
        stored.SeededBy = _projectScope.ActiveModelKey;
        Guid entityDefId = Guid.Parse(layout.EntityDefinitionId);
        // Drops the generated default so it isn't handed out beside the stored copy.
        _projectScope.Sync.GeneratedLayouts.Remove((entityDefId, layout.Kind.Id));
        _storedNotCommitted[(entityDefId, layout.Kind.Id)] = stored;
        return stored;
    }

    private ObjectLayout? Stored(EntityDefinition entityDefinition, ObjectLayout.KindEnum kind)
    {
        var searcher = Searcher.Search<ObjectLayout>(_projectScope.Session,
            new FieldCriterion
            {
                FieldId = ObjectLayout.Fields.EntityDefinitionId,
                Filter = new Torridor.Data.StringSearchFilter
                {
                    Type = Torridor.Data.StringMatchType.Is,
                    Value = entityDefinition.Id.ToString(),
                },
            }).Where(x => x.Kind.Id == kind.Id).OrderByDescending(IsEditable).ThenBy(x => x.SortOrder)
            .Select(x => (ObjectLayout?)x).FirstOrDefault();
        if (searcher.HasValue)
        {
            // The search now finds it, so the uncommitted entry is no longer needed.
            _storedNotCommitted.Remove((entityDefinition.Id, kind.Id));
            return searcher;
        }

        if (_storedNotCommitted.TryGetValue((entityDefinition.Id, kind.Id), out ObjectLayout layout))
        {
            // Used only while the object is still in the session as created; otherwise it is
            // ignored.
            if (_projectScope.Session.LookupObj<ObjectLayout>(layout.ObjId).Presence ==
                ObjPresence.Created)
            {
                return layout;
            }
        }

        return null;
    }

    private ObjectLayout Generated(EntityDefinition entityDefinition, ObjectLayout.KindEnum kind)
    {
        var defaults = _projectScope.Sync.GeneratedLayouts;
        if (!defaults.TryGetValue((entityDefinition.Id, kind.Id), out ObjectLayout default_))
        {
            default_ =
                new(_projectScope.Sync.GeneratedLayoutSession);
            default_.EntityDefinitionId = entityDefinition.Id.ToString();
            default_.Name = "Default";
            default_.Kind = kind;
            // A Card default starts as an empty string, every other kind as an empty JSON array.
            default_.JsonData = kind == ObjectLayout.KindEnum.Card ? "" : "[]";
            defaults[(entityDefinition.Id, kind.Id)] = default_;
        }

        return default_;
    }

    /// <summary>
    /// The layout variants for <paramref name="entityDefinition"/> and <paramref name="kind"/>:
    /// the derived Detail default; for other kinds, when a Detail layout is stored, one variant
    /// per column count taken from it, and for <c>CreateNew</c> the creation defaults on top.
    /// </summary>
    public List<LayoutData> GeneratedVariants(EntityDefinition entityDefinition,
        ObjectLayout.KindEnum kind)
    {
        List<LayoutData> variants = new() { DefaultLayouts.Detail(entityDefinition) };
        if (kind == ObjectLayout.KindEnum.Detail)
        {
            return variants;
        }

        if (Stored(entityDefinition, ObjectLayout.KindEnum.Detail) is { } detailLayout)
        {
            List<LayoutData> stored = BlockLayoutView.LoadVariants(detailLayout.JsonData);
            // With a stored Detail layout, the variants are rebuilt for each column count,
            // replacing the derived default.
            variants = LayoutData.ColumnCounts
                .Select(columns => EditLayout.Variant(stored, variants, columns)).ToList();
        }

        if (kind == ObjectLayout.KindEnum.CreateNew)
        {
            variants = DefaultLayouts.CreateNew(entityDefinition, variants);
        }

        return variants;
    }
}
