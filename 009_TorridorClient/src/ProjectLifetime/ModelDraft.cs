using System.Collections.Immutable;
using System.IO;
using Torridor.BaseModel;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Diagnostics;
using Torridor.Ui;

namespace Torridor.Client.ProjectLifetime;

/// <summary>
/// A project's editable copy of its model, carrying its own undo and redo history.
/// </summary>
/// <remarks>
/// Saving sends the edits to the server. When the model changes underneath an unsaved draft, the draft's edits are
/// replayed on the new model.
/// </remarks>
internal sealed class ModelDraft(ProjectScope projectScope)
{
    /// <summary>
    /// Model as last loaded or confirmed by the server; the draft is diffed against it, and null
    /// until the first successful Sync.
    /// </summary>
    private ModelData? _baseline;
    /// <summary>
    /// Current edited model. It equals the baseline by reference when nothing has been edited since
    /// loading, saving or discarding.
    /// </summary>
    private ModelData? _draft;
    /// <summary>
    /// Draft that was sent in a save that threw. If the next model from the server matches it
    /// exactly, the save is taken as having gone through.
    /// </summary>
    private ModelData? _unconfirmed;
    /// <summary>
    /// -1 makes the first Sync load any model version, since a baseline is not yet set.
    /// </summary>
    private int _baseVersion = -1;
    /// <summary>
    /// Snapshots of earlier drafts, newest last. Whole immutable models are kept, not edits.
    /// </summary>
    private readonly List<ModelData> _undo = [];
    private readonly List<ModelData> _redo = [];
    /// <summary>
    /// The baseline and draft the cached diff was computed for. The diff is reused only while both
    /// are the same instances.
    /// </summary>
    private ModelData? _diffBaseline;
    private ModelData? _diffDraft;

    private (ImmutableArray<ModelEdit> Edits, string? Error) _diff = ([], null);

    /// <summary>Whether the draft differs from the model it was loaded from.</summary>
    public bool IsDirty
    {
        get
        {
            var (edits, error) = Diff();

            return error != null || edits.Length > 0;
        }
    }

    /// <summary>Computes the edits between the loaded model and the draft, or the error that makes them unavailable.</summary>
    private (ImmutableArray<ModelEdit> Edits, string? Error) Diff()
    {
        // Models are immutable, so unchanged references mean the cached diff still holds. This
        // keeps repeated IsDirty reads cheap.
        if (ReferenceEquals(_baseline, _diffBaseline) && ReferenceEquals(_draft, _diffDraft))
            return _diff;

        _diffBaseline = _baseline;
        _diffDraft = _draft;
        // An identical reference needs no diff. This also covers both being null before the first
        // load, where Between is never reached.
        _diff = ReferenceEquals(_baseline, _draft) ? ([], null) : ModelDiff.Between(_baseline!, _draft!);

        return _diff;
    }

    /// <summary>Whether there is an edit to undo.</summary>
    public bool CanUndo => _undo.Count > 0;

    /// <summary>Whether there is an undone edit to redo.</summary>
    public bool CanRedo => _redo.Count > 0;

    /// <summary>Whether a save is in progress.</summary>
    public bool IsSaving { get; private set; }

    /// <summary>The project's model up to date with the staged changes.</summary>
    public ModelData Document
    {
        get
        {
            Sync();

            return _draft!;
        }
    }

    /// <summary>The staged model draft, which layers the project changes atop its session.</summary>
    private ModelCollection Collection => projectScope.PluginScope.DraftCollection.Collection;

    /// <summary>The widget registry the draft is built against.</summary>
    private WidgetRegistry Widgets => projectScope.PluginScope.Widgets;

    /// <summary>Whether a model element may be written from this project, which is only its own.</summary>
    public bool IsEditable(Model model) => model.Key == projectScope.ActiveModelKey && Access.CanRun(projectScope.Session, BaseModelCommands.EditModel);

