using MessagePack;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A server document setting a plugin reads and writes.  Settings are type-namespaced so
/// two plugins can't collide, and Project-scoped ones are readable only by that model's users.
/// </summary>
[MessagePackObject]
public sealed record SettingDeclaration
{
    /// <summary>
    /// Key indices fix the MessagePack wire layout, so renumbering or reusing one breaks reading
    /// documents written earlier.
    /// </summary>
    [Key(0)]
    public required string Key { get; init; }

    [Key(1)]
    public SettingScope Scope { get; init; }

    [Key(2)]
    public string Description { get; init; } = "";

    /// <summary>
    /// True when Key names a set: every setting with Key + "." + suffix reads and writes
    /// separately, each with its own single-ledger claim.
    /// </summary>
    [Key(3)]
    public bool Prefix { get; init; }

    /// <summary>
    /// The wire type's JSON schema.  The client validates against this same text and
    /// never fabricates a document.
    /// </summary>
    [Key(4)]
    public required string DataSchema { get; init; }

    /// <summary>
    /// Excluded from serialization: the shape exists only in process, and the wire carries
    /// DataSchema as text instead.
    /// </summary>
    [IgnoreMember]
    public IJsonShape? Data { get; init; }

    /// <summary>True when this declaration names the key, exactly or by being its prefix.</summary>
    public bool Matches(string key)
        => Prefix ? key.StartsWith(Key, StringComparison.Ordinal) && key.Length > Key.Length : key == Key;
}
