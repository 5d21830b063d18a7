using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using RalnoNia;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// The control's own query as it stood when it was read from host data, for retaining
/// across the set it is drawn over being reset.
/// </summary>
internal sealed class DefaultQuery
{
    readonly ObjectQuery _default;
    readonly string _defaultKey;

    /// <param name="initial">The query the control is drawn with, not the source
    /// query: A nested control query is a filter over the source's own one.</param>
    public DefaultQuery(ObjectQuery initial)
    {
        // Cloned because the live query is edited in place; without a copy Revert would restore
        // the edits.
        _default = initial.Clone();
        // Encoded once, so checking for a change each frame is a string comparison.
        _defaultKey = initial.Encode();
    }

    public bool IsModified(ObjectSet set) => set.QueryKey != _defaultKey;

    /// Marks a control whose query differs from its stored one, with the button
    /// that puts it back.
    public void Draw(Gui gui, ObjectSet set)
    {
        if (!IsModified(set))
            return;

        gui.TextColor = Colors.TextHint;
        gui.DrawText(UiText.Modified);
        gui.TextColor = Colors.TextSecondary;
        if (gui.IconButtonText(Icons.Undo, UiText.Revert))
            Revert(set);
    }

    public void Revert(ObjectSet set)
    {
        set.Query.CopyFrom(_default);
        // The query is changed in place, so the set has to be told to rebuild.
        set.QueryMightHaveChanged();
    }
}
