/*
 * Builds base-model database environments and seeds each new one with a service user, roles,
 * access rules and a project root. CreateDatabase and CreateEmptyClientDb both pass a setup from
 * Setup to DbEnvironment. The environment later calls CreateSeedData through the setup's callback.
 * Seeding runs in a single session in a fixed order: the service user, then roles, then the rules
 * linked to those roles, then the optional meta rules that narrow Everyone's access, then the
 * project root, and finally one commit. Most helpers look up a fixed id and create only what is
 * absent, so they can be rerun. Grant and CreateMetaRules instead create new objects on every
 * call.
 */
namespace Torridor.Core;

using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

internal static class BaseModelDatabase
{
    public static DbEnvironment CreateDatabase(
        IReadOnlyList<string>   modelFilePaths,
        string                  dbName,
        string                  dumpFile = "",
        bool                    inMemory = false,
        bool                    overrideExisting = true,
        ModelCollection?        modelCollection = null,
        IModelCodeResolver?     fieldTypeResolver = null,
        string                  activeModelKey = "LocalModel",
        long                    mapSize = 1024 * 1024 * 1024,
        bool                    meta = false,
        IBlobStore?             blobs = null)
    {
        // Forwards every argument to DbEnvironment.CreateDatabase, prefixed by the shared setup.
        // The default mapSize is 1024 * 1024 * 1024 bytes, which is 1 GiB.
        return DbEnvironment.CreateDatabase(
            Setup(modelFilePaths, meta, blobs), dbName, dumpFile, inMemory,
            overrideExisting, modelCollection, fieldTypeResolver,
            activeModelKey, mapSize);
    }

    public static DbEnvironment CreateEmptyClientDb(
        ModelCollection?        modelCollection = null,
        IModelCodeResolver?     fieldTypeResolver = null)
    {
        // An empty client database gets no model files, meta off and no blob store, but the same
        // seed callback and migrations that CreateDatabase uses.
        return DbEnvironment.CreateEmptyClientDb(
            Setup([], false, null), modelCollection, fieldTypeResolver);
    }

    private static DbEnvironmentSetup Setup(
        IReadOnlyList<string>   modelFilePaths,
        bool                    meta,
        IBlobStore?             blobs)
    {
        // The seed callback reads Meta from env.Setup when the environment invokes it, not from
        // the meta argument captured here.
        return new DbEnvironmentSetup
        {
            ModelFilePaths = modelFilePaths,
            FieldTypeAssembly = BaseModelPlugin.ModelAssembly,
            CreateSeedData = env => CreateSeedData(env, env.Setup.Meta),
            FirstDataVersion = 27,
            DataMigrations = DataMigrations.All,
            Blobs = blobs,
            Meta  = meta,
        };
    }

    /// <summary>
    /// Creates everything through one session and commits once at the end. Returns the generated id
    /// of the service user, which is created without a fixed id.
    /// </summary>
    private static Guid CreateSeedData(DbEnvironment env, bool meta)
    {
        using var session = new DbSession(env);
        var serviceGuid = session.CreateObj(User.TypId);
        var service = session.GetObjFromGuid<User>(serviceGuid)!.Value;
        var now = DateTime.UtcNow;
        service.Name      = "ServiceUser";
        // The service user stamps itself because no other user exists yet to be its creator. It is
        // then passed as createdBy to every object seeded below.
        service.CreatedBy = service;
        service.UpdatedBy = service;
        service.UpdatedAt = now;
        service.CreatedAt = now;

        // Roles must come first, because the rule helpers fetch Everyone and Owner with
        // GetObjFromGuid(...)!.Value. Meta rules must follow the built-in rules, because they
        // remove AllObjects and CreateAll from Everyone.
        CreateBuiltInRoles(session, service);
        CreateBuiltInRules(session, service);
        if (meta)
        {
            CreateMetaRules(session, service);
        }
        CreateProjectRoot(session, service);

        var roles = service.Roles;
        // The service user joins only Everyone here. It is not given Owner.
        roles.Add(session.GetObjFromGuid<Role>(BuiltInRoles.Everyone)!.Value);

        // Nothing seeded above is committed until this point.
        session.Commit();

        return serviceGuid;
    }

