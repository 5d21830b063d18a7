using Torridor.Data.PluginInterfaces;
using System.Diagnostics;

namespace Torridor.Data.Model;

/// <summary>
/// Describes a field type known to this API. Given an instance of this class, you can create an instance of that field type with <see cref="CreateInstance"/>.
/// </summary>
[DebuggerDisplay("{FullKey,nq}")]
public sealed class FieldType
	: IModelItem
	, IEquatable<FieldType>
{
	internal FieldType(FieldTypeDefinition definition)
	{
		Definition = definition;
	}

	internal FieldTypeDefinition Definition { get; }

	/// <inheritdoc/>
	public required string FullKey { get; init; }

	/// <inheritdoc/>
	public string Key => Definition.Key;

	/// <inheritdoc/>
	public string Name => Definition.Name ?? Definition.Key;

	/// <inheritdoc/>
	public string IconName => Definition.Icon ?? Definition.Key;

	/// <summary>
	/// Field type static or dynamic size.
	/// </summary>
	public FieldSize FieldSize => Definition.SizeInBytes > 0 ? FieldSize.Static : FieldSize.Dynamic;

	/// <summary>
	/// Static size of the field. 0 For dynamically sized fields.
	/// </summary>
	public int SizeInBytes => Definition.SizeInBytes;

	/// <summary>
	/// Indicates if the field supports sorting.
	/// </summary>
	public bool SupportsSorting => Definition.SupportsSorting;

	/// <summary>
	/// Gets the description of the field type.
	/// </summary>
	public string Description => Definition.Description;

	/// <summary>
	/// The model this field type is defined in.
	/// </summary>
	public Model Model { get; internal set; }

	/// <inheritdoc cref="IFieldType" />
	public Type FieldTypeCSharp { get; internal set; }

	/// <summary>
	/// The implementation of this field type. All instances of this field type share a single implementation. This instance is used to generate the methods available on entities with a field of this type.
	/// </summary>
	public IFieldType FieldTypeInstance { get; internal set; }

	/// <summary>
	/// Creates a new instance of an implementation for this field type. Use this instance when using field types that require a field parameter, such as enum fields.
	/// </summary>
	/// <param name="data">The data required to instantiate the field type implementation.</param>
	public IFieldType CreateInstance(string data)
	{
		// A null or empty data string yields the shared FieldTypeInstance, so only parameterised
		// field types, such as enums, get a fresh implementation from the definition.
		return
			!string.IsNullOrEmpty(data)
			? Definition.Create(data)
			: FieldTypeInstance
			;
	}

	/// <summary>
	/// A reference matches on FullKey alone with an ordinal, case-sensitive comparison, so
	/// "BaseModel.String" and "basemodel.string" are different field types.
	/// </summary>
	public bool Is(ModelItemRef<FieldType> reference) => string.Equals(FullKey, reference.Key, StringComparison.Ordinal);

	public bool Equals(FieldType other)
	{
		if (other is null) return false;
		if (ReferenceEquals(this, other)) return true;
		// Equality rests only on FullKey, so two instances built from different definitions still
		// compare equal when their keys match.
		return string.Equals(FullKey, other.FullKey, StringComparison.Ordinal);
	}

	public override bool Equals(object obj) => Equals(obj as FieldType);

	/// <summary>
	/// The hash uses the same ordinal comparer as Equals, so dictionaries and sets keyed by
	/// FieldType agree with equality.
	/// </summary>
	public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(FullKey);

	public static bool operator ==(FieldType left, FieldType right)
	{
		// A null left operand is equal only to a null right operand, which lets the operator be
		// used without null checks.
		if (left is not null) return left.Equals(right);
		return right is null;
	}
	public static bool operator !=(FieldType left, FieldType right) => !(left == right);

	/// <summary>
	/// ToString returns Name, which falls back to Key, so it is never the full key.
	/// </summary>
	public override string ToString() => Name;

	/// <summary>
	/// Generates a simple C# property. This is provided as a convenience method.
	/// </summary>
	/// <param name="sourceBuilder">The source builder to receive the generated code.</param>
	/// <param name="readOnly">Whether to generate a read only property. Specify <see langword="true"/> for read-only, <see langword="false"/> otherwise.</param>
	/// <param name="dataType">The data type for the property. This should be a .NET type.</param>
	/// <param name="key">The name of the generated property.</param>
	/// <param name="getterExpr">An expression used to get the value of the property.</param>
	/// <param name="setterExpr">An expression used to set the value of the property. This expression can use the <c>value</c> parameter. If this parameter is <see langword="null"/>, a call to <c>DbSession.SetFldValue</c> is generated to set the value. Ignored when <paramref name="readOnly"/> is <see langword="true"/>.</param>
	public static void GenerateSimpleProperty(SourceBuilder sourceBuilder, bool readOnly, string dataType, string key, string getterExpr, string? setterExpr = null)
	{
		sourceBuilder.AppendLine("public " + dataType + " " + key);
		sourceBuilder.AppendLine("{");
		// The indent is added before the accessors and removed before the closing brace so that
		// the braces line up with the property declaration.
		sourceBuilder.AddIndent();
		sourceBuilder.AppendLine("get => " + getterExpr + ";");
		if (!readOnly)
		{
			// The default setter refers to Fields.<key> and value.AsSpan(), so the generated class
			// must expose a Fields member with that key and dataType must provide AsSpan.
			sourceBuilder.AppendLine("set => " + (setterExpr ?? "DbSession.SetFldValue(ObjId, Fields." + key + ", value.AsSpan())") + ";");
		}
		sourceBuilder.RemoveIndent();
		sourceBuilder.AppendLine("}");
	}
}
