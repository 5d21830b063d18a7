namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// When IsClosed is false, Values is not consulted and may be null.
/// </summary>
public readonly struct FieldDomain
{
  /// <summary>Whether only <see cref="Values"/> are allowed, rather than any value.</summary>
  public bool IsClosed { get; init; }
  /// <summary>The allowed values.</summary>
  public byte[][] Values { get; init; }

  /// <summary>A closed domain of the given values.</summary>
  public static FieldDomain Closed(byte[][] values) => new() { IsClosed = true, Values = values };
}
