/*
 * Draws the access grid for a project: rules as rows, roles as columns, and a side inspector for
 * the selected rule. On each frame DrawGui refreshes two type queries, one for roles and one for
 * rules, from the session. It shows an error or loading text until both have results, then calls
 * Rebuild, which regroups the rules by target type only when the session version or the id lists
 * have changed. DrawGrid draws the rows from those cached groups, and a row click sets
 * _selectedRule, which drives the inspector built in DrawInspector. Cell edits link, unlink or set
 * the level on rule–role associations in the session, while adding or deleting a rule or adding a
 * role calls the autosaver's SaveNow.
 */
using System.Collections.Immutable;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.FieldTypes;
using Torridor.BaseModel.Routes;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;
using Torridor.Client.ProjectLifetime;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using Torridor.Ui.ObjectViews;
using RoleFieldRulesLink = Torridor.BaseModel.Entities.RoleFieldRulesLink;
using RoleObjectRulesLink = Torridor.BaseModel.Entities.RoleObjectRulesLink;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

// Roles run across as columns, rules run down as rows, grouped by the type they target. A cell is
// the capability that rule confers on that role, shown as a level where the rule has levels. A
// group row shows, per role, the highest object level inherited from the rules of its ancestors.
internal class AccessPanel : IPanel, IDisposable
{
    /// <summary>
    /// Supplies the session, the layout manager and the autosaver used throughout.
    /// </summary>
    private ProjectScope projectScope;
    /// <summary>
    /// Computed once in the constructor and returned by GetUri.
    /// </summary>
    private readonly string _link;

    /// <summary>
    /// Column widths are shared by the column header, the group rows and the rule rows, so changing
    /// one keeps every row's cells aligned.
    /// </summary>
    private const float RoleColumnWidth = 116f;
    private const float AddRoleColumnWidth = 92f;
    private const float RowHeight = 28f;

    /// <summary>
    /// Both sets are queried by a single type source and refreshed at the start of every DrawGui.
    /// </summary>
    private readonly ObjectSet _roles;
    private readonly ObjectSet _rules;
    /// <summary>
    /// Keyed by a group's TargetType string, including "" for commands without an input type, so
    /// collapse state survives every Rebuild that recreates the group objects.
    /// </summary>
    private readonly HashSet<string> _collapsed = [];

    /// <summary>
    /// Guid default means no selection; it is set by a row click or by AddRule, and cleared when
    /// the rule is deleted.
    /// </summary>
    private Guid _selectedRule;
    /// <summary>
    /// The rule the current inspector was built for; the inspector is rebuilt only when this
    /// differs from the selected rule.
    /// </summary>
    private Guid _inspected;
    private BlockLayoutView? _inspector;

    /// <summary>
    /// TargetType is the grouping key; Entity is filled only when that key parses as a Guid of a
    /// known entity definition. Rules keeps create rules in front. Inherited and InheritedFrom are
    /// parallel arrays indexed like the roles span, filled only for groups placed in _groups.
    /// </summary>
    private sealed class RuleGroup
    {
        public required string TargetType;
        public Torridor.Data.Model.EntityDefinition? Entity;
        public readonly List<Guid> Rules = [];
        /// <summary>
        /// Stays empty for the all-objects group, which is never passed to DrawGroupRow.
        /// </summary>
        public int[] Inherited = [];
        public string[] InheritedFrom = [];
    }

    private readonly List<RuleGroup> _groups = [];
    /// <summary>
    /// The group whose entity is the root entity type; its rules are drawn at the top with no
    /// header row.
    /// </summary>
    private RuleGroup? _allObjects;
    /// <summary>
    /// Together with _builtForLists, the key Rebuild compares to decide whether the groups can be
    /// reused.
    /// </summary>
    private int _builtAtVersion = -1;
    private int _builtForLists;

    public AccessPanel(ProjectScope projectScope)
    {
        this.projectScope = projectScope;
        _link = RouteLinks.Link(new AccessRoute());
        // Only the query is set up here; nothing is fetched until Update is called with a session.
        _roles = new ObjectSet(new ObjectQuery
        {
            Sources = [new TypeSource { TypId = Role.TypId }]
        });
        _rules = new ObjectSet(new ObjectQuery
        {
            Sources = [new TypeSource { TypId = Rule.TypId }]
        });
    }

    // -------------------------------------------------------------------
    // Drawing
    // -------------------------------------------------------------------

