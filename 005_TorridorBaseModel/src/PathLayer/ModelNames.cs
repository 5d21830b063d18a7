using System.Collections.Immutable;
using Torridor.Data.Model;

namespace Torridor.BaseModel.PathLayer;

/// <summary>
/// Resolves a <b>type name</b> and a <b>member name</b> to their definitions. A type may be named bare or
/// qualified as '<c>model::type</c>'; a bare name that more than one model declares is rejected as
/// ambiguous, and the qualified form is the way out (the <see cref="QualifiedName"/> rule).
/// </summary>
public static class ModelNames
{
	/// <summary>
	/// The type a type name denotes: '<c>model::type</c>' is that exact type; a bare '<c>type</c>' must
	/// match exactly one. A name with no such type is an error too.
	/// </summary>
	public static EntityDefinition? ResolveType(ModelCollection model, string text, out string? error)
	{
		error = null;
		// Any '::' makes the name qualified, and it is then looked up only as an exact key. A miss
		// is reported as unknown, never retried as a bare name.
		if (text.Contains("::", StringComparison.Ordinal))
		{
			var qualified = model.GetByKey<EntityDefinition>(text);
			if (qualified is not null)
			{
				return qualified;
			}
			error = $"Unknown type '{text}'";
			return null;
		}

		// Bare names match Key ordinally across every model. No match is unknown, and two or more
		// is ambiguous, with every FullKey listed.
		var matching = model.EntityDefinitions.Where(x => x.Key == text).ToList();
		if (matching.Count == 1)
		{
			return matching[0];
		}
		error = matching.Count > 0
			? $"Type '{text}' is ambiguous between {string.Join(", ", matching.Select(x => $"'{x.FullKey}'"))}; use the qualified name"
			: $"Unknown type '{text}'";
		return null;
	}

	/// <summary>
	/// The member (field or reference) named by <paramref name="text"/> on <c>type</c>, searching the type
	/// and its ancestors; a '<c>model::name</c>' is that exact field. A name declared by more than one
	/// model is ambiguous: a bare '<c>name</c>' must be qualified. <paramref name="what"/> ('<c>field</c>',
	/// '<c>sort field</c>', ...) words the errors.
	/// </summary>
	public static T? ResolveMember<T>(EntityDefinition type, string text, string what, out string? error)
		where T : class, IField
	{
		error = null;
		var name = QualifiedName.KeyOf(text);
		// If KeyOf returns the whole text, there was no qualifier, so a member from any model
		// matches.
		var qualifyingModelKey = name.Length == text.Length ? null : QualifiedName.ModelOf(text);
		// The nearest level with a match wins, so a member on the type hides a same-named member
		// on an ancestor.
		for (var current = type; current is not null; current = current.Parent)
		{
			T? found = null;
			foreach (var member in current.FieldDefinitions.Concat<IField>(current.ReferenceFields).OfType<T>())
			{
				if (member.Key != name || (qualifyingModelKey is not null && member.Model.Key != qualifyingModelKey))
				{
					continue;
				}
				// Ambiguity is only checked within one level. The suggested qualifier uses the
				// second match's model.
				if (found is not null)
				{
					error = $"The {what} '{name}' on '{type.FullKey}' is declared by both '{found.Model.Key}' and '{member.Model.Key}'; qualify it as '{QualifiedName.Of(member.Model.Key, name)}'";
					return default;
				}
				found = member;
			}

			if (found is not null)
			{
				return found;
			}
		}

		// Runs only when no member of kind T matched. Searching again without the T filter reports
		// a field/reference mix-up instead of "unknown".
		for (var other = type; other is not null; other = other.Parent)
		{
			var wrongKind = other.FieldDefinitions.Concat<IField>(other.ReferenceFields).FirstOrDefault(
				x => x.Key == name && (qualifyingModelKey is null || x.Model.Key == qualifyingModelKey));
			if (wrongKind is not null)
			{
				error = $"'{text}' on type '{type.FullKey}' is a {(wrongKind is ReferenceField ? "reference" : "field")}, not a {what}";
				return default;
			}
		}
		error = $"Unknown {what} '{text}' on type '{type.FullKey}'";
		return default;
	}

	/// <summary>
	/// The key text that uniquely names <paramref name="field"/> on its type, qualified with its model
	/// when its bare key is declared by more than one model on the same type; the inverse of
	/// <see cref="ResolveMember{T}"/> on the type where the member is declared.
	/// </summary>
	public static string KeyOf(EntityDefinition type, IField field)
	{
		// The key is qualified as soon as any other field from the type shares it, e.g. two
		// 'status' fields make both qualified.
		foreach (var other in type.GetAllFields())
		{
			if (other.Id != field.Id && other.Key == field.Key)
			{
				return QualifiedName.Of(field.Model.Key, field.Key);
			}
		}
		return field.Key;
	}

	/// <summary>
	/// The key text that names <paramref name="type"/> within <paramref name="model"/>: qualified with its
	/// model only when another type has the same bare key; the inverse of <see cref="ResolveType"/>, as
	/// <see cref="KeyOf(EntityDefinition, IField)"/> is for members.
	/// </summary>
	public static string KeyOf(ModelCollection model, EntityDefinition type)
		=> model.EntityDefinitions.Count(x => x.Key == type.Key) > 1 ? type.FullKey : type.Key;
}
