using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Widgets;

/// <summary>The document's layout blocks, shared by what validation demands of each kind of layout.</summary>
internal static class LayoutBlocks
{
  /// <summary>
  /// The blocks in a document, paired with the widgets that will build them ‚Äì a block is
  /// reported instead when its widget or its field is missing.
  /// </summary>
  public static List<( WidgetDeclaration Widget, IField? Field )> Of(
    ModelCollection model, string json, ValidationContext context, Guid jsonData )
  {
    List<( WidgetDeclaration, IField? )> result = new();
    // Controls whose ControlId is not a Guid, such as one still holding a key, are skipped without
    // being reported.
    foreach ( JsonObject control in LayoutJson.Controls( SafeJson.Parse( json ).Item1 ) )
    {
      if ( LayoutJson.Id( control[ "ControlId" ] ) is not { } widgetId )
        continue;
      if ( !model.WidgetsById.TryGetValue( widgetId, out WidgetDeclaration? widget ) )
      {
        context.Report( Severity.Error, BaseModelText.BlockWidgetMissing( widgetId ), jsonData );
        continue;
      }

      // A missing field id or the empty id means a block with no field, and it is checked as a
      // widget on its own.
      if ( LayoutJson.Id( control[ "FldId" ] ) is not { } fieldId || fieldId == Guid.Empty )
      {
        result.Add( ( widget, null ) );
        continue;
      }

      // An id that resolves to a model item that is not a field is reported just like an id that
      // is missing.
      if ( model.TryGetById<IModelItem>( fieldId, out IModelItem? item ) && item is IField field )
        result.Add( ( widget, field ) );
      else
        context.Report( Severity.Error, BaseModelText.BlockFieldMissing( fieldId ), jsonData );
    }
    return result;
  }
}
