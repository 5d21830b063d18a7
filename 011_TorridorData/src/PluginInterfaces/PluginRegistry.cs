/*
 * Merges what each plugin registered into shared hook lists and lookup tables, and reports every
 * mismatch it finds as a problem string rather than an exception. Add fills the save, delete,
 * validation and test-data lists, pairs RPC dispatchers with their implementations and command
 * declarations with their handlers, and returns a per-plugin summary. OnSave, OnDelete and
 * Validate then run the stored hooks whose type the object's type is assignable to. CallRpc,
 * Unavailable and RunCommand only find entries that an earlier Add stored, so plugins must be
 * added before these are called.
 */
using System.Runtime.InteropServices;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Guest;
using Torridor.Data.Localization;
using Torridor.Data.Model;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Collects what the plugins contributed while the model is configured.
/// </summary>
public sealed class PluginRegistry : IEntityHooks
{
	internal Guest.PluginRegistrations Add(string pluginKey,
		IEnumerable<ModelAssembly> assemblies)
	{
		// Materialized once because the registrations are walked several times below.
		var registrations = assemblies.Select(x => x.Registered).ToArray();
		var settings = assemblies.SelectMany(x => x.Settings).ToArray();
		
		foreach (var registered in registrations)
		{
			// Hooks are appended even when problems are found, so they accumulate across plugins
			// in the order Add is called.
			SaveActions.AddRange(registered.SaveActions);
			DeleteActions.AddRange(registered.DeleteActions);
			Validators.AddRange(registered.Validators);
			TestDataGenerators.AddRange(registered.TestDataGenerators);
		}

		var problems = new List<string>();
		
		// ToDictionary throws ArgumentException if two registrations provide the same service
		// type.
		var rpcProvided = registrations.SelectMany(x => x.RpcServices)
			.ToDictionary(x => x.Key, x => x.Value);
		var rpcDispatchers = registrations.SelectMany(x => x.RpcDispatchers).ToArray();
		foreach (var dispatcher in rpcDispatchers)
		{
			// Removing each matched implementation leaves only the unmatched ones, which the next
			// loop reports; a dispatcher for IRoutes in plugin "maps" is stored under
			// "maps/IRoutes".
			if (rpcProvided.Remove(dispatcher.Service, out var create))
				_rpc[pluginKey + "/" + dispatcher.Service.Name] = new(dispatcher, create);
			else
				problems.Add($"'{dispatcher.Service.FullName}' has no " +
					$"implementation: register one with RegisterRpc<{dispatcher.Service.Name}>.");
		}

		foreach (var service in rpcProvided.Keys)
			problems.Add($"'{service.FullName}' is registered with RegisterRpc but " +
				"is not a [PluginRpc] interface of this plugin.");

		// Built-in commands are left out of both the checks and the returned Commands.
		var commands = registrations.SelectMany(x => x.Commands)
			.Where(x => !x.BuiltIn).ToArray();
		var handlers = registrations.SelectMany(x => x.CommandHandlers).ToArray();
		problems.AddRange(CommandProblems(pluginKey, commands, handlers));

		// RpcReads entries such as "maps/IRoutes.Find" use the same form that CallRpc later
		// receives.
		var result = new Guest.PluginRegistrations
		{
			Key = pluginKey,
			SaveActions = registrations.SelectMany(x => x.SaveActions)
				.Select(x => x.Name).ToArray(),
			DeleteActionTypes = registrations.SelectMany(x => x.DeleteActions)
				.Select(x => x.TypId).Distinct().ToArray(),
			Validators = registrations.SelectMany(x => x.Validators)
				.Select(x => x.Name).ToArray(),
			TestDataGenerators = registrations.SelectMany(x => x.TestDataGenerators)
				.Select(x => x.Name).ToArray(),
			RpcReads = rpcDispatchers.SelectMany(x => x.Reads.Select(method =>
				$"{pluginKey}/{x.Service.Name}.{method}")).ToArray(),
			FieldTypes = registrations.SelectMany(x => x.FieldTypes)
				.Select(Guest.FieldTypeDeclaration.From).ToArray(),
			Widgets = assemblies.SelectMany(x => x.Widgets).ToArray(),
			Routes = assemblies.SelectMany(x => x.Routes).ToArray(),
			Settings = settings,
			Commands = commands,
		};
		// Problems keep this order: the registrations' own, then settings, then the RPC and
		// command problems gathered above.
		var all = new List<string>();
		all.AddRange(registrations.SelectMany(x => x.Problems));
		all.AddRange(SettingProblems(pluginKey, settings));
		all.AddRange(problems);
		result.Problems = all.ToArray();
		return result;
	}

	/// <summary>
	/// Filled by Add and read by OnSave, OnDelete and Validate.
	/// </summary>
	internal List<EntityHook<Action<DbSession, Guid, bool>>> SaveActions { get; } = [];
	internal List<EntityHook<Func<DbSession, Guid, Text?>>> DeleteActions { get; } = [];
	internal List<EntityHook<Action<DbSession, Guid, List<ValidationMessage>>>> Validators { get; } = [];
	internal List<ITestDataGenerator> TestDataGenerators { get; } = [];

	/// <summary>
	/// Keyed by "pluginKey/ServiceName", compared ordinally.
	/// </summary>
	private readonly Dictionary<string, RpcService> _rpc = new(StringComparer.Ordinal);
	private readonly Dictionary<string, CommandHandler> _commands =
		new(StringComparer.Ordinal);

