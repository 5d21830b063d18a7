/*
 * Builds a validated, cross-linked graph of models from raw ModelData and a code resolver, then
 * answers lookups over it. Create runs Build once, in fixed passes: models and their imports, an
 * import-cycle check, field types, entities plus one link entity per reference, fields, reference
 * ends, trees, parents and named fields, an inheritance-cycle check, field types and computed
 * fields, name and status rules, and finally labels and frozen lookup tables. Every pass resolves
 * references through one shared key map, so an item must be registered by an earlier pass before a
 * later one can point at it. The With methods never change an instance; each builds a new one from
 * the kept sources. Widgets, routes, settings and commands are asked of the resolver per model on
 * first read.
 */
using Torridor.Data.DatabaseLayer;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.IO;

#nullable enable

namespace Torridor.Data.Model;

public sealed class ModelCollection
{
    /// <summary>
    /// Build uses this key to find the entity that becomes the parent of every entity without an
    /// explicit parent, and to pick out the audit fields.
    /// </summary>
    public const string RootEntityKey = "BaseModel::RootEntity";

    public const string BaseModelKey = "BaseModel";

    public const string DefaultActiveModelKey = "LocalModel";

    /// <summary>
    /// The inputs are kept so that WithModel and WithoutModel can rebuild from them; only Build
    /// assigns this and the other private setters.
    /// </summary>
    internal ImmutableArray<ModelData> Sources { get; private set; }

    public ImmutableArray<Model> Models { get; private set; }
    public ImmutableArray<EntityDefinition> EntityDefinitions { get; private set; }
    public ImmutableArray<EntityDefinition> EntityDefinitionsWithoutLinks { get; private set; }
    public EntityDefinition? RootEntityDefinition { get; private set; }
    public ImmutableArray<FieldDefinition> FieldDefinitions { get; private set; }
    public ImmutableArray<ReferenceDefinition> References { get; private set; }
    internal IModelCodeResolver Code { get; }
    /// <summary>
    /// One cache for both widget maps, so the first read of either property builds both and later
    /// reads reuse them.
    /// </summary>
    private (FrozenDictionary<string, WidgetDeclaration> ByKey, FrozenDictionary<Guid, WidgetDeclaration> ById)? _widgets;

    public FrozenDictionary<string, WidgetDeclaration> Widgets => (_widgets ??= DeclaredWidgets()).ByKey;
    public FrozenDictionary<Guid, WidgetDeclaration> WidgetsById => (_widgets ??= DeclaredWidgets()).ById;

    private (FrozenDictionary<string, WidgetDeclaration>, FrozenDictionary<Guid, WidgetDeclaration>) DeclaredWidgets()
    {
        // Models are walked in source order and TryAdd keeps the first, so when models A and B
        // both declare key "x", A's widget is kept and B's is dropped.
        Dictionary<string, WidgetDeclaration> byKey = new(StringComparer.Ordinal);
        Dictionary<Guid, WidgetDeclaration> byId = [];
        foreach (Model model in Models)
        {
            foreach (WidgetDeclaration widget in Code.Widgets(model.Key))
            {
                // An id is only recorded for a widget whose key was new, so a dropped widget never
                // appears in either map; a repeated id keeps its first widget.
                if (byKey.TryAdd(widget.Key, widget))
                {
                    byId.TryAdd(widget.Id, widget);
                }
            }
        }
        return (byKey.ToFrozenDictionary(StringComparer.Ordinal), byId.ToFrozenDictionary());
    }

    // Every route, setting and command that any model has declared, of one
    // kind.
    //
    // These are derived rather than stored, the same as `Widgets` above: each
    // is the declared definitions of every model, in model order, each key
    // once. Because a definition owns an object that runs when a request or a
    // command arrives, one being declared twice is an error rather than a
    // choice — which definition ran would depend on the order they were
    // loaded — so it is reported.

    private FrozenDictionary<string, RouteDeclaration>? _routes;

    /// <summary>
    /// Built on first read and cached in the field, like the settings and commands below, so the
    /// resolver is queried once per collection.
    /// </summary>
    public FrozenDictionary<string, RouteDeclaration> Routes => _routes ??= Models
        .SelectMany(x => Code.Routes(x.Key))
        .ToFrozenDictionary(x => x.Key, StringComparer.Ordinal);

    private FrozenDictionary<string, SettingDeclaration>? _settings;

    public FrozenDictionary<string, SettingDeclaration> Settings => _settings ??= Models
        .SelectMany(x => Code.Settings(x.Key))
        .ToFrozenDictionary(x => x.Key, StringComparer.Ordinal);

    private FrozenDictionary<string, CommandDeclaration>? _commands;

    public FrozenDictionary<string, CommandDeclaration> Commands => _commands ??= Models
        .SelectMany(x => Code.Commands(x.Key))
        .ToFrozenDictionary(x => x.Key, StringComparer.Ordinal);

    // The setting that `key` touches: the declared setting with that exact
    // key, else the declared setting whose prefix matches it, else none.
    public SettingDeclaration? SettingOf(string key)
    {
        // An exact hit counts only when it is not a prefix setting; a prefix setting found by
        // exact key still has to pass Matches in the scan below.
        if (Settings.TryGetValue(key, out SettingDeclaration? setting) && !setting.Prefix)
        {
            return setting;
        }
        // The scan returns the first setting whose Matches accepts the key, in the frozen
        // dictionary's enumeration order, which the code does not fix.
        foreach (SettingDeclaration x in Settings.Values)
        {
            if (x.Matches(key))
            {
                return x;
            }
        }
        return null;
    }

    // The route `path` reaches and the named parts it carries
    // (RouteDeclaration.Match), or none.
    public RouteDeclaration? RouteOf(string path, out (string Name, string Value)[] values)
    {
        // The first route whose Match returns a non-null array wins; the scan order is the
        // dictionary's enumeration order.
        foreach (RouteDeclaration route in Routes.Values)
        {
            (string Name, string Value)[]? matched = route.Match(path, true);
            if (matched is not null)
            {
                values = matched;
                return route;
            }
        }
        // On a miss the out array is empty rather than null, so callers can read it either way.
        values = [];
        return null;
    }

