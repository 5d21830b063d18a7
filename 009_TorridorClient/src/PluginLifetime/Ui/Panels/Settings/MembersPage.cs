/*
 * Draws the project's member list, with a field to add a member by email address and a button on
 * each row to remove one. Each frame it refreshes a query over all User objects and keeps those
 * that exist and have no removal time. Add and remove requests go to server procedures through one
 * shared picker, and the picker's result replaces the displayed error. While a request is pending
 * the picker is open and the add and remove controls are disabled. The controls are also disabled
 * unless the session may run the member-management command.
 */
using System;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.ProjectLifetime.Ui;
using Torridor.Core;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Controls;
using static Torridor.Ui.Controls.GuiControls;
using Torridor.Ui.ObjectViews;
using RalnoNia;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Settings;

internal sealed class MembersPage
{
    private readonly ProjectScope _projectScope;
    private readonly ObjectSet _users;
    private string _newMember;
    /// <summary>
    /// A reused buffer of the visible member ids, rebuilt from nothing on each Draw call.
    /// </summary>
    private readonly System.Collections.Generic.List<Guid> _members;
    private Text? _error;
    /// <summary>
    /// The refusal text for the tooltip, built the first time it is needed and kept afterwards.
    /// </summary>
    private string? _refusal;

    public MembersPage(ProjectScope projectScope)
    {
        _projectScope = projectScope;
        _users = new ObjectSet(new ObjectQuery { Sources = [new TypeSource { TypId = User.TypId }] });
        _newMember = "";
        _members = new System.Collections.Generic.List<Guid>();
    }

    public void Draw(Gui gui)
    {
        var session = _projectScope.Session;
        // This is checked again every frame, so a change in granted commands enables or disables
        // the controls on the next draw.
        var canManage = Access.CanRun(session, BaseModelCommands.ManageMembers);
        // shown only while the command is not granted
        Tooltip blockedTip = canManage
            ? default
            : new Tooltip(_refusal ??= UiText.CommandNotGranted(BaseModelCommands.ManageMembers.Name));

        // any answer (added / removed) replaces the shown error
        var picker = gui.GetPicker<MembershipResult>();
        // A result whose Error is null clears the message shown earlier.
        if (picker.TryGetPicked(out var result)) _error = result.Error;

        _users.Update(session);
        _members.Clear();
        var members = _members;
        foreach (Guid id in _users.Ids)
        {
            var v = session.LookupObj<User>(id);
            // Users that are missing, or that have a RemovedAt other than the default, are left
            // out of the list.
            if (v.Presence == ObjPresence.Exists && v.Value.RemovedAt == default) members.Add(id);
        }

        using (gui.Node().Width(Size.Expand()).MaxWidth(640).Gap(12).Enter())
        {
            using (gui.Node().Enter())
            {
                gui.SetTextSize(15);
                gui.SetTextFont(Fonts.FontSemiBold);
                gui.DrawText(UiText.Members);
            }

            using (gui.Node().Width(Size.Expand()).FlowX().Gap(6).ContentAlignY(0.5f).Enter())
            {
                var email = GuiControls.TextInput(gui, _newMember, new GuiControls.TextInputOptions
                {
                    Placeholder = UiText.AddByEmailPlaceholder,
                    Width = Size.Expand(),
                });
                _newMember = email.Value;
                // The trimmed address is used for the checks and for the request, while the
                // untrimmed text stays in the field.
                var address = _newMember.Trim();
                var clicked = GuiControls.Button(gui, UiText.Add, false,
                    address.Length == 0 || picker.IsOpen() || !canManage);
                GuiControls.AddTooltip(gui, clicked.LayoutNode, blockedTip);
                // The same conditions are checked again because Enter in the field bypasses
                // the disabled button.
                if ((clicked || email.ValueInteractable.OnKeyDown(Key.Enter)) && address.Length > 0 && !picker.IsOpen() && canManage)
                {
                    _error = null;
                    // The field is emptied as soon as the request is sent, not when it succeeds,
                    // so after a failed add the field is blank.
                    _newMember = "";
                    picker.Open(_projectScope.Sync.ServerProcedures.AddMember(address));
                }
            }

            if (_error != null)
            {
                using var errorScope = gui.EnterStateScope();
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.Error);
                gui.DrawText(_error.Value);
            }

            using (gui.Node().Width(Size.Expand()).Enter())
            {
                gui.DrawSdBackgroundRect(6).Stroke(Colors.BorderSubtle, 1);
                for (int i = 0; i < _members.Count; i++)
                {
                    gui.SetDataScope(i);
                    var user = session.LookupObj<User>(_members[i]).Value;
                    using (gui.Node().Width(Size.Expand()).Height(44).PaddingX(10).FlowX().Gap(10).ContentAlignY(0.5f).Enter())
                    {
                        MainChrome.DrawPerson(gui, user.ObjId, user.Name, user.Email);
                        // Removing is disabled while only one member remains, so the last member
                        // can't be removed here. members and _members are the same list.
                        if (GuiControls.IconButton(gui, Icons.Cross,
                                canManage ? new Tooltip(UiText.RemoveFromProject) : blockedTip, 22,
                                members.Count == 1 || picker.IsOpen() || !canManage))
                        {
                            _error = null;
                            picker.Open(_projectScope.Sync.ServerProcedures.RemoveMember(members[i]));
                        }
                    }
                }
            }
            gui.SetTextSize(12);
            gui.SetTextColor(Colors.TextHint);
            gui.DrawText(UiText.MembersPageHint);
        }
    }
}
