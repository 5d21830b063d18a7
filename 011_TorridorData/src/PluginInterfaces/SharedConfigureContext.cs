using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Guest;
using Torridor.Data.Localization;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Given to <see cref="ISharedPlugin.Configure" />. Collects what the plugin contributes: field types, widgets, routes, settings, commands, entity hooks,
/// test-data generators and RPC services. The collected declarations are internal to core.
/// </summary>
public sealed class SharedConfigureContext
{
   internal List<FieldTypeDefinition> FieldTypes { get; } = [];
   internal List<WidgetDeclaration> Widgets { get; } = [];
   internal List<RouteDeclaration> Routes { get; } = [];
   internal List<SettingDeclaration> Settings { get; } = [];
   internal List<CommandDeclaration> Commands { get; } = [];

   /// <summary>The handlers behind the host-visible <see cref="CommandDeclaration" />s — a request runs the one whose key it carries.</summary>
   internal List<CommandHandler> CommandHandlers { get; } = [];

   /// <summary>The save actions registered through <see cref="RegisterSaveAction{T}(ISaveAction{T})" />.</summary>
   internal List<EntityHook<Action<DbSession, Guid, bool>>> SaveActions { get; } = [];

   /// <summary>The delete actions registered through <see cref="RegisterDeleteAction{T}(IDeleteAction{T})" />.</summary>
   internal List<EntityHook<Func<DbSession, Guid, Text?>>> DeleteActions { get; } = [];

   /// <summary>The validators registered through <see cref="RegisterValidator{T}(IValidator{T})" />.</summary>
   internal List<EntityHook<Action<DbSession, Guid, List<ValidationMessage>>>> Validators { get; } = [];

   /// <summary>
   /// Generators run in the order they were registered. Registering the same generator twice adds
   /// two entries.
   /// </summary>
   internal List<ITestDataGenerator> TestDataGenerators { get; } = [];

   /// <summary>The RPC object for each service type a plugin registered a provider for — <see cref="RegisterRpc{T}" />.</summary>
   internal Dictionary<Type, Func<RpcContext, object>> RpcServices { get; } = [];

   /// <summary>The dispatchers registered through <see cref="RegisterRpcDispatcher" />.</summary>
   internal List<IPluginRpcDispatcher> RpcDispatchers { get; } = [];

   /// <summary>Problems collected during configuration, including types that could not be loaded.</summary>
   internal List<string> Problems { get; } = [];

   /// <summary>
   /// The constructor is internal, so contexts are created only by Configure.
   /// </summary>
   internal SharedConfigureContext() { }

   /// <summary>Register a field type.</summary>
   public void RegisterFieldType(FieldTypeDefinition fieldType) => FieldTypes.Add(fieldType);

   /// <summary>Register a widget.</summary>
   public void RegisterWidget(WidgetDeclaration widget) => Widgets.Add(widget);

   /// <summary>
   /// Register a navigable request path — a view a peer can reach, not the code that renders it. <typeparamref name="T" /> is the typed request record whose
   /// template the route declares.
   /// </summary>
   /// <param name="key">
   /// The stable name peers reference the route by — <see cref="RouteDeclaration.Key" />.
   /// </param>
   /// <param name="description">A short admin-facing description of the request.</param>
   /// <param name="isPrimary">Whether the route is its object's primary page, which a tab showing the object under any
   /// route already shows — <see cref="RouteDeclaration.AnyView" />.</param>
   public void RegisterRoute<T>(string key, string description, bool isPrimary = false) where T : IRoute
   {
      // The template is taken from the request record type, so the route's shape follows T and is
      // never passed in as a separate string.
      Routes.Add(new RouteDeclaration {
         Key = key,
         Template = RouteRecord.Of(typeof(T)).Template,
         Description = description,
         AnyView = isPrimary
      });
   }

   /// <summary>Register a setting — the plugin end's half of the contract the admin UI writes to.</summary>
   public void RegisterSetting<T>(SettingKey<T> setting) where T : class => Settings.Add(setting.Declaration());

   /// <summary>Register a command — the plugin end's half of the contract guests act on.</summary>
   public void RegisterCommand(CommandDeclaration command) => Commands.Add(command);

   /// <summary>Register the handler behind a command <see cref="CommandDeclaration" /> declares under the same key.</summary>
   public void RegisterCommandHandler(string key, Func<RpcContext, ICommandHandler> create) =>
      CommandHandlers.Add(new CommandHandler(key, Guid.Empty, (context, objIds) => create(context).Unavailable(objIds),
         (context, objId, _, _) =>
         {
            // The handler is created once per call and that same instance serves both the
            // availability check and the run.
            var handler = create(context);
            // The availability check gets a one-element array, so RunIfAvailable only has to read
            // element zero; Run is never called when that element holds a reason.
            return RunIfAvailable(handler.Unavailable([objId]), () => handler.Run(objId));
         }));

