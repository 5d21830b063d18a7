/*
 * Builds the runtime graph of a model: models, entity types, trees, plain fields, reference fields
 * and the references that pair them, each wrapping an internal data record and exposing its values
 * through read-only properties. Cross-links such as Parent, Children, OwningEntity,
 * OtherReferenceField, LinkOf and Collection are assigned through internal setters after
 * construction, so the properties that follow them work only once the graph is wired.
 * EntityDefinition derives inherited views by walking Parent up to the root and caches each result
 * on first call. Later changes to Parent, Children or field arrays are therefore not seen by views
 * already cached.
 */
using Torridor.Data.PluginInterfaces;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Torridor.Data.Model;

[DebuggerDisplay("{Key,nq}")]
public sealed class Model : ILabeled
{
	internal Model(ModelData data) => Data = data;

	internal ModelData Data { get; }
	/// <summary>
	/// Entities reach the other models of the set through this property, for example when gathering
	/// trees from every model in the collection.
	/// </summary>
	public required ModelCollection Collection { get; init; }

	public ImmutableArray<ModelLabel> Labels { get; internal set; } = [];
	public string? DefaultName => Data.Name;
	public string Key => Data.Key;
	public ImmutableArray<string> ImportedModelKeys => Data.ImportedModelKeys;

	public ImmutableArray<EntityDefinition> TypeDefinitions { get; internal set; } = [];
	public ImmutableArray<FieldType> CustomFieldTypes { get; internal set; } = [];
	public ImmutableArray<TreeDefinition> Trees { get; internal set; } = [];
	public ImmutableArray<ReferenceDefinition> References { get; internal set; } = [];

	/// <summary>
	/// Only direct imports are listed here; CanSee follows them transitively.
	/// </summary>
	public ImmutableArray<Model> ImportedModels { get; internal set; } = [];

	/// <summary>True when this model is the same as <paramref name="other"/> or directly or transitively imports it.</summary>
	public bool CanSee(Model other)
	{
		// Identity is checked first, so a model sees itself even when it imports nothing.
		if (ReferenceEquals(this, other))
			return true;

		// Reference equality keeps each imported model from being queued more than once, so cyclic
		// imports still end. The starting model is not put in the set, so a cycle may queue it a
		// second time, but its imports are already marked by then.
		var seen = new HashSet<Model>(ReferenceEqualityComparer.Instance);
		var queue = new Queue<Model>();
		queue.Enqueue(this);
		// Breadth-first search. Each import is compared with the target before the seen check, so
		// the target is found on first encounter even if it was already visited.
		while (queue.TryDequeue(out var current))
			foreach (var imported in current.ImportedModels)
			{
				if (ReferenceEquals(imported, other))
					return true;
				if (seen.Add(imported))
					queue.Enqueue(imported);
			}
		// Reached only when no chain of imports leads to other.
		return false;
	}

	public override string ToString() => Key;
}

[DebuggerDisplay("{FullKey,nq}")]
public sealed class EntityDefinition : IModelItem, IHasId, ILabeled
{
	/// <summary>
	/// Lazily filled caches, where null means not yet computed. Each getter fills its cache with
	/// ??= on first call and keeps the result for the life of the object.
	/// </summary>
	private ImmutableArray<EntityDefinition>? ancestorsCached;
	private ImmutableArray<EntityDefinition>? inheritanceChainCached;
	private ImmutableArray<FieldDefinition>? allFieldDefinitionsCached;
	private ImmutableArray<ReferenceField>? allReferenceFieldsCached;
	private ImmutableArray<EntityDefinition>? creatableCached;
	private ImmutableArray<TreeDefinition>? treesCached;
	private ImmutableArray<IField>? allFieldsCached;
	private ImmutableArray<IField>? separatelyControlledCached;

	internal EntityDefinition(EntityData data) => Data = data;

	internal EntityData Data { get; }
	public required string FullKey { get; init; }

	public ImmutableArray<ModelLabel> Labels { get; internal set; } = [];

