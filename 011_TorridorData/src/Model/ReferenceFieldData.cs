using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Torridor.Data.Model;

/// <summary>Message-pack–friendly blueprint or live info about a reference field.</summary>
[PublicAPI]
internal sealed record ReferenceFieldData {
	public required Guid Id { get; init; }

	/// <summary>The human-readable name of the reference field</summary>
	public required string Name { get; init; }

	/// <summary>
	/// The machine-readable name of the reference field, referenced in the code or in compatible databases.
	///
	/// Might be the same as <see cref="Name" /> after it has been reified into code.
	/// </summary>
	public required string Key { get; init; }

	/// <summary>
	/// Names the entity the field points to, as a model-qualified reference.
	/// </summary>
	public required ModelItemRef<EntityDefinition> EntityRef { get; init; }

	public required RefType RefType { get; init; }

	public ControlInfo? DefaultControl { get; init; }

	/// <summary>
	/// Omitted from JSON while false, so documents only carry the flag when it is set; a missing
	/// value reads back as false.
	/// </summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
	public bool IsLazy { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
	public bool DeclaringTypeOnly { get; init; }

	/// <summary>
	/// Left out of the output while it holds the enum's default value, which is also what a
	/// document without it reads back as.
	/// </summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
	public WhenDeleted WhenDeleted { get; init; }

	/// <summary>
	/// Required, so a document without this flag fails to deserialize, unlike the optional flags
	/// around it.
	/// </summary>
	public required bool IsPartOfObject { get; init; }

	/// <summary>
	/// Deprecated. Indicates whether the field's value should be considered &quot;part of&quot; the entity and stored in
	/// the entity's field list, or whether it should be treated as a separate value and, for example, be cached
	/// independently.
	/// </summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
	public bool IsSeparatelyControlled { get; init; }
}
