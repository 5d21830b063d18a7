namespace Torridor.Core;

//{ "Email": string }
internal sealed record CodeRequest(string Email);
