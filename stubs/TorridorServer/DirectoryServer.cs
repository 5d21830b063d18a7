// A stand-in for the directory and project server, written from the client's calls: the data
// folder with the Meta project (projects, users, memberships, plugin listings) and every project's
// database, the accounts, and who may open what.
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Core;
using Torridor.Core.ObjectStorage;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Project = Torridor.DirectoryModel.Entities.Project;
using Member = Torridor.DirectoryModel.Entities.User;

namespace TorridorServer;

internal sealed class DirectoryServer : IDisposable
{
    public const string NoPluginCompiler = "Plugins can't be compiled on this server; its projects run with the built-in models.";

    public readonly Accounts Accounts = new();
    public readonly IBlobStore Blobs;
    public readonly ProjectHost Meta;
    public readonly Microsoft.Extensions.Logging.ILogger Log;
    private readonly string _projects;
    private readonly Dictionary<Guid, ProjectHost> _open = [];

    public DirectoryServer(ServerSettings settings, Microsoft.Extensions.Logging.ILogger log)
    {
        Log = log;
        string data = Path.GetFullPath(settings.DataFolder);
        _projects = Path.Combine(data, "projects");
        Blobs = new DirectBlobStore(new FolderObjectStorage(Path.Combine(data, "blobs")));
        Meta = ProjectHost.Open(ProjectIds.Meta, FolderOf(ProjectIds.Meta), Blobs);
        _open[ProjectIds.Meta] = Meta;
        foreach (var configured in settings.Accounts)
            Accounts.Add(Register(configured.Email, configured.Name, configured.Password, configured.Owner));
        // Meta's own entry among the projects, the directory's Owners its members, so they open it as any project.
        Wait(Meta.Write(Guid.Empty, session =>
        {
            if (!session.TryGetObjFromGuid<Project>(ProjectIds.Meta, out var meta))
            {
                meta = session.GetObjFromGuid<Project>(session.CreateObj(Project.TypId, ProjectIds.Meta))!.Value;
                meta.Name = "Meta";
            }
            foreach (var owner in session.GetObjFromGuid<Role>(BuiltInRoles.Owner)!.Value.Users.Select(x => session.GetObjFromGuid<Member>(x.ObjId)!.Value))
                if (!meta.Members.Contains(owner)) meta.Members.Add(owner);
            return 0;
        }, checkAccess: false));
    }

    private string FolderOf(Guid projectId) => Path.Combine(_projects, projectId.ToString());

