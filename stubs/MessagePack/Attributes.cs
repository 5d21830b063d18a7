// Part of a small working replacement for the MessagePack library, written from its callers
// (stubs/, see the README): the attributes the code puts on its types. The source generator that
// read them is not here; the formatters it wrote are in the code, and only MessagePackFormatter is
// read at run time (by the resolver).
namespace MessagePack;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
public sealed class MessagePackObjectAttribute(bool keyAsPropertyName = false) : Attribute
{
    public bool KeyAsPropertyName { get; } = keyAsPropertyName;
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
public sealed class KeyAttribute(int x) : Attribute
{
    public int IntKey { get; } = x;
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class IgnoreMemberAttribute : Attribute;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
public sealed class RequiredAttribute : Attribute;

[AttributeUsage(AttributeTargets.Constructor)]
public sealed class SerializationConstructorAttribute : Attribute;

/// <summary>A union case: the subtype written under <paramref name="key"/>.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
public sealed class UnionAttribute(int key, Type subType) : Attribute
{
    public int Key { get; } = key;
    public Type SubType { get; } = subType;
}

/// <summary>A union case: <typeparamref name="T"/> written under <paramref name="key"/>.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
public sealed class UnionTagAttribute<T>(int key) : Attribute
{
    public int Key { get; } = key;
}

/// <summary>
/// The formatter for the type it marks: an open generic over (TWriteBuffer, TReadBuffer), which the
/// resolver closes over the buffers it is asked for.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum)]
public sealed class MessagePackFormatterAttribute(Type formatterType) : Attribute
{
    public Type FormatterType { get; } = formatterType;
}

/// <summary>Asks the generator for a formatter factory in the marked class.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public sealed class MessagePackResolverAttribute : Attribute;

/// <summary>Asks the generator for a formatter of <typeparamref name="T"/>, which nothing else names.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class MessagePackSerializableAttribute<T> : Attribute;