    public void DrawGui(Gui gui, bool focused)
    {
        var session = projectScope.Session;
        _roles.Update(session);
        _rules.Update(session);

        // The roles' error wins when both sets failed, because of the order of the
        // null-coalescing.
        if ((_roles.Error ?? _rules.Error) is { } error)
        {
            gui.DrawText(error);
            return;
        }

        // A null ResultQuery means that set has not produced results yet.
        if (_roles.ResultQuery == null || _rules.ResultQuery == null)
        {
            gui.DrawText(UiText.Loading);
            return;
        }

        // The same span is passed to the header, the rows and Rebuild, so column i, Inherited[i]
        // and roles[i] all refer to the same role.
        var roles = _roles.Ids;
        // Runs before drawing so the groups match this frame's lists; it returns early when
        // nothing changed.
        Rebuild(session, roles, _rules.Ids);

        // FlowX places the grid and the inspector side by side.
        using var a0 = gui.Node(Size.Expand()).FlowX().Enter();
        DrawGrid(gui, session, roles);

        // An absent, deleted or default selection draws no inspector, but an inspector already
        // built is kept until it is replaced or disposed.
        if (session.LookupObj<Torridor.BaseModel.Entities.Rule>(_selectedRule) is
            { Presence: ObjPresence.Present } selected)
        {
            DrawInspector(gui, session, selected.Value);
        }
    }

    private void DrawGrid(Gui gui, DbSession session, ReadOnlySpan<Guid> roles)
    {
        using var a0 = gui.Node(Size.Expand()).Enter();

        DrawHeader(gui, session, roles.Length, _rules.Ids.Length);
        DrawColumnHeader(gui, session, roles);

        using var scroll = gui.EnterScrollView(gui.Node(Size.Expand()));
        using var a1 = gui.Node().Width(Size.Expand()).Enter();

        // Rules on the root type are drawn first, at indent 16 and in the top-level style; they
        // cannot be collapsed.
        if (_allObjects is { } all)
        {
            foreach (var rule in all.Rules)
            {
                DrawRuleRow(gui, session, roles, rule, 16, topLevel: true);
            }
        }

        foreach (var group in _groups)
        {
            DrawGroupRow(gui, session, roles, group);
            // A collapsed group still draws its header row, so it can be expanded again.
            if (_collapsed.Contains(group.TargetType))
            {
                continue;
            }

            foreach (var rule in group.Rules)
            {
                // The deeper indent of 48 clears the group row's chevron and icon.
                DrawRuleRow(gui, session, roles, rule, 48, topLevel: false);
            }
        }
    }

    private void DrawInspector(Gui gui, DbSession session, Torridor.BaseModel.Entities.Rule rule)
    {
        // Switching to another rule disposes the old view before building a new one, so only one
        // inspector is ever alive.
        if (_inspected != rule.ObjId)
        {
            _inspector?.Dispose();
            _inspected = rule.ObjId;
            // The layout is the detail layout of the rule's own entity definition, so each rule
            // kind gets its own fields.
            var entity = rule.GetEntityDefinition();
            var source = new ObjectLayoutSource(projectScope,
                entity, projectScope.LayoutManager.GetLayout(entity, ObjectLayout.KindEnum.Detail));
            // The caller has already checked that the rule is present, so taking Value here is
            // expected to succeed.
            _inspector = new BlockLayoutView(session.LookupObj<RootEntity>(rule.ObjId).Value, projectScope, session,
                source);
        }

        using var outerNodeScope = gui.Node().Width(380f).Height(Size.Expand()).Enter();
        DrawLeftLine(gui, Colors.DividerStrong);
        using var scroll = gui.EnterScrollView(gui.Node(Size.Expand()));
        using var node = gui.Node()
            .Width(Size.Expand()).Padding(16f).Gap(14f).Enter();

        // A rule kind that TargetOf does not recognise gives null, which is treated like an empty
        // target.
        var target = TargetOf(session, rule) ?? "";
        // The target is resolved to a type label where it is a known type id. For example, ""
        // gives the commands-without-object text, while a Guid that names no known type is shown
        // as the raw string.
        var on = Guid.TryParse(target, out var typeId)
                 && session.ModelCollection.TryGetById<Torridor.Data.Model.EntityDefinition>(
                     typeId, out var targetType)
            ? targetType.Label
            : null;
        on ??= target.Length == 0 ? UiText.CommandsWithoutObject : target;

        using (gui.Node().Enter())
        {
            gui.TextSize = 15f;
            gui.TextFont = Fonts.FontSemiBold;
            // The title follows the rule kind; the final branch covers create rules and any other
            // kind.
            if (ObjectRule.TryCastFrom(rule, out _))
            {
                gui.DrawText(UiText.ObjectRuleOn(on));
            }
            else if (FieldRule.TryCastFrom(rule, out _))
            {
                gui.DrawText(UiText.FieldRuleOn(on));
            }
            else if (ActionRule.TryCastFrom(rule, out _))
            {
                gui.DrawText(UiText.ActionRuleOn(on));
            }
            else
            {
                gui.DrawText(UiText.CreateRuleOn(on));
            }
        }

        using (gui.Node().Width(Size.Expand()).Enter())
        {
            _inspector.Draw(gui);
        }

        // Deleting clears the selection so the next frame draws no inspector, and saves at once.
        if (gui.Button(UiText.DeleteRule))
        {
            session.DeleteObj(rule.ObjId);
            _selectedRule = default;
            projectScope.Autosaver.SaveNow();
        }
    }