    /// <summary>Loads the activated model when it changed, and adds newly arrived changes to an unsaved draft.</summary>
    private void Sync()
    {
        var modelVersion = projectScope.Session.DbEnvironment.ModelVersion;
        // With the active model not yet in the session, nothing is loaded and the draft stays
        // null. Every editing method checks for that null.
        if (!projectScope.Session.ModelCollection.TryGetModel(projectScope.ActiveModelKey, out var model))
            return;

        // A save in flight reloads nothing. Its result sets the baseline and version, and rebasing
        // onto a model mid-save would race with it.
        if (_baseline != null && (modelVersion <= _baseVersion || IsSaving))
            return;

        // The unconfirmed draft is consumed on the first reload after the failed save, whether or
        // not it matches.
        var confirmed = _unconfirmed;
        _unconfirmed = null;

        var data = model.Data;
        // A draft that is clean is simply replaced by the new model, and its undo history goes
        // with it.
        if (_baseline != null && IsDirty)
        {
            var (incoming, incomingError) = ModelDiff.Between(_baseline, model.Data);
            // Two ways to keep the draft as it is and only move the baseline. Either the new model
            // adds nothing, or it equals what a failed save sent, so that save landed. In both
            // cases the undo history survives.
            if (incomingError is null && incoming.Length == 0
                || confirmed is not null && ModelDiff.Between(confirmed, model.Data) is ([], null))
            {
                _baseline = model.Data;
                _baseVersion = modelVersion;

                return;
            }

            // Items the server changed, by id. A local edit to any of them is dropped rather than
            // merged. Labels are matched by language and key instead, since their edits are keyed
            // that way.
            var updated = new HashSet<Guid>(incoming.Where(x => x.Kind != ModelEditKind.SetLabel).Select(x => x.TargetId));
            var relabeled = new HashSet<(string Language, string Key)>(incoming.Where(x => x.Kind == ModelEditKind.SetLabel).Select(LabelOf));
            // Local edits are taken against the old baseline, before it is replaced below, and
            // replayed onto the new model in order.
            var (edits, error) = Diff();
            var dropped = 0;
            foreach (var edit in edits)
            {
                // An import edit carries a whole model as its payload, so only its import keys are
                // taken and unioned in. Applying it like other edits would overwrite the other
                // side's imports.
                if (edit.Kind == ModelEditKind.UpdateModel && incoming.Any(x => x.Kind == ModelEditKind.UpdateModel))
                {
                    // Imports added on both sides are no conflict: both are kept.
                    var theirs = ModelJson.Deserialize<ModelData>(edit.Payload);
                    data = data with
                    {
                        ImportedModelKeys = [.. data.ImportedModelKeys.Union(theirs.ImportedModelKeys)]
                    };

                    continue;
                }

                // The local edit touches something the server also changed, so the server's
                // version wins and the local edit is counted as lost.
                if (edit.Kind == ModelEditKind.SetLabel ? relabeled.Contains(LabelOf(edit)) : updated.Contains(edit.TargetId))
                {
                    ++dropped;

                    continue;
                }

                try
                {
                    // An edit that no longer fits the new model, such as one whose target was
                    // removed, throws InvalidDataException and is dropped. Any other exception
                    // escapes Sync.
                    data = ModelEditing.Apply(data, edit);
                }
                catch (InvalidDataException)
                {
                    ++dropped;
                }
            }

            // A diff error means no edits could be computed, so the whole draft was lost. Here
            // data is just the incoming model.
            if (error != null)
                projectScope.Notifications.Show(MessageSeverity.Error, UiText.StagedModelChangesDropped, error);
            else if (dropped > 0)
                projectScope.Notifications.Show(MessageSeverity.Warning, UiText.ModelMovedUnderneath, UiText.StagedChangesDropped(dropped));
            else
                projectScope.Notifications.Show(MessageSeverity.Warning, UiText.ModelMovedUnderneath, UiText.StagedChangesReplayed);
        }

        _baseline = model.Data;
        _draft = data;
        _baseVersion = modelVersion;

        // Undo snapshots were built on the old baseline and would bring back pre-merge state, so
        // the history is cleared.
        _undo.Clear();
        _redo.Clear();
    }

    /// <summary>Changes the document, making the change undoable.</summary>
    public void Edit(Func<ModelData, ModelData> update)
    {
        Sync();
        if (_draft == null)
            return;

        var updated = update(_draft);
        // An update that returns the same or an equal model adds no undo step. Any pending redo
        // also survives.
        if (updated == _draft)
            return;

        // Any new edit makes the redo branch unreachable, so it is cleared.
        _undo.Add(_draft);
        _redo.Clear();
        _draft = updated;
    }

    /// <summary>Sets the administrator-supplied value of a label, blanking it when <paramref name="text"/> is empty.</summary>
    public void SetLabel(string language, string key, string text) => Edit(model => ModelEditing.WithLabel(model, language, key, text));

    /// <summary>The language and key a label edit changes.</summary>
    private static (string Language, string Key) LabelOf(ModelEdit edit)
    {
        var label = ModelJson.Deserialize<LabelData>(edit.Payload);

        return (label.Language, label.Key);
    }

    /// <summary>Adds an entity definition, whose key is derived from its name when that is free.</summary>
    public Guid CreateEntity(string name)
    {
        Sync();
        if (_draft == null)
            return Guid.Empty;

        var id = Guid.NewGuid();
        // The key is checked against the draft as it stands now, before the edit runs. The check
        // ignores case, so "Order" and "order" collide.
        var key = ModelKeys.Derive(name, candidate => _draft.TypeDefinitions.Any(e => string.Equals(e.Key, candidate, StringComparison.OrdinalIgnoreCase)));
        Edit(model => ModelEdits.AddEntity(model, new EntityData { Id = id, Name = name, Key = key }));

        return id;
    }

    /// <summary>Whether an entity defined in this project does not appear in the model as the project found it.</summary>
    private bool IsNewEntity(Guid id) => _baseline != null && _draft!.TypeDefinitions.Any(e => e.Id == id) && !_baseline.TypeDefinitions.Any(e => e.Id == id);

    /// <summary>Whether a field defined in this project does not appear in the model as the project found it.</summary>
    private bool IsNewField(Guid id) => _baseline != null && _draft!.FieldDefinitions.Any(f => f.Id == id) && !_baseline.FieldDefinitions.Any(f => f.Id == id);

    /// <summary>Whether a reference defined in this project does not appear in the model as the project found it.</summary>
    private bool IsNewReference(Guid id) => _baseline != null && _draft!.References.Any(r => r.Id == id) && !_baseline.References.Any(r => r.Id == id);

