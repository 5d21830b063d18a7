/*
 * Pairs an optional array of validation errors with an optional deleted name.
 */
namespace Torridor.Data;

internal readonly record struct ObjectErrors(
    ValidationError[]? Errors, string? DeletedName);
