/*
 * Shows a large preview of one field's value on one object, handing the drawing to the widget
 * registered for that field's type.
 */
using RalnoNia;
using Torridor.Client.ProjectLifetime;
using Torridor.Data.Model;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal class FieldValuePanel(ProjectScope projectScope, Guid objId, Guid fldId) : IPanel
{
    private readonly ProjectScope _projectScope = projectScope;
    private readonly Guid _objId = objId;
    private readonly Guid _fldId = fldId;

    public void DrawGui(Gui gui, bool focused)
    {
        // The field definition is looked up again on every draw, and its FieldType picks the
        // widget that draws the value.
        var fd = _projectScope.Session.ModelCollection.GetById<FieldDefinition>(_fldId);

        _projectScope.PluginScope.Widgets.FieldTypeUi(fd.FieldType)
            .DrawLargePreview(gui, _projectScope.Session, _objId, fd);
    }

    public string GetTitle()
    {
        return "TODO";
    }

    public string GetUri()
    {
        // Built from both ids, as fld/{objId}/{fldId}.
        return $"fld/{_objId}/{_fldId}";
    }
}