    /// <summary>Sets an entity's administrator-supplied name.</summary>
    /// <remarks>
    /// A name defined in this project also keeps its key abreast with the name the administrator gave it. A definition
    /// the project found in the model keeps its key, since the description and translations its view shows and
    /// administrators work in are stored under it.
    /// </remarks>
    public void RenameEntity(Guid entityId, string name)
    {
        Sync();
        if (_draft == null)
            return;

        // Only entities that are absent from the baseline get a new key. A key already saved keeps
        // its labels and the items that reference it.
        if (!IsNewEntity(entityId))
        {
            Edit(model => ModelEdits.WithEntity(model, entityId, entity => entity with { Name = name }));

            return;
        }

        Edit(model =>
        {
            var first = model.TypeDefinitions.First(e => e.Id == entityId);
            // The entity itself is left out of the collision check, so renaming it to a name that
            // yields its current key is free.
            var key = ModelKeys.Derive(name, candidate => model.TypeDefinitions.Any(e => e.Id != entityId && string.Equals(e.Key, candidate, StringComparison.OrdinalIgnoreCase)));
            if (key == first.Key)
                return ModelEdits.WithEntity(model, entityId, e => e with { Name = name });

            // Everything that refers to the entity by its qualified key is repointed below, along
            // with labels, so the draft still resolves after the key changes.
            var from = QualifiedName.Of(model.Key, first.Key);
            var to = QualifiedName.Of(model.Key, key);
            model = ModelEditing.WithLabelsMoved(ModelEdits.WithEntity(model, entityId, e => e with { Name = name, Key = key }), from, to);
            // ToList takes a copy first, because model is reassigned inside the loop.
            foreach (var field in model.FieldDefinitions.Where(f => f.OwningEntityRef.Key == from).ToList())
                model = ModelEdits.WithField(model, field.Id, f => f with { OwningEntityRef = new ModelItemRef<EntityDefinition>(to) });
            foreach (var entity in model.TypeDefinitions.Where(e => e.ParentRef?.Key == from).ToList())
                model = ModelEdits.WithEntity(model, entity.Id, c => c with { ParentRef = new ModelItemRef<EntityDefinition>(to) });
            foreach (var reference in model.References.Where(r => r.Source.EntityRef.Key == from || r.Target.EntityRef.Key == from).ToList())
            {
                // The link key is derived from the source endpoint's entity key, so it is taken
                // before the reference changes and compared with the new one after.
                var linkKey = LinkKey(model.Key, reference);
                model = ModelEdits.WithReference(model, reference.Id, r => r with
                {
                    Source = r.Source.EntityRef.Key == from
                        ? r.Source with { EntityRef = new ModelItemRef<EntityDefinition>(to) }
                        : r.Source,
                    Target = r.Target.EntityRef.Key == from
                        ? r.Target with { EntityRef = new ModelItemRef<EntityDefinition>(to) }
                        : r.Target
                });
                var moved = model.References.First(r => r.Id == reference.Id);
                // Labels of the source endpoint follow its entity's new key. Target endpoint
                // labels are not moved here.
                model = ModelEditing.WithLabelsMoved(model,
                    ModelCollection.FieldFullKey(reference.Source.EntityRef.Key, model.Key, reference.Source.Key),
                    ModelCollection.FieldFullKey(moved.Source.EntityRef.Key, model.Key, moved.Source.Key));
                model = MoveFields(model, linkKey, LinkKey(model.Key, moved));
            }

            return model;
        });
    }

    /// <summary>Sets whether an entity is abstract.</summary>
    public void SetEntityAbstract(Guid entityId, bool isAbstract) => Edit(model => ModelEdits.WithEntity(model, entityId, entity => entity with { IsAbstract = isAbstract }));

    /// <summary>Sets whether an entity is an input.</summary>
    public void SetEntityInput(Guid entityId, bool isInput) => Edit(model => ModelEdits.WithEntity(model, entityId, entity => entity with { IsInput = isInput }));

    /// <summary>Sets an entity's icon, where blank leaves it with none.</summary>
    public void SetEntityIcon(Guid entityId, string icon) => Edit(model => ModelEdits.WithEntity(model, entityId, entity => entity with { Icon = icon }));

    /// <summary>Removes an entity and everything that cannot reference it once it is gone.</summary>
    /// <remarks>
    /// Returns the reason the entity could not be removed, or <see langword="null"/> when it was. Fields and references
    /// on the entity go with it, and its children become children of its parent.
    /// </remarks>
    public string? DeleteEntity(Guid entityId)
    {
        Sync();
        // An entity that is missing from the draft collection is reported as not in the model.
        // This includes an entity removed earlier in this draft.
        if (_draft == null || !Collection.TryGetById<EntityDefinition>(entityId, out var entity))
            return UiText.EntityNotInModel;

        if (!IsEditable(entity.Model))
            return UiText.EntityFromPlugin(entity.Label, entity.Model.Key);

        var fullKey = entity.FullKey;
        // The check runs against the merged collection, not the draft, so items from other models
        // that point at the entity block removal.
        if (Blocker(fullKey) is { } blocker)
            return blocker;

        Edit(model =>
        {
            // Order matters. Fields and references must go while the entity key still matches, and
            // children are then moved to the removed entity's own parent, so a chain A→B→C becomes
            // A→C.
            foreach (var field in model.FieldDefinitions.Where(f => f.OwningEntityRef.Key == fullKey).ToList())
                model = RemoveField(model, field.Id);
            foreach (var reference in model.References.Where(r => r.Source.EntityRef.Key == fullKey || r.Target.EntityRef.Key == fullKey).ToList())
                model = RemoveReference(model, reference.Id);
            foreach (var child in model.TypeDefinitions.Where(e => e.ParentRef?.Key == fullKey).ToList())
                model = ModelEdits.WithEntity(model, child.Id, c => c with { ParentRef = entity.Data.ParentRef });

            return ModelEditing.WithoutLabels(ModelEdits.RemoveEntity(model, entityId), fullKey);
        });

        return null;
    }

