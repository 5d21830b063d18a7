using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Ui;

/// <summary>
/// The outcome of a <see cref="IWidget.Draw"/> or <see cref="IWidget.DrawOptions"/>: whether it
/// <see cref="Saved"/>, and the <see cref="Data">data</see> now saved.
/// </summary>
public readonly record struct WidgetResult(bool Saved, string Data) {
    /// <summary>
    /// Not saved, with null data.
    /// </summary>
    public static WidgetResult None => default;

    public static WidgetResult Save(string data) => new(true, data);
}

/// <summary>An <see cref="IWidget"/>'s inputs: the current <see cref="Data"/> and editing state.</summary>
public readonly struct WidgetSetup
{
    /// <summary>The session for the widget's reads and writes.</summary>
    public required DbSession Session { get; init; }

    /// <summary>The widget's stored data, if any.</summary>
    public string? Data { get; init; }

    /// <summary>The object being edited; throws if there is none.</summary>
    public Guid ObjId => ObjIdOrNull ?? throw new InvalidOperationException("This widget was placed without an object.");

    /// <summary>The object being edited, if any.</summary>
    internal Guid? ObjIdOrNull { get; init; }

    /// <summary>The field being edited; throws if there is none.</summary>
    public IField Field => FieldOrNull ?? throw new InvalidOperationException("This widget was placed without a field.");

    /// <summary>The field being edited, if any.</summary>
    internal IField? FieldOrNull { get; init; }
}

/// <summary>The editing state of a field's control.</summary>
public class EditContext
{
    /// <summary>Whether the value has changed.</summary>
    public bool HasChanges;

    /// <summary>
    /// Whether the control should take focus when first shown.
    /// </summary>
    public bool StartFocused;

    /// <summary>
    /// Whether the control's text should be fully selected.
    /// </summary>
    public bool SelectAll;

    public void HasChanged() {
        HasChanges = true;
    }
}
