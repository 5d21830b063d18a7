/*
 * Runs the user settings overlay. Open registers Draw with the app-scoped overlays, and Draw
 * returns false once the popup has closed. Each frame Draw lays out a page list on the left and,
 * on the right, the title, a close button and the selected page. Choices are written through
 * ClientData.SetSetting, and a default choice is stored as null. The language and theme drop-downs
 * are cached in fields and rebuilt only when Loc.Version or the theme files' revision changes.
 */
using System.Globalization;
using Torridor.Client.ProjectLifetime;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.Localization;
using System.Numerics;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;
using static Torridor.Ui.Controls.GuiControls;
using System.Linq;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Client.AppLifetime.Ui.UserSettings;

/// <summary>
/// One instance lives for one opening of the dialog, so the selected page, the sub-pages and the
/// cached lists persist across frames.
/// </summary>
internal sealed class UserSettingsDialog(AppScope appScope, UserSettingsPage page)
{
    /// <summary>
    /// Indices must line up with AnimationSpeeds, which maps the chosen item back to a multiplier.
    /// </summary>
    private static readonly DropDownItem[] AnimationSpeedItems = [
        new DropDownItem(UiText.AnimationsOff), new DropDownItem(UiText.AnimationsFast), new DropDownItem(UiText.AnimationsNormal), new DropDownItem(UiText.AnimationsSlow)
    ];
    private UserSettingsPage _page = page;
    /// <summary>
    /// Created once per dialog so their state persists between frames.
    /// </summary>
    private readonly AccountPage _account = new(appScope);
    private readonly ShortcutsPage _shortcuts = new(appScope);
    private string[] _themes = [];
    private DropDownItem[] _themeItems = [];
    /// <summary>
    /// The -1 values make the first draw find a mismatch and build the lists, unless the live value
    /// is itself -1.
    /// </summary>
    private int _themesRevision = -1;
    private int _themesVersion = -1;
    private string[] _languages = [];
    private DropDownItem[] _languageItems = [];
    private int _languagesVersion = -1;
    /// <summary>
    /// Set on the first Draw so that the popup is opened exactly once.
    /// </summary>
    private bool _opened;

    /// <summary>
    /// Each call creates a fresh dialog, so a reopened dialog starts on the requested page with
    /// empty caches.
    /// </summary>
    public static void Open(AppScope appScope, UserSettingsPage page = UserSettingsPage.General) => GuiRoot.AppScopedGui.Overlays.Open(new UserSettingsDialog(appScope, page).Draw);

    // Animation speed multipliers by drop-down index, `0` turns animations off.
    private static readonly float[] AnimationSpeeds = [0f, 2f, 1f, 0.5f];
    // UI scale percentages offered in the drop-down.
    private static readonly int[] Scales = [25, 50, 70, 80, 90, 100, 110, 120, 130, 150, 200, 300, 400];
    /// <summary>
    /// Built from Scales in the same order, so an item index is also an index into Scales.
    /// </summary>
    private static readonly DropDownItem[] ScaleItems = Scales.Select(x => new DropDownItem($"{x}%")).ToArray();

    private bool Draw(Gui gui)
    {
        var popup = gui.GetPopup();
        if (!_opened)
        {
            popup.Open();
            _opened = true;
        }
        else if (!popup.IsOpen())
        {
            // The popup was opened earlier and has since been closed, so false tells the overlay
            // host the dialog is finished.
            return false;
        }

        gui.SetZIndex(ref ZIndexes.PopUp);
        gui.BlockInputBehindPopup();
        // Dims the whole screen behind the popup with the overlay colour at 20% alpha.
        gui.DrawRect(gui.Rect.X, gui.Rect.Y, gui.Rect.Width, gui.Rect.Height, Colors.Overlay.WithAlpha(0.2f));
        // While ShortcutsPage is recording, Escape is left out, so pressing it does not dismiss
        // the dialog. Only a click outside closes it then.
        var popupBehavior = _shortcuts.IsRecording ?
            PopupBehavior.CloseOnClickOutside : PopupBehavior.CloseOnClickOutside | PopupBehavior.CloseOnEscape;
        // Anchored at the centre of the app screen with a 720 by 560 pixel size.
        using var r = popup.Enter(gui.OnAppScreen(0.5f, 0.5f, 0.5f, 0.5f), Size.Pixels(720), Size.Pixels(560), popupBehavior);
        // Capped at 90% of the screen height so that short windows still show the whole frame.
        r.Node.Name("user-settings-dialog").MaxHeight(gui.Rect.Height * 0.9f);
        gui.AnimatePopup(r.Node);
        // Drawn before clipping so the frame is not clipped.
        var popupShape = gui.DrawPopupBackgroundBorderAndShadow(gui.CurrentNode);
        // Clips the content to the popup shape, so children cannot draw past its edges.
        gui.SetClipShape(gui.CurrentNode.Rect.Center, popupShape);
        using (gui.Node(Size.Expand()).FlowX().Enter())
        {
            DrawPageList(gui);
            // The right panel.
            using (gui.Node(Size.Expand()).Padding(20).Gap(12).Enter())
            {
                using (gui.Node().Width(Size.Expand()).FlowX().ContentAlignY().Enter())
                {
                    using (gui.Node().Width(Size.Expand()).Enter())
                    {
                        gui.SetTextSize(15);
                        gui.SetTextFont(Fonts.FontSemiBold);
                        gui.DrawText(Title(_page));
                    }

                    if (gui.IconButton(Icons.Cross, tooltip: UiText.Close))
                    {
                        popup.Close();
                    }
                }

                DrawPage(gui);
            }
        }

        return true;
    }

