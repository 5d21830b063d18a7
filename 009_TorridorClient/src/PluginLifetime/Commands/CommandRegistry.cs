using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Commands;
using Torridor.Client.Utility;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;
using Torridor.BaseModel.Entities;
using Torridor.Ui;
using System.Runtime.InteropServices;
using Host = Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Commands;

internal sealed class CommandRegistry
{
    private readonly Dictionary<Guid, List<ContextCommand>> _contextCommandsByTypId = [];
    private readonly Dictionary<string, ContextCommand> _contextCommandsByKey = [];
    private readonly RootEntity[] _single = new RootEntity[1];
    private readonly Dictionary<string, ContextSubmenu> _submenusByKey = [];
    private readonly Dictionary<Guid, List<ListCommand>> _listCommandsByTypId = [];
    private readonly Dictionary<string, ICommand> _commandsByKey = [];
    private readonly Dictionary<AvailabilityKey, Availability> _availabilityCache = [];
    private int _availabilityCacheVersion = -1;

    private readonly ProjectScope projectScope;
    private readonly List<IListCommandProvider> _listCommandProviders;
    private readonly Dictionary<(string Key, Guid ObjId), Availability> _serverAnswers = [];
    /// <summary>Bumped when a fresh batch of server answers has been applied — observers recompute.</summary>
    public int AnswersVersion { get; private set; }
    private readonly HashSet<Guid> _askedObjIds = [];
    private int _askedVersion = -1;
    public readonly IReadOnlyList<CommandRegistration> Commands;
    public readonly ShortcutAction[] ShortcutActions;
    private readonly ServerCommand[] _serverCommands;
    private readonly HashSet<string> _serverCommandKeys;

    public CommandRegistry(ProjectScope projectScope, ClientConfigureContext registrations,
        IEnumerable<CommandDeclaration> declarations)
    {
        this.projectScope = projectScope;
        _listCommandProviders = registrations.ListCommandProviders;

        // The commands plugins declared, each joined with the UI registered for it; a UI that no plugin
        // declares a command for is an error.
        _serverCommands = declarations
            .Where(x => !x.BuiltIn)
            .Select(x => new ServerCommand(projectScope, x,
                registrations.CommandUis.GetValueOrDefault(x.Key)))
            .ToArray();
        // Kept as a set so TryGetCommandOn and NamesServerCommand can look up by key directly.
        _serverCommandKeys = [.. _serverCommands.Select(x => x.Declaration.Key)];
        // Every registered UI must belong to a declared non-built-in command; the constructor
        // throws otherwise.
        foreach (var uiKey in registrations.CommandUis.Keys)
        {
            if (!_serverCommands.Any(x => x.Declaration.Key == uiKey))
            {
                throw new ArgumentException($"Command '{uiKey}' has a UI registered but no plugin declares it");
            }
        }

        // Unbound server commands become plain commands next to the client's own; bound ones
        // become context commands below.
        Commands = registrations.Commands.Concat(_serverCommands
            .Where(x => !x.Declaration.IsBound)
            .Select(x => new CommandRegistration(x.Declaration.Key, x))).ToArray().AsReadOnly();
        // One set of keys is shared by commands, submenus, context commands and list commands, so
        // a key may be used only once across all of them.
        var keys = new HashSet<string>();
        foreach (var registration in Commands)
        {
            if (!keys.Add(registration.Key))
            {
                throw new ArgumentException($"Command key '{registration.Key}' is already registered");
            }
            _commandsByKey.Add(registration.Key, registration.Command);
        }

        var shortcutActions = new List<ShortcutAction>();
        shortcutActions.AddRange(Shared.Commands.ShortcutActions.All);
        // Commands whose key already matches a predefined shortcut action are skipped, so each
        // action id appears once.
        shortcutActions.AddRange(Commands
            .Where(x => !Shared.Commands.ShortcutActions.All.Any(action => action.Id == x.Key))
            .Select(x => new ShortcutAction(x.Key, Text.Literal(x.Command.GetTitle()), ShortcutScope.General, [])));
        ShortcutActions = shortcutActions.ToArray();

        // Submenus keep the keys they're registered under, so a command whose Parent names one lands in it.
        foreach (var contextSubmenu in registrations.ContextSubmenus)
        {
            if (!keys.Add(contextSubmenu.Key))
            {
                throw new ArgumentException($"Context submenu key '{contextSubmenu.Key}' is already registered");
            }
            _submenusByKey.Add(contextSubmenu.Key, contextSubmenu);
        }
        foreach (var contextCommand in registrations.ContextCommands.Concat(_serverCommands
            .Where(x => x.Declaration.IsBound)
            .Select(x => x.ContextCommand())))
        {
            if (!keys.Add(contextCommand.Key))
            {
                throw new ArgumentException($"Context command key '{contextCommand.Key}' is already registered");
            }
            if (contextCommand.Parent is { } parentKey && !_submenusByKey.ContainsKey(parentKey))
            {
                throw new ArgumentException($"Context command '{contextCommand.Key}' names the submenu '{parentKey}', which is not registered");
            }
            _contextCommandsByKey.Add(contextCommand.Key, contextCommand);
            if (_contextCommandsByTypId.TryGetValue(contextCommand.TypId, out var list))
            {
                list.Add(contextCommand);
            }
            else
            {
                _contextCommandsByTypId.Add(contextCommand.TypId, [contextCommand]);
            }
        }
        foreach (var listCommand in registrations.ListCommands)
        {
            if (!keys.Add(listCommand.Key))
            {
                throw new ArgumentException($"Context command key '{listCommand.Key}' is already registered");
            }
            if (_listCommandsByTypId.TryGetValue(listCommand.TypId, out var list))
            {
                list.Add(listCommand);
            }
            else
            {
                _listCommandsByTypId.Add(listCommand.TypId, [listCommand]);
            }
        }
    }

