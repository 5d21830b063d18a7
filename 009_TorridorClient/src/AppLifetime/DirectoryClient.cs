using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Torridor.Client.Shared;
using Torridor.Core;
using Torridor.Core.Generated;
using Torridor.Diagnostics;
using Torridor.Rpc;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime;

/// <summary>
/// The client's connection to a directory server, and the accounts signed in through it.
/// </summary>
/// <remarks>
/// One account is current at a time. The tokens are kept in the device's store, under
/// "Accounts/{directory}/".
/// </remarks>
internal sealed class DirectoryClient
{
  /// <summary>The server root.</summary>
  public Uri Server => endpoint.Address;


  private readonly HttpDirectoryEndpoint endpoint;
  private readonly IDeviceStore store;

  // The window's own store, read before the device's store and written alongside it.
  private readonly IDeviceStore windowStore;

  // The key prefix for this directory under Accounts/.
  private readonly string accounts;

  // The last ticket the directory issued, reused until it runs out.
  private volatile CachedTicket ticket;

  public volatile bool SessionExpired;
  public volatile string IncompatibleServerVersion;

  public readonly string Name;

  // Observes the connection that asks the directory for a ticket.
  public IRpcObserver TicketObserver;

  public DirectoryClient(HttpDirectoryEndpoint endpoint, string directory, IDeviceStore store, IDeviceStore windowStore = null, string user = null)
  {
    this.endpoint = endpoint;
    this.store = store;
    this.windowStore = windowStore;
    this.accounts = "Accounts/" + directory + "/";
    this.Name = directory;

    // The named user's account if one is given, otherwise the one last signed in.
    SavedAccount? found = null;
    // No break: when several accounts match, the last one listed wins.
    foreach (var saved in this.SavedAccounts())
    {
      // Emails are compared trimmed and lower-cased; without a user, the id under "last" is
      // matched, and Guid.Empty matches nothing.
      if (user != null ? Normalize(saved.Email) == Normalize(user) : saved.AccountId == this.LastAccountId())
      {
        found = saved;
      }
    }

    if (found is { } account)
    {
      this.SwitchTo(account);
      return;
    }

    // An unknown user stays signed out, with the given email in the sign-in dialog.
    if (user != null)
    {
      this.PrefilledEmail = user;
    }
  }

  public Task<byte[]> Download(string url) => this.endpoint.Download(url);


  //
  // The accounts on this device.
  //

  /// <summary>
  /// The account the client is connected as; null while nobody is signed in.
  /// </summary>
  public SavedAccount? Account { get; private set; }

  /// <summary>
  /// The store key prefix for the account; null while there is none.
  /// </summary>
  public string AccountKeys
  {
    get
    {
      if (!(Account is { } account))
      {
        return null;
      }

      return this.AccountKeysOf(account.AccountId);
    }
  }

  /// <summary>
  /// The project the account last had open, so a reopen can land on it.
  /// </summary>
  public Guid? LastProject
  {
    get
    {
      if (AccountKeys is not { } accountKeys)
      {
        return null;
      }

      // The window's value wins when present; the device's is only the fallback.
      var text = this.windowStore?.Read(accountKeys + "project") ?? this.store.Read(accountKeys + "project");
      // Unreadable or missing text reads as no project.
      return Guid.TryParse(text?.Trim(), out var id) ? id : null;
    }
    set
    {
      if (AccountKeys is not { } accountKeys)
      {
        return;
      }

      if (value is { } id)
      {
        this.store.Write(accountKeys + "project", id.ToString());
        this.windowStore?.Write(accountKeys + "project", id.ToString());
      }
      else
      {
        this.store.Delete(accountKeys + "project");
        this.windowStore?.Delete(accountKeys + "project");
      }
    }
  }


