/*
 * Registers the built-in widgets a layout can use, all from one Configure method that makes one
 * RegisterWidget call per widget on the shared context and keeps no state of its own. Global
 * widgets (tabs, group, commands, objects, count) are not tied to a field. Most of the others name
 * the field type names they can draw in SupportedFieldTypes, or whether they take single or
 * multiple references in SupportedReferenceTypes. Several declarations attach their own data shape
 * through WithData, which the design side then stores per placed widget.
 */
using System;
using System.Collections.Generic;

using Torridor.BaseModel;
using Torridor.BaseModel.FieldTypes;
using Torridor.Data.Model;
using Torridor.Data.Querying;

namespace Torridor.BaseModel.Widgets;

/// <summary>
/// The built-in widgets a user places into design.
/// </summary>
internal sealed class BuiltInWidgetDeclarations : Torridor.Data.PluginInterfaces.ISharedPlugin
{
  /// <summary>
  /// The declarations are built and handed over in source order, and nothing here checks them.
  /// Duplicate keys or ids, or any other conflicts, are left for ctx to handle.
  /// </summary>
  public void Configure(Torridor.Data.PluginInterfaces.SharedConfigureContext ctx)
  {
    // Tabs and Group take their ids from BuiltInWidgets constants instead of inline Guid literals,
    // so code that names BuiltInWidgets.Tabs or BuiltInWidgets.Group matches these registrations.
    // Both are global, growable containers that carry typed data (TabsData, GroupData).
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "TabsWidget", Name = "Tabs", Id = BuiltInWidgets.Tabs, Icon = "Layout",
      Context = WidgetContext.Global, Width = 4, Height = 4, Growable = true,
    }.WithData<TabsData>());

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "GroupWidget", Name = "Group", Id = BuiltInWidgets.Group, Icon = "Folder",
      Context = WidgetContext.Global, Width = 4, Height = 2, Growable = true,
    }.WithData<GroupData>());

    // Blob sets only Height 4 and leaves Width at the declaration's default. Image, further down,
    // also lists "Blob", so a Blob field has two widgets here that can draw it.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "BlobControl", Name = "Blob", Id = new Guid("805f9098-f933-41f5-9b02-35bcffe66418"),
      Icon = "Blob", SupportedFieldTypes = [ "Blob" ],
      Height = 4, Growable = true,
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "BooleanControl", Name = "Boolean", Id = new Guid("a8f45c1b-6b5a-43d0-91b1-8f087ec7be6c"),
      Icon = "Boolean", SupportedFieldTypes = [ "Boolean" ],
    });

    // Chip names no field type; it binds to reference fields that hold many targets, as Grid,
    // Gallery and Kanban also do.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "ChipAso", Name = "Chip", Id = new Guid("86a4b5f1-5876-4262-bd6a-52244756d95c"),
      Icon = "Tags", Width = 4, SupportedReferenceTypes = [ ReferenceSupport.Multi ],
    });

    // Commands is global, 4 wide by 1 high, and its per-widget data is a plain list of
    // ActionButton items rather than a dedicated data class.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "CommandWidget", Name = "Commands", Id = new Guid("f7bc16ba-16b9-4582-b895-fd1ba0dcda70"),
      Context = WidgetContext.Global, Width = 4, Height = 1,
    }.WithData<List<ActionButton>>());

    // DateTime, Date and Time are three separate field type names, and each gets its own widget.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "DateTimeControl", Name = "DateAndTime", Id = new Guid("f45f2ca0-1d6f-497f-a338-39200e584178"), Icon = "DateTime",
      SupportedFieldTypes = [ "DateTime" ],
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "DateControl", Name = "Date", Id = new Guid("8a4d2f6e-3c1b-4e7a-9f0d-5b6c7e8f9a01"),
      Icon = "Date", SupportedFieldTypes = [ "Date" ],
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "TimeControl", Name = "Time", Id = new Guid("2c7e9b14-6d3a-4f85-b0e2-7a1c3d5f8b42"),
      Icon = "Time", SupportedFieldTypes = [ "Time" ],
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "DecimalControl", Name = "DecimalNumber", Id = new Guid("033c47b7-813c-4bf7-bcd4-b511ed96d4cf"), Icon = "Decimal",
      SupportedFieldTypes = [ "Decimal" ],
    });

    // Dropdown and Picker both take single references, so either can draw the same reference
    // field.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "DropdownAso", Name = "Dropdown", Id = new Guid("c7c075f7-d686-4ecd-ae7c-01796f287484"), Icon = "Dropdown",
      SupportedReferenceTypes = [ ReferenceSupport.Single ],
    });

    // EntityType, FieldRef and CommandRef share the "EntityType" icon and differ only in the field
    // type name they accept.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "EntityTypeControl", Name = "EntityType", Id = new Guid("5d0c2e7a-4b1f-4f63-9a8e-2c7b6d1e9f04"),
      Icon = "EntityType", SupportedFieldTypes = [ "TypeRef" ],
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "FieldRefControl", Name = "FieldRef", Id = new Guid("6b1e4f3a-9c2d-4a87-b5e0-3d8f7a2c1e64"),
      Icon = "EntityType", SupportedFieldTypes = [ "FieldRef" ],
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "CommandRefControl", Name = "CommandRef", Id = new Guid("80a96110-4db0-4f99-8b6f-dfc7b0760150"),
      Icon = "EntityType", SupportedFieldTypes = [ "CommandRef" ],
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "EnumControl", Name = "Options", Id = new Guid("3e3c3afc-3b18-4ee7-9f9b-210793f41b83"), Icon = "Enum",
      SupportedFieldTypes = [ "Enum" ],
    });

    // Grid, Gallery, Kanban, Tree and Validations set DrawsOwnLabel, so each of them draws its
    // label itself.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "GridAso", Name = "Grid", Id = new Guid("bf64ca30-66ae-4acc-b8dd-1a37483e4f42"),
      Icon = "ViewGrid", Width = 4, Height = 3, SupportedReferenceTypes = [ ReferenceSupport.Multi ],
      Growable = true, DrawsOwnLabel = true,
    });

    // History is a Local widget with no data shape and no field binding.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "HistoryWidget", Name = "History", Id = new Guid("9c17e5a8-4b30-42d6-8e79-1f0a63c5d842"),
      Context = WidgetContext.Local, Width = 4, Height = 2, Growable = true,
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "ImageControl", Name = "Image", Id = new Guid("4bbf97ef-d4e6-4214-a4a5-0d0f1b192312"),
      Icon = "Image", SupportedFieldTypes = [ "Blob" ], Width = 2, Height = 2,
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "IntegerControl", Name = "Integer", Id = new Guid("556a1c75-fdf1-4dbb-a0f5-ca7d712b9b85"), Icon = "Integer",
      SupportedFieldTypes = [ "Integer" ],
    });

    // Gallery and Kanban both carry a ReferenceQuery and call WithData with true. Objects and the
    // count widget do the same with their own types, while Tabs, Group, Commands and Tree call it
    // without an argument.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "GalleryControl", Name = "Gallery", Id = new Guid("c0d3a5e2-4b1f-4f86-9a57-2e8b6d14f7a9"),
      Icon = "ViewGallery", Width = 4, Height = 3, SupportedReferenceTypes = [ ReferenceSupport.Multi ],
      Growable = true, DrawsOwnLabel = true,
    }.WithData<ReferenceQuery>(true));

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "KanbanControl", Name = "Kanban", Id = new Guid("3f33a496-f810-44bb-813f-13fa31af6e3b"),
      Icon = "ViewKanban", SupportedReferenceTypes = [ ReferenceSupport.Multi ],
      Growable = true, DrawsOwnLabel = true,
    }.WithData<ReferenceQuery>(true));

    // Objects is global, 4 by 4, and takes an ObjectsDefinition as its data, but unlike Tabs it
    // does not set Growable.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "ObjectsWidget", Name = "Objects", Id = new Guid("8d2f5a61-3c47-4e9b-b0a2-6f1e9c7d4b38"),
      Icon = "ViewGrid", Context = WidgetContext.Global, Width = 4, Height = 4,
    }.WithData<ObjectsDefinition>(true));

    // PathLangPredicate accepts "String", as TextArea and Text also do, so a String field has
    // three candidates among these declarations.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "PathLangPredicateControl", Name = "PathLangPredicate", Id = new Guid("8b3e5f21-7c4a-4d9e-b6f0-1a2c3d4e5f60"),
      Icon = "Filter", Height = 3, Growable = true, SupportedFieldTypes = [ "String" ],
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "PickerAso", Name = "Picker", Id = new Guid("1a7d0523-7da3-4dbb-8841-60482c447391"), Icon = "Search",
      SupportedReferenceTypes = [ ReferenceSupport.Single ],
    });

    // AppliesTo narrows PluginOverview to the "BaseModel::Plugin" type, on top of its Local
    // context.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "PluginOverviewWidget", Name = "PluginOverview", Id = new Guid("9b8ec930-c977-4251-9cb2-9bae6321d8f3"),
      Context = WidgetContext.Local, Width = 4, Height = 2,
      AppliesTo = [ "BaseModel::Plugin" ], Growable = true,
    });

    // The count widget is the smallest declared, 1 by 1, and takes a CounterDefinition as its
    // data.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "SearchResultCountWidget", Name = "CountWidget", Id = new Guid("016c445b-fe48-4171-a30f-bbd20f633b90"),
      Context = WidgetContext.Global, Width = 1, Height = 1,
    }.WithData<CounterDefinition>(true));

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "StringListControl", Name = "TextList", Id = new Guid("b71f30c5-2a48-4d96-8e13-6c05a9d472fe"), Icon = "ViewList",
      SupportedFieldTypes = [ "StringList" ],
    });

    // TextArea accepts five field type names, among them "Query", "Layout" and "CardLayout", so
    // these text-held values can be edited as multi-line text. It is 4 by 2 and growable.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "TextAreaControl", Name = "TextArea", Id = new Guid("46a4f8a3-12b8-4681-9c2e-a0aaa63fd30d"), Icon = "TextArea",
      SupportedFieldTypes = [ "String", "Query", "Layout", "CardLayout", "SettingValue" ],
      Width = 4, Height = 2, Growable = true,
    });

    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "TextControl", Name = "Text", Id = new Guid("0ba7478a-e8a3-4a0f-adde-9a6208e5cd6e"), Icon = "String",
      SupportedFieldTypes = [ "String", "Link" ],
    });

    // Tree is the only widget here that lists both Single and Multi references, and it carries
    // TreeOptions as its data.
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "TreeControl", Name = "Tree", Id = new Guid("d753aad7-b634-4671-aedd-79ecb97af09f"), Icon = "Tree",
      Width = 4, Height = 3,
      SupportedReferenceTypes = [ ReferenceSupport.Single, ReferenceSupport.Multi ],
      Growable = true, DrawsOwnLabel = true,
    }.WithData<TreeOptions>());

    // Validations takes multiple references, and AppliesTo limits it to the one field path
    // "BaseModel::RootEntity.BaseModel::Validations".
    ctx.RegisterWidget(new Torridor.Data.PluginInterfaces.WidgetDeclaration {
      Key = "ValidationControl", Name = "Validations", Id = new Guid("282a81c4-f55d-4025-aeb7-a6f6dd018cf3"),
      Width = 4, Height = 2, SupportedReferenceTypes = [ ReferenceSupport.Multi ],
      AppliesTo = [ "BaseModel::RootEntity.BaseModel::Validations" ],
      Growable = true, DrawsOwnLabel = true,
    });
  }
}
