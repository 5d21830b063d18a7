/*
 * Draws an editor for a single-valued reference field: it reads the stored related object's id,
 * looks that object up, and either shows a no-access chip alone or hands the found object to an
 * object picker on the owning object as the current selection.
 */
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Finds and sets a single-valued association field - one stored value relating one object - with
/// an object picker on the field's target type.
/// </summary>
internal class PickerAso : IWidget
{
   private readonly DbSession _session;
   private readonly System.Guid _objId;
   private readonly IField _field;

   public PickerAso(WidgetSetup setup)
   {
      _session = setup.Session;
      _objId = setup.ObjId;
      _field = setup.Field;
   }

   public WidgetResult Draw(Gui gui, WidgetDrawContext context)
   {
      var refField = (ReferenceField) _field;
      RootEntity? selection = null;
      // With no stored value, selection stays null and the picker shows nothing chosen.
      if (_session.GetSingleAsoValue(_objId, refField.Id) is { } id)
      {
         var result = _session.LookupObj<RootEntity>(id);
         // Returning here draws no picker, so an inaccessible value cannot be changed from this
         // widget.
         if (result.Presence is ObjPresence.NoAccess)
         {
            NoAccessChip.Draw(gui);
            return WidgetResult.None;
         }
         // Any other presence leaves selection null.
         if (result.Presence is ObjPresence.Present)
            selection = result.Value;
      }
      var obj = _session.GetObjFromGuid<RootEntity>(_objId).OrThrow();
      _ = gui.ObjPickerControl(obj, refField, selection).MinWidth(0).Width(Size.Expand());
      return WidgetResult.None;
   }
}
