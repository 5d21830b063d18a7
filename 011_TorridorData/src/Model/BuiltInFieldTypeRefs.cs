namespace Torridor.Data.Model;

/// <summary>
/// Strongly-typed references for BaseModel Type models.
/// </summary>
public static class BuiltInFieldTypeRefs
{
	/// <summary>
	/// The key of the built-in Base Model model.
	/// </summary>
	public const string BaseModelKey = "BaseModel";

	/// <summary>
	/// A reference to the BaseModel model's <c>String</c> field type.
	/// </summary>
	public static readonly ModelItemRef<FieldType> String = ModelItemRef<FieldType>.Create(BaseModelKey, nameof(String));

	/// <summary>
	/// A reference to the BaseModel model's <c>Integer</c> field type.
	/// </summary>
	public static readonly ModelItemRef<FieldType> Integer = ModelItemRef<FieldType>.Create(BaseModelKey, nameof(Integer));

	/// <summary>
	/// A reference to the BaseModel model's <c>Decimal</c> field type.
	/// </summary>
	public static readonly ModelItemRef<FieldType> Decimal = ModelItemRef<FieldType>.Create(BaseModelKey, nameof(Decimal));

	/// <summary>
	/// A reference to the BaseModel model's <c>DateTime</c> field type.
	/// </summary>
	public static readonly ModelItemRef<FieldType> DateTime = ModelItemRef<FieldType>.Create(BaseModelKey, nameof(DateTime));

	/// <summary>
	/// A reference to the BaseModel model's <c>Date</c> field type.
	/// </summary>
	public static readonly ModelItemRef<FieldType> Date = ModelItemRef<FieldType>.Create(BaseModelKey, nameof(Date));

	/// <summary>
	/// A reference to the BaseModel model's <c>Time</c> field type.
	/// </summary>
	public static readonly ModelItemRef<FieldType> Time = ModelItemRef<FieldType>.Create(BaseModelKey, nameof(Time));

	/// <summary>
	/// A reference to the BaseModel model's <c>Boolean</c> field type.
	/// </summary>
	public static readonly ModelItemRef<FieldType> Boolean = ModelItemRef<FieldType>.Create(BaseModelKey, nameof(Boolean));

	/// <summary>
	/// A reference to the BaseModel model's <c>Enum</c> field type.
	/// </summary>
	public static readonly ModelItemRef<FieldType> Enum = ModelItemRef<FieldType>.Create(BaseModelKey, nameof(Enum));
}
