namespace Torridor.DirectoryModel.FieldTypes;

using Torridor.Data.PluginInterfaces;

// ---------------------------------------------------------
// DirectoryFieldTypes
//   The shared plugin that registers the directory model's custom field types with the framework:
// the Color field type, under the key "Color", with a storage size of four bytes.
// ---------------------------------------------------------

internal sealed class DirectoryFieldTypes : ISharedPlugin
{
    /// <summary>
    /// The key "Color" and the four-byte size have to match the uint that ColorField reads and
    /// writes.
    /// </summary>
    public void Configure(SharedConfigureContext ctx)
    {
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Color",
            SizeInBytes = 4,
            Description = "A color as hexadecimal ARGB: \"#FF3366CC\".",
            Create = _ => new ColorField(),
        });
    }
}
