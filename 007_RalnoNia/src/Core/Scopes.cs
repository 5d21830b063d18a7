/*
 * Scope structs hold what must be put back on leaving: a state value from gui.State.GetState() or
 * the data scope that was current before. The Enter methods record that value first and only then
 * change state or enter a child data scope. The setters write GuiState fields and OR the matching
 * StateProp bit into DirtySnapshotFlags. Text colour, size and font skip unchanged values, while
 * the other setters always set their bit. The Gui properties route through those same setters.
 */
using RalnoNia.Internal;

namespace RalnoNia;

public partial struct StateScope
{
    public Gui Gui;
    /// <summary>
    /// The value returned by gui.State.GetState() when the scope was entered.
    /// </summary>
    public int StateToRestoreTo;
}

public partial struct PerspectiveScope
{
    public StateScope StateScope;
}

public unsafe partial struct DataScopeScope
{
    public Gui Gui;
    /// <summary>
    /// The data scope that was current before entering, read before EnterScope makes the child
    /// current.
    /// </summary>
    public DataScope* PrevScope;
}

public partial struct DataAndStateScope
{
    /// <summary>
    /// The data scope is entered after the state scope, inside it.
    /// </summary>
    public DataScopeScope DataScope;
    public StateScope StateScope;
}

/// <summary>
/// Scopes that restore what they change when disposed (use them with using).
/// </summary>
public static unsafe class StateScopeExtensions
{
    /// <summary>
    /// Every state property set inside the scope returns to its value at entry on dispose.
    /// </summary>
    public static StateScope EnterStateScope(this Gui gui)
    {
        // Only records the current state; nothing is changed here.
        return new StateScope { Gui = gui, StateToRestoreTo = gui.State.GetState() };
    }

    /// <summary>
    /// Like EnterStateScope, then starts from the given state (such as State.BaseState).
    /// </summary>
    public static StateScope EnterStateScope(this Gui gui, int state)
    {
        // Capturing before SetState makes the scope hold the entry state, not the given one.
        // Swapping these two lines would restore to the given state instead.
        var scope = gui.EnterStateScope();
        gui.State.SetState(state);
        return scope;
    }

    /// <summary>
    /// Enters the child data scope with the id: storage inside is kept apart from its siblings'.
    /// </summary>
    public static DataScopeScope EnterDataScope(this Gui gui, TagId id, ScopeCleanup cleanup)
    {
        ref var dss = ref gui.InternalData.DataScopeSystem;
        // PrevScope must be read here, because the next line replaces dss.CurrentScope with the
        // child.
        var scope = new DataScopeScope { Gui = gui, PrevScope = dss.CurrentScope };
        // The new scope is entered as a child of whichever scope is current, so nested calls build
        // a path of ids.
        dss.EnterScope(dss.CurrentScope, id, cleanup, enteredBySet: false);
        // Changing the current scope is flagged like any other state property change.
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.ScopeNodePointer;
        return scope;
    }

    /// <summary>
    /// Without an explicit cleanup, the system's DefaultScopeCleanup is used.
    /// </summary>
    public static DataScopeScope EnterDataScope(this Gui gui, TagId id) => gui.EnterDataScope(id, gui.InternalData.DataScopeSystem.DefaultScopeCleanup);

    /// <summary>
    /// A string id becomes a TagId through TagId.FromString, so equal strings give the same id.
    /// </summary>
    public static DataScopeScope EnterDataScope(this Gui gui, string id) => gui.EnterDataScope(TagId.FromString(id));

    public static DataScopeScope EnterDataScope(this Gui gui, int id) => gui.EnterDataScope(new TagId(id));

    public static DataAndStateScope EnterDataAndStateScope(this Gui gui, TagId id)
    {
        // The state scope is entered first, so it captures the state before EnterDataScope sets
        // the ScopeNodePointer dirty bit.
        var stateScope = gui.EnterStateScope();
        return new DataAndStateScope { StateScope = stateScope, DataScope = gui.EnterDataScope(id) };
    }

    /// <summary>
    /// Starts from the given state, then enters the data scope under that state's scope.
    /// </summary>
    public static DataAndStateScope EnterDataAndStateScope(this Gui gui, TagId id, int state)
    {
        // The given state is in place before the data scope is entered, while the entry state is
        // still what the state scope restores.
        var stateScope = gui.EnterStateScope(state);
        return new DataAndStateScope { StateScope = stateScope, DataScope = gui.EnterDataScope(id) };
    }

