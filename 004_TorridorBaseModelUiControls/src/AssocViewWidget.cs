using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.ObjectViews;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// The objects an association field of one object relates, shown as an embedded object view of a
/// fixed kind. The widget's data holds the view's saved default query; its source is always this
/// object's field, so one layout serves every object.
/// </summary>
public abstract class AssocViewWidget : IWidget
{
    private readonly DbSession _session;
    private readonly IField _field;
    private readonly ObjectViewBlock _block;

    protected AssocViewWidget(WidgetSetup setup, View.KindEnum kind)
    {
        _session = setup.Session;
        _field = setup.Field;
        // A blank or unreadable saved query falls back to the plain list of the field's objects.
        var query = string.IsNullOrEmpty(setup.Data) ? null : ObjectQuery.TryDecode(setup.Data.AsSpan());
        query ??= new ObjectQuery { Sources = [] };
        query.Sources = [new AssocSource { OwnerId = setup.ObjId, FieldId = setup.Field.Id }];
        _block = new ObjectViewBlock(_session, query, kind);
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        _block.Draw(gui, _session, _field.Label, context);
        return WidgetResult.None;
    }

    /// <summary>Saves the view's current query as the layout's default once the user asks to.</summary>
    public WidgetResult DrawOptions(Gui gui)
    {
        return _block.DrawOptions(gui) is { } query ? WidgetResult.Save(query.Encode()) : WidgetResult.None;
    }
}
