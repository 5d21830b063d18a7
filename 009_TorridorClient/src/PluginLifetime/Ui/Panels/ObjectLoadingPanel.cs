using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using System;
using System.Runtime.CompilerServices;
using Torridor.BaseModel.Entities;
using Torridor.Ui.Controls;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// Placeholder tab for something being opened that hasn't arrived yet. It watches the record and swaps itself
/// for the real panel when it turns up.
internal sealed class ObjectLoadingPanel : IPanel, IDisposable
{
    Guid objId;
    string uri;
    ProjectScope projectScope;

    /// Latches once the swap has been queued, so a page that draws before the frame runs doesn't queue the same
    /// replacement a second time.
    bool _replacing;
    IPanel? _loaded;

    public ObjectLoadingPanel(Guid objId, string uri, ProjectScope projectScope)
    {
        this.objId = objId;
        this.uri = uri;
        this.projectScope = projectScope;
    }

    public void DrawGui(Gui gui, bool focused)
    {
        // Once the swap fell back to keeping the real panel here, this placeholder only forwards
        // to it and never looks the record up again.
        if (_loaded is not null) { _loaded.DrawGui(gui, focused); return; }

        // Looked up every frame, so the tab title and placeholder text follow the record from
        // loading to loaded, missing or not accessible.
        DbSession session = projectScope.Sync.Session;
        (ObjPresence presence, _) = session.LookupObj<RootEntity>(objId);
        if (presence == ObjPresence.OBJ_LOADED && !_replacing)
        {
            _replacing = true;
            // One frame later, so a panel never disposes itself — or the panel standing in for it —
            // while that panel is mid-draw.
            projectScope.ManagedGui.RunAfterFrame(() =>
            {
                // Built from the address rather than the record, so the replacement is whatever
                // that address routes to now; a null result leaves the placeholder as it is.
                IPanel? real = PanelUri.PanelFromUri(uri, projectScope);
                // When the placeholder can't be replaced where it is shown, it keeps the real panel and draws it itself.
                if (real is not null && projectScope.Panels?.Replace(this, real) != true) _loaded = real;
            });
        }

        PanelHost.DrawPlaceholder(gui, Title(presence), objId.ToString());
    }

    /// <summary>
    /// Until a real panel is kept, the title reflects the record's current presence.
    /// </summary>
    public string GetTitle() => _loaded?.GetTitle()
        ?? Title(projectScope.Sync.Session.LookupObj<RootEntity>(objId).Presence);

    static string Title(ObjPresence presence) => presence switch
    {
        ObjPresence.OBJ_NOACCESS => UiText.NoAccess,
        ObjPresence.OBJ_NONE => UiText.ObjectNotFound,
        _ => UiText.LoadingEllipsis,
    };

    public string GetUri() => _loaded?.GetUri() ?? uri;

    /// <summary>
    /// Only a kept real panel is disposed here; one handed to the panel host belongs to the host.
    /// </summary>
    public void Dispose() => (_loaded as IDisposable)?.Dispose();
}
