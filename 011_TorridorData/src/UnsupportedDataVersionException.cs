/*
 * Reports data at a version this code cannot decode, keeping both versions for Newer.
 */
namespace Torridor.Data;

internal sealed class UnsupportedDataVersionException
    : Exception
{
    private int dataVersion;
    private int decodableVersion;

    public UnsupportedDataVersionException(int dataVersion, int decodableVersion)
        : base($"The data is at version {dataVersion}; this code decodes version {decodableVersion}.")
    {
        this.dataVersion = dataVersion;
        this.decodableVersion = decodableVersion;
    }

    /// <summary>
    /// Data at version 5 against decodable version 3 gives true; 2 against 3 gives false.
    /// </summary>
    public bool Newer => dataVersion > decodableVersion;
}
