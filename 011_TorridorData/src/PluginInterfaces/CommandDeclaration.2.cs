using MessagePack;
namespace Torridor.Data.PluginInterfaces;
/// <summary>
/// The numeric keys fix the serialized layout, so existing keys must never be renumbered or reused.
/// </summary>
[MessagePackObject]
public sealed record CommandDeclaration()
{
  /// <summary>Stable key of the command.</summary>
  [Key(0)]
  public required string Key { get; init; }
  /// <summary>Display name.</summary>
  [Key(1)]
  public required string Name { get; init; }
  [Key(2)]
  public string? Icon { get; init; }
  /// <summary>Type this command can be invoked on; empty for a global command.</summary>
  [Key(3)]
  public Guid BoundType { get; init; }
  /// <summary>Input the command asks for; Guid.Empty for none.</summary>
  [Key(4)]
  public Guid Input { get; init; }
  [Key(5)]
  public bool Restricted { get; init; }
  /// <summary>
  /// Set only internally and never serialized, so it is always false after deserializing.
  /// </summary>
  [IgnoreMember]
  public bool BuiltIn { get; internal init; }
  [IgnoreMember]
  public bool IsBound => BoundType != Guid.Empty;
}