    public static User CreateUser(DbSession session, Guid id)
    {
        // Uses the caller's id and gives the user the Everyone role, which must already exist.
        // Unlike seeding, it sets no creation fields and does not commit, leaving both to the
        // caller's session.
        var newUserGuid = session.CreateObj(User.TypId, id);
        var newUser = session.GetObjFromGuid<User>(newUserGuid)!.Value;
        var everyone = newUser.Roles;
        everyone.Add(session.GetObjFromGuid<Role>(BuiltInRoles.Everyone)!.Value);
        return newUser;
    }

    /// <summary>
    /// Seeds the fixed infrastructure roles (<see cref="BuiltInRoles"/>).
    /// Idempotent: skips any role whose id already holds an object.
    /// </summary>
    public static void CreateBuiltInRoles(DbSession session, User createdBy)
    {
        CreateRole(session, createdBy, BuiltInRoles.Everyone, "Everyone");
        CreateRole(session, createdBy, BuiltInRoles.Owner, "Owner");
    }

    /// <summary>
    /// Seeds the fixed infrastructure rules and attributes them to the
    /// built-in roles. Idempotent: skips any subject that already holds
    /// an object.
    /// </summary>
    public static void CreateBuiltInRules(DbSession session, User createdBy)
    {
        // A failed lookup means absent, so a missing object is always recreated at the same fixed id.
        if (!session.TryGetObjFromGuid<ObjectRule>(BuiltInRules.AllObjects,
                out var allObjects))
        {
            allObjects = session.GetObjFromGuid<ObjectRule>(session.CreateObj(
                ObjectRule.TypId, BuiltInRules.AllObjects))!.Value;
            allObjects.Name       = "All objects";
            // The target type is stored as the string form of the RootEntity type id. No predicate
            // is set.
            allObjects.TargetType = RootEntity.TypId.ToString();
            Stamp(allObjects, createdBy);
        }

        if (!session.TryGetObjFromGuid<CreateRule>(BuiltInRules.CreateAll,
                out var createAll))
        {
            createAll = session.GetObjFromGuid<CreateRule>(session.CreateObj(
                CreateRule.TypId, BuiltInRules.CreateAll))!.Value;
            createAll.Name       = "Create";
            createAll.TargetType = RootEntity.TypId.ToString();
            Stamp(createAll, createdBy);
        }

        // The everyday infrastructure roles always read and create
        // everything. Attributed at Full level.
        foreach (var roleId in new[] { BuiltInRoles.Owner, BuiltInRoles.Everyone })
        {
            var role = session.GetObjFromGuid<Role>(roleId)!.Value;
            // Level is set only when the link is new, so a level changed later on an existing link
            // survives a rerun. Create rules are linked without any level.
            if (!role.ObjectRules.Contains(allObjects))
            {
                role.ObjectRules.Add(allObjects);
                var linkRule = role.ObjectRulesLink(allObjects)!;
                linkRule.Level = RoleObjectRulesLink.LevelEnum.Full;
            }
            if (!role.CreateRules.Contains(createAll))
            {
                role.CreateRules.Add(createAll);
            }
        }

        // These helpers also fetch Owner and Everyone, so CreateBuiltInRoles must already have run
        // in this session.
        CreateFavoriteRules(session, createdBy);
        CreateBuiltInFieldRules(session, createdBy);
        CreateBuiltInActionRules(session, createdBy);
    }