    /// <summary>
    /// Releases the inspector view if one was built.
    /// </summary>
    public void Dispose() => _inspector?.Dispose();

    private void DrawHeader(Gui gui, DbSession session, int roleCount, int ruleCount)
    {
        using var a0 = gui.Node().Width(Size.Expand()).Height(44f)
            .FlowX().PaddingLeft(16f).PaddingRight(10f).Gap(8f).ContentAlignY(0.5f).Enter();
        DrawBottomLine(gui, Colors.Divider);

        using (gui.Node().Enter())
        {
            gui.TextSize = 15f;
            gui.TextFont = Fonts.FontSemiBold;
            gui.DrawText(UiText.Access);
        }
        using (gui.Node().Enter())
        {
            gui.TextSize = 12f;
            gui.TextColor = Colors.TextMuted;
            gui.DrawText(UiText.RolesAndRules(roleCount, ruleCount));
        }

        // Expanding spacer that pushes the New rule button to the right edge.
        gui.Node().Width(Size.Expand());

        if (gui.Button(UiText.NewRule, true))
        {
            // A rule added from the header targets the root entity type, so Rebuild places it in
            // the all-objects group at the top.
            AddRule(session, RootEntity.TypId.ToString());
        }
    }

    private void DrawColumnHeader(Gui gui, DbSession session, ReadOnlySpan<Guid> roles)
    {
        using var a0 = gui.Node().Width(Size.Expand()).Height(40f)
            .FlowX().Enter();
        gui.DrawBackgroundRect(Colors.SurfaceSubtle);
        DrawBottomLine(gui, Colors.DividerStrong);

        using (gui.Node().Width(Size.Expand()).Height(Size.Expand())
                   .PaddingLeft(16f).ContentAlignY(0.5f).Enter())
        {
            gui.TextSize = 12f;
            gui.TextFont = Fonts.FontMedium;
            gui.TextColor = Colors.TextMuted;
            gui.DrawText(UiText.TypesAndRules);
        }

        // One column per role, in the same order and width as the cells below.
        foreach (var role in roles)
        {
            using (gui.Node().Width(RoleColumnWidth).Height(Size.Expand())
                       .PaddingX(12f).Gap(1f)
                       .ContentAlignY(0.5f).Enter())
            {
                DrawLeftLine(gui, Colors.Divider);
                var roleRef = session.LookupObj<Torridor.BaseModel.Entities.Role>(role);
                using (gui.Node().Enter())
                {
                    gui.TextFont = Fonts.FontMedium;
                    gui.TextColor = Colors.TextTitle;
                    // An absent role shows its presence text in place of a name, and no member
                    // count.
                    gui.DrawText(roleRef.Presence == ObjPresence.Present
                        ? roleRef.Value.Name
                        : ObjPresenceText.AbsentText(roleRef.Presence));
                }

                if (roleRef.Presence == ObjPresence.Present)
                {
                    using (gui.Node().Enter())
                    {
                        var members = roleRef.Value.Users.Count;
                        gui.TextSize = 12f;
                        gui.TextColor = Colors.TextMuted;
                        gui.DrawText(UiText.MemberCount(members));
                    }
                }
            }
        }

        // A trailing add-role column; every row draws an empty cell of the same width beneath it
        // to keep the borders lined up.
        using (gui.Node().Width(AddRoleColumnWidth).Height(Size.Expand()).ContentAlign(0.5f).Enter())
        {
            DrawLeftLine(gui, Colors.Divider);
            using (gui.Node().Height(24f).PaddingX(6f).ContentAlignY(0.5f).Enter())
            {
                var interactable = gui.CurrentNode.GetInteractable();
                if (interactable.OnHover())
                {
                    gui.DrawSdBackgroundRect(4f).SolidColor(Colors.SurfaceHover);
                }
                gui.TextColor = Colors.AccentText;
                gui.DrawText(UiText.AddRoleButton);
                if (interactable.OnClick(MouseButtons.Left))
                {
                    AddRole(session);
                }
            }
        }
    }

