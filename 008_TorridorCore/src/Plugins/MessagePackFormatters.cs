using System.Collections;
using System.Reflection;
using System.Runtime.Loader;
using MessagePack;
using MessagePack.Formatters;

namespace Torridor.Core.Plugins;

/// <summary>
/// Removes formatters registered by one plugin's context so unloading that context releases only that plugin's IL.
/// Source-generated code commonly installs static resolver singletons; leaving those references would keep collectible
/// assemblies alive after the context itself has been unloaded.
/// </summary>
internal static class MessagePackFormatters
{
    private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Call this before unloading the context; any entry left keyed by one of its types keeps the
    /// collectible assemblies reachable.
    /// </summary>
    public static void Forget(AssemblyLoadContext context)
    {
        // The source-generated factory keeps its registrations in dictionaries keyed by Type.
        if (typeof(SourceGeneratedFormatterFactory)
                .GetField("registrations", Fields)
                ?.GetValue(SourceGeneratedFormatterFactory.Instance) is { } registrations)
        {
            // Each named dictionary is handled on its own; a missing or non-dictionary field is
            // skipped, not treated as an error.
            foreach (string name in new[] { "Factories", "OpenGenericFormatters" })
            {
                if (registrations.GetType().GetField(name, Fields)?.GetValue(registrations) is not IDictionary lookups)
                {
                    continue;
                }

                // Keys are copied to an array first because removing from a dictionary while
                // enumerating its keys would throw.
                foreach (Type type in lookups.Keys.OfType<Type>().Where(type => From(type, context)).ToArray())
                {
                    lookups.Remove(type);
                }
            }
        }

        // MessagePackSerializer keeps two tables of entries keyed by Type for the non-generic dispatch path.
        foreach (string name in new[] { "nonGenericEntries", "nonGenericEntryCreators" })
        {
            // These tables are static, so the field is read with a null target.
            if (typeof(MessagePackSerializer)
                    .GetField(name, Fields)
                    ?.GetValue(null) is { } generic)
            {
                ForgetEntries(generic, context);
            }
        }
    }

    /// <summary>
    /// Rebuilds the table's entry array without the context's types rather than editing it in
    /// place, so readers see either the old array or the complete new one.
    /// </summary>
    private static void ForgetEntries(object table, AssemblyLoadContext context)
    {
        Type type = table.GetType();
        FieldInfo? field = type.GetField("entries", Fields);
        // If any expected member is absent, the table is left untouched instead of being partly
        // rewritten.
        if (field is null || GetField(type, "writerLock", table) is not { } writerLock)
        {
            return;
        }

        if (field.GetValue(table) is not Array current)
        {
            return;
        }

        // Each entry holds its key in Type and its payload in Value.
        Type? info = current.GetType().GetElementType();
        FieldInfo? key = info?.GetField("Type");
        FieldInfo? values = info?.GetField("Value");
        MethodInfo? insert = type.GetMethod("Insert", Fields);
        FieldInfo? count = type.GetField("count", Fields);
        if (info is null || key is null || values is null || insert is null || count is null)
        {
            return;
        }

        // The array is read again under the writer lock, since a writer may have replaced it after
        // the earlier read.
        lock (writerLock)
        {
            Array old = (Array)field.GetValue(table)!;
            // The new array has the old length, so every retained entry fits; Insert places each
            // one and added counts them.
            Array retained = Array.CreateInstance(info, old.Length);
            int added = 0;
            foreach (object? row in old)
            {
                // Rows whose key is not a Type, such as empty slots, are dropped along with the
                // context's entries.
                if (key.GetValue(row) is Type customType && !From(customType, context))
                {
                    insert.Invoke(null, [retained, customType, values.GetValue(row)]);
                    added++;
                }
            }

            // The array is swapped before the count is set, so the count never exceeds what the
            // new array holds.
            field.SetValue(table, retained);
            count.SetValue(table, added);
        }
    }

    private static object? GetField(Type type, string name, object table) =>
        type.GetField(name, Fields)?.GetValue(table);

    /// <summary>
    /// A type belongs to the context if it was loaded there or any element or generic argument
    /// does; for example List&lt;PluginType[]&gt; matches through its argument's element type.
    /// </summary>
    private static bool From(Type type, AssemblyLoadContext context)
    {
        if (AssemblyLoadContext.GetLoadContext(type.Assembly) == context)
        {
            return true;
        }

        if (type.HasElementType && From(type.GetElementType()!, context))
        {
            return true;
        }

        return type.IsGenericType && type.GetGenericArguments().Any(x => From(x, context));
    }
}
