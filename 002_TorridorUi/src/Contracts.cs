using RalnoNia;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Ui;

/// <summary>
/// A plugin's client side: every concrete implementation in a plugin's assembly is created and
/// configured when the plugin loads (<see cref="ClientConfigureContext"/>).
/// </summary>
public interface IClientPlugin
{
    void Configure(ClientConfigureContext ctx);
}

/// <summary>What a widget is drawn with in a layout block.</summary>
public sealed class WidgetDrawContext
{
    /// <summary>Whether the widget takes the focus this frame (the block was asked to focus its field).</summary>
    public bool Focus { get; init; }
    /// <summary>The block's height left for the widget.</summary>
    public float AvailableHeight { get; set; }
    public ValidationError[] Errors { get; set; } = [];
    /// <summary>Whether the widget may only show its value.</summary>
    public bool ReadOnly { get; set; }
    /// <summary>Whether the layout around the widget is being edited.</summary>
    public bool IsEditMode { get; init; }
    /// <summary>The selection and drag of the layout edit, while the layout is edited.</summary>
    internal LayoutEditSession? EditSession { get; init; }
    /// <summary>Whether the widget's block is selected in the layout editor.</summary>
    public bool Selected { get; init; }
    /// <summary>How many layout columns the block spans.</summary>
    public int Columns { get; init; }
}

/// <summary>
/// The editor of one table cell, kept open across frames while its cell is edited. An editor that
/// holds resources also implements <see cref="IDisposable"/>, and is disposed when the cell closes.
/// </summary>
public interface ICellEditor
{
    void Draw(Gui gui, EditContext editContext);
}

/// <summary>The options a dropdown lists: how many, which, and how each is shown.</summary>
public interface IDropDownSource<T>
{
    int Count { get; }
    T this[int index] { get; }
    GuiControls.DropDownItem Describe(T option);
}

/// <summary>A step-by-step dialog, drawn every frame through <see cref="Ext.OpenPopupWizard"/>.</summary>
public interface IWizard
{
    void Draw(Gui gui, ref Wizard wizard);
}

/// <summary>
/// Draws the editor of a widget's data options; returns whether <paramref name="data"/> changed.
/// </summary>
public delegate bool DrawDataOptions(Gui gui, IField field, ref string data, bool readOnly);

/// <summary>What a <see cref="CreationFlow"/> reports after drawing a frame.</summary>
public enum CreationStep
{
    /// <summary>Still being filled in.</summary>
    Working,
    /// <summary>Given up: nothing is created.</summary>
    Cancel,
    /// <summary>The draft is ready: create (or run) it.</summary>
    Create,
    /// <summary>Finished after creating: the flow closes.</summary>
    Done,
}

/// <summary>How serious a notification, banner or message is.</summary>
public enum MessageSeverity
{
    Info,
    Success,
    Warning,
    Error,
}

/// <summary>
/// A value picked asynchronously (a dialog, a request) and read back in a later frame: the GUI
/// opens it with the task and asks every frame whether the result has arrived.
/// </summary>
public sealed class Picker<T>
{
    private Task<T>? _task;

    /// <summary>Starts waiting for <paramref name="task"/>, replacing any earlier wait; a failure is reported as a notification.</summary>
    public void Open(Task<T> task)
    {
        _task = task;
        ClientData.Observe(task, null);
    }

    /// <summary>Whether a result is still awaited.</summary>
    public bool IsOpen() => _task is not null;

    /// <summary>The result, once, in the first frame after it has arrived.</summary>
    public bool TryGetPicked(out T value)
    {
        value = default!;
        if (_task is not { IsCompleted: true } task)
            return false;
        _task = null;
        if (!task.IsCompletedSuccessfully)
            return false;
        value = task.Result;
        return true;
    }
}
