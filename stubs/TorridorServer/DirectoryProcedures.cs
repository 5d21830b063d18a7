// A stand-in for the directory and project server, written from the client's calls: the directory's
// procedures, served on a Meta connection for its account.
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Core;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;

namespace TorridorServer;

internal sealed class DirectoryProcedures(DirectoryServer directory, ServerConnection meta) : IDirectoryProcedures
{
    private Guid AccountId => meta.UserId;

    public Task<string> GetTicket() => Task.FromResult(directory.Accounts.NewTicket(AccountId));

    public Task<PersonResult> FindPerson(string email) => Task.FromResult(new PersonResult
    {
        Found = directory.Accounts.ByEmail(email) is { } account
            ? new Person { UserId = account.Id, Name = account.Name, Email = account.Email } : null,
    });

    public Task<CreateProjectResult> CreateProject(string name, string shorthand, uint color, string[] plugins, string[] memberEmails)
    {
        if (!meta.CanRun("Directory::CreateProjects"))
            return Task.FromResult(new CreateProjectResult { Error = Text.Literal("You may not create projects.") });
        if (plugins.Length > 0)
            return Task.FromResult(new CreateProjectResult { Error = Text.Literal(DirectoryServer.NoPluginCompiler) });
        return directory.CreateProject(AccountId, name, shorthand, color, memberEmails);
    }

    /// <summary>A backup (a JSON dump, as DownloadBackup gives it) becomes a new project named after the file.</summary>
    public async Task<CreateProjectResult> UploadProject(byte[] backup, string fileName)
    {
        if (!meta.CanRun("Directory::CreateProjects"))
            return new CreateProjectResult { Error = Text.Literal("You may not create projects.") };
        string dump = Path.GetTempFileName();
        try
        {
            await System.IO.File.WriteAllBytesAsync(dump, backup);
            return await directory.CreateProject(AccountId, fileName, "", 0, [], dump);
        }
        catch (InvalidDataException e)
        {
            return new CreateProjectResult { Error = Text.Literal(e.Message.Replace(dump, fileName)) };
        }
        finally
        {
            System.IO.File.Delete(dump);
        }
    }

    public Task<CreateUserResult> CreateUser(string email, string displayName)
    {
        if (!meta.CanRun("Directory::CreateUsers"))
            return Task.FromResult(new CreateUserResult { Error = Text.Literal("You may not create users.") });
        if (directory.Accounts.ByEmail(email) is not null)
            return Task.FromResult(new CreateUserResult { Error = Text.Literal($"An account has the address {email} already.") });
        var account = directory.CreateAccount(email, displayName);
        return Task.FromResult(new CreateUserResult { Created = new CreatedUser { AccountId = account.Id, Name = account.Name, Email = account.Email } });
    }

    public async Task<Text?> RenameUser(Guid userId, string name)
    {
        if (Refused(userId) is { } refusal) return refusal;
        var result = await directory.Meta.Write(AccountId, session =>
        {
            var user = session.GetObjFromGuid<User>(userId)!.Value;
            user.Name = name;
            return 0;
        }, checkAccess: false);
        if (result.Success && directory.Accounts.ById(userId) is { } account) account.Name = name;
        return result.Success ? null : Text.Literal(string.Join("; ", result.Errors.Select(x => x.ToString())));
    }

    public async Task<Text?> ChangeEmail(Guid userId, string email)
    {
        if (Refused(userId) is { } refusal) return refusal;
        if (directory.Accounts.ById(userId) is not { } account) return Text.Literal("There is no such account.");
        if (directory.Accounts.ByEmail(email) is not null) return Text.Literal($"An account has the address {email} already.");
        await directory.Meta.Write(AccountId, session =>
        {
            var user = session.GetObjFromGuid<User>(userId)!.Value;
            user.Email = email.Trim();
            return 0;
        }, checkAccess: false);
        directory.Accounts.ChangeEmail(account, email);
        return null;
    }

    public Task<Text?> ChangePassword(string currentPassword, string newPassword)
    {
        var account = directory.Accounts.ById(AccountId);
        if (account is null || account.Password != currentPassword)
            return Task.FromResult<Text?>(Text.Literal("The current password is wrong."));
        if (newPassword.Length < Passwords.MinimumLength)
            return Task.FromResult<Text?>(Text.Literal(Passwords.TooShort));
        account.Password = newPassword;
        return Task.FromResult<Text?>(null);
    }

    public Task<Text?> SendCode(Guid userId)
    {
        if (Refused(userId) is { } refusal) return Task.FromResult<Text?>(refusal);
        if (directory.Accounts.ById(userId) is not { } account) return Task.FromResult<Text?>(Text.Literal("There is no such account."));
        directory.SendCode(account.Email);
        return Task.FromResult<Text?>(null);
    }

    public Task<string> GetOpenError(Guid projectId) => Task.FromResult(directory.OpenError(projectId, AccountId));

    public Task<string> UpdatePlugins(Guid projectId) => Task.FromResult(DirectoryServer.NoPluginCompiler);

    public Task<string> InstallPlugins(Guid projectId, string[] keys) => Task.FromResult(DirectoryServer.NoPluginCompiler);

    /// <summary>An account is changed by itself, or by whoever may manage users.</summary>
    private Text? Refused(Guid userId) =>
        userId == AccountId || meta.CanRun("Directory::ManageUsers") ? null : Text.Literal("You may not change this account.");
}