    private static string ActivityTitle(string title, RootEntity[] entities)
    {
        // A single object shows its display name in the title; several show only their count.
        return entities.Length == 1
            ? $"{title}: {entities[0].DbSession.GetDisplayName(entities[0].ObjId)}"
            : UiText.CommandOnObjects(title, entities.Length);
    }

    /// <summary>The client-side command registered under <paramref name="key"/>, or null.</summary>
    public ICommand? GetCommand(string key)
    {
        return _commandsByKey.GetValueOrDefault(key);
    }

    /// <summary>Runs the client-side command registered under <paramref name="key"/>, as an activity.</summary>
    public void Run(string key)
    {
        if (GetCommand(key) is { } command)
        {
            // Unknown keys are ignored without error.
            Host.ClientData.Run(command.GetTitle(), command.Execute, command.Icon);
        }
    }

    /// <summary>The server's answer for a command on an object, as a UI availability; hidden before it has arrived.</summary>
    public Availability ServerAvailability(string key, Guid objId)
    {
        return _serverAnswers.GetValueOrDefault((key, objId), Availability.Hidden);
    }

    /// <summary>The button for the client command <paramref name="key"/> on <paramref name="objId"/>; returns false when it has none.</summary>
    public bool TryGetCommandOn(string key, Guid objId, CommandContext context, out CommandButton button)
    {
        button = default;
        if (GetCommand(key) is { } command)
        {
            // A command the server declared keeps its availability from the server's answer — until the answer
            // arrives, nothing is rendered rather than rendered enabled.
            var availability = _serverCommandKeys.Contains(key) ? ServerAvailability(key, Guid.Empty) : Availability.Visible;
            // A server-declared client command is looked up under Guid.Empty, the server's
            // row-less scope, so objId plays no part here; with no answer yet it reads as Hidden
            // and no button is produced.
            if (availability.AvailabilityType == AvailabilityType.Hidden)
            {
                return false;
            }
            button = new(command.GetTitle(), command.Icon, availability);
            return true;
        }
        var session = projectScope.Session;
        if (!_contextCommandsByKey.TryGetValue(key, out var contextCommand) ||
            session.GetObjFromGuid<RootEntity>(objId) is not { } target ||
            !session.IsAssignableFrom(contextCommand.TypId, target.GetTypId()))
        {
            return false;
        }
        // _single is one array reused for every single-object check so no array is allocated per
        // call; the slot is cleared right after so the registry doesn't keep the entity alive.
        _single[0] = target;
        var availability2 = GetAvailability(session, contextCommand, _single, context);
        _single[0] = default;
        if (availability2.AvailabilityType == AvailabilityType.Hidden)
        {
            return false;
        }
        button = new(contextCommand.Title(), contextCommand.Icon, availability2);
        return true;
    }