    // A group's header row: the collapse toggle, the target type, a button that adds a rule to it,
    // and per role the highest level inherited from the rules of the type's ancestors.
    private void DrawGroupRow(Gui gui, DbSession session, ReadOnlySpan<Guid> roles, RuleGroup group)
    {
        using var a0 = gui.Node().Width(Size.Expand()).Height(RowHeight)
            .FlowX().Enter();
        gui.DrawBackgroundRect(Colors.SurfaceSubtle);
        DrawBottomLine(gui, Colors.Divider);

        using (gui.Node().Width(Size.Expand()).Height(Size.Expand())
                   .FlowX().PaddingLeft(10f).PaddingRight(6f).Gap(6f)
                   .ContentAlignY(0.5f).Enter())
        {
            // Clips to the label area so a long type name cannot spill into the role columns.
            gui.SetClipRect(gui.CurrentNode.Rect);
            using (gui.Node(16f, 16f).ContentAlign(0.5f).Enter())
            {
                var collapsed = _collapsed.Contains(group.TargetType);
                Icons.DrawIcon(gui, collapsed ? Icons.ChevronRight : Icons.ChevronDown, size: 12f);
                if (gui.CurrentNode.GetInteractable().OnClick(MouseButtons.Left))
                {
                    // Remove returns false only when the group was not collapsed, so a single
                    // click toggles between the two states.
                    if (!_collapsed.Remove(group.TargetType))
                    {
                        _collapsed.Add(group.TargetType);
                    }
                }
            }

            Icons.DrawIcon(gui, group.Entity?.Icon ?? Icons.Default, size: 14);
            using (gui.Node().Enter())
            {
                gui.TextFont = Fonts.FontSemiBold;
                gui.DrawText(GroupLabel(group));
            }

            gui.Node().Width(Size.Expand());

            using (gui.Node(22f, 22f).ContentAlign(0.5f).Enter())
            {
                var interactable = gui.CurrentNode.GetInteractable();
                if (interactable.OnHover())
                {
                    gui.DrawSdCircle(gui.CurrentNode.Rect.Center, 11f)
                        .SolidColor(Colors.SurfaceHover);
                }
                Icons.DrawIcon(gui, Icons.Plus, size: 12);
                gui.AddTooltip(gui.CurrentNode,
                    new Tooltip(UiText.AddRuleTo(GroupLabel(group))));
                if (interactable.OnClick(MouseButtons.Left))
                {
                    // Adds a rule whose target is this group's key, so it lands back in this group
                    // after the next Rebuild.
                    AddRule(session, group.TargetType);
                }
            }
        }

        // Inherited has roles.Length entries, because Rebuild sized it from the same span earlier
        // in this frame.
        for (var i = 0; i < roles.Length; i++)
        {
            using (gui.Node().Width(RoleColumnWidth).Height(Size.Expand()).PaddingLeft(10f)
                       .ContentAlignY(0.5f).Enter())
            {
                DrawLeftLine(gui, Colors.Divider);
                // A level of 0 means no ancestor's object rule reaches this role, and the cell
                // stays empty.
                if (group.Inherited[i] > 0)
                {
                    using (gui.Node().Height(18f).PaddingX(6f).ContentAlignY(0.5f).Enter())
                    {
                        gui.DrawSdBackgroundRect(4f).SolidColor(PgColor.TransparentWhite)
                            .Stroke(Colors.BorderHover, 1f);
                        gui.TextSize = 12f;
                        gui.TextColor = Colors.TextMuted;
                        gui.DrawText(LevelName(group.Inherited[i]));
                        gui.AddTooltip(gui.CurrentNode,
                            new Tooltip(UiText.FromSource(group.InheritedFrom[i])));
                    }
                }
            }
        }

        using (gui.Node().Width(AddRoleColumnWidth).Height(Size.Expand()).Enter())
        {
            DrawLeftLine(gui, Colors.Divider);
        }
    }

    private void DrawRuleRow(
        Gui gui, DbSession session, ReadOnlySpan<Guid> roles, Guid ruleId, float indent, bool topLevel)
    {
        // The selected row gets a highlight fill and accent lines on its bottom and cell borders.
        var selected = ruleId == _selectedRule;
        var lineColor = selected ? Colors.AccentBorder : Colors.Divider;

        using var a0 = gui.Node().Width(Size.Expand()).Height(RowHeight)
            .FlowX().Enter();
        if (selected)
        {
            gui.DrawBackgroundRect(Colors.Selection);
        }
        DrawBottomLine(gui, lineColor);

        var rule = session.LookupObj<Torridor.BaseModel.Entities.Rule>(ruleId);
        using (gui.Node().Width(Size.Expand()).Height(Size.Expand())
                   .FlowX().PaddingLeft(indent).PaddingRight(10f).Gap(8f)
                   .ContentAlignY(0.5f).Enter())
        {
            gui.SetClipRect(gui.CurrentNode.Rect);

            var interactable = gui.CurrentNode.GetInteractable();
            // Only a click on the label area selects the row; clicks on the role cells go to their
            // checkboxes or menus.
            if (interactable.OnClick(MouseButtons.Left))
            {
                _selectedRule = ruleId;
            }

            if (rule.Presence != ObjPresence.Present)
            {
                gui.TextColor = Colors.TextMuted;
                gui.DrawText(ObjPresenceText.AbsentText(rule.Presence));
            }
            else
            {
                // A field rule's label is prefixed with the value of its Field field, drawn by the
                // shared grid cell drawer and followed by a separator dot.
                if (FieldRule.TryCastFrom(rule.Value, out _))
                {
                    using (gui.Node().Enter())
                    {
                        gui.TextFont = Fonts.FontMedium;
                        ObjectGrid.DrawFldTableCellValue(gui, rule.Value.ObjId,
                            session.ModelCollection.GetById<Torridor.Data.Model.FieldDefinition>(
                                FieldRule.Fields.Field),
                            session, false);
                    }

                    using (gui.Node().Enter())
                    {
                        gui.TextColor = Colors.TextMuted;
                        gui.DrawText("·");
                    }
                }

                using (gui.Node().Enter())
                {
                    // Top-level rows use the semibold font; nested rows switch to medium only
                    // while selected.
                    if (topLevel)
                    {
                        gui.TextFont = Fonts.FontSemiBold;
                    }
                    else if (selected)
                    {
                        gui.TextFont = Fonts.FontMedium;
                    }

                    gui.DrawText(rule.Value.Name);
                }

                // The built-in all-objects rule gets an extra caption saying it covers every type.
                if (topLevel && ruleId == BuiltInRules.AllObjects)
                {
                    using (gui.Node().Enter())
                    {
                        gui.TextSize = 12f;
                        gui.TextColor = Colors.TextMuted;
                        gui.DrawText(UiText.EveryType);
                    }
                }
            }
        }

        for (var i = 0; i < roles.Length; i++)
        {
            using (gui.Node().Width(RoleColumnWidth).Height(Size.Expand())
                       .PaddingLeft(14f).Gap(6f).FlowX().ContentAlignY(0.5f).Enter())
            {
                DrawLeftLine(gui, lineColor);
                // An absent rule draws empty cells, so the column borders still line up.
                if (rule.Presence == ObjPresence.Present)
                {
                    DrawCell(gui, session, rule.Value, roles[i]);
                }
            }
        }

        using (gui.Node().Width(AddRoleColumnWidth).Height(Size.Expand()).Enter())
        {
            DrawLeftLine(gui, lineColor);
        }
    }

