using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Widgets;

/// <summary>
/// Reports what an object layout cannot be built from, on save: a block naming a widget that is
/// not declared or a field that does not exist, a field not on the layout's type, a widget that
/// does not fit its type or field, a card layout carrying blocks, or another layout carrying
/// card data.
/// </summary>
internal sealed class ObjectLayoutValidator : IValidator<ObjectLayout>
{
  public void Validate( ObjectLayout obj, ValidationContext context )
  {
    ModelCollection model = obj.DbSession.ModelCollection;
    // Without a resolvable type no fit check is possible, so nothing is reported and the layout
    // passes.
    if ( !Guid.TryParse( obj.EntityDefinitionId, out Guid typeId )
      || !model.TryGetById( typeId, out EntityDefinition? type ) )
      return;

    if ( obj.Kind == ObjectLayout.KindEnum.Card )
    {
      // A card layout keeps its content in CardData, so any block JSON is an error, but the card
      // is still checked.
      if ( obj.JsonData.Length > 0 )
        context.Report( Severity.Error, BaseModelText.BlocksOnCardLayout, ObjectLayout.Fields.JsonData );
      // An empty or unreadable card gives nothing to check and is not reported here.
      if ( obj.CardData.Length == 0
        || SafeJson.Deserialize<CardLayout>( obj.CardData.AsSpan(), CardLayout.Options ).Item1
          is not { } card )
        return;

      foreach ( Guid fieldId in card.FieldIds() )
      {
        if ( fieldId == Guid.Empty )
          continue; // Part of a card not yet chosen.
        if ( !model.TryGetById<IModelItem>( fieldId, out IModelItem? item ) || item is not IField field )
        {
          context.Report( Severity.Error, BaseModelText.CardFieldMissing( fieldId ),
            ObjectLayout.Fields.CardData );
          continue;
        }
        // A field counts as on the type when its owner is the type or one of its ancestors.
        if ( !type.IsSubtypeOf( field.OwningEntity ) )
          context.Report( Severity.Error, BaseModelText.CardFieldNotOnType( field.FullKey, type.Key ),
                ObjectLayout.Fields.CardData );
      }
      return;
    }

    // This is reported, but the blocks are still validated so that every error appears in one
    // save.
    if ( obj.CardData.Length > 0 )
      context.Report( Severity.Error, BaseModelText.CardDataOnOtherLayout, ObjectLayout.Fields.CardData );

    foreach ( ( WidgetDeclaration widget, IField? field ) in LayoutBlocks.Of( model, obj.JsonData, context,
      ObjectLayout.Fields.JsonData ) )
    {
      // A block without a field must fit the type itself; a block with a field must fit that
      // field, and the field must belong to the type.
      if ( field is null
        ? !widget.Fits( type )
        : !type.IsSubtypeOf( field.OwningEntity ) || !widget.Fits( field ) )
      {
        context.Report( Severity.Error, BaseModelText.BlockDoesNotFit( field is null
            ? $"{widget.Key} cannot be placed on {type.Key}"
            : $"{widget.Key} cannot show {field.FullKey} on {type.Key}" ),
          ObjectLayout.Fields.JsonData );
      }
    }
  }
}
