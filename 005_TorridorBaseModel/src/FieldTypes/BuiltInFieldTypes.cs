/*
 * Registers the base model's field types with the shared configuration context, one
 * FieldTypeDefinition each, in a single Configure call. Each definition pairs a key and a
 * description with a Create factory that turns the field's parameter string into the field type
 * object. Types with a fixed-width value also declare SizeInBytes, and those whose values can be
 * ordered declare SupportsSorting.
 */
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes;

/// <summary>Registers the built-in field types.</summary>
sealed class BuiltInFieldTypes : ISharedPlugin
{
    public void Configure(SharedConfigureContext ctx)
    {
        // Blob, Enum and String are the only factories here that use the parameter. Each takes the
        // parameterless constructor when the parameter is null or empty, so no JSON is parsed for
        // an unparameterised field. Blob leaves out SupportsSorting because BlobField.Compare
        // treats all values as equal.
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Blob", Description = "A file: an uploaded blob, {\"id\": \"<id>\", \"size\": <bytes>, \"mediaType\": \"<type>\"}, plus \"width\" and \"height\" in pixels for an image. Not ordered.",
            Create = static data => string.IsNullOrEmpty(data) ? new BlobField() : new BlobField(data)
        });
        // SizeInBytes 1 matches BooleanField, which stores one byte per value and reads an empty
        // value as false, as the description states.
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Boolean", SizeInBytes = 1, SupportsSorting = true, Description = "true or false. An unset field equals false.",
            Create = static _ => new BooleanField()
        });
        // CardLayout and the reference and structured types among the registrations below
        // (CommandRef, FieldRef, Layout, Link, Query, SettingValue, StringList, TypeRef) set
        // neither SizeInBytes nor SupportsSorting. Their descriptions carry the JSON shape clients
        // must send. The full keys named here are what CardLayoutField writes; it stores ids and
        // translates on each read and write.
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "CardLayout", Description = "How a gallery or kanban card of a type looks: a cover (None, Icon, or Field with the file field in CoverFieldId), a title field, the fields listed under it and the badges at the bottom. Fields are named by full key (InventoryTracking.Product:InventoryTracking.Name). Empty: the card is generated from the type.",
            Create = static _ => new CardLayoutField()
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "CommandRef", Description = "A command, by its key: \"BaseModel::ViewHistory\", or \"*\" for all commands that are not restricted: every plugin command. An action rule without one grants nothing.",
            Create = static _ => new CommandRefField()
        });
        // Date is the only definition here with an Icon, and it reuses the DateTime icon.
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Date", Icon = "DateTime", SizeInBytes = 4, SupportsSorting = true, Description = "A date: \"2026-11-20\".",
            Create = static _ => new DateField()
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "DateTime", SizeInBytes = 8, SupportsSorting = true, Description = "A point in time, ISO 8601: \"2026-11-20T13:56:00Z\". Without an offset it is read as UTC.",
            Create = static _ => new DateTimeField()
        });
        // The Boolean, Decimal, Enum, Integer and String descriptions each state what an unset
        // field equals, so clients know how a missing value behaves in criteria.
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Decimal", SizeInBytes = 16, SupportsSorting = true, Description = "A number: 120.5. An unset field equals 0.",
            Create = static _ => new DecimalField()
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Enum", SupportsSorting = true, Description = "One of the field's options, by key: \"Done\". An unset field equals \"\". Ordering follows the order of the options.",
            Create = static data => string.IsNullOrEmpty(data) ? new EnumField() : new EnumField(data)
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "FieldRef", Description = "A field of the model, by its type and key: \"Deal.Amount\", or \"Shop::Deal.Amount\" when the type's key is ambiguous. Empty on a field rule means all fields: every separately controlled field of its target type and its subtypes.",
            Create = static _ => new FieldRefField()
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Integer", SizeInBytes = 8, SupportsSorting = true, Description = "A whole number: 42. An unset field equals 0.",
            Create = static _ => new IntegerField()
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Layout", Description = "A block layout: a list of variants, one per column count (4, 2, 1), each a grid of blocks. A block names the widget it shows by key and, for a field widget, the field by full key; its ControlData is the widget's own data, shaped as the widget's schema in this field's value schema says.",
            Create = static _ => new LayoutField()
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Link", Description = "A link to what a tab shows: a route's path, as shared and stored (\"detail/<id>\", \"table/<type id>\", \"list/<query>\", \"search\"), with \"?tab=1\" for what the page opens on. The routes, with their templates and parameters, are at GET api/p/<project>/routes; type and field ids are in describe. Written, a type or a query's types and fields may be given by key; they are stored as ids.",
            Create = static _ => new LinkField()
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Query", Description = "A saved query as JSON: {\"sources\":[{\"$t\":\"type\",\"typId\":\"Product\"}], \"filter\":<criterion>, \"sorts\":[{\"fieldId\":\"Name\",\"descending\":false}]}. The filter is the criterion --where takes ('torridor help reading'); types and fields by key, fields relative to the sources' type.",
            Create = static _ => new QueryField()
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "SettingValue", Description = "A setting's value as JSON, shaped as the declaration of the setting's Key says. The settings there are, with their scope and the shape of their value, are under \"settings\" in this field's value schema.",
            Create = static _ => new SettingValueField()
        });
        // String's parameter goes to StringField(string). CardLayoutField derives from StringField
        // but is registered above with its parameterless form.
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "String", SupportsSorting = true, Description = "Text: \"Acme\". Equals and ordering ignore case. An unset field equals \"\".",
            Create = static data => string.IsNullOrEmpty(data) ? new StringField() : new StringField(data)
        });
        // Unlike String, whose description says comparisons ignore case, StringList's description
        // says a value criterion compares the whole list with case.
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "StringList", Description = "A list of texts in order: [\"a\",\"b\"]. A value criterion compares the whole list: Equals needs the same texts in the same order and case.",
            Create = static _ => new StringListField()
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "Time", SizeInBytes = 8, SupportsSorting = true, Description = "A time of day: \"14:30:00\".",
            Create = static _ => new TimeField()
        });
        ctx.RegisterFieldType(new FieldTypeDefinition
        {
            Key = "TypeRef", Description = "A type of the model, by key: \"Product\", or \"InventoryTracking::Product\" when the key is ambiguous.",
            Create = static _ => new TypeRefField()
        });
    }
}