    /// <summary>
    /// These sets and maps start empty and are replaced at the end of Build, where each is derived
    /// from the finished definitions.
    /// </summary>
    internal FrozenDictionary<Guid, IComputedField> ComputedFields { get; private set; } = FrozenDictionary<Guid, IComputedField>.Empty;
    internal FrozenDictionary<Guid, EntityDefinition> LinkFields { get; private set; } = FrozenDictionary<Guid, EntityDefinition>.Empty;
    internal FrozenSet<Guid> ServerOwnedTypIds { get; private set; } = FrozenSet<Guid>.Empty;
    internal FrozenSet<Guid> ServerOwnedFieldIds { get; private set; } = FrozenSet<Guid>.Empty;
    internal FrozenSet<Guid> InputTypIds { get; private set; } = FrozenSet<Guid>.Empty;
    internal FrozenSet<Guid> LazyFieldIds { get; private set; } = FrozenSet<Guid>.Empty;

    internal FrozenSet<Guid> EndsNotPartOfObject { get; private set; } = FrozenSet<Guid>.Empty;
    public FrozenSet<Guid> SeparatelyControlledFieldIds { get; private set; } = FrozenSet<Guid>.Empty;
    internal FrozenSet<Guid> AuditFieldIds { get; private set; } = FrozenSet<Guid>.Empty;

    /// <summary>
    /// Lookups keyed by full key and by id; the key maps compare ordinally, so keys are
    /// case-sensitive.
    /// </summary>
    private FrozenDictionary<string, Model> _modelsByKey = FrozenDictionary<string, Model>.Empty;
    private FrozenDictionary<string, IModelItem> _itemsByKey = FrozenDictionary<string, IModelItem>.Empty;
    private FrozenDictionary<Guid, IModelItem> _itemsById = FrozenDictionary<Guid, IModelItem>.Empty;
    /// <summary>
    /// Maps a model key to the models that import it directly; GetInvalidationClosure walks it
    /// transitively.
    /// </summary>
    private FrozenDictionary<string, ImmutableArray<Model>> _importedBy = FrozenDictionary<string, ImmutableArray<Model>>.Empty;

    /// <summary>
    /// Private, so every instance comes from Create and has been through Build.
    /// </summary>
    private ModelCollection(IModelCodeResolver fieldTypeResolver)
    {
        Code = fieldTypeResolver;
    }

    internal static ModelCollection Create(ImmutableArray<ModelData> models, IModelCodeResolver fieldTypeResolver)
    {
        using BeginEventScope _ = Systrace.BeginEvent("Create ModelCollection");
        ModelCollection collection = new(fieldTypeResolver);
        collection.Build(models);
        return collection;
    }

    internal static ModelCollection Create(ImmutableArray<ModelData> models, ModelAssembly modelAssembly)
    {
        return Create(models, new AssemblyModelCodeResolver(modelAssembly));
    }

    internal static ModelCollection Create(IEnumerable<ModelData> models, ModelAssembly modelAssembly)
    {
        return Create(models.ToImmutableArray(), modelAssembly);
    }

    internal static ModelCollection Create(IEnumerable<ModelData> models, IModelCodeResolver fieldTypeResolver)
    {
        return Create(models.ToImmutableArray(), fieldTypeResolver);
    }

    // A copy of this collection with one additional or replaced source
    // model.
    internal ModelCollection WithModel(ModelData model)
    {
        // Capacity is one more than the current sources, enough for the append case.
        ImmutableArray<ModelData>.Builder sources = ImmutableArray.CreateBuilder<ModelData>(Sources.Length + 1);
        bool replaced = false;
        foreach (ModelData source in Sources)
        {
            // A replacement keeps its position; order matters because Models order decides which
            // duplicate widget wins and the order of EntityDefinitions. For [A, B, C], adding B'
            // gives [A, B', C] and adding D gives [A, B, C, D].
            if (string.Equals(source.Key, model.Key, StringComparison.Ordinal))
            {
                sources.Add(model);
                replaced = true;
            }
            else
            {
                sources.Add(source);
            }
        }
        if (!replaced)
        {
            sources.Add(model);
        }
        // A full rebuild with the same resolver; if the new model is invalid, Build throws and
        // this collection is unaffected.
        return Create(sources.ToImmutable(), Code);
    }

    public ModelCollection WithoutModel(string key)
    {
        ImmutableArray<ModelData> retained = Sources.RemoveAll(x => string.Equals(x.Key, key, StringComparison.Ordinal));
        // When no source had the key, no rebuild happens and the same instance is returned.
        // Removing a model that another imports makes Build throw for the unknown import.
        if (retained.Length != Sources.Length)
        {
            return Create(retained, Code);
        }
        return this;
    }

    internal ModelCollection WithModels(IEnumerable<ModelData> models)
    {
        ModelCollection collection = this;
        // Each model triggers a full rebuild, so every intermediate collection must be valid on
        // its own: adding B, which imports C, before C throws even if C comes later in the
        // sequence.
        foreach (ModelData model in models)
        {
            collection = collection.WithModel(model);
        }
        return collection;
    }

    private static T Instantiate<T>(Type type, string fullKey)
    {
        // The assignability check turns a wrongly declared class into an InvalidDataException
        // naming the item, before Activator.CreateInstance, which needs a public parameterless
        // constructor, is tried.
        if (!typeof(T).IsAssignableFrom(type))
        {
            throw new InvalidDataException($"Type '{type.FullName}' behind '{fullKey}' does not implement {typeof(T).Name}.");
        }
        return (T)Activator.CreateInstance(type)!;
    }

    private static InvalidDataException Unresolvable(string fullKey, string className)
    {
        return new InvalidDataException($"'{fullKey}' refers to unknown type '{className}'.");
    }

