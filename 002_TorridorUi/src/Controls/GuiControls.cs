/*
 * Immediate-mode widgets that are rebuilt on every pass. Each extension method opens layout nodes
 * on Gui and reads hover, hold, click and focus from the node's Interactable. It then draws its
 * background, icon and text, and reports what happened through a bool or a Control<T>. State that
 * must last across passes lives in gui.Storage slots inside the current node or data scope, such
 * as easing values, tooltip timers, the marked drop-down row and the parsed-field text buffer, or
 * in scoped objects such as DropDownState. Drop-downs run DropDownCore or MultiDropDown, then
 * DrawDropDownBox, which draws the box and toggles the popup, then DrawDropDownList, which handles
 * the filter, rows and keyboard. Text fields run EnterTextInputBox and then DrawEditableText2.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using RalnoNia;
using RalnoNia.Internal;
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;
using Torridor.Ui.Host;

// ReSharper disable ConvertToExtensionMember

namespace Torridor.Ui.Controls;

/// <summary>
/// Reusable widgets drawn on immediate-mode <see cref="Gui"/>. Each widget is an extension
/// method on <see cref="Gui"/> and reports changes and interactions through its return value.
/// </summary>
public static partial class GuiControls
{
    /// <summary>
    /// Side of the square IconButton and height of IconButtonText, so the two kinds of button line
    /// up in a toolbar row.
    /// </summary>
    public const float DefaultIconButtonSize = 22f;
    /// <summary>
    /// IconButton sizes its glyph as size times this ratio; at the default 22 px that comes to
    /// about 16 px.
    /// </summary>
    private const float DefaultIconRatio = 0.72727275f;

    /// <summary>
    /// Pop-in effect for a popup node: a stored float eases toward 1, and while it is at most 1 the
    /// node is scaled from 0.8 up to 1 around its center and faded by the same value, e.g. anim 0.5
    /// gives scale 0.9 and alpha 0.5.
    /// </summary>
    internal static void AnimatePopup(this Gui gui, LayoutNode node)
    {
        // The data scope gives float slot 0 an identity of its own, so this easing value does not
        // share a slot with any slot-0 value the caller uses.
        using var popupScope = gui.EnterDataScope(TagId.None, ScopeCleanup.RetainContentOnCleanup(0, true));
        ref var anim = ref gui.Storage.GetFloat(0);
        Motion.Ease(gui, ref anim, 1, 20);
        if (anim <= 1)
        {
            gui.SetScale(anim * 0.2f + 0.8f, node.Rect.Center);
            var blend = new PgColor(1, 1, 1, anim);
            gui.SetBlendColor(ref blend);
        }
    }

    public static void DrawShortcut(this Gui gui, Shortcut shortcut)
    {
        // A none shortcut returns before any node is created, so it takes no space in the layout.
        if (shortcut.IsNone()) return;
        using var shortcutScope = gui.Node().Enter();
        gui.SetTextColor(ref Colors.TextHint);
        gui.DrawText(GetShortcutString(shortcut));
    }

    /// <summary>
    /// Maps each shortcut to its ToString text so that a shortcut drawn every pass is formatted
    /// once; this file only ever adds entries.
    /// </summary>
    private static Dictionary<Shortcut, string> shortcutDisplayCache = new();

    /// <summary>
    /// Formats the shortcut on first use and serves later calls from shortcutDisplayCache.
    /// </summary>
    private static string GetShortcutString(Shortcut shortcut)
    {
        if (shortcutDisplayCache.TryGetValue(shortcut, out var v))
            return v;
        v = shortcut.ToString();
        shortcutDisplayCache.Add(shortcut, v);
        return v;
    }

    /// <summary>
    /// Accent-tinted pill, 24 px high, with the edit icon and the scope name drawn in the strong
    /// accent text colour.
    /// </summary>
    public static void DrawEditScope(this Gui gui, string scope)
    {
        using var scopeN = gui.Node().Height(24).PaddingLeft(6).PaddingRight(8).FlowX().Gap(5).ContentAlignY(0.5f).Enter();
        gui.DrawSdBackgroundRect(4).SolidColor(Colors.AccentSubtle);
        Icons.DrawIcon(gui, Icons.Edit, 14, Colors.AccentTextStrong);
        gui.SetTextFont(Fonts.FontMedium);
        gui.SetTextSize(12);
        gui.SetTextColor(ref Colors.AccentTextStrong);
        gui.DrawText(scope);
    }

    public static void OpenContextMenu(this Gui gui, params ContextMenuEntry[] entries)
        => ClientData.OpenContextMenu(entries, AtMouse(gui));

    /// <summary>
    /// Opens a context menu at the mouse position whose entries are added by <paramref name="build"/>.
    /// </summary>
    public static void OpenContextMenu(this Gui gui, Action<ContextMenuBuilder> build)
        => ClientData.OpenContextMenu(build, AtMouse(gui));

    /// <summary>Like the above one, but the menu is placed below the rect of <paramref name="anchor"/>
    /// instead of at the mouse position, aligned to its right edge when <paramref name="alignRight"/>.</summary>
    public static void OpenContextMenu(this Gui gui, LayoutNode anchor, bool alignRight, Action<ContextMenuBuilder> build)
    {
        // One value serves as both anchor X and pivot X: 1 puts the menu's right edge on the
        // anchor's right edge, 0 puts left on left. Anchor Y 1 with pivot Y 0 hangs the menu below
        // the anchor, and the 4 px offset leaves a gap.
        var a = alignRight ? 1f : 0f;
        // The anchor rect is first taken to screen space through the current transform and then,
        // under the base state, brought back through the base state's inverse. The result is the
        // anchor in base-state coordinates, the same space AtMouse uses.
        var rect = PgRect.Transform(anchor.Rect, gui.State.Transform.Transform);
        using var s = gui.EnterStateScope(gui.State.BaseState);
        var scaledAccordingToCurrentState = PgRect.Transform(rect, gui.State.Transform.TransformInverse);
        var pp = PopupPlacement.AtRect(scaledAccordingToCurrentState, a, 1, a, 0).Offset(0, 4);
        ClientData.OpenContextMenu(build, pp);
    }

    /// <summary>
    /// Reads the mouse under the base state, so the placement point does not depend on any scale or
    /// rotation active at the caller.
    /// </summary>
    private static PopupPlacement AtMouse(Gui gui)
    {
        using var s = gui.EnterStateScope(gui.State.BaseState);
        return PopupPlacement.AtPoint(gui.Input.MousePosition);
    }

    /// <summary>
    /// Builds the menu from the object commands for the given ids in the given command context.
    /// </summary>
    public static void OpenObjectContextMenu(this Gui gui, CommandContext context, params Guid[] objIds)
    {
        ClientData.OpenContextMenu(menu => menu.ObjectCommands(context, objIds), AtMouse(gui));
    }

    /// <summary>
    /// Text button with a leading 16 px icon. It has no fill at rest, a hover fill and an active
    /// fill while the left button is held. Hold is checked after hover, so it wins. When disabled
    /// it draws no fill, uses disabled text and never reports a click.
    /// </summary>
    public static bool IconButtonText(this Gui gui, string icon, string text, Tooltip tooltip = default, bool disabled = false)
    {
        using (var g = gui.Node().FlowX().PaddingX(10).Gap(5).Height(DefaultIconButtonSize).ContentAlign(0.5f, 0.5f).Name("button").Enter())
        {
            var actable = gui.CurrentNode.GetInteractable();
            PgColor? bg = null;
            if (!disabled)
            {
                if (actable.OnHover())
                {
                    bg = Colors.SurfaceHover;
                }
                if (actable.OnHold(MouseButtons.Left))
                {
                    bg = Colors.SurfaceActive;
                }
            }
            if (bg != null)
            {
                gui.DrawSdBackgroundRect(3).SolidColor(bg.Value);
            }
            if (disabled) gui.SetTextColor(ref Colors.TextDisabled);
            // The icon takes the current text colour, so it turns grey together with the label
            // when disabled.
            Icons.DrawIcon(gui, icon, 16, gui.State.TextColor);
            gui.DrawText(text);
            AddTooltip(gui, gui.CurrentNode, tooltip);
            // The click is read only when enabled; the tooltip still works on a disabled button.
            return !disabled && actable.OnClick();
        }
    }

    /// <summary>
    /// Square icon button. Toggled gives a Selection fill at rest and SelectionStrong on hover or
    /// hold; untoggled uses SurfaceHover and SurfaceActive. A positive badge draws its count in a
    /// small accent pill.
    /// </summary>
    public static bool IconButton(this Gui gui, string icon, Tooltip tooltip = default, float size = DefaultIconButtonSize, bool disabled = false, bool toggled = false, int badge = 0)
    {
        using (gui.Node(size).Name("icon-button").ContentAlign(0.5f).Enter())
        {
            var actable = gui.CurrentNode.GetInteractable();
            PgColor? bg = toggled ? Colors.Selection : null;
            if (!disabled)
            {
                if (actable.OnHover())
                {
                    bg = toggled ? Colors.SelectionStrong : Colors.SurfaceHover;
                }
                if (actable.OnHold(MouseButtons.Left))
                {
                    bg = toggled ? Colors.SelectionStrong : Colors.SurfaceActive;
                }
            }
            if (bg != null)
            {
                gui.DrawSdBackgroundRect(3).SolidColor(bg.Value);
            }
            // The disabled colour takes precedence over toggled; null leaves the icon at
            // DrawIcon's default colour.
            Icons.DrawIcon(gui, icon, size * DefaultIconRatio, disabled ? Colors.TextDisabled : toggled ? Colors.AccentTextStrong : null);
            if (badge > 0)
            {
                // Accent badge with on-accent text, popped outward from the
                // button's top-right corner.
                using (gui.Node(14).MinWidth(14).PaddingX(4).ContentAlign(0.5f)
                          .PositionRelativeToParent(1, 0, 0.7f, 0.3f).Enter())
                {
                    // A 7 px radius on a 14 px high node gives the badge fully rounded ends, and
                    // MinWidth 14 keeps a one-digit badge circular.
                    gui.DrawSdBackgroundRect(7).SolidColor(Colors.Accent);
                    gui.SetTextSize(10);
                    gui.SetTextFont(Fonts.FontSemiBold);
                    gui.SetTextColor(ref Colors.OnAccent);
                    gui.DrawText(badge.ToString());
                }
            }
            AddTooltip(gui, gui.CurrentNode, tooltip);
            return !disabled && actable.OnClick();
        }
    }

    /// <summary>
    /// Tooltip with a 0.5 s hover delay. The timer is a float in a "tooltip" data scope under the
    /// current node. It resets to 0 when the pointer enters or leaves and grows by the frame time
    /// while the node is hovered. Once it reaches 0.5 s, a popup opens to the right of the node.
    /// </summary>
    public static void AddTooltip(this Gui gui, LayoutNode layoutNode, Tooltip tooltip)
    {
        if (tooltip.IsEmpty()) return;
        using (gui.EnterDataScope("tooltip"))
        {
            var actable = layoutNode.GetInteractable();
            ref var tooltipTime = ref gui.Storage.GetFloat(0);
            if (actable.OnPointerEnter() || actable.OnPointerExit())
            {
                // reset timer if hover starts or stops
                tooltipTime = 0;
            }
            if (actable.OnHover())
            {
                tooltipTime += gui.Time.DeltaTime;
                // Schedule a re-check in a later pass so the tooltip transitions from
                // accumulating to active even while the pointer is stationary (otherwise
                // the pass walk may not revisit this node between progress ticks).
                if (tooltipTime < 0.5f)
                {
                    // Example: after 0.3 s of hover a frame is requested in 0.2 s, so the tooltip
                    // appears on time even with no further input.
                    gui.RequestFrameIn(0.5f - tooltipTime);
                }
            }
            if (tooltipTime >= 0.5f)
            {
                // The popup sits right of the node with a 3 px gap, and it is disposed at the end
                // of the method, which closes the tooltip's content scope.
                using var ignored = ControlCore.GetPopup(gui)
                    .Enter(PopupPlacement.RightOf(layoutNode).Offset(3f, 0f));
                // Kept on screen, it may cover the node; the pointer still reaches the node.
                ignored.Interactable.PassThroughPropagation();
                using var _ = gui.Node().Height(32).PaddingX(10).FlowX().Gap(5).ContentAlignY(0.5f).Enter();
                // The shadow is drawn on a shrunken copy of the rect and pushed 10 px down, so it
                // shows mostly under the tooltip rather than around its sides.
                gui.DrawSdRect(gui.CurrentNode.Rect.Expand(-4, -4, 0, -10), 4)
                    .OuterShadow(PgColor.TransparentBlack.WithAlpha(0.14f), new Vector2(0, 10), 20, 0);
                gui.DrawSdBackgroundRect(4).SolidColor(Colors.Surface).Stroke(Colors.Divider, 1);
                gui.DrawText(tooltip.Text ?? "");
                gui.DrawShortcut(tooltip.Shortcut);
            }
        }
    }

    // -------------------------------------------------------------- objPicker ---

    /// <summary>
    /// Editor control for a single-valued entity reference. Shows the referenced entity's display
    /// name as a link (click opens it, right click shows its context menu) and starts the picker
    /// for <paramref name="field"/> when the control is activated. Returns the control's node.
    /// </summary>
    public static LayoutNode ObjPickerControl(this Gui gui, RootEntity owner, ReferenceField field,
        RootEntity? value)
    {
        // Root row of the picker, at least 200 px wide, holding the clipped value link and then
        // the trailing dots button.
        var root = gui.Node().FlowDir(Axis.X, false).MinWidth(200).Padding(9, 6).ContentAlignY(0.5f);
        using (root.Enter())
        {
            // The whole control is focusable. Activating it runs the reference edit for this
            // field, labelled with the pick-entity text; null is passed as the third EditReference
            // argument.
            var actable = gui.CurrentNode.GetInteractable().MakeFocusable();
            if (actable.OnInteract())
                ClientData.Run(UiText.PickEntity(field.Label),
                    () => ClientData.EditReference(owner, field, null), null);
            // The control-wide context click is read once here, so it can be combined below with a
            // right click on the link itself.
            var contextClick = actable.OnContextClick();
            var bg = gui.DrawSdBackgroundRect(4).SolidColor(Colors.Surface);
            if (actable.HasFocus())
                bg.Stroke(Colors.Focus, 2);
            else
                bg.Stroke(Colors.Border);
            using (gui.Node().Width(Size.Expand()).Enter())
            {
                // The clip keeps a long display name from running under the dots button.
                gui.SetClipRect(gui.CurrentNode.Rect);
                if (value is { } v)
                {
                    gui.SetTextColor(ref Colors.AccentText);
                    // DrawText returns the text's own layout node, which gives the link a hit area
                    // separate from the control's.
                    var text = gui.DrawText(v.DisplayName);
                    var linkActable = text.LayoutNode.GetInteractable();
                    if (linkActable.OnHover())
                    {
                        gui.SetTextColor(ref Colors.AccentHover);
                        // On hover the link gets a 1 px underline as wide as the text, centered on
                        // its bottom edge, plus the hand cursor.
                        gui.DrawSdRect(text.LayoutNode.Rect.BottomCenter,  text.LayoutNode.Rect.Width, 1)
                            .SolidColor(Colors.AccentHover);
                        gui.SetCursor(PgCursor.Hand);
                    }
                    if (linkActable.OnOpenClick(gui, out var openMode))
                    {
                        ClientData.Open(v.ObjId, new OpenOptions { Mode = openMode });
                    }
                    if (contextClick || linkActable.OnContextClick())
                    {
                        gui.OpenObjectContextMenu(CommandContext.Default, v.ObjId);
                    }
                }
                else
                {
                    // Drawing empty text keeps the row at text height when there is no referenced
                    // entity.
                    gui.DrawText("");
                }
            }
            // The 10 px hover circle is wider than this 15 px node, so the highlight spills
            // slightly past the dots area.
            using (gui.Node(15, 15).Enter())
            {
                var center = gui.CurrentNode.Rect.Center;
                if (actable.OnHover() || actable.HasFocus())
                    gui.DrawSdCircle(center, 10).SolidColor(Colors.SurfaceHover);
                Icons.Draw3Dots(gui, gui.CurrentNode.Rect.Center, Colors.TextHint);
            }
        }
        return root;
    }

    // ---------------------------------------------------------- entity icon ---

    /// <summary>
    /// Draws an object's icon in a <paramref name="size"/> × <paramref name="size"/> slot,
    /// clipped to the slot; the client host draws the actual icon.
    /// </summary>
    public static void DrawObjectIcon(this Gui gui, RootEntity obj, float size)
    {
        // The data scope is keyed by the object id's hash, so any storage used while the host
        // draws the icon follows the object rather than its position among siblings.
        using (gui.Node(size, size).ContentAlign(0.5f).Enter())
        using (gui.EnterDataScope(obj.ObjId.GetHashCode()))
        {
            gui.SetClipRect(gui.CurrentNode.Rect);
            ClientData.Host.DrawObjectIcon(gui, obj, size);
        }
    }

    /// <summary>
    /// Draws a glyph icon centered in a <paramref name="slot"/> sized node. Slots of 28 px and
    /// more get a hover-colored background and a smaller glyph.
    /// </summary>
    public static void DrawGlyphIcon(this Gui gui, string glyph, float slot)
    {
        using (gui.Node(slot, slot).ContentAlign(0.5f).Enter())
        {
            // Example: a 32 px slot gets a background and a glyph of round(19.2) = 19 px, while a
            // 20 px slot gets no background and a glyph of 15 px.
            var collapsed = slot >= 28;
            if (collapsed)
                gui.DrawSdBackgroundRect(6).SolidColor(Colors.SurfaceHover); // a collapsed crumb
            Icons.DrawIcon(gui, glyph, MathF.Round(slot * (collapsed ? 0.6f : 0.75f)));
        }
    }

    /// <summary>
    /// Draws a user avatar: a filled circle of <paramref name="size"/> tinted by a hue hashed from
    /// the user id (<see cref="Colors.Tag"/>) and up to two letters — the first letter of each
    /// name segment, stopping at an '@' server hint, else the name's second character.
    /// Draws '?' when no letter is found.
    /// </summary>
    public static unsafe void DrawUserBadge(
        this Gui gui,
        Guid userId,
        ReadOnlySpan<char> name,
        float size)
    {
        // The hash is masked to a non-negative value and then taken modulo 6, so the hue index is
        // always 0–5 and a given user id maps to the same hue.
        var (background, text) = Colors.Tag((TagHue)((userId.GetHashCode() & int.MaxValue) % 6));
        // The two letter slots come from the scratch storage, so drawing an avatar each pass
        // allocates no string.
        var letters = gui.Storage.Scratch.PushArray<char>(2);
        var count = 0;
        var segmentStart = true;
        // A segment starts after any character that is not a letter or digit. Examples: "jo.smith"
        // gives "JS"; "bob" gives "B", then the fallback adds its second character for "BO"; "--"
        // gives "?".
        foreach (var c in name)
        {
            if (c is '@')
                break; // server hint
            if (char.IsLetterOrDigit(c) && segmentStart && count < 2)
                letters[count++] = char.ToUpperInvariant(c);
            segmentStart = !char.IsLetterOrDigit(c);
        }
        // Fallback for one-segment names: the second character is added when it is a letter or
        // digit. It is checked against the whole name, even when an '@' cut the loop short.
        if (count < 2 && name.Length >= 2 && char.IsLetterOrDigit(name[1]))
            letters[count++] = char.ToUpperInvariant(name[1]);
        if (count == 0)
            letters[count++] = '?';
        using (gui.Node(size, size).ContentAlign(0.5f).Enter())
        {
            gui.DrawSdCircle(gui.CurrentNode.Rect.Center, size / 2).SolidColor(background);
            gui.SetTextColor(ref text);
            gui.SetTextFont(Fonts.FontSemiBold);
            gui.SetTextSize(size * 0.45f);
            // The view covers only the letters actually written, one or two characters.
            gui.DrawText(new View<char>(letters.Ptr, count));
        }
    }

    // ------------------------------------------------------ loading states ---

    /// <summary>
    /// Draws a spinning ring arc for an in-progress load, sized to nest inside a button or
    /// search line (<paramref name="size"/>) and colored with the default text color.
    /// Shows activity, not progress.
    /// </summary>
    public static void DrawSpinner(this Gui gui, float size = 15)
    {
        gui.DrawSpinner(size, Colors.Text);
    }

    /// <summary>
    /// The spin angle is a stored float that grows with frame time. The 290° arc is drawn at radius
    /// size/2 − 1, which keeps its outer edge one pixel inside the node.
    /// </summary>
    public static void DrawSpinner(this Gui gui, float size, PgColor color)
    {
        using (gui.Node(size).Name("spinner").Enter())
        {
            ref var spin = ref gui.Storage.GetFloat(0);
            spin += gui.Time.DeltaTime * 450; // ~0.8 s per turn
            gui.DrawSdShape(gui.CurrentNode.Rect.Center,
                    SdShape.Arc(size / 2 - 1, 0.75f, Angle.FromDegrees(spin), Angle.FromDegrees(290)))
                .SolidColor(color);
        }
    }

    /// <summary>
    /// Index-keyed drop-down whose "none" value is −1, so passing −1 as selected shows an empty
    /// box.
    /// </summary>
    public static Control<int> DropDown(this Gui gui, ReadOnlySpan<DropDownItem> items, int selected,
        DropDownOptions dropDownOptions = default)
        => DropDownCore(gui, new ItemSource(items), selected, -1, dropDownOptions);

    /// <summary>
    /// A lower priority makes a call that could bind to either span overload choose the
    /// DropDownItem one.
    /// </summary>
    [OverloadResolutionPriority(-1)]
    public static Control<int> DropDown(this Gui gui, ReadOnlySpan<Text> labels, int selected,
        DropDownOptions dropDownOptions = default)
        => DropDownCore(gui, new TextSource(labels), selected, -1, dropDownOptions);

    /// <summary>
    /// Generic drop-down whose "none" value is default(T), so a selected value equal to default is
    /// shown as an empty box.
    /// </summary>
    public static Control<T> DropDown<T, TSource>(this Gui gui, TSource source, T selected,
        DropDownOptions dropDownOptions = default) where TSource : IDropDownSource<T>, allows ref struct
        => DropDownCore(gui, source, selected, default!, dropDownOptions);

    /// <summary>
    /// Multi-select drop-down. The box shows each checked option as a chip, and the popup stays
    /// open while options are toggled. When Changed is true, Value is the option the user toggled;
    /// the caller adds it to or removes it from its own set. Otherwise Value is default.
    /// </summary>
    public static Control<T> MultiDropDown<T, TSource>(this Gui gui, TSource source, ReadOnlySpan<T> checkedOptions,
        DropDownOptions dropDownOptions = default) where TSource : IDropDownSource<T>, allows ref struct
    {
        using var rootNode = gui.Node().Name("dropdown").FlowX()
            .MinWidth(dropDownOptions.MinWidth ?? 200).Enter();
        var (actable, popup) = DrawDropDownBox(gui, source, checkedOptions, true, dropDownOptions);
        var (changed, result) = MultiDropDownPopUp(gui, popup, gui.CurrentNode, source, checkedOptions, dropDownOptions);
        return new Control<T>
        {
            Value = result,
            Changed = changed,
            ValueInteractable = actable,
            LayoutNode = gui.CurrentNode,
        };
    }

    private static unsafe Control<T> DropDownCore<T, TSource>(Gui gui, TSource source, T selected, T none,
        DropDownOptions dropDownOptions) where TSource : IDropDownSource<T>, allows ref struct
    {
        using var rootNode = gui.Node().Name("dropdown").FlowX()
            .MinWidth(dropDownOptions.MinWidth ?? 200).Enter();
        // Spans the single selected value by reference, or nothing when it equals none, so the box
        // shares DrawDropDownBox with the multi version.
        var shown = !EqualityComparer<T>.Default.Equals(selected, none) ? new ReadOnlySpan<T>(ref selected) : [];
        var (actable, popup) = DrawDropDownBox(gui, source, shown, false, dropDownOptions);
        var (changed, result) = SingleDropDownPopUp(gui, popup, gui.CurrentNode, source, selected, none, dropDownOptions);
        // SingleDropDownPopUp has already closed the popup after a pick; focus returns to the box
        // so keyboard use can continue there.
        if (changed) actable.RequestFocus(FocusReason.Undefined);
        return new Control<T>
        {
            Value = changed ? result : selected,
            Changed = changed,
            ValueInteractable = actable,
            LayoutNode = gui.CurrentNode,
        };
    }

    /// <summary>
    /// Enters the container node and sets up scrolling on it. The caller disposes the returned
    /// scope, which leaves the node.
    /// </summary>
    public static ScrollViewScope EnterScrollView(this Gui gui, LayoutNode container, ScrollViewArgs args = default)
    {
        // An all-default args value means no settings were given, and it is replaced by a plain
        // vertical scroll view.
        if (args.MemoryEquals(default))
            args = ScrollViewArgs.Vertical();

        var actable = gui.GetInteractable(container);
        var enter = container.Enter();
        var scrollView = ControlCore.SetupScrollView(gui, container, actable, args);
        return new ScrollViewScope { NodeScope = enter, ScrollView = scrollView, Gui = gui };
    }

    public static Interactable BlockInputBehindPopup(this Gui gui)
    {
        // A full-root node that swallows input, so neither clicks nor keys behind a popup reach the
        // controls underneath.
        return gui.Node(Size.Expand()).PositionRelativeToRoot()
            .GetInteractable("PopupBlocker")
            .PreventInputPropagation().PreventKeyPropagation();
    }

    /// <summary>
    /// Places a popup by percentages of the whole gui rect and keeps it inside that rect mapped to
    /// screen space. For example, 0.5, 0.5, 0.5, 0.5 centers the popup on the screen.
    /// </summary>
    public static PopupPlacement OnAppScreen(this Gui gui, float anchorPctX, float anchorPctY,
        float pivotPctX, float pivotPctY) =>
        PopupPlacement.AtRect(gui.Rect, anchorPctX, anchorPctY, pivotPctX, pivotPctY)
            .ConstrainTo(PgRect.Transform(gui.Rect, gui.State.Transform.Transform));

    /// <summary>
    /// Standard popup background: a drop shadow, the fill and a border, drawn behind the popup
    /// node so its content paints over it. Returns the popup's shape inset by one pixel.
    /// </summary>
    public static SdShape DrawPopupBackgroundBorderAndShadow(this Gui gui, LayoutNode layoutNode, bool grayBackground = false)
    {
        // Radius 8, the same value EnterPopupFooter uses to round its corners.
        const int radius = 4 * 2;
        const float shadow = 0.14f;
        // The shadow rect is shortened on one edge by 15 px and shifted 20 px down, so the shadow
        // falls mainly below the popup.
        gui.DrawSdRect(layoutNode.Rect.Expand(0, 0, 0, -15), radius)
            .OuterShadow(PgColor.TransparentBlack.WithAlpha(shadow), new (0, 20), 20, 0);
        gui.DrawSdRect(layoutNode.Rect, radius).SolidColor(grayBackground ? Colors.SurfaceSubtle : Colors.Surface)
            .Stroke(Colors.Border, 1, 0.5f);
        // Returns a rounded-rect shape one pixel smaller than the drawn rect, sized to the node.
        return SdShape.RectangleRounded(layoutNode.Rect.Size, radius).Expand(-1);
    }

    /// <summary>
    /// The shared popup button strip: a row filled with <see cref="Colors.SurfaceSubtle"/> and a
    /// divider line over its top edge separating it from the content above.
    /// The caller adds the buttons and disposes the returned scope.
    /// </summary>
    public static EnteredLayoutNodeScope EnterPopupFooter(this Gui gui)
    {
        const float padding = 20;
        var footer = gui.Node().Name("popup-footer").Width(Size.Expand()).MinHeight(52)
            .PaddingX(padding).PaddingY(12)
            .FlowX().Gap(6).ContentAlignY(0.5f).Enter();
        var bg = gui.CurrentNode.Rect;
        // Only two of the four corners get the 8 px radius, matching the popup's corner radius;
        // the divider is a 1 px line centered on the footer's top edge.
        gui.DrawSdRect(bg, 0, 0, 8, 8).SolidColor(Colors.SurfaceSubtle);
        gui.DrawRect(bg.TopCenter, bg.Width, 1, Colors.Divider);
        return footer;
    }

    /// <summary>
    /// Standard 28 px button, at least 72 px wide. It has primary, secondary and danger looks,
    /// optional leading and trailing icons, and a loading spinner in place of the trailing icon.
    /// </summary>
    public static Control<bool> Button(this Gui gui, string text, bool primary = false, bool disabled = false,
        string? icon = null, bool loading = false, bool danger = false, Tooltip tooltip = default,
        bool widthExpand = false, string? leadingIcon = null)
    {
        using var _ = gui.Node(widthExpand ? Size.Expand() : Size.Fit, Size.Fit).Name("button").MinWidth(72).Height(28)
            .FlowX().Gap(7).PaddingX(15).ContentAlign(0.5f, 0.5f).Enter();
        if (icon != null || loading)
        {
            // With a trailing icon or spinner, the right padding drops from 15 to 7.
            gui.CurrentNode.PaddingRight(7); // icon/spinner closer, icon button-style
        }
        gui.SetTextFont(Fonts.FontMedium);
        var actable = gui.CurrentNode.GetInteractable();
        if (!disabled)
        {
            // A disabled button is never made focusable, so it cannot receive keyboard focus.
            actable.MakeFocusable();
        }
        var bg = PgColor.TransparentWhite;
        var effects = gui.BuildEffect();
        // Primary: the fill moves from accent to hover to pressed, and focus adds a 2 px stroke in
        // the current fill colour instead of the usual focus colour.
        if (primary)
        {
            bg = Colors.Accent;
            // focus renders as a ring in the button's colour
            if (actable.OnHover())
                bg = Colors.AccentHover;
            if (actable.OnHold(MouseButtons.Left))
                bg = Colors.AccentPressed;
            if (actable.HasFocus())
                effects.Stroke(bg, 2, 2);
            gui.SetTextColor(ref Colors.OnAccent);
        }
        else
        {
            // Secondary: only the border colour reacts to hover and hold, with stronger red shades
            // for danger. Focus replaces the border with a 2 px focus stroke.
            var stroke = danger ? Colors.ErrorBorder : Colors.Border;
            if (actable.OnHover())
                stroke = danger ? Colors.Danger : Colors.BorderHover;
            if (actable.OnHold(MouseButtons.Left))
                stroke = danger ? Colors.DangerHover : Colors.BorderPressed;

            if (danger && actable.OnHover())
                bg = Colors.ErrorSubtle;

            if (actable.HasFocus())
                effects.Stroke(Colors.Focus, 2);
            else
                effects.Stroke(stroke, 1);

            gui.SetTextColor(danger ? Colors.ErrorText : Colors.Text);
        }
        // Disabled overrides all of the above: the fresh effect builder drops any stroke already
        // built, the fill becomes SurfaceHover and the text turns placeholder-grey.
        if (disabled)
        {
            bg = Colors.SurfaceHover;
            effects = gui.BuildEffect();
            gui.SetTextColor(ref Colors.TextPlaceholder);
        }
        gui.DrawSdBackgroundRect(5).SolidColor(bg).AddEffect(effects);
        if (leadingIcon != null)
            Icons.DrawIcon(gui, leadingIcon, 14, primary ? Colors.OnAccent : null);
        using (gui.Node().Enter())
        {
            gui.SetTextSize(13);
            gui.DrawText(text);
        }
        // The spinner takes the trailing icon's place; when loading is true, icon is not drawn.
        if (loading)
        {
            DrawSpinner(gui, 14, primary ? Colors.OnAccent : Colors.TextMuted);
        }
        else if (icon != null)
        {
            Icons.DrawIcon(gui, icon, 14, primary ? Colors.OnAccent : null);
        }
        AddTooltip(gui, gui.CurrentNode, tooltip);
        // Value is true for a single activation, and only when the button is neither disabled nor
        // loading. Changed is always false.
        return new() { Value = !disabled && !loading && actable.OnInteract(), Changed = false, ValueInteractable = actable, LayoutNode = gui.CurrentNode};
    }

    /// <summary>
    /// Lets a caller that opens its own popup reuse the single-select list, with default(T) as the
    /// none value; the popup closes on a pick.
    /// </summary>
    public static (bool changed, T selected) DropDownPopUp<T, TSource>(Gui gui, Popup popup, LayoutNode anchorNode,
        TSource source, T selected, DropDownOptions dropDownOptions = default)
        where TSource : IDropDownSource<T>, allows ref struct
        => SingleDropDownPopUp(gui, popup, anchorNode, source, selected, default!, dropDownOptions);

    /// <summary>
    /// The checkbox list has no "(none)" row, so AllowNone is forced off, and both selected and
    /// none are default.
    /// </summary>
    public static (bool changed, T selected) MultiDropDownPopUp<T, TSource>(Gui gui, Popup popup, LayoutNode anchorNode,
        TSource source, ReadOnlySpan<T> checkedOptions, DropDownOptions dropDownOptions = default)
        where TSource : IDropDownSource<T>, allows ref struct
        => DrawDropDownList(gui, popup, anchorNode, source, default!, default!, true, checkedOptions, dropDownOptions with { AllowNone = false });

    /// <summary>
    /// Closes the popup as soon as a row is picked; the multi version never closes it.
    /// </summary>
    private static (bool changed, T selected) SingleDropDownPopUp<T, TSource>(Gui gui, Popup popup,
        LayoutNode anchorNode, TSource source, T selected, T none, DropDownOptions dropDownOptions)
        where TSource : IDropDownSource<T>, allows ref struct
    {
        var (changed, result) = DrawDropDownList(gui, popup, anchorNode, source, selected, none, false, [], dropDownOptions);
        if (changed)
            popup.Close();
        return (changed, result);
    }

    private static (bool changed, T selected) DrawDropDownList<T, TSource>(Gui gui, Popup popup, LayoutNode anchorNode,
        TSource source, T selected, T none, bool checkboxes, ReadOnlySpan<T> checkedOptions, DropDownOptions dropDownOptions)
        where TSource : IDropDownSource<T>, allows ref struct
    {
        // Returns nothing and draws nothing while the popup is closed.
        if (!popup.IsOpen())
            return (false, none);
        (bool changed, T selected) result = (false, none);
        var comparer = EqualityComparer<T>.Default;
        // Index into rows of the row highlighted by keyboard or mouse, kept in int slot 0.
        ref var marked = ref gui.Storage.GetInt(0);
        // The state object is filled only when it is created. Values and item descriptions are
        // copied once, and the index of selected is searched for.
        var state = ScopedGui.Current.GetObj<DropDownState<T>>(out var isNew);
        if (isNew)
        {
            var findSelected = !checkboxes && !comparer.Equals(selected, none);
            // While searching, Selected starts at int.MinValue, so no row, not even the −1
            // "(none)" row, looks selected if the value is absent. When selected equals none it is
            // −1, which marks the "(none)" row.
            state.Selected = findSelected ? int.MinValue : -1;
            state.HasIcons = dropDownOptions.HasIcons;
            for (var i = 0; i < source.Count; i++)
            {
                var value = source[i];
                var item = source.Describe(value);
                state.Values.Add(value);
                state.Items.Add(item);
                // If any item has an icon, every row reserves an icon column so labels line up.
                state.HasIcons |= item.Icon != null;
                if (findSelected && comparer.Equals(value, selected))
                    state.Selected = i;
            }
        }
        var items = state.Items;

        using var popupScope = popup.Enter(PopupPlacement.Below(anchorNode), Size.Fit, Size.Fit,
            PopupBehavior.CloseOnClickOutside | PopupBehavior.CloseOnEscape);
        popupScope.Node.Name("dropdown-popup");
        var popupActable = popupScope.Interactable;
        // A newly built list takes focus, so the arrow keys and Enter work without a click.
        if (isNew)
            popupActable.RequestFocus(FocusReason.Undefined);
        var hasFocus = popupActable.HasFocus();
        var scrollToMarked = false;
        // Up and Down only move marked here, auto-repeat included; it is clamped once the rows are
        // known.
        if (hasFocus && popupActable.OnKeyDownWithRepeat(Key.Down, KeyPropagationSettings.All))
        {
            marked++;
            scrollToMarked = true;
        }
        if (hasFocus && popupActable.OnKeyDownWithRepeat(Key.Up, KeyPropagationSettings.All))
        {
            marked--;
            scrollToMarked = true;
        }
        var confirm = hasFocus && popupActable.OnKeyDown(Key.Enter, KeyPropagationSettings.All);

        using var frame = EnterDropDownFrame(gui, anchorNode);
        // While a filter is typed, the frame is pinned to the size measured unfiltered, so the
        // popup does not shrink as rows drop out.
        var filtered = state.Filter.Length > 0;
        if (filtered)
            gui.CurrentNode.Width(state.UnfilteredSize.X).Height(state.UnfilteredSize.Y);
        else
            state.UnfilteredSize = gui.CurrentNode.Rect.Size;

        // A changed filter resets the highlight to the first row. noMatches is true when the
        // previous pass (not the first one) had no rows, and it colours the filter text as an
        // error.
        if (dropDownOptions.Filter != DropDownFilterMode.Never)
        {
            if (DrawDropDownFilter(gui, popupActable, ref state.Filter, dropDownOptions.Filter == DropDownFilterMode.Always,
                    !isNew && state.Rows.Count == 0))
                marked = 0;
        }

        // Rows are rebuilt every pass: −1 for "(none)" only when no filter is typed, then the
        // index of each item whose label contains the filter, ignoring case. Example: labels Red,
        // Green, Blue with filter "re" give rows [0, 1].
        var rows = state.Rows;
        rows.Clear();
        if (dropDownOptions.AllowNone && state.Filter.Length == 0)
            rows.Add(-1);
        for (var i = 0; i < items.Count; i++)
        {
            if (state.Filter.Length != 0
                && !items[i].Label.AsSpan().Contains(state.Filter.AsSpan(), StringComparison.OrdinalIgnoreCase))
                continue;
            rows.Add(i);
        }
        // Example: marked 5 with 2 rows becomes 1, and −1 from pressing Up at the top becomes 0.
        // With no rows, marked is left as it is.
        if (rows.Count > 0)
            marked = Math.Clamp(marked, 0, rows.Count - 1);

        // The maximum height eases from 0 to 200 px as the popup opens. Until it reaches 200 the
        // scrollbar stays hidden, so it does not flicker during the grow.
        var maxHeight = Motion.EaseFrom(gui, 0, 200, 15);
        // With no matching rows, a hint is drawn in place of the list and nothing is reported as
        // picked.
        if (rows.Count == 0)
        {
            using (gui.Node().Width(Size.Expand()).Height(Size.Expand()).PaddingX(9).PaddingY(2).ContentAlign(0.5f, 0.5f).Enter())
            {
                gui.SetTextColor(ref Colors.TextHint);
                DrawDropDownEntry(gui, UiText.NothingToShow, null, false);
            }
            return result;
        }

        // When filtered, the list fills the pinned frame; otherwise it fits its rows. It is never
        // narrower than the anchor and never taller than the eased height.
        var listNode = gui.Node().Width(filtered ? Size.Expand() : Size.Fit).Height(filtered ? Size.Expand() : Size.Fit)
            .MinWidth(Size.PercentOf(anchorNode, 1)).MaxHeight(Size.Pixels(maxHeight));
        using var scrollScope = EnterScrollView(gui, listNode, new ScrollViewArgs
        {
            VerticalBarVisibility = maxHeight < 200 ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Auto,
        });
        var list = Experimental.GetClippedListIterator(gui, rows.Count);
        // RowWidth is the widest row measured so far; as the container's minimum width, it keeps
        // the list from narrowing between passes.
        list.Container.MinWidth(state.RowWidth);
        if (scrollToMarked)
        {
            var listRect = list.Container.Rect;
            // All rows are taken to be the same height. Example: a 240 px list of 10 rows gives 24
            // px rows, so marked 4 scrolls to the band from y+96 to y+120 with a 20 px margin.
            var rowHeight = listRect.Height / rows.Count;
            var scrollView = scrollScope.ScrollView;
            scrollView.ScrollLeastAmountToMakeRectVisible(
                new PgRect(listRect.X, listRect.Y + marked * rowHeight, listRect.Width, rowHeight), 20, 20);
        }
        foreach (var (index, rowNode) in list)
        {
            var itemIndex = rows[index];
            var isSelected = itemIndex == state.Selected;
            // A divider starts a row whose group differs from the previous row's. The "(none)" row
            // never takes part, on either side.
            var groupStart = index > 0 && itemIndex >= 0 && rows[index - 1] >= 0
                && items[rows[index - 1]].Group != items[itemIndex].Group;
            using var row = EnterDropDownRow(gui, rowNode, listNode.Rect, index == marked, isSelected, groupStart,
                out var rowActable);
            state.RowWidth = Math.Max(state.RowWidth, gui.CurrentNode.Rect.Width);
            // Hover moves the highlight only when the mouse really moved, so a resting pointer
            // does not undo arrow-key navigation.
            if (rowActable.OnHover() && gui.Input.MouseDelta != Vector2.Zero)
                marked = index;
            // In checkbox mode, each row's box shows whether its value is in checkedOptions, and
            // toggling it counts as a pick.
            var toggled = checkboxes && gui.Checkbox(Contains(checkedOptions, state.Values[itemIndex], comparer)).Changed;
            // The non-short-circuit | evaluates OnClick even when toggled is true. Enter picks the
            // marked row. The −1 row yields none. If several rows fire in one pass, the last one
            // wins.
            if (rowActable.OnClick(MouseButtons.Left) | toggled || confirm && index == marked)
                result = (true, itemIndex >= 0 ? state.Values[itemIndex] : none);
            if (itemIndex < 0)
            {
                if (!isSelected)
                    gui.SetTextColor(ref Colors.TextHint);
                DrawDropDownEntry(gui, UiText.None, null, state.HasIcons);
                continue;
            }
            var item = items[itemIndex];
            DrawDropDownEntry(gui, item.Label, item.Icon, state.HasIcons);
            if (item.Detail != null)
            {
                // An expanding empty node pushes the detail text to the row's right edge.
                gui.Node().Width(Size.Expand());
                gui.SetTextFont(Fonts.FontRegular);
                gui.SetTextSize(12);
                gui.SetTextColor(ref Colors.TextPlaceholder);
                gui.DrawText(item.Detail);
            }
        }
        return result;
    }

    private static bool Contains<T>(ReadOnlySpan<T> span, T value, EqualityComparer<T> comparer)
    {
        foreach (var item in span)
        {
            if (comparer.Equals(item, value))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Filter row over the popup. In OnDemand mode it stays collapsed to zero height until text
    /// exists. The text is edited through the popup's interactable rather than one of its own.
    /// Returns whether the filter text changed.
    /// </summary>
    private static bool DrawDropDownFilter(Gui gui, Interactable popupActable, ref string filter, bool alwaysVisible,
        bool noMatches)
    {
        var visible = alwaysVisible || filter.Length > 0;
        bool changed;
        var filterNode = gui.Node().Width(Size.Expand()).FlowX().Gap(6).ContentAlignY(0.5f);
        using (filterNode.Enter())
        {
            if (visible)
                gui.CurrentNode.Padding(9, 4, 0, 2).MarginBottom(5);
            else
                gui.CurrentNode.Height(0);
            // The clip hides the icon and text while the row is collapsed to zero height.
            gui.SetClipRect(gui.CurrentNode.Rect);
            gui.SetTextSize(13);
            Icons.DrawIcon(gui, Icons.Search, 12, Colors.TextHint);
            using (gui.Node().Width(Size.Expand()).FlowX().ContentAlignY(0.5f).Enter())
            {
                if (noMatches)
                    gui.SetTextColor(ref Colors.Error);
                filter = DrawEditableText2(gui, filter, gui.CurrentNode, popupActable, out changed, Interactions.None,
                    false, false, false, false, false);
                if (filter.Length == 0)
                {
                    gui.SetTextColor(ref Colors.TextPlaceholder);
                    gui.DrawText(UiText.FilterPlaceholder);
                }
            }
            if (filter.Length > 0)
            {
                // The clear button empties the filter, reports the change and requests another
                // pass, so the list is rebuilt unfiltered.
                if (gui.IconButton(Icons.Cross, new Tooltip(UiText.ClearFilter, default), 14))
                {
                    filter = "";
                    changed = true;
                    gui.RequestPass("Dropdown filter cleared", true);
                }
            }
        }
        if (visible)
        {
            var rect = filterNode.Rect;
            // Divider under a visible filter row, inset 8 px on each side.
            var line = PgRect.FromCenterPoint(rect.BottomCenter, new Vector2(rect.Width - 16, 1));
            gui.DrawRect(line, Colors.Track);
        }
        return changed;
    }

    /// <summary>
    /// Popup frame at least as wide as the anchor, with a 2 px vertical margin. The background is
    /// drawn first, so the rows paint over it. The caller disposes the returned scope.
    /// </summary>
    internal static EnteredLayoutNodeScope EnterDropDownFrame(Gui gui, LayoutNode anchorNode)
    {
        var frame = gui.Node().MinWidth(Size.PercentOf(anchorNode, 1)).MarginY(2).Padding(0, 0, 6, 6).Enter();
        DrawPopupBackgroundBorderAndShadow(gui, gui.CurrentNode);
        return frame;
    }

    internal static EnteredLayoutNodeScope EnterDropDownRow(Gui gui, LayoutNode rowNode, PgRect listRect, bool marked,
        bool selected, bool groupStart, out Interactable actable)
    {
        // The row node is entered with 9 px horizontal padding, and it is never narrower than its
        // content.
        var row = rowNode.Name("dropdown-item").MinWidth(Size.Fit).PaddingX(9).PaddingY(2)
            .FlowX().Gap(8).ContentAlignY(0.5f).Enter();
        var rect = gui.CurrentNode.Rect;
        // The hit rect is widened to the full list width, so a click beside short content still
        // picks the row. The highlight is inset 6 px from each side.
        rect.X = listRect.X;
        rect.Width = listRect.Width;
        var highlight = rect.HorizontalPadding(6, 6);
        actable = gui.GetInteractable(rect);
        // A selected row keeps its Selection fill even when it is also marked.
        if (selected)
            gui.DrawSdRect(highlight, 2).SolidColor(Colors.Selection);
        else if (marked)
            gui.DrawSdRect(highlight, 2).SolidColor(Colors.SurfaceHover);
        if (groupStart)
            gui.DrawRect(new PgRect(highlight.X, rect.Y, highlight.Width, 1), Colors.SurfaceHover);
        // The selected row's text is drawn medium-weight in the strong accent colour.
        if (selected)
        {
            gui.SetTextFont(Fonts.FontMedium);
            gui.SetTextColor(ref Colors.AccentTextStrong);
        }
        return row;
    }

    /// <summary>
    /// With hasIcons, an icon-less entry draws Icons.None as a placeholder, so its label lines up
    /// with entries that have icons.
    /// </summary>
    internal static void DrawDropDownEntry(Gui gui, string text, string? icon = null, bool hasIcons = false, string? detail = null)
    {
        using var _ = gui.Node().FlowX().Gap(6).ContentAlignY(0.5f).Enter();
        if (hasIcons)
            Icons.DrawIcon(gui, icon ?? Icons.None, 14);
        gui.DrawText(text);
        if (detail != null)
        {
            gui.SetTextSize(12);
            gui.SetTextColor(ref Colors.TextPlaceholder);
            gui.DrawText(detail);
        }
    }

    /// <summary>
    /// Draws the closed box into the drop-down root node and toggles its popup. The box is
    /// keyboard-focusable and reacts to hover only when not read-only.
    /// </summary>
    private static (Interactable, Popup) DrawDropDownBox<T, TSource>(Gui gui, TSource source, ReadOnlySpan<T> shown,
        bool asChips, DropDownOptions dropDownOptions) where TSource : IDropDownSource<T>, allows ref struct
    {
        var readOnly = dropDownOptions.Readonly;
        var actable = gui.CurrentNode.GetInteractable(TagId.FromString("dropdown"));
        if (!readOnly)
            actable.MakeFocusable(Interactions.Keyboard);
        var bg = gui.DrawSdBackgroundRect(4).SolidColor(readOnly ? Colors.SurfaceHover : Colors.Surface);
        if (!readOnly)
        {
            if (actable.HasFocus())
            {
                bg.Stroke(Colors.Focus, 2);
            }
            else
            {
                var stroke = Colors.Border;
                if (actable.OnHover())
                    stroke = Colors.BorderHover;
                bg.Stroke(stroke, 1);
            }
        }
        using (gui.Node().Padding(9, 6).Width(Size.Expand()).Enter())
        {
            gui.SetClipRect(gui.CurrentNode.Rect);
            gui.SetTextColor(readOnly ? Colors.TextLabel : Colors.Text);
            gui.SetTextSize(13);
            // There are three layouts: accent chips for the multi version, a single entry for one
            // shown value, or an empty entry that keeps the box at text height.
            if (asChips && shown.Length > 0)
            {
                using (gui.Node().FlowX().Gap(4).ContentAlignY(0.5f).Enter())
                {
                    gui.SetTextSize(12);
                    gui.SetTextColor(ref Colors.AccentTextStrong);
                    foreach (var value in shown)
                    {
                        using (gui.Node().PaddingX(6).PaddingY(1).Enter())
                        {
                            gui.DrawSdBackgroundRect(3).SolidColor(Colors.AccentSubtle);
                            gui.DrawText(source.Describe(value).Label);
                        }
                    }
                }
            }
            else if (!asChips && shown.Length > 0)
            {
                var item = source.Describe(shown[0]);
                DrawDropDownEntry(gui, item.Label, item.Icon, dropDownOptions.HasIcons, item.Detail);
            }
            else
            {
                DrawDropDownEntry(gui, "", null, dropDownOptions.HasIcons);
            }
        }
        // Arrow area as wide as it is tall, behind a 1 px divider. Two thin bars are rotated 45°
        // about the center to form the chevron, nudged by one unit scaled by the current scale.
        using (gui.Node().Height(Size.Expand()).Width(Size.Ratio(1)).Enter())
        {
            var rect = gui.CurrentNode.Rect;
            var arrowColor = readOnly ? Colors.TextDisabled : Colors.TextHint;
            gui.DrawRect(new PgRect(rect.LeftCenter, 1, rect.Height - 2), readOnly ? Colors.BorderSubtle : Colors.Border);
            using (gui.EnterStateScope())
            {
                var center = rect.Center;
                gui.SetRotation(MathF.PI / 4, center, true);
                gui.SetTranslation(new Vector2(1, 1) * gui.GetScale(), true);
                const float radius = 0.5f;
                gui.DrawSdRect(PgRect.FromCenterPoint(center, new Vector2(1, 7)), radius, radius, 0, 0)
                    .SolidColor(arrowColor);
                gui.DrawSdRect(PgRect.FromCenterPoint(center + new Vector2(-3, 3), new Vector2(7, 1)), radius)
                    .SolidColor(arrowColor);
            }
        }
        var popup = ControlCore.GetPopup(gui);
        // A read-only box closes any popup left open. Otherwise each activation toggles the popup,
        // and closing it also drops the box's focus.
        if (readOnly)
        {
            if (popup.IsOpen())
                popup.Close();
        }
        else if (actable.OnInteract())
        {
            if (popup.IsOpen())
            {
                popup.Close();
                actable.RemoveFocus();
            }
            else
            {
                popup.Open();
            }
        }
        return (actable, popup);
    }

    /// <summary>
    /// Checkbox with a 12 px secondary-coloured label to its right; the label itself is not
    /// clickable.
    /// </summary>
    public static Control<bool> DrawLabeledCheckbox(this Gui gui, string label, bool value, bool readOnly = false)
    {
        using var _ = gui.Node().Name("labeled-field").Width(Size.Expand()).FlowX().Gap(8).ContentAlignY(0.5f).Enter();
        var checkbox = gui.Checkbox(value, readOnly);
        gui.SetTextSize(12);
        gui.SetTextColor(ref Colors.TextSecondary);
        gui.DrawText(label);
        return checkbox;
    }

    /// <summary>
    /// 16 px checkbox. An activation flips the local value and sets Changed, so the returned Value
    /// is already the new state.
    /// </summary>
    public static Control<bool> Checkbox(this Gui gui, bool value, bool disabled = false)
    {
        var changed = false;
        using var _ = gui.Node(Size.Pixels(16)).Name("checkbox").Enter();
        var actable = gui.CurrentNode.GetInteractable();
        if (!disabled)
            actable.MakeFocusable();
        if (!disabled && actable.OnInteract())
        {
            changed = true;
            value = !value;
        }
        var bg = PgColor.TransparentWhite;
        var effects = gui.BuildEffect();
        if (value)
        {
            bg = Colors.Accent;
            if (actable.OnHover())
                bg = Colors.AccentHover;
            if (actable.HasFocus())
                effects.Stroke(bg, 2, 2);
        }
        else if (actable.HasFocus())
        {
            effects.Stroke(Colors.Focus, 2);
        }
        else
        {
            effects.Stroke(actable.OnHover() ? Colors.BorderHover : Colors.Border, 1);
        }
        // Disabled: an unchecked box keeps only a subtle border, and a checked box gets the
        // disabled fill.
        if (disabled)
        {
            if (!value)
                effects = gui.BuildEffect().Stroke(Colors.BorderSubtle, 1);
            else
                bg = Colors.BorderDisabled;
        }
        gui.DrawSdBackgroundRect(3).SolidColor(bg).AddEffect(effects);
        // The check mark is revealed left to right by clipping to check × width, e.g. 8 px of a 16
        // px box halfway through the ease.
        var check = Motion.Ease(gui, value ? 1 : 0, 15);
        if (check > 0)
        {
            using (gui.EnterStateScope())
            {
                var rect = gui.CurrentNode.Rect;
                gui.SetClipRect(new PgRect(rect.X, rect.Y, rect.Width * check, rect.Height));
                DrawCheckMark(gui, rect.Center, Colors.OnAccent);
            }
        }
        return new() { Value = value, Changed = changed, ValueInteractable = actable, LayoutNode = gui.CurrentNode };
    }

    /// <summary>
    /// Tick made from a tall 2×10 bar and a short 5×2 bar below and left of it, both rotated 45°
    /// about center and shifted one scaled unit.
    /// </summary>
    private static void DrawCheckMark(Gui gui, Vector2 center, PgColor color)
    {
        using var _ = gui.EnterStateScope();
        gui.SetRotation(MathF.PI / 4, center, true);
        gui.SetTranslation(new Vector2(1, 0) * gui.GetScale(), true);
        gui.DrawSdRect(PgRect.FromCenterPoint(center, new Vector2(2, 10)), 1).SolidColor(color);
        gui.DrawSdRect(PgRect.FromCenterPoint(center + new Vector2(-1.5f, 4), new Vector2(5, 2)), 1).SolidColor(color);
    }

    /// <summary>
    /// Integer stepper that changes the value by at most 1 per pass. A button is disabled at its
    /// bound, so with the default bounds, value + 1 is never computed at int.MaxValue.
    /// </summary>
    public static Control<int> Stepper(this Gui gui, int value, int min = int.MinValue, int max = int.MaxValue,
        bool disabled = false)
    {
        var result = value;
        using var _ = gui.Node().Name("stepper").Height(28).FlowX().Enter();
        var actable = gui.CurrentNode.GetInteractable();
        DrawBoxedControlBackground(gui, disabled);
        if (StepButton(gui, Icons.Minus, !disabled && value > min))
            result = value - 1;
        // The middle cell draws separators on both sides and shows the incoming value, not result,
        // so the new number appears on the next pass.
        using (gui.Node().Width(Size.Expand()).MinWidth(36).Height(Size.Expand()).PaddingX(8).ContentAlign(0.5f).Enter())
        {
            var rect = gui.CurrentNode.Rect;
            DrawSeparatorLeft(gui);
            gui.DrawRect(new PgRect(rect.Right - 1, rect.Y, 1, rect.Height), Colors.Border);
            gui.SetTextSize(13);
            gui.SetTextColor(disabled ? Colors.TextPlaceholder : Colors.TextTitle);
            gui.DrawText(value.ToString());
        }
        if (StepButton(gui, Icons.Plus, !disabled && value < max))
            result = value + 1;
        return new()
        {
            Value = result, Changed = result != value, ValueInteractable = actable, LayoutNode = gui.CurrentNode,
        };
    }

    /// <summary>
    /// Button 28 px wide at the stepper's full height; it has a hover fill and reports left clicks
    /// only when enabled.
    /// </summary>
    private static bool StepButton(Gui gui, string icon, bool enabled)
    {
        using var _ = gui.Node(28, Size.Expand()).ContentAlign(0.5f).Enter();
        var actable = gui.CurrentNode.GetInteractable();
        if (enabled && actable.OnHover())
            gui.DrawBackgroundRect(ref Colors.SurfaceSubtle);
        Icons.DrawIcon(gui, icon, 14, enabled ? Colors.TextSecondary : Colors.TextDisabled);
        return enabled && actable.OnClick(MouseButtons.Left);
    }

    /// <summary>
    /// Clips later drawing to a rounded rect 1 px inside each edge, so the step buttons' hover
    /// fills stay within the border.
    /// </summary>
    private static void DrawBoxedControlBackground(Gui gui, bool disabled)
    {
        var rect = gui.CurrentNode.Rect;
        gui.DrawSdBackgroundRect(4).SolidColor(disabled ? Colors.SurfaceHover : Colors.Surface).Stroke(Colors.Border, 1);
        gui.SetClipShape(rect.Center, SdShape.RectangleRounded(rect.Size - new Vector2(2), 3));
    }

    private static void DrawSeparatorLeft(Gui gui)
    {
        var rect = gui.CurrentNode.Rect;
        gui.DrawRect(new PgRect(rect.X, rect.Y, 1, rect.Height), Colors.Border);
    }

    public static Control<int> RadioList(this Gui gui, ReadOnlySpan<DropDownItem> items, int selected)
        => RadioList<int, ItemSource>(gui, new ItemSource(items), selected);

    /// <summary>
    /// Vertical list of radio rows. Clicking the row already selected does nothing. A click on
    /// another row makes its value the result with Changed set, and a later click in the same pass
    /// wins.
    /// </summary>
    public static Control<T> RadioList<T, TSource>(this Gui gui, TSource source, T selected)
        where TSource : IDropDownSource<T>, allows ref struct
    {
        var comparer = EqualityComparer<T>.Default;
        var result = selected;
        var changed = false;
        using var _ = gui.Node().Name("radio-list").Width(Size.Expand()).Gap(2).Enter();
        var actable = gui.CurrentNode.GetInteractable();
        for (var i = 0; i < source.Count; i++)
        {
            var value = source[i];
            var item = source.Describe(value);
            var isSelected = comparer.Equals(value, selected);
            // Each row gets its own data scope by index, so storage used inside one row does not
            // collide with another's.
            using var itemScope = gui.EnterDataScope(i);
            using var row = gui.Node().Width(Size.Expand()).Height(28).PaddingX(8).FlowX().Gap(8).ContentAlignY(0.5f).Enter();
            var rowActable = gui.CurrentNode.GetInteractable();
            if (isSelected)
                gui.DrawSdBackgroundRect(4).SolidColor(Colors.Selection);
            else if (rowActable.OnHover())
                gui.DrawSdBackgroundRect(4).SolidColor(Colors.SurfaceHover);
            if (item.Icon != null)
                Icons.DrawIcon(gui, item.Icon, 14, isSelected ? Colors.TextHeader : Colors.TextMuted);
            using (gui.Node().Width(Size.Expand()).Enter())
            {
                gui.SetTextSize(13);
                gui.SetTextColor(ref Colors.TextTitle);
                gui.DrawText(item.Label);
            }
            if (item.Detail != null)
            {
                gui.SetTextSize(12);
                gui.SetTextColor(isSelected ? Colors.AccentTextStrong : Colors.TextMuted);
                gui.DrawText(item.Detail);
            }
            if (isSelected)
            {
                using (gui.Node(16).Enter())
                    DrawCheckMark(gui, gui.CurrentNode.Rect.Center, Colors.AccentTextStrong);
            }
            if (!isSelected && rowActable.OnClick(MouseButtons.Left))
            {
                result = value;
                changed = true;
            }
        }
        return new() { Value = result, Changed = changed, ValueInteractable = actable, LayoutNode = gui.CurrentNode };
    }

    /// <summary>
    /// Text link with an optional 12 px icon. It uses the given or accent colour, switches to the
    /// hover colour with a hand cursor, and reports a left click as Value.
    /// </summary>
    public static Control<bool> Link(this Gui gui, string text, string? icon = null, PgColor? color = null,
        PgColor? hoverColor = null)
    {
        using var _ = gui.Node().Name("link").FlowX().Gap(6).ContentAlignY(0.5f).Enter();
        var actable = gui.CurrentNode.GetInteractable();
        var hovered = actable.OnHover();
        if (hovered)
            gui.SetCursor(PgCursor.Hand);
        var linkColor = hovered ? (hoverColor ?? Colors.AccentHover) : (color ?? Colors.Accent);
        if (icon != null)
            Icons.DrawIcon(gui, icon, 12, linkColor);
        gui.SetTextSize(13);
        gui.SetTextColor(ref linkColor);
        gui.DrawText(text);
        return new()
        {
            Value = actable.OnClick(MouseButtons.Left), Changed = false, ValueInteractable = actable,
            LayoutNode = gui.CurrentNode,
        };
    }

    public static Control<string> DrawReadonlyLabeledInput(Gui gui, string label, string value)
        => DrawLabeledInput(gui, label, value, new TextInputOptions { Readonly = true });

    /// <summary>
    /// Vertical field: a 12 px hint-coloured label above a text input 5 px below it.
    /// </summary>
    public static Control<string> DrawLabeledInput(this Gui gui, string label, string value,
        TextInputOptions textInputOptions = default)
    {
        using var _ = gui.Node().Name("labeled-field").Width(Size.Expand()).Gap(5).Enter();
        gui.DrawFieldLabel(label);
        return gui.TextInput(value, textInputOptions);
    }

    /// <summary>
    /// The label also becomes the id that scopes the password field's show/hide state.
    /// </summary>
    public static Control<string> DrawLabeledPasswordInput(this Gui gui, string label, string value, Size? width = null)
    {
        using var _ = gui.Node().Name("labeled-field").Width(Size.Expand()).Gap(5).Enter();
        gui.DrawFieldLabel(label);
        return gui.PasswordInput(label, value, width);
    }

    /// <summary>
    /// The drop-down is widened to the labelled field's full width after it is drawn.
    /// </summary>
    public static Control<int> DrawLabeledDropDown(this Gui gui, string label, ReadOnlySpan<DropDownItem> items,
        int selected, DropDownOptions dropDownOptions = default)
    {
        using var _ = gui.Node().Name("labeled-field").Width(Size.Expand()).Gap(5).Enter();
        gui.DrawFieldLabel(label);
        var control = gui.DropDown(items, selected, dropDownOptions);
        control.LayoutNode.Width(Size.Expand());
        return control;
    }

    public static Control<T> DrawLabeledDropDown<T, TSource>(this Gui gui, string label, TSource source, T selected,
        DropDownOptions dropDownOptions = default) where TSource : IDropDownSource<T>, allows ref struct
    {
        using var _ = gui.Node().Name("labeled-field").Width(Size.Expand()).Gap(5).Enter();
        gui.DrawFieldLabel(label);
        var control = DropDown<T, TSource>(gui, source, selected, dropDownOptions);
        control.LayoutNode.Width(Size.Expand());
        return control;
    }

    public static void DrawFieldLabel(this Gui gui, string label)
    {
        // The state scope keeps the label's size and colour from leaking into later siblings.
        using var _ = gui.EnterStateScope();
        gui.SetTextSize(12);
        gui.SetTextColor(ref Colors.TextHint);
        gui.DrawText(label);
    }

    /// <summary>
    /// Row with a fixed 52 px label column followed by the caller's content; the caller disposes
    /// the returned scope.
    /// </summary>
    public static EnteredLayoutNodeScope EnterLabeledRow(this Gui gui, string label)
    {
        var row = gui.Node().Width(Size.Expand()).FlowX().Gap(10).ContentAlignY(0.5f).Enter();
        using (gui.Node().Width(52).Height(28).ContentAlignY(0.5f).Enter())
        {
            gui.DrawFieldLabel(label);
        }
        return row;
    }

    /// <summary>
    /// Card with an uppercase title bar and a 1 px line. It returns the content node with 10 px
    /// padding and gap, created inside the card but not entered; the caller enters it.
    /// </summary>
    public static LayoutNode ControlGrouping(this Gui gui, string title)
    {
        using var _ = gui.Node().Width(Size.Expand()).Enter();
        gui.DrawSdBackgroundRect(6).SolidColor(Colors.SurfaceSubtle);
        using (gui.Node().Width(Size.Expand()).Height(28).PaddingX(10).ContentAlignY(0.5f).Enter())
        {
            gui.SetTextFont(Fonts.FontSemiBold);
            gui.SetTextSize(11);
            gui.SetTextColor(ref Colors.TextLabel);
            gui.DrawText(title.ToUpperInvariant());
        }
        using (gui.Node().Width(Size.Expand()).Height(1).Enter())
        {
            gui.DrawBackgroundRect(ref Colors.SurfaceHover);
        }
        return gui.Node().Width(Size.Expand()).Padding(10).Gap(10);
    }

    public static Control<string> TextInput(this Gui gui, string textInput, TextInputOptions options = default)
        => gui.TextInput(textInput, [], options);

    /// <summary>
    /// Errors for one field of one object. A null array yields an empty one, and the list is
    /// allocated only when a match is found.
    /// </summary>
    public static ValidationError[] GetErrorsForFld(this ValidationError[]? errorsToDisplay, Guid obj, Guid fldId)
    {
        List<ValidationError>? result = null;
        foreach (var error in errorsToDisplay ?? [])
        {
            if (error.ObjId == obj && error.ValidationMessage.FieldGuid == fldId)
            {
                result ??= [];
                result.Add(error);
            }
        }
        return result?.ToArray() ?? [];
    }

    public static Control<string> TextInput(this Gui gui, string textInput, ValidationError[] errors,
        TextInputOptions options = default)
    {
        // A read-only input draws plain clipped text on a grey box with no editor and never
        // reports a change.
        if (options.Readonly)
        {
            using var readonlyBox = gui.Node().Width(Size.Expand()).Height(28).PaddingX(9).ContentAlignY(0.5f).Enter();
            var actable = gui.CurrentNode.GetInteractable();
            gui.DrawSdBackgroundRect(4).SolidColor(Colors.SurfaceHover);
            gui.SetClipRect(gui.CurrentNode.ComputeInnerRect());
            gui.SetTextSize(13);
            gui.SetTextColor(ref Colors.TextLabel);
            gui.DrawText(textInput);
            return new()
            {
                Changed = false, Value = textInput, LayoutNode = gui.CurrentNode, ValueInteractable = actable,
            };
        }

        using var box = gui.EnterTextInputBox(errors, options, out var inputActable);
        // An icon or placeholder switches the box to horizontal flow, so the icon sits before the
        // text and the placeholder follows the empty text.
        if (options.Icon != null || options.Placeholder != null)
        {
            gui.CurrentNode.FlowX().ContentAlignY(0.5f);
            if (options.Icon != null)
                Icons.DrawIcon(gui, options.Icon, 13, Colors.TextMuted).MarginRight(8);
        }
        // Editing is driven by the box's focusable interactable; multiline comes from the options.
        textInput = DrawEditableText2(gui, textInput, gui.CurrentNode, inputActable, out var changed,
            Interactions.Keyboard, false, true, options.Multiline, false, false);
        if (options.Placeholder != null && textInput.Length == 0)
        {
            gui.SetTextColor(ref Colors.TextHint);
            gui.DrawText(options.Placeholder);
        }
        return new() { Value = textInput, Changed = changed, ValueInteractable = inputActable, LayoutNode = gui.CurrentNode };
    }

    /// <summary>
    /// Password field whose show/hide flag is a bool stored under the id's scope. The text is
    /// masked while hidden, and the eye button appears only once there is text.
    /// </summary>
    public static Control<string> PasswordInput(this Gui gui, string id, string password, Size? width = null)
    {
        using var box = gui.EnterTextInputBox([], new TextInputOptions { Width = width }, out var actable);
        using var idScope = gui.EnterDataScope(id);
        var row = gui.CurrentNode.FlowX().ContentAlignY(0.5f);
        ref var visible = ref gui.Storage.GetBool(false);
        bool changed;
        using (gui.Node().Width(Size.Expand()).MinWidth(0).Enter())
        {
            gui.SetClipRect(gui.CurrentNode.Rect);
            password = DrawEditableText2(gui, password, gui.CurrentNode, actable, out changed,
                Interactions.Keyboard, false, true, false, !visible, false);
        }
        // Clearing the password also resets it to hidden, so the next entry starts masked.
        if (password.Length == 0)
        {
            visible = false;
        }
        else
        {
            row.PaddingRight(6);
            if (gui.IconButton(visible ? Icons.EyeOff : Icons.Eye,
                    new Tooltip(visible ? UiText.HidePassword : UiText.ShowPassword, default), 16))
                visible = !visible;
        }
        return new() { Value = password, Changed = changed, ValueInteractable = actable, LayoutNode = row };
    }

    public static EnteredLayoutNodeScope EnterTextInputBox(this Gui gui, ValidationError[] errors,
        TextInputOptions options, out Interactable actable)
    {
        // Box with 9×6 padding, at least MinWidth or 200 px wide. The caller disposes the returned
        // scope.
        var box = gui.Node().Name("text-input").Padding(9, 6).MinWidth(options.MinWidth ?? 200).Enter();
        if (options.Width is { } width)
            gui.CurrentNode.Width(width);
        if (options.Multiline)
        {
            // Multiline boxes grow with their text, from at least MinHeight or 48 px, and wrap
            // words top-left aligned.
            gui.CurrentNode.Height(Size.Fit).MinHeight(options.MinHeight > 0 ? options.MinHeight : 48);
            gui.SetWordWrap(WordWrap.SingleWord);
            gui.SetTextAlign(0, 0);
        }
        actable = gui.CurrentNode.GetInteractable().MakeFocusable();
        if (actable.OnHover())
            gui.SetCursor(PgCursor.Text);
        // With BorderOnlyOnHover the border is hidden unless hovered, but a focused box always
        // gets its stroke.
        ApplyStroke(gui.DrawSdBackgroundRect(4), actable.HasFocus(), errors,
            options.BorderOnlyOnHover && !actable.OnHover());
        // Error messages are shown only while the box has focus.
        if (actable.HasFocus())
            DrawErrorTooltip(gui, errors);
        gui.SetClipRect(gui.CurrentNode.Rect);
        return box;
    }

    /// <summary>
    /// Focus gives a 2 px stroke and otherwise a 1 px stroke unless hidden. Either uses the colour
    /// of the most severe error, or the normal colour when there are no errors or only Info ones.
    /// Example: a Warning plus an Error gives Danger when focused and ErrorTint when not.
    /// </summary>
    private static void ApplyStroke(EffectBuilder effects, bool hasFocus, ValidationError[] errors, bool hideBorder)
    {
        if (hasFocus)
        {
            effects.Stroke(SeverityColor() ?? Colors.Focus, 2);
            return;
        }
        if (!hideBorder)
            effects.Stroke(SeverityColor() ?? Colors.Border, 1);

        // Stroke color of the most severe error, if any.
        PgColor? SeverityColor()
        {
            if (errors.Length == 0)
                return null;
            var severity = Severity.Info;
            foreach (var error in errors)
            {
                if (error.ValidationMessage.Severity > severity)
                    severity = error.ValidationMessage.Severity;
            }
            // Any other severity value throws.
            return severity switch
            {
                Severity.Info => null,
                Severity.Warning => hasFocus ? Colors.Warning : Colors.WarningTint,
                Severity.Error => hasFocus ? Colors.Danger : Colors.ErrorTint,
                _ => throw new ArgumentOutOfRangeException(),
            };
        }
    }

    public delegate bool TextParser<T>(ReadOnlySpan<char> text, out T value);

    public static Control<T> NumberField<T>(
        this Gui gui,
        T number,
        ValidationError[] errors,
        float minWidth = 200,
        bool readOnly = false)
            where T : unmanaged, INumber<T>
    {
        // Formats with ToString and parses with the span overload of TryParseNumber.
        return ParsedField(gui, number, n => n.ToString() ?? "", TryParseNumber, errors, minWidth, readOnly);
    }

    /// <summary>
    /// A single-line text field showing <paramref name="current"/> formatted by
    /// <paramref name="format"/>. While focused, each edit is parsed with
    /// <paramref name="tryParse"/> and the value changes only when the text parses; an
    /// unparseable text keeps the existing value. The text is reset to the formatted value when
    /// the field gains focus.
    /// </summary>
    public static Control<T> ParsedField<T>(
        this Gui gui,
        T current,
        Func<T, string> format,
        TextParser<T> tryParse,
        ValidationError[] errors,
        float minWidth = 200,
        bool readOnly = false)
    {
        // A read-only field becomes a read-only TextInput showing the formatted value and never
        // changes.
        if (readOnly)
        {
            var ro = gui.TextInput(format(current), new TextInputOptions { Readonly = true });
            return new Control<T>
            {
                Value = current, Changed = false, ValueInteractable = ro.ValueInteractable, LayoutNode = ro.LayoutNode,
            };
        }

        var value = current;
        var changed = false;
        unsafe // for *j.TextData.CrossPassLayout = ...
        {
            using var root = gui.Node().Padding(9, 6).Width(Size.Expand()).Height(Size.Fit)
                .MinWidth(minWidth).Enter();
            var actable = gui.CurrentNode.GetInteractable().MakeFocusable(Interactions.Keyboard);
            if (actable.OnHover())
                gui.SetCursor(PgCursor.Text);
            var bg = gui.DrawSdBackgroundRect(4).SolidColor(Colors.Surface);
            // A 64-unit UTF-16 storage buffer holds the text being edited. It is refilled from
            // format(current) on first use and each time focus is gained, so edits start from the
            // current value.
            var textBuffer = gui.Storage.GetString(64, TextEncoding.Utf16, out var isNewString);
            if (isNewString || actable.OnGainedFocus())
                textBuffer.Set(format(current));
            TextLayoutDataLayouted layout;
            if (actable.HasFocus())
            {
                bg.Stroke(Colors.Focus, 2);
                layout = gui.PrepareTextLayouted(textBuffer);
                var textEditor = gui.GetTextEditor(actable, ref layout);
                textEditor.cursorColor = Colors.Text;
                textEditor.selectionColor = Colors.Selection;
                var textEditResult = textEditor.HandleTextEditing();
                textEditor.ApplyTextEditToStorageString(textEditResult, textBuffer, ref changed);
                // Each change is parsed; value changes only when parsing succeeds, e.g. "12a"
                // leaves it at current.
                if (changed)
                {
                    if (tryParse(AsChars(textBuffer.AsStringView()), out var v))
                        value = v;
                    // Bump the native-string version so a future pass can't reuse stale CpuGlyphLayout cache
                    gui.RequestPass("ParsedField text modified", true);
                    (*layout.TextData.CrossPassLayout).NativeStringVersionId++;
                }
                DrawErrorTooltip(gui, errors);
            }
            else
            {
                bg.Stroke(Colors.Border, 1);
                layout = gui.PrepareTextLayouted(format(current));
            }
            gui.DrawText(ref layout.TextData);
            return new Control<T> { Value = value, Changed = changed, ValueInteractable = actable, LayoutNode = gui.CurrentNode };
        }
    }
    
    /// <summary>
    /// Stacks one box per error next to the current node. Its z-index is captured before entering
    /// the base state, so the tooltip sits 10 above the field. Each error box then moves to the
    /// control-popup layer and takes its colours from its severity.
    /// </summary>
    public static void DrawErrorTooltip(Gui gui, ValidationError[] errors)
    {
        if (errors.Length == 0) return;
        var currentZIndex = gui.State.ZIndex;
        using var baseStateScope = gui.EnterStateScope(gui.State.BaseState);
        gui.SetZIndex(currentZIndex + 10);
        using var _ = gui.Node().PositionRelativeTo(gui.CurrentNode, 0.5f, 0, 0.5f, 1).SelfOffsetY(-3).Enter();
        foreach (var error in errors)
        {
            using var __ = gui.Node().Padding(9, 6).Enter();
            gui.SetZIndex(ZIndexes.GetControlPopup(gui));
            var style = SeverityStyle.Of(error.ValidationMessage.Severity);
            gui.DrawSdBackgroundRect(4).SolidColor(style.Background).Stroke(style.Border, 1);
            gui.DrawText(error.ValidationMessage.Text());
        }
    }

    /// <summary>
    /// Shared pinned buffer of bullet characters used by Bullets; it only ever grows.
    /// </summary>
    private static char[] _bullets = [];

    /// <summary>
    /// UTF-16 bullet characters backing a <see cref="TextEncoding.Utf16"/> mask view of
    /// <paramref name="text"/>, one per character; the pinned buffer grows geometrically to the
    /// widest mask seen.
    /// </summary>
    private static unsafe StringView Bullets(string text)
    {
        // Low surrogates are skipped, so a surrogate pair gets one bullet. Example: "a" plus an
        // emoji is 3 UTF-16 units but 2 bullets.
        var length = 0;
        foreach (var c in text)
            length += !char.IsLowSurrogate(c) ? 1 : 0;

        var bullets = _bullets;
        if (bullets.Length < length)
        {
            // Pinned allocation keeps the pointer in the returned view valid after the fixed block
            // ends. The buffer is twice the needed length, e.g. a first mask of 5 characters
            // allocates 10 bullets.
            bullets = GC.AllocateArray<char>(length * 2, pinned: true);
            MemoryExtensions.AsSpan(bullets).Fill('•');
            _bullets = bullets;
        }

        fixed (char* b = bullets)
        {
            // The byte length is two bytes per bullet, covering only the first length characters
            // of the buffer.
            return new StringView(new View<byte>((byte*)b, length * sizeof(char)), TextEncoding.Utf16);
        }
    }

    /// <summary>
    /// Rectangle of a glyph of a layouted text in the text's node space;
    /// empty for an index outside the text.
    /// </summary>
    public static unsafe PgRect GlyphRect(in TextLayoutData layout, int index)
    {
        var glyphs = layout.TextLayout->AllLayoutedGlyphs;
        // The unsigned cast also sends negative indexes to the empty result.
        if ((uint)index >= glyphs.Count)
            return default;
        var rect = glyphs[index].Rect;
        // Glyph positions are relative to the layout's XMin; this moves them to where the text was
        // placed.
        rect.Position += layout.TextBounds.Position - new Vector2(layout.TextLayout->XMin, 0);
        return rect;
    }
    
    /// <summary>
    /// Copies the characters as raw UTF-16 bytes into the session's frame arena, so the scoped
    /// caller span is not held.
    /// </summary>
    public static ReadOnlySpan<byte> FrameUtf16(this DbSession session, scoped ReadOnlySpan<char> text)
        => session.FrameArena.AllocateSlice(MemoryMarshal.AsBytes(text));

    public static void DrawFrameText(this Gui gui, DbSession session, scoped ReadOnlySpan<char> text)
        => gui.DrawText(session.FrameUtf16(text), TextEncoding.Utf16);

    /// <summary>
    /// Round-trips a storage string through the string TextInput and writes the result back every
    /// pass.
    /// </summary>
    public static void TextInput(this Gui gui, StorageString textInput)
    {
        var str = textInput.ToString();
        str = gui.TextInput(str).Value;
        textInput.Set(str);
    }

    /// <summary>
    /// Effective scale at the current node: the length of a one-unit X step after the current
    /// transform, e.g. 2 under a 2× zoom.
    /// </summary>
    public static float GetScale(this Gui gui)
    {
        var t = gui.State.Transform.Transform;
        var p = gui.CurrentNode.Rect.Center;
        return Vector2.Distance(
            PgMath.TransformPoint(p, t),
            PgMath.TransformPoint(p + Vector2.UnitX, t));
    }

    /// <summary>
    /// Number parse for <see cref="NumberField{T}"/> over a <see cref="StringView"/>; garbage
    /// text is simply invalid (the value keeps while the buffer stays).
    /// </summary>
    public static bool TryParseNumber<T>(StringView text, out T result) where T : INumber<T>
        => TryParseNumber<T>(AsChars(text), out result);

    /// <summary>Number parse of typed characters, in the culture numbers are shown in.</summary>
    public static bool TryParseNumber<T>(ReadOnlySpan<char> text, out T result) where T : INumber<T>
        => T.TryParse(text, null, out result!);

    /// <summary>
    /// The characters of a text view: without a copy when it is UTF-16, otherwise through a string.
    /// </summary>
    private static unsafe ReadOnlySpan<char> AsChars(StringView text) =>
        text.Encoding == TextEncoding.Utf16
            ? new(text.Bytes.Ptr, text.Bytes.Count / sizeof(char))
            : text.ToString().AsSpan();

    /// <summary>
    /// Hint text below a field, wrapped to the field's width, in the hint colour unless given one;
    /// draws nothing for null text.
    /// </summary>
    public static void DrawHint(this Gui gui, string? text, PgColor? textColor = null)
    {
        // Null text draws nothing and adds no node, whereas an empty string still adds a node.
        if (text is null) return;
        var color = textColor ?? Colors.TextHint;
        using var _ = gui.Node().Width(Size.Expand()).Enter();
        gui.SetTextSize(12);
        gui.SetTextColor(ref color);
        gui.SetWordWrap(WordWrap.SingleWord);
        gui.DrawText(text);
    }

    /// <summary>
    /// Drop-down entry. Group changes draw dividers between rows, and Detail is secondary text
    /// shown after the label.
    /// </summary>
    public readonly record struct DropDownItem(string Label, string? Icon = null, int Group = 0, string? Detail = null);

    /// <summary>Drop-down source over localized labels; the key of an entry is its index.</summary>
    private readonly ref partial struct TextSource : IDropDownSource<int>
    {
        private readonly ReadOnlySpan<Text> _labels;

        public TextSource(ReadOnlySpan<Text> labels)
        {
            _labels = labels;
        }

        /// <summary>
        /// Option keys are simply the indexes 0 to Count−1.
        /// </summary>
        public int this[int index] => index;
    }

    private readonly ref partial struct ItemSource : IDropDownSource<int>
    {
        private readonly ReadOnlySpan<DropDownItem> _items;

        public ItemSource(ReadOnlySpan<DropDownItem> items)
        {
            _items = items;
        }

        /// <summary>
        /// Option keys are the item indexes, matching the −1 none value used by the index-based
        /// DropDown.
        /// </summary>
        public int this[int index] => index;
    }

    private readonly ref partial struct TextSource
    {
        public int Count => _labels.Length;
        public DropDownItem Describe(int option) => new(_labels[option]);
    }

    private readonly ref partial struct ItemSource
    {
        public int Count => _items.Length;
        public DropDownItem Describe(int option) => _items[option];
    }

    private struct SegmentIndicator
    {
        public float X, Width;
        public bool Placed;
    }

    // For DropDown, Rows, Filter.
    private sealed class DropDownState<T>
    {
        /// <summary>
        /// Set to int.MinValue when the selected value is not among the options.
        /// </summary>
        public int Selected; // -1: the “(none)” row
        public bool HasIcons;
        // Size of the unfiltered popup, kept while a filter is typed
        public Vector2 UnfilteredSize;
        /// <summary>
        /// Widest measured row, kept as the list's minimum width.
        /// </summary>
        public float RowWidth;
        /// <summary>
        /// Values and Items are parallel, filled once in source order.
        /// </summary>
        public readonly List<T> Values = [];
        public readonly List<DropDownItem> Items = [];
        /// Indices into <see cref="Items"/> of the rows shown.
        public readonly List<int> Rows = [];
        public string Filter = "";
    }

    /// <summary>A colored range of a single line's text.</summary>
    public readonly record struct TextRun(int Start, int Length, PgColor Color);

    /// <summary>
    /// OnDemand shows the filter row only after text has been typed; Always shows it from the
    /// start; Never omits it.
    /// </summary>
    public enum DropDownFilterMode
    {
        OnDemand,
        Always,
        Never,
    }

    /// <summary>
    /// All-default options give no "(none)" row, an editable box, a 200 px minimum width and an
    /// on-demand filter.
    /// </summary>
    public struct DropDownOptions
    {
        /// <summary>
        /// Adds a "(none)" row that picks the none value; it is hidden while a filter is typed.
        /// </summary>
        public bool AllowNone;
        public bool Readonly;
        public float? MinWidth;
        public DropDownFilterMode Filter;
        public bool HasIcons;
    }

    public struct TextInputOptions
    {
        /// Hide the stroke unless the field is hovered or focused.
        public bool BorderOnlyOnHover;
        public bool Multiline;
        /// <summary>
        /// Used only for multiline boxes; 0 or less means 48 px.
        /// </summary>
        public float MinHeight;
        /// <summary>
        /// Null means 200 px.
        /// </summary>
        public float? MinWidth;
        public bool Readonly;
        /// 13 px glyph in <see cref="Colors.TextMuted"/> at the field's start.
        public string? Icon;
        /// Shown while the text is empty; <c>null</c> hides it.
        public string? Placeholder;
        public Size? Width;
    }
}