    /// <summary>
    /// Seeds the built-in action rules (per-command grants) shipped
    /// generically by the platform. The management commands always
    /// exist; the directory-only ones exist only in :meta. Idempotent.
    /// </summary>
    internal static void CreateBuiltInActionRules(DbSession session, User createdBy)
    {
        // The wildcard command "*" goes to both infrastructure roles. Each named command below
        // reaches only the roles listed with it.
        GrantAction(session, createdBy, BuiltInRules.AllCommands, "All commands", "*",
            [BuiltInRoles.Owner, BuiltInRoles.Everyone]);

        GrantAction(session, createdBy, BuiltInRules.EditModel,
            BaseModelCommands.EditModel.Name, BaseModelCommands.EditModel.Key,
            [BuiltInRoles.Owner]);
        GrantAction(session, createdBy, BuiltInRules.ManageMembers,
            BaseModelCommands.ManageMembers.Name, BaseModelCommands.ManageMembers.Key,
            [BuiltInRoles.Owner]);
        GrantAction(session, createdBy, BuiltInRules.ManageAccess,
            BaseModelCommands.ManageAccess.Name, BaseModelCommands.ManageAccess.Key,
            [BuiltInRoles.Owner]);
        GrantAction(session, createdBy, BuiltInRules.DownloadBackup,
            BaseModelCommands.DownloadBackup.Name, BaseModelCommands.DownloadBackup.Key,
            [BuiltInRoles.Owner]);
        GrantAction(session, createdBy, BuiltInRules.ViewHistory,
            BaseModelCommands.ViewHistory.Name, BaseModelCommands.ViewHistory.Key,
            [BuiltInRoles.Owner, BuiltInRoles.Everyone]);

        // Meta is read from the session's environment setup, so a non-meta database stops here
        // after the six shared grants.
        if (!session.DbEnvironment.Setup.Meta)
        {
            return;
        }

        // Directory-only commands.
        GrantAction(session, createdBy, BuiltInRules.CreateUsers,
            "Create users", "Directory::CreateUsers",
            [BuiltInRoles.Owner]);
        GrantAction(session, createdBy, BuiltInRules.ManageUsers,
            "Manage users", "Directory::ManageUsers",
            [BuiltInRoles.Owner]);
        GrantAction(session, createdBy, BuiltInRules.CreateProjects,
            "Create projects", "Directory::CreateProjects",
            [BuiltInRoles.Owner, BuiltInRoles.Everyone]);
    }

    private static void GrantAction(
        DbSession               session,
        User                    createdBy,
        Guid                    id,
        string                  name,
        string                  command,
        ReadOnlySpan<Guid>      roles)
    {
        // A rule that already exists keeps its stored name and command; only missing role links
        // are added. For example, rerunning with a different name for AllCommands leaves that rule
        // unchanged.
        if (!session.TryGetObjFromGuid<ActionRule>(id, out var rule))
        {
            rule = session.GetObjFromGuid<ActionRule>(
                session.CreateObj(ActionRule.TypId, id))!.Value;
            rule.Name    = name;
            rule.Command = command;
            Stamp(rule, createdBy);
        }
        foreach (var roleId in roles)
        {
            var role = session.GetObjFromGuid<Role>(roleId)!.Value;
            if (!role.ActionRules.Contains(rule))
            {
                role.ActionRules.Add(rule);
            }
        }
    }

    /// <summary>
    /// Seeds the built-in field rules shipped generically by the platform
    /// rather than by any plugin:
    ///
    /// - Owner may edit every field. Predicate-less.
    /// - Everyone reads and writes their own <see cref="User.Settings"/>.
    /// </summary>
    internal static void CreateBuiltInFieldRules(DbSession session, User createdBy)
    {
        // A null field and an empty predicate leave Field and Predicate unset, giving Owner an
        // Edit grant over the RootEntity type as a whole.
        GrantField(session, createdBy, BuiltInRules.AllFields,
            BuiltInRoles.Owner, "All objects",
            RootEntity.TypId, field: null, predicate: "");

        // The predicate restricts the Settings field grant to the User object that is the current
        // user.
        GrantField(session, createdBy, BuiltInRules.OwnSettings,
            BuiltInRoles.Everyone, "Own user",
            User.TypId, User.Fields.Settings, "this[$.CurrentUser=true]");
    }

    private static void GrantField(
        DbSession                   session,
        User                        createdBy,
        Guid                        id,
        Guid                        roleId,
        string                      name,
        Guid                        targetType,
        Guid?                       field,
        string                      predicate)
    {
        if (!session.TryGetObjFromGuid<FieldRule>(id, out var rule))
        {
            rule = session.GetObjFromGuid<FieldRule>(
                session.CreateObj(FieldRule.TypId, id))!.Value;
            rule.Name = name;
            rule.TargetType = targetType.ToString();
            // Field is written only when given, as the Guid's string form. An empty predicate
            // leaves Predicate unwritten rather than storing an empty string.
            if (field is { } f)
            {
                rule.Field = f.ToString();
            }
            if (predicate.Length > 0)
            {
                rule.Predicate = predicate;
            }
            Stamp(rule, createdBy);
        }

        var role = session.GetObjFromGuid<Role>(roleId)!.Value;
        // Newly linked field rules get Edit level. A link that already exists keeps whatever level
        // it holds.
        if (!role.FieldRules.Contains(rule))
        {
            role.FieldRules.Add(rule);
            role.FieldRulesLink(rule)!.Level = RoleFieldRulesLink.LevelEnum.Edit;
        }
    }

