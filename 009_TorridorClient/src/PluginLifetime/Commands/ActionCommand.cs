/*
 * Wraps a title, icon name and delegate as an ICommand that the registry can show and run. The
 * Action overload adapts a synchronous delegate by running it and returning an already completed
 * task.
 */
using System;
using System.Threading.Tasks;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

/// <summary>
/// A simple command backed by a delegate.
/// </summary>
internal sealed class ActionCommand : ICommand {
    private string title;
    private string iconName;
    private Func<Task> execute;

    public ActionCommand(string title, string iconName, Func<Task> execute) {
        this.title = title;
        this.iconName = iconName;
        this.execute = execute;
    }
    /// <summary>
    /// The wrapper lambda is not async, so an exception from execute is thrown directly out of
    /// Execute rather than returned as a faulted task.
    /// </summary>
    public ActionCommand(string title, string iconName, Action execute)
    : this(title, iconName, () => { execute(); return Task.CompletedTask; }) {
    }

    public string GetTitle() {
        return title;
    }
    public string? IconName => iconName;
    public Task Execute() {
        return execute();
    }
}
