/*
 * Runs a keyboard-driven command palette as a stack of search contexts shown in one popup, with
 * the root search at the bottom and each pushed definition on top. Open and OpenSearchDefinition
 * only set flags or push a context. Handle is called each frame and turns those flags into opening
 * the popup and easing a scale-and-fade animation. Once the palette has faded out, Handle cancels
 * every context that never executed and resets the stack to a fresh root. DrawCommandPalette draws
 * only the topmost context and reports a CloseOption that Handle acts on, and ExecuteCommand
 * decides whether a command that ran ends the palette or leaves a newly pushed level showing.
 */
using RalnoNia;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Ui;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.Client.PluginLifetime.Ui;

internal class CommandPalette
{
    /// <summary>
    /// Tells Handle what to do after a frame: pop the topmost context (or close the palette if it
    /// is the only one), close the whole palette, or do nothing.
    /// </summary>
    public enum CloseOption
    {
        CloseTopmost,
        CloseEverything,
        DontClose,
    }

    private readonly ProjectScope _projectScope;
    /// <summary>
    /// The stack of search levels; the last entry is drawn and gets input, and the first entry is
    /// never popped, so a root context is always at the bottom.
    /// </summary>
    private List<CommandPaletteCtx> contexts;
    /// <summary>
    /// Runs from 0 (hidden) to 1 (fully shown); Handle eases it up while open and down while
    /// closing, and finishes the close once it is at or below 0.2.
    /// </summary>
    private float tOpenAnimation = 0;
    /// <summary>
    /// While set, Handle closes the popup and fades it out each frame; it is cleared when the close
    /// finishes or when a pending open is applied.
    /// </summary>
    private bool isClosing = false;
    /// <summary>
    /// Set by Open and consumed by the next Handle, which is where the popup is actually opened.
    /// </summary>
    private bool shouldOpen = false;
    private bool isOpen = false;
    /// <summary>
    /// The popup that was current when the palette opened; drawing uses only its key.
    /// </summary>
    private Popup _openedFrom;
    /// <summary>The key of that popup's element, found anew each frame: its storage may be freed while the palette is up.</summary>
    private ulong _openedFromKey;

    public CommandPalette(ProjectScope projectScope)
    {
        _projectScope = projectScope;
        contexts =
        [
            new CommandPaletteCtx(new RootSearchDefinition(projectScope))
        ];
    }

    /// <summary>
    /// Captures the originating popup only when the palette is neither up nor pending, so a second
    /// call while open keeps the first origin; the key stays 0 when that popup is invalid or has no
    /// element data, and a key of 0 disables parenting in Handle.
    /// </summary>
    public unsafe void Open()
    {
        if (!isOpen && !shouldOpen)
        {
            _openedFrom = _projectScope.ManagedGui.gui.State.CurrentPopup;
            _openedFromKey = _openedFrom.IsValid() && _openedFrom.DataPtr->Self.DataPtr != null ? _openedFrom.DataPtr->Self.DataPtr->Key : 0;
        }

        shouldOpen = true;
    }

    /// <summary>
    /// Only flags the close; the next Handle closes the popup and starts the fade-out.
    /// </summary>
    public void Close()
    {
        isClosing = true;
    }

