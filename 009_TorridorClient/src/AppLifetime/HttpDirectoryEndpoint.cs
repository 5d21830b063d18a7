/*
 * Wraps the directory server's HTTP API, where each call sends a request to a path resolved
 * against Address and turns the response into a result. Login and ResetPassword both go through
 * Session, which turns a 401 into null and other failures into exceptions. Download turns a 404
 * into null. Awaits use ConfigureAwait(false), so continuations do not resume on the caller's
 * synchronization context, such as the UI thread's.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Torridor.Core;

namespace Torridor.Client.AppLifetime;

/// <summary>
/// The directory server's HTTP endpoints: signing in, reset codes, downloads and signing out.
/// </summary>
internal sealed class HttpDirectoryEndpoint
{
  public readonly Uri Address;
  private readonly HttpClient Http;

  public HttpDirectoryEndpoint(Uri directoryUri, HttpClient http = null)
  {
    this.Address = directoryUri;
    // When no client is passed, every instance shares the one static HttpClient, so connections
    // are pooled across endpoints.
    this.Http = http ?? Shared;
  }

  private static DirectoryJsonContext Json => DirectoryJsonContext.Default;

  /// <summary>
  /// Paths resolve by the usual URI rules. A base ending in "dir/" posts to "dir/auth/login", while
  /// a base ending in "dir" without the slash loses that segment.
  /// </summary>
  public async Task<LoginResponse> Login(LoginRequest request) =>
    await Session(
      await this.Http.PostAsJsonAsync(new Uri(this.Address, "auth/login"), request, Json.LoginRequest).ConfigureAwait(false)
    ).ConfigureAwait(false);

  public async Task RequestCode(CodeRequest request)
  {
    using var response = await this.Http.PostAsJsonAsync(new Uri(this.Address, "auth/code"), request, Json.CodeRequest).ConfigureAwait(false);
    // Any non-success status, 401 included, throws HttpRequestException here, unlike Session's
    // null for 401.
    response.EnsureSuccessStatusCode();
  }

  public async Task<LoginResponse> ResetPassword(ResetPasswordRequest request) =>
    await Session(
      await this.Http.PostAsJsonAsync(new Uri(this.Address, "auth/reset"), request, Json.ResetPasswordRequest).ConfigureAwait(false)
    ).ConfigureAwait(false);

  /// <summary>
  /// The session a sign-in or reset returned; null when the server refused the credentials.
  /// </summary>
  private static async Task<LoginResponse> Session(HttpResponseMessage response)
  {
    // Session owns the response and disposes it, so callers hand it over and never touch it
    // afterwards.
    using (response)
    {
      if (response.StatusCode == HttpStatusCode.Unauthorized)
      {
        return null;
      }

      response.EnsureSuccessStatusCode();
      return await response.Content.ReadFromJsonAsync(Json.LoginResponse).ConfigureAwait(false);
    }
  }

  /// <summary>
  /// The file at <paramref name="url"/> under the directory; null when there is none.
  /// </summary>
  public async Task<byte[]> Download(string url)
  {
    using var response = await this.Http.GetAsync(new Uri(this.Address, url)).ConfigureAwait(false);
    if (response.StatusCode == HttpStatusCode.NotFound)
    {
      return null;
    }

    response.EnsureSuccessStatusCode();
    return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
  }

  public async Task Logout(string token)
  {
    // The empty ByteArrayContent gives the POST a zero-length body, and the token travels only in
    // the Bearer Authorization header.
    using var request = this.Authorized(HttpMethod.Post, "auth/logout", token, new ByteArrayContent(Array.Empty<byte>()));
    using var response = await this.Http.SendAsync(request).ConfigureAwait(false);
  }

  private HttpRequestMessage Authorized(HttpMethod method, string path, string token, HttpContent content) =>
    new HttpRequestMessage(method, new Uri(this.Address, path))
    {
      Content = content,
      Headers = { Authorization = new AuthenticationHeaderValue("Bearer", token) },
    };

  private static readonly HttpClient Shared = new HttpClient();
}
