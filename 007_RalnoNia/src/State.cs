/*
 * Defines two text and state helpers. TextLayoutProperties bundles the text layout settings and
 * compares them member by member. GuiStateReference is an index into gui.State.Snapshots. It
 * resolves that index to a snapshot pointer, reaches the input through its transform, and reports
 * which state properties differ between two snapshots as a StateProp bit mask. Callers can narrow
 * that comparison to chosen properties through masksToCheck.
 */
using RalnoNia.Animation;
using RalnoNia.Debugging;
using RalnoNia.Internal;
using RalnoNia.Text;

namespace RalnoNia;

/// <summary>
/// Equality is defined only through the hand-written == and != operators below. Both must list
/// every field, so a new field has to be added to both.
/// </summary>
public struct TextLayoutProperties
{
    public PgFont                  Font;
    public float                   FontSize;
    /// <summary>
    /// Only SnapBaselineT and SnapXHeightT of this config take part in == and !=. Any other member
    /// of the config is ignored when comparing.
    /// </summary>
    public FontHintingConfig       FontHintingConfig;
    public float                   ParagraphAdvanceAlign;
    public float                   ParagraphCrossAlign;
    public float                   TextAdvanceOffset;
    public float                   TextCrossOffset;
    public TextLength              GlyphAdvanceOffset;
    public TextLength              WhitespaceAdvanceOffset;
    public TextLength              BaselineCrossOffset;
    public TextLength              ParagraphFirstLineAdvanceOffset;
    public TextLength              ParagraphBodyLineAdvanceOffset;
    public TextLength              TabAdvanceSize;
    public TextLength              ParagraphCrossGap;
    public ParagraphJustifyMode    ParagraphJustifyMode;
    public LineCrossSize           LineCrossSize;
    public LineLeadingTrimMode     LineLeadingTrimMode;
    public LineTruncation          LineTruncation;
    public LineOverflowMode        LineOverflowMode;
    public LineBreakMode           LineBreakMode;
    public LineFeedMode            LineFeedMode;
    public TextCaseMode            TextCaseMode;
    public TextFrame               TextFrame;
      
    // returns the font's vertical metrics scaled to the current FontSize
    public PgFontVerticalMetrics GetVerticalMetrics()
    {
      // A font that is not alive yields default metrics, with all fields zero, instead of querying
      // the font. Callers therefore get zero sizes rather than an error.
      return Font.IsAlive ? Font.GetVerticalMetrics(FontSize) : default;
    }
    
    /// <summary>
    /// Float fields use plain ==, so a NaN value never equals itself, while 0 and -0 compare equal.
    /// </summary>
    public static bool operator == (TextLayoutProperties left, TextLayoutProperties right)
    {
      return left.Font == right.Font &&
        left.FontSize == right.FontSize &&
        left.FontHintingConfig.SnapBaselineT == right.FontHintingConfig.SnapBaselineT &&
        left.FontHintingConfig.SnapXHeightT == right.FontHintingConfig.SnapXHeightT &&
        left.ParagraphAdvanceAlign == right.ParagraphAdvanceAlign &&
        left.ParagraphCrossAlign == right.ParagraphCrossAlign &&
        left.TextAdvanceOffset == right.TextAdvanceOffset &&
        left.TextCrossOffset == right.TextCrossOffset &&
        left.GlyphAdvanceOffset == right.GlyphAdvanceOffset &&
        left.WhitespaceAdvanceOffset == right.WhitespaceAdvanceOffset &&
        left.BaselineCrossOffset == right.BaselineCrossOffset &&
        left.ParagraphFirstLineAdvanceOffset == right.ParagraphFirstLineAdvanceOffset &&
        left.ParagraphBodyLineAdvanceOffset == right.ParagraphBodyLineAdvanceOffset &&
        left.TabAdvanceSize == right.TabAdvanceSize &&
        left.ParagraphCrossGap == right.ParagraphCrossGap &&
        left.ParagraphJustifyMode == right.ParagraphJustifyMode &&
        left.LineCrossSize == right.LineCrossSize &&
        left.LineLeadingTrimMode == right.LineLeadingTrimMode &&
        left.LineTruncation == right.LineTruncation &&
        left.LineOverflowMode == right.LineOverflowMode &&
        left.LineBreakMode == right.LineBreakMode &&
        left.LineFeedMode == right.LineFeedMode &&
        left.TextCaseMode == right.TextCaseMode &&
        left.TextFrame == right.TextFrame;
    }
    
