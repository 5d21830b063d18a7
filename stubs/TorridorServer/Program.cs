// A stand-in for the directory and project server, written from the client's calls: the HTTP side.
// Sign-in under auth/, file downloads under files/, and each project's WebSocket RPC connection at
// projects/{id}/connect (DirectoryPaths).
//
//   TorridorServer [settings.json] --urls http://127.0.0.1:PORT
using System.Text.Json;
using Torridor.BaseModel;
using Torridor.Core;
using Torridor.Rpc;

namespace TorridorServer;

internal static class Program
{
    public static async Task Main(string[] args)
    {
        await using var app = ServerApp.Build(args);
        await app.RunAsync();
    }
}

internal static class ServerApp
{
    /// <summary>
    /// The server for the arguments: a lone argument names the settings file (appsettings.json
    /// beside the program when there is none), the options go to ASP.NET Core. It binds only to the
    /// addresses --urls gives.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        string? settingsPath = null;
        var options = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("--", StringComparison.Ordinal)) settingsPath ??= args[i];
            else
            {
                options.Add(args[i]);
                if (!args[i].Contains('=') && i + 1 < args.Length) options.Add(args[++i]);
            }
        }
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = options.ToArray(), ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            throw new ArgumentException("Give the address to bind to: --urls http://127.0.0.1:PORT");
        settingsPath = Path.GetFullPath(settingsPath ?? Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
        var settings = JsonSerializer.Deserialize<ServerSettings>(File.ReadAllText(settingsPath),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
        // A relative data folder lies beside the settings file.
        settings.DataFolder = Path.Combine(Path.GetDirectoryName(settingsPath)!, settings.DataFolder);

        var app = builder.Build();
        var directory = new DirectoryServer(settings, app.Logger);
        app.Lifetime.ApplicationStopped.Register(directory.Dispose);
        app.UseWebSockets();
        var json = DirectoryJsonContext.Default;

        app.MapPost(DirectoryPaths.Login, async (HttpContext context) =>
            await context.Request.ReadFromJsonAsync(json.LoginRequest) is { } request &&
            directory.Accounts.Login(request.Email, request.Password) is var (token, accountId)
                ? Results.Json(new LoginResponse(token, accountId), json.LoginResponse)
                : Results.Unauthorized());
        app.MapPost(DirectoryPaths.Logout, (HttpContext context) =>
        {
            directory.Accounts.Logout(context.Request.Headers.Authorization.ToString().Replace("Bearer ", "", StringComparison.Ordinal).Trim());
            return Results.Ok();
        });
        // Whether or not an account has the address, the answer is the same.
        app.MapPost(DirectoryPaths.RequestCode, async (HttpContext context) =>
        {
            if (await context.Request.ReadFromJsonAsync(json.CodeRequest) is { } request) directory.SendCode(request.Email);
            return Results.Ok();
        });
        app.MapPost(DirectoryPaths.ResetPassword, async (HttpContext context) =>
            await context.Request.ReadFromJsonAsync(json.ResetPasswordRequest) is { } request &&
            directory.Accounts.Reset(request.Email, request.Code, request.NewPassword) is var (token, accountId)
                ? Results.Json(new LoginResponse(token, accountId), json.LoginResponse)
                : Results.Unauthorized());
        app.MapGet("files/{link}", async (string link) =>
            directory.Accounts.OfFileLink(link) is var (_, blob) && await directory.Blobs.GetAsync(BlobStore.KeyOf(blob)) is { } data
                ? Results.Bytes(data, "application/octet-stream")
                : Results.NotFound());
        app.Map("projects/{projectId:guid}/connect", (HttpContext context, Guid projectId) => Connect(directory, context, projectId));
        return app;
    }

    /// <summary>
    /// One RPC connection: Meta takes the account's token, any other project a ticket from Meta's
    /// GetTicket and a membership.
    /// </summary>
    private static async Task Connect(DirectoryServer directory, HttpContext context, Guid projectId)
    {
        string? token = context.Request.Query[DirectoryPaths.ConnectTokenQueryParameter];
        Guid? account = projectId == ProjectIds.Meta ? directory.Accounts.OfToken(token) : directory.Accounts.OfTicket(token);
        string version = context.Request.Headers[DirectoryPaths.VersionHeader].ToString();
        if (!context.WebSockets.IsWebSocketRequest)
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
        else if (account is not { } accountId)
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        else if (version.Length > 0 && BuildVersion.Current.Length > 0 && version != BuildVersion.Current)
        {
            context.Response.Headers[DirectoryPaths.VersionHeader] = BuildVersion.Current;
            context.Response.StatusCode = StatusCodes.Status426UpgradeRequired;
        }
        else if (directory.OpenError(projectId, accountId) is { } error)
        {
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            await context.Response.WriteAsync(error);
        }
        else
        {
            var host = directory.Open(projectId)!;
            await directory.EnsureUser(host, accountId);
            if (projectId != ProjectIds.Meta) await directory.Accessed(projectId, accountId);
            await using var transport = new WebSocketFrameTransport(await context.WebSockets.AcceptWebSocketAsync());
            var connection = new ServerConnection(directory, host, accountId);
            host.Add(connection);
            try
            {
                await connection.Endpoint.RunAsync(transport, context.RequestAborted);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                host.Remove(connection);
            }
        }
    }
}
