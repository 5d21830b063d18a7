namespace Torridor.Data;

internal sealed class UnsupportedDataVersionException
    : Exception
{
    private int dataVersion;
    private int decodableVersion;

    /// <summary>
    /// True when the data's version is above the highest one this code can decode.
    /// </summary>
    public bool Newer => dataVersion > decodableVersion;
}
