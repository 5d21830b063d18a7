using System.Buffers;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes;

/// <summary>
/// Values are stored as UTF-16 bytes (Encoding.Unicode); ordering, equality, matching and index
/// keys all ignore case.
/// </summary>
internal class StringField : IFieldType, IIndexedFieldType, ISearchableFieldType {
  private Parameter _parameter;

  /// <summary>Only the start of a value is indexed (a 495-byte key allows 247 characters), so an index
  /// lookup of a longer query matches on these characters and then checks every candidate in full.</summary>
  private const int MaxIndexedChars = 247;

  public StringField() {
    _parameter = new Parameter() { Type = Type.None };
  }

  /// <summary>
  /// The parameter is JSON naming public fields, with the enum written by name, for example
  /// {"Type":"EMail"}.
  /// </summary>
  public StringField(string param) {
    var options = new JsonSerializerOptions() { IncludeFields = true };
    options.Converters.Add(new JsonStringEnumConverter());
    _parameter = JsonSerializer.Deserialize<Parameter>(param, options);
  }
  
  public void GenerateProperty(SourceBuilder sourceBuilder, string propertyName, bool readOnly) {
    Data.Model.FieldType.GenerateSimpleProperty(sourceBuilder, readOnly, "string", propertyName,
                                           $"DbSession.GetStringFldValue(ObjId, Fields.{propertyName})",
                                           $"DbSession.SetFldValue(ObjId, Fields.{propertyName}, Encoding.Unicode.GetBytes(value))");
  }

  public string ConvertToString(ReadOnlySpan<byte> value) {
    return Encoding.Unicode.GetString(value);
  }

