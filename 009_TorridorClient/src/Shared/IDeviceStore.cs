namespace Torridor.Client.Shared;

/// <summary>
/// Text kept on this device under path-like keys ("Accounts/{directory}/{id}/token", "window"),
/// apart from any account or project.
/// </summary>
internal interface IDeviceStore
{
    /// <summary>The text kept under <paramref name="key"/>, or null when there is none.</summary>
    string? Read(string key);

    /// <summary>Keeps <paramref name="text"/> under <paramref name="key"/>; returns null, or what went wrong.</summary>
    string? Write(string key, string text);

    /// <summary>Removes <paramref name="key"/>; returns null (also when there was none), or what went wrong.</summary>
    string? Delete(string key);

    /// <summary>Every key that starts with <paramref name="prefix"/>, whole.</summary>
    string[] Keys(string prefix);

    /// <summary>Write off the calling thread: the task gives null, or what went wrong.</summary>
    Task<string?> WriteInBackground(string key, string text);
}
