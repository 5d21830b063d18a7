/*
 * Writes and reads a newline-separated text of server address, directory and process ID; Read
 * returns null unless there are exactly three lines and they parse as an absolute URI and an int.
 */
namespace Torridor.Core;
/// <summary>
/// Stores the CLI's local server address, record directory, and process ID.
/// </summary>
internal static class LocalServerFile
{
    public const string Name = "local-server";

    public static string Write(
        Uri address,
        string directory,
        int process) =>
        $"{address}\n{directory}\n{process}\n";

    public static (Uri Address, string Directory, int Process)? Read(string text)
    {
        // Blank lines are dropped, so an empty directory leaves two entries and the read fails.
        if (text.Split(
                '\n',
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) is not [var address, var directory, var process]
            || !Uri.TryCreate(
                    address,
                    UriKind.Absolute,
                    out Uri? uri)
                || !int.TryParse(
                        process,
                        out int id))
            return null;

        return (uri, directory, id);
    }
}
