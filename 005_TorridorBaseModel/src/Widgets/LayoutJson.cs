using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Widgets;

/// <summary>
/// <para>Walks a layout's JSON document, operating on the parts of it a layout system wrote ‚Äì
/// each the object under a <c>LayoutControl</c> key, which names the widget's database id
/// and the id of the field it reads and writes.</para>
/// <para>A stored document names both by key instead: the full key of the field and the key of
/// the widget. <see cref="ToKeys"/> translates a document's ids to keys, and <see cref="ToIds"/>
/// translates them back.</para>
/// </summary>
internal static class LayoutJson
{
  /// <summary>Every control-placing object in the document, in document order.</summary>
  public static List<JsonObject> Controls( JsonNode node )
  {
    List<JsonObject> found = new();
    Collect( node, found );
    return found;
  }

  /// <summary>Translates a stored document's ids to keys, in place.</summary>
  public static void ToKeys( ModelCollection model, JsonNode node )
  {
    // Ids are looked up directly, but a field or widget id missing from the model is left as it
    // stands, so a stored document can hold ids and keys mixed.
    foreach ( JsonObject control in Controls( node ) )
    {
      // A placed field stores the empty id while it is not chosen yet.
      if ( Id( control[ "FldId" ] ) is { } empty && empty == Guid.Empty )
        control[ "FldId" ] = null;
      else if ( Id( control[ "FldId" ] ) is { } fieldId
             && model.TryGetById<IModelItem>( fieldId, out IModelItem? item )
             && item is IField field )
        control[ "FldId" ] = field.FullKey;

      // A widget's data is translated only when the widget itself resolves, since its data schema
      // comes from that declaration.
      if ( Id( control[ "ControlId" ] ) is { } widgetId
        && model.WidgetsById.TryGetValue( widgetId, out WidgetDeclaration? widget ) )
      {
        control[ "ControlId" ] = widget.Key;
        Data( model, control, widget, toKeys: true );
      }
    }
  }

  /// <summary>Translates stored keys to ids, in place.</summary>
  public static void ToIds( ModelCollection model, JsonNode node )
  {
    // A value that parses as a Guid is taken as an id already and left alone; only non-Guid
    // strings are looked up as keys.
    foreach ( JsonObject control in Controls( node ) )
    {
      // No field reads back as the empty id.
      if ( control[ "FldId" ] is null )
        control[ "FldId" ] = Guid.Empty.ToString();
      else if ( Key( control[ "FldId" ] ) is { } fieldKey
             && model.GetByKey<IModelItem>( fieldKey ) is IField field )
        control[ "FldId" ] = field.Id.ToString();

      // A widget key the model does not declare stays a key, and validation later sees no id for
      // that block and skips it.
      if ( Key( control[ "ControlId" ] ) is { } widgetKey
        && model.Widgets.TryGetValue( widgetKey, out WidgetDeclaration? widget ) )
      {
        control[ "ControlId" ] = widget.Id.ToString();
        Data( model, control, widget, toKeys: false );
      }
    }
  }

  /// <summary>
  /// Translates the widget's own data alongside the control, by the widget's data schema.
  /// </summary>
  private static void Data(
    ModelCollection model, JsonObject control, WidgetDeclaration widget, bool toKeys )
  {
    if ( widget.DataSchema is not { } schema || control[ "ControlData" ] is not { } data )
      return;

    JsonNode? translated = WidgetDataNames.Translate(
      model, schema, data, Listed( model, control ), toKeys, out _ );
    // Translate may return the same node after editing it in place, or a new node; only a new node
    // has to be put back.
    if ( !ReferenceEquals( translated, data ) )
      control[ "ControlData" ] = translated;
  }

  /// <summary>
  /// The error translating the control's own data to ids, if any. Translates a copy, leaving
  /// the document as it is.
  /// </summary>
  public static string? DataError(
    ModelCollection model, JsonObject control, WidgetDeclaration widget )
  {
    if ( widget.DataSchema is not { } schema || control[ "ControlData" ] is not { } data )
      return null;

    // The clone keeps a failed translation from leaving the document half rewritten.
    WidgetDataNames.Translate( model, schema, data.DeepClone(), Listed( model, control ),
      false, out string? error );
    return error;
  }

  /// <summary>The entity the control's field refers to, when its field is a reference field.</summary>
  private static EntityDefinition? Listed( ModelCollection model, JsonObject control )
  {
    // An id or a key is accepted here, because Data runs both before and after the field itself
    // has been translated.
    if ( Id( control[ "FldId" ] ) is { } fieldId )
      return model.TryGetById( fieldId, out ReferenceField? byId ) ? byId.OtherEntity : null;
    return Key( control[ "FldId" ] ) is { } fieldKey && model.GetByKey<IModelItem>( fieldKey )
      is ReferenceField byKey ? byKey.OtherEntity : null;
  }

  /// <summary>The id a node holds, or none.</summary>
  public static Guid? Id( JsonNode? node )
  {
    return node is JsonValue value && value.TryGetValue( out string? text )
      && Guid.TryParse( text, out Guid id ) ? id : null;
  }

  /// <summary>The key a node holds, when it holds a key rather than an id or nothing.</summary>
  private static string? Key( JsonNode? node )
  {
    // A string that parses as a Guid is never taken for a key, so a key shaped like a Guid cannot
    // be told apart from an id.
    return node is JsonValue value && value.TryGetValue( out string? text )
      && !Guid.TryParse( text, out _ ) ? text : null;
  }

  /// <summary>
  /// Collects every object held under a <c>LayoutControl</c> key, anywhere in the document.
  /// </summary>
  private static void Collect( JsonNode? node, List<JsonObject> found )
  {
    switch ( node )
    {
      case JsonObject obj:
        // Collection does not stop at a control; nested layouts such as tabs or groups keep their
        // controls inside its data.
        if ( obj[ "LayoutControl" ] is JsonObject control )
          found.Add( control );
        foreach ( KeyValuePair<string, JsonNode?> pair in obj )
          Collect( pair.Value, found );
        break;
      case JsonArray list:
        foreach ( JsonNode? element in list )
          Collect( element, found );
        break;
    }
  }
}
