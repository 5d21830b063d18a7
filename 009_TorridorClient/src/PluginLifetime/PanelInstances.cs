using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime;

/// <summary>The running panel instances, by id: a panel's uri (carried in the side panel entry
/// or the tab widget) is parsed once to create it, and the instance is kept from then on.</summary>
internal sealed class PanelInstances : IDisposable
{
    private readonly ProjectScope _projectScope;
    private readonly Dictionary<Guid, IPanel> _panels;

    public PanelInstances(ProjectScope projectScope)
    {
        _projectScope = projectScope;
        _panels = new Dictionary<Guid, IPanel>();
    }

    public IPanel Get(Guid id, string uri)
    {
        // The uri is only read on the first request for an id; later calls return the kept
        // instance even if the uri differs.
        if (!_panels.TryGetValue(id, out IPanel? panel))
        {
            panel = Torridor.Client.PluginLifetime.Ui.Panels.PanelUri.PanelFromUri(uri, _projectScope);
            _panels[id] = panel;
        }

        return panel;
    }

    public IPanel? Find(Guid id) => _panels.GetValueOrDefault(id);

    /// <summary>Puts the panel under the id, disposing a different panel it replaces.</summary>
    public void Set(Guid id, IPanel panel)
    {
        // Disposing only when the instance differs keeps a re-Set of the same panel from disposing
        // the live one.
        if (_panels.TryGetValue(id, out IPanel? previous) && !ReferenceEquals(previous, panel))
        {
            (previous as IDisposable)?.Dispose();
        }

        _panels[id] = panel;
    }

    /// <summary>Swaps a running panel for another under the same id; false if it isn't running.</summary>
    public bool Replace(IPanel previous, IPanel panel)
    {
        // Linear search by reference; at most the first entry holding the panel is swapped.
        foreach ((Guid id, IPanel old) in _panels)
        {
            if (ReferenceEquals(old, previous))
            {
                // The loop returns right after Set, so the dictionary is never enumerated after
                // being modified.
                Set(id, panel);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Panels that do not implement IDisposable are simply dropped.
    /// </summary>
    public void Dispose()
    {
        foreach (IPanel panel in _panels.Values)
        {
            (panel as IDisposable)?.Dispose();
        }
    }
}
