using System;
using System.Runtime.CompilerServices;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Data;

/// <summary>Helper methods for generated code, reduces generated code size.</summary>
public static class GeneratedCodeHelper
{
    /// <summary>Gets the display name of an object.</summary>
    /// <param name="dbSession">Is the database session.</param>
    /// <param name="objId">Is the object id.</param>
    /// <returns>The display name, or the instance placeholder when the entity has none.</returns>
    public static string GetDisplayName(DbSession dbSession, Guid objId)
    {
        var entityInfo = dbSession.Model.GetEntity(dbSession.GetTypId(objId));
        if (entityInfo.DisplayNameFieldId == null)
        {
            // The entity has no display field, so its key names it instead.
            return $"Instance of {entityInfo.Key}";
        }
        // The field value lives only in this scope's arena, so the display string has to be built
        // before the scope is disposed. The returned string does not depend on the arena.
        using var scope = dbSession.Arena.Scope();
        var fieldInfo = dbSession.Model.GetField(entityInfo.DisplayNameFieldId.Value);
        return fieldInfo.ToDisplayString(
            dbSession.GetFldValue(objId, entityInfo.DisplayNameFieldId.Value, scope.Arena));
    }

    /// <summary>Tests whether one type is the other or adds to it.</summary>
    /// <param name="dbSession">Is the database session.</param>
    /// <param name="baseTypId">Is the base type.</param>
    /// <param name="derivedTypId">Is the possible more derived type.</param>
    /// <returns>True when <paramref name="derivedTypId"/> is assignable to <paramref name="baseTypId"/>.</returns>
    public static bool IsAssignableFrom(DbSession dbSession, Guid baseTypId, Guid derivedTypId)
    {
        // The model takes the derived type first, the reverse of this method's parameter order.
        return dbSession.Model.IsAssignable(derivedTypId, baseTypId);
    }

    /// <summary>Creates an association value if stored.</summary>
    /// <typeparam name="T">TransactionObject</typeparam>
    /// <param name="dbSession">Is the database session.</param>
    /// <param name="objId">Is the object id.</param>
    /// <param name="fldId">Is the field id.</param>
    /// <returns>The associated object.</returns>
    public static T? GetNullableAssoc<T>(DbSession dbSession, Guid objId, Guid fldId) where T:struct, ITransactionObject
    {
        // A null result means no association is stored, which maps to a null struct rather than an
        // empty id.
        var id = dbSession.GetSingleAsoValue(objId, fldId);
        if (id == null)
        {
            return null;
        }
        T objT = new()
        {
            DbSession = dbSession, 
            ObjId = id.Value
        };

        return objT;
    }

    /// <summary>Creates an association value.</summary>
    /// <typeparam name="T">TransactionObject</typeparam>
    /// <param name="dbSession">Is the database session.</param>
    /// <param name="objId">Is the object id.</param>
    /// <param name="fldId">Is the field id.</param>
    /// <returns>The associated object, with an empty id when none is stored.</returns>
    public static T GetAssoc<T>(DbSession dbSession, Guid objId, Guid fldId) where T:struct, ITransactionObject
    {
        T objT = new()
        {
            DbSession = dbSession, 
            ObjId = dbSession.GetSingleAsoValue(objId, fldId) ?? Guid.Empty
        };
        return objT;
    }
    
    /// <summary>Sets a single association.</summary>
    /// <param name="dbSession">Us the dbSession.</param>
    /// <param name="objIdA">Is one side of the association.</param>
    /// <param name="fldIdA">Is one side of the association.</param>
    /// <param name="objIdB">Is the other side of the association.</param>
    /// <param name="fldIdB">Is the other side of the association.</param>
    public static void SetAssoc(DbSession dbSession, Guid objIdA, Guid fldIdA, Guid objIdB, Guid fldIdB)
    {
        // An empty id clears the association instead of linking to Guid.Empty.
        dbSession.SetSingleAso(objIdA, fldIdA, objIdB == Guid.Empty ? null : objIdB, fldIdB);
    }
}

/// <summary>
/// The helpers above as calls on a session, the other form the generated entities use them in
/// (<c>DbSession.GetAssoc&lt;User&gt;(...)</c>); a <c>using static</c> brings in only the plain form.
/// </summary>
public static class GeneratedCodeExtensions
{
    public static string GetDisplayName(this DbSession dbSession, Guid objId) => GeneratedCodeHelper.GetDisplayName(dbSession, objId);

    public static bool IsAssignableFrom(this DbSession dbSession, Guid baseTypId, Guid derivedTypId) =>
        GeneratedCodeHelper.IsAssignableFrom(dbSession, baseTypId, derivedTypId);

    public static T? GetNullableAssoc<T>(this DbSession dbSession, Guid objId, Guid fldId) where T : struct, ITransactionObject =>
        GeneratedCodeHelper.GetNullableAssoc<T>(dbSession, objId, fldId);

    public static T GetAssoc<T>(this DbSession dbSession, Guid objId, Guid fldId) where T : struct, ITransactionObject =>
        GeneratedCodeHelper.GetAssoc<T>(dbSession, objId, fldId);

    public static void SetAssoc(this DbSession dbSession, Guid objIdA, Guid fldIdA, Guid objIdB, Guid fldIdB) =>
        GeneratedCodeHelper.SetAssoc(dbSession, objIdA, fldIdA, objIdB, fldIdB);
}
