using System;

namespace Torridor.Data.Model;

/// <summary>
/// A key into a model's items, qualified with the model the key belongs in. Comparisons
/// read only the key.
/// </summary>
public readonly record struct ModelItemRef<T>(string Key) : IEquatable<ModelItemRef<T>> where T : IModelItem
{
	/// <summary>
	/// <c>ModelKey::Key</c>: the key, qualified with its model's.
	/// </summary>
	public string Key { get; init; } = Key;

	/// <summary>
	/// Ref to the item with that key in that model.
	/// </summary>
	public static ModelItemRef<T> Create(string modelKey, string key) => new(QualifiedName.Of(modelKey, key));

	/// <summary>
	/// The key.
	/// </summary>
	public override string ToString() => Key;
}