    // One cell, the capability its rule confers on its role: a check where the rule has no levels,
    // the level where it has, with a menu to change it for those who may manage access. An absent
    // role draws nothing.
    private static void DrawCell(Gui gui, DbSession session, Torridor.BaseModel.Entities.Rule rule, Guid roleId)
    {
        var role = session.LookupObj<Torridor.BaseModel.Entities.Role>(roleId);
        // Evaluated before the role check, once per cell on every frame.
        var mayManage = Access.CanRun(session, BaseModelCommands.ManageAccess, default);
        if (role.Presence != ObjPresence.Present)
        {
            return;
        }

        // Create and action rules have no levels, so their cells are plain checkboxes over
        // different association fields.
        if (CreateRule.TryCastFrom(rule, out _))
        {
            DrawCheckbox(gui, session, rule.ObjId, CreateRule.Fields.Roles, roleId,
                Torridor.BaseModel.Entities.Role.Fields.CreateRules, mayManage);
            return;
        }

        if (ActionRule.TryCastFrom(rule, out _))
        {
            DrawCheckbox(gui, session, rule.ObjId, ActionRule.Fields.Roles, roleId,
                Torridor.BaseModel.Entities.Role.Fields.ActionRules, mayManage);
            return;
        }

        var isField = FieldRule.TryCastFrom(rule, out var fieldRule);
        var isObject = ObjectRule.TryCastFrom(rule, out var objectRule);
        // A rule of any other kind draws nothing in its cells.
        if (!isField && !isObject)
        {
            return;
        }

        // For example, an object rule linked to the role at Edit gives 2, and a rule with no link
        // to the role gives 0.
        var level = isField ? LevelOf(session, fieldRule, role.Value) : LevelOf(session, objectRule, role.Value);
        var cell = gui.CurrentNode;
        // A level of -1 comes from a link whose record is missing and is drawn as "…"; a level of
        // 0 is drawn as "–".
        if (level <= 0)
        {
            gui.TextSize = 12f;
            gui.TextColor = Colors.TextMuted;
            gui.DrawText(level < 0 ? "…" : "–");
        }
        else
        {
            // Pips, one per level the rule has, filled up to the role's level, then the level's name.
            using (gui.Node().FlowX().Gap(2f).ContentAlignY(0.5f).Enter())
            {
                // Field rules have two levels and object rules three. For example, Edit (2) on an
                // object rule fills pips 1 and 2 with accent and leaves pip 3 as track.
                for (var pip = 1; pip <= (isField ? 2 : 3); pip++)
                {
                    using (gui.Node(4f, 10f).Enter())
                    {
                        gui.DrawSdBackgroundRect(1f).SolidColor(pip <= level
                            ? Colors.Accent
                            : Colors.Track);
                    }
                }
            }

            gui.TextSize = 12f;
            gui.TextColor = Colors.TextTitle;
            gui.DrawText(LevelName(level));
        }

        // The level menu opens only on a left click on the cell, and only for those who may manage
        // access.
        if (!mayManage || !cell.GetInteractable().OnClick(MouseButtons.Left))
        {
            return;
        }

        // Captured for the menu callbacks, which run after this frame's draw has returned.
        var target = role.Value;
        if (isField)
        {
            gui.OpenContextMenu(cell, false, builder =>
            {
                // None removes the association entirely instead of storing a zero level.
                builder.Add(UiText.None, onClick: () =>
                {
                    session.UnlinkAso(fieldRule.ObjId, FieldRule.Fields.Roles, target.ObjId,
                        Torridor.BaseModel.Entities.Role.Fields.FieldRules);
                });
                builder.Add(UiText.Read, onClick: () =>
                {
                    SetLevel(session, fieldRule, target, RoleFieldRulesLink.LevelEnum.Read);
                });
                builder.Add(UiText.Edit, onClick: () =>
                {
                    SetLevel(session, fieldRule, target, RoleFieldRulesLink.LevelEnum.Edit);
                });
            });
        }
        else
        {
            gui.OpenContextMenu(cell, false, builder =>
            {
                builder.Add(UiText.None, onClick: () =>
                {
                    session.UnlinkAso(objectRule.ObjId, ObjectRule.Fields.Roles, target.ObjId,
                        Torridor.BaseModel.Entities.Role.Fields.ObjectRules);
                });
                builder.Add(UiText.Read, onClick: () =>
                {
                    SetLevel(session, objectRule, target, RoleObjectRulesLink.LevelEnum.Read);
                });
                builder.Add(UiText.Edit, onClick: () =>
                {
                    SetLevel(session, objectRule, target, RoleObjectRulesLink.LevelEnum.Edit);
                });
                // Full exists only in the object rule menu, which matches the third pip.
                builder.Add(UiText.Full, onClick: () =>
                {
                    SetLevel(session, objectRule, target, RoleObjectRulesLink.LevelEnum.Full);
                });
            });
        }
    }

