using System;

namespace Torridor.Data.Model;

/// <summary>
/// Keys qualified with the model they belong in: <c>ModelKey::Key</c>.
/// </summary>
public static class QualifiedName
{
	/// <summary>
	/// Between the model key and the key.
	/// </summary>
	public const string Separator = "::";

	/// <summary>
	/// The ref key naming <c>key</c> in <c>modelKey</c>.
	/// </summary>
	public static string Of(string modelKey, string key) => modelKey + Separator + key;

	/// <summary>
	/// <c>key</c> itself when it names a model already, else <c>key</c> in
	/// <c>modelKey</c>.
	/// </summary>
	public static string Qualify(string key, string modelKey) =>
		key.Contains(Separator, StringComparison.Ordinal) ? key : Of(modelKey, key);

	/// <summary>
	/// The model key in <c>qualifiedKey</c>, <c>""</c> when there is none.
	/// </summary>
	public static string ModelOf(string qualifiedKey)
	{
		// The search is ordinal, so culture rules never change where "::" is found.
		var cut = qualifiedKey.IndexOf(Separator, StringComparison.Ordinal);
		// The cut is made at the first separator. For example, "a::b::c" gives model "a" here and
		// key "b::c" from KeyOf.
		return cut >= 0 ? qualifiedKey[..cut] : "";
	}

	/// <summary>
	/// The key proper in <c>qualifiedKey</c>, an unqualified key as it is.
	/// </summary>
	public static string KeyOf(string qualifiedKey)
	{
		var cut = qualifiedKey.IndexOf(Separator, StringComparison.Ordinal);
		return cut >= 0 ? qualifiedKey[(cut + Separator.Length)..] : qualifiedKey;
	}
}