	public Model Model { get; internal set; } = null!;
	public EntityDefinition? Parent { get; internal set; }
	public ImmutableArray<FieldDefinition> FieldDefinitions { get; internal set; } = [];
	public ImmutableArray<EntityDefinition> Children { get; internal set; } = [];
	public ImmutableArray<ReferenceField> ReferenceFields { get; internal set; } = [];

	public FieldDefinition? DisplayNameField { get; internal set; }
	public FieldDefinition? PrimaryNameField { get; internal set; }
	public FieldDefinition? IdentityField { get; internal set; }
	public FieldDefinition? StatusField { get; internal set; }

	public Guid Id => Data.Id;
	public string? DefaultName => Data.Name;
	public string Key => Data.Key;
	public string IconName => Data.Icon;
	public bool IsAbstract => Data.IsAbstract;
	/// <summary>
	/// Parent.IsServerOwned is itself recursive, so the flag on any ancestor, or on the reference
	/// an ancestor is a link of, makes this entity server-owned.
	/// </summary>
	public bool IsServerOwned => Data.IsServerOwned || (Parent is { IsServerOwned: true }) || (LinkOf is { IsServerOwned: true });
	/// <summary>
	/// Inherited from any ancestor, but unlike IsServerOwned it does not look at LinkOf.
	/// </summary>
	public bool IsInput => Data.IsInput || Parent is { IsInput: true };
	public ModelItemRef<EntityDefinition>? ParentRef => Data.ParentRef;
	public ModelItemRef<FieldDefinition>? DisplayNameFieldRef => Data.DisplayNameFieldRef;
	public ModelItemRef<FieldDefinition>? PrimaryNameFieldRef => Data.PrimaryNameFieldRef;
	public ModelItemRef<FieldDefinition>? IdentityFieldRef => Data.IdentityFieldRef;
	public ModelItemRef<FieldDefinition>? StatusFieldRef => Data.StatusFieldRef;
	public bool IsLink { get; internal init; }
	public ReferenceDefinition? LinkOf { get; internal set; }

	/// <summary>This entity, then its parent, up to the root.</summary>
	public ImmutableArray<EntityDefinition> GetInheritanceChain() => inheritanceChainCached ??=
		[.. Ancestors(this)];

	/// <summary>The plain fields of the root first, down to this entity's own.</summary>
	public ImmutableArray<FieldDefinition> GetAllFieldDefinitions() => allFieldDefinitionsCached ??=
		[.. GetInheritanceChain().Reverse().SelectMany(entity => entity.FieldDefinitions)];

	/// <summary>The reference fields of the root first, down to this entity's own.</summary>
	public ImmutableArray<ReferenceField> GetAllReferenceFields() => allReferenceFieldsCached ??=
		[.. GetInheritanceChain().Reverse().SelectMany(entity => entity.ReferenceFields)];

	/// <summary>Each entity's plain fields, then its reference fields, from the root down.</summary>
	public ImmutableArray<IField> GetAllFields() => allFieldsCached ??=
		[.. GetInheritanceChain().Reverse().SelectMany(entity => entity.FieldDefinitions.Cast<IField>().Concat(entity.ReferenceFields))];

	/// <summary>The fields whose access is controlled apart from the object's.</summary>
	public ImmutableArray<IField> GetSeparatelyControlledFields() => separatelyControlledCached ??=
		[.. GetAllFields().Where(field => field.IsSeparatelyControlled)];

	/// <summary>The concrete types an object of this type can be created as: this one and its descendants.</summary>
	public ImmutableArray<EntityDefinition> GetCreatableTypes()
	{
		// Filled with a builder because the walk is recursive and adds one entity at a time.
		if (creatableCached is null)
		{
			var builder = ImmutableArray.CreateBuilder<EntityDefinition>();
			AddNonAbstractDescendants(this, builder);
			creatableCached = builder.ToImmutable();
		}

		return creatableCached.Value;
	}