    /// <summary>
    /// Seeds the per-instance <see cref="ProjectRoot"/> that the directory
    /// API creates and lists projects under. Idempotent.
    /// </summary>
    internal static void CreateProjectRoot(DbSession session, User createdBy)
    {
        // An existing root at the fixed id is enough; it is neither changed nor restamped.
        if (session.TryGetObjFromGuid<ProjectRoot>(BuiltInObjects.ProjectRoot,
            out var existing))
        {
            return;
        }

        var root = session.GetObjFromGuid<ProjectRoot>(
            session.CreateObj(ProjectRoot.TypId, BuiltInObjects.ProjectRoot))!.Value;
        Stamp(root, createdBy);
    }

    internal static void CreateFavoriteRules(DbSession session, User createdBy)
    {
        if (!session.TryGetObjFromGuid<ObjectRule>(BuiltInRules.OwnFavorites,
                out var own))
        {
            own = session.GetObjFromGuid<ObjectRule>(session.CreateObj(
                ObjectRule.TypId, BuiltInRules.OwnFavorites))!.Value;
            own.Name       = "Own favorites";
            own.TargetType = Favorite.TypId.ToString();
            // The predicate follows CreatedBy to the current user. The matching create rule below
            // has no predicate.
            own.Predicate  = "this->CreatedBy[$.CurrentUser=true]";
            Stamp(own, createdBy);
        }

        if (!session.TryGetObjFromGuid<CreateRule>(BuiltInRules.CreateFavorites,
                out var create))
        {
            create = session.GetObjFromGuid<CreateRule>(session.CreateObj(
                CreateRule.TypId, BuiltInRules.CreateFavorites))!.Value;
            create.Name       = "Create favorites";
            create.TargetType = Favorite.TypId.ToString();
            Stamp(create, createdBy);
        }

        // Everyone gets Full level on the own-favorites rule and the favorites create rule. Owner
        // gets neither here.
        var everyone = session.GetObjFromGuid<Role>(BuiltInRoles.Everyone)!.Value;
        if (!everyone.ObjectRules.Contains(own))
        {
            everyone.ObjectRules.Add(own);
            var linkRule = everyone.ObjectRulesLink(own)!;
            linkRule.Level = RoleObjectRulesLink.LevelEnum.Full;
        }
        if (!everyone.CreateRules.Contains(create))
        {
            everyone.CreateRules.Add(create);
        }
    }