  /// <summary>
  /// The accounts remembered on the device, with a token each.
  /// </summary>
  /// <remarks>
  /// Found under the directory's prefix rather than kept in a list.
  /// </remarks>
  public SavedAccount[] SavedAccounts()
  {
    var result = new List<SavedAccount>();
    foreach (var key in this.store.Keys(this.accounts))
    {
      // "{id}/account" holds the email and the display name; the token is next to it, under "{id}/token".
      if (!key.EndsWith("/account", StringComparison.Ordinal))
      {
        continue;
      }

      // Strips "Accounts/{directory}/" and "/account", leaving the id text.
      var id = key[this.accounts.Length..^"/account".Length];
      if (!Guid.TryParse(id, out var accountId))
      {
        continue;
      }

      // An account whose token was removed by a sign-out is not listed.
      if (this.store.Read(this.TokenKey(accountId)) == null)
      {
        continue;
      }

      // The email and the display name, one per line.
      var stored = this.store.Read(key)?.Split('\n');
      // A record with fewer than two lines is skipped, not shown blank.
      if (stored is not { Length: >= 2 })
      {
        continue;
      }
      // Trimming '\r' keeps records that were saved with Windows line endings readable.
      var (email, name) = (stored[0].TrimEnd('\r'), stored[1].TrimEnd('\r'));
      result.Add(new SavedAccount(accountId, email, name));
    }

    return result.ToArray();
  }

  public void SwitchTo(SavedAccount? account)
  {
    this.SessionExpired = false;
    // Tickets belong to the previous account, so the cache is dropped.
    this.ticket = null;

    this.Account = account;
    this.PrefilledEmail = "";
    // Only a completed source is replaced, so waiters on a pending one still get the new token.
    if (this.token.Task.IsCompleted)
    {
      this.token = NewTokenSource();
    }

    if (account is not { } chosen)
    {
      return;
    }

    this.WriteLastAccount(chosen.AccountId);
    // A missing token completes with an empty string rather than leaving waiters hanging.
    this.token.SetResult(this.store.Read(this.TokenKey(chosen.AccountId))?.Trim() ?? "");
  }

  public void UpdateName(string name)
  {
    if (Account is not { } account || account.Name == name)
    {
      return;
    }

    var updated = account with { Name = name };
    this.Account = updated;
    this.WriteAccount(updated);
  }

  //
  // The token, and waiting for it.
  //

  // Completed with the token once an account is chosen.
  private volatile TaskCompletionSource<string> token = NewTokenSource();
  /// <summary>
  /// Null until a token is set, including while a fresh source is pending.
  /// </summary>
  public string Token => this.token.Task.IsCompletedSuccessfully ? this.token.Task.Result : null;
  public Task<string> WaitForToken() => this.token.Task;

  private static TaskCompletionSource<string> NewTokenSource() =>
    new(TaskCreationOptions.RunContinuationsAsynchronously);

  /// <summary>
  /// What a connect sends: the token for the meta project, a ticket from the directory for
  /// any other project.
  /// </summary>
  public async Task<string> WaitForConnectToken(IProjectServer server, Guid projectId, CancellationToken cancellationToken)
  {
    using var trace = Systrace.BeginAsync("WaitForConnectToken");
    // The meta project connects with the account token itself and never needs a ticket.
    if (projectId == ProjectIds.Meta)
    {
      return await this.WaitForToken().WaitAsync(cancellationToken);
    }

    // A ticket is reused for four minutes after it was issued.
    if (this.ticket is { } cached && cached.ValidUntil > DateTime.UtcNow)
    {
      return cached.Ticket;
    }

    try
    {
      // The ticket is asked for over a temporary meta connection that is always disposed
      // afterwards.
      var connection = await server.Connect(ProjectIds.Meta, cancellationToken);
      var meta = new RpcConnection(connection, NullRpcDispatcher.Instance, this.TicketObserver);
      try
      {
        var issued = await new GeneratedDirectoryProcedures(meta.Endpoint).GetTicket().WaitAsync(cancellationToken);
        // Cached for four minutes from now, e.g. issued at 10:00 and reused until 10:04.
        this.ticket = new CachedTicket(issued, DateTime.UtcNow.AddMinutes(4));
        return issued;
      }
      finally
      {
        await meta.DisposeAsync();
      }
    }
    catch (Exception e) when (!cancellationToken.IsCancellationRequested && (e is IOException or WebSocketException))
    {
      // A cancellation can land as one of these too, so the catch checks the token rather
      // than the type.
      throw new IOException(UiText.WaitingForAccountConnection(e.InnerException?.Message ?? e.Message));
    }
  }

