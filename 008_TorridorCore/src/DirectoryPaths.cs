/*
 * Holds relative request paths for authentication and project connection, plus the query parameter
 * and header names used with them.
 */
namespace Torridor.Core;

using System;

internal static class DirectoryPaths
{
    public const string Login = "auth/login";
    public const string Logout = "auth/logout";
    public const string RequestCode = "auth/code";
    public const string ResetPassword = "auth/reset";
    public const string ConnectTokenQueryParameter = "token";
    public const string VersionHeader = "Torridor-Version";


    /// <summary>
    /// The Guid is formatted with hyphens and no braces.
    /// </summary>
    public static string Connect(Guid projectId) => $"projects/{projectId}/connect";
}
