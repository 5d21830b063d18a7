namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// The type a <see cref="RouteParameterAttribute" /> declares.
/// </summary>
public enum RouteParameterKind
{
    /// <summary>
    /// The order matters where the kind is stored by number.
    /// </summary>
    Text,
    Guid,
    Object,
    Type,
    Query,

    // Other names callers give the same values.
    Any = Text, Page = Object, Entity = Type, EntityPublic = Type,
}