  // The email the sign-in dialog starts from.
  public string PrefilledEmail = "";

  //
  // Signing in and out.
  //

  /// <summary>
  /// Null is success; otherwise the error to show.
  /// </summary>
  public async Task<string> Login(string email, string password)
  {
    try
    {
      var response = await this.endpoint.Login(new LoginRequest(email, password));
      if (response == null)
      {
        return UiText.WrongEmailOrPassword;
      }

      // The email is stored trimmed; the server's account id becomes the key.
      this.SignedIn(response.AccountId, email.Trim(), response.Token);
      return null;
    }
    catch (Exception e)
    {
      // Any failure, including a network one, becomes an error message rather than an exception.
      return UiText.SignInFailed(e.Message);
    }
  }

  /// <summary>
  /// Asks the server to email a reset code to the address.
  /// </summary>
  public async Task<string> RequestCode(string email)
  {
    try
    {
      await this.endpoint.RequestCode(new CodeRequest(email));
      return null;
    }
    catch (Exception e)
    {
      return UiText.SendingCodeFailed(e.Message);
    }
  }

  public async Task<string> ResetPassword(string email, string code, string newPassword)
  {
    try
    {
      var response = await this.endpoint.ResetPassword(new ResetPasswordRequest(email, code, newPassword));
      if (response == null)
      {
        return UiText.CodeWrongOrExpired;
      }

      // The reset also signs the device back in.
      this.SignedIn(response.AccountId, email.Trim(), response.Token);
      return null;
    }
    catch (Exception e)
    {
      return UiText.SettingPasswordFailed(e.Message);
    }
  }

  /// <summary>
  /// Signs the current account out.
  /// </summary>
  public async Task Logout()
  {
    if (Account is { } account)
    {
      await this.Logout(account);
    }
  }

  /// <summary>
  /// Tells the server this token is no longer wanted.
  /// Best-effort: the local token is cleared either way, so a logout that cannot reach
  /// the server still signs this device out.
  /// </summary>
  public async Task Logout(SavedAccount account)
  {
    // An account without a stored token is already signed out, so nothing is sent.
    var token = this.store.Read(this.TokenKey(account.AccountId))?.Trim();
    if (token == null)
    {
      return;
    }

    // The current account goes through ClearToken so the session state resets too; others just
    // lose their token.
    if (account.AccountId == this.Account?.AccountId)
    {
      this.ClearToken();
    }
    else
    {
      ShowIfFailed(this.TokenKey(account.AccountId), this.store.Delete(this.TokenKey(account.AccountId)));
    }
    try
    {
      await this.endpoint.Logout(token);
    }
    catch (Exception)
    {
      // best-effort - the local sign-out has already happened
    }
  }

  /// <summary>
  /// Signs the device out because the server refused the credential.
  /// </summary>
  public void Rejected()
  {
    this.ClearToken();
    this.SessionExpired = true;
  }

  /// <summary>
  /// Signs the account in with a session the caller already holds.
  /// </summary>
  internal void SignInWithSession(Guid accountId, string email, string token) => this.SignedIn(accountId, email, token);