  public virtual void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model) {
    // An empty value is written as null, and ReadJson turns null back into an empty value.
    if (value.Length == 0) {
      writer.WriteNullValue();
    }
    else {
      writer.WriteStringValue(Encoding.Unicode.GetString(value));
    }
  }

  public virtual byte[] ReadJson(JsonElement value, ModelCollection model) {
    // Any non-string JSON, null included, becomes the empty value.
    return value.ValueKind is JsonValueKind.String ? Encoding.Unicode.GetBytes(value.GetString() ?? "") : [];
  }

  public virtual JsonObject ValueSchema(ModelCollection model) {
    return new JsonObject() { ["type"] = "string" };
  }

  public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) {
    return CultureInfo.InvariantCulture.CompareInfo.Compare(MemoryMarshal.Cast<byte, char>(a), MemoryMarshal.Cast<byte, char>(b), CompareOptions.IgnoreCase);
  }

  public bool Equal(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) {
    return MemoryMarshal.Cast<byte, char>(a).Equals(MemoryMarshal.Cast<byte, char>(b), StringComparison.OrdinalIgnoreCase);
  }

  public ISearchFilter CreateDefaultFilter() {
    return new StringSearchFilter();
  }

  public System.Type FilterType { get => typeof(StringSearchFilter); }

  public bool Match(ISearchFilter filter, ReadOnlySpan<byte> value) {
    return ((StringSearchFilter)filter).Matches(MemoryMarshal.Cast<byte, char>(value));
  }

  /// <summary>A value is indexed case-folded three ways, told apart by the first key byte: whole forward
  /// (for exact and prefix lookups), whole reversed (for suffix lookups) and as three-character grams
  /// (for substrings).</summary>
  public void GetIndexKeys(ReadOnlySpan<byte> value, FieldIndexKeys keys) {
    var text = MemoryMarshal.Cast<byte, char>(value);
    // Values up to 256 characters are folded on the stack; longer ones go to the heap so stack use
    // stays bounded.
    var folded = text.Length <= 256 ? stackalloc char[text.Length] : new char[text.Length];
    text.ToLowerInvariant(folded);
    // One kind byte plus 247 UTF-16 characters makes 495 bytes. Every key is written into this one
    // buffer, so each is added before the next write overwrites it.
    Span<byte> buffer = stackalloc byte[1 + MaxIndexedChars * 2];
    keys.Add(WriteKey(IndexKeyKind.Forward, folded, buffer));
    keys.Add(WriteKey(IndexKeyKind.Reverse, folded, buffer));
    // A value of n characters gives n-2 grams, for example "abcd" gives "abc" and "bcd". Values
    // under three characters give none.
    for (int i = 0; i + 3 <= folded.Length; i++) keys.Add(WriteKey(IndexKeyKind.NGram, folded.Slice(i, 3), buffer));
  }

  private enum IndexKeyKind : byte { Forward, Reverse, NGram }

  private static ReadOnlySpan<byte> WriteKey(IndexKeyKind kind, ReadOnlySpan<char> text, Span<byte> buffer) {
    int length = Math.Min(text.Length, MaxIndexedChars);
    buffer[0] = (byte)kind;
    var chars = MemoryMarshal.Cast<byte, char>(buffer.Slice(1, length * 2));
    if (kind == IndexKeyKind.Reverse) {
      // This takes the last characters in reverse order, for example "hello" gives "olleh", so a
      // suffix query becomes a prefix lookup on these keys.
      for (int i = 0; i < length; i++) chars[i] = text[text.Length - 1 - i];
    }
    else {
      text.Slice(0, length).CopyTo(chars);
    }
    return buffer.Slice(0, 1 + length * 2);
  }

  /// <summary>Whole-value and prefix matches always use the index; a substring or fuzzy match needs a
  /// query with at least one three-character gram.</summary>
  public bool CanSearchIndex(object filter) {
    var stringFilter = (StringSearchFilter)filter;
    // A shorter Contains or Fuzzy query has no gram to look up.
    return stringFilter.Type is StringMatchType.Exactly or StringMatchType.StartsWith or StringMatchType.EndsWith
           || stringFilter.Value.Length >= 3;
  }

  public bool SearchIndex(object filter, FieldIndexReader index, Func<Guid, bool> addResult) {
    var stringFilter = (StringSearchFilter)filter;
    // The query is folded the same way the keys were.
    string query = stringFilter.Value.ToLowerInvariant();
    // A query as long as the indexed prefix may hit values that only share that prefix, so those are checked in full.
    Func<Guid, bool> report = query.Length < MaxIndexedChars ? addResult : id => !stringFilter.Matches(MemoryMarshal.Cast<byte, char>(index.GetValue(id))) || addResult(id);
    Span<byte> keys = stackalloc byte[1 + MaxIndexedChars * 2];
    switch (stringFilter.Type) {
      case StringMatchType.Exactly: return index.Exact(WriteKey(IndexKeyKind.Forward, query.AsSpan(), keys), report);
      case StringMatchType.StartsWith: return index.Prefix(WriteKey(IndexKeyKind.Forward, query.AsSpan(), keys), report);
      case StringMatchType.EndsWith: return index.Prefix(WriteKey(IndexKeyKind.Reverse, query.AsSpan(), keys), report);
      case StringMatchType.Contains: {
        // Intersect the candidate sets of the query's three-character substrings, one gram at a time.
        var candidates = new HashSet<Guid>();
        var next = new HashSet<Guid>();
        for (int i = 0; i + 3 <= query.Length; i++) {
          // The first gram seeds the set; each later gram keeps only ids already in it.
          bool first = i == 0;
          index.Exact(WriteKey(IndexKeyKind.NGram, query.AsSpan(i, 3), keys), id => {
            if (first || candidates.Contains(id)) next.Add(id);
            return true;
          });
          (next, candidates) = (candidates, next);
          next.Clear();
          // Once no candidate is left, later grams cannot add one back.
          if (candidates.Count == 0) return true;
        }
        foreach (var id in candidates) {
          // A value missing the query could still contain its trigrams at different places.
          if (!(stringFilter.Matches(MemoryMarshal.Cast<byte, char>(index.GetValue(id))) && !addResult(id))) continue;
          // A false from addResult stops the search, and that false is returned.
          return false;
        }
        return true;
      }
      case StringMatchType.Fuzzy: {
        // Score each candidate by the share of the query's three-character grams it contains.
        var found = new Dictionary<Guid, int>();
        // An id is counted once per query gram it appears under, so a gram repeated in the query
        // counts each time.
        for (int i = 0; i + 3 <= query.Length; i++) index.Exact(WriteKey(IndexKeyKind.NGram, query.AsSpan(i, 3), keys), id => { CollectionsMarshal.GetValueRefOrAddDefault(found, id, out _)++; return true; });
        // A query of n characters has n-2 grams; "hello" has 3, so a value sharing 2 of them
        // scores 0.67.
        int maxGrams = query.Length - 2;
        foreach (var (id, grams) in found) {
          // Fuzzy hits are reported on their score alone, without a full Matches check.
          if (grams / (float)maxGrams < stringFilter.FuzzyCutoff) continue;
          if (!addResult(id)) {
            return false;
          }
        }
        return true;
      }
      // Any other match type is rejected.
      default: throw new ArgumentOutOfRangeException();
    }
  }

  /// <summary>
  /// This holds public fields, which is why the constructor sets IncludeFields.
  /// </summary>
  public class Parameter {
    public Type Type;
  }

  public enum Type {
    None,
    PhoneNumber,
    EMail,
    URL
  }
}
