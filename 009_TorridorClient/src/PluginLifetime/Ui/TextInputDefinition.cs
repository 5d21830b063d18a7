namespace Torridor.Client.PluginLifetime.Ui;

using System.Threading.Tasks;
using Torridor.Ui;

/// <summary>
/// A palette where the typed text is the answer -> <see cref="Result"/>.
/// </summary>
internal class TextInputDefinition : SearchDefinition
{
    private string aim;
    private readonly TaskCompletionSource<string> _result;
    private string _cachedFor;
    private SearchResult[] _cached;
    
    public TextInputDefinition(string title, string initialValue) : base(title)
    {
        this.aim = initialValue;
        _result = new TaskCompletionSource<string>();
        _cachedFor = "";
        _cached = System.Array.Empty<SearchResult>();
    }

    /// <summary>
    /// Re-calculated whenever someone asks, but cached by input. RalnoNia evaluates this function during palette
    /// rendering, so this needs to be fast O(1)
    /// </summary>
    public override SearchResults GetSearchResults(string input)
    {
        // The empty check means an empty cache is rebuilt on every call, which only costs anything
        // while the input is "".
        if (input != _cachedFor || _cached.Length == 0)
        {
            _cachedFor = input;
            // Empty input gives no result, so nothing can be executed to answer with an empty
            // string.
            _cached = input == ""
                ? System.Array.Empty<SearchResult>()
                : new []
                {
                    new SearchResult
                    {
                        // TrySetResult ignores later calls, so the first execute or cancel decides
                        // the answer and the rest are no-ops.
                        Execute = () => _result.TrySetResult(input),
                        Text = input,
                        Icon = Icons.Edit,
                        Shortcut = new Shortcut{},
                    }
                };
        }

        return new SearchResults
        {
            NeedsFilterAndSorting = false,
            Results = _cached,
            Hash = input.GetHashCode()
        };
    }

    /// <summary>User cancelled — there's no answer.</summary>
    public override void OnCancelled() => _result.TrySetResult(null);

    /// <summary>
    /// Completes with null when cancelled, otherwise with the typed text.
    /// </summary>
    public Task<string> Result => _result.Task;

    public override string InitialInput => aim;
}