    public static DataAndStateScope EnterDataAndStateScope(this Gui gui, string id) => gui.EnterDataAndStateScope(TagId.FromString(id));
    public static DataAndStateScope EnterDataAndStateScope(this Gui gui, string id, int state) => gui.EnterDataAndStateScope(TagId.FromString(id), state);
    public static DataAndStateScope EnterDataAndStateScope(this Gui gui, int id) => gui.EnterDataAndStateScope(new TagId(id));
}

public static partial class GuiStateExtensions
{
    public static void SetDataScope(this Gui gui, in TagId id, float cleanupAfterSecondsUnused)
    {
        // The seconds become a ScopeCleanup.AfterSecondsUnused policy for the scope with this id.
        gui.SetDataScope(id, ScopeCleanup.AfterSecondsUnused(cleanupAfterSecondsUnused));
    }

    public static void SetDataScope(this Gui gui, int id) => gui.SetDataScope(new TagId(id));

    public static Gui SetTextColor(this Gui gui, in PgColor value)
    {
        // The dirty bit is set only on a real change. Setting the same colour twice sets the flag
        // at most once, and an unchanged value leaves DirtySnapshotFlags as it was.
        if (gui.State.TextColor != value)
        {
            gui.State.TextColor = value;
            gui.State.DirtySnapshotFlags |= GuiState.StateProp.TextColor;
        }
        // Returning gui lets calls chain, as in gui.SetTextColor(c).SetTextSize(14).
        return gui;
    }

    public static Gui SetTextSize(this Gui gui, in float value)
    {
        if (gui.State.TextFontSize != value)
        {
            gui.State.TextFontSize = value;
            gui.State.DirtySnapshotFlags |= GuiState.StateProp.TextFontSize;
        }
        return gui;
    }

    public static Gui SetTextFont(this Gui gui, PgFont value)
    {
        if (gui.State.TextFont != value)
        {
            gui.State.TextFont = value;
            gui.State.DirtySnapshotFlags |= GuiState.StateProp.TextFont;
        }
        return gui;
    }

    public static void SetFontHinting(this Gui gui, FontHintingConfig value)
    {
        // Unlike the text colour, size and font setters, this one sets the flag even when the
        // value is unchanged.
        gui.State.TextFontHintingConfig = value;
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.TextFontHintingConfig;
    }

    public static void SetParagraphAdvanceAlign(this Gui gui, float value)
    {
        gui.State.ParagraphAdvanceAlign = value;
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.ParagraphAdvanceAlign;
    }

    public static void SetParagraphCrossAlign(this Gui gui, float value)
    {
        gui.State.ParagraphCrossAlign = value;
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.ParagraphCrossAlign;
    }

    public static void SetTextAdvanceOffset(this Gui gui, float value)
    {
        gui.State.TextAdvanceOffset = value;
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.TextAdvanceOffset;
    }

    public static void SetTextCrossOffset(this Gui gui, float value)
    {
        gui.State.TextCrossOffset = value;
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.TextCrossOffset;
    }

    public static void SetTextLineBreakMode(this Gui gui, LineBreakMode value)
    {
        gui.State.TextLineBreakMode = value;
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.TextLineBreakMode;
    }

    public static void SetTextLineFeedMode(this Gui gui, LineFeedMode value)
    {
        gui.State.TextLineFeedMode = value;
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.TextLineFeedMode;
    }

    public static void SetLineTruncation(this Gui gui, LineTruncation value)
    {
        gui.State.LineTruncation = value;
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.LineTruncation;
    }

    public static void SetLineOverflowMode(this Gui gui, LineOverflowMode value)
    {
        gui.State.LineOverflowMode = value;
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.LineOverflowMode;
    }
}

public unsafe partial struct Gui
{
    public PgColor TextColor
    {
        get => State.TextColor;
        // Assigning the property goes through SetTextColor, so it gets the same skip-if-equal and
        // dirty-flag rules.
        set => this.SetTextColor(value);
    }

    public float TextSize
    {
        get => State.TextFontSize;
        set => this.SetTextSize(value);
    }

    public PgFont TextFont
    {
        get => State.TextFont;
        set => this.SetTextFont(value);
    }
}