    /// <summary>
    /// Any value not listed, About included, gets the About title.
    /// </summary>
    private static string Title(UserSettingsPage page) => page switch
    {
        UserSettingsPage.General => UiText.General,
        UserSettingsPage.Account => UiText.Account,
        UserSettingsPage.Appearance => UiText.Appearance,
        UserSettingsPage.Shortcuts => UiText.Shortcuts,
        UserSettingsPage.Network => UiText.NetworkConditions,
        _ => UiText.About
    };

    private void DrawPageList(Gui gui)
    {
        using (gui.Node().Height(Size.Expand()).Width(180).Gap(2).Padding(10).Enter())
        {
            gui.DrawBackgroundRect(Colors.SurfaceSubtle);
            gui.SetTextColor(Colors.TextTitle);
            DrawPageEntry(gui, UserSettingsPage.General);
            DrawPageEntry(gui, UserSettingsPage.Account);
            DrawPageEntry(gui, UserSettingsPage.Appearance);
            DrawPageEntry(gui, UserSettingsPage.Shortcuts);
            // A small section heading, smaller and muted relative to the entries.
            using (gui.Node().PaddingX(6).PaddingTop(10).PaddingBottom(2).Enter())
            {
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextMuted);
                gui.DrawText(UiText.Debug);
            }

            DrawPageEntry(gui, UserSettingsPage.Network);
            // An expanding spacer pushes the About entry to the bottom of the list.
            _ = gui.Node().Height(Size.Expand());
            DrawPageEntry(gui, UserSettingsPage.About);

            // A 1-pixel divider along the right edge of the list.
            gui.DrawRect(gui.CurrentNode.Rect.RightCenter, 1, gui.CurrentNode.Rect.Height, Colors.Divider);
        }
    }

    private void DrawPageEntry(Gui gui, UserSettingsPage page)
    {
        using (gui.Node().Name("settings-page").Padding(6, 4).Width(Size.Expand()).Enter())
        {
            var interactable = gui.CurrentNode.GetInteractable();
            // The selected entry always shows the selection colour, so hovering it changes
            // nothing.
            if (page == _page)
            {
                gui.DrawSdBackgroundRect(5).SolidColor(Colors.Selection);
            }
            else if (interactable.OnHover())
            {
                gui.DrawSdBackgroundRect(5).SolidColor(Colors.SurfaceHover);
            }

            if (interactable.OnClick())
            {
                // The list is drawn before the title and DrawPage, so the new page shows in this
                // same frame.
                _page = page;
            }

            gui.DrawText(Title(page));
        }
    }

    private void DrawPage(Gui gui)
    {
        switch (_page)
        {
            case UserSettingsPage.General:
                DrawGeneral(gui);
                break;

            case UserSettingsPage.Account:
                _account.Draw(gui);
                break;

            case UserSettingsPage.Appearance:
                DrawAppearance(gui);
                break;

            case UserSettingsPage.Shortcuts:
                // The shortcut editor needs a session scope, so a connecting hint is shown until
                // one exists.
                if (appScope.For(SettingScope.Session) is not null)
                {
                    _shortcuts.Draw(gui);
                }
                else
                {
                    gui.DrawHint(UiText.ConnectingDots, Colors.TextHint);
                }

                break;

            case UserSettingsPage.Network:
                DrawNetwork(gui);
                break;

            // Covers About and any other value.
            default:
                gui.DrawText(UiText.TorridorPreAlpha);
                break;
        }
    }

    private void DrawGeneral(Gui gui)
    {
        using (gui.Node().Width(Size.Expand()).MaxWidth(420).Gap(8).Enter())
        {
            if (_languagesVersion != Loc.Version)
            {
                _languagesVersion = Loc.Version;
                // Language tags come from the app's text files, plus the loaded project's plugins
                // when a project is loaded. The pseudo-locale tag is always appended.
                _languages = [.. Loc.Languages(appScope.TextFiles(appScope.Project is { IsLoaded: true } p ? p.Sync.Plugins : null)), "qps-ploc"];
                // Item 0 is "follow system", so item i stands for _languages[i - 1].
                _languageItems = [new DropDownItem(UiText.FollowSystem), .. _languages.Select(x => new DropDownItem(LanguageName(x)))];
            }

            var chosen = ClientData.GetSetting<LanguageChoice>(AppScope.LanguageSetting)?.Tag;
            // Matching ignores case. For example, with no saved choice the index is 0, and a match
            // at _languages[2] gives 3. A saved tag not in the list gives -1 + 1 = 0, so it shows
            // as "follow system".
            var language = gui.DrawLabeledDropDown(UiText.Language, _languageItems, chosen is null ? 0 : Array.FindIndex(_languages, x => string.Equals(x, chosen, StringComparison.OrdinalIgnoreCase)) + 1);
            if (language.Changed && language.Value >= 0)
            {
                // Choosing item 0 stores null, which clears the language choice.
                ClientData.SetSetting(AppScope.LanguageSetting, language.Value == 0 ? null : new LanguageChoice(_languages[language.Value - 1]));
            }

            gui.DrawHint(UiText.LanguageHint, Colors.TextHint);
        }

        using (gui.Node().Width(Size.Expand()).MaxWidth(420).Gap(8).Enter())
        {
            var startup = gui.DrawLabeledCheckbox(UiText.OpenLastProjectOnStart, AppScope.OpensLastProject);
            if (startup.Changed)
            {
                ClientData.SetSetting(AppScope.OnStartSetting, new OnStart(startup.Value));
            }

            gui.DrawHint(UiText.OpenLastProjectOnStartHint, Colors.TextHint);
        }

        // Shown only when the other client is a desktop app.
        if (appScope.OtherClient is { IsDesktopApp: true })
        {
            using (gui.Node().Width(Size.Expand()).MaxWidth(420).Gap(8).Enter())
            {
                // An unset setting shows as unchecked.
                var openLinks = gui.DrawLabeledCheckbox(UiText.OpenLinksInDesktopApp, ClientData.GetSetting<OpenLinks>(AppScope.OpenLinksSetting)?.InDesktopApp ?? false);
                if (openLinks.Changed)
                {
                    ClientData.SetSetting(AppScope.OpenLinksSetting, new OpenLinks(openLinks.Value));
                }

                gui.DrawHint(UiText.OpenLinksInDesktopAppHint, Colors.TextHint);
            }
        }
    }

    /// <summary>
    /// The pseudo tag gets a fixed name. Any tag the runtime cannot resolve is shown as-is instead
    /// of throwing.
    /// </summary>
    private static string LanguageName(string tag)
    {
        if (tag == "qps-ploc")
        {
            return "Pseudo";
        }

        try
        {
            return CultureInfo.GetCultureInfo(tag).NativeName;
        }
        catch (CultureNotFoundException)
        {
            return tag;
        }
    }

    private void DrawAppearance(Gui gui)
    {
        // Rebuilt when the theme files change or when the localization version changes, because
        // the "follow system" label is localized.
        if (appScope.ThemeFiles is { } files && (files.Revision != _themesRevision || _themesVersion != Loc.Version))
        {
            _themesRevision = files.Revision;
            _themesVersion = Loc.Version;
            _themes = appScope.ThemeNames();
            // Only the label is localized. The stored choice stays the raw name "System".
            _themeItems = _themes.Select(x => new DropDownItem(x == "System" ? UiText.FollowSystem : x)).ToArray();
        }

        using (gui.Node().Width(Size.Expand()).MaxWidth(420).Gap(8).Enter())
        {
            // If the current theme is missing from the list, IndexOf returns -1.
            var theme = gui.DrawLabeledDropDown(UiText.Theme, _themeItems, Array.IndexOf(_themes, appScope.Theme));
            if (theme.Changed && theme.Value >= 0)
            {
                ClientData.SetSetting(AppScope.ThemeSetting, new ThemeChoice(_themes[theme.Value]));
            }

            // Without theme files, a hint says the theme is kept on this device. Otherwise the
            // hint is followed by the themes folder path.
            if (appScope.ThemeFiles is not { } currentFiles)
            {
                gui.DrawHint(UiText.KeptOnThisDevice, Colors.TextHint);
            }
            else
            {
                gui.DrawHint(UiText.ThemeHint, Colors.TextHint);
                using (gui.Node().Width(Size.Expand()).Enter())
                {
                    gui.SetTextSize(12);
                    gui.SetTextColor(Colors.TextHint);
                    gui.SetWordWrap(WordWrap.Auto | WordWrap.NoWrapInPixels);
                    gui.DrawText(currentFiles.Folder);
                }
            }
        }

        using (gui.Node().Width(Size.Expand()).MaxWidth(420).Gap(8).Enter())
        {
            // The match uses exact float equality, so a multiplier other than the four listed
            // gives -1.
            var animations = gui.DrawLabeledDropDown(UiText.Animations, AnimationSpeedItems, Array.IndexOf(AnimationSpeeds, appScope.AnimationSpeedMultiplier));
            if (animations.Changed && animations.Value >= 0)
            {
                // The normal speed 1 is stored as null. For example, item 1 ("fast") stores
                // AnimationSpeed(2).
                ClientData.SetSetting(AppScope.AnimationSpeedSetting, AnimationSpeeds[animations.Value] == 1f ? null : new AnimationSpeed(AnimationSpeeds[animations.Value]));
            }
        }

        using (gui.Node().Width(Size.Expand()).MaxWidth(420).Gap(8).Enter())
        {
            // An unset scale counts as 100%.
            var percent = ClientData.GetSetting<UiScale>(AppScope.UiScaleSetting)?.Percent ?? 100;
            var uiScale = gui.DrawLabeledDropDown(UiText.UiScale, ScaleItems, Array.IndexOf(Scales, percent));
            if (uiScale.Changed && uiScale.Value >= 0)
            {
                // 100% is stored as null, and any other choice is stored as a percentage. For
                // example, item 0 stores UiScale(25).
                ClientData.SetSetting(AppScope.UiScaleSetting, Scales[uiScale.Value] == 100 ? null : new UiScale(Scales[uiScale.Value]));
            }
        }
    }

    private void DrawNetwork(Gui gui)
    {
        var network = appScope.Network;
        using (gui.Node().Width(Size.Expand()).MaxWidth(420).Gap(8).Enter())
        {
            gui.DrawHint(UiText.NetworkConditionsHint, Colors.TextHint);
            // Maps the current round trip to an item. Any value other than 200, 1000 or 4000 ms
            // shows as "no added latency".
            var latencyIndex = network.RoundTripMs switch { 200 => 1, 1000 => 2, 4000 => 3, _ => 0 };
            var latency = gui.DropDown([new DropDownItem(UiText.NoAddedLatency), new DropDownItem(UiText.RoundTrip("200 ms")), new DropDownItem(UiText.RoundTrip("1 s")), new DropDownItem(UiText.RoundTrip("4 s"))], latencyIndex);
            if (latency.Changed)
            {
                // Writes straight to the network object rather than through ClientData.
                network.RoundTripMs = latency.Value switch { 1 => 200, 2 => 1000, 3 => 4000, _ => 0 };
            }

            // The speeds are in bytes: 125,000 × 8 = 1,000,000 bits (1 Mbit/s) and 12,500 × 8 =
            // 100 kbit/s. Any other value shows as no limit, and choosing that item stores 0.
            var bandwidthIndex = network.BytesPerSecond switch { 125_000 => 1, 12_500 => 2, _ => 0 };
            var bandwidth = gui.DropDown([new DropDownItem(UiText.NoBandwidthLimit), new DropDownItem("1 Mbit/s"), new DropDownItem("100 kbit/s")], bandwidthIndex);
            if (bandwidth.Changed)
            {
                network.BytesPerSecond = bandwidth.Value switch { 1 => 125_000, 2 => 12_500, _ => 0 };
            }

            if (gui.Button(network.Offline ? UiText.GoOnline : UiText.GoOffline, network.Offline))
            {
                // Toggles the offline state, and the button label flips on the next frame.
                network.Offline = !network.Offline;
            }
        }
    }
}
