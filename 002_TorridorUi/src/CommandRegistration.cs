namespace Torridor.Ui;

/// <param name="Key">Must uniquely identify the command within the commands it registered itself with.
/// Used to identify the command remotely by client.
/// E.g. this is the part of the URL: '/command/Key'</param>
/// <param name="Command">The command implementation</param>
public readonly record struct CommandRegistration(string Key, ICommand Command);