  private void SignedIn(Guid accountId, string email, string token)
  {
    this.SessionExpired = false;
    this.ticket = null;

    // The display name starts as the email until UpdateName sets it.
    this.Account = new SavedAccount(accountId, email, email);
    // Checked before the account is written, or there would always be keys.
    var firstAccount = this.store.Keys(this.accounts).Length == 0;
    this.WriteAccount(this.Account.Value);
    ShowIfFailed(this.TokenKey(accountId), this.store.Write(this.TokenKey(accountId), token));
    this.WriteLastAccount(accountId);
    if (firstAccount)
    {
      // The device's first account takes over what was written before there were accounts.
      this.AdoptFilesFromBeforeAccounts();
    }

    // Completes the source waiters hold, or replaces it when it is already completed.
    if (!this.token.TrySetResult(token))
    {
      var replaced = NewTokenSource();
      replaced.SetResult(token);
      this.token = replaced;
    }
  }

  /// <summary>
  /// Forgets the current account's token without telling the server.
  /// </summary>
  /// <remarks>
  /// The account stays on the device but not as the current one, and its email is
  /// prefilled for the next sign-in.
  /// </remarks>
  private void ClearToken()
  {
    this.ticket = null;
    if (Account is { } account)
    {
      ShowIfFailed(this.TokenKey(account.AccountId), this.store.Delete(this.TokenKey(account.AccountId)));
      this.PrefilledEmail = account.Email;
    }
    this.Account = null;
    // A new pending source makes later WaitForToken calls wait for the next sign-in.
    if (this.token.Task.IsCompleted)
    {
      this.token = NewTokenSource();
    }
  }

  //
  // Account records.
  //

  private string AccountKeysOf(Guid accountId) => $"{this.accounts}{accountId}/";

  private string TokenKey(Guid accountId) => this.AccountKeysOf(accountId) + "token";

  /// <summary>
  /// The account the device last signed in to, used to reopen without asking again;
  /// "Accounts/{directory}/last" holds its id.
  /// </summary>
  private Guid LastAccountId()
  {
    var text = this.windowStore?.Read(this.accounts + "last") ?? this.store.Read(this.accounts + "last");
    return Guid.TryParse(text?.Trim(), out var id) ? id : Guid.Empty;
  }

  private void WriteLastAccount(Guid accountId)
  {
    this.store.Write(this.accounts + "last", accountId.ToString());
    this.windowStore?.Write(this.accounts + "last", accountId.ToString());
  }

  /// <summary>
  /// The account record: the email and the display name, one per line.
  /// </summary>
  private void WriteAccount(SavedAccount account)
  {
    var key = this.AccountKeysOf(account.AccountId) + "account";
    var error = this.store.Write(key, account.Email + "\n" + account.Name);
    ShowIfFailed(key, error);
  }

  private static void ShowIfFailed(string key, string error)
  {
    if (error != null)
    {
      // The notification is posted to the GUI scheduler, since writes can fail off the UI thread.
      Task.Factory.StartNew(
        () => ClientData.Notifications.Show(MessageSeverity.Error, UiText.FailedToWriteFile(key), error),
        CancellationToken.None, TaskCreationOptions.None, ManagedGui.ContinuationScheduler);
    }
  }

  /// <summary>
  /// Removes what the client wrote under the old, machine-scoped keys, moving the UI state
  /// to the signing-in account's keys.
  /// </summary>
  private void AdoptFilesFromBeforeAccounts()
  {
    this.store.Delete("session-" + this.Name);
    // The old project cache for this directory is dropped rather than moved.
    foreach (var key in this.store.Keys("_cache/projects/" + this.Name + "/"))
    {
      this.store.Delete(key);
    }

    foreach (var key in this.store.Keys("uiState."))
    {
      // "uiState.{pid}" is the machine-scoped copy; keys with a '/' are not.
      if (key.Contains('/'))
      {
        continue;
      }

      var content = this.store.Read(key);
      if (content == null)
      {
        continue;
      }
      // Only removed once the account's copy has been written.
      if (this.store.Write(this.AccountKeys + key, content) == null)
      {
        this.store.Delete(key);
      }
    }
  }

  private static string Normalize(string email) => email.Trim().ToLowerInvariant();

  /// <param name="ValidUntil">
  /// Until when the ticket is reused; past this the client asks for a fresh one.
  /// </param>
  private sealed record CachedTicket(string Ticket, DateTime ValidUntil);
}
