/*
 * Draws a three-step wizard that creates a project. Step one takes a name, a two-letter shorthand
 * and a palette color. Step two shows the plugin picker. Step three builds a member list by email
 * lookup and sends the create request. Draw is called repeatedly, and each wizard.Step() block
 * holds one step's content and footer buttons. Field values live on the instance, so they persist
 * as the user moves back and forth. The person lookup and the create call each go through a picker
 * whose result is read back with TryGetPicked.
 */
using RalnoNia;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.ProjectLifetime.Ui;
using Torridor.Core;
using Torridor.Data.Localization;
using Torridor.DirectoryModel;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using Host = Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime.Ui;

internal class NewProjWizard : IWizard
{
    private string name = "";
    private string shorthand = "";
    /// <summary>
    /// Set once the user types in the shorthand field; after that, name edits stop regenerating the
    /// shorthand.
    /// </summary>
    private bool shorthandEdited;

    /// <summary>
    /// Index into ProjectSaveAction.Palette, chosen at random; Next(n) returns 0..n-1, so it is a
    /// valid index whenever the palette is non-empty.
    /// </summary>
    private int color = Random.Shared.Next(ProjectSaveAction.Palette.Length);
    /// <summary>
    /// Invited people, never including the current user; duplicates are rejected by a
    /// case-insensitive email match in DrawMembers.
    /// </summary>
    private readonly List<Person> members = [];
    private readonly AppScope appScope;
    private readonly PluginPicker plugins;
    private string newMember = "";
    /// <summary>
    /// Error from the most recent person lookup; each new lookup result overwrites it, so a
    /// successful lookup clears it.
    /// </summary>
    private Text? memberError;

    public NewProjWizard(AppScope appScope)
    {
        this.appScope = appScope;
        // Plugin choices come from the sync session's listings when sync is available; otherwise
        // the picker starts with an empty collection.
        plugins = new PluginPicker(
            appScope.Meta?.Sync is { } listingSync ? PluginPicker.FromListings(listingSync.Session, []) : [],
            true);
    }