    /// <summary>The reason an entity with the given full key may not be removed, or <see langword="null"/>.</summary>
    /// <remarks>
    /// Everything that refers to the entity and that this project may not change, namely children, fields and
    /// references another model defined, would keep the merged model from resolving once it is gone. An element this
    /// project may edit is not listed, since the edits that take it out ship with the save.
    /// </remarks>
    private string? Blocker(string fullKey)
    {
        foreach (var field in Collection.FieldDefinitions)
        {
            if (field.Data.OwningEntityRef.Key == fullKey && !IsEditable(field.Model))
                return UiText.FieldOnEntity(field.Label, field.Model.Key);
        }

        foreach (var child in Collection.EntityDefinitions)
        {
            if (child.Data.ParentRef?.Key == fullKey && !IsEditable(child.Model))
                return UiText.EntityInheritsFromIt(child.Label, child.Model.Key);
        }

        foreach (var reference in Collection.References)
        {
            if ((reference.Data.Source.EntityRef.Key == fullKey || reference.Data.Target.EntityRef.Key == fullKey) && !IsEditable(reference.Model))
                return UiText.ReferencePointsAtIt(reference.Source.Label, reference.Model.Key);
        }

        return null;
    }

    /// <summary>Adds a field to an entity definition, whose key is derived from its name when that is free.</summary>
    public Guid CreateField(EntityDefinition owner, string name, FieldType fieldType)
    {
        Sync();
        if (_draft == null)
            return Guid.Empty;

        var id = Guid.NewGuid();
        var ownerKey = owner.FullKey;
        var key = ModelKeys.Derive(name, candidate => _draft.FieldDefinitions.Any(
            f => f.OwningEntityRef.Key == ownerKey && string.Equals(f.Key, candidate, StringComparison.OrdinalIgnoreCase)));
        Edit(model =>
        {
            // Both the owner's and the type's models must be imported, or the new field's
            // references would not resolve in this model.
            model = WithImport(model, owner.Model.Key);
            model = WithImport(model, fieldType.Model.Key);

            return ModelEdits.AddField(model, new FieldData
            {
                Id = id,
                Name = name,
                Key = key,
                OwningEntityRef = new ModelItemRef<EntityDefinition>(ownerKey),
                FieldTypeInfo = new FieldTypeInfo { Ref = new ModelItemRef<FieldType>(fieldType.FullKey) }
            });
        });

        return id;
    }

    /// <summary>Sets the name of a field.</summary>
    /// <remarks>
    /// A name defined in this project also keeps its key abreast with the name the administrator gave it.
    /// </remarks>
    public void RenameField(Guid fieldId, string name)
    {
        Sync();
        if (_draft == null)
            return;

        // The check is taken before Edit, from the draft at call time.
        var isNew = IsNewField(fieldId);
        Edit(model =>
        {
            var field = model.FieldDefinitions.First(f => f.Id == fieldId);
            // A field that already exists keeps its key, and only its name changes.
            if (!isNew)
                return ModelEdits.WithField(model, fieldId, f => f with { Name = name });

            // Keys must be unique only among fields of the same owning entity, ignoring case. The
            // field being renamed does not count against itself.
            var key = ModelKeys.Derive(name, candidate => model.FieldDefinitions.Any(
                f => f.Id != fieldId && f.OwningEntityRef.Key == field.OwningEntityRef.Key && string.Equals(f.Key, candidate, StringComparison.OrdinalIgnoreCase)));

            return ModelEditing.WithLabelsMoved(
                ModelEdits.WithField(model, fieldId, f => f with { Name = name, Key = key }),
                ModelCollection.FieldFullKey(field.OwningEntityRef.Key, model.Key, field.Key),
                ModelCollection.FieldFullKey(field.OwningEntityRef.Key, model.Key, key));
        });
    }

    /// <summary>Sets whether a field must have a value.</summary>
    public void SetFieldMandatory(Guid fieldId, bool mandatory) => Edit(model => ModelEdits.WithField(model, fieldId, field => field with { IsMandatory = mandatory }));

    /// <summary>Sets whether a field is indexed.</summary>
    public void SetFieldIndexed(Guid fieldId, bool indexed) => Edit(model => ModelEdits.WithField(model, fieldId, field => field with { IsIndexed = indexed }));

