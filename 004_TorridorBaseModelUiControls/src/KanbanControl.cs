/*
 * A view widget over associations that uses the Kanban view kind.
 */
using Torridor.BaseModel.Entities;
using Torridor.Ui;

namespace Torridor.BaseModel.Ui.Controls;

public class KanbanControl : AssocViewWidget
{
    public KanbanControl(WidgetSetup setup) : base(setup, View.KindEnum.Kanban)
    {
    }
}
