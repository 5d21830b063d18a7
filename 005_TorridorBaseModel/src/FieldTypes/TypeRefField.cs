/*
 * Keeps StringField's storage, comparison and search, and adds a lookup of the stored id in the
 * model collection. A value that parses as a Guid but matches no type is written to JSON as its
 * plain text and fails Validate.
 */
using System.Text;
using System.Text.Json;
using Torridor.BaseModel.PathLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes;

/// <summary>A reference to an entity type, stored as the type's id. JSON shows the type's name
/// (see <see cref="ModelNames"/>), and <see cref="ReadJson"/> accepts either the name or the id.</summary>
internal sealed class TypeRefField : StringField, IValidatedFieldType {
  public override void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model) {
    var type = FindType(value, model);
    if (type is not null) writer.WriteStringValue(ModelNames.KeyOf(model, type));
    else base.WriteJson(writer, value, model);
  }

  public override byte[] ReadJson(JsonElement value, ModelCollection model) {
    // A string that already parses as a Guid skips name resolution and is stored as-is by the base
    // class. A name that cannot be resolved also passes through unchanged, and Validate later
    // rejects it.
    if (value.ValueKind is JsonValueKind.String && !Guid.TryParse(value.GetString(), out _)
        && ModelNames.ResolveType(model, value.GetString(), out _) is { } type) {
      return Encoding.Unicode.GetBytes(type.Id.ToString());
    }
    return base.ReadJson(value, model);
  }

  public Text? Validate(ReadOnlySpan<byte> value, Data.DatabaseLayer.DbSession session) {
    // An empty value counts as valid, so the field may be left unset.
    return value.Length == 0 || FindType(value, session.ModelCollection) is not null
      ? null : BaseModelText.NoSuchType(Encoding.Unicode.GetString(value));
  }

  private static EntityDefinition? FindType(ReadOnlySpan<byte> value, ModelCollection model) {
    return Guid.TryParse(Encoding.Unicode.GetString(value), out var id) && model.TryGetById(id, out EntityDefinition? type) ? type : null;
  }
}