    /// <summary>Runs the command <paramref name="key"/> — client-side or a plugin's context command — on <paramref name="objId"/>.</summary>
    public void RunCommandOn(string key, Guid objId, CommandContext context)
    {
        // A client-side command ignores objId and context and runs as a plain activity.
        if (GetCommand(key) is not null)
        {
            Run(key);
            return;
        }
        if (!_contextCommandsByKey.TryGetValue(key, out var command) ||
            projectScope.Session.GetObjFromGuid<RootEntity>(objId) is not { } target)
        {
            return;
        }
        var entities = new RootEntity[] { target };
        Host.ClientData.Run(ActivityTitle(command.Title(), entities), () => command.Execute(entities, context), command.Icon);
    }

    /// <summary>Lets the next sync ask the server afresh, even about objects it has asked about before.</summary>
    public void AskAgain()
    {
        _askedObjIds.Clear();
    }

    /// <summary>Asks the server about any of these objects it has not been asked about before in the current change set (<see cref="Guid.Empty"/> for the server's own scope).</summary>
    /// <param name="onlyKeys">When set and none of these is a server-declared command, nothing is asked and the objects are not marked as asked.</param>
    public void AskAvailability(ReadOnlySpan<Guid> objIds, string[]? onlyKeys = null)
    {
        // Everything the server reported belongs to one change set's remote data, so a change to the data
        // invalidates it and the next sync reports fresh availability for whatever is still asked about.
        if (_askedVersion != projectScope.Sync.ChangeSetVersion)
        {
            _askedVersion = projectScope.Sync.ChangeSetVersion;
            _askedObjIds.Clear();
            ForgetAbsentObjects();
        }
        // Returning before any object is marked as asked means a later call without onlyKeys still
        // asks about these objects.
        if (onlyKeys is not null && !NamesServerCommand(onlyKeys))
        {
            return;
        }
        var session = projectScope.Session;
        List<Guid>? ask = null;
        foreach (var objId in objIds)
        {
            if (_askedObjIds.Contains(objId))
            {
                continue;
            }
            // Guid.Empty stands for the server's own scope and has no type of its own;
            // HasServerCommands then counts only commands that aren't bound to a type.
            var typId = objId == Guid.Empty ? Guid.Empty : session.GetTypId(objId);
            // An object the client doesn't know, or a new one not yet synced, is not asked about.
            if (objId != Guid.Empty && (typId == Guid.Empty || session.IsNew(objId)))
            {
                continue;
            }
            // An object is marked as asked even when no server command applies to its type, so it
            // isn't checked again until the change set changes or AskAgain runs.
            _askedObjIds.Add(objId);
            if (HasServerCommands(session, typId))
            {
                (ask ??= []).Add(objId);
            }
        }
        if (ask is not null)
        {
            // Asked in the background, so the caller doesn't wait on the server.
            var asked = ask.ToArray();
            projectScope.PluginScope.Context.RunAsync(() => Ask(asked));
        }
    }

    /// <summary>Drops the cached answers of the objects deleted since the last answers.</summary>
    private void ForgetAbsentObjects()
    {
        var session = projectScope.Session;
        List<(string Key, Guid ObjId)>? absent = null;
        foreach (var entry in _serverAnswers.Keys)
        {
            // An object whose type can no longer be found in the session counts as deleted;
            // Guid.Empty entries belong to the server scope and are always kept.
            if (entry.ObjId != Guid.Empty && session.GetTypId(entry.ObjId) == Guid.Empty)
            {
                (absent ??= []).Add(entry);
            }
        }
        if (absent is not null)
        {
            foreach (var entry in absent)
            {
                _serverAnswers.Remove(entry);
            }
        }
    }