    /// <summary>
    /// Written out as the exact negation of == rather than as !(left == right). The field list here
    /// must be kept in step with == by hand.
    /// </summary>
    public static bool operator != (TextLayoutProperties left, TextLayoutProperties right)
    {
      return left.Font != right.Font ||
        left.FontSize != right.FontSize ||
        left.FontHintingConfig.SnapBaselineT != right.FontHintingConfig.SnapBaselineT ||
        left.FontHintingConfig.SnapXHeightT != right.FontHintingConfig.SnapXHeightT ||
        left.ParagraphAdvanceAlign != right.ParagraphAdvanceAlign ||
        left.ParagraphCrossAlign != right.ParagraphCrossAlign ||
        left.TextAdvanceOffset != right.TextAdvanceOffset ||
        left.TextCrossOffset != right.TextCrossOffset ||
        left.GlyphAdvanceOffset != right.GlyphAdvanceOffset ||
        left.WhitespaceAdvanceOffset != right.WhitespaceAdvanceOffset ||
        left.BaselineCrossOffset != right.BaselineCrossOffset ||
        left.ParagraphFirstLineAdvanceOffset != right.ParagraphFirstLineAdvanceOffset ||
        left.ParagraphBodyLineAdvanceOffset != right.ParagraphBodyLineAdvanceOffset ||
        left.TabAdvanceSize != right.TabAdvanceSize ||
        left.ParagraphCrossGap != right.ParagraphCrossGap ||
        left.ParagraphJustifyMode != right.ParagraphJustifyMode ||
        left.LineCrossSize != right.LineCrossSize ||
        left.LineLeadingTrimMode != right.LineLeadingTrimMode ||
        left.LineTruncation != right.LineTruncation ||
        left.LineOverflowMode != right.LineOverflowMode ||
        left.LineBreakMode != right.LineBreakMode ||
        left.LineFeedMode != right.LineFeedMode ||
        left.TextCaseMode != right.TextCaseMode ||
        left.TextFrame != right.TextFrame;
    }
}

public partial struct GuiStateReference
{
    /// <summary>
    /// The index follows two rules here. GetSnapshot asserts it is greater than 0, so 0 means no
    /// state. GetStateDeltaMask treats -1 on the previous reference as no earlier state.
    /// </summary>
    public int StateIndex;

    public GuiStateReference(int stateIndex)
    {
      StateIndex = stateIndex;
    }
    /// <summary>
    /// Valid indices run from 1 to Count - 1. With Count 5, index 5 panics and index 0 fails the
    /// assertion. The returned pointer addresses the entry inside Snapshots rather than a copy
    /// obtained here.
    /// </summary>
    public unsafe GuiStateSnapShot* GetSnapshot(Gui gui)
    {
      PgDebug.RuntimeAssert(StateIndex > 0, "GuiStateReference has no state. Set StateIndex first.");
      if (StateIndex >= gui.State.Snapshots.Count)
      {
        PgDebug.Panic($"GuiStateReference has invalid state index {StateIndex} out of bounds of snapshots count {gui.State.Snapshots.Count}.");
      }
      return gui.State.Snapshots.GetPtr(StateIndex);
    }
    
    /// <summary>
    /// Returns by ref, so writes through the result change the Input held by the transform that
    /// GetTransform returns.
    /// </summary>
    public ref TransformedInput GetInput(Gui gui)
    {
      return ref GetTransform(gui).Input;
    }
    
