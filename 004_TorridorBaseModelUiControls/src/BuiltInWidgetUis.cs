/*
 * Registers the built-in widgets and field types with the client's configure context. Each widget
 * is registered under a string key together with a factory that builds it from a WidgetSetup. Each
 * field type then names a default widget by one of those keys, through a WidgetRef, and supplies a
 * Ui object that draws its table cells. The file holds 29 widget registrations and 18 field-type
 * registrations, all made in a single Configure call.
 */
using RalnoNia;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Files;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>Registers the built-in widget UIs and, for each built-in field type, its UI and default
/// widget.</summary>
internal sealed class BuiltInWidgetUis : IClientPlugin
{
	/// <summary>
	/// Every Create lambda builds a new widget from the WidgetSetup it receives. Each instance
	/// therefore keeps its own state, such as the session, object Guid and field that
	/// BooleanControl and ChipAso copy from the setup.
	/// </summary>
	public void Configure(ClientConfigureContext ctx)
	{
		// The keys are plain strings, and the field-type registrations below refer to widgets by
		// the same strings. Renaming a key here means changing the matching WidgetRef as well.
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "BlobControl",
			Create = setup => new BlobControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "BooleanControl",
			Create = setup => new BooleanControl(setup)
		});
		// ChipAso, DropdownAso, GridAso and PickerAso are registered only as selectable widgets.
		// No field type below names any of them as its default.
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "ChipAso",
			Create = setup => new ChipAso(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "CommandWidget",
			Create = setup => new CommandWidget(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "DateControl",
			Create = setup => new DateControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "DateTimeControl",
			Create = setup => new DateTimeControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "DecimalControl",
			Create = setup => new DecimalControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "DropdownAso",
			Create = setup => new DropdownAso(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "EntityTypeControl",
			Create = setup => new EntityTypeControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "EnumControl",
			Create = setup => new EnumControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "FieldRefControl",
			Create = setup => new FieldRefControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "CommandRefControl",
			Create = setup => new CommandRefControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "GalleryControl",
			Create = setup => new GalleryControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "GridAso",
			Create = setup => new GridAso(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "HistoryWidget",
			Create = setup => new HistoryWidget(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "ImageControl",
			Create = setup => new ImageControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "IntegerControl",
			Create = setup => new IntegerControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "KanbanControl",
			Create = setup => new KanbanControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "ObjectsWidget",
			Create = setup => new ObjectsWidget(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "PathLangPredicateControl",
			Create = setup => new PathLangPredicateControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "PickerAso",
			Create = setup => new PickerAso(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "PluginOverviewWidget",
			Create = setup => new PluginOverviewWidget(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "SearchResultCountWidget",
			Create = setup => new SearchResultCountWidget(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "StringListControl",
			Create = setup => new StringListControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "TextAreaControl",
			Create = setup => new TextAreaControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "TextControl",
			Create = setup => new TextControl(setup)
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "TimeControl",
			Create = setup => new TimeControl(setup)
		});
		// TreeControl is the only registration here that sets DrawDataOptions. It passes a static
		// member of TreeControl, and every other widget leaves this property unset.
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "TreeControl",
			Create = setup => new TreeControl(setup),
			DrawDataOptions = TreeControl.DrawDataOptions
		});
		ctx.RegisterWidgetUi(new WidgetUiDefinition
		{
			Key = "ValidationControl",
			Create = setup => new ValidationControl(setup)
		});

		// One Ui instance per field type is created here and reused for every cell of that type.
		// The shown ones, BlobFieldUi, BooleanFieldUi and CommandRefFieldUi, hold no fields, so
		// nothing carries over between calls.
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "Blob",
			DefaultWidget = new WidgetRef("BlobControl"),
			Ui = new BlobFieldUi()
		});
		// Boolean pairs BooleanControl, which edits the value, with BooleanFieldUi, which draws
		// table cells and the search filter.
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "Boolean",
			DefaultWidget = new WidgetRef("BooleanControl"),
			Ui = new BooleanFieldUi()
		});
		// CardLayout, Layout, Query and SettingValue all use the same TextAreaControl editor by
		// default. Each still draws its table cells through its own Ui type.
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "CardLayout",
			DefaultWidget = new WidgetRef("TextAreaControl"),
			Ui = new CardLayoutFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "Date",
			DefaultWidget = new WidgetRef("DateControl"),
			Ui = new DateFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "DateTime",
			DefaultWidget = new WidgetRef("DateTimeControl"),
			Ui = new DateTimeFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "Decimal",
			DefaultWidget = new WidgetRef("DecimalControl"),
			Ui = new DecimalFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "Enum",
			DefaultWidget = new WidgetRef("EnumControl"),
			Ui = new EnumFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "FieldRef",
			DefaultWidget = new WidgetRef("FieldRefControl"),
			Ui = new FieldRefFieldUi()
		});
		// CommandRef pairs CommandRefControl for editing with CommandRefFieldUi for table cells.
		// CommandRefFieldUi shows a hint, an all-commands label, a command name or an error text.
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "CommandRef",
			DefaultWidget = new WidgetRef("CommandRefControl"),
			Ui = new CommandRefFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "Integer",
			DefaultWidget = new WidgetRef("IntegerControl"),
			Ui = new IntegerFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "Layout",
			DefaultWidget = new WidgetRef("TextAreaControl"),
			Ui = new LayoutFieldUi()
		});
		// Link and String share TextControl as their default editor but differ in their cell Ui.
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "Link",
			DefaultWidget = new WidgetRef("TextControl"),
			Ui = new LinkFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "Query",
			DefaultWidget = new WidgetRef("TextAreaControl"),
			Ui = new QueryFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "SettingValue",
			DefaultWidget = new WidgetRef("TextAreaControl"),
			Ui = new SettingValueFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "String",
			DefaultWidget = new WidgetRef("TextControl"),
			Ui = new StringFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "StringList",
			DefaultWidget = new WidgetRef("StringListControl"),
			Ui = new StringListFieldUi()
		});
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "Time",
			DefaultWidget = new WidgetRef("TimeControl"),
			Ui = new TimeFieldUi()
		});
		// TypeRef's default widget key is EntityTypeControl; the key differs from the field-type
		// name and must be used exactly as registered above.
		ctx.RegisterFieldTypeUi(new FieldTypeUiDefinition
		{
			FieldTypeKey = "TypeRef",
			DefaultWidget = new WidgetRef("EntityTypeControl"),
			Ui = new TypeRefFieldUi()
		});
	}
}
