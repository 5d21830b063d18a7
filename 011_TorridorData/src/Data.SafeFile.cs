/*
 * Reads a whole text file, returning I/O and access failures as a message instead of throwing.
 */
namespace Torridor.Data;

public static class SafeFile
{
	public static (string? Text, string? Error) ReadAllText(string path)
	{
		try
		{
			return (File.ReadAllText(path), null);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			return (null, ex.Message);
		}
	}
}