	/// <summary>The trees an object of this type can stand in: as their root, or under one of their references.</summary>
	public ImmutableArray<TreeDefinition> GetTrees() => treesCached ??=
		[.. Model.Collection.Models.SelectMany(model => model.Trees).Where(tree =>
			tree.RootEntity is { } root && IsSubtypeOf(root) || tree.References.Any(reference => IsSubtypeOf(reference.OtherEntity)))];

	/// <summary>
	/// Yields the given entity first, then each parent in turn. A null start yields nothing.
	/// </summary>
	private static IEnumerable<EntityDefinition> Ancestors(EntityDefinition? entity)
	{
		for (; entity is not null; entity = entity.Parent)
			yield return entity;
	}

	/// <summary>
	/// Reflexive: an entity counts as a subtype of itself. The walk goes up Parent and compares by
	/// reference.
	/// </summary>
	public bool IsSubtypeOf(EntityDefinition other)
	{
		for (var e = this; e is not null; e = e.Parent)
			if (ReferenceEquals(e, other))
				return true;
		return false;
	}

	/// <summary>
	/// Searches this entity's plain fields, then its reference fields, then the parent recursively.
	/// A key on this entity therefore hides the same key on an ancestor, and a plain field wins
	/// over a reference field with that key on the same entity. Returns null when no entity in the
	/// chain has the key.
	/// </summary>
	public IField? GetFieldWithKey(string key)
	{
		foreach (var field in FieldDefinitions)
			if (field.Key == key)
				return field;

		foreach (var rf in ReferenceFields)
			if (rf.Key == key)
				return rf;

		return Parent?.GetFieldWithKey(key);
	}

	/// <summary>
	/// Depth-first pre-order: an entity comes before its children. For example, abstract A with
	/// children B (concrete) and C (abstract, with concrete child D) gives [B, D].
	/// </summary>
	internal static void AddNonAbstractDescendants(EntityDefinition entity, ImmutableArray<EntityDefinition>.Builder into)
	{
		if (!entity.IsAbstract)
			into.Add(entity);
		foreach (var child in entity.Children)
			AddNonAbstractDescendants(child, into);
	}

	public override string ToString() => DefaultName!;
}

[DebuggerDisplay("{FullKey,nq}")]
public sealed class TreeDefinition : IModelItem, IHasId, ILabeled
{
	internal TreeDefinition(TreeData data) => Data = data;

	internal TreeData Data { get; }
	public required string FullKey { get; init; }

	public ImmutableArray<ModelLabel> Labels { get; internal set; } = [];

	public Model Model { get; internal set; } = null!;
	/// <summary>
	/// May be null. A tree without a root matches an entity in GetTrees only through its
	/// References.
	/// </summary>
	public EntityDefinition? RootEntity { get; internal set; }
	public ImmutableArray<ReferenceField> References { get; internal set; } = [];

	public Guid Id => Data.Id;
	public string Key => Data.Key;
	public string DefaultName => Data.Name!;

	public override string ToString() => DefaultName;
}

[DebuggerDisplay("{FullKey,nq}")]
public sealed class FieldDefinition : IField, IModelItem, IHasId, ILabeled
{
	internal FieldDefinition(FieldData data) => Data = data;

	internal FieldData Data { get; }
	public required string FullKey { get; init; }

	public ImmutableArray<ModelLabel> Labels { get; internal set; } = [];

	public Model Model { get; internal set; } = null!;
	public FieldType FieldType { get; internal set; } = null!;
	public EntityDefinition OwningEntity { get; internal set; } = null!;

	public Guid Id => Data.Id;
	public string? DefaultName => Data.Name;
	public string Key => Data.Key;
	public bool IsMandatory => Data.IsMandatory;
	public bool IsIndexed => Data.IsIndexed;
	public bool IsReadOnly => Data.IsReadOnly;
	public bool IsServerOwned => Data.IsServerOwned;
	public bool IsSeparatelyControlled => Data.IsSeparatelyControlled;
	public string IconName => Data.Icon;
	public FieldTypeInfo FieldTypeInfo => Data.FieldTypeInfo;

