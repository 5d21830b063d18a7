namespace Torridor.Core;

//{ "Email": string, "Code": string, "NewPassword": string }
internal sealed record ResetPasswordRequest(string Email, string Code, string NewPassword);
