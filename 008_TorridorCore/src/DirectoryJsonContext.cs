using System.Text.Json.Serialization;

namespace Torridor.Core;

/// <summary>
/// Source-generated JSON metadata for the directory's HTTP messages (sign-in, codes, password
/// reset), with their property names as declared.
/// </summary>
[JsonSerializable(typeof(LoginRequest))]
[JsonSerializable(typeof(LoginResponse))]
[JsonSerializable(typeof(CodeRequest))]
[JsonSerializable(typeof(ResetPasswordRequest))]
internal partial class DirectoryJsonContext : JsonSerializerContext;
