using System;
using System.Text;

namespace Torridor.Data.Model;

/// <summary>
/// A key is a C# identifier: it renders straight into generated code as a parameter,
/// property or class name. A name starting with a digit gets an underscore before it.
/// </summary>
internal static class ModelKeys
{
	/// <summary>
	/// Key for <paramref name="name"/> that <paramref name="taken"/> does not: the
	/// letters, digits and underscores in it, numbered when already taken.
	/// </summary>
	public static string Derive(string name, Func<string, bool> taken)
	{
		var stem = new StringBuilder(name.Length);
		foreach (char c in name)
		{
			// char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII ones.
			// Everything else, spaces included, is dropped.
			if (char.IsLetterOrDigit(c) || c == '_')
			{
				stem.Append(c);
			}
		}

		// Empty, or digit-first: either way no identifier stands for this name as it
		// stands, and a key is one.
		if (stem.Length == 0 || (!char.IsLetter(stem[0]) && stem[0] != '_'))
		{
			// For example, "3 Rooms" becomes "3Rooms" and then "_3Rooms". A name with no usable
			// characters becomes "_".
			stem.Insert(0, '_');
		}

		var baseKey = stem.ToString();

		if (!taken(baseKey))
		{
			return baseKey;
		}

		// Taken: a number on the end, counting from 2.
		for (var n = 2;; n++)
		{
			var candidate = baseKey + n;
			if (!taken(candidate))
			{
				return candidate;
			}
		}
	}
}