    /// <summary>
    /// Draws one frame inside its own data and state scopes, so the palette's popup state is kept
    /// apart from the rest of the UI; it applies pending opens and closes, then lays out and draws
    /// the popup.
    /// </summary>
    public unsafe void Handle(Gui gui)
    {
        using BeginEventScope _ = Systrace.BeginEvent("CommandPalette");
        using var _1 = gui.EnterDataScope("commandPalette");
        using var _2 = gui.EnterStateScope();

        var popup = gui.GetPopup();

        // A pending open restarts the fade-in from 0 and cancels any close in progress, so
        // reopening during a fade-out starts the animation over.
        if (shouldOpen)
        {
            isOpen = true;
            isClosing = false;
            tOpenAnimation = 0;
            shouldOpen = false;
            popup.Open();
        }

        if (isOpen)
        {
            // An explicit Close keeps the popup closed; a popup closed by other means, which
            // reports itself as not open, also starts the fade-out.
            if (isClosing)
                popup.Close();
            else if (!popup.IsOpen())
                isClosing = true;

            if (isClosing)
            {
                gui.Ease(ref tOpenAnimation, 0, 40);

                // Once the fade drops to 0.2 or below, every context that never executed gets
                // OnCancelled, the stack is replaced by a new root, and nothing more is drawn this
                // frame.
                if (tOpenAnimation <= 0.2f)
                {
                    isClosing = false;
                    isOpen = false;
                    _openedFrom = default;
                    foreach (var ctx in contexts)
                    {
                        Cancel(ctx);
                    }

                    contexts = [new CommandPaletteCtx(new RootSearchDefinition(_projectScope))];
                    return;
                }
            }
            else
            {
                gui.Ease(ref tOpenAnimation, 1, 20);
            }

            gui.SetZIndex(ZIndexes.Menu);

            var blockInput = gui.BlockInputBehindPopup();
            using var popupScope = popup.Enter(gui.OnAppScreen(0.5f, 0, 0.5f, 0).Offset(0, 80), Size.Fit, Size.Fit,
                PopupBehavior.SameLeftPlacementAsParent);
            // The maximum height leaves 160 pixels of the window free; for example, a
            // 1080-pixel-high rect caps the palette at 920.
            popupScope.Node.Name("command-palette").MinWidth(Size.Pixels(800)).MinHeight(Size.Pixels(300))
                .MaxHeight(Size.Pixels(gui.Rect.Height - 160));

            // The origin element is looked up by key on every frame; when it is found, both the
            // palette and its input blocker become its interactable children.
            var openedFrom = _openedFromKey == 0 ? null : gui.InternalData.InteractableSystem.FindCurrent(_openedFromKey);
            if (openedFrom != null)
            {
                popupScope.Interactable.SetParent(new Interactable(gui, openedFrom));
                blockInput.SetParent(new Interactable(gui, openedFrom));
            }
            
            // Applies only mid-animation: scale runs from 0.8 to 1 and alpha follows t, so t = 0.5
            // draws at 0.9 scale and half opacity.
            if (tOpenAnimation > 0 && tOpenAnimation < 1)
            {
                gui.SetScale(tOpenAnimation * 0.2f + 0.8f, gui.CurrentNode.Rect.Center);
                gui.SetBlendColor(new PgColor(1, 1, 1, tOpenAnimation));
            }

            var interactable = gui.CurrentNode.GetInteractable();
            var close = DrawCommandPalette(gui, contexts, interactable);
            switch (close)
            {
                // For example, a prompt pushed over the root gives two contexts: Escape cancels
                // and pops the prompt, and a second Escape on the lone root starts the close.
                case CloseOption.CloseTopmost:
                    if (contexts.Count > 1)
                    {
                        Cancel(contexts.Last());
                        contexts.Remove(contexts.Last());
                    }
                    else
                    {
                        isClosing = true;
                    }
                    break;
                case CloseOption.CloseEverything:
                    isClosing = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Pushes sd on top of the current stack and opens the palette, so its title appears in the
    /// breadcrumb after any earlier levels.
    /// </summary>
    public void OpenSearchDefinition(SearchDefinition sd, bool asRoot = false)
    {
        contexts.Add(new CommandPaletteCtx(sd));
        Open();
    }

    /// <summary>
    /// Skips contexts whose command ran, so OnCancelled fires only for levels dismissed without
    /// executing.
    /// </summary>
    private static void Cancel(CommandPaletteCtx ctx)
    {
        if (!ctx.wasExecuted)
        {
            ctx.SearchDefinition.OnCancelled();
        }
    }

    /// <summary>
    /// Draws the topmost context as a breadcrumb and input row, a divider and a scrolling result
    /// list; it returns at once when Enter or a click executes a result, and otherwise returns the
    /// close request raised by Escape or Ctrl+Backspace.
    /// </summary>
    private static CloseOption DrawCommandPalette(Gui gui, List<CommandPaletteCtx> contexts,
        Interactable popupContentInteractable)
    {
        var ctx = contexts.Last();
        var close = CloseOption.DontClose;


        using (gui.Node().Padding(11).MinHeight(Size.Expand()).MaxHeight(Size.Expand()).Width(Size.Expand())
                   .Enter())
        {
            gui.DrawPopupBackgroundBorderAndShadow(gui.CurrentNode, false);

            using (gui.Node().Width(Size.Expand()).Height(22).ContentAlignY(0.5f).FlowX().GapX(5)
                       .Enter())
            {
                // Keys the header row's UI state to this context object, so each stack level has
                // its own input state.
                using var _ = gui.EnterDataScope(ctx.GetHashCode());
                gui.DrawIcon(Icons.Home, 14);
                // The root level appears only as the Home icon; every later level adds a chevron
                // and a chip with its title.
                if (contexts.Count != 1)
                    for (var i = 1; i < contexts.Count; i++)
                    {
                        var innerCtx = contexts[i];
                        gui.DrawIcon(Icons.ChevronRight, 10);
                        using (gui.Node().Padding(5, 3).Enter())
                        {
                            gui.DrawSdBackgroundRect(4).SolidColor(Colors.SurfaceHover);
                            gui.DrawText(innerCtx.SearchDefinition.Title);
                        }
                    }

                gui.DrawIcon(Icons.ChevronRight, 10);


                gui.SetWordWrap(WordWrap.NoWrap);
                var interactable = gui.CurrentNode.GetInteractable("command palette input")
                    .SetParent(popupContentInteractable).MakeFocusable();
                // Focus is claimed on each frame that the scope is active, so typing goes into the
                // filter without a click.
                if (gui.State.CurrentFocusNavigationScope.IsActive())
                {
                    interactable.RequestFocus();
                }

                // Escape always pops one level; Ctrl+Backspace does the same only when the filter
                // is already empty.
                if (interactable.OnKeyDown(Key.Escape))
                {
                    close = CloseOption.CloseTopmost;
                }
                else if (interactable.OnControlHold() && interactable.OnKeyDown(Key.Backspace) && ctx.filterString == "")
                {
                    // ctrl+backspace
                    close = CloseOption.CloseTopmost;
                }

                if (interactable.OnHover())
                    gui.SetCursor(PgCursor.Text);
                // The edited text is written back to the context, so each level keeps its own
                // filter.
                ctx.filterString = gui.DrawEditableText2(ctx.filterString, gui.CurrentNode, interactable, out var textEdited);
                var results = ctx.SearchDefinition.GetSearchResults(ctx.filterString);
                // Results are fetched every frame, but the cached array is rebuilt only on the
                // first frame, when Hash changes, or on every frame while the definition asks for
                // filtering; isLoading is refreshed only on a rebuild.
                if (ctx.filteredSearchResults == null || ctx.resultHash != results.Hash ||
                    results.NeedsFilterAndSorting)
                {
                    ctx.resultHash = results.Hash;
                    ctx.isLoading = results.IsLoading;
                    if (results.NeedsFilterAndSorting)
                    {
                        // Keeps entries whose Text contains the filter, ignoring case, in their
                        // original order; for example, the filter "op" keeps "Open" and "Stop".
                        ctx.filteredSearchResults = results.Results.Where(x =>
                            x.Text.Contains(ctx.filterString, StringComparison.OrdinalIgnoreCase)).ToArray();
                    }
                    else
                    {
                        ctx.filteredSearchResults = results.Results;
                    }
                }

                // Entries are only executed when at least one result exists; selectedEntry is
                // clamped here against the current results, so the index is in range.
                if (ctx.filteredSearchResults.Length != 0 && interactable.OnKeyDown(Key.Enter))
                {
                    ctx.selectedEntry = Math.Clamp(ctx.selectedEntry, 0, ctx.filteredSearchResults.Length - 1);
                    var command = ctx.filteredSearchResults[ctx.selectedEntry];
                    // A false result means the entry was disabled or the command pushed a new
                    // level, so the palette stays open.
                    if (ExecuteCommand(contexts, ctx.SearchDefinition, command))
                    {
                        return CloseOption.CloseEverything;
                    }
                    return CloseOption.DontClose;
                }

                // A spacer that expands, placing the definition's custom UI at the end of the row.
                gui.Node().Width(Size.Expand());
                ctx.SearchDefinition.DrawCustomUi(gui);
            }

            var selectionMoved = false;
            // Arrow keys honour key repeat and move the selection by one step per event.
            if (gui.Input.OnKeyDownWithRepeat(Key.ArrowDown))
            {
                ctx.selectedEntry++;
                selectionMoved = true;
            }
            else if (gui.Input.OnKeyDownWithRepeat(Key.ArrowUp))
            {
                ctx.selectedEntry--;
                selectionMoved = true;
            }

            // The selection does not wrap: with 3 results, ArrowDown at index 2 gives 3, which is
            // clamped back to 2, and ArrowUp at 0 gives -1, which is clamped to 0.
            if (ctx.filteredSearchResults.Length == 0)
            {
                ctx.selectedEntry = 0;
            }
            else
            {
                ctx.selectedEntry =
                    Math.Clamp(ctx.selectedEntry, 0, ctx.filteredSearchResults.Length - 1);
            }

            using (gui.Node().Width(Size.Expand()).Height(1).MarginY(4).Enter())
            {
                gui.DrawBackgroundRect(Colors.SurfaceHover);
            }

            {
                var sizeNode = gui.Node().Width(Size.Expand()).MaxHeight(Size.Expand());
                using var scrollView = gui.EnterScrollView(sizeNode, new ScrollViewArgs
                    {VerticalBarVisibility = ScrollBarVisibility.Persistent, HorizontalBarVisibility = ScrollBarVisibility.Never});
                // The scroll translation is undone around SetClipRect, so the clip is placed
                // relative to the view rather than to the scrolled content.
                gui.SetTranslation(-scrollView.ScrollView.CurrentScrollPosition);
                gui.SetClipRect(sizeNode.Rect.HorizontalPadding(-10, -10));
                gui.SetTranslation(scrollView.ScrollView.CurrentScrollPosition);

                if (scrollView.ScrollView.IsContentOverflowing())
                {
                    // Leaves 17 pixels on the right for the always-visible vertical bar once the
                    // list overflows.
                    sizeNode.PaddingRight(17);
                }

                // The loading text is shown only while nothing is listed; results that have
                // already arrived are drawn without it.
                if (ctx.filteredSearchResults.Length == 0 && ctx.isLoading)
                {
                    gui.DrawText(UiText.LoadingDots);
                }

                for (var i = 0; i < ctx.filteredSearchResults.Length; i++)
                {
                    var entry = ctx.filteredSearchResults[i];
                    using var _ = gui.Node().Name("palette-item").MinWidth(Size.Expand()).PaddingY(3)
                        .ContentAlignY(0.5f).FlowX()
                        .GapX(5).Enter();
                    var interactable = gui.CurrentNode.GetInteractable("list item");
                    // A click runs its own entry, whatever the keyboard selection is.
                    if (interactable.OnClick())
                    {
                        if (ExecuteCommand(contexts, ctx.SearchDefinition, entry))
                        {
                            return CloseOption.CloseEverything;
                        }

                        return CloseOption.DontClose;
                    }

                    if (i == ctx.selectedEntry)
                    {
                        gui.DrawSdRect(gui.CurrentNode.Rect.Expand(5, 0), 4)
                            .SolidColor(Colors.Selection);
                        // The list scrolls only after arrow-key movement, so a selection left
                        // off-screen by manual scrolling is not pulled back into view each frame.
                        if (selectionMoved)
                            scrollView.ScrollView.ScrollLeastAmountToMakeRectVisible(gui.CurrentNode.Rect);
                    }

                    gui.DrawIcon(entry.Icon, 12);
                    // Disabled entries are drawn muted, with their reason after the spacer;
                    // clicking one reaches ExecuteCommand, which ignores it.
                    if (entry.DisabledReason != null)
                    {
                        gui.SetTextColor(Colors.TextPlaceholder);
                    }

                    gui.DrawText(entry.Text);
                    gui.Node().Width(Size.Expand());
                    if (entry.DisabledReason is { } disabled)
                    {
                        gui.DrawText(disabled);
                    }

                    gui.DrawShortcut(entry.Shortcut);
                }
            }
        }

        return close;
    }

    /// <summary>
    /// Marks the topmost context as executed before running the command, so a later Cancel skips
    /// it; returns true only if the topmost definition is still the one that was drawn, and a
    /// command that pushed a new level returns false.
    /// </summary>
    private static bool ExecuteCommand(List<CommandPaletteCtx> contexts, SearchDefinition searchDefinition,
        SearchResult command)
    {
        if (command.DisabledReason != null)
            return false;

        contexts.Last().wasExecuted = true;
        command.Execute();
        return contexts.Last().SearchDefinition == searchDefinition;
    }
}

/// <summary>
/// One answer from a SearchDefinition: Hash tells the palette when to rebuild its cached list, and
/// NeedsFilterAndSorting makes the palette filter by the typed text itself.
/// </summary>
internal struct SearchResults
{
    public SearchResult[] Results;
    public bool NeedsFilterAndSorting;
    public bool IsLoading;
    public required int Hash;

    /// <summary>
    /// An empty placeholder; while it is the current answer the palette shows the loading text.
    /// </summary>
    public static SearchResults Loading => new()
    {
        Results = [],
        NeedsFilterAndSorting = false,
        IsLoading = true,
        Hash = -1
    };
}

/// <summary>
/// State for one palette level: the filter, seeded from the definition's InitialInput, the selected
/// index, the cached filtered results with the hash they came from, and whether a command ran.
/// </summary>
internal class CommandPaletteCtx(SearchDefinition searchDefinition)
{
    public CommandPaletteCtx? innerCtx = null;
    public SearchDefinition SearchDefinition = searchDefinition;
    public SearchResult[] filteredSearchResults;
    public int resultHash = 123456;
    public bool isLoading;
    public int selectedEntry = 0;
    public string filterString = searchDefinition.InitialInput;
    public bool wasExecuted;
}
