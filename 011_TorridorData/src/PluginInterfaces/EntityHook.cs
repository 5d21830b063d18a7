namespace Torridor.Data.PluginInterfaces;

/// <summary>One hook entry: the entity type it sits on, its name on the wire, and the delegate it's called through.</summary>
internal readonly record struct EntityHook<TInvoke>(Guid TypId, string Name, TInvoke Invoke);