    // The row's capability where the rule has no levels: a check that links or unlinks the role,
    // disabled for those who may not manage access.
    private static void DrawCheckbox(
        Gui gui, DbSession session, Guid ruleId, Guid rolesField, Guid roleId, Guid rulesField, bool mayManage)
    {
        var linked = session.AsoExists(ruleId, rolesField, roleId, rulesField);
        // Changed is set only when the user toggles the box, so an unchanged box causes no writes.
        var toggle = gui.Checkbox(linked, disabled: !mayManage);
        if (!toggle.Changed)
        {
            return;
        }
        if (toggle.Value)
        {
            session.LinkAso(ruleId, rolesField, roleId, rulesField);
        }
        else
        {
            session.UnlinkAso(ruleId, rolesField, roleId, rulesField);
        }
    }

    // -------------------------------------------------------------------
    // Helpers
    // -------------------------------------------------------------------

    private static string GroupLabel(RuleGroup group)
        => group.Entity?.Label ?? (group.TargetType.Length == 0
            ? UiText.CommandsWithoutObject
            : group.TargetType);

    // Setting a level links the role to the rule first if it is not linked yet.
    private static void SetLevel(DbSession session, FieldRule rule, Torridor.BaseModel.Entities.Role role,
        RoleFieldRulesLink.LevelEnum level)
    {
        if (!session.AsoExists(rule.ObjId, FieldRule.Fields.Roles, role.ObjId,
                Torridor.BaseModel.Entities.Role.Fields.FieldRules))
        {
            session.LinkAso(rule.ObjId, FieldRule.Fields.Roles, role.ObjId,
                Torridor.BaseModel.Entities.Role.Fields.FieldRules);
        }

        // The link is ensured above first, so RolesLink addresses an existing association when the
        // level is set.
        var link = rule.RolesLink(role);
        link.Level = level;
    }

    // How open a field rule is to a role, for a cell's pips: 0 not at all, 1 read, 2 edit, and -1
    // where the link's record is missing.
    private static int LevelOf(DbSession session, FieldRule rule, Torridor.BaseModel.Entities.Role role)
    {
        if (!session.AsoExists(rule.ObjId, FieldRule.Fields.Roles, role.ObjId,
                Torridor.BaseModel.Entities.Role.Fields.FieldRules))
        {
            return 0;
        }

        // The level lives on a separate link record, looked up by the id of the link between this
        // rule and this role.
        var link = session.LookupObj<Torridor.BaseModel.Entities.RoleFieldRulesLink>(
            rule.RolesLink(role).ObjId);
        if (link.Presence != ObjPresence.Present)
        {
            // Any non-present state other than Missing counts as no access.
            return link.Presence == ObjPresence.Missing ? -1 : 0;
        }

        // A level value other than Edit or Read reads as 0.
        return link.Value.Level switch
        {
            var l when l == RoleFieldRulesLink.LevelEnum.Edit => 2,
            var l when l == RoleFieldRulesLink.LevelEnum.Read => 1,
            _ => 0
        };
    }