    /// <summary>Sets whether the values of a field are read only.</summary>
    public void SetFieldReadOnly(Guid fieldId, bool readOnly) => Edit(model => ModelEdits.WithField(model, fieldId, field => field with { IsReadOnly = readOnly }));

    /// <summary>Sets whether a field is separately controlled.</summary>
    public void SetFieldSeparatelyControlled(Guid fieldId, bool controlled) => Edit(model => ModelEdits.WithField(model, fieldId, field => field with { IsSeparatelyControlled = controlled }));

    /// <summary>Sets whether an endpoint of a reference is part of its object.</summary>
    public void SetReferencePartOfObject(Guid referenceId, bool isSource, bool partOfObject) => UpdateReferenceEndpoint(referenceId, isSource, endpoint => endpoint with { IsPartOfObject = partOfObject });

    /// <summary>Sets whether an endpoint of a reference is separately controlled.</summary>
    public void SetReferenceSeparatelyControlled(Guid referenceId, bool isSource, bool controlled) => UpdateReferenceEndpoint(referenceId, isSource, endpoint => endpoint with { IsSeparatelyControlled = controlled });

    /// <summary>Sets the type of a field, importing the model the type is defined in.</summary>
    /// <remarks>
    /// The field's control is dropped when it does not support the new type.
    /// </remarks>
    public void SetFieldType(Guid fieldId, FieldType fieldType)
    {
        Edit(model => ModelEdits.WithField(WithImport(model, fieldType.Model.Key), fieldId, field =>
        {
            var updated = field with { FieldTypeInfo = new FieldTypeInfo { Ref = new ModelItemRef<FieldType>(fieldType.FullKey) } };
            updated = updated with
            {
                DefaultControl = field.DefaultControl is { } control && Widgets.Get(control.Ref).Declaration.Supports(fieldType) ? control : null
            };

            return updated;
        }));
    }

    /// <summary>Sets the type data of a field.</summary>
    public void SetFieldTypeData(Guid fieldId, string? data) => Edit(model => ModelEdits.WithField(model, fieldId, field => field with
    {
        FieldTypeInfo = field.FieldTypeInfo with { Data = data }
    }));

    /// <summary>Sets the control a field is viewed with.</summary>
    /// <remarks>
    /// Naming the control the field already uses is not a change.
    /// </remarks>
    public void SetFieldControl(FieldDefinition field, WidgetRef control)
    {
        // The current control is the override if there is one, otherwise the widget default for
        // the field. Picking it again leaves no undo step.
        if (control != (field.ControlOverride?.Ref ?? Widgets.DefaultFor(field)))
            SetFieldControlInfo(field, control, null);
    }

    /// <summary>Sets the control data a field's control uses.</summary>
    /// <remarks>
    /// The control stays as it is; blank data on the default control leaves none recorded.
    /// </remarks>
    public void SetFieldControlData(FieldDefinition field, string? data) => SetFieldControlInfo(field, field.ControlOverride?.Ref ?? Widgets.DefaultFor(field), data);

    private void SetFieldControlInfo(FieldDefinition field, WidgetRef control, string? data)
    {
        // The default-control test is made against the field as passed in, not the current draft.
        var info = ControlInfoFor(control, data, isDefaultControl: control == Widgets.DefaultFor(field));
        Edit(model => ModelEdits.WithField(model, field.Id, fieldData => fieldData with { DefaultControl = info }));
    }

    /// <summary>The field-level control a control and its data are saved as.</summary>
    /// <remarks>
    /// The default control with no data is stored as none, so the field keeps following its default.
    /// </remarks>
    private static ControlInfo? ControlInfoFor(WidgetRef control, string? data, bool isDefaultControl)
        => isDefaultControl && data == null ? null : new ControlInfo { Ref = control, Data = data };

    /// <summary>Removes a field and its labels.</summary>
    public void DeleteField(Guid fieldId) => Edit(model => RemoveField(model, fieldId));

    /// <summary>Removes a field and its labels from a model draft.</summary>
    private static ModelData RemoveField(ModelData model, Guid fieldId)
    {
        // First throws when the id is not in the model, so callers must pass a field that exists.
        var field = model.FieldDefinitions.First(f => f.Id == fieldId);

        return ModelEditing.WithoutLabels(ModelEdits.RemoveField(model, fieldId), ModelCollection.FieldFullKey(field.OwningEntityRef.Key, model.Key, field.Key));
    }

