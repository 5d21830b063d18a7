namespace Torridor.Core;

using System;

//{ "Token": string, "AccountId": Guid }
internal sealed record LoginResponse(string Token, Guid AccountId);

/// <summary>Login credentials.</summary>
internal sealed record LoginRequest(string Email, string Password);