    internal static void CreateMetaRules(DbSession session, User createdBy)
    {
        // Both definitions are looked up by key only for their ids, which become rule target types
        // below.
        var projectDef = session.ModelCollection.GetByKey<EntityDefinition>(
            "Directory::Project");
        var pluginListingDef = session.ModelCollection.GetByKey<EntityDefinition>(
            "Directory::PluginListing");

        var everyone = session.GetObjFromGuid<Role>(BuiltInRoles.Everyone)!.Value;

        // Read-model rules that supersede the baseline AllObjects grant for
        // Everyone; the baseline CreateAll is likewise replaced by a
        // narrower CreateRule for settings.
        CreateOwnAccountRule(session, createdBy);
        // Grant has no fixed id and no existence check, so every call to CreateMetaRules adds a
        // further set of these rules and links.
        Grant(session, createdBy, everyone, "People in your projects",
            User.TypId, "this->Projects->Members[$.CurrentUser=true]",
            RoleObjectRulesLink.LevelEnum.Read);
        Grant(session, createdBy, everyone, "Your projects",
            projectDef.Id, "this->Members[$.CurrentUser=true]",
            RoleObjectRulesLink.LevelEnum.Read);
        // The empty predicate leaves Predicate unset, so this Read grant covers every plugin
        // listing.
        Grant(session, createdBy, everyone, "Plugin listings",
            pluginListingDef.Id, "",
            RoleObjectRulesLink.LevelEnum.Read);
        Grant(session, createdBy, everyone, "Own settings",
            Setting.TypId, "this->User[$.CurrentUser=true]",
            RoleObjectRulesLink.LevelEnum.Full);

        // This create rule is created with a generated id and no lookup. Like Grant, it is added
        // again on each call.
        var createSettings = session.GetObjFromGuid<CreateRule>(session.CreateObj(
            CreateRule.TypId))!.Value;
        createSettings.Name       = "Create settings";
        createSettings.TargetType = Setting.TypId.ToString();
        Stamp(createSettings, createdBy);
        everyone.CreateRules.Add(createSettings);

        // Removal must come last. Both baseline rules must already exist here, because they are
        // fetched with !.Value. Only Everyone loses them; Owner keeps AllObjects and CreateAll.
        everyone.ObjectRules.Remove(session.GetObjFromGuid<ObjectRule>(
            BuiltInRules.AllObjects)!.Value);
        everyone.CreateRules.Remove(session.GetObjFromGuid<CreateRule>(
            BuiltInRules.CreateAll)!.Value);
    }

    internal static void CreateOwnAccountRule(DbSession session, User createdBy)
    {
        if (!session.TryGetObjFromGuid<ObjectRule>(BuiltInRules.OwnAccount,
            out var own))
        {
            own = session.GetObjFromGuid<ObjectRule>(session.CreateObj(
                ObjectRule.TypId, BuiltInRules.OwnAccount))!.Value;
            own.Name       = "Own account";
            own.TargetType = User.TypId.ToString();
            own.Predicate  = "this[$.CurrentUser=true]";
            Stamp(own, createdBy);
        }
        var everyone = session.GetObjFromGuid<Role>(BuiltInRoles.Everyone)!.Value;
        // Unlike the other link helpers, this one writes Level after the Contains check on every
        // call. An existing Own account link is therefore reset to Read as well.
        if (!everyone.ObjectRules.Contains(own))
        {
            everyone.ObjectRules.Add(own);
        }
        var link = everyone.ObjectRulesLink(own)!;
        link.Level = RoleObjectRulesLink.LevelEnum.Read;
    }

    private static void Grant(
        DbSession                   session,
        User                        createdBy,
        Role                        role,
        string                      name,
        Guid                        targetType,
        string                      predicate,
        RoleObjectRulesLink.LevelEnum level)
    {
        // Each call creates, stamps and links a brand-new ObjectRule, then sets the requested
        // level on its link.
        var rule = session.GetObjFromGuid<ObjectRule>(
            session.CreateObj(ObjectRule.TypId))!.Value;
        rule.Name       = name;
        rule.TargetType = targetType.ToString();
        // An empty predicate means no Predicate value is stored, as in GrantField.
        if (predicate.Length > 0)
        {
            rule.Predicate = predicate;
        }
        Stamp(rule, createdBy);

        role.ObjectRules.Add(rule);
        var linkRule = role.ObjectRulesLink(rule)!;
        linkRule.Level = level;
    }


    private static void CreateRole(DbSession session, User createdBy, Guid id, string name)
    {
        // A non-empty type id at this id counts as taken. An object of any type there blocks
        // creation, not only a Role.
        if (session.GetTypId(id) != Guid.Empty)
        {
            return;
        }
        // A role is created with its name and stamp only; rule links are added later by the rule
        // helpers.
        var role = session.GetObjFromGuid<Role>(session.CreateObj(Role.TypId, id))!.Value;
        role.Name = name;
        Stamp(role, createdBy);
    }

    internal static void Stamp(RootEntity obj, User createdBy)
    {
        // Reads DateTime.UtcNow once so that CreatedAt and UpdatedAt hold exactly the same
        // instant. The same user is stored as both creator and updater.
        var now = DateTime.UtcNow;
        obj.CreatedBy = createdBy;
        obj.UpdatedBy = createdBy;
        obj.CreatedAt = now;
        obj.UpdatedAt = now;
    }
}
