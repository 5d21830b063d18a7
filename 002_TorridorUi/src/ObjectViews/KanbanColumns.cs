using System.Linq;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// The board's button for the field its columns group by: To change it
/// when the first level's field is cleared or its dimension filter no longer fits.
/// </summary>
internal sealed class KanbanColumns
{
    GroupLevel[]? _textFor;
    string _text = "";

    public void Draw(Gui gui, DbSession session, EntityDefinition entity, ObjectSet set)
    {
        var query = set.Query;
        // Groups is replaced, not changed in place, when the query changes, so a reference check
        // is enough to reuse the label.
        if (!ReferenceEquals(_textFor, query.Groups))
        {
            _textFor = query.Groups;
            _text = query.Groups.Length == 0
                ? UiText.Columns
                : UiText.ColumnsFrom(ObjectGrouping.LevelNames(session.ModelCollection, query.Groups));
        }

        gui.TextColor = Colors.TextSecondary;
        if (!gui.IconButtonText(Icons.Layout, _text))
            return;

        var options = entity.GetAllFields().Where(HasDomain).ToArray();
        // Runs asynchronously. The pick lands on a later frame and writes into the query captured
        // now.
        ClientData.Run(UiText.ChooseColumns, async () =>
        {
            var picked = await ClientData.PickFromList(
                UiText.ColumnsFromLabel, options, x => x.Label, x => x.TypeIcon);
            if (picked == null)
                return;

            // Replaces all levels with a single one, since a board has columns from one field
            // only.
            query.Groups = [new GroupLevel { FieldId = picked.Id, IncludeEmpty = true }];
            set.QueryMightHaveChanged();
        });
    }

    /// Makes sure the board's first level groups by a field: A fresh control has none,
    /// and the build falls back to the default column only while there is no level at 
    /// all.
    public static void EnsureLevel(EntityDefinition entity, ObjectQuery query)
    {
        if (query.Groups is [var first, ..])
        {
            // Keeps only the first level and always includes empty values, so objects with no
            // value still get a column.
            query.Groups = [first with { IncludeEmpty = true }];
            return;
        }

        // With no field that has a closed domain, Groups stays empty and the board shows the
        // default column.
        if (entity.GetAllFields().FirstOrDefault(HasDomain) is { } field)
            query.Groups = [new GroupLevel { FieldId = field.Id, IncludeEmpty = true }];
    }

    public static bool HasDomain(IField field) => field switch
    {
        FieldDefinition { FieldTypeInstance: var type } => type.GetDomain().IsClosed,

        // A multiple reference cannot group a board of these objects
        ReferenceField { RefType: not RefType.Multiple } reference => true,

        _ => false,
    };
}
