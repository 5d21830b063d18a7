using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Ui;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Declares no members.
/// </summary>
internal class DropdownAso : IWidget
{
}
