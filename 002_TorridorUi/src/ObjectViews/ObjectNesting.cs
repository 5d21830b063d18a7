using System;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using GuiControls = Torridor.Ui.Controls.GuiControls;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// The toolbar button that nests the object set's rows into a tree's
/// containment hierarchy. Picking a tree clears the query's groups.
/// </summary>
internal sealed class ObjectNesting
{
    // Cache of button text per tree, so it is rebuilt only when the pick changes.
    private Guid? _textFor;
    /// <summary>
    /// The text is only read or rebuilt while the cached tree id matches the query's, so both
    /// fields always change together.
    /// </summary>
    private string? _text;

    public void Draw(Gui gui, DbSession session, ObjectSet set)
    {
        ObjectQuery query = set.Query;
        ModelCollection model = session.ModelCollection;

        // A null text forces the first build even when no tree is picked, since a null id would
        // otherwise match the null cache key.
        if (_text is null || _textFor != query.TreeId)
        {
            _textFor = query.TreeId;
            _text = query.TreeId is { } active &&
                    model.TryGetById<TreeDefinition>(active, out var tree)
                        ? UiText.NestedBy(tree.Label)
                        : UiText.Nest;
        }

        gui.SetTextColor(ref Colors.TextSecondary);
        if (!GuiControls.IconButtonText(gui, Icons.Folder, _text))
            return;

        // The menu lists every tree, including the one already picked, and picking it again still
        // clears the groups.
        GuiControls.OpenContextMenu(gui, menu =>
        {
            foreach (TreeDefinition tree in model.GetAll<TreeDefinition>())
                menu.Add(UiText.NestBy(tree.Label), Icons.Folder,
                         () =>
                         {
                             query.TreeId = tree.Id;
                             // Nesting and grouping don't combine, so choosing a tree drops any
                             // groups the query had.
                             query.Groups = [];
                             set.QueryMightHaveChanged();
                         });

            if (query.TreeId is not null)
                menu.Add(UiText.RemoveNesting, Icons.Cross,
                         () =>
                         {
                             // Removing the nesting leaves the groups empty; earlier groups are
                             // not brought back.
                             query.TreeId = null;
                             set.QueryMightHaveChanged();
                         });
        });
    }
}
