/*
 * Draws the inspector column of the model graph panel for the current selection, which is an
 * entity, a field or one end of a reference. DrawInspector first draws a divider and a raised,
 * input-blocking surface, then shows a hint when nothing is selected, or a header plus the
 * inspector that matches `_selection.Kind` inside a scroll view. Each inspector reads the selected
 * definition, makes its controls read-only when `ModelDraft.IsEditable` refuses the owning model,
 * and turns every `Changed` result into a call on `_projectScope.ModelDraft` keyed by the
 * definition's id. The candidate lists `_parentCandidates`, `_statusFieldCandidates` and
 * `_controlCandidates` are cleared and refilled on each draw before they are wrapped in dropdown
 * sources. Delete and close actions reset `_selection` to default, so the next frame falls back to
 * the hint.
 */
using RalnoNia;
using System;
using System.Numerics;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using Torridor.Data;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.BaseModel;
using Torridor.BaseModel.FieldTypes;
using Torridor.BaseModel.Routes;
using Torridor.Client.Shared.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using static Torridor.Ui.Controls.GuiControls;
using static Torridor.Ui.LocExtensions;
using static RalnoNia.StateScopeExtensions;

namespace Torridor.Client.PluginLifetime.Ui.Panels.ModelGraph;

internal partial class ModelGraphPanel
{
    // -----------------------------------------------------------------------------------
    // Inspector
    // -----------------------------------------------------------------------------------

    private void DrawInspector(Gui gui)
    {
        // A one-pixel-wide node that forms the divider between the canvas and the inspector.
        using (gui.Node(1, Size.Expand()).Enter())
            Drawing.DrawBackgroundRect(gui, in Colors.SurfaceActive);

        using var inspector = gui.Node(320, Size.Expand()).Enter();
        // Cards take z indices from the canvas base plus one plus their list index, so base +
        // `_nodes.Count` + 3 keeps the inspector above any card that is dragged under it. The
        // toolbar uses the same offset.
        gui.SetZIndex(gui.State.ZIndex + _nodes.Count + 3);
        // Stops clicks and drags on the inspector from reaching the canvas behind it, where they
        // would pan the view or move cards.
        gui.CurrentNode.GetInteractable().PreventInputPropagation();
        Drawing.DrawBackgroundRect(gui, in Colors.Surface);

        // The header and scroll view are drawn only for a real selection, so the title and
        // subtitle switches never reach their empty fallback from this path.
        if (_selection.Kind == SelectionKind.None)
        {
            using (gui.Node(Size.Expand()).ContentAlign(0.5f).Padding(24).Enter())
            {
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextHint);
                gui.DrawText((string)UiText.SelectEntityFieldOrReference);
            }
            return;
        }
        DrawInspectorHeader(gui);