    // The group a rule belongs to: its target type for an object, create or field rule, its
    // command's input type for a command rule. A command without an input type lands in the "" group.
    private static string? TargetOf(DbSession session, Torridor.BaseModel.Entities.Rule rule)
    {
        if (ActionRule.TryCastFrom(rule, out var action))
        {
            // An action whose command has no input type gives "", never null, so such rules are
            // still grouped.
            return CommandRefField.InputType(session.ModelCollection, action.Command)?.Id.ToString() ?? "";
        }

        if (ObjectRule.TryCastFrom(rule, out var objectRule))
        {
            return objectRule.TargetType;
        }

        if (CreateRule.TryCastFrom(rule, out var createRule))
        {
            return createRule.TargetType;
        }

        if (FieldRule.TryCastFrom(rule, out var fieldRule))
        {
            return fieldRule.TargetType;
        }

        // Null tells Rebuild to leave the rule out of every group.
        return null;
    }

    // Setting a level links the role to the rule first if it is not linked yet.
    private static void SetLevel(DbSession session, ObjectRule rule, Torridor.BaseModel.Entities.Role role,
        RoleObjectRulesLink.LevelEnum level)
    {
        if (!session.AsoExists(rule.ObjId, ObjectRule.Fields.Roles, role.ObjId,
                Torridor.BaseModel.Entities.Role.Fields.ObjectRules))
        {
            session.LinkAso(rule.ObjId, ObjectRule.Fields.Roles, role.ObjId,
                Torridor.BaseModel.Entities.Role.Fields.ObjectRules);
        }

        var link = rule.RolesLink(role);
        link.Level = level;
    }

    // How open an object rule is to a role, for a cell's pips: 0 not at all, 1 read, 2 edit, 3 full,
    // and -1 where the link's record is missing.
    private static int LevelOf(DbSession session, ObjectRule rule, Torridor.BaseModel.Entities.Role role)
    {
        if (!session.AsoExists(rule.ObjId, ObjectRule.Fields.Roles, role.ObjId,
                Torridor.BaseModel.Entities.Role.Fields.ObjectRules))
        {
            return 0;
        }

        // Same lookup as the field rule overload, but on the object rule link record.
        var link = session.LookupObj<RoleObjectRulesLink>(rule.RolesLink(role).ObjId);
        if (link.Presence != ObjPresence.Present)
        {
            return link.Presence == ObjPresence.Missing ? -1 : 0;
        }

        // A level value other than Full, Edit or Read reads as 0.
        return link.Value.Level switch
        {
            var l when l == RoleObjectRulesLink.LevelEnum.Full => 3,
            var l when l == RoleObjectRulesLink.LevelEnum.Edit => 2,
            var l when l == RoleObjectRulesLink.LevelEnum.Read => 1,
            _ => 0
        };
    }

    /// <summary>
    /// Every value other than 1 or 2 maps to Full; the callers pass only levels above 0.
    /// </summary>
    private static string LevelName(int level) => level switch
    {
        1 => UiText.Read,
        2 => UiText.Edit,
        _ => UiText.Full
    };

    private void Rebuild(DbSession session, ReadOnlySpan<Guid> roles, ReadOnlySpan<Guid> rules)
    {
        // Fingerprint over both counts and every id in order. For example, swapping two roles
        // changes the fingerprint even though the counts stay the same.
        var fingerprint = HashCode.Combine(roles.Length, rules.Length);
        foreach (var id in roles)
        {
            fingerprint = HashCode.Combine(fingerprint, id);
        }

        foreach (var id in rules)
        {
            fingerprint = HashCode.Combine(fingerprint, id);
        }

        // The cached groups are reused only when both the session version and the two id lists are
        // unchanged.
        if (_builtAtVersion == session.Version && _builtForLists == fingerprint)
        {
            return;
        }

        _builtAtVersion = session.Version;
        _builtForLists = fingerprint;
        _groups.Clear();
        // Reset so a root group that no longer has rules does not linger.
        _allObjects = null;

        var byType = new Dictionary<string, RuleGroup>();
        foreach (var rule in rules)
        {
            var fetched = session.LookupObj<Torridor.BaseModel.Entities.Rule>(rule);
            if (fetched.Presence != ObjPresence.Present)
            {
                // Absent rules are left out of every group, and therefore out of the grid.
                continue;
            }

            var target = TargetOf(session, fetched.Value);
            if (target == null)
            {
                continue;
            }

            // One group per distinct target string, created on the first rule that names it.
            if (!byType.TryGetValue(target, out var group))
            {
                group = new RuleGroup { TargetType = target };
                if (Guid.TryParse(target, out var typeId)
                    && session.ModelCollection.TryGetById<Torridor.Data.Model.EntityDefinition>(
                        typeId, out var entityType))
                {
                    group.Entity = entityType;
                }
                byType[target] = group;
            }

            // Create rules go to the front, so they lead their group. For example, the rules O1,
            // C1, C2 in list order end up as C2, C1, O1.
            if (CreateRule.TryCastFrom(fetched.Value, out _))
            {
                group.Rules.Insert(0, rule);
            }
            else
            {
                group.Rules.Add(rule);
            }
        }

        // The root-type group is taken out of the sorted list but stays in byType, so its object
        // rules still count as an ancestor of other types below.
        foreach (var group in byType.Values)
        {
            if (group.Entity?.Id == RootEntity.TypId)
            {
                _allObjects = group;
            }
            else
            {
                _groups.Add(group);
            }
        }
        // Sorted by label, or by raw key where no type is known, ignoring case; the "" group sorts
        // before any non-empty name.
        _groups.Sort((a, b) => string.Compare(a.Entity?.Label ?? a.TargetType,
            b.Entity?.Label ?? b.TargetType, StringComparison.CurrentCultureIgnoreCase));

        // The highest object level each role gets on a type from the object rules of its ancestors,
        // and the rule that gives it.
        foreach (var group in _groups)
        {
            // Fresh arrays each rebuild, sized to this frame's roles span.
            group.Inherited = new int[roles.Length];
            group.InheritedFrom = new string[roles.Length];
            // Walks from the type's parent up to the top; ancestors with no rule group are
            // skipped.
            for (var ancestor = group.Entity?.Parent; ancestor != null; ancestor = ancestor.Parent)
            {
                if (!byType.TryGetValue(ancestor.Id.ToString(), out var ancestorGroup))
                {
                    continue;
                }

                foreach (var ruleId in ancestorGroup.Rules)
                {
                    // Only ids that resolve as present object rules contribute; other rule kinds
                    // in the ancestor's group add nothing.
                    if (session.LookupObj<ObjectRule>(ruleId) is not
                        { Presence: ObjPresence.Present } fetchedRule)
                    {
                        continue;
                    }

                    var rule = fetchedRule.Value;
                    for (var i = 0; i < roles.Length; i++)
                    {
                        if (session.LookupObj<Torridor.BaseModel.Entities.Role>(roles[i]) is not
                            { Presence: ObjPresence.Present } role)
                        {
                            continue;
                        }

                        var level = LevelOf(session, rule, role.Value);
                        // Strict greater-than keeps the first rule met at the highest level,
                        // searching from the nearest ancestor outward and in each group's rule
                        // order.
                        if (level > group.Inherited[i])
                        {
                            group.Inherited[i] = level;
                            group.InheritedFrom[i] = rule.Name;
                        }
                    }
                }
            }
        }
    }