    /// <summary>Whether any declared server command is one of <paramref name="keys"/>.</summary>
    private bool NamesServerCommand(string[] keys)
    {
        foreach (var key in keys)
        {
            if (_serverCommandKeys.Contains(key))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Whether any declared server command applies to a row of the given type — the server's row-less scope counts as typeless.</summary>
    private bool HasServerCommands(DbSession session, Guid typId)
    {
        foreach (var command in _serverCommands)
        {
            var declaration = command.Declaration;
            // An empty typId matches only unbound commands; a real type matches only bound
            // commands whose bound type it is assignable to.
            if (typId == Guid.Empty ? !declaration.IsBound : declaration.IsBound && session.IsAssignableFrom(declaration.BoundType, typId))
            {
                return true;
            }
        }
        return false;
    }

    private async Task Ask(Guid[] objIds)
    {
        CommandOnObj[] answers;
        try
        {
            answers = await projectScope.ServerProcedures.CommandAvailability(objIds);
        }
        catch (Exception e)
        {
            // The server's availability is UI availability — a failure here renders the buttons as they are.
            Logging.LogException(e);
            return;
        }
        // The old answers for the asked objects are dropped before the new ones are applied.
        foreach (var command in _serverCommands)
        {
            foreach (var objId in objIds)
            {
                _serverAnswers.Remove((command.Declaration.Key, objId));
            }
        }
        foreach (var answer in answers)
        {
            _serverAnswers[(answer.Command, answer.ObjId)] = answer.Availability;
        }
        // Observers compare this number to know that fresh answers arrived and they should
        // recompute.
        AnswersVersion++;
    }

    private Availability GetAvailability(DbSession session, ContextCommand command, RootEntity[] entities, CommandContext context)
    {
        // Only single-object checks on commands that opt in are cached; a multi-selection would
        // need a key per set of objects, so it is always asked afresh.
        if (entities.Length != 1 || !command.CacheableAvailability)
        {
            return command.IsAvailable(entities, context);
        }
        // Cached answers are valid for one session version only; any change to the session clears
        // them all on the next lookup instead of tracking which objects changed.
        if (_availabilityCacheVersion != session.Version)
        {
            _availabilityCache.Clear();
            _availabilityCacheVersion = session.Version;
        }
        // InList is part of the key because the same command on the same object can answer
        // differently inside a list than outside one.
        var key = new AvailabilityKey(command.Key, entities[0].ObjId, context.InList);
        if (!_availabilityCache.TryGetValue(key, out var result))
        {
            result = command.IsAvailable(entities, context);
            _availabilityCache[key] = result;
        }
        return result;
    }

    public ContextMenuEntry[] GetObjectContextCommands(CommandContext context, ReadOnlySpan<Guid> objIds)
    {
        var session = projectScope.Session;
        var entities = new RootEntity[objIds.Length];
        for (var i = 0; i < objIds.Length; i++)
        {
            if (session.GetObjFromGuid<RootEntity>(objIds[i]) is RootEntity entity)
            {
                entities[i] = entity;
            }
            else
            {
                // If any id no longer resolves to an object, no menu is offered at all rather than
                // one for only part of the selection.
                return [];
            }
        }
        // With an empty selection there is no first object whose type chain could be walked.
        if (entities.Length == 0)
        {
            return [];
        }
        var commands = new List<(ContextCommand Command, Availability Availability)>();
        // Types are walked from the top of the inheritance chain down, so base-type commands come
        // before those of more derived types; only the first object's chain is walked, and each
        // command must then fit every selected object.
        foreach (var type in session.ModelCollection.GetById<EntityDefinition>(entities[0].GetTypId()).GetInheritanceChain().Reverse())
        {
            if (_contextCommandsByTypId.TryGetValue(type.Id, out var list))
            {
                foreach (var contextCommand in list)
                {
                    if (entities.All(x => session.IsAssignableFrom(contextCommand.TypId, x.GetTypId())))
                    {
                        var availability = GetAvailability(session, contextCommand, entities, context);
                        if (availability.AvailabilityType != AvailabilityType.Hidden)
                        {
                            commands.Add((contextCommand, availability));
                        }
                    }
                }
            }
        }
        var result = new List<ContextMenuEntry>();
        Dictionary<string, (int Index, ContextMenuBuilder Builder)>? submenus = null;
        foreach (var (contextCommand, availability) in commands)
        {
            // Copied into a local so each entry's lambdas capture their own command rather than
            // the loop variable.
            var command = contextCommand;
            var entry = new ContextMenuEntry()
            {
                Title = command.Title(),
                Icon = command.Icon,
                Execute = () => Host.ClientData.Run(ActivityTitle(command.Title(), entities), () => command.Execute(entities, context), command.Icon),
                Group = command.Group,
                Order = command.Order,
                CommandKey = command.Key,
                Pins = context.Pins,
            };
            if (availability.AvailabilityType == AvailabilityType.Disabled)
            {
                entry.Disabled = true;
                entry.DisabledReason = availability.GreyedOutReason;
            }

            // A command that names a submenu hangs off it; one that doesn't is a top-level command.
            if (command.Parent is { } parentKey)
            {
                // The submenu map is created only when the first command with a Parent turns up,
                // so menus without submenus allocate nothing extra.
                submenus ??= [];
                if (!submenus.TryGetValue(parentKey, out var submenu))
                {
                    // The submenu reserves its slot in declaration order; its entry — title, group, children — is
                    // written once every command has been placed.
                    submenu = (result.Count, new());
                    submenus.Add(parentKey, submenu);
                    // A default placeholder holds the submenu's slot; it is always overwritten in
                    // the loop below, because every key in submenus got a slot here.
                    result.Add(default);
                }
                submenu.Builder.Add(entry);
            }
            else
            {
                result.Add(entry);
            }
        }
        foreach (var (key, (index, builder)) in submenus ?? [])
        {
            // The indexer cannot fail: the constructor rejects any context command whose Parent is
            // not a registered submenu.
            var submenu = _submenusByKey[key];
            result[index] = new ContextMenuEntry()
            {
                Title = submenu.Title(),
                Icon = submenu.Icon,
                Execute = () => { },
                Group = submenu.Group,
                Order = submenu.Order,
                Children = builder.Build(),
            };
        }
        return [.. result];
    }

    public ContextMenuEntry[] GetListContextCommands(CommandContext context, RootEntity owner, ReferenceField field)
    {
        var result = new List<ContextMenuEntry>();
        // Entries from the list command providers.
        foreach (var provider in _listCommandProviders)
        {
            // Provider entries come first in the result, ahead of the registered list commands.
            result.AddRange(provider.GetEntries(owner, field, context));
        }
        foreach (var (typId, list) in _listCommandsByTypId)
        {
            // Types the model doesn't know are skipped without error.
            if (owner.DbSession.ModelCollection.TryGetById<EntityDefinition>(typId, out var model))
            {
                // A list command applies when its type and the field's target type are related
                // either way, sub- or supertype.
                if (model.IsSubtypeOf(field.OtherEntity) ||
                    field.OtherEntity.IsSubtypeOf(model))
                {
                    foreach (var command in list)
                    {
                        var availability = command.IsAvailable(owner, field);
                        if (availability.AvailabilityType != AvailabilityType.Hidden)
                        {
                            result.Add(new()
                            {
                                Title = command.Title(),
                                Icon = command.Icon,
                                Execute = () => Host.ClientData.Run(command.Title(), () => command.Execute(owner, field, context), command.Icon),
                                Group = command.Group,
                                Order = command.Order,
                                CommandKey = command.Key,
                                Disabled = availability.AvailabilityType == AvailabilityType.Disabled,
                                DisabledReason = availability.GreyedOutReason,
                            });
                        }
                    }
                }
            }
        }
        return result.ToArray();
    }

    /// <summary>One cached availability is good for one database version: any change to the session drops them all.</summary>
    private readonly record struct AvailabilityKey(string CommandKey, Guid ObjId, ReferenceList? InList);
}
