using System;
using System.Text.Json;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Data.Predicates;

/// <summary>
///     What is wrong with a comparison, so that no node can be built from it.
/// </summary>
/// <param name="AtField">
///     The error is with the field, and not with the literal.
/// </param>
internal readonly record struct CompareError(string Message, bool AtField = false);

/// <summary>
///     Builds the node that compares a field with a value.
/// </summary>
internal static class PathCompare
{
    /// <param name="valueText">
    ///     The value's own text, which is what an error names.
    /// </param>
    public static (PathNode Node, CompareError? Error) Node(
        ModelCollection model, FieldDefinition field, CompareOp op, JsonElement value,
        string valueText, PathNodeKind kind)
    {
        // Computed fields are rejected first, before the value is read at all.
        if (field.IsComputed)
            return (default, new CompareError(
                $"'{field.Key}' is computed; a commit never writes it, so the read set would miss what it depends on", true));
        // Only equality is allowed where the field type does not sort.
        if (op is not (CompareOp.Equals or CompareOp.NotEquals) && !field.FieldType.SupportsSorting)
            return (default, new CompareError(
                $"'{field.Key}' is '{field.FieldType.FullKey}', which does not sort, so it compares only with '=' and '!='"));

        // The zero bytes at the field's size serve as the default value that the domain check
        // compares against.
        var literal = new byte[field.FieldType.SizeInBytes];
        byte[] bytes;
        // A read that throws is treated as a value that does not fit, not passed on to the caller.
        try { bytes = field.FieldTypeInstance.ReadJson(value, model); }
        catch (Exception) { bytes = []; }
        // For a type of size 0, the empty string reads as no bytes and is accepted, while any
        // other empty read is an error.
        if (bytes.Length == 0 && !(literal.Length == 0 && value.ValueKind == JsonValueKind.String && value.GetString() == ""))
            // An empty value is accepted only as an empty string on a type of no size.
            return (default, new CompareError(
                $"The value {valueText} does not fit '{field.Key}', which is '{field.FieldType.FullKey}'"));

        // A closed domain admits only its own values and the default.
        var domain = field.FieldTypeInstance.GetDomain();
        // A closed domain with no value list becomes an empty array, which allows only the default
        // value.
        var values = domain is { IsClosed: true, Values: var v } ? v ?? [] : null;
        if (values is not null && !field.FieldTypeInstance.Equal(bytes, literal) &&
            !Array.Exists(values, x => x.AsSpan().SequenceEqual(bytes)))
            return (default, new CompareError($"The value {valueText} is not one of the values of '{field.Key}'"));

        // Both the domain and the default go into the node together with the literal.
        return (new PathNode { Kind = kind, Definition = field, Op = op, Literal = bytes, Domain = values, Default = literal }, null);
    }
}