    // returns which state properties are different between this state and the given state.
    public unsafe GuiState.StateProp GetStateDeltaMask(Gui gui, GuiStateReference previous, GuiState.StateProp masksToCheck = GuiState.StateProp.All)
    {
      // A previous index of -1 reports every property as changed, and it returns before
      // GetSnapshot runs, so the > 0 assertion is never hit for it.
      if (previous.StateIndex == -1)
      {
        return GuiState.StateProp.All;
      }
      // The same index means the same snapshot, so nothing can differ and no snapshot is read.
      if (previous.StateIndex == StateIndex)
      {
        return 0;
      }
      // Both snapshots are fetched only past the shortcuts, so their bounds checks apply to real
      // comparisons only.
      var prevState = previous.GetSnapshot(gui);
      var currState = GetSnapshot(gui);
      // The mask starts empty and gains one bit per property that is both requested and different.
      // Example: masksToCheck = ZIndex | BlendColor, previous ZIndex 1, current ZIndex 2, same
      // colour, so the result is just ZIndex.
      GuiState.StateProp mask = 0;
      if ((masksToCheck & GuiState.StateProp.ZIndex) != 0 && prevState->ZIndex != currState->ZIndex)
        mask |= GuiState.StateProp.ZIndex;
      // Uses GuiClipArea's != operator, so two clips with equal rects but different shape pointers
      // count as changed, while a change only in RawClipRect does not.
      if ((masksToCheck & GuiState.StateProp.ClipArea) != 0 && prevState->ClipArea != currState->ClipArea)
        mask |= GuiState.StateProp.ClipArea;
      if ((masksToCheck & GuiState.StateProp.BlendColor) != 0 && prevState->BlendColor != currState->BlendColor)
        mask |= GuiState.StateProp.BlendColor;
      if ((masksToCheck & GuiState.StateProp.Transform) != 0 && prevState->Transform != currState->Transform)
        mask |= GuiState.StateProp.Transform;
      // Properties are tested one by one in a fixed sequence. Any bit in masksToCheck that has no
      // test in this list never appears in the result.
      if ((masksToCheck & GuiState.StateProp.TextFontSize) != 0 && prevState->TextFontSize != currState->TextFontSize)
        mask |= GuiState.StateProp.TextFontSize;
      if ((masksToCheck & GuiState.StateProp.TextFontHintingConfig) != 0 && prevState->TextFontHintingConfig != currState->TextFontHintingConfig)
        mask |= GuiState.StateProp.TextFontHintingConfig;
      if ((masksToCheck & GuiState.StateProp.TextColor) != 0 && prevState->TextColor != currState->TextColor)
        mask |= GuiState.StateProp.TextColor;
      if ((masksToCheck & GuiState.StateProp.ParagraphAdvanceAlign) != 0 && prevState->ParagraphAdvanceAlign != currState->ParagraphAdvanceAlign)
        mask |= GuiState.StateProp.ParagraphAdvanceAlign;
      if ((masksToCheck & GuiState.StateProp.ParagraphCrossAlign) != 0 && prevState->ParagraphCrossAlign != currState->ParagraphCrossAlign)
        mask |= GuiState.StateProp.ParagraphCrossAlign;
      if ((masksToCheck & GuiState.StateProp.TextAdvanceOffset) != 0 && prevState->TextAdvanceOffset != currState->TextAdvanceOffset)
        mask |= GuiState.StateProp.TextAdvanceOffset;
      if ((masksToCheck & GuiState.StateProp.TextCrossOffset) != 0 && prevState->TextCrossOffset != currState->TextCrossOffset)
        mask |= GuiState.StateProp.TextCrossOffset;
      if ((masksToCheck & GuiState.StateProp.GlyphAdvanceOffset) != 0 && prevState->GlyphAdvanceOffset != currState->GlyphAdvanceOffset)
        mask |= GuiState.StateProp.GlyphAdvanceOffset;
      if ((masksToCheck & GuiState.StateProp.WhitespaceAdvanceOffset) != 0 && prevState->WhitespaceAdvanceOffset != currState->WhitespaceAdvanceOffset)
        mask |= GuiState.StateProp.WhitespaceAdvanceOffset;
      if ((masksToCheck & GuiState.StateProp.BaselineCrossOffset) != 0 && prevState->BaselineCrossOffset != currState->BaselineCrossOffset)
        mask |= GuiState.StateProp.BaselineCrossOffset; 
      if ((masksToCheck & GuiState.StateProp.ParagraphFirstLineAdvanceOffset) != 0 && prevState->ParagraphFirstLineAdvanceOffset != currState->ParagraphFirstLineAdvanceOffset)
        mask |= GuiState.StateProp.ParagraphFirstLineAdvanceOffset;
      if ((masksToCheck & GuiState.StateProp.ParagraphBodyLineAdvanceOffset) != 0 && prevState->ParagraphBodyLineAdvanceOffset != currState->ParagraphBodyLineAdvanceOffset)
        mask |= GuiState.StateProp.ParagraphBodyLineAdvanceOffset;
      if ((masksToCheck & GuiState.StateProp.TabAdvanceSize) != 0 && prevState->TabAdvanceSize != currState->TabAdvanceSize)
        mask |= GuiState.StateProp.TabAdvanceSize;
      if ((masksToCheck & GuiState.StateProp.ParagraphCrossGap) != 0 && prevState->ParagraphCrossGap != currState->ParagraphCrossGap)
        mask |= GuiState.StateProp.ParagraphCrossGap;
      if ((masksToCheck & GuiState.StateProp.ParagraphJustifyMode) != 0 && prevState->ParagraphJustifyMode != currState->ParagraphJustifyMode)
        mask |= GuiState.StateProp.ParagraphJustifyMode;
      if ((masksToCheck & GuiState.StateProp.LineCrossSize) != 0 && prevState->LineCrossSize != currState->LineCrossSize)
        mask |= GuiState.StateProp.LineCrossSize;
      if ((masksToCheck & GuiState.StateProp.LineLeadingTrimMode) != 0 && prevState->LineLeadingTrimMode != currState->LineLeadingTrimMode)
        mask |= GuiState.StateProp.LineLeadingTrimMode;
      if ((masksToCheck & GuiState.StateProp.LineTruncation) != 0 && prevState->LineTruncation != currState->LineTruncation)
        mask |= GuiState.StateProp.LineTruncation;
      if ((masksToCheck & GuiState.StateProp.LineOverflowMode) != 0 && prevState->LineOverflowMode != currState->LineOverflowMode)
        mask |= GuiState.StateProp.LineOverflowMode;
      // TextFont is checked after the line modes rather than first as in TextLayoutProperties. The
      // order of tests does not affect the result, since each one only ORs in its own bit.
      if ((masksToCheck & GuiState.StateProp.TextFont) != 0 && prevState->TextFont != currState->TextFont)
        mask |= GuiState.StateProp.TextFont;
      if ((masksToCheck & GuiState.StateProp.TextLineBreakMode) != 0 && prevState->TextLineBreakMode != currState->TextLineBreakMode)
        mask |= GuiState.StateProp.TextLineBreakMode;
      if ((masksToCheck & GuiState.StateProp.TextLineFeedMode) != 0 && prevState->TextLineFeedMode != currState->TextLineFeedMode)
        mask |= GuiState.StateProp.TextLineFeedMode;
      if ((masksToCheck & GuiState.StateProp.TextCaseMode) != 0 && prevState->TextCaseMode != currState->TextCaseMode)
        mask |= GuiState.StateProp.TextCaseMode;
      if ((masksToCheck & GuiState.StateProp.TextFrame) != 0 && prevState->TextFrame != currState->TextFrame)
        mask |= GuiState.StateProp.TextFrame;
      if ((masksToCheck & GuiState.StateProp.InteractableNotificationGroup) != 0 && prevState->InteractableNotificationGroup != currState->InteractableNotificationGroup)
        mask |= GuiState.StateProp.InteractableNotificationGroup;
      if ((masksToCheck & GuiState.StateProp.FocusNavigationScope) != 0 && prevState->FocusNavigationScope != currState->FocusNavigationScope)
        mask |= GuiState.StateProp.FocusNavigationScope;
      if ((masksToCheck & GuiState.StateProp.GuiMode) != 0 && prevState->GuiMode != currState->GuiMode)
        mask |= GuiState.StateProp.GuiMode;
      if ((masksToCheck & GuiState.StateProp.ScrollView) != 0 && prevState->ScrollView != currState->ScrollView)
        mask |= GuiState.StateProp.ScrollView;
      if ((masksToCheck & GuiState.StateProp.Popup) != 0 && prevState->Popup != currState->Popup)
        mask |= GuiState.StateProp.Popup;
      if ((masksToCheck & GuiState.StateProp.SelectorTag) != 0 && prevState->SelectorTag != currState->SelectorTag)
        mask |= GuiState.StateProp.SelectorTag;
      // ScopeNodePointer is the bit that SetDataScope marks dirty when entering a scope. It
      // compares the snapshot values directly, with no deeper comparison.
      if ((masksToCheck & GuiState.StateProp.ScopeNodePointer) != 0 && prevState->ScopeNodePointer != currState->ScopeNodePointer)
        mask |= GuiState.StateProp.ScopeNodePointer;
      // The mask can be 0 even for different indices when the compared properties all match.
      return mask;
    }
  }