   /// <summary>
   /// Register the handler behind a command <see cref="CommandDeclaration" /> declares under the same key — the one whose input the command carries. The handler
   /// is created from the RPC context on each call.
   /// </summary>
   public void RegisterCommandHandler<TInput>(string key, Func<RpcContext, ICommandHandler<TInput>> create)
      where TInput : struct, ITransactionObject =>
      CommandHandlers.Add(new CommandHandler(key, typeof(TInput).GUID, (context, objIds) => create(context).Unavailable(objIds),
         (context, objId, input, inputId) =>
         {
            // A fresh handler comes from the RPC context on every call, which means no state
            // carries over from one request to the next.
            var handler = create(context);
            // The input arrives as a session and id and is rebound into TInput here, so the
            // handler receives a typed transaction object instead of raw ids.
            return RunIfAvailable(handler.Unavailable([objId]), () => handler.Run(objId, Entity<TInput>(input, inputId)));
         }));

   /// <summary>Run the command unless the handler reports it unavailable, in which case the reason is returned instead.</summary>
   private static GuestCommandResult RunIfAvailable(string[] unavailable, Func<CommandResult> run) =>
      unavailable[0] is null ? new GuestCommandResult { Result = run() } : new GuestCommandResult { Unavailable = unavailable[0] };

   /// <summary>Register a test-data generator.</summary>
   public void RegisterTestDataGenerator(ITestDataGenerator generator) => TestDataGenerators.Add(generator);

   /// <summary>
   /// Register the RPC object a service type names. The factory receives the <see cref="RpcContext" /> of each call.
   /// Re-registering a type replaces the earlier factory.
   /// </summary>
   public void RegisterRpc<T>(Func<RpcContext, T> create) where T : class => RpcServices[typeof(T)] = create;

   /// <summary>
   /// Register the generated dispatcher for the service types a provider assembly declares.
   /// </summary>
   [EditorBrowsable(EditorBrowsableState.Never)]
   public void RegisterRpcDispatcher(IPluginRpcDispatcher dispatcher) => RpcDispatchers.Add(dispatcher);

   /// <summary>Apply every <see cref="ISharedPlugin" /> in an assembly to this context.</summary>
   internal static SharedConfigureContext Configure(Assembly assembly)
   {
      // Every call to Configure builds a fresh context, so registrations from separate assemblies
      // never share lists.
      var context = new SharedConfigureContext();
      foreach (var type in LoadableTypes(assembly, context.Problems)) {
         // Abstract types and types that don't implement ISharedPlugin are skipped. A non-abstract
         // plugin with no public parameterless constructor throws inside the try below and ends up
         // as a problem.
         if (type.IsAbstract || !typeof(ISharedPlugin).IsAssignableFrom(type)) {
            continue;
         }

         // Plugins are isolated from each other: when Configure throws, a problem is recorded and
         // the loop moves on, and anything that plugin registered before it threw stays in the
         // lists.
         try {
            ((ISharedPlugin)Activator.CreateInstance(type)!).Configure(context);
         }
         catch (Exception ex) {
            // Only the type name and the exception message are recorded. The stack trace is not
            // kept.
            context.Problems.Add($"'{type.FullName}.Configure' failed: {ex.Message}");
         }
      }

      // The context is returned even when there are problems, because configuration failures are
      // collected and never thrown.
      return context;
   }

   /// <summary>The transaction object behind a command's input, rebound to the session and id the peer sent.</summary>
   private static T Entity<T>(DbSession session, Guid objId) where T : struct, ITransactionObject =>
      new() { DbSession = session, ObjId = objId };

   /// <summary>The types an assembly declares that can be loaded, tolerating per-type load failures.</summary>
   private static Type[] LoadableTypes(Assembly assembly, List<string> problems)
   {
      try {
         // Only ReflectionTypeLoadException is caught. Other exceptions from GetTypes propagate to
         // the caller.
         return assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException ex) {
         // A single problem is recorded for the whole assembly, not one per type that failed.
         problems.Add($"Some types in '{assembly.GetName().Name}' could not be loaded: {ex.Message}");
         // Types that failed to load appear as null entries in ex.Types, so they are filtered out
         // and the loadable types are still configured.
         return ex.Types.Where(x => x is not null).ToArray()!;
      }
   }

   /// <summary>Register the action that runs on a save of the plugin's entity.</summary>
   public void RegisterSaveAction<T>(ISaveAction<T> action) where T : struct, ITransactionObject =>
      SaveActions.Add(new EntityHook<Action<DbSession, Guid, bool>>(T.TypId, typeof(T).Name,
         (session, objId, isNew) => action.OnSave(Entity<T>(session, objId), new SaveContext(session, objId, isNew))));

   /// <summary>Register the action that decides whether a deletion of the plugin's entity is allowed.</summary>
   public void RegisterDeleteAction<T>(IDeleteAction<T> action) where T : struct, ITransactionObject =>
      DeleteActions.Add(new EntityHook<Func<DbSession, Guid, Text?>>(T.TypId, typeof(T).Name,
         (session, objId) => action.OnDelete(Entity<T>(session, objId), new DeleteContext(session, objId))));

   /// <summary>Register the validator that scans the plugin's entity.</summary>
   public void RegisterValidator<T>(IValidator<T> validator) where T : struct, ITransactionObject =>
      Validators.Add(new EntityHook<Action<DbSession, Guid, List<ValidationMessage>>>(T.TypId, typeof(T).Name,
         (session, objId, into) => validator.Validate(Entity<T>(session, objId), new ValidationContext(session, objId, into))));
}
