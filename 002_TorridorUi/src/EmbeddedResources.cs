/*
 * Reads assembly-embedded resources fully into byte arrays and builds fonts from them by name.
 */
using System.Reflection;
using RalnoNia;

namespace Torridor.Ui;

public static class EmbeddedResources
{
  public static byte[] Read(string name)
  {
    using var stream =
      typeof(EmbeddedResources).Assembly.GetManifestResourceStream(name)
      ?? throw new FileNotFoundException($"Resource '{name}' not found.");
    // Sized from the stream length; ReadExactly throws if the stream ends early.
    var buffer = new byte[stream.Length];
    stream.ReadExactly(buffer);

    return buffer;
  }

  public static PgFont Font(string name) => PgFont.FromBytes(name, Read(name));
}
