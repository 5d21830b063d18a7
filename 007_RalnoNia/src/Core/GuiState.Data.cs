/*
 * Keeps the drawing and text state of one pass, with snapshots of it that can be saved and
 * restored. BeginPass clears the snapshot buffer and some of the stacks, resets every property to
 * the config's defaults, pushes those to the UI mesh, and takes the base snapshot through GetState
 * with every property marked dirty. SetState reads each offset of a snapshot back into the live
 * fields. It also hands the z-index, notification group, data scope and selector tag to the
 * systems that hold them, then updates the mesh's clip area, blend colour and transform. Snapshot
 * indices and offsets hold only until the next BeginPass clears the buffer.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia;

/// <summary>
/// Offsets into the snapshot data buffer, one per state property. Snapshots share the data of
/// properties that didn't change, so equal offsets mean equal values.
/// </summary>
public struct GuiStateSnapShot
{
    /// <summary>
    /// ZIndex and ScopeNodePointer offsets lead to stored addresses, a pass's z-index node and a
    /// data scope, which SetState casts back to pointers. The z-index nodes sit in pass scratch
    /// memory, so a snapshot belongs to the pass that took it.
    /// </summary>
    public uint ZIndex, ClipArea, BlendColor, Transform, TextFontSize, TextFontHintingConfig, TextColor;
    public uint ParagraphAdvanceAlign, ParagraphCrossAlign, TextAdvanceOffset, TextCrossOffset;
    public uint GlyphAdvanceOffset, WhitespaceAdvanceOffset, BaselineCrossOffset;
    public uint ParagraphFirstLineAdvanceOffset, ParagraphBodyLineAdvanceOffset, TabAdvanceSize, ParagraphCrossGap;
    public uint ParagraphJustifyMode, LineCrossSize, LineLeadingTrimMode, LineTruncation, LineOverflowMode;
    public uint TextFont, TextLineBreakMode, TextLineFeedMode, TextCaseMode, TextFrame;
    public uint InteractableNotificationGroup, FocusNavigationScope, ScopeNodePointer, GuiMode, ScrollView, Popup, SelectorTag;
}

public unsafe partial struct FocusNavigationScope
{
    public void* DataPtr;
    public Gui Gui;
}

public unsafe partial struct ScrollView
{
    public void* DataPtr;
}

public unsafe partial struct Popup
{
    public PopupData* DataPtr;
}

public unsafe partial struct GuiState
{
    /// <summary>
    /// There is one bit for each field of GuiStateSnapShot. Bits 32 to 34 don't fit in an int, so
    /// the enum is a long, and All, (1L &lt;&lt; 35) - 1, sets all 35 bits.
    /// </summary>
    [Flags]
    public enum StateProp : long
    {
        None = 0,
        ZIndex = 1L << 0,
        ClipArea = 1L << 1,
        BlendColor = 1L << 2,
        Transform = 1L << 3,
        TextFontSize = 1L << 4,
        TextFontHintingConfig = 1L << 5,
        TextColor = 1L << 6,
        ParagraphAdvanceAlign = 1L << 7,
        ParagraphCrossAlign = 1L << 8,
        TextAdvanceOffset = 1L << 9,
        TextCrossOffset = 1L << 10,
        GlyphAdvanceOffset = 1L << 11,
        WhitespaceAdvanceOffset = 1L << 12,
        BaselineCrossOffset = 1L << 13,
        ParagraphFirstLineAdvanceOffset = 1L << 14,
        ParagraphBodyLineAdvanceOffset = 1L << 15,
        TabAdvanceSize = 1L << 16,
        ParagraphCrossGap = 1L << 17,
        ParagraphJustifyMode = 1L << 18,
        LineCrossSize = 1L << 19,
        LineLeadingTrimMode = 1L << 20,
        LineTruncation = 1L << 21,
        LineOverflowMode = 1L << 22,
        TextFont = 1L << 23,
        TextLineBreakMode = 1L << 24,
        TextLineFeedMode = 1L << 25,
        TextCaseMode = 1L << 26,
        TextFrame = 1L << 27,
        InteractableNotificationGroup = 1L << 28,
        FocusNavigationScope = 1L << 29,
        ScopeNodePointer = 1L << 30,
        GuiMode = 1L << 31,
        ScrollView = 1L << 32,
        Popup = 1L << 33,
        SelectorTag = 1L << 34,
        All = (1L << 35) - 1,
    }

    Gui gui;
    GuiStateSnapShot current;
    public ArenaByteBuffer SnapshotDataBuffer;
    public ArenaList<GuiStateSnapShot> Snapshots;
    ArenaList<int> stackGuiState;
    ArenaList<Ptr<ZIndexNode>> stackZIndex;
    ArenaList<GuiClipArea> stackClipArea;
    ArenaList<PgColor> stackBlendColor;
    ArenaList<GuiTransform> stackTransform;
    ArenaList<float> stackTextSize;
    ArenaList<FontHintingConfig> stackFontHinting;
    ArenaList<PgColor> stackTextColor;
    ArenaList<float> stackParagraphAdvanceAlign;
    ArenaList<float> stackParagraphCrossAlign;
    ArenaList<float> stackTextAdvanceOffset;
    ArenaList<float> stackTextCrossOffset;
    ArenaList<TextLength> stackGlyphAdvanceOffset;
    ArenaList<TextLength> stackWhitespaceAdvanceOffset;
    ArenaList<TextLength> stackBaselineCrossOffset;
    ArenaList<TextLength> stackParagraphFirstLineAdvanceOffset;
    ArenaList<TextLength> stackParagraphBodyLineAdvanceOffset;
    ArenaList<TextLength> stackTabAdvanceSize;
    ArenaList<TextLength> stackParagraphCrossGap;
    ArenaList<ParagraphJustifyMode> stackParagraphJustifyMode;
    ArenaList<LineCrossSize> stackLineCrossSize;
    ArenaList<LineLeadingTrimMode> stackLineLeadingTrimMode;
    ArenaList<LineTruncation> stackLineTruncation;
    ArenaList<LineOverflowMode> stackLineOverflowMode;
    ArenaList<PgFont> stackTextFont;
    ArenaList<LineBreakMode> stackTextLineBreakMode;
    ArenaList<LineFeedMode> stackTextLineFeedMode;
    ArenaList<TextCaseMode> stackTextCaseMode;
    ArenaList<TextFrame> stackTextFrame;
    ArenaList<int> stackInteractableNotificationGroup;

    /// <summary>
    /// These are the properties changed since the current snapshot; None means the live values
    /// still equal the snapshot at CurrentSnapShotIndex, which SetState's early return relies on.
    /// </summary>
    public StateProp DirtySnapshotFlags;
    public int CurrentSnapShotIndex;
    /// <summary>The state every pass starts from (the first snapshot of the pass).</summary>
    public int BaseState;

    public GuiClipArea ClipArea;
    public PgColor BlendColor;
    public GuiTransform Transform;
    public PgColor TextColor;
    /// <summary>The text settings that shape layout; the Text* properties below alias its fields.</summary>
    public TextLayoutProperties TextProperties;
    public FocusNavigationScope CurrentFocusNavigationScope;
    public GuiMode GuiMode;
    public ScrollView CurrentScrollView;
    public Popup CurrentPopup;
    public PgCursor Cursor;
    public bool TextInputActive;

    /// <summary>
    /// Gui.BeginFrame resets this to 0 and EndPass counts it up. RunFrame stops rerunning once it
    /// reaches Config.MaxPassesPerFrame, and EndPass handles input only while it is 0.
    /// </summary>
    public uint CompletedPassesThisFrame;
    public ulong CompletedPassCount;
    public ulong CompletedFrameCount;
    public bool PassRequested;
    /// <summary>Seconds until the GUI wants a new frame; infinity for none.</summary>
    public float RequestedFrameIn;

    /// <summary>
    /// These are ref returns into TextProperties, so a write such as TextFontSize = 12 changes
    /// TextProperties.FontSize. UnscopedRef is what lets a struct member return a ref to its own
    /// field.
    /// </summary>
    [UnscopedRef] public ref float TextFontSize => ref TextProperties.FontSize;
    [UnscopedRef] public ref FontHintingConfig TextFontHintingConfig => ref TextProperties.FontHintingConfig;
    [UnscopedRef] public ref float ParagraphAdvanceAlign => ref TextProperties.ParagraphAdvanceAlign;
    [UnscopedRef] public ref float ParagraphCrossAlign => ref TextProperties.ParagraphCrossAlign;
    [UnscopedRef] public ref float TextAdvanceOffset => ref TextProperties.TextAdvanceOffset;
    [UnscopedRef] public ref float TextCrossOffset => ref TextProperties.TextCrossOffset;
    [UnscopedRef] public ref TextLength GlyphAdvanceOffset => ref TextProperties.GlyphAdvanceOffset;
    [UnscopedRef] public ref TextLength WhitespaceAdvanceOffset => ref TextProperties.WhitespaceAdvanceOffset;
    [UnscopedRef] public ref TextLength BaselineCrossOffset => ref TextProperties.BaselineCrossOffset;
    [UnscopedRef] public ref TextLength ParagraphFirstLineAdvanceOffset => ref TextProperties.ParagraphFirstLineAdvanceOffset;
    [UnscopedRef] public ref TextLength ParagraphBodyLineAdvanceOffset => ref TextProperties.ParagraphBodyLineAdvanceOffset;
    [UnscopedRef] public ref TextLength TabAdvanceSize => ref TextProperties.TabAdvanceSize;
    [UnscopedRef] public ref TextLength ParagraphCrossGap => ref TextProperties.ParagraphCrossGap;
    [UnscopedRef] public ref ParagraphJustifyMode ParagraphJustifyMode => ref TextProperties.ParagraphJustifyMode;
    [UnscopedRef] public ref LineCrossSize LineCrossSize => ref TextProperties.LineCrossSize;
    [UnscopedRef] public ref LineLeadingTrimMode LineLeadingTrimMode => ref TextProperties.LineLeadingTrimMode;
    [UnscopedRef] public ref LineTruncation LineTruncation => ref TextProperties.LineTruncation;
    [UnscopedRef] public ref LineOverflowMode LineOverflowMode => ref TextProperties.LineOverflowMode;
    [UnscopedRef] public ref PgFont TextFont => ref TextProperties.Font;
    [UnscopedRef] public ref LineBreakMode TextLineBreakMode => ref TextProperties.LineBreakMode;
    [UnscopedRef] public ref LineFeedMode TextLineFeedMode => ref TextProperties.LineFeedMode;
    [UnscopedRef] public ref TextCaseMode TextCaseMode => ref TextProperties.TextCaseMode;
    [UnscopedRef] public ref TextFrame TextFrame => ref TextProperties.TextFrame;

    /// <summary>
    /// The scope that SetDataScope enters under: the current scope, or its parent when the current
    /// one was itself set by SetDataScope, so that setting again replaces rather than nests.
    /// </summary>
    public DataScope* ParentScopeToUseForSetScope
    {
        get
        {
            DataScope* scope = gui.InternalData.DataScopeSystem.CurrentScope;
            // Suppose scope A was entered normally and SetDataScope then entered B under A. Here
            // the current scope is B, so A is returned, and the next scope becomes B's sibling
            // rather than its child. The root has no parent and is returned as it is. EnterScope
            // marks scopes as entered by set unless told otherwise.
            return scope->EnteredBySet && scope->Parent != null ? scope->Parent : scope;
        }
    }

    /// <summary>
    /// Starts the pass from defaults: snapshot 0 is a placeholder (no state), snapshot 1 is the
    /// base state.
    /// </summary>
    internal void BeginPass()
    {
        // Clearing the buffer drops every earlier pass's snapshot data, so indices from those
        // passes must not be passed to SetState.
        SnapshotDataBuffer.Clear();
        Snapshots.Clear();
        stackGuiState.Clear();
        stackZIndex.Clear();
        stackClipArea.Clear();
        stackBlendColor.Clear();
        stackTransform.Clear();
        // This is placeholder snapshot 0, which PgDebugAssertIndex rejects, so the base state
        // taken below is snapshot 1.
        Snapshots.Add(default);
        ref var config = ref gui.Config;
        Transform = GuiTransform.Default(gui);
        // The clip area starts as the whole Gui rect with an identity transform.
        ClipArea = new GuiClipArea(gui.Rect) { Transform = System.Numerics.Matrix4x4.Identity };
        BlendColor = PgColor.White;
        TextColor = config.DefaultTextColor;
        TextProperties = new TextLayoutProperties { Font = config.DefaultFont, FontSize = config.DefaultTextSize };
        // Only the Gui is set here and DataPtr stays null, which is the pass's starting focus
        // navigation scope.
        CurrentFocusNavigationScope = new FocusNavigationScope { Gui = gui };
        GuiMode = GuiMode.Enabled;
        CurrentScrollView = default;
        CurrentPopup = default;
        Cursor = PgCursor.Default;
        // The mesh keeps its own clip, blend and transform, so it is given the starting values
        // before anything is drawn.
        gui.CurrentUiMesh.SetClipArea(ClipArea);
        gui.CurrentUiMesh.SetBlendColor(BlendColor);
        gui.CurrentUiMesh.SetTransform(Transform.Transform);
        // With every property dirty, GetState stores every value for the base snapshot rather than
        // leaning on offsets left from before the clear.
        DirtySnapshotFlags = StateProp.All;
        BaseState = GetState();
    }

    /// <summary>
    /// Returns every property to the values of the snapshot, as GetState took it.
    /// </summary>
    public void SetState(int index)
    {
        // The method returns early only when this snapshot is already current and no property has
        // changed since it was applied; one dirty property is enough to reapply all of them.
        if (index == CurrentSnapShotIndex && DirtySnapshotFlags == StateProp.None)
            return;
        PgDebugAssertIndex(index);
        GuiStateSnapShot s = *Snapshots.GetPtr(index);
        ref var internalData = ref gui.InternalData;
        // The single-argument SetZIndex only makes the stored node current; it pushes no new
        // level, unlike SetZIndex(int, bool).
        internalData.ZIndexNodeSystem.SetZIndex((ZIndexNode*)*Read<Ptr<ZIndexNode>>(s.ZIndex));
        ClipArea = *Read<GuiClipArea>(s.ClipArea);
        BlendColor = *Read<PgColor>(s.BlendColor);
        Transform = *Read<GuiTransform>(s.Transform);
        // Writing through the alias sets TextProperties.FontSize; the same holds for the other
        // text properties below.
        TextFontSize = *Read<float>(s.TextFontSize);
        TextFontHintingConfig = *Read<FontHintingConfig>(s.TextFontHintingConfig);
        TextColor = *Read<PgColor>(s.TextColor);
        ParagraphAdvanceAlign = *Read<float>(s.ParagraphAdvanceAlign);
        ParagraphCrossAlign = *Read<float>(s.ParagraphCrossAlign);
        TextAdvanceOffset = *Read<float>(s.TextAdvanceOffset);
        TextCrossOffset = *Read<float>(s.TextCrossOffset);
        GlyphAdvanceOffset = *Read<TextLength>(s.GlyphAdvanceOffset);
        WhitespaceAdvanceOffset = *Read<TextLength>(s.WhitespaceAdvanceOffset);
        BaselineCrossOffset = *Read<TextLength>(s.BaselineCrossOffset);
        ParagraphFirstLineAdvanceOffset = *Read<TextLength>(s.ParagraphFirstLineAdvanceOffset);
        ParagraphBodyLineAdvanceOffset = *Read<TextLength>(s.ParagraphBodyLineAdvanceOffset);
        TabAdvanceSize = *Read<TextLength>(s.TabAdvanceSize);
        ParagraphCrossGap = *Read<TextLength>(s.ParagraphCrossGap);
        ParagraphJustifyMode = *Read<ParagraphJustifyMode>(s.ParagraphJustifyMode);
        LineCrossSize = *Read<LineCrossSize>(s.LineCrossSize);
        LineLeadingTrimMode = *Read<LineLeadingTrimMode>(s.LineLeadingTrimMode);
        LineTruncation = *Read<LineTruncation>(s.LineTruncation);
        LineOverflowMode = *Read<LineOverflowMode>(s.LineOverflowMode);
        TextFont = *Read<PgFont>(s.TextFont);
        TextLineBreakMode = *Read<LineBreakMode>(s.TextLineBreakMode);
        TextLineFeedMode = *Read<LineFeedMode>(s.TextLineFeedMode);
        TextCaseMode = *Read<TextCaseMode>(s.TextCaseMode);
        TextFrame = *Read<TextFrame>(s.TextFrame);
        // The group index is stored plain and kept plus one, so a stored -1 becomes 0, the same
        // value Gui.BeginPass sets at the start of a pass.
        internalData.InteractableSystem.CurrentNotificationGroupIndexPlusOne = (uint)(*Read<int>(s.InteractableNotificationGroup) + 1);
        CurrentFocusNavigationScope = *Read<FocusNavigationScope>(s.FocusNavigationScope);
        // JumpScope only makes the scope current without touching it, so within the same pass
        // GetSlot continues from that scope's slot cursor rather than starting its slots over.
        internalData.DataScopeSystem.JumpScope((DataScope*)*Read<nint>(s.ScopeNodePointer));
        GuiMode = *Read<GuiMode>(s.GuiMode);
        CurrentScrollView = *Read<ScrollView>(s.ScrollView);
        CurrentPopup = *Read<Popup>(s.Popup);
        internalData.SelectorSystem.CurrentTag = (SelectorTagEntry*)*Read<Ptr<SelectorTagEntry>>(s.SelectorTag);
        // The live values now equal s, so it becomes the current snapshot and the dirty flags are
        // cleared.
        current = s;
        CurrentSnapShotIndex = index;
        DirtySnapshotFlags = StateProp.None;
        // The mesh is brought in line with the restored clip area, blend colour and transform,
        // since it doesn't read these fields itself.
        gui.CurrentUiMesh.SetClipArea(ClipArea);
        gui.CurrentUiMesh.SetBlendColor(BlendColor);
        gui.CurrentUiMesh.SetTransform(Transform.Transform);
    }

    void PgDebugAssertIndex(int index)
    {
        // Valid indices run from 1 to Snapshots.Count - 1. Index 0 is the placeholder, and any
        // other index was not taken in this pass.
        if (index <= 0 || index >= Snapshots.Count)
            Debugging.PgDebug.Panic($"State index {index} is not a snapshot of this pass (there are {Snapshots.Count}).");
    }
}

public partial struct GuiTransform
{
    public System.Numerics.Matrix4x4 Transform;
    public System.Numerics.Matrix4x4 TransformInverse;
    /// <summary>
    /// Gui.Input returns a ref to this field of the live transform, so input is read in the local
    /// space of whatever transform is current.
    /// </summary>
    public TransformedInput Input;
    public float PerspectiveDistance;
    public System.Numerics.Vector2 PerspectiveOrigin;
}

public partial struct GuiStateReference
{
    /// <summary>
    /// This returns a ref into the snapshot buffer, not a copy. Snapshots share the data of
    /// unchanged properties, so a write through it reaches every snapshot with the same offset, and
    /// the ref is good only until the next BeginPass clears the buffer.
    /// </summary>
    public unsafe ref GuiTransform GetTransform(Gui gui) => ref *gui.State.Read<GuiTransform>(GetSnapshot(gui)->Transform);

    public unsafe ref GuiClipArea GetClipArea(Gui gui) => ref *gui.State.Read<GuiClipArea>(GetSnapshot(gui)->ClipArea);
}
