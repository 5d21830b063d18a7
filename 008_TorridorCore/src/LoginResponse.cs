namespace Torridor.Core;

using System;

//{ "Token": string, "AccountId": Guid }
internal sealed record LoginResponse(string Token, Guid AccountId);