	/// <summary>
	/// Decided by the data record alone, not by whether ComputedInstance has been set.
	/// </summary>
	public bool IsComputed => Data.Computed is not null;
	public IComputedField? ComputedInstance { get; internal set; }
	/// <summary>
	/// Reads through FieldType, so FieldType must be assigned before this is used.
	/// </summary>
	public string TypeIconName => FieldType.IconName;
	public IFieldType FieldTypeInstance { get; internal set; } = null!;
	public ISearchableFieldType? Search { get; internal set; }
	public ControlInfo ControlOverride => Data.DefaultControl;
	public override string ToString() => DefaultName!;
}

/// <summary>
/// Joins two reference fields, one on each side, and a link entity that can hold fields describing
/// the link itself.
/// </summary>
public sealed class ReferenceDefinition : IHasId
{
	internal ReferenceDefinition(ReferenceData data) => Data = data;

	internal ReferenceData Data { get; }

	public Guid Id => Data.Id;
	public ReferenceField Source { get; internal set; } = null!;
	public ReferenceField Target { get; internal set; } = null!;
	public Model Model { get; internal set; } = null!;
	public EntityDefinition LinkEntity { get; internal set; } = null!;
	public bool IsServerOwned => Data.IsServerOwned;
	/// <summary>
	/// Counts only the link entity's own plain fields, not inherited ones and not reference fields.
	/// </summary>
	public bool HasLinkFields => !LinkEntity.FieldDefinitions.IsEmpty;
	public EntityDefinition SourceEntity => Source.OwningEntity;
	public EntityDefinition TargetEntity => Target.OwningEntity;

	public override string ToString() => $"{Source.OwningEntity.FullKey}.{Source.Key} <-> {Target.OwningEntity.FullKey}.{Target.Key}";
}

[DebuggerDisplay("{FullKey,nq}")]
public sealed class ReferenceField : IField, IModelItem, IHasId, ILabeled
{
	internal ReferenceField(ReferenceFieldData data) => Data = data;

	internal ReferenceFieldData Data { get; }
	public required string FullKey { get; init; }

	public ImmutableArray<ModelLabel> Labels { get; internal set; } = [];

	public bool IsSource { get; internal set; }
	public EntityDefinition OwningEntity { get; internal set; } = null!;
	public Model Model { get; internal set; } = null!;
	public ReferenceDefinition Reference { get; internal set; } = null!;
	public ReferenceField OtherReferenceField { get; internal set; } = null!;

	public Guid Id => Data.Id;
	public string? DefaultName => Data.Name;
	public string Key => Data.Key;
	public RefType RefType => Data.RefType;
	/// <summary>
	/// Forced to true whenever FacesInput holds, whatever the stored flag says.
	/// </summary>
	public bool IsLazy => Data.IsLazy || FacesInput;
	public bool DeclaringTypeOnly => Data.DeclaringTypeOnly;
	public WhenDeleted WhenDeleted => Data.WhenDeleted;
	public bool IsPartOfObject => Data.IsPartOfObject;
	/// <summary>
	/// True when the other end is an input entity and this end is not. For example, a non-input
	/// entity pointing at an input entity gets a lazy reference field, while the field on the input
	/// side does not.
	/// </summary>
	internal bool FacesInput => OtherEntity.IsInput && !OwningEntity.IsInput;
	public bool IsSeparatelyControlled => Data.IsSeparatelyControlled;
	public ModelItemRef<EntityDefinition> EntityRef => Data.EntityRef;
	public ControlInfo ControlOverride => Data.DefaultControl;

	/// <summary>
	/// This and the Other properties below read through OtherReferenceField, which must be wired
	/// first.
	/// </summary>
	public EntityDefinition OtherEntity => OtherReferenceField.OwningEntity;
	public string TypeIconName => OtherEntity.IconName;
	public string OtherKey => OtherReferenceField.Key;
	public Guid OtherId => OtherReferenceField.Id;
	public RefType OtherRefType => OtherReferenceField.RefType;

	public override string ToString() => DefaultName!;
}
