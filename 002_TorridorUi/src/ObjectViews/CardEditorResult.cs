namespace Torridor.Ui.ObjectViews;

/// <summary>Where the card editor stands after a frame.</summary>
internal enum CardEditorResult
{
    Open,
    Saved,
    Cancelled,
}