	/// <summary>
	/// Splits at the last dot, so "maps/IRoutes.Find" looks up "maps/IRoutes" and calls "Find"; a
	/// new implementation is created from the context on each call.
	/// </summary>
	internal byte[] CallRpc(string method, RpcContext context, ReadOnlySpan<byte> arguments,
		RpcWire wire)
	{
		var separator = method.LastIndexOf('.');
		if (separator < 0 || !_rpc.TryGetValue(method[..separator], out var service))
			throw new InvalidOperationException("No plugin implements '" + method + "'.");
		return service.Dispatcher.Call(service.Create(context), method[(separator + 1)..],
			arguments, wire);
	}

	internal string[] Unavailable(string key, RpcContext context,
		ReadOnlySpan<Guid> objIds) => Handler(key).Unavailable(context, objIds);

	internal GuestCommandResult RunCommand(string key, RpcContext context,
		Guid objId, DbSession input, Guid inputId) =>
		Handler(key).Run(context, objId, input, inputId);

	/// <summary>
	/// Only handlers stored by CommandProblems are found; any other key throws.
	/// </summary>
	private CommandHandler Handler(string key)
	{
		if (!_commands.TryGetValue(key, out var handler))
			throw new InvalidOperationException("No plugin handles the command '" + key + "'.");
		return handler;
	}

	/// <summary>
	/// Each declared command must start with "pluginKey::" and be unique, and each handler is
	/// matched by removing its declaration, so a second handler for the same key is reported as
	/// undeclared and declarations left over have no handler.
	/// </summary>
	private List<string> CommandProblems(string pluginKey,
		CommandDeclaration[] commands, CommandHandler[] handlers)
	{
		var problems = new List<string>();
		var declared = new Dictionary<string, CommandDeclaration>(StringComparer.Ordinal);
		foreach (var command in commands)
		{
			if (!command.Key.StartsWith(pluginKey + "::", StringComparison.Ordinal))
				problems.Add($"Command '{command.Key}' has to start with '{pluginKey}::'.");
			if (!declared.TryAdd(command.Key, command))
				problems.Add("Command '" + command.Key + "' is declared twice.");
		}

		foreach (var handler in handlers)
		{
			if (!declared.Remove(handler.Key, out var command))
				problems.Add("A handler is registered for '" + handler.Key +
					"', which this plugin does not declare with RegisterCommand.");
			else
			{
				if (handler.Input != command.Input)
					problems.Add("The handler of '" + handler.Key +
						"' does not take the input type its declaration names.");
				// A later plugin's handler with the same key replaces the stored one.
				_commands[handler.Key] = handler;
			}
		}

		foreach (var key in declared.Keys)
			problems.Add("Command '" + key + "' has no handler: register one with RegisterCommandHandler.");
		return problems;
	}

	// Declarations that can name the same setting are reported as problems.
	private static IEnumerable<string> SettingProblems(string modelKey,
		SettingDeclaration[] settings)
	{
		for (var i = 0; i < settings.Length; i++)
		{
			var setting = settings[i];
			if (!setting.Key.StartsWith(modelKey + "::", StringComparison.Ordinal))
				yield return $"Setting '{setting.Key}' has to start with '{modelKey}::'.";
			if (setting.Scope == SettingScope.Device)
				yield return "Setting '" + setting.Key +
					"' is a Device setting; those stay on the device and are not registered.";
			// Each setting is compared only with earlier ones, so with three settings the third is
			// checked against the first two and each pair is reported once; matching is tried in
			// both directions.
			for (var j = 0; j < i; j++)
				if (settings[j].Matches(setting.Key) || setting.Matches(settings[j].Key) ||
					settings[j].Key == setting.Key)
					yield return $"Settings '{settings[j].Key}' and '{setting.Key}' can name the same setting.";
		}
	}

	// Returns the last save action that changed something.
	public string? OnSave(DbSession session, Guid objId, bool isNew)
	{
		var typId = session.GetTypId(objId);
		// An object with no known type runs no hooks.
		if (typId == Guid.Empty) return null;

		string? changed = null;
		foreach (var hook in SaveActions)
			if (session.Model.IsAssignable(typId, hook.TypId))
			{
				// ChangeVersion before and after tells whether this hook changed anything; if
				// hooks H1 and H2 both change data, H2's name is returned, and if only H1 does,
				// H1's.
				var before = session.ChangeVersion;
				hook.Invoke(session, objId, isNew);
				if (session.ChangeVersion != before) changed = hook.Name;
			}
		return changed;
	}

	public Text? OnDelete(DbSession session, Guid objId, Guid typId)
	{
		// The first hook that returns a reason stops the loop, so later delete hooks do not run.
		foreach (var hook in DeleteActions)
		{
			var model = session.Model;
			if (model.IsAssignable(typId, hook.TypId))
				if (hook.Invoke(session, objId) is { } blockedBy) return blockedBy;
		}

		return null;
	}

	public void Validate(DbSession session, Guid objId, List<ValidationMessage> into)
	{
		var typId = session.GetTypId(objId);
		if (typId == Guid.Empty) return;

		foreach (var hook in Validators)
			if (session.Model.IsAssignable(typId, hook.TypId))
			{
				// Only the messages this hook appended, from index before onward, get its name;
				// iterating by ref writes into the list's storage, so the assignment sticks even
				// if ValidationMessage is a value type.
				var before = into.Count;
				hook.Invoke(session, objId, into);
				foreach (ref var message in CollectionsMarshal.AsSpan(into)[before..])
					message.Validator = hook.Name;
			}
	}
}