    public void Draw(Gui gui, ref Wizard wizard)
    {
        if (wizard.Step())
        {
            using (gui.Node().Width(Size.Expand()).Gap(18).Enter())
            {
                var nameInput = gui.DrawLabeledInput(UiText.Name, name, new GuiControls.TextInputOptions { Width = Size.Expand() });
                name = nameInput.Value;
                // The shorthand follows the name only until the user edits the shorthand field.
                if (nameInput.Changed && !shorthandEdited)
                {
                    shorthand = ProjectSaveAction.Shorthand(name);
                }

                // A blank or whitespace-only name keeps the wizard from advancing past this step.
                if (string.IsNullOrWhiteSpace(name))
                {
                    wizard.Block(UiText.EnterNameToContinue);
                }

                using (gui.Node().FlowX().Gap(20).Enter())
                {
                    using (gui.Node().Width(90).Gap(5).Enter())
                    {
                        gui.DrawFieldLabel(UiText.Shorthand);
                        var shorthandInput = gui.TextInput(shorthand, new GuiControls.TextInputOptions { Width = Size.Expand(), MinWidth = 0 });
                        if (shorthandInput.Changed)
                        {
                            // Keeps at most the first two characters, upper-cased; for example
                            // "abc" becomes "AB", and an empty value stays empty.
                            shorthand = shorthandInput.Value[..Math.Min(2, shorthandInput.Value.Length)].ToUpperInvariant();
                            shorthandEdited = true;
                        }
                    }

                    using (gui.Node().Gap(5).Enter())
                    {
                        gui.DrawFieldLabel(UiText.Color);
                        using (gui.Node().FlowX().Height(28).Gap(8).ContentAlignY(0.5f).Enter())
                        {
                            // One clickable 24x24 swatch per palette entry; the candidate index is
                            // what gets stored in color.
                            for (var candidate = 0; candidate < ProjectSaveAction.Palette.Length; candidate++)
                            {
                                using (gui.Node(24, 24).Enter())
                                {
                                    var interactable = gui.CurrentNode.GetInteractable();
                                    if (interactable.OnHover())
                                    {
                                        gui.SetCursor(PgCursor.Pointer);
                                    }

                                    if (interactable.OnClick(MouseButtons.Left))
                                    {
                                        color = candidate;
                                    }

                                    var (accent, surface) = Colors.Tag(ProjectIcon.HueOf(ProjectSaveAction.Palette[candidate]));
                                    gui.DrawSdBackgroundRect(5).SolidColor(accent).Stroke(surface.WithAlpha(0.2f), 1);
                                    if (candidate == color)
                                    {
                                        // The selection ring is drawn 4 pixels outside the swatch
                                        // so that it does not cover the fill.
                                        gui.DrawSdRect(gui.CurrentNode.Rect.Expand(4), 8).Stroke(Colors.Focus, 2);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            using (wizard.FooterRight.Enter())
            {
                wizard.CancelButton();
                wizard.NextButton();
            }
        }

        if (wizard.Step())
        {
            // Padding is removed so the plugin picker uses the full width of the step.
            gui.CurrentNode.Padding(0);
            plugins.Draw(gui);

            using (wizard.FooterLeft.Enter())
            {
                wizard.BackButton();
            }

            using (wizard.FooterRight.Enter())
            {
                wizard.NextButton();
            }
        }

        if (wizard.Step())
        {
            DrawMembers(gui);

            using (wizard.FooterLeft.Enter())
            {
                wizard.BackButton();
            }

            using (wizard.FooterRight.Enter())
            {
                var picker = gui.GetPicker<CreateProjectResult>();
                // The picker's open state is passed to the button, so the button reflects a create
                // request that is still running.
                if (gui.Button(UiText.CreateProject, true, picker.IsOpen(), null, picker.IsOpen()))
                {
                    // Without a sync connection the click does nothing.
                    if (appScope.Meta?.Sync is { } meta)
                    {
                        // The trimmed name and the selected plugin keys are captured at click
                        // time, so the request uses those values; members are projected to their
                        // emails only.
                        var projectName = name.Trim();
                        var projectPlugins = plugins.SelectedKeys();
                        picker.Open(Host.ClientData.Run(UiText.CreateProjectNamed(projectName), () =>
                            meta.DirectoryProcedures.CreateProject(
                                projectName, shorthand, ProjectSaveAction.Palette[color],
                                projectPlugins, members.Select(member => member.Email).ToArray())));
                    }
                }

                // The create result is read on a later call; on success the wizard closes, and on
                // failure it stays open and an error notification is shown.
                if (picker.TryGetPicked(out var created))
                {
                    if (created.Error is not null)
                    {
                        appScope.Notifications.Show(MessageSeverity.Error, UiText.ProjectNotCreated, created.Error.Value);
                    }
                    else
                    {
                        wizard.Close = true;
                    }
                }
            }
        }
    }

    private void DrawMembers(Gui gui)
    {
        // With no signed-in user or no sync connection, the members step draws nothing.
        if (appScope.CurrentUser is not { } me || appScope.Meta?.Sync is not { } meta)
        {
            return;
        }

        var personPicker = gui.GetPicker<PersonResult>();
        // The lookup result is handled before the list is drawn, so a newly found person appears
        // in the same pass.
        if (personPicker.TryGetPicked(out var looked))
        {
            memberError = looked.Error;
            if (looked.Found is { } person && !string.Equals(person.Email, me.Email, StringComparison.OrdinalIgnoreCase)
                && !members.Any(member => string.Equals(member.Email, person.Email, StringComparison.OrdinalIgnoreCase)))
            {
                members.Add(person);
            }
        }

        using (gui.Node().Width(Size.Expand()).Gap(12).Enter())
        {
            using (gui.Node().Width(Size.Expand()).Gap(5).Enter())
            {
                gui.DrawFieldLabel(UiText.Members);
                using (gui.Node().Width(Size.Expand()).FlowX().Gap(6).ContentAlignY(0.5f).Enter())
                {
                    var input = gui.TextInput(newMember, new GuiControls.TextInputOptions
                    {
                        Placeholder = UiText.AddByEmailPlaceholder,
                        Width = Size.Expand(),
                    });
                    newMember = input.Value;

                    var email = newMember.Trim();
                    // The Enter key bypasses the button's disabled state, so the check inside
                    // repeats both conditions: the email must not be empty and no lookup may be
                    // pending.
                    if (gui.Button(UiText.Add, false, email.Length == 0 || personPicker.IsOpen()) ||
                        input.ValueInteractable.OnKeyDown(Key.Enter))
                    {
                        if (email.Length > 0 && !personPicker.IsOpen())
                        {
                            // The input is cleared as soon as the lookup starts; the typed address
                            // is not restored if the lookup fails.
                            newMember = "";
                            personPicker.Open(meta.DirectoryProcedures.FindPerson(email));
                        }
                    }
                }

                if (memberError is not null)
                {
                    gui.SetTextSize(12);
                    gui.SetTextColor(Colors.Error);
                    gui.DrawText(memberError.Value);
                }
            }

            using (gui.Node().Width(Size.Expand()).Enter())
            {
                gui.DrawSdBackgroundRect(6).Stroke(Colors.BorderSubtle, 1);
                using (gui.Node().Width(Size.Expand()).Height(44).PaddingX(10).FlowX().Gap(10).ContentAlignY(0.5f).Enter())
                {
                    // The current user is always the first row and has no remove button.
                    MainChrome.DrawPerson(gui, me.ObjId, me.Name, UiText.You);
                }

                for (var index = 0; index < members.Count; index++)
                {
                    // A per-row data scope keeps each row's controls distinct across the loop.
                    gui.SetDataScope(index);
                    using (gui.Node().Width(Size.Expand()).Height(44).PaddingX(10).FlowX().Gap(10).ContentAlignY(0.5f).Enter())
                    {
                        MainChrome.DrawPerson(gui, members[index].UserId, members[index].Name, members[index].Email);
                        if (gui.IconButton(Icons.Cross, new Tooltip(UiText.Remove), 22))
                        {
                            // Removing shifts the later indexes, so the loop stops here; the
                            // remaining rows are drawn again on the next call.
                            members.RemoveAt(index);
                            break;
                        }
                    }
                }
            }

            // Small hint text below the list explains that adding members is optional.
            gui.SetTextSize(12);
            gui.SetTextColor(Colors.TextHint);
            gui.DrawText(UiText.MembersOptionalHint);
        }
    }
}
