using System;
using System.Threading.Tasks;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.ObjectViews;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// Select one object of a type by search, to be opened. Unlike <see cref="ReferencePickerPanel"/>, the
/// result is an object rather than the links of a declared reference, so there is nothing to add to or remove
/// from. It resolves to the chosen object itself.
internal sealed class PickObjectPanel : IPanel, IDisposable
{
    readonly ProjectScope _projectScope;
    readonly string _title;
    readonly ObjectSearchBar _search;
    readonly ObjectSet _results = new();
    readonly ObjectList _list = new() { Mode = ObjectListMode.Single };
    readonly TaskCompletionSource<RootEntity?> _result = new();

    /// <summary>
    /// Private so the popup is always opened through Open, which hands out the result task.
    /// </summary>
    PickObjectPanel(ProjectScope projectScope, EntityDefinition entity, string title)
    {
        _projectScope = projectScope;
        _title = title;
        _search = new ObjectSearchBar(entity.Id);
        _search.RequestFocus();
        // An initial search fills the results, so the list is populated before anything is typed.
        _search.Search(_results);
    }

    /// Opens the picker, resolving to the chosen object, or `null` if it is closed without one.
    public static Task<RootEntity?> Open(ProjectScope projectScope, EntityDefinition entity, string title)
    {
        var panel = new PickObjectPanel(projectScope, entity, title);
        projectScope.PluginScope.Popups.Open(new PanelPopup(panel) { Width = Size.Pixels(760), Height = Size.Pixels(600), GrayBackground = false });
        return panel._result.Task;
    }

    public void DrawGui(Gui gui, bool focused)
    {
        var session = _projectScope.Session;
        gui.CurrentNode.PaddingX(20).PaddingY(10).Gap(10);

        var input = _search.Draw(gui, session, _results);
        _search.DrawFilters(gui, session, _results);
        if (_search.ShowsNothing)
        {
            _search.DrawEmptyState(gui, _results);
            return;
        }
        // Draw returns true only when an item was activated; until then the picker stays open.
        if (!_list.Draw(gui, session, _search.Type(session.ModelCollection), _results, input.Move, input.Activate))
            return;
        // The result is set before the popup closes, so closing, which may dispose the panel,
        // cannot complete the task with null first.
        _result.TrySetResult(session.GetObjFromGuid<RootEntity>(_list.Selection.Anchor).OrThrow());
        _projectScope.PluginScope.Popups.Close(this);
    }

    /// <summary>
    /// Any close without a pick resolves to null; after a pick this does nothing, as the result is
    /// already set.
    /// </summary>
    public void Dispose() => _result.TrySetResult(null);

    public string GetTitle() => _title;

    public string GetIcon() => Icons.Search;

    public string GetUri() => "pick";
}