    private void AddRole(DbSession session)
    {
        // The name prompt runs asynchronously; an empty or absent name adds nothing.
        _ = ClientData.Run(UiText.AddRole, async () =>
        {
            var name = await Prompts.GiveText(projectScope, UiText.NewRole, "");
            if (name is { Length: > 0 })
            {
                // The new Role is built on the session and not kept; the roles query shows it once
                // its Update returns it.
                new Torridor.BaseModel.Entities.Role(session) { Name = name };
                projectScope.Autosaver.SaveNow();
            }
        });
    }

    private void AddRule(DbSession session, string targetType)
    {
        _ = ClientData.Run(async () =>
        {
            // Lists the kinds derived from the rule type. An empty target offers only the action
            // rule kind, and any other target offers every kind except the action rule.
            var entity = await Prompts.PickFromList(projectScope, UiText.CreateRule,
                session.ModelCollection.GetById<Torridor.Data.Model.EntityDefinition>(Rule.TypId).Children
                    .Where(x => (x.Id == ActionRule.TypId) == (targetType.Length == 0))
                    .ToArray(),
                x => x.Label, x => x.Icon);
            // Returns early when the picker gives no choice, leaving nothing created.
            if (entity == null)
            {
                return;
            }

            var id = session.CreateObj(entity.Id);
            var rule = session.GetObjFromGuid<Torridor.BaseModel.Entities.Rule>(id).Value;
            rule.Name = UiText.NewRule;
            // Only object, create and field rules take a target type; an action rule is grouped by
            // its command's input type.
            if (ObjectRule.TryCastFrom(rule, out var objectRule))
            {
                objectRule.TargetType = targetType;
            }
            else if (CreateRule.TryCastFrom(rule, out var createRule))
            {
                createRule.TargetType = targetType;
            }
            else if (FieldRule.TryCastFrom(rule, out var fieldRule))
            {
                fieldRule.TargetType = targetType;
            }
            // Selects the new rule and expands its group so its row and inspector are visible on
            // the next frame.
            _selectedRule = rule.ObjId;
            _collapsed.Remove(targetType);
            projectScope.Autosaver.SaveNow();
        });
    }

    private static void DrawBottomLine(Gui gui, PgColor color)
    {
        // Draws a one-pixel line centred on the bottom edge of the current node, spanning its
        // width.
        var rect = gui.CurrentNode.Rect;
        gui.DrawRect(rect.BottomCenter, rect.Width, 1f, color);
    }

    private static void DrawLeftLine(Gui gui, PgColor color)
    {
        // Draws a one-pixel line centred on the left edge of the current node, spanning its
        // height.
        var rect = gui.CurrentNode.Rect;
        gui.DrawRect(rect.LeftCenter, 1f, rect.Height, color);
    }

    public string GetTitle() => UiText.Access;

    public string GetUri() => _link;
}
