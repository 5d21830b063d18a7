using System.Diagnostics.CodeAnalysis;
using RalnoNia.Internal;

namespace RalnoNia;

/// <summary>
/// A unique identifier for a string (or sequence of char) that can be determined in O(1) time.
/// Using TagId's only increases performance if the string is used often as you need to hash the
/// string which could be heavy on the cpu if done repeatedly.
/// TagId's are not GC'd. They will hang around forever until the app is closed.
/// </summary>
public struct TagId : IEquatable<TagId> {
    /// <summary>
    /// Guards both maps and the counter; FromString, GetString and the Name getter take it.
    /// </summary>
    public static SimpleSpinLock Lock = new();
    public static Dictionary<string, TagId> TagMap = new Dictionary<string, TagId>();
    public static Dictionary<TagId, string> IdMap = new Dictionary<TagId, string>();
    /// <summary>
    /// Starts at 1 because Id 0 is reserved for None.
    /// </summary>
    public static int IdCounter = 1;
    public static TagId None = default;
    public static TagId Wildcard;

    public int Id;
    /// <summary>
    /// Id 0 reads as "NONE", and an id that never came from FromString reads as "UNNAMED".
    /// </summary>
    public string Name {
        get {
            if (Id == 0) return "NONE";
            Lock.Claim();
            try {
                if (IdMap.TryGetValue(this, out string str) == false) return "UNNAMED";
                return str;
            } finally {
                Lock.Release();
            }
        }
    }

    public TagId(int id) {
        Id = id;
    }

    public override int GetHashCode() {
        return Id;
    }

    public static TagId FromString(ReadOnlySpan<char> str) {
        return FromString(str.ToString());
    }

    /// <summary>
    /// Interns the string: the same text always yields the same id, and a new id is taken only
    /// under the lock.
    /// </summary>
    public static TagId FromString(string str) {
        Lock.Claim();
        TagId val;
        try {
            if (TagMap.TryGetValue(str, out val) == false) {
                val = new() { Id = IdCounter++ };
                TagMap.Add(str, val);
                IdMap.Add(val, str);
            }
        } finally {
            Lock.Release();
        }
        return val;
    } 
    
    /// <summary>
    /// Id 0 returns without taking the lock.
    /// </summary>
    public static ReadOnlySpan<char> GetString(TagId id) {
        if (id.Id == 0) return "NONE".AsSpan();
        Lock.Claim();
        try {
            if (IdMap.TryGetValue(id, out string str) == false) {
                return "UNNAMED".AsSpan();
            }
            return str.AsSpan();
        } finally {
            Lock.Release();
        }
    }
    public override string ToString() {
        return GetString(this).ToString();
    }
    
    public bool Equals(TagId other) {
        return Id == other.Id;
    }
    
    /// <summary>
    /// Runs when the type is first used, so "*" is interned before any other tag and normally
    /// receives id 1.
    /// </summary>
    static TagId() {
        Wildcard = FromString("*");
    }

    
    public static implicit operator int(TagId tag) => tag.Id;
    /// <summary>
    /// Any int converts without a check; an id that was never issued reads as "UNNAMED".
    /// </summary>
    public static implicit operator TagId(int id) => new(id);
    public static implicit operator TagId(string str) => FromString(str);
    public static implicit operator TagId(ReadOnlySpan<char> str) => FromString(str);
    public static implicit operator string(TagId tag) => tag.ToString();
    public static bool operator ==(TagId a, TagId b) => a.Id == b.Id;
    public static bool operator !=(TagId a, TagId b) => a.Id != b.Id;
}
