// Part of a small working replacement for the MessagePack library, written from its callers
// (stubs/, see the README): the resolver that finds a type's formatter through its factories, the
// registry the generated code registers its factories in, and the options.
using System.Collections.Concurrent;
using System.Reflection;
using MessagePack.Formatters;
using SerializerFoundation;

namespace MessagePack;

/// <summary>Makes formatters; returns null for a type it does not know, so the next factory is asked.</summary>
public abstract class MessagePackFormatterFactory
{
    public abstract object? CreateFormatter<TWriteBuffer, TReadBuffer>(Type type)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct;

    public abstract object? CreateFormatter(Type writeBufferType, Type readBufferType, Type valueType);

    /// <summary>
    /// The registered source-generated formatters, a type's [MessagePackFormatter], then the built-in
    /// ones: primitives, string, byte[], Guid, DateTime, enums, arrays, List, Dictionary and Nullable.
    /// </summary>
    public static MessagePackFormatterFactory DotNetOptimizedAot { get; } = new BuiltinFormatterFactory();
}

/// <summary>The registry of source-generated factories: each part registers its types from a module initializer.</summary>
public sealed class SourceGeneratedFormatterFactory : MessagePackFormatterFactory
{
    public static SourceGeneratedFormatterFactory Instance { get; } = new();

    // Torridor.Core's MessagePackFormatters.Forget removes a plugin's types from these tables by these names.
    readonly Registrations registrations = new();

    sealed class Registrations
    {
        public readonly Dictionary<Type, MessagePackFormatterFactory> Factories = new();
        /// <summary>Types with a [MessagePackFormatter], to the formatter it names.</summary>
        public readonly Dictionary<Type, Type> OpenGenericFormatters = new();
    }

    SourceGeneratedFormatterFactory()
    {
    }

    /// <summary>A type the factory's own part declares.</summary>
    public void Register<T>(MessagePackFormatterFactory factory)
    {
        lock (registrations) registrations.Factories[typeof(T)] = factory;
    }

    /// <summary>A type the generator found among members (an array, a list); a declared registration wins.</summary>
    public void RegisterHarvested<T>(MessagePackFormatterFactory factory)
    {
        lock (registrations) registrations.Factories.TryAdd(typeof(T), factory);
    }

    public override object? CreateFormatter<TWriteBuffer, TReadBuffer>(Type type)
    {
        MessagePackFormatterFactory? factory;
        Type? open;
        lock (registrations)
        {
            registrations.Factories.TryGetValue(type, out factory);
            if (!registrations.OpenGenericFormatters.TryGetValue(type, out open)
                && type.GetCustomAttribute<MessagePackFormatterAttribute>() is { } attribute)
                registrations.OpenGenericFormatters[type] = open = attribute.FormatterType;
        }
        if (factory?.CreateFormatter<TWriteBuffer, TReadBuffer>(type) is { } formatter) return formatter;
        return open is null ? null
            : Activator.CreateInstance(open.IsGenericTypeDefinition ? open.MakeGenericType(typeof(TWriteBuffer), typeof(TReadBuffer)) : open);
    }

    public override object? CreateFormatter(Type writeBufferType, Type readBufferType, Type valueType) => null;
}

/// <summary>Finds and keeps each type's formatter: the first factory that makes one wins.</summary>
public sealed class MessagePackFormatterResolver
{
    readonly MessagePackFormatterFactory[] _factories;
    readonly ConcurrentDictionary<Type, object> _formatters = new();
    /// <summary>Formatters made but not yet initialized, when formatters ask for each other while initializing.</summary>
    readonly Dictionary<Type, object> _pending = new();

    public MessagePackFormatterResolver(params MessagePackFormatterFactory[] factories) => _factories = factories;

    /// <summary>
    /// Dictionaries are read with .NET's default comparers, whose string hashing is randomized; the
    /// setting is kept for the code that sets it.
    /// </summary>
    public bool HashFloodingResistant { get; init; }
    /// <summary>Whether a null where the type declares none fails (generated formatters read it once, in Initialize).</summary>
    public bool ValidateNullableAnnotations { get; init; } = true;
    /// <summary>Whether a payload without a required member fails.</summary>
    public bool ValidateRequiredMembers { get; init; } = true;

    public IMessagePackFormatter<TWriteBuffer, TReadBuffer, T> GetFormatter<TWriteBuffer, TReadBuffer, T>()
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var key = typeof(IMessagePackFormatter<TWriteBuffer, TReadBuffer, T>);
        if (_formatters.TryGetValue(key, out var found)) return (IMessagePackFormatter<TWriteBuffer, TReadBuffer, T>)found;
        lock (_pending)
        {
            if (_formatters.TryGetValue(key, out found) || _pending.TryGetValue(key, out found))
                return (IMessagePackFormatter<TWriteBuffer, TReadBuffer, T>)found;
            var formatter = Create<TWriteBuffer, TReadBuffer, T>();
            var outermost = _pending.Count == 0;
            _pending[key] = formatter;
            try
            {
                formatter.Initialize(this);
                if (outermost)
                    foreach (var (type, made) in _pending) _formatters[type] = made;
            }
            finally
            {
                if (outermost) _pending.Clear();
            }
            return formatter;
        }
    }

    IMessagePackFormatter<TWriteBuffer, TReadBuffer, T> Create<TWriteBuffer, TReadBuffer, T>()
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        foreach (var factory in _factories)
        {
            switch (factory.CreateFormatter<TWriteBuffer, TReadBuffer>(typeof(T)))
            {
                case IMessagePackFormatter<TWriteBuffer, TReadBuffer, T> formatter:
                    return formatter;
                case { } other:
                    throw new MessagePackSerializationException($"{other.GetType()} is no formatter of {typeof(T)}.");
            }
        }
        throw new MessagePackSerializationException($"No formatter is registered for {typeof(T)}.");
    }
}

public sealed class MessagePackSerializerOptions(MessagePackFormatterResolver resolver)
{
    public MessagePackFormatterResolver Resolver { get; } = resolver;
}