    /// <summary>The account of the address: its user in Meta, made when there is none yet.</summary>
    private Account Register(string email, string name, string? password, bool owner)
    {
        email = email.Trim();
        Guid id;
        using (var session = new DbSession(Meta.Environment, readOnly: true))
            id = session.Search<User>().FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase)).ObjId;
        if (id == Guid.Empty || owner)
        {
            Guid made = id == Guid.Empty ? Guid.NewGuid() : id;
            Wait(Meta.Write(Guid.Empty, session =>
            {
                var user = id == Guid.Empty ? BaseModelDatabase.CreateUser(session, made) : session.GetObjFromGuid<User>(made)!.Value;
                if (id == Guid.Empty)
                    (user.Name, user.Email) = (name.Length > 0 ? name : email, email);
                var owners = session.GetObjFromGuid<Role>(BuiltInRoles.Owner)!.Value;
                if (owner && !user.Roles.Contains(owners)) user.Roles.Add(owners);
                return 0;
            }, checkAccess: false));
            id = made;
        }
        return new Account { Id = id, Email = email, Name = name, Password = password };
    }

    private static void Wait(Task<Torridor.Core.SaveResult> write)
    {
        var result = write.GetAwaiter().GetResult();
        if (!result.Success)
            throw new InvalidOperationException(string.Join("; ", result.Errors.Select(x => x.ToString())));
    }

    /// <summary>The open project, opened from its folder when it has one.</summary>
    public ProjectHost? Open(Guid projectId)
    {
        lock (_open)
        {
            if (_open.TryGetValue(projectId, out var host)) return host;
            if (!System.IO.Directory.Exists(FolderOf(projectId))) return null;
            return _open[projectId] = ProjectHost.Open(projectId, FolderOf(projectId), Blobs);
        }
    }

    /// <summary>Why the account can't open the project, or null when it can.</summary>
    public string? OpenError(Guid projectId, Guid accountId)
    {
        if (projectId == ProjectIds.Meta) return null;
        using var session = new DbSession(Meta.Environment, readOnly: true);
        if (!session.TryGetObjFromGuid<Project>(projectId, out var project) || Open(projectId) is null)
            return "There is no such project.";
        return project.Members.Any(x => x.ObjId == accountId) ? null : "You are not a member of this project.";
    }

    /// <summary>Makes sure the project's database knows the account as a user, not removed.</summary>
    public async Task EnsureUser(ProjectHost host, Guid accountId, bool owner = false)
    {
        using (var session = new DbSession(host.Environment, readOnly: true))
            if (session.TryGetObjFromGuid<User>(accountId, out var known) && known.RemovedAt == default && !owner) return;
        var account = Accounts.ById(accountId);
        await host.Write(Guid.Empty, session =>
        {
            var user = session.GetTypId(accountId) == Guid.Empty ? BaseModelDatabase.CreateUser(session, accountId)
                : session.GetObjFromGuid<User>(accountId)!.Value;
            if (account is not null && user.Email.Length == 0)
                (user.Name, user.Email) = (account.Name.Length > 0 ? account.Name : account.Email, account.Email);
            var owners = session.GetObjFromGuid<Role>(BuiltInRoles.Owner)!.Value;
            if (owner && !user.Roles.Contains(owners)) user.Roles.Add(owners);
            user.RemovedAt = default;
            return 0;
        }, checkAccess: false);
    }

    /// <summary>Stamps the member's last access to the project, which the overview's cards show.</summary>
    public Task Accessed(Guid projectId, Guid accountId) => Meta.Write(Guid.Empty, session =>
    {
        var project = session.GetObjFromGuid<Project>(projectId)!.Value;
        var link = project.MembersLink(session.GetObjFromGuid<Member>(accountId)!.Value);
        link.LastAccessedAt = DateTime.UtcNow;
        return 0;
    }, checkAccess: false);

    /// <summary>A new project: its entry in Meta with its members, and its database, the creator its owner.</summary>
    public async Task<CreateProjectResult> CreateProject(Guid creator, string name, string shorthand, uint color, string[] memberEmails, string dumpFile = "")
    {
        Guid projectId = Guid.NewGuid();
        var members = memberEmails.Select(Accounts.ByEmail).ToArray();
        if (Array.IndexOf(members, null) is var missing and >= 0)
            return new CreateProjectResult { Error = Text.Literal($"No account has the address {memberEmails[missing]}.") };
        // The database first, so a backup that can't be imported leaves no project behind.
        ProjectHost host;
        try { host = ProjectHost.Open(projectId, FolderOf(projectId), Blobs, dumpFile); }
        catch
        {
            Discard(projectId);
            throw;
        }
        var created = await Meta.Write(creator, session =>
        {
            var project = session.GetObjFromGuid<Project>(session.CreateObj(Project.TypId, projectId))!.Value;
            (project.Name, project.Shorthand, project.Color) = (name, shorthand, color);
            foreach (Guid member in members.Select(x => x!.Id).Append(creator).Distinct())
                project.Members.Add(session.GetObjFromGuid<Member>(member)!.Value);
            return 0;
        }, checkAccess: false);
        if (!created.Success)
        {
            host.Dispose();
            Discard(projectId);
            return new CreateProjectResult { Error = Text.Literal(string.Join("; ", created.Errors.Select(x => x.ToString()))) };
        }
        lock (_open) _open[projectId] = host;
        // A backup's users are marked removed, as RemoveMember marks them; the members' users are then restored.
        if (dumpFile.Length > 0)
            await host.Write(Guid.Empty, session =>
            {
                var users = session.Search<User>().Where(x => x.ObjId != host.Environment.ServiceUserId && x.RemovedAt == default).ToArray();
                for (int i = 0; i < users.Length; i++) users[i].RemovedAt = DateTime.UtcNow;
                return 0;
            }, checkAccess: false);
        await EnsureUser(host, creator, owner: true);
        foreach (var member in members) await EnsureUser(host, member!.Id);
        return new CreateProjectResult { ProjectId = projectId };
    }

    private void Discard(Guid projectId)
    {
        if (System.IO.Directory.Exists(FolderOf(projectId))) System.IO.Directory.Delete(FolderOf(projectId), true);
    }

    /// <summary>Puts the account into the project's members, in Meta and in the project's own users.</summary>
    public async Task<MembershipResult> AddMember(ServerConnection connection, string email)
    {
        if (!connection.CanRun(Torridor.BaseModel.BaseModelCommands.ManageMembers.Key))
            return new MembershipResult { Error = Text.Literal("You may not manage this project's members.") };
        if (Accounts.ByEmail(email) is not { } account)
            return new MembershipResult { Error = Text.Literal($"No account has the address {email}.") };
        var result = await Members(connection.Host.Id, account.Id, add: true);
        if (result.Error is null) await EnsureUser(connection.Host, account.Id);
        return result;
    }

    /// <summary>Takes the account out of the project's members in Meta; the project's own user is kept, marked removed.</summary>
    public async Task<MembershipResult> RemoveMember(ServerConnection connection, Guid accountId)
    {
        if (!connection.CanRun(Torridor.BaseModel.BaseModelCommands.ManageMembers.Key))
            return new MembershipResult { Error = Text.Literal("You may not manage this project's members.") };
        var result = await Members(connection.Host.Id, accountId, add: false);
        if (result.Error is null)
            await connection.Host.Write(connection.UserId, session =>
            {
                if (session.TryGetObjFromGuid<User>(accountId, out var user)) user.RemovedAt = DateTime.UtcNow;
                return 0;
            }, checkAccess: false);
        return result;
    }

    private async Task<MembershipResult> Members(Guid projectId, Guid accountId, bool add)
    {
        var result = await Meta.Write(Guid.Empty, session =>
        {
            var project = session.GetObjFromGuid<Project>(projectId)!.Value;
            var user = session.GetObjFromGuid<Member>(accountId)!.Value;
            if (add && !project.Members.Contains(user)) project.Members.Add(user);
            if (!add) project.Members.Remove(user);
            return 0;
        }, checkAccess: false);
        return new MembershipResult { Error = result.Success ? null : Text.Literal(string.Join("; ", result.Errors.Select(x => x.ToString()))) };
    }

    /// <summary>An account made in the directory, whose password is set with a code sent to its address.</summary>
    public Account CreateAccount(string email, string name)
    {
        var account = Register(email, name, null, owner: false);
        Accounts.Add(account);
        SendCode(account.Email);
        return account;
    }

    /// <summary>In place of a mail, the code goes to the server's log.</summary>
    public void SendCode(string email)
    {
        if (Accounts.ByEmail(email) is null) return;
        Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(Log, "Code for {Email}: {Code}", email, Accounts.NewCode(email));
    }

    public void Dispose()
    {
        lock (_open)
            foreach (var host in _open.Values) host.Dispose();
    }
}