    private void Build(ImmutableArray<ModelData> sources)
    {
        Sources = sources;
        // These mutable maps collect every registered item during the passes and become the frozen
        // lookups at the end.
        Dictionary<string, Model> modelsByKey = new(sources.Length, StringComparer.Ordinal);
        Dictionary<string, IModelItem> itemsByKey = new(StringComparer.Ordinal);
        Dictionary<Guid, IModelItem> itemsById = [];

        ImmutableArray<Model>.Builder models = ImmutableArray.CreateBuilder<Model>(sources.Length);
        ImmutableArray<EntityDefinition>.Builder entities = ImmutableArray.CreateBuilder<EntityDefinition>();
        ImmutableArray<FieldDefinition>.Builder fieldDefinitions = ImmutableArray.CreateBuilder<FieldDefinition>();
        ImmutableArray<ReferenceDefinition>.Builder referenceDefinitions = ImmutableArray.CreateBuilder<ReferenceDefinition>();
        // Models are created before any item so that every later pass can attach items to them and
        // resolve imports by key.
        foreach (ModelData source in sources)
        {
            Model model = new(source) { Collection = this };
            EnsureValidKey(source.Key, "Model key");
            if (!modelsByKey.TryAdd(source.Key, model))
            {
                throw new InvalidDataException($"Duplicate model key '{source.Key}'.");
            }
            models.Add(model);
        }
        // MoveToImmutable needs the count to equal the capacity; each source either adds one model
        // or throws, so it always does.
        Models = models.MoveToImmutable();

        // Reverse edges of the import graph, filled while imports are resolved.
        Dictionary<string, ImmutableArray<Model>.Builder> importedBy = new(StringComparer.Ordinal);

        foreach (Model model in Models)
        {
            ImmutableArray<string> importedKeys = model.Data.ImportedModelKeys;
            ImmutableArray<Model>.Builder importedModels = ImmutableArray.CreateBuilder<Model>(importedKeys.Length);
            foreach (string importedKey in importedKeys)
            {
                // Imports resolve only against models in this same build; an unknown key throws
                // here.
                if (!modelsByKey.TryGetValue(importedKey, out Model? imported))
                {
                    throw new InvalidDataException($"Model '{model.Key}' imports unknown model '{importedKey}'.");
                }
                importedModels.Add(imported);
                // If a model lists the same import twice, it is added twice to that import's
                // dependents and to its own ImportedModels.
                if (!importedBy.TryGetValue(importedKey, out ImmutableArray<Model>.Builder? dependents))
                {
                    dependents = ImmutableArray.CreateBuilder<Model>();
                    importedBy.Add(importedKey, dependents);
                }
                dependents.Add(model);
            }
            model.ImportedModels = importedModels.MoveToImmutable();
        }

        // Cycles are rejected before any later pass relies on the import graph, such as the
        // visibility checks and label collection.
        EnsureAcyclicModelGraph();

        foreach (Model model in Models)
        {
            // Field types come first so that later passes share one key space with them; a field
            // type and an entity with the same full key collide in RegisterItem.
            IReadOnlyList<FieldTypeDefinition> fieldTypeDefinitions = Code.FieldTypes(model.Key);
            ImmutableArray<FieldType>.Builder fieldTypes = ImmutableArray.CreateBuilder<FieldType>(fieldTypeDefinitions.Count);
            foreach (FieldTypeDefinition definition in fieldTypeDefinitions)
            {
                ModelItemRef<FieldType> fieldTypeReference = ModelItemRef<FieldType>.Create(model.Key, definition.Key);
                string fullyQualifiedName = fieldTypeReference.Key;
                // The declared factory is called once with null; the instance and its runtime type
                // are stored on the FieldType.
                IFieldType instance = definition.Create.Invoke(null);
                FieldType fieldType = new(definition)
                {
                    FullKey = fullyQualifiedName,
                    Model = model,
                    FieldTypeCSharp = instance.GetType(),
                    FieldTypeInstance = instance
                };
                fieldTypes.Add(fieldType);
                RegisterItem(fullyQualifiedName, fieldType, itemsByKey, itemsById);
            }
            model.CustomFieldTypes = fieldTypes.MoveToImmutable();
        }

        foreach (Model model in Models)
        {
            ImmutableArray<EntityData> typeDefinitions = model.Data.TypeDefinitions;
            ImmutableArray<ReferenceData> references = model.Data.References;
            // Capacity counts declared entities plus one link entity per reference, which is
            // exactly what the two loops add.
            ImmutableArray<EntityDefinition>.Builder modelEntities = ImmutableArray.CreateBuilder<EntityDefinition>(typeDefinitions.Length + references.Length);
            foreach (EntityData source in typeDefinitions)
            {
                EnsureValidKey(source.Key, "Entity key");
                ModelItemRef<EntityDefinition> entityReference = ModelItemRef<EntityDefinition>.Create(model.Key, source.Key);
                string fullyQualifiedName = entityReference.Key;
                EntityDefinition entity = new(source)
                {
                    FullKey = fullyQualifiedName,
                    Model = model
                };
                modelEntities.Add(entity);
                entities.Add(entity);
                RegisterItem(fullyQualifiedName, entity, itemsByKey, itemsById);
            }
            // Each reference gets a synthetic link entity now, before fields are read, so that
            // fields can be declared on it and the reference pass can find it by id.
            foreach (ReferenceData source in references)
            {
                // The name part is QualifiedName.KeyOf of the source end's entity key; if that
                // yields "Order" and the source end's key is "Lines", the link key is
                // "OrderLinesLink".
                string modelName = QualifiedName.KeyOf(source.Source.EntityRef.Key);
                EntityData linkSource = new()
                {
                    Id = LinkIds.EntityId(source.Id),
                    Name = $"{modelName} {source.Source.Name}",
                    Key = $"{modelName}{source.Source.Key}Link"
                };
                EnsureValidKey(linkSource.Key, "Link entity key");
                ModelItemRef<EntityDefinition> entityReference = ModelItemRef<EntityDefinition>.Create(model.Key, linkSource.Key);
                string fullyQualifiedName = entityReference.Key;
                EntityDefinition entity = new(linkSource)
                {
                    FullKey = fullyQualifiedName,
                    Model = model,
                    IsLink = true
                };
                modelEntities.Add(entity);
                entities.Add(entity);
                RegisterItem(fullyQualifiedName, entity, itemsByKey, itemsById);
            }
            model.TypeDefinitions = modelEntities.MoveToImmutable();
        }
        EntityDefinitions = entities.ToImmutable();
        EntityDefinitionsWithoutLinks = EntityDefinitions.Where(entity => !entity.IsLink).ToImmutableArray();

        // Fields are grouped by owning entity id here and handed to each entity after the loop.
        Dictionary<Guid, ImmutableArray<FieldDefinition>.Builder> fieldsByEntityId = [];
        Dictionary<Guid, EntityDefinition> fieldEntities = [];
        foreach (Model model in Models)
        {
            foreach (FieldData source in model.Data.FieldDefinitions)
            {
                EnsureValidKey(source.Key, "Field key");
                // The owning entity can belong to another model, as long as the declaring model
                // can see it.
                EntityDefinition owningEntity = ResolveModelItem(source.OwningEntityRef, itemsByKey);
                EnsureCanSee(model, owningEntity.Model, source.OwningEntityRef.Key);
                // Fields on a link entity are rejected when mandatory or separately controlled.
                if (owningEntity.IsLink && source.IsMandatory)
                {
                    throw new InvalidDataException($"Field '{source.Key}' on reference link '{owningEntity.FullKey}' cannot be mandatory.");
                }
                if (owningEntity.IsLink && source.IsSeparatelyControlled)
                {
                    throw new InvalidDataException($"Field '{source.Key}' on reference link '{owningEntity.FullKey}' cannot be separately controlled: a link is as readable and writable as its reference.");
                }
                FieldDefinition field = new(source)
                {
                    FullKey = FieldFullKey(owningEntity, model, source.Key),
                    Model = model,
                    OwningEntity = owningEntity
                };
                fieldDefinitions.Add(field);
                RegisterItem(field.FullKey, field, itemsByKey, itemsById);
                if (owningEntity.IsLink)
                {
                    // Remembered so that LinkFields can map each field declared on a link entity
                    // to that link.
                    fieldEntities[field.Id] = owningEntity;
                }
                if (!fieldsByEntityId.TryGetValue(owningEntity.Id, out ImmutableArray<FieldDefinition>.Builder? fields))
                {
                    fields = ImmutableArray.CreateBuilder<FieldDefinition>();
                    fieldsByEntityId.Add(owningEntity.Id, fields);
                }
                fields.Add(field);
            }
        }
        FieldDefinitions = fieldDefinitions.ToImmutable();

        foreach (EntityDefinition entity in EntityDefinitions)
        {
            if (fieldsByEntityId.TryGetValue(entity.Id, out ImmutableArray<FieldDefinition>.Builder? fields))
            {
                entity.FieldDefinitions = fields.ToImmutable();
            }
        }

        Dictionary<Guid, ImmutableArray<ReferenceField>.Builder> referenceFieldBuilders = [];
        foreach (Model model in Models)
        {
            ImmutableArray<ReferenceData> references = model.Data.References;
            ImmutableArray<ReferenceDefinition>.Builder modelReferences = ImmutableArray.CreateBuilder<ReferenceDefinition>(references.Length);
            foreach (ReferenceData source in references)
            {
                // The check fails only when both ends compare equal to false.
                if (source.Source.IsPartOfObject == false && source.Target.IsPartOfObject == false)
                {
                    throw new InvalidDataException($"Reference '{source.Source.EntityRef.Key}.{source.Source.Key} <-> {source.Target.EntityRef.Key}.{source.Target.Key}' is part of the object on neither end; at least one end must be part of its object.");
                }
                ReferenceDefinition reference = new(source) { Model = model };
                // The source end is created and registered before the target; both are registered
                // under field-style full keys, so an end and a field with the same key on the same
                // entity collide.
                ReferenceField sourceField = CreateReferenceField(model, reference, source.Source, isSource: true, itemsByKey, referenceFieldBuilders, itemsById);
                ReferenceField targetField = CreateReferenceField(model, reference, source.Target, isSource: false, itemsByKey, referenceFieldBuilders, itemsById);
                // Each end points at its opposite end, so either end can reach the other.
                sourceField.OtherReferenceField = targetField;
                targetField.OtherReferenceField = sourceField;
                // The end that points at an input cannot be part of its object:
                // an input is never saved.
                foreach (ReferenceField end in new[] { sourceField, targetField })
                {
                    // This runs after both ends exist and are linked, since FacesInput is read
                    // from the finished end.
                    if (end.IsPartOfObject && end.FacesInput)
                    {
                        throw new InvalidDataException($"Reference end '{end.OwningEntity.FullKey}.{end.Key}' points at the input type '{end.OtherEntity.FullKey}' and must set IsPartOfObject to false: an input is never saved, so its references cannot change the object they point at.");
                    }
                }
                reference.Source = sourceField;
                reference.Target = targetField;
                // The link entity registered in the entity pass is fetched by its derived id and
                // given a back pointer to this reference.
                reference.LinkEntity = (EntityDefinition)itemsById[LinkIds.EntityId(source.Id)];
                reference.LinkEntity.LinkOf = reference;
                modelReferences.Add(reference);
                referenceDefinitions.Add(reference);
            }
            model.References = modelReferences.MoveToImmutable();
        }
        References = referenceDefinitions.ToImmutable();

        foreach (EntityDefinition entity in EntityDefinitions)
        {
            if (referenceFieldBuilders.TryGetValue(entity.Id, out ImmutableArray<ReferenceField>.Builder? references))
            {
                entity.ReferenceFields = references.ToImmutable();
            }
        }

        foreach (Model model in Models)
        {
            // Trees are built after reference ends are registered, because a tree's references
            // resolve ends by their full key.
            ImmutableArray<TreeDefinition>.Builder modelTrees = ImmutableArray.CreateBuilder<TreeDefinition>(model.Data.Trees.Length);
            foreach (TreeData source in model.Data.Trees)
            {
                EnsureValidKey(source.Key, "Tree key");
                string fullyQualifiedName = ModelItemRef<TreeDefinition>.Create(model.Key, source.Key).Key;
                EntityDefinition treeRoot = ResolveModelItem(source.RootEntityRef, itemsByKey);
                EnsureCanSee(model, treeRoot.Model, source.RootEntityRef.Key);
                ImmutableArray<ReferenceField>.Builder references = ImmutableArray.CreateBuilder<ReferenceField>(source.References.Length);
                foreach (ModelItemRef<ReferenceField> referenceReference in source.References)
                {
                    ReferenceField reference = ResolveModelItem(referenceReference, itemsByKey);
                    EnsureCanSee(model, reference.Model, referenceReference.Key);
                    references.Add(reference);
                }
                TreeDefinition tree = new(source)
                {
                    FullKey = fullyQualifiedName,
                    Model = model,
                    RootEntity = treeRoot,
                    References = references.MoveToImmutable()
                };
                modelTrees.Add(tree);
                RegisterItem(fullyQualifiedName, tree, itemsByKey, itemsById);
            }
            model.Trees = modelTrees.MoveToImmutable();
        }

        Dictionary<Guid, ImmutableArray<EntityDefinition>.Builder> childrenByParentId = [];
        // The root is whatever the root key names, if that item is an entity; otherwise there is
        // no root and entities without an explicit parent stay parentless.
        EntityDefinition? rootEntity = itemsByKey.TryGetValue(RootEntityKey, out IModelItem? rootEntityItem) ? rootEntityItem as EntityDefinition : null;
        RootEntityDefinition = rootEntity;
        foreach (EntityDefinition entity in EntityDefinitions)
        {
            EntityDefinition? parent = null;
            if (entity.Data.ParentRef is ModelItemRef<EntityDefinition> explicitParent)
            {
                parent = ResolveModelItem(explicitParent, itemsByKey);
                EnsureCanSee(entity.Model, parent.Model, explicitParent.Key);
            }
            else if (rootEntity is not null && !ReferenceEquals(entity, rootEntity))
            {
                parent = rootEntity;
            }

            if (parent is not null)
            {
                entity.Parent = parent;
                if (!childrenByParentId.TryGetValue(parent.Id, out ImmutableArray<EntityDefinition>.Builder? children))
                {
                    children = ImmutableArray.CreateBuilder<EntityDefinition>();
                    childrenByParentId.Add(parent.Id, children);
                }
                children.Add(entity);
            }

            // The named fields are resolved from the entity's own model's view, so a field named
            // here has to be visible to the model that declares the entity.
            if (entity.Data.DisplayNameFieldRef is ModelItemRef<FieldDefinition> displayNameFieldReference)
            {
                FieldDefinition displayNameField = ResolveModelItem(displayNameFieldReference, itemsByKey);
                EnsureCanSee(entity.Model, displayNameField.Model, displayNameFieldReference.Key);
                entity.DisplayNameField = displayNameField;
            }
            if (entity.Data.PrimaryNameFieldRef is ModelItemRef<FieldDefinition> primaryNameFieldReference)
            {
                FieldDefinition primaryNameField = ResolveModelItem(primaryNameFieldReference, itemsByKey);
                EnsureCanSee(entity.Model, primaryNameField.Model, primaryNameFieldReference.Key);
                entity.PrimaryNameField = primaryNameField;
            }
            if (entity.Data.IdentityFieldRef is ModelItemRef<FieldDefinition> identityFieldReference)
            {
                FieldDefinition identityField = ResolveModelItem(identityFieldReference, itemsByKey);
                EnsureCanSee(entity.Model, identityField.Model, identityFieldReference.Key);
                entity.IdentityField = identityField;
            }
            if (entity.Data.StatusFieldRef is ModelItemRef<FieldDefinition> statusFieldReference)
            {
                FieldDefinition statusField = ResolveModelItem(statusFieldReference, itemsByKey);
                EnsureCanSee(entity.Model, statusField.Model, statusFieldReference.Key);
                entity.StatusField = statusField;
            }
        }
        // Runs after every parent is set and before Children is filled; an explicit parent can
        // close a loop, for example A naming B and B naming A.
        EnsureAcyclicEntityInheritance();
        foreach (EntityDefinition entity in EntityDefinitions)
        {
            if (childrenByParentId.TryGetValue(entity.Id, out ImmutableArray<EntityDefinition>.Builder? children))
            {
                entity.Children = children.ToImmutable();
            }
        }

        Dictionary<Guid, IComputedField> computedFields = [];
        foreach (FieldDefinition field in FieldDefinitions)
        {
            FieldType fieldType = itemsByKey.TryGetValue(field.Data.FieldTypeInfo.Ref.Key, out IModelItem? referencedFieldType) && referencedFieldType is FieldType referencedFieldTypeValue
                ?  // an ordinary reference to a declared type
                referencedFieldTypeValue
                : CreateMissingFieldType(field.Data.FieldTypeInfo.Ref, modelsByKey, itemsByKey, itemsById)
                    ?? ResolveModelItem(field.Data.FieldTypeInfo.Ref, itemsByKey);
            EnsureCanSee(field.Model, fieldType.Model!, field.Data.FieldTypeInfo.Ref.Key);
            field.FieldType = fieldType;
            // The field's own type data configures a per-field instance; search uses it directly
            // when it is searchable, otherwise wraps it in a to-string search.
            field.FieldTypeInstance = fieldType.CreateInstance(field.Data.FieldTypeInfo.Data);
            field.Search = field.FieldTypeInstance as ISearchableFieldType
                ?? new ConvertToStringSearch(field.FieldTypeInstance);
            if (field.Data.Computed is ClassReference<IComputedField> computedReference)
            {
                // Computed fields are rejected when mandatory, indexed or separately controlled.
                if (field.IsMandatory || field.IsIndexed || field.IsSeparatelyControlled)
                {
                    throw new InvalidDataException($"Field '{field.FullKey}' is computed, so it cannot be mandatory, indexed or separately controlled.");
                }
                // The computed class is resolved in the field's declaring model, so it must be
                // reachable from that model's code.
                Type type = Code.Resolve(field.Model.Key, computedReference.FullyQualifiedName)
                    ?? throw Unresolvable(field.FullKey, computedReference.FullyQualifiedName);
                field.ComputedInstance = Instantiate<IComputedField>(type, field.FullKey);
                computedFields.Add(field.Id, field.ComputedInstance);
            }
        }

        // An entity's name has to be derivable from the model's own declarations,
        // before any record of it loads.
        foreach (EntityDefinition entity in EntityDefinitions)
        {
            if (entity.DisplayNameField?.IsComputed == true)
            {
                throw new InvalidDataException($"Entity '{entity.FullKey}' names computed field '{entity.DisplayNameField.FullKey}' as its display name field.");
            }
            // Neither name field can be separately controlled: a hidden field is
            // absent exactly where its entity's name has to be shown.
            foreach (FieldDefinition? nameField in new[] { entity.DisplayNameField, entity.PrimaryNameField })
            {
                if (nameField?.IsSeparatelyControlled == true)
                {
                    throw new InvalidDataException($"Entity '{entity.FullKey}' names separately controlled field '{nameField.FullKey}' as its name; an object's name is shown wherever the object is, so it cannot be hidden by a field rule.");
                }
            }
        }

        // A status field has to be an enum field.
        foreach (EntityDefinition entity in EntityDefinitions)
        {
            // FieldType.Is decides the comparison against the built-in enum type; any other type
            // fails the build.
            if (entity.StatusField is not null && !entity.StatusField.FieldType.Is(BuiltInFieldTypeRefs.Enum))
            {
                throw new InvalidDataException($"Entity '{entity.FullKey}' names status field '{entity.StatusField.FullKey}', which is " +
                    $"'{entity.StatusField.FieldType.FullKey}' rather than an enum.");
            }
        }


        {
            // Labels are assigned while the mutable maps are still in hand, since AssignLabels
            // looks targets up in them.
            AssignLabels(modelsByKey, itemsByKey);
            _modelsByKey = modelsByKey.ToFrozenDictionary(StringComparer.Ordinal);
            _itemsByKey = itemsByKey.ToFrozenDictionary(StringComparer.Ordinal);
            _itemsById = itemsById.ToFrozenDictionary();
            ComputedFields = computedFields.ToFrozenDictionary();
            LinkFields = fieldEntities.ToFrozenDictionary();
            ServerOwnedTypIds = EntityDefinitions.Where(x => x.IsServerOwned).Select(x => x.Id).ToFrozenSet();
            InputTypIds = EntityDefinitions.Where(x => x.IsInput).Select(x => x.Id).ToFrozenSet();
            // A field is server-owned if it says so or if it sits on a link entity that is
            // server-owned; both ends of a server-owned reference are added too.
            ServerOwnedFieldIds = EntityDefinitions.SelectMany(x => x.FieldDefinitions).Where(x => x.IsServerOwned
                || x.OwningEntity is { IsLink: true, IsServerOwned: true }).Select(x => x.Id)
                .Concat(References.Where(x => x.IsServerOwned).SelectMany(x =>
                    new[] { x.Source.Id, x.Target.Id }))
                .ToFrozenSet();
            LazyFieldIds = References.SelectMany(x => new[] { x.Source, x.Target })
                .Where(x => x.IsLazy).Select(x => x.Id).ToFrozenSet();
            EndsNotPartOfObject = References.SelectMany(x => new[] { x.Source, x.Target })
                .Where(x => !x.IsPartOfObject).Select(x => x.Id).ToFrozenSet();
            // Only the root entity's fields keyed CreatedAt or UpdatedAt and its reference ends
            // keyed CreatedBy or UpdatedBy count; the match is on the short key, not the full key.
            AuditFieldIds = EntityDefinitions.Where(x => x.FullKey == RootEntityKey)
                .SelectMany(x =>
                    x.FieldDefinitions.Where(field => field.Key is "CreatedAt" or "UpdatedAt")
                        .Select(f => f.Id)
                    .Concat(x.ReferenceFields.Where(end => end.Key is "CreatedBy" or "UpdatedBy")
                        .Select(e => e.Id))).ToFrozenSet();
            // Plain fields and reference ends share one id set, so callers test either kind with
            // one lookup.
            SeparatelyControlledFieldIds = FieldDefinitions
                .Where(x => x.IsSeparatelyControlled).Select(x => x.Id)
                .Concat(References.SelectMany(
                    x => new[] { x.Source, x.Target })
                    .Where(x => x.IsSeparatelyControlled).Select(f => f.Id)
                ).ToFrozenSet();
            _importedBy = importedBy.ToFrozenDictionary(pair => pair.Key, pair => pair.Value.ToImmutable(), StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// The same scheme keys both fields and reference ends.
    /// </summary>
    public static string FieldFullKey(EntityDefinition owningEntity, Model declaringModel, string fieldKey)
    {
        return FieldFullKey(owningEntity.FullKey, declaringModel.Key, fieldKey);
    }

    public static string FieldFullKey(string owningEntityKey, string declaringModelKey, string fieldKey)
    {
        // For owning entity key "M::E", declaring model "N" and field key "f", the result is
        // "M::E." followed by QualifiedName.Of("N", "f").
        return owningEntityKey + "." + QualifiedName.Of(declaringModelKey, fieldKey);
    }

    // A key is a letter or an underscore followed by letters, digits and
    // underscores.
    private static void EnsureValidKey(string key, string what)
    {
        // char.IsLetter accepts any Unicode letter, not only ASCII. Examples: "_a1" and "Order2"
        // pass; "", "1a" and "a-b" throw.
        bool valid = key.Length > 0 && (char.IsLetter(key[0]) || key[0] == '_');
        for (int i = 1; valid && i < key.Length; i++)
        {
            valid = char.IsLetterOrDigit(key[i]) || key[i] == '_';
        }
        if (!valid)
        {
            throw new InvalidDataException($"{what} '{key}' is not a valid key.");
        }
    }

    public Model GetModel(string key)
    {
        // The frozen dictionary indexer throws KeyNotFoundException for an unknown key;
        // TryGetModel is the non-throwing form.
        return _modelsByKey[key];
    }

    public bool TryGetModel(string key, out Model model)
    {
        if (_modelsByKey.TryGetValue(key, out Model? result))
        {
            model = result;
            return true;
        }
        model = default!;
        return false;
    }

    public T GetByKey<T>(string key) where T : class, IModelItem
    {
        // Returns null both when the key is unknown and when the item is of another kind, so
        // callers cannot tell the two apart.
        return _itemsByKey.TryGetValue(key, out IModelItem? item) ? item as T : default;
    }

    // The reference's target, or an exception: a model item that does not
    // exist behind a reference is a declaration mistake, reported with the
    // reference rather than discovered later as a failed lookup somewhere.
    public T Resolve<T>(ModelItemRef<T> reference) where T : class, IModelItem
    {
        T? result = GetByKey<T>(reference.Key);
        // Both causes of a null lookup, an unknown key or a different kind, give this same
        // message.
        return result ?? throw new InvalidDataException($"Unknown model item '{reference.Key}'.");
    }

    public IModelItem GetById(Guid id)
    {
        // Throws KeyNotFoundException for an unknown id.
        return _itemsById[id];
    }

    public IEnumerable<T> GetAll<T>() where T : IModelItem
    {
        // Only items with an id are in this map, so GetAll never returns a registered item that
        // lacks one; the order is not fixed.
        return _itemsById.Values.OfType<T>();
    }

    public T GetById<T>(Guid id) where T : IModelItem
    {
        // A wrong kind throws InvalidCastException; TryGetById returns false instead.
        return (T)_itemsById[id];
    }

    // An entity is creatable when it is not abstract, is not a link, and is a
    // subtype of one of the create targets.
    public bool IsCreatable(Guid typId, ReadOnlySpan<Guid> createTargets)
    {
        // An unknown id or an id of something other than an entity also counts as not creatable.
        if (!TryGetById(typId, out EntityDefinition entity) || entity.IsAbstract || entity.IsLink)
        {
            return false;
        }
        foreach (Guid target in createTargets)
        {
            // For entity Car, a target Vehicle that Car is a subtype of makes it creatable; an
            // empty span, or targets that are unknown or unrelated, give false.
            if (TryGetById(target, out EntityDefinition targetEntity) && entity.IsSubtypeOf(targetEntity))
            {
                return true;
            }
        }
        return false;
    }

    public bool TryGetById<T>(Guid id, out T value) where T : IModelItem
    {
        if (_itemsById.TryGetValue(id, out IModelItem? item) && item is T typed)
        {
            value = typed;
            return true;
        }
        value = default!;
        return false;
    }

    public Model GetOwningModel(IHasId item)
    {
        // An unknown id throws from the indexer before the switch; trees and other items without
        // an arm reach the default and throw.
        return GetById<IModelItem>(item.Id) switch
        {
            EntityDefinition entity => entity.Model,
            FieldDefinition field => field.Model,
            ReferenceField end => end.Model,
            FieldType fieldType => fieldType.Model!,
            _ => throw new InvalidOperationException($"Model item '{item.Id}' has no owning model.")
        };
    }

    public EntityDefinition? GetOwningEntity(IHasId item)
    {
        // Trees and field types have no owning entity and give null; an unknown id still throws
        // from the indexer.
        return GetById<IModelItem>(item.Id) switch
        {
            FieldDefinition field => field.OwningEntity,
            ReferenceField end => end.OwningEntity,
            EntityDefinition entity => entity,
            _ => null
        };
    }

    public ImmutableArray<Model> GetDirectDependents(Model model)
    {
        // Only direct importers; a model nobody imports gets an empty array.
        return _importedBy.GetValueOrDefault(model.Key, ImmutableArray<Model>.Empty);
    }

    // The changed model and every model that imports it, directly or
    // through another import.
    public ImmutableHashSet<Model> GetInvalidationClosure(Model changedModel)
    {
        // Reference equality keeps one entry per model instance; a model already in the set is not
        // queued again, so each is expanded once. If B imports A and C imports B, the closure of A
        // is {A, B, C}.
        ImmutableHashSet<Model>.Builder closure = ImmutableHashSet.CreateBuilder<Model>(ReferenceEqualityComparer.Instance);
        Queue<Model> pending = new();
        closure.Add(changedModel);
        pending.Enqueue(changedModel);
        while (pending.TryDequeue(out Model? model))
        {
            foreach (Model dependent in GetDirectDependents(model))
            {
                if (closure.Add(dependent))
                {
                    pending.Enqueue(dependent);
                }
            }
        }
        return closure.ToImmutable();
    }

    private ReferenceField CreateReferenceField(Model model, ReferenceDefinition reference, ReferenceFieldData data, bool isSource, Dictionary<string, IModelItem> itemsByKey, Dictionary<Guid, ImmutableArray<ReferenceField>.Builder> referenceFieldBuilders, Dictionary<Guid, IModelItem> itemsById)
    {
        EnsureValidKey(data.Key, "Reference field key");
        // The end's entity is resolved through the declaring model, which must be able to see it.
        EntityDefinition owningEntity = ResolveModelItem(data.EntityRef, itemsByKey);
        EnsureCanSee(model, owningEntity.Model, data.EntityRef.Key);
        ReferenceField field = new(data)
        {
            FullKey = FieldFullKey(owningEntity, model, data.Key),
            IsSource = isSource,
            Model = model,
            OwningEntity = owningEntity,
            Reference = reference
        };
        // Ends are registered like fields, so a later tree can resolve an end by its full key.
        RegisterItem(field.FullKey, field, itemsByKey, itemsById);
        // Ends are grouped by owning entity; Build hands each group to its entity after all
        // references are made.
        if (!referenceFieldBuilders.TryGetValue(owningEntity.Id, out ImmutableArray<ReferenceField>.Builder? fields))
        {
            fields = ImmutableArray.CreateBuilder<ReferenceField>();
            referenceFieldBuilders.Add(owningEntity.Id, fields);
        }
        fields.Add(field);
        return field;
    }

    private void EnsureAcyclicModelGraph()
    {
        // False while a model's imports are being walked, true once they are done.
        Dictionary<Model, bool> state = new(ReferenceEqualityComparer.Instance);
        // Each model is visited once per build; finished models return immediately, so shared
        // imports are not walked again.
        foreach (Model model in Models)
        {
            Visit(model);
        }

        void Visit(Model model)
        {
            if (state.TryGetValue(model, out bool done))
            {
                // A model still marked false is on the current walk, so reaching it again means a
                // cycle: A imports B and B imports A gives Visit(A), Visit(B), Visit(A) and a
                // throw.
                if (!done)
                {
                    throw new InvalidDataException($"Model '{model.Key}' imports itself, directly or indirectly.");
                }
                return;
            }
            // Marked before its imports are walked, so a loop back to it is detected; recursion
            // depth equals the longest import chain.
            state[model] = false;
            foreach (Model imported in model.ImportedModels)
            {
                Visit(imported);
            }
            state[model] = true;
        }
    }

    // Labels a model declares for itself or for an item it can see. A model's
    // imports are walked before the model, so their labels come first.
    private void AssignLabels(Dictionary<string, Model> modelsByKey, Dictionary<string, IModelItem> itemsByKey)
    {
        // Labels are gathered per target item by reference and assigned in one step after every
        // model has been walked.
        Dictionary<ILabeled, ImmutableArray<ModelLabel>.Builder> labels = new(ReferenceEqualityComparer.Instance);
        HashSet<Model> visited = new(ReferenceEqualityComparer.Instance);
        foreach (Model model in Models)
        {
            Collect(model);
        }
        // Items with no labels are not in this map and keep whatever Labels they already had.
        foreach ((ILabeled item, ImmutableArray<ModelLabel>.Builder builder) in labels)
        {
            ImmutableArray<ModelLabel> assigned = builder.ToImmutable();
            switch (item)
            {
                case Model model:
                    model.Labels = assigned;
                    break;
                case EntityDefinition entity:
                    entity.Labels = assigned;
                    break;
                case TreeDefinition tree:
                    tree.Labels = assigned;
                    break;
                case FieldDefinition field:
                    field.Labels = assigned;
                    break;
                case ReferenceField end:
                    end.Labels = assigned;
                    break;
            }
        }

        void Collect(Model model)
        {
            if (!visited.Add(model))
            {
                return;
            }
            foreach (Model imported in model.ImportedModels)
            {
                Collect(imported);
            }
            foreach (LabelData label in model.Data.Labels)
            {
                // The key splits at the first slash: "X/Y" labels item X with part "Y", and "X"
                // alone labels X with no part.
                int slash = label.Key.IndexOf('/');
                string itemKey = slash < 0 ? label.Key : label.Key.Substring(0, slash);
                string? part = slash < 0 ? null : label.Key.Substring(slash + 1);
                // Models are tried first, then items, so a model key shadows an item with the same
                // key.
                ILabeled? target = modelsByKey.GetValueOrDefault(itemKey) ?? itemsByKey.GetValueOrDefault(itemKey) as ILabeled;
                // A label is skipped without error when its target is unknown, its text is null or
                // empty, or its model cannot see the target's model.
                if (target is not null && !string.IsNullOrEmpty(label.Text) && model.CanSee(LabeledModel(target)))
                {
                    if (!labels.TryGetValue(target, out ImmutableArray<ModelLabel>.Builder? targetLabels))
                    {
                        labels[target] = targetLabels = ImmutableArray.CreateBuilder<ModelLabel>();
                    }
                    targetLabels.Add(new ModelLabel(label.Language, part, label.Text));
                }
            }
        }
    }

    internal static Model LabeledModel(ILabeled item)
    {
        // Used by AssignLabels for the visibility check; any other labeled kind throws
        // UnreachableException.
        return item switch
        {
            Model model => model,
            EntityDefinition entity => entity.Model,
            TreeDefinition tree => tree.Model,
            IField field => field.Model,
            _ => throw new System.Diagnostics.UnreachableException()
        };
    }

    private void EnsureAcyclicEntityInheritance()
    {
        // Every entity walks its own parent chain with a fresh seen set, so the cost is the number
        // of entities times the chain depth. With A under B and B under A, the walk from A adds B,
        // then meets A again and throws.
        foreach (EntityDefinition entity in EntityDefinitions)
        {
            HashSet<Guid> seen = [entity.Id];
            for (EntityDefinition? parent = entity.Parent; parent is not null; parent = parent.Parent)
            {
                if (!seen.Add(parent.Id))
                {
                    throw new InvalidDataException($"Entity '{entity.FullKey}' inherits from itself, directly or indirectly.");
                }
            }
        }
    }

    // A field type the models do not declare but the code resolver can stand
    // in for, registered under the model its key names.
    private FieldType? CreateMissingFieldType(ModelItemRef<FieldType> reference, Dictionary<string, Model> modelsByKey, Dictionary<string, IModelItem> itemsByKey, Dictionary<Guid, IModelItem> itemsById)
    {
        IFieldType? standIn = Code.CreateUndeclaredStandIn(reference.Key);
        if (standIn is null)
        {
            return null;
        }
        string modelKey = QualifiedName.ModelOf(reference.Key);
        string key = QualifiedName.KeyOf(reference.Key);
        if (!modelsByKey.TryGetValue(modelKey, out Model? model))
        {
            return null;
        }
        FieldTypeDefinition definition = new()
        {
            Key = key,
            Create = _ => standIn
        };
        FieldType fieldType = new(definition)
        {
            FullKey = reference.Key,
            Model = model,
            FieldTypeCSharp = standIn.GetType(),
            FieldTypeInstance = standIn
        };
        RegisterItem(reference.Key, fieldType, itemsByKey, itemsById);
        return fieldType;
    }

    private static void RegisterItem(string fullKey, IModelItem item, Dictionary<string, IModelItem> itemsByKey, Dictionary<Guid, IModelItem> itemsById)
    {
        // Keys must be unique across every item kind. Items without an id are registered by key
        // only.
        if (!itemsByKey.TryAdd(fullKey, item))
        {
            throw new InvalidDataException($"Duplicate model item key '{fullKey}'.");
        }
        // The key is added before the id is checked, but a duplicate id throws and stops the whole
        // build either way.
        if (item is IHasId hasId && !itemsById.TryAdd(hasId.Id, item))
        {
            throw new InvalidDataException($"Duplicate model item ID '{hasId.Id}'.");
        }
    }

    /// <summary>
    /// Unlike the public Resolve, this tells an unknown key apart from an item of the wrong kind
    /// and names both kinds.
    /// </summary>
    private static T ResolveModelItem<T>(ModelItemRef<T> reference, Dictionary<string, IModelItem> itemsByKey) where T : class, IModelItem
    {
        if (!itemsByKey.TryGetValue(reference.Key, out IModelItem? item))
        {
            throw new InvalidDataException($"Unknown model item '{reference.Key}'.");
        }
        return item as T
            ?? throw new InvalidDataException($"Model item '{reference.Key}' is '{item.GetType().Name}', not '{typeof(T).Name}'.");
    }

    /// <summary>
    /// Used by every pass that follows a reference across models, so a model can only point at
    /// items in models it can see.
    /// </summary>
    internal static void EnsureCanSee(Model referencingModel, Model referencedModel, string reference)
    {
        if (referencingModel.CanSee(referencedModel))
        {
            return;
        }
        throw new InvalidDataException($"Model '{referencingModel.Key}' references '{reference}' in model '{referencedModel.Key}' " +
            "but does not import that model, directly or through another import.");
    }
}
