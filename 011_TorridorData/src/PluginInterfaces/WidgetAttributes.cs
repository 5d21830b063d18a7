namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Marks an entity property or field.  A plain CLR attribute: it registers and activates
/// nothing, and adds no dependency a widget doesn't already have.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class EntityTypeAttribute : Attribute
{
    /// <summary>
    /// Takes no arguments: the marker carries its meaning by being present.
    /// </summary>
    public EntityTypeAttribute()
    {
    }
}

/// <summary>
/// Names the field key an entity property's or field's value comes from; a plain CLR
/// attribute, same reasoning as <see cref="EntityTypeAttribute"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class ValueOfAttribute : Attribute
{
    /// <summary>
    /// The key is stored as given; nothing here checks that it names a field that exists.
    /// </summary>
    public ValueOfAttribute(string fieldKey) => Field = fieldKey;

    public string Field { get; }
}

/// <summary>
/// Names the member a property's or field's criteria come from; a plain CLR attribute,
/// same reasoning as <see cref="EntityTypeAttribute"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class CriteriaOfAttribute : Attribute
{
    /// <summary>
    /// The member name is kept as plain text, so a later rename of that member won't update it.
    /// </summary>
    public CriteriaOfAttribute(string member) => Member = member;

    public string Member { get; }
}