    /// <summary>Adds a reference between two entity definitions.</summary>
    /// <remarks>
    /// Each endpoint's key is derived from the name it is known by, the name of what it links to, unless that name is
    /// taken on its entity. The endpoints of a reference from an entity to itself may not take the same key.
    /// </remarks>
    public Guid CreateReference(EntityDefinition source, EntityDefinition target, bool partOfSource, bool partOfTarget)
    {
        Sync();
        if (_draft == null)
            return Guid.Empty;

        var id = Guid.NewGuid();
        // Each endpoint is named after the entity on its other side. Source gets the target's
        // name, and the key must be free on the source entity.
        var sourceKey = ModelKeys.Derive(target.DefaultName,
            candidate => EndpointKeyTaken(source.FullKey, candidate));
        var targetKey = ModelKeys.Derive(source.DefaultName,
            candidate => EndpointKeyTaken(target.FullKey, candidate) || (source == target && string.Equals(candidate, sourceKey, StringComparison.OrdinalIgnoreCase)));

        Edit(model =>
        {
            model = WithImport(model, source.Model.Key);
            model = WithImport(model, target.Model.Key);

            return ModelEdits.AddReference(model, new ReferenceData
            {
                Id = id,
                Source = new ReferenceFieldData
                {
                    Id = Guid.NewGuid(),
                    Name = target.DefaultName,
                    Key = sourceKey,
                    EntityRef = new ModelItemRef<EntityDefinition>(source.FullKey),
                    RefType = RefType.Multiple,
                    IsPartOfObject = partOfSource
                },
                Target = new ReferenceFieldData
                {
                    Id = Guid.NewGuid(),
                    Name = source == target ? targetKey : source.DefaultName,
                    Key = targetKey,
                    EntityRef = new ModelItemRef<EntityDefinition>(target.FullKey),
                    RefType = RefType.SingleMandatory,
                    IsPartOfObject = partOfTarget
                },
            });
        });

        return id;
    }

