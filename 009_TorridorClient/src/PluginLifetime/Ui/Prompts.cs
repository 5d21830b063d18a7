/*
 * Turns the command palette into awaitable prompts: each method pushes a search definition onto
 * the palette and returns a task that completes when the user answers.
 */
using Torridor.Client.ProjectLifetime;

namespace Torridor.Client.PluginLifetime.Ui;

internal static class Prompts
{
    public static Task<string> GiveText(ProjectScope projectScope, string title, string initialValue = "")
    {
        var d = new TextInputDefinition(title, initialValue);
        projectScope.PluginScope.CommandPalette.OpenSearchDefinition(d, true);

        return d.Result;
    }

    public static Task<T> PickFromList<T>(ProjectScope projectScope, string title, T[] items,
        Func<T, string> toString, Func<T, string>? toIcon)
    {
        var tsc = new TaskCompletionSource<T>();


        var entries = items.Select(x => new ListSearchDefinition<T>.Entry
        {
            Text = toString(x),
            Icon = toIcon?.Invoke(x),
            Data = x
        }).ToArray();

        // Picking an entry completes the task with its item, and dismissing without a pick
        // completes it with default(T); TrySetResult keeps whichever happens first.
        projectScope.PluginScope.CommandPalette.OpenSearchDefinition(new ListSearchDefinition<T>(title, entries,
            entry => { tsc.TrySetResult(entry.Data); }, () => { tsc.TrySetResult(default(T)!); }), true);

        return tsc.Task;
    }
}
