using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Widgets;

/// <summary>
/// Reports what a dashboard's layout cannot be built from, on save ‚Äì a field on it, which it
/// has no object for, or a widget meant for an object.
/// </summary>
internal sealed class DashboardValidator : IValidator<Dashboard>
{
  public void Validate( Dashboard obj, ValidationContext context )
  {
    foreach ( ( WidgetDeclaration widget, IField? field ) in LayoutBlocks.Of(
      obj.DbSession.ModelCollection, obj.JsonData, context, Dashboard.Fields.JsonData ) )
    {
      // Any real field is an error, because a dashboard has no object to read it from; an empty
      // field id arrives here as null.
      if ( field is not null )
        context.Report( Severity.Error,
          BaseModelText.BlockDoesNotFit( $"{field.FullKey} is a field, which a dashboard has no object for" ),
          Dashboard.Fields.JsonData );
      else if ( !widget.Fits() )
        context.Report( Severity.Error,
          BaseModelText.BlockDoesNotFit( $"{widget.Key} needs an object, which a dashboard does not have" ),
          Dashboard.Fields.JsonData );
    }
  }
}
