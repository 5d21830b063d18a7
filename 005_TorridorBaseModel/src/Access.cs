/*
 * Answers three access questions for a session: what access the user has to an object, whether
 * they may create a type, and whether they may run a command. On a client replica the answer comes
 * from what the server reported; otherwise an AccessEvaluator is built over committed data.
 * Rebuild compiles every object, create, field and action rule into tables keyed by rule id. It
 * gathers their predicate bodies into one list that PathLangBinder binds into a single program,
 * and rules point into that program by index. The compiled rules are cached per DbEnvironment, and
 * each rule that can grant nothing is logged once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.PathLayer;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Predicates;
using Torridor.Diagnostics;
using static Torridor.Diagnostics.LogFlags;

namespace Torridor.BaseModel
{
  // The access-rules model: each user's role(s) decide what the user may do. A client replica
  // does not evaluate the rules; it answers from what the server reported.
  public static class Access
  {
    /// <summary>
    /// ConditionalWeakTable does not keep an environment alive, so an environment's cached rules
    /// can be dropped once nothing else references the environment.
    /// </summary>
    internal static readonly ConditionalWeakTable<DbEnvironment, AccessRules> Cache = new();


    public static ObjAccess GetAccess(this DbSession session, Guid objId)
    {
      // A replica answers from the server's report and never builds an evaluator.
      if (session.DbEnvironment.IsClientReplica)
        return session.ReportedAccess(objId);

      AccessEvaluator evaluator = AccessOf(session, session.CurrentUserId);
      return evaluator.Of(objId);
    }

    public static ObjAccess GetAccess(this DbSession session, Guid objId, User user)
    {
      // Unlike the overload without a user, this one has no replica branch and always builds an
      // evaluator for the given user's id.
      AccessEvaluator evaluator = AccessOf(session, user.ObjId);
      return evaluator.Of(objId);
    }


    public static bool CanCreate(this DbSession session, Guid typId)
    {
      if (session.DbEnvironment.IsClientReplica)
        return session.ReportedCanCreate(typId);

      AccessEvaluator evaluator = AccessOf(session, session.CurrentUserId);
      return evaluator.CanCreate(typId);
    }

    public static bool CanCreate(this DbSession session, Guid typId, User user)
    {
      AccessEvaluator evaluator = AccessOf(session, user.ObjId);
      return evaluator.CanCreate(typId);
    }


    public static bool CanRun(this DbSession session, CommandDeclaration command, Guid objId = default)
    {
      if (session.DbEnvironment.IsClientReplica)
      {
        // A bound command is judged per object, but a replica only holds per-key answers, so it
        // throws rather than silently ignore objId.
        if (command.IsBound)
          throw new NotSupportedException("A client replica is not told which commands it may " +
                                          "run on an object; that comes with plugin commands, " +
                                          "keyed by command key.");

        return session.ReportedCanRun(command.Key);
      }

      AccessEvaluator evaluator = AccessOf(session, session.CurrentUserId);
      return evaluator.CanRun(command.Key, objId);
    }


    // The evaluator built from committed data.
    public static AccessEvaluator AccessOf(this DbSession committed, Guid userId)
    {
      return new AccessEvaluator(committed, userId);
    }

    internal static AccessRules CachedRules(DbSession committed)
    {
      // Reuse needs the same model collection and a session no older than the build point. With
      // BuiltAt 40, a session committed through 42 reuses the rules, while one at 38 or a changed
      // model triggers a rebuild.
      if (Cache.TryGetValue(committed.DbEnvironment, out AccessRules cached) &&
          cached.Program.Model == committed.ModelCollection &&
          committed.CommittedThrough >= cached.BuiltAt)
        return cached;

      return Rebuild(committed);
    }


    // Map the access-rules entities' levels to the data layer's access types.
    internal static AccessLevel ToAccessLevel(RoleObjectRulesLink.LevelEnum level)
    {
      if (level == RoleObjectRulesLink.LevelEnum.Full)
        return AccessLevel.Full;

      if (level == RoleObjectRulesLink.LevelEnum.Edit)
        return AccessLevel.Edit;

      if (level == RoleObjectRulesLink.LevelEnum.Read)
        return AccessLevel.Read;

      // Any level not matched above, including values added later to the enum, maps to None.
      return AccessLevel.None;
    }

    internal static FieldAccess ToFieldAccess(RoleFieldRulesLink.LevelEnum level)
    {
      if (level == RoleFieldRulesLink.LevelEnum.Edit)
        return FieldAccess.Edit;

      if (level == RoleFieldRulesLink.LevelEnum.Read)
        return FieldAccess.Read;

      // As with object levels, an unmatched field level yields no access.
      return FieldAccess.None;
    }


    internal static AccessRules Rebuild(DbSession session)
    {
      var model = session.ModelCollection;
      Dictionary<Guid, CompiledObjectRule> objectRules = [];
      Dictionary<Guid, CompiledCreateRule> createRules = [];
      Dictionary<Guid, CompiledFieldRule> fieldRules = [];
      Dictionary<Guid, CompiledActionRule> actionRules = [];

      // One clause body per rule, in discovery order; the indexes are positions in it.
      var bodies = new List<(EntityDefinition, string)>();
      // Messages for rules that can grant nothing; they are logged after binding, with duplicates
      // suppressed.
      var broken = new List<string>();

      foreach (var objectRule in session.Search<ObjectRule>())
      {
        var (target, problem) = RuleBinding.Target(model, objectRule.TargetType);
        Problem(objectRule.ObjId, problem);
        objectRules.Add(objectRule.ObjId,
          new CompiledObjectRule(target is null ? -1 : AddClause(target, objectRule.Predicate)));
      }

      foreach (var createRule in session.Search<CreateRule>())
      {
        var (target, problem) = RuleBinding.Target(model, createRule.TargetType);
        Problem(createRule.ObjId, problem);
        // Create rules carry only their resolved target, which may be null, and add no clause.
        createRules.Add(createRule.ObjId, new CompiledCreateRule(target));
      }

      foreach (var fieldRule in session.Search<FieldRule>())
      {
        var (target, targetProblem) = RuleBinding.Target(model, fieldRule.TargetType);
        var (fieldIds, fieldProblem) = target is null ?
          ([], (string?)null) : RuleBinding.ControlledFields(model, target, fieldRule.Field);
        Problem(fieldRule.ObjId, targetProblem ?? fieldProblem);
        fieldRules.Add(fieldRule.ObjId,
          new CompiledFieldRule(fieldIds,
                                fieldIds.Length == 0 ? -1 : AddClause(target!, fieldRule.Predicate)));
      }

      foreach (var actionRule in session.Search<ActionRule>())
      {
        actionRules.Add(actionRule.ObjId, BuildActionRule(actionRule.ObjId, actionRule.Command,
                                                         actionRule.Predicate));
      }

      // All clauses are bound in one pass, so a predicate index is only meaningful against this
      // program.
      var program = PathLangBinder.Bind(model, bodies);

      // Create rules are absent here because they have no predicate; index -1 is skipped below.
      foreach (var (ruleId, predicateIndex) in
               objectRules.Select(x => (x.Key, x.Value.PredicateIndex))
                 .Concat(fieldRules.Select(x => (x.Key, x.Value.PredicateIndex)))
                 .Concat(actionRules.Select(x => (x.Key, x.Value.PredicateIndex))))
      {
        if (predicateIndex >= 0 && !program.Predicates[predicateIndex].IsRunnable)
          broken.Add($"Access rule {ruleId} grants nothing: " +
                     $"{RuleBinding.Diagnostics(program.Predicates[predicateIndex])}");
      }

      // A problem is logged once; problems already reported by the previous rules set are not
      // logged again.
      HashSet<string> reported;
      if (Cache.TryGetValue(session.DbEnvironment, out AccessRules previous))
      {
        // The previous set is copied, not shared, so adding messages never alters the rules object
        // already cached.
        HashSet<string> carry = [];
        foreach (var message in previous.Reported)
        {
          carry.Add(message);
        }

        reported = carry;
      }
      else
      {
        reported = [];
      }

      foreach (var message in broken)
      {
        // Add returns false for a message already present, whether carried over or repeated within
        // this build, so each message is logged at most once.
        if (reported.Add(message))
          Logging.Log(Error, message);
      }

      var result = new AccessRules
                   {
                     Program = program,
                     BuiltAt = session.CommittedThrough,
                     ObjectRules = objectRules,
                     CreateRules = createRules,
                     FieldRules = fieldRules,
                     ActionRules = actionRules,
                     Reported = reported
                   };
      // Another thread may have cached newer rules for the same model while these were being
      // built; never overwrite them with older ones.
      lock (Cache)
      {
        // This stores the result when there is no entry, the model differs, or the result is at
        // least as new. If another thread stored rules built at 50 and these were built at 45 on
        // the same model, the cache keeps the newer ones, but this caller still gets its own
        // result.
        if (!Cache.TryGetValue(session.DbEnvironment, out AccessRules current) ||
            current.Program.Model != model || result.BuiltAt >= current.BuiltAt)
          Cache.AddOrUpdate(session.DbEnvironment, result);
      }
      return result;


      int AddClause(EntityDefinition target, string predicate)
      {
        bodies.Add((target, RuleBinding.PredicateBody(predicate)));
        // The index is the clause's position in bodies: the first clause added is 0.
        return bodies.Count - 1;
      }


      CompiledActionRule BuildActionRule(Guid ruleId, string command, string predicate)
      {
        // "*" stands for every command and is kept as a null name.
        string? name = command == "*" ? null : command;
        // This check runs after the wildcard test, so an empty command still has the name "" at
        // this point.
        if (command.Length == 0)
        {
          broken.Add($"Access rule {ruleId} grants nothing: it names no command");
          return new CompiledActionRule(name, false, -1);
        }

        // A wildcard skips the declaration check because it names no single command.
        if (name is not null && !model.Commands.ContainsKey(name))
        {
          broken.Add($"Access rule {ruleId} grants nothing: its command '{name}' is not " +
                     "declared in this project");
          return new CompiledActionRule(name, false, -1);
        }

        // A blank predicate leaves the rule usable with index -1, so no clause is bound for it.
        if (string.IsNullOrWhiteSpace(predicate))
          return new CompiledActionRule(name, true, -1);

        var target = FieldTypes.CommandRefField.InputType(model, command);
        // A null input type means the command runs without an object, so there is nothing for a
        // predicate to test.
        if (target is null)
        {
          broken.Add($"Access rule {ruleId} grants nothing: its command '{name}' runs without " +
                     "an object, so it takes no predicate");
          return new CompiledActionRule(name, false, -1);
        }

        return new CompiledActionRule(name, true, AddClause(target, predicate));
      }


      void Problem(Guid ruleId, string? problem)
      {
        // A null problem means the binding succeeded, so nothing is recorded.
        if (problem is not null)
          broken.Add($"Access rule {ruleId} grants nothing: {problem}");
      }
    }


    internal static void RequireServerSnapshot(DbSession session)
    {
      // The replica check comes first, so a replica session fails with NotSupportedException even
      // when it is read-only.
      if (session.DbEnvironment.IsClientReplica)
        throw new NotSupportedException("A client replica holds only part of the data, so it " +
                                        "cannot evaluate access rules; it knows only the " +
                                        "current user's access to the objects the server " +
                                        "reported on, through GetAccess(objId).");

      if (!session.IsReadOnly)
        throw new InvalidOperationException("Access is judged on committed data only: pass a " +
                                            "read-only session, not one that can hold changes.");
    }
  }
}
