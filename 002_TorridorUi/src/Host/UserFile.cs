/*
 * Pairs a file name with the file's raw bytes.
 */
namespace Torridor.Ui.Host;

public readonly record struct UserFile(string Name, byte[] Bytes);
