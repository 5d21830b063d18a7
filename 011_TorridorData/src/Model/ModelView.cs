using System;
using System.Collections.Immutable;

namespace Torridor.Data.Model;

/// <summary>
/// The read-only door to a model that a plugin is given: it answers with copies, never
/// with the definitions themselves.
/// </summary>
public readonly struct ModelView
{
	readonly ModelCollection _model;

	/// <summary>
	/// A view of <paramref name="model"/>.
	/// </summary>
	internal ModelView(ModelCollection model) => _model = model;

	/// <summary>
	/// The entity with that type ID - throwing, as <see cref="ModelCollection.GetById{T}"/>,
	/// where there is none.
	/// </summary>
	public EntityInfo GetEntity(Guid typId) =>
		new(_model.GetById<EntityDefinition>(typId));

	/// <summary>
	/// The entity with that type ID, and whether there is one - never throwing, never
	/// answering with a definition.
	/// </summary>
	public bool TryGetEntity(Guid typId, out EntityInfo entity)
	{
		var found = _model.TryGetById<EntityDefinition>(typId, out var definition);
		// When nothing is found, entity is the default struct. It wraps no definition, so reading
		// its members will fail.
		entity = found ? new EntityInfo(definition!) : default;
		return found;
	}

	/// <summary>
	/// The field with that field ID - value or reference, as
	/// <see cref="ModelCollection.GetById{T}"/> finds either.
	/// </summary>
	public FieldInfo GetField(Guid fldId) =>
		new(_model.GetById<IField>(fldId));

	/// <summary>
	/// The field with that field ID, and whether there is one - never throwing, never
	/// answering with a definition.
	/// </summary>
	public bool TryGetField(Guid fldId, out FieldInfo field)
	{
		var found = _model.TryGetById<IField>(fldId, out var definition);
		field = found ? new FieldInfo(definition!) : default;
		// As with entities, a miss leaves the default view, which wraps no field.
		return found;
	}

	/// <summary>
	/// Whether <paramref name="typId"/> is <paramref name="baseTypId"/> or a subtype of
	/// it. Answers <c>false</c> where either id is none or names no entity.
	/// </summary>
	public bool IsAssignable(Guid typId, Guid baseTypId)
	{
		// Guid.Empty never counts as assignable, not even to itself.
		if (typId == Guid.Empty || baseTypId == Guid.Empty)
		{
			return false;
		}

		if (typId == baseTypId)
		{
			return true;
		}

		// Both ids must name entities. An unknown id gives false rather than throwing, unlike
		// GetEntity.
		return _model.TryGetById<EntityDefinition>(typId, out var child) &&
			_model.TryGetById<EntityDefinition>(baseTypId, out var parent) &&
			child!.IsSubtypeOf(parent!);
	}
}

/// <summary>
/// A read-only view of an entity definition; the definition itself never reaches a
/// plugin.
/// </summary>
public readonly struct EntityInfo
{
	readonly EntityDefinition _entity;

	internal EntityInfo(EntityDefinition entity) => _entity = entity;

	/// <summary>
	/// The ID - see <see cref="IModelItem.Id"/>.
	/// </summary>
	public Guid Id => _entity.Id;

	/// <summary>
	/// The key - <see cref="IModelItem.Key"/>.
	/// </summary>
	public string Key => _entity.Key;

	/// <summary>
	/// The default name - <see cref="IModelItem.DefaultName"/>.
	/// </summary>
	public string Name => _entity.DefaultName;

	/// <summary>
	/// Whether the entity is abstract - see <see cref="EntityDefinition.IsAbstract"/>.
	/// </summary>
	public bool IsAbstract => _entity.IsAbstract;

	/// <summary>
	/// The base entity's ID, or none - see <see cref="EntityDefinition.Parent"/>.
	/// </summary>
	public Guid? BaseId => _entity.Parent?.Id;

	/// <summary>
	/// The display name field's ID, or none - see <see cref="EntityDefinition.DisplayNameField"/>.
	/// </summary>
	public Guid? DisplayNameFieldId => _entity.DisplayNameField?.Id;

	/// <summary>
	/// The entity's fields (<see cref="EntityDefinition.GetAllFields"/>).
	/// </summary>
	public FieldInfoList Fields => new(_entity.GetAllFields());
}

