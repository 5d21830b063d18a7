/*
 * Stores a reference to a model field as that field's guid written as UTF-16 text, and checks that
 * the guid names a field in the model. In JSON a known field appears as "EntityKey.FieldKey", and
 * ReadJson turns such a pair back into the guid text. Guid text, non-strings and anything
 * unresolved fall through to plain StringField handling.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Torridor.BaseModel.PathLayer;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes;

internal sealed class FieldRefField() : StringField() , IFieldType , IValidatedFieldType
{
    public override void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
    {
        // Only a stored guid that resolves to a field gets the key pair; anything else goes out as
        // the plain string.
        IField? field = Field(value, model);
        if (field != null)
        {
            writer.WriteStringValue(
                $"{ModelNames.KeyOf(model, field.OwningEntity)}.{ModelNames.KeyOf(field.OwningEntity, field)}"
            );
            return;
        }
        base.WriteJson(writer, value, model);
    }

    public override byte[] ReadJson(JsonElement value, ModelCollection model)
    {
        string? text;
        // Non-strings and guid text skip key resolution and are stored as the base string field
        // stores them.
        if (value.ValueKind != JsonValueKind.String || Guid.TryParse(text = value.GetString(), out _))
        {
            return base.ReadJson(value, model);
        }
        // Every dot is tried as the split, from left to right, so names containing dots still
        // resolve. "a.b.c" first tries entity "a" with field "b.c", then entity "a.b" with field
        // "c". Text with no dot, or only a leading one, skips the loop.
        int dot = text!.IndexOf('.');
        while (dot > 0)
        {
            if (
                ModelNames.ResolveType(model, text[..dot], out _) is { } owner
                && ModelNames.ResolveMember<IField>(owner, text[(dot + 1)..], "field", out _) is {
                    } field
            )
            {
                // The resolved field is stored as guid text in UTF-16, the form Field reads back
                // by viewing the bytes as chars.
                return Encoding.Unicode.GetBytes(field.Id.ToString());
            }
            dot = text.IndexOf('.', dot + 1);
        }
        return base.ReadJson(value, model);
    }

    public new Text? Validate(ReadOnlySpan<byte> value, DbSession session)
    {
        // An empty value passes. Any other value must parse as a guid and name an IField in the
        // session's model.
        if (value.Length > 0 && Field(value, session.ModelCollection) == null)
        {
            return BaseModelText.NoSuchField(Encoding.Unicode.GetString(value));
        }
        return null;
    }

    public static IField? Field(ReadOnlySpan<byte> value, ModelCollection model)
    {
        return
            Guid.TryParse(MemoryMarshal.Cast<byte, char>(value), out Guid id)
            && model.TryGetById<IField>(id, out IField? field)
            ? field
            : null;
    }
}
