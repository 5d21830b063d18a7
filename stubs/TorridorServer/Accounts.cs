// A stand-in for the directory and project server, written from the client's calls: the accounts
// and sign-in. Accounts come from the server's settings file; tokens, tickets and codes are random,
// kept in memory and checked.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace TorridorServer;

/// <summary>The server's settings file: where the projects are kept and who may sign in.</summary>
internal sealed class ServerSettings
{
    public string DataFolder { get; set; } = "data";
    public List<AccountSettings> Accounts { get; set; } = [];
}

internal sealed class AccountSettings
{
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>Holds the directory's Owner role (creates users, manages everyone).</summary>
    public bool Owner { get; set; }
}

/// <summary>One account: its id is its user's id in the Meta project.</summary>
internal sealed class Account
{
    public Guid Id;
    public string Email = "";
    public string Name = "";
    /// <summary>Null until a password is set (an account made by CreateUser has none).</summary>
    public string? Password;
}

/// <summary>The accounts, and the tokens, tickets, codes and file links handed out to them.</summary>
internal sealed class Accounts
{
    private readonly ConcurrentDictionary<string, Account> _byEmail = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, Guid> _tokens = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, (Guid Account, DateTime Until)> _tickets = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, (string Email, DateTime Until)> _codes = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, (Guid Project, Guid Blob, DateTime Until)> _files = new(StringComparer.Ordinal);

    public static readonly TimeSpan TicketLife = TimeSpan.FromMinutes(5);

    public static string Random() => Base64Url(RandomNumberGenerator.GetBytes(24));

    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public void Add(Account account) => _byEmail[account.Email.Trim()] = account;

    public Account? ByEmail(string email) => _byEmail.TryGetValue(email.Trim(), out var account) ? account : null;

    public Account? ById(Guid id) => _byEmail.Values.FirstOrDefault(x => x.Id == id);

    public void ChangeEmail(Account account, string email)
    {
        _byEmail.TryRemove(account.Email.Trim(), out _);
        account.Email = email.Trim();
        Add(account);
    }

    /// <summary>A session token for the credentials, or null when they are wrong.</summary>
    public (string Token, Guid AccountId)? Login(string email, string password)
    {
        if (ByEmail(email) is not { Password: { } expected } account ||
            !CryptographicOperations.FixedTimeEquals(System.Text.Encoding.UTF8.GetBytes(expected),
                System.Text.Encoding.UTF8.GetBytes(password)))
            return null;
        return (NewToken(account.Id), account.Id);
    }

    public string NewToken(Guid accountId)
    {
        string token = Random();
        _tokens[token] = accountId;
        return token;
    }

    public void Logout(string token) => _tokens.TryRemove(token, out _);

    public Guid? OfToken(string? token) => token is not null && _tokens.TryGetValue(token, out var id) ? id : null;

    public string NewTicket(Guid accountId)
    {
        string ticket = Random();
        _tickets[ticket] = (accountId, DateTime.UtcNow + TicketLife);
        return ticket;
    }

    /// <summary>The account a ticket was issued to, while it lasts; a ticket opens any number of connections.</summary>
    public Guid? OfTicket(string? ticket) =>
        ticket is not null && _tickets.TryGetValue(ticket, out var issued) && issued.Until > DateTime.UtcNow ? issued.Account : null;

    /// <summary>A confirmation or reset code for the address, written to the server's log in place of a mail.</summary>
    public string NewCode(string email)
    {
        string code = RandomNumberGenerator.GetInt32(100_000, 1_000_000).ToString();
        _codes[code] = (email.Trim(), DateTime.UtcNow.AddMinutes(30));
        return code;
    }

    /// <summary>Sets the password when the code was issued to the address; the code is used up.</summary>
    public (string Token, Guid AccountId)? Reset(string email, string code, string newPassword)
    {
        if (!_codes.TryGetValue(code, out var issued) || issued.Until < DateTime.UtcNow ||
            !string.Equals(issued.Email, email.Trim(), StringComparison.OrdinalIgnoreCase) ||
            ByEmail(email) is not { } account || newPassword.Length < Torridor.Core.Passwords.MinimumLength)
            return null;
        _codes.TryRemove(code, out _);
        account.Password = newPassword;
        return (NewToken(account.Id), account.Id);
    }

    /// <summary>A link name under files/ that serves one blob of one project for a while.</summary>
    public string NewFileLink(Guid projectId, Guid blob)
    {
        string link = Random();
        _files[link] = (projectId, blob, DateTime.UtcNow.AddMinutes(10));
        return link;
    }

    public (Guid Project, Guid Blob)? OfFileLink(string link) =>
        _files.TryGetValue(link, out var file) && file.Until > DateTime.UtcNow ? (file.Project, file.Blob) : null;
}
