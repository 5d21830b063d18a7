/*
 * Edits a reference field as a row of object chips. Every draw refreshes an ObjectSet built from
 * this object's association. It then draws one removable chip per linked id and, when the widget
 * is editable, an input with suggestions. A picked suggestion is linked at once. A chip removal
 * and an object returned by the create picker are applied only after the chip box closes, outside
 * the loop over the set's ids.
 */
using System.Text.Json;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Controls;
using static Torridor.Ui.Host.ClientData;
using Torridor.Ui.ObjectViews;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>A referenced-object-list editor as chips: each reference renders as a removable chip, and an
/// input offers suggestions to link, create (seeded with the typed text) or edit the reference.</summary>
internal class ChipAso : IWidget
{
	private readonly DbSession _session;
	private readonly Guid _objId;
	private readonly ReferenceField _asoFld;
	private readonly ObjectSet _set;
	private readonly ObjectSuggestions _suggestions;

	public ChipAso(WidgetSetup setup)
	{
		_session = setup.Session;
		_objId = setup.ObjId;
		_asoFld = (ReferenceField)setup.Field;
		// The set's single source is this object's association through this field, so its Ids are
		// exactly the currently linked objects.
		_set = new(new()
		{
			Sources = [new AssocSource { OwnerId = setup.ObjId, FieldId = setup.Field.Id }]
		});
		_suggestions = new();
	}

	public WidgetResult Draw(Gui gui, WidgetDrawContext context)
	{
		// Refreshing on every draw makes links and unlinks from earlier draws show up here.
		_set.Update(_session);
		Picker<RootEntity?> picker = gui.GetPicker<RootEntity?>();
		EntityDefinition otherEntity = _asoFld.OtherEntity;
		Guid? removeId = null;
		// Default-initialised so the variable is assigned before ChipBox.Enter fills it through
		// its out parameter.
		Interactable interactable = default;
		using (Torridor.Ui.Controls.ChipBox.Enter(gui, context.ReadOnly, out interactable))
		{
			LayoutNode parent = gui.CurrentNode;
			foreach (Guid id in _set.Ids)
			{
				// ObjectChip returns true when that chip's remove control was used. Only one id is
				// kept, so if several chips report a removal in the same draw, the last one wins.
				if (Torridor.Ui.Controls.ChipBox.ObjectChip(gui, _session, id, !context.ReadOnly))
					removeId = id;
			}

			if (!context.ReadOnly)
			{
				ChipInput input = Torridor.Ui.Controls.ChipBox.DrawInput(gui, interactable, UiText.AddEllipsis);
				// The length check keeps the ^1 index from running on an empty array, which would
				// throw.
				if (input.RemoveLast && _set.Ids.Length > 0)
					removeId = _set.Ids[^1];
				// Suggestions get the already-linked ids and whether the current session may
				// create objects of the other entity.
				Suggestion suggestion = _suggestions.Draw(gui, _session, otherEntity, interactable, parent,
				                                          ref input, _set.Ids, Access.CanCreate(_session, otherEntity.Id));
				switch (suggestion.Action)
				{
					case SuggestionAction.Pick:
					{
						_session.LinkAso(_objId, _asoFld.Id, suggestion.ObjId, _asoFld.OtherId);
						input.Clear();
						break;
					}
					case SuggestionAction.Create:
					{
						// Create does not link anything itself. It opens a creation picker seeded
						// with the trimmed typed text, and the new object is linked at the picker
						// check below.
						picker.Open(Host.PickCreateObject(otherEntity, Creation(input.Draft.ToString().Trim())));
						input.Clear();
						break;
					}
					case SuggestionAction.Browse:
					{
						// The edit-reference action captures the owner object now, but runs
						// through Run under a label built from the field's label.
						RootEntity owner = _session.GetObjFromGuid<RootEntity>(_objId).OrThrow();
						Run(UiText.EditReference(_asoFld.Label), () => EditReference(owner, _asoFld));
						input.Clear();
						break;
					}
				}
			}
		}

		// Unlinking happens here, after the chip loop has finished.
		if (removeId != null)
			_session.UnlinkAso(_objId, _asoFld.Id, removeId.Value, _asoFld.OtherId);
		// The HasValue check is needed because the picker's result type is the nullable
		// RootEntity?.
		if (picker.TryGetPicked(out RootEntity? picked) && picked.HasValue)
			_session.LinkAso(_objId, _asoFld.Id, picked.Value.ObjId, _asoFld.OtherId);
		return WidgetResult.None;
	}

	/// <summary>Seeds a new referenced object with its owner and, when a name was typed, the value of its
	/// primary name field.</summary>
	private CreationContext Creation(string name)
	{
		CreationContext seed = new();
		seed.AddOwner(_session, _objId, _asoFld);
		// A name is seeded only when text was typed and the other entity has a primary name field.
		// The text is wrapped as a JSON string and parsed by that field type's ReadJson, so typing
		// " Red " yields the string "Red" read as that field's value.
		if (name.Length > 0 && _asoFld.OtherEntity.PrimaryNameField is { } ownerNameFld)
			seed.Values.Add(new(ownerNameFld.Id, ownerNameFld.FieldTypeInstance.ReadJson(JsonSerializer.SerializeToElement(name),
			                                                                             _session.ModelCollection)));
		return seed;
	}
}
