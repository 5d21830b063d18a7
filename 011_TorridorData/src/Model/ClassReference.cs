/*
 * Wraps a fully qualified type name in a small value type; T is not used by any member, so it only
 * keeps references meant for different kinds of class apart.
 */
#nullable enable

namespace Torridor.Data.Model;

public readonly record struct ClassReference<T> // I.e. ClassReference<Entity> etc.
{
    public ClassReference(string FullyQualifiedName) => this.FullyQualifiedName = FullyQualifiedName;
    public string FullyQualifiedName { get; init; }

    /// <summary>
    /// Throws rather than storing a null name when the type has no FullName.
    /// </summary>
    public static ClassReference<T> FromType(Type type) => new(type.FullName ?? throw new ArgumentException("Type has no fully qualified name.", nameof(type)));
    public override string ToString() => FullyQualifiedName;

    public void Deconstruct(out string FullyQualifiedName) => FullyQualifiedName = this.FullyQualifiedName;
}