        var scrollNode = gui.Node(Size.Expand());
        using var scrollScope = gui.EnterScrollView(scrollNode);
        using (gui.Node().Width(Size.Expand()).Padding(12).Gap(12).Enter())
        {
            // `None` needs no case because it returned above.
            switch (_selection.Kind)
            {
                case SelectionKind.Entity: DrawEntityInspector(gui, _selection.Entity); break;
                case SelectionKind.Field: DrawFieldInspector(gui, _selection.Field); break;
                case SelectionKind.Reference: DrawReferenceInspector(gui, _selection.Reference); break;
            }
        }
    }

    private void DrawInspectorHeader(Gui gui)
    {
        using (gui.Node().Width(Size.Expand()).Padding(12).FlowX().Gap(9).ContentAlignY(0.5f).Enter())
        {
            using (gui.Node(26, 26).ContentAlign(0.5f).Enter())
            {
                gui.DrawSdBackgroundRect(5).SolidColor(Colors.SurfaceHover);
                // Only an entity selection has its own icon. Fields, references and entities with
                // a null `Icon` fall back to `Icons.Default`.
                Icons.DrawIcon(gui, _selection.Kind == SelectionKind.Entity ? _selection.Entity.Icon ?? Icons.Default : Icons.Default, 13, Colors.TextLabel);
            }
            using (gui.Node().Gap(2).Enter())
            {
                using (gui.Node().Enter())
                {
                    gui.SetTextFont(Fonts.FontSemiBold);
                    gui.SetTextSize(15);
                    gui.SetTextColor(Colors.TextTitle);
                    gui.DrawText(InspectorTitle());
                }
                using (gui.Node().Enter())
                {
                    gui.SetTextSize(11);
                    gui.SetTextColor(Colors.TextHint);
                    gui.DrawText(InspectorSubtitle());
                }
            }
            gui.Node().Width(Size.Expand());
            // A default `Selection` has `Kind == None`, so closing shows the empty-state hint on
            // the next frame.
            if (gui.IconButton(Icons.Cross, tooltip: UiText.Close))
                _selection = default;
        }
    }

    private string InspectorTitle() => _selection.Kind switch
    {
        SelectionKind.Entity => _selection.Entity.Label,
        SelectionKind.Field => _selection.Field.Label,
        SelectionKind.Reference => _selection.Reference.Label,
        _ => ""
    };

    /// <summary>
    /// The subtitle qualifies the selection with its owner's key. Fields and references pass both
    /// the owning entity's key and their own key.
    /// </summary>
    private string InspectorSubtitle() => _selection.Kind switch
    {
        SelectionKind.Entity => (string)UiText.EntityHeader(_selection.Entity.Key),
        SelectionKind.Field => (string)UiText.FieldHeader(_selection.Field.OwningEntity.Key, _selection.Field.Key),
        SelectionKind.Reference => (string)UiText.ReferenceHeader(_selection.Reference.OwningEntity.Key, _selection.Reference.Key),
        _ => ""
    };

    /// <summary>
    /// A full-width note row with an accent background and an info icon, used for the declared-on,
    /// from-plugin and key-pair notes.
    /// </summary>
    private static void DrawInfoStrip(Gui gui, string text)
    {
        using (gui.Node().Width(Size.Expand()).Padding(8).FlowX().Gap(7).ContentAlignY(0.5f).Enter())
        {
            gui.DrawSdBackgroundRect(4).SolidColor(Colors.AccentFaint).Stroke(Colors.AccentBorder);
            Icons.DrawIcon(gui, Icons.Info, 12, Colors.Accent);
            gui.SetTextSize(11);
            gui.SetTextColor(Colors.TextSecondary);
            gui.DrawText(text);
        }
    }

    /// <summary>
    /// Edits the label of `item` in the current UI language. The row is skipped when no language is
    /// set or the pseudo-language is active. A missing label shows as an empty box, and any edit is
    /// stored under the language and `fullKey`.
    /// </summary>
    private void DrawLabelInput(Gui gui, ILabeled item, string fullKey)
    {
        if (Loc.Language.Length == 0 || Loc.IsPseudo) return;
        var labelInput = gui.DrawLabeledInput(UiText.NameInLanguage(Loc.Language),
            Loc.LabelIn(item, Loc.Language) ?? "");
        if (labelInput.Changed)
            _projectScope.ModelDraft.SetLabel(Loc.Language, fullKey, labelInput.Value);
    }

    private void DrawEntityInspector(Gui gui, EntityDefinition entity)
    {
        var draft = _projectScope.ModelDraft;
        // Checked once per draw. Every input below is made read-only from this value, and the
        // delete button is withheld when it is false.
        var editable = draft.IsEditable(entity.Model);

        var nameInput = gui.DrawLabeledInput((string)UiText.Name, entity.DefaultName,
            new TextInputOptions { Readonly = !editable });
        // Edits go through the draft by id because the definitions are replaced whenever the
        // collection is rebuilt.
        if (nameInput.Changed)
            draft.RenameEntity(entity.Id, nameInput.Value);

        DrawLabelInput(gui, entity, entity.FullKey);
        DrawReadonlyLabeledInput(gui, (string)UiText.Key, entity.Key);

        using (gui.ControlGrouping((string)UiText.Inheritance).Enter())
        {
            // Parent candidates come from the non-link entities. Any candidate that
            // `IsSubtypeOf(entity)` reports as true is left out of the dropdown.
            _parentCandidates.Clear();
            foreach (var candidate in _projectScope.PluginScope.DraftCollection.Collection.EntityDefinitionsWithoutLinks)
                if (!candidate.IsSubtypeOf(entity))
                    _parentCandidates.Add(candidate);
            // The source wraps a span over the list's current storage, so the list must not change
            // while this dropdown is drawn. It is refilled just above.
            EntityDropDownSource source = new(CollectionsMarshal.AsSpan(_parentCandidates));
            var parentInput = gui.DrawLabeledDropDown<EntityDefinition, EntityDropDownSource>(UiText.Parent, source,
                entity.Parent, new() { AllowNone = true, Readonly = !editable, HasIcons = true });
            if (parentInput.Changed)
                draft.SetEntityParent(entity.Id, parentInput.Value);
            var abstractInput = gui.DrawLabeledCheckbox(UiText.IsAbstract, entity.IsAbstract, !editable);
            if (abstractInput.Changed)
                draft.SetEntityAbstract(entity.Id, abstractInput.Value);
            var inputInput = gui.DrawLabeledCheckbox(UiText.IsInput, entity.IsInput, !editable);
            if (inputInput.Changed)
                draft.SetEntityInput(entity.Id, inputInput.Value);
            // Server ownership is only displayed here and cannot be edited.
            gui.DrawLabeledCheckbox(UiText.ServerOwned, entity.IsServerOwned, readOnly: true);
            var depth = 0;
            // Counts the ancestors. An entity with a parent and a grandparent gets depth 2.
            for (var parent = entity.Parent; parent != null; parent = parent.Parent) depth++;
            gui.SetTextSize(11);
            gui.SetTextColor(Colors.TextHint);
            gui.DrawText(UiText.SubtypesAndDepth(entity.Children.Length, depth));
        }

        using (gui.ControlGrouping((string)UiText.NamingAndIdentity).Enter())
        {
            // The display-name and identity dropdowns share this one field span.
            var fields = entity.GetAllFieldDefinitions();
            FieldDropDownSource fieldSource = new(fields.AsSpan());
            var displayInput = gui.DrawLabeledDropDown<FieldDefinition, FieldDropDownSource>(UiText.DisplayNameField,
                fieldSource, entity.DisplayNameField, new() { AllowNone = true, Readonly = !editable, HasIcons = true });
            if (displayInput.Changed)
                draft.SetEntityDisplayNameField(entity.Id, displayInput.Value);
            var identityInput = gui.DrawLabeledDropDown<FieldDefinition, FieldDropDownSource>(UiText.IdentityField,
                fieldSource, entity.IdentityField, new() { AllowNone = true, Readonly = !editable, HasIcons = true });
            if (identityInput.Changed)
                draft.SetEntityIdentityField(entity.Id, identityInput.Value);
            // The dropdown index is the icon's position in `Icons.All`. `IconItems` is built from
            // `Icons.All` in the same order, so indices line up.
            var iconInput = gui.DrawLabeledDropDown(UiText.Icon, IconItems,
                Icons.All.IndexOf(Icons.FindByName(entity.IconName).GetValueOrDefault()), new DropDownOptions { AllowNone = true, Readonly = !editable, HasIcons = true });
            // A negative index means the none option was picked, which clears the icon name.
            if (iconInput.Changed)
                draft.SetEntityIcon(entity.Id, iconInput.Value >= 0 ? Icons.All[iconInput.Value].Name : null);
            _statusFieldCandidates.Clear();
            fields = entity.GetAllFieldDefinitions();
            // Only enum-typed fields can serve as the status field.
            foreach (var field in fields)
                if (field.FieldTypeInstance is EnumField)
                    _statusFieldCandidates.Add(field);
            FieldDropDownSource statusSource = new(CollectionsMarshal.AsSpan(_statusFieldCandidates));
            var statusInput = gui.DrawLabeledDropDown<FieldDefinition, FieldDropDownSource>(UiText.StatusField, statusSource,
                entity.StatusField, new() { AllowNone = true, Readonly = !editable, HasIcons = true });
            if (statusInput.Changed)
                draft.SetEntityStatusField(entity.Id, statusInput.Value);
        }

        // The inherited count comes from the canvas node's cached list. It is 0 when the entity
        // has no canvas node.
        var inheritedFieldCount = FindNode(entity)?.InheritedFields.Count ?? 0;
        using (gui.EnterStateScope())
        {
            gui.SetTextSize(11);
            gui.SetTextColor(Colors.TextHint);
            gui.DrawText(UiText.EntityFieldSummary(entity.FieldDefinitions.Length, inheritedFieldCount,
                entity.ReferenceFields.Length));
        }

        // Creates a field named "New field" using `DefaultFieldType`, and does nothing when no
        // field types exist. The new id is looked up in the rebuilt draft collection, and the
        // selection moves to it only if that lookup succeeds.
        if (gui.Button(UiText.AddField, leadingIcon: Icons.Plus))
        {
            var type = DefaultFieldType();
            if (type != null)
            {
                var fieldId = draft.CreateField(entity, "New field", type);
                if (_projectScope.PluginScope.DraftCollection.Collection.TryGetById(fieldId, out FieldDefinition field))
                    Select(new Selection { Kind = SelectionKind.Field, Field = field });
            }
        }

        // Entities from non-editable models end here, so the delete button is never offered for
        // them.
        if (!editable)
        {
            using (gui.EnterStateScope())
            {
                gui.SetTextSize(11);
                gui.SetTextColor(Colors.TextHint);
                gui.SetWordWrap(WordWrap.Words);
                gui.DrawText(UiText.EntityFromPluginReadOnly(entity.Model.Key));
            }
            return;
        }

        if (gui.Button(UiText.DeleteEntity, leadingIcon: Icons.Trash))
        {
            // `DeleteEntity` returns an error text instead of deleting when it refuses. In that
            // case the text is shown as a warning and the selection is kept.
            var error = draft.DeleteEntity(entity.Id);
            if (error != null)
            {
                _projectScope.Notifications.Show(MessageSeverity.Warning,
                    (string)UiText.CannotDeleteEntity, error);
                return;
            }
            _selection = default;
        }
    }

    private void DrawFieldInspector(Gui gui, FieldDefinition field)
    {
        var draft = _projectScope.ModelDraft;
        var editable = draft.IsEditable(field.Model);

        var nameInput = gui.DrawLabeledInput((string)UiText.Name, field.DefaultName, new TextInputOptions { Readonly = !editable });
        if (nameInput.Changed)
            draft.RenameField(field.Id, nameInput.Value);

        DrawLabelInput(gui, field, field.FullKey);
        DrawReadonlyLabeledInput(gui, (string)UiText.Key, field.Key);

        // Field types come from the draft collection. The dropdown has no none option, and only a
        // non-null choice is applied.
        var typeInput = gui.DrawLabeledDropDown<FieldType, FieldTypeSource>(UiText.Type, new(CollectionsMarshal.AsSpan(_projectScope.PluginScope.DraftCollection.FieldTypes())),
            field.FieldType, new() { Readonly = !editable, HasIcons = true });
        if (typeInput.Changed && typeInput.Value is { } newType)
            draft.SetFieldType(field.Id, newType);

        var typeData = field.FieldTypeInfo.Data;
        // The baseline is the field's type data in the session's saved model collection, looked up
        // by the same id. It is null for a field that has not been saved yet.
        var typeBaseline = _projectScope.Session.ModelCollection.TryGetById<FieldDefinition>(field.Id, out var baselineField)
            ? baselineField.FieldTypeInfo.Data : null;
        var typeUi = _projectScope.PluginScope.Widgets.FieldTypeUi(field.FieldType);
        // The field type's UI edits `typeData` in place and returns true when it changed
        // something. Only then is the new data written to the draft.
        if (typeUi.DrawDataOptions(gui, field, typeBaseline, ref typeData, !editable))
            draft.SetFieldTypeData(field.Id, typeData);

        // Some field types expose sub-labels. Each one gets its own input in the current language,
        // stored under the key `fullKey/SubKey`.
        if (Loc.Language.Length > 0 && !Loc.IsPseudo && typeUi.Labels(field) is { } subLabels && subLabels.Count > 0)
            using (gui.ControlGrouping(UiText.NamesIn(Loc.Language)).Enter())
                foreach (var subLabel in subLabels)
                {
                    var subLabelName = subLabel.Name;
                    var subLabelValue = Loc.LabelIn(field, Loc.Language, subLabel.SubKey) ?? "";
                    var subLabelInput = gui.DrawLabeledInput(subLabelName, subLabelValue, new TextInputOptions { });
                    if (subLabelInput.Changed)
                        draft.SetLabel(Loc.Language, $"{field.FullKey}/{subLabel.SubKey}", subLabelInput.Value);
                }

        using (gui.ControlGrouping((string)UiText.Constraints).Enter())
        {
            // The mandatory flag is locked on fields that belong to a link entity.
            var mandatoryInput = gui.DrawLabeledCheckbox(UiText.Mandatory, field.IsMandatory, !editable || field.OwningEntity.IsLink);
            if (mandatoryInput.Changed)
                draft.SetFieldMandatory(field.Id, mandatoryInput.Value);
            var indexedInput = gui.DrawLabeledCheckbox(UiText.Indexed, field.IsIndexed, !editable);
            if (indexedInput.Changed)
                draft.SetFieldIndexed(field.Id, indexedInput.Value);
            var readOnlyInput = gui.DrawLabeledCheckbox(UiText.ReadOnly, field.IsReadOnly, !editable);
            if (readOnlyInput.Changed)
                draft.SetFieldReadOnly(field.Id, readOnlyInput.Value);
            // The checkbox gets its own node so the tooltip attaches to that row alone rather than
            // to the whole group.
            using (gui.Node().Width(Size.Expand()).Enter())
            {
                var separateInput = gui.DrawLabeledCheckbox(UiText.SeparatelyControlled, field.IsSeparatelyControlled,
                    !editable || field.OwningEntity.IsLink || field.IsComputed);
                gui.AddTooltip(gui.CurrentNode, (string)UiText.SeparatelyControlledHint);
                if (separateInput.Changed)
                    draft.SetFieldSeparatelyControlled(field.Id, separateInput.Value);
            }
            // Server ownership of a field is read from the collection's `ServerOwnedFieldIds` set.
            gui.DrawLabeledCheckbox(UiText.ServerOwned, field.Model.Collection.ServerOwnedFieldIds.Contains(field.Id), readOnly: true);
        }

        _controlCandidates.Clear();
        // The control dropdown lists only widgets whose declaration `Fits` this field.
        foreach (var candidate in _projectScope.PluginScope.Widgets.All)
            if (candidate.Declaration.Fits(field))
                _controlCandidates.Add(candidate);
        var (control, controlData) = _projectScope.PluginScope.Widgets.For(field);
        var controlInput = gui.DrawLabeledDropDown<WidgetDefinition, WidgetDropDownSource>(UiText.Control,
            new(CollectionsMarshal.AsSpan(_controlCandidates)), control,
            new DropDownOptions { Readonly = !editable, HasIcons = true });
        // Only the widget key is stored. The data options below still belong to the current
        // control during this frame.
        if (controlInput.Changed && controlInput.Value is { } newControl)
            draft.SetFieldControl(field, new(newControl.Declaration.Key));

        if (control.DrawDataOptions(gui, field, ref controlData, !editable))
            draft.SetFieldControlData(field, controlData);

        DrawInfoStrip(gui, (string)UiText.DeclaredOn(field.OwningEntity.Label));

        // Non-editable fields show their source model and stop before the delete button.
        if (!editable)
        {
            DrawInfoStrip(gui, (string)UiText.FromPlugin(field.Model.Key));
            return;
        }
        if (gui.Button(UiText.DeleteField, leadingIcon: Icons.Trash))
        {
            draft.DeleteField(field.Id);
            _selection = default;
        }
    }

    private FieldType DefaultFieldType()
    {
        // Prefer the plain string field type as the default for a new field.
        var fieldTypes = _projectScope.PluginScope.DraftCollection.FieldTypes();
        foreach (var fieldType in fieldTypes)
            if (fieldType.FullKey == "BaseModel::String")
                return fieldType;
        // With no string type present, the first registered type is used. Null is returned when
        // there are no field types at all.
        return fieldTypes.Count > 0 ? fieldTypes[0] : null;
    }

    /// <summary>
    /// A `ReferenceField` is one end of a `ReferenceDefinition`. Draft edits pass `Reference.Id`
    /// together with `IsSource` to choose the end being changed.
    /// </summary>
    private void DrawReferenceInspector(Gui gui, ReferenceField reference)
    {
        var draft = _projectScope.ModelDraft;
        var editable = draft.IsEditable(reference.Model);

        var nameInput = gui.DrawLabeledInput((string)UiText.Name, reference.DefaultName, new TextInputOptions { Readonly = !editable });
        if (nameInput.Changed)
            draft.RenameReferenceField(reference.Reference.Id, reference.IsSource, nameInput.Value);

        DrawLabelInput(gui, reference, reference.FullKey);
        DrawReadonlyLabeledInput(gui, (string)UiText.Key, reference.Key);

        // `_refTypeItems` and `RefTypes` are in the same order, so the dropdown index maps
        // directly to a `RefType` in both directions.
        var cardinalityInput = gui.DrawLabeledDropDown((string)UiText.Cardinality, _refTypeItems, Array.IndexOf(RefTypes, reference.RefType), new() { Readonly = !editable });
        if (cardinalityInput.Changed)
            draft.SetReferenceType(reference.Reference.Id, reference.IsSource, RefTypes[cardinalityInput.Value]);

        // When this end is the only one marked part-of-object, the checkbox is locked, and the
        // tooltip explains that the last marked end cannot be cleared.
        var partOfObjectFixed = reference.IsPartOfObject && !reference.OtherReferenceField.IsPartOfObject;
        using (gui.Node().Width(Size.Expand()).Enter())
        {
            var partOfObjectInput = gui.DrawLabeledCheckbox(UiText.PartOfObject, reference.IsPartOfObject, !editable || partOfObjectFixed);
            gui.AddTooltip(gui.CurrentNode, partOfObjectFixed
                ? (string)UiText.LastPartOfObjectEnd : (string)UiText.PartOfObjectHint);
            if (partOfObjectInput.Changed)
                draft.SetReferencePartOfObject(reference.Reference.Id, reference.IsSource, partOfObjectInput.Value);
        }
        using (gui.Node().Width(Size.Expand()).Enter())
        {
            var separateInput = gui.DrawLabeledCheckbox(UiText.SeparatelyControlled,
                reference.IsSeparatelyControlled, !editable);
            gui.AddTooltip(gui.CurrentNode, (string)UiText.SeparatelyControlledHint);
            if (separateInput.Changed)
                draft.SetReferenceSeparatelyControlled(reference.Reference.Id, reference.IsSource, separateInput.Value);
        }

        // Reuses the same candidate list as the field inspector, refilled with the widgets that
        // fit this reference.
        _controlCandidates.Clear();
        foreach (var candidate in _projectScope.PluginScope.Widgets.All)
            if (candidate.Declaration.Fits(reference))
                _controlCandidates.Add(candidate);
        var (control, controlData) = _projectScope.PluginScope.Widgets.For(reference);
        var controlInput = gui.DrawLabeledDropDown<WidgetDefinition, WidgetDropDownSource>(UiText.Control,
            new(CollectionsMarshal.AsSpan(_controlCandidates)), control,
            new DropDownOptions { Readonly = !editable, HasIcons = true });
        if (controlInput.Changed && controlInput.Value is { } newControl)
            draft.SetReferenceControl(reference, new(newControl.Declaration.Key));

        if (control.DrawDataOptions(gui, reference, ref controlData, !editable))
            draft.SetReferenceControlData(reference, controlData);

        // --- Other side of the reference -------------------------------------------
        using (gui.ControlGrouping((string)UiText.OtherSide).Enter())
        {
            // The other end is shown for reading only. Its cardinality, lazy and server-owned
            // flags are not edited here.
            using (gui.Node().Enter())
            {
                gui.SetTextFont(Fonts.FontSemiBold);
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.AccentText);
                gui.DrawText(reference.OtherEntity.Label);
            }
            using (gui.Node().Width(Size.Expand()).FlowX().Gap(7).ContentAlignY(0.5f).Enter())
            {
                DrawCardinalityPip(gui, reference.OtherRefType);
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextSecondary);
                gui.DrawText(reference.OtherReferenceField.Label);
            }
            gui.DrawLabeledCheckbox(UiText.Lazy, reference.IsLazy, readOnly: true);
            gui.DrawLabeledCheckbox(UiText.ServerOwned, reference.Reference.IsServerOwned, readOnly: true);
        }

        using (gui.ControlGrouping((string)UiText.FieldsOnReference).Enter())
        {
            // Fields on a reference live on its link entity. They are listed here because link
            // entities never get cards on the canvas.
            var linkEntity = reference.Reference.LinkEntity;
            foreach (var field in linkEntity.FieldDefinitions)
            {
                // A data scope per field id keeps each row's interaction state apart.
                gui.SetDataScope(field.Id.GetHashCode());
                using (gui.Node().Width(Size.Expand()).Height(26).PaddingX(6).FlowX().Gap(7).ContentAlignY(0.5f).Enter())
                {
                    var interactable = gui.CurrentNode.GetInteractable();
                    if (interactable.OnHover())
                    {
                        gui.SetCursor(PgCursor.PointingHand);
                        gui.DrawSdBackgroundRect(4).SolidColor(Colors.SurfaceHover);
                    }
                    if (interactable.OnClick())
                        Select(new Selection { Kind = SelectionKind.Field, Entity = linkEntity, Field = field });
                    Icons.DrawIcon(gui, field.FieldType.Icon ?? Icons.Default, 13, Colors.TextMuted);
                    gui.SetTextSize(12);
                    gui.DrawText(field.Label);
                }
            }
            if (!linkEntity.FieldDefinitions.Any())
            {
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextHint);
                gui.DrawText((string)UiText.FieldsOnReferenceHint);
            }

            // Adds a field to the link entity with the default type, then selects it if the
            // rebuilt collection contains it.
            if (gui.Button(UiText.AddField, leadingIcon: Icons.Plus))
            {
                var type = DefaultFieldType();
                if (type != null)
                {
                    var fieldId = draft.CreateField(linkEntity, "New field", type);
                    if (_projectScope.PluginScope.DraftCollection.Collection.TryGetById(fieldId, out FieldDefinition field))
                        Select(new Selection { Kind = SelectionKind.Field, Entity = field.OwningEntity, Field = field });
                }
            }
        }

        // Shows both ends as key pairs, for example `Order.customer ↔ Customer.orders`.
        DrawInfoStrip(gui, $"{reference.OwningEntity.Key}.{reference.Key} ↔ {reference.OtherEntity.Key}.{reference.OtherKey}");

        if (!editable)
        {
            DrawInfoStrip(gui, (string)UiText.FromPlugin(reference.Model.Key));
            return;
        }
        if (gui.Button(UiText.DeleteReference, leadingIcon: Icons.Trash))
        {
            // Deleting this reference field removes the whole reference, both sides.
            draft.DeleteReference(reference.Reference.Id);
            // The reference no longer exists, so the selection is cleared.
            _selection = default;
        }
    }
}