/// <summary>
/// A read-only view of a field's definition (value or reference); the definition itself
/// never reaches a plugin.
/// </summary>
public readonly struct FieldInfo
{
	readonly IField _field;

	internal FieldInfo(IField field) => _field = field;

	/// <summary>
	/// The ID - see <see cref="IModelItem.Id"/>.
	/// </summary>
	public Guid Id => _field.Id;

	/// <summary>
	/// The name - see <see cref="IModelItem.DefaultName"/>.
	/// </summary>
	public string Name => _field.DefaultName;

	/// <summary>
	/// The owning entity's ID - see <see cref="IField.OwningEntity"/>.
	/// </summary>
	public Guid EntityId => _field.OwningEntity.Id;

	/// <summary>
	/// The key of a value field or of a reference; empty for any other field.
	/// </summary>
	public string Key => _field is FieldDefinition definition
		? definition.Key
		: _field is ReferenceField referenceField ? referenceField.Key : "";

	/// <summary>
	/// What sort of field it is.
	/// </summary>
	public FieldKind Kind => _field is not ReferenceField reference
		? FieldKind.Value
		: reference.RefType == RefType.Multiple
			? FieldKind.MultipleReference
			: FieldKind.SingleReference;

	/// <summary>
	/// The field type's key, or <c>null</c> for a reference.
	/// </summary>
	public string? FieldTypeKey =>
		_field is FieldDefinition definition ? definition.FieldType.Key : null;

	/// <summary>
	/// A reference's target entity's ID, or <c>null</c> for a value field - the
	/// opposite reference's owner, <see cref="ReferenceField.OtherReferenceField"/>.
	/// </summary>
	public Guid? TargetEntityId =>
		_field is ReferenceField reference ? reference.OtherReferenceField.OwningEntity.Id : null;

	/// <summary>
	/// A reference's opposite reference's ID, or <c>null</c> for a value field.
	/// </summary>
	public Guid? OppositeFieldId =>
		_field is ReferenceField reference ? reference.OtherReferenceField.Id : null;

	/// <summary>
	/// Whether the field is mandatory - see <see cref="FieldDefinition.IsMandatory"/>:
	/// of a reference, whether it is a single mandatory one.
	/// </summary>
	public bool IsMandatory => _field switch
	{
		FieldDefinition definition => definition.IsMandatory,
		ReferenceField { RefType: RefType.SingleMandatory } => true,
		_ => false,
	};

	/// <summary>
	/// Whether the field is read-only - see <see cref="FieldDefinition.IsReadOnly"/>;
	/// always <c>false</c> of a reference.
	/// </summary>
	public bool IsReadOnly => _field is FieldDefinition { IsReadOnly: true };

	/// <summary>
	/// Whether the field is computed - see <see cref="FieldDefinition.IsComputed"/>;
	/// always <c>false</c> of a reference.
	/// </summary>
	public bool IsComputed => _field is FieldDefinition { IsComputed: true };

	/// <summary>
	/// The options the field's type offers - see
	/// <see cref="Torridor.Data.PluginInterfaces.IOptionsFieldType.Options"/>. Empty for a
	/// field type with no options and for a reference.
	/// </summary>
	public ImmutableArray<Torridor.Data.PluginInterfaces.FieldOption> Options =>
		_field is FieldDefinition { FieldTypeInstance: Torridor.Data.PluginInterfaces.IOptionsFieldType optionsFieldType }
			? optionsFieldType.Options
			: ImmutableArray<Torridor.Data.PluginInterfaces.FieldOption>.Empty;

	/// <summary>
	/// One value of this field, converted to text by its field type; empty for a
	/// reference.
	/// </summary>
	public string ToDisplayString(ReadOnlySpan<byte> value) =>
		_field is FieldDefinition definition ? definition.FieldTypeInstance.ConvertToString(value) : "";
}

/// <summary>
/// What sort of field a <see cref="FieldInfo"/> copies.
/// </summary>
public enum FieldKind
{
	/// <summary>
	/// A column of simple data.
	/// </summary>
	Value,

	/// <summary>
	/// A reference kept to at most one target.
	/// </summary>
	SingleReference,

	/// <summary>
	/// A reference kept to any number of targets.
	/// </summary>
	MultipleReference,
}

/// <summary>
/// A list of field views.
/// </summary>
public readonly struct FieldInfoList
{
	readonly ImmutableArray<IField> _fields;

	internal FieldInfoList(ImmutableArray<IField> fields) => _fields = fields;

	/// <summary>
	/// For <c>foreach</c>.
	/// </summary>
	public Enumerator GetEnumerator() => new(_fields);

	/// <summary>
	/// The iterator.
	/// </summary>
	public struct Enumerator
	{
		readonly ImmutableArray<IField> _fields;
		int _index;

		internal Enumerator(ImmutableArray<IField> fields)
		{
			_fields = fields;
			// The index starts before the first item, so the first advance lands on index 0.
			_index = -1;
		}
	}
}
