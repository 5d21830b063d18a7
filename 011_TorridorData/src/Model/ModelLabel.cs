/*
 * Immutable label holding a language, a sub-key and its text.
 */
namespace Torridor.Data.Model;

public readonly record struct ModelLabel(string Language, string SubKey, string Text);
