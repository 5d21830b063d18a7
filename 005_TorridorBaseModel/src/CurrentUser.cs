using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;

namespace Torridor.BaseModel;

/// <summary>
/// The session's signed-in user.
/// </summary>
public static class CurrentUser
{
    /// <summary>The user object of the session.</summary>
    public static User GetCurrentUser(this DbSession session) =>
        new() { DbSession = session, ObjId = session.CurrentUserId };
}
