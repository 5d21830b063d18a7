/*
 * Defines what one command palette level lists: subclasses return results for the typed text, and
 * may seed the input, react to being dismissed unexecuted, or draw extra header UI.
 * ListSearchDefinition wraps a fixed array of entries, turning each into a SearchResult whose
 * Execute calls back with that entry, and leaves filtering to the palette.
 */
using RalnoNia;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Ui;

internal abstract class SearchDefinition(string title)
{
    public string Title = title;
    public abstract SearchResults GetSearchResults(string input);
    public virtual string InitialInput => "";
    public virtual void OnCancelled()
    {
        
    }

    public virtual void DrawCustomUi(Gui gui)
    {
        
    }
}

internal class ListSearchDefinition<T> : SearchDefinition
{
    private readonly SearchResult[] _entries;
    private readonly Action? _cancelled;

    public ListSearchDefinition(string title, Entry[] entries, Action<Entry> execute, Action cancelled = null) : base(title)
    {
        _cancelled = cancelled;
        // Entries are converted once, when the definition is built; a missing icon falls back to
        // Icons.Default.
        this._entries = entries.Select(x => new SearchResult
        {
            Execute = () => execute(x),
            Text = x.Text,
            Icon = x.Icon ?? Icons.Default,
            Shortcut = default
        }).ToArray();
    }

    public override void OnCancelled()
    {
        _cancelled?.Invoke();
    }

    /// <summary>
    /// Ignores the input and returns a constant hash; because NeedsFilterAndSorting is set, the
    /// palette filters the full list itself every frame.
    /// </summary>
    public override SearchResults GetSearchResults(string input)
    {
        return new SearchResults
        {
            NeedsFilterAndSorting = true,
            Results = _entries,
            Hash = 100
        };
    }

    public struct Entry
    {
        public string Text;
        public string? Icon;
        public T Data;
    }
}