    /// <summary>Whether the name is taken on an entity by a field or an endpoint of a reference.</summary>
    /// <param name="ignoredEndpointId">An endpoint whose name is being changed, so the name it already takes is free.</param>
    private bool EndpointKeyTaken(string entityFullKey, string candidate, Guid ignoredEndpointId = default)
    {
        // This reads the draft as it is now, not the model an Edit lambda receives. Callers inside
        // Edit therefore check against the state before that edit.
        foreach (var field in _draft!.FieldDefinitions)
        {
            if (field.OwningEntityRef.Key == entityFullKey && string.Equals(field.Key, candidate, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        foreach (var reference in _draft.References)
        {
            if (reference.Source.Id != ignoredEndpointId && reference.Source.EntityRef.Key == entityFullKey && string.Equals(reference.Source.Key, candidate, StringComparison.OrdinalIgnoreCase))
                return true;
            if (reference.Target.Id != ignoredEndpointId && reference.Target.EntityRef.Key == entityFullKey && string.Equals(reference.Target.Key, candidate, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>Sets the name of an endpoint of a reference.</summary>
    /// <remarks>
    /// An endpoint defined in this project also keeps its key abreast with the name the administrator gave it, where the
    /// key is free on its entity. The endpoint of a definition the project found in the model keeps its key.
    /// </remarks>
    public void RenameReferenceField(Guid referenceId, bool isSource, string name)
    {
        Sync();
        if (_draft == null)
            return;

        var isNew = IsNewReference(referenceId);
        Edit(model =>
        {
            // The link key is taken before the endpoint changes. A source rename changes it and
            // moves the link entity's fields, while a target rename leaves it as is.
            var linkKey = LinkKey(model.Key, model.References.First(r => r.Id == referenceId));
            var previous = model.References.First(r => r.Id == referenceId);
            var previousEndpoint = isSource ? previous.Source : previous.Target;

            model = ModelEdits.WithReference(model, referenceId, reference =>
            {
                var endpoint = isSource ? reference.Source : reference.Target;
                var updated = endpoint with { Name = name };
                if (isNew)
                    updated = updated with { Key = ModelKeys.Derive(name, candidate => EndpointKeyTaken(endpoint.EntityRef.Key, candidate, endpoint.Id)) };

                return isSource ? reference with { Source = updated } : reference with { Target = updated };
            });

            var reference = model.References.First(r => r.Id == referenceId);
            var endpointData = isSource ? reference.Source : reference.Target;
            // Labels move from the old endpoint key to the new one. When the key is unchanged, the
            // keys are equal.
            model = ModelEditing.WithLabelsMoved(model,
                ModelCollection.FieldFullKey(previousEndpoint.EntityRef.Key, model.Key, previousEndpoint.Key),
                ModelCollection.FieldFullKey(endpointData.EntityRef.Key, model.Key, endpointData.Key));

            return MoveFields(model, linkKey, LinkKey(model.Key, reference));
        });
    }

    /// <summary>Sets the multiplicity of an endpoint of a reference, dropping a control that does not support it.</summary>
    public void SetReferenceType(Guid referenceId, bool isSource, RefType refType) => UpdateReferenceEndpoint(referenceId, isSource, endpoint =>
    {
        var updated = endpoint with { RefType = refType };
        updated = updated with
        {
            DefaultControl = endpoint.DefaultControl is { } control && Widgets.Get(control.Ref).Declaration.Supports(refType) ? control : null
        };

        return updated;
    });

    /// <summary>Sets the control a reference endpoint is viewed with.</summary>
    /// <remarks>
    /// Naming the control the endpoint already uses is not a change.
    /// </remarks>
    public void SetReferenceControl(ReferenceField referenceField, WidgetRef control)
    {
        if (control != (referenceField.ControlOverride?.Ref ?? Widgets.DefaultFor(referenceField)))
            SetReferenceControlInfo(referenceField, control, null);
    }

    /// <summary>Sets the control data a reference endpoint's control uses.</summary>
    /// <remarks>
    /// As with <see cref="SetFieldControlData"/>, the control stays as it is.
    /// </remarks>
    public void SetReferenceControlData(ReferenceField referenceField, string? data) => SetReferenceControlInfo(
        referenceField, referenceField.ControlOverride?.Ref ?? Widgets.DefaultFor(referenceField), data);

    private void SetReferenceControlInfo(ReferenceField referenceField, WidgetRef control, string? data)
    {
        var info = ControlInfoFor(control, data, isDefaultControl: control == Widgets.DefaultFor(referenceField));
        Edit(model => ModelEdits.WithReference(model, referenceField.Reference.Id, reference => WithEndpoint(
            reference, referenceField.IsSource, endpoint => endpoint with { DefaultControl = info })));
    }

    /// <summary>Updates an endpoint of a reference.</summary>
    private void UpdateReferenceEndpoint(Guid referenceId, bool isSource, Func<ReferenceFieldData, ReferenceFieldData> update) =>
        Edit(model => ModelEdits.WithReference(model, referenceId, reference => WithEndpoint(reference, isSource, update)));

    /// <summary>Applies an update to the source or target endpoint of a reference.</summary>
    private static ReferenceData WithEndpoint(ReferenceData reference, bool isSource, Func<ReferenceFieldData, ReferenceFieldData> update) =>
        isSource ? reference with { Source = update(reference.Source) } : reference with { Target = update(reference.Target) };

    /// <summary>Removes a reference, with the fields of its link entity and its labels.</summary>
    public void DeleteReference(Guid referenceId) => Edit(model => RemoveReference(model, referenceId));

    /// <summary>Removes a reference from a model draft, with the fields of its link entity and its labels.</summary>
    private static ModelData RemoveReference(ModelData model, Guid referenceId)
    {
        var reference = model.References.First(r => r.Id == referenceId);
        // Link fields are owned by the generated link entity, not by either endpoint, so they are
        // found by the link key.
        var linkKey = LinkKey(model.Key, reference);

        // The link entity's field carries its labels, so removing it there removes them.
        foreach (var field in model.FieldDefinitions.Where(f => f.OwningEntityRef.Key == linkKey).ToList())
            model = RemoveField(model, field.Id);

        return ModelEditing.WithoutLabels(
            ModelEditing.WithoutLabels(
                ModelEditing.WithoutLabels(ModelEdits.RemoveReference(model, referenceId), linkKey),
                ModelCollection.FieldFullKey(reference.Source.EntityRef.Key, model.Key, reference.Source.Key)),
            ModelCollection.FieldFullKey(reference.Target.EntityRef.Key, model.Key, reference.Target.Key));
    }

    /// <summary>The key the link entity of a reference is generated under, regardless of whether it has been saved.</summary>
    private static string LinkKey(string modelKey, ReferenceData reference) => QualifiedName.Of(modelKey, QualifiedName.KeyOf(reference.Source.EntityRef.Key) + reference.Source.Key + "Link");

    /// <summary>Moves the fields a link entity carries from one link entity to another.</summary>
    private static ModelData MoveFields(ModelData model, string fromOwner, string toOwner)
    {
        // Equal keys mean the link entity did not move, so neither fields nor labels need
        // changing.
        if (fromOwner == toOwner)
            return model;

        foreach (var field in model.FieldDefinitions.Where(f => f.OwningEntityRef.Key == fromOwner).ToList())
            model = ModelEdits.WithField(model, field.Id, f => f with { OwningEntityRef = new ModelItemRef<EntityDefinition>(toOwner) });

        return ModelEditing.WithLabelsMoved(model, fromOwner, toOwner);
    }

    /// <summary>Sets the entity an entity definition inherits from, or none.</summary>
    public void SetEntityParent(Guid entityId, EntityDefinition? parent)
    {
        Edit(model =>
        {
            if (parent != null)
                model = WithImport(model, parent.Model.Key);

            return ModelEdits.WithEntity(model, entityId, entity => entity with { ParentRef = parent == null ? null : new ModelItemRef<EntityDefinition>(parent.FullKey) });
        });
    }

    /// <summary>Sets the field whose value is shown for an entity, or none.</summary>
    public void SetEntityDisplayNameField(Guid entityId, FieldDefinition? field) => SetEntityFieldRef(entityId, field, (entity, fieldRef) => entity with { DisplayNameFieldRef = fieldRef });

    /// <summary>Sets the field that identifies an entity, or none.</summary>
    public void SetEntityIdentityField(Guid entityId, FieldDefinition? field) => SetEntityFieldRef(entityId, field, (entity, fieldRef) => entity with { IdentityFieldRef = fieldRef });

    /// <summary>Sets an entity's status field, or none.</summary>
    public void SetEntityStatusField(Guid entityId, FieldDefinition? field) => SetEntityFieldRef(entityId, field, (entity, fieldRef) => entity with { StatusFieldRef = fieldRef });

    /// <summary>Sets a field reference of an entity, importing the model the field is defined in.</summary>
    private void SetEntityFieldRef(Guid entityId, FieldDefinition? field, Func<EntityData, ModelItemRef<FieldDefinition>?, EntityData> update)
    {
        Edit(model =>
        {
            if (field != null)
                model = WithImport(model, field.Model.Key);

            var fieldRef = field == null ? (ModelItemRef<FieldDefinition>?)null : new ModelItemRef<FieldDefinition>(field.FullKey);

            return ModelEdits.WithEntity(model, entityId, entity => update(entity, fieldRef));
        });
    }

    /// <summary>Adds a model import, where importing a model that is already merged in changes nothing.</summary>
    /// <remarks>
    /// A model the model can already see is not imported again.
    /// </remarks>
    private ModelData WithImport(ModelData model, string importedKey)
    {
        // Self-imports and existing imports are skipped, so calling this again adds nothing.
        if (importedKey == model.Key || model.ImportedModelKeys.Contains(importedKey))
            return model;

        // A model the session already lets this one see needs no explicit import. When either
        // model is not loaded, the import is added.
        if (projectScope.Session.ModelCollection.TryGetModel(model.Key, out var source)
            && projectScope.Session.ModelCollection.TryGetModel(importedKey, out var imported)
            && source.CanSee(imported))
            return model;

        return model with { ImportedModelKeys = model.ImportedModelKeys.Add(importedKey) };
    }

    /// <summary>Restores the last version of the document.</summary>
    public void Undo()
    {
        if (_undo.Count == 0)
            return;

        // The current draft is pushed onto redo before it is replaced, so Redo returns to it
        // exactly.
        _redo.Add(_draft!);
        _draft = _undo[^1];
        _undo.RemoveAt(_undo.Count - 1);
    }

    /// <summary>Redoes an edit undone by <see cref="Undo"/>.</summary>
    public void Redo()
    {
        if (_redo.Count == 0)
            return;

        _undo.Add(_draft!);
        _draft = _redo[^1];
        _redo.RemoveAt(_redo.Count - 1);
    }

    /// <summary>
    /// Reverts every unsaved change.
    /// </summary>
    public void Discard()
    {
        if (_baseline == null)
            return;

        // Sharing the baseline reference makes the cached diff empty without computing one.
        _draft = _baseline;
        _undo.Clear();
        _redo.Clear();
    }

    /// <summary>Sends the draft's edits to the server to be saved.</summary>
    public void Save() => Send(null);

    /// <summary>
    /// Sends the project's plugin files to the server together with the draft's edits.
    /// </summary>
    public void Apply(PluginFile[] files) => Send(files);

    /// <summary>Rejects an unsaved change that would never be accepted, then saves the draft, with the plugin build when given.</summary>
    private void Send(PluginFile[]? files)
    {
        Sync();
        // A plugin apply goes out even with no model edits. A plain save needs some.
        if (files == null && !IsDirty || IsSaving)
            return;

        // An invalid merged draft is refused locally, which saves a round trip the server would
        // reject.
        var invalid = projectScope.PluginScope.DraftCollection.Error;
        if (invalid != null)
        {
            projectScope.Notifications.Show(MessageSeverity.Error, UiText.CannotSendModelChanges, invalid);

            return;
        }

        var (edits, error) = Diff();
        if (error != null)
        {
            projectScope.Notifications.Show(MessageSeverity.Error, UiText.CannotSaveModelChanges, error);

            return;
        }

        if (files == null && edits.Length == 0)
            return;

        IsSaving = true;
        var sync = projectScope.Sync;
        // A snapshot of what was sent. Edits made while saving stay in the draft and show as the
        // diff against the new baseline.
        var sent = _draft!;

        projectScope.Context.RunAsync(async () =>
        {
            try
            {
                var result = files == null
                    ? await sync.ServerProcedures.SaveModel([..edits], _baseVersion)
                    : await sync.ServerProcedures.ApplyProjectPlugin(files, [..edits], _baseVersion);
                if (result.Success)
                {
                    // The baseline becomes what was sent, not what the server holds. The next Sync
                    // with a newer version reloads it.
                    _baseline = sent;
                    _baseVersion = result.ModelVersion;
                    // Undo history is cleared only if nothing was edited during the save.
                    // Otherwise it is kept so later edits stay undoable.
                    if (ReferenceEquals(_draft, sent))
                    {
                        _undo.Clear();
                        _redo.Clear();
                    }

                    if (files != null)
                        projectScope.Notifications.Show(MessageSeverity.Info, UiText.ProjectPluginApplied, UiText.ModelVersion(result.ModelVersion));
                }
                else if (result.Stale)
                {
                    // A stale save keeps the draft. The next Sync rebases it onto the newer model.
                    projectScope.Notifications.Show(MessageSeverity.Warning, UiText.ModelChangedBeforeSave, UiText.NothingSavedChangesKept);
                }
                else if (files != null)
                {
                    projectScope.Notifications.Show(MessageSeverity.Error, UiText.ProjectPluginRejected, result.Error!);
                }
                else
                {
                    projectScope.Notifications.Show(MessageSeverity.Error, UiText.ModelChangeRejected, result.Error!);
                }
            }
            catch (Exception exception)
            {
                // The outcome is unknown, because the server may have committed. The sent draft is
                // kept so the next Sync can see whether it landed.
                _unconfirmed = sent;

                // A cancellation is not reported, but it is still recorded as unconfirmed.
                if (exception is not OperationCanceledException)
                {
                    Logging.LogException(exception);
                    projectScope.Notifications.ShowException(UiText.FailedToSaveModel, exception);
                }
            }
            finally
            {
                // Always reset, so a failed or cancelled save lets Sync and later saves run again.
                IsSaving = false;
            }
        });
    }
}
