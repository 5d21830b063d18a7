using System.Runtime.InteropServices;
using System.Text.Json;
using RalnoNia;
using RalnoNia.Internal;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.FieldTypes;
using Torridor.BaseModel.PathLayer;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Predicates;
using Torridor.Ui;
using Torridor.Ui.Controls;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Edits a path-language predicate as text, highlighted, with hovers and completion against the
/// input type. Parts that fail to bind are marked, and the fields the bound predicate reads are
/// listed below the editor. An empty rule binds as the plain <c>this</c> target.
/// </summary>
internal class PathLangPredicateControl : IWidget
{
   private readonly DbSession _session;
   private readonly System.Guid _objId;
   private readonly IField _field;

   /// <summary>The keys of the field giving the input type, or of the command field whose input type applies.</summary>
   private readonly string? _inputTypeField;
   private readonly string? _inputCommandField;

   // Caches of the highlighted runs and of the hovers, kept while the text, the bound program and
   // the colour version stay the same.
   private string? _highlightedFor;
   private int _highlightedVersion;
   private TextRun[] _runs;
   private PathHover[] _hovers;

   /// <summary>The bound program of the text as drawn, after the previous frame's edits.</summary>
   private (System.Guid InputTypeId, string Text)? _boundFor;
   private PathProgram? _bound;

   /// <summary>The completion replacing the span ending at the caret, of the text and caret it was completed for.</summary>
   private (string Text, int Caret)? _completedFor;
   private PathCompletionResult _completion;
   private int _selected;

   /// <summary>Where to move the caret after an edit made here, or -1.</summary>
   private int _moveCaretTo = -1;

   public PathLangPredicateControl(WidgetSetup setup)
   {
      _session = setup.Session;
      _objId = setup.ObjId;
      _field = setup.Field;
      _inputTypeField = Setting(setup.Data, "InputTypeField");
      _inputCommandField = Setting(setup.Data, "InputCommandField");
      _runs = [];
      _hovers = [];
   }

   public WidgetResult Draw(Gui gui, WidgetDrawContext context)
   {
      var text = _session.GetStringFldValue(_objId, _field.Id);
      var inputType = _inputCommandField is not null ? CommandInputType(_session, _objId, _inputCommandField) : InputType(_session, _objId, _inputTypeField);
      var bound = Bind(inputType, text);
      var diagnosed = bound?.Predicates[0] is { IsRunnable: false };
      var popup = gui.GetPopup();
      using EnteredLayoutNodeScope _ = gui.Node().Width(Size.Expand()).Gap(8).Enter();

      LayoutNode editorNode;
      bool completionConsumedKeys;
      string textBeforeEdit;
      int caret;
      TextLayoutData layout;
      bool changed = false;

      using (gui.Node().Width(Size.Expand()).MinHeight(42).Padding(10, 8).Enter())
      {
         editorNode = gui.CurrentNode;
         var actable = editorNode.GetInteractable();
         if (actable.OnHover())
            gui.SetCursor(PgCursor.Text);
         var background = gui.DrawSdBackgroundRect(4).SolidColor(Colors.Surface);
         if (actable.HasFocus())
            background.Stroke(Colors.Focus, 2);
         else
            background.Stroke(diagnosed ? Colors.Error : Colors.Border, 1);

         gui.SetClipRect(gui.CurrentNode.Rect);
         gui.SetWordWrap(WordWrap.ScrollOnOneLine);
         gui.SetTextAlign(0f, 0f);

         // Keys go to the menu only while it is focused, open and has entries; when they are
         // taken, the text field is drawn read-only this frame so the same Tab, Enter or arrow key
         // does not also edit the text.
         completionConsumedKeys = actable.HasFocus() && popup.IsOpen() && _completion.Items is { Length: > 0 } && HandleCompletionKeys(actable, popup, ref text);
         // Kept so CompleteArrow can compare the text before and after this frame's edit and tell
         // a single typed character from other changes.
         textBeforeEdit = text;
         layout = gui.DrawEditableRichText(ref text, gui.CurrentNode, actable, Highlight(text, bound, inputType), out changed, out caret, editable: !completionConsumedKeys && !context.ReadOnly, moveCaretTo: _moveCaretTo);
         // The requested caret move is applied once; leaving it set would pin the caret on every
         // later frame.
         _moveCaretTo = -1;
         if (changed)
            text = CompleteArrow(textBeforeEdit, text, caret);
         if (changed || actable.OnGainedFocus() || actable.OnPointerDown(MouseButtons.Left))
            popup.Open();

         // The stored value is written only when this frame changed the text, either by typing or
         // by a key-accepted completion.
         if (changed || completionConsumedKeys)
            _session.SetStringFldValue(_objId, _field.Id, text);

         if (bound is not null)
            foreach (var diagnostic in bound.Predicates[0].Diagnostics)
            {
               // A diagnostic of zero length still marks the one glyph at its start, because
               // SpanRect widens a zero length to one.
               var rect = SpanRect(in layout, diagnostic.Span.Start, diagnostic.Span.Length);
               if (rect.Width > 0)
                  gui.DrawRect(new PgRect(rect.X, rect.Y + rect.Height + 1, rect.Width, 1f), Colors.CloseHover);
            }
         // Hover nodes are skipped on the frame of an edit, since the layout and the cached hovers
         // may not yet match the new text.
         if (!changed)
            DrawHovers(gui, in layout);
      }

      // The completion menu, while the editor has a caret and there is an input type to complete against.
      if (caret >= 0 && inputType is not null && !context.ReadOnly)
      {
         if (DrawCompletion(gui, popup, editorNode, inputType, text, caret) is { } accepted)
         {
            Accept(ref text, accepted);
            _session.SetStringFldValue(_objId, _field.Id, text);
         }
      }
      else
      {
         _completedFor = null;
         popup.Close(animate: false);
      }
      DrawStatus(gui, inputType, bound);

      return WidgetResult.None;
   }

   /// <summary>The non-default value from an <c>AttributeProperties</c> JSON object.</summary>
   private static string? Setting(string? data, string name) =>
      data is not null && JsonDocument.Parse(data).RootElement.TryGetProperty(name, out var value) ? value.GetString() : null;

   /// <summary>The type a command input rule's command names - <see cref="CommandRefField.InputType"/>.</summary>
   private static EntityDefinition? CommandInputType(DbSession session, System.Guid objId, string commandField)
   {
      if (!session.ModelCollection.TryGetById<EntityDefinition>(session.GetTypId(objId), out var owner))
         return null;
      foreach (var field in owner.GetAllFieldDefinitions())
         if (field.Key == commandField)
            return CommandRefField.InputType(session.ModelCollection, session.GetStringFldValue(objId, field.Id));
      return null;
   }

   /// <summary>The input type named by the owning type's <b>InputTypeField</b> field, or null.</summary>
   internal static EntityDefinition? InputType(DbSession session, System.Guid objId, string? inputTypeField)
   {
      var collection = session.ModelCollection;
      if (inputTypeField is null || !collection.TryGetById<EntityDefinition>(session.GetTypId(objId), out var owner))
         return null;

      foreach (var field in owner.GetAllFieldDefinitions())
      {
         if (field.Key == inputTypeField)
            // The field holds the input type's id as text.
            return System.Guid.TryParse(MemoryMarshal.Cast<byte, char>(session.GetFldValue(objId, field.Id)), out var typeId)
                && collection.TryGetById<EntityDefinition>(typeId, out var type)
               ? type
               : null;
      }
      return null;
   }

   private PathProgram? Bind(EntityDefinition? inputType, string text)
   {
      // An empty rule is the fallback, bound as the plain target.
      if (inputType is null)
         return null;
      // A blank or whitespace-only rule is bound as "this", so it never shows diagnostics of its
      // own.
      var compiled = string.IsNullOrWhiteSpace(text) ? "this" : text;
      // Binding is redone only when the input type or the compiled text changes, so each frame
      // costs one tuple comparison.
      if (_boundFor != (inputType.Id, compiled))
      {
         _boundFor = (inputType.Id, compiled);
         _bound = PathLangBinder.Bind(_session.ModelCollection, [(inputType, compiled)]);
      }
      return _bound;
   }

   /// <summary>The text's spans as draw runs - the tokenizer's token kinds coloured theme-appropriately.</summary>
   private ReadOnlySpan<TextRun> Highlight(string text, PathProgram? bound, EntityDefinition? inputType)
   {
      // Reference equality is enough here: a changed string is always a new instance, and a rebind
      // always replaces _bound.
      if (ReferenceEquals(text, _highlightedFor) && ReferenceEquals(bound, _bound) && _highlightedVersion == Colors.Version)
         return _runs;
      _highlightedFor = text;
      _highlightedVersion = Colors.Version;
      // The hovers are recomputed together with the runs, so both always describe the same text.
      _hovers = inputType is null ? [] : PathLangCompletion.Hovers(inputType, text);

      var runs = new List<TextRun>();
      var tokenizer = new PathLangTokenizer(text);
      var previous = TokenKind.EndOfText;
      var token = tokenizer.GetNextToken();
      while (token.Kind is not TokenKind.EndOfText)
      {
         var color = Colorize(token.Kind, previous);
         previous = token.Kind;
         // A token overlapping a diagnostic is drawn in the error colour.
         if (bound is not null)
            foreach (var diagnostic in bound.Predicates[0].Diagnostics)
               if (token.Text.Start < diagnostic.Span.Start + diagnostic.Span.Length && diagnostic.Span.Start < token.Text.Start + token.Text.Length)
                  color = Colors.SyntaxError;
         runs.Add(new TextRun(token.Text.Start, token.Text.Length, color));
         token = tokenizer.GetNextToken();
      }
      _runs = [.. runs];
      return _runs;
   }

   private static PgColor Colorize(TokenKind kind, TokenKind previous) => kind switch
   {
      TokenKind.ReadField or TokenKind.WriteField => Colors.SyntaxKeyword,
      TokenKind.StringLiteral or TokenKind.NumberLiteral or TokenKind.TrueLiteral or TokenKind.FalseLiteral => Colors.SyntaxLiteral,
      TokenKind.Identifier => previous is TokenKind.At ? Colors.SyntaxReference : Colors.SyntaxIdentifier,
      _ when PathLangTokenizer.IsKeyword(kind) => Colors.SyntaxKeyword,
      _ => Colors.SyntaxPunctuation,
   };

   /// <summary>The bounding rectangle of the glyphs a span covers, over the editing layout.</summary>
   private static PgRect SpanRect(in TextLayoutData layout, int start, int length)
   {
      float x0 = float.MaxValue, x1 = float.MinValue, y0 = float.MaxValue, y1 = float.MinValue;
      // At least one glyph is scanned, so an empty span covers the glyph at its start. Glyphs of
      // zero width, such as ones scrolled away, are skipped.
      for (int i = start; i < start + Math.Max(length, 1); i++)
      {
         var glyph = GlyphRect(in layout, i);
         if (glyph.Width <= 0)
            continue;
         x0 = Math.Min(x0, glyph.X);
         x1 = Math.Max(x1, glyph.X + glyph.Width);
         y0 = Math.Min(y0, glyph.Y);
         y1 = Math.Max(y1, glyph.Y + glyph.Height);
      }
      // When no glyph had width, the result is default; callers test for a width of zero.
      return x1 > x0 ? new PgRect(x0, y0, x1 - x0, y1 - y0) : default;
   }

   /// <summary>
   /// The tooltips of the hover spans - one pass-through node laid over each span's glyphs,
   /// carrying that span's tooltip.
   /// </summary>
   private void DrawHovers(Gui gui, in TextLayoutData layout)
   {
      if (_hovers is not { Length: > 0 } hovers)
         return;
      var origin = gui.CurrentNode.Rect.Position;
      for (int i = 0; i < hovers.Length; i++)
      {
         var span = SpanRect(in layout, hovers[i].Start, hovers[i].Length);
         if (span.Width <= 0)
            continue;
         // The hover index scopes each node's identity, so the tooltip nodes stay distinct even
         // when they fall at the same place.
         using (gui.EnterDataScope((TagId)i))
         using (gui.Node().PositionRelativeToParent().SelfOffset(span.Position - origin).Width(span.Width).Height(span.Height).Enter())
         {
            gui.CurrentNode.GetInteractable().PassThroughPropagation();
            gui.AddTooltip(gui.CurrentNode, new Tooltip(hovers[i].Text, default));
         }
      }
   }

   /// <summary>
   /// When one character was typed at the caret: a dash where an arrow can start gets its
   /// <c>&gt;</c> added after it, and a <c>&gt;</c> typed over such an added one is dropped.
   /// Returns the edited text and sets <see cref="_moveCaretTo"/> past the edit.
   /// </summary>
   private string CompleteArrow(string before, string text, int caret)
   {
      // The edit counts only as one inserted character just before the caret. For example, "a"
      // becoming "a-" with the caret at 2 passes; a paste, a deletion or a replacement returns the
      // text unchanged.
      if (text.Length != before.Length + 1 || caret < 1 || caret > text.Length
         || !text.AsSpan(0, caret - 1).SequenceEqual(before.AsSpan(0, caret - 1))
         || !text.AsSpan(caret).SequenceEqual(before.AsSpan(caret - 1)))
         return text;

      // A '>' typed straight after an automatic "->" is removed, so typing "->" by hand gives one
      // arrow and not "->>"; the caret stays after the arrow.
      if (text.AsSpan(0, caret).EndsWith("->>"))
      {
         _moveCaretTo = caret - 1;
         return text.Remove(caret - 1, 1);
      }
      if (text[caret - 1] != '-')
         return text;

      // An arrow can start after an identifier, a field keyword or a closed group.
      var tokenizer = new PathLangTokenizer(text[..(caret - 1)]);
      var last = TokenKind.EndOfText;
      for (var token = tokenizer.GetNextToken(); token.Kind is not TokenKind.EndOfText; token = tokenizer.GetNextToken())
         last = token.Kind;
      bool arrowNext = last is TokenKind.Identifier or TokenKind.ReadField or TokenKind.WriteField or TokenKind.CloseParen or TokenKind.CloseBrace;
      if (!arrowNext)
         return text;

      // The caret goes past the added '>', so it sits after "->".
      _moveCaretTo = caret + 1;
      return text.Insert(caret, ">");
   }

   /// <summary>Keyboard control of an open menu - the text field does not claim keys while one is open.</summary>
   private bool HandleCompletionKeys(Interactable actable, Popup popup, ref string text)
   {
      if (actable.OnKeyDownWithRepeat(Key.DownArrow, KeyPropagationSettings.Default))
         _selected = (_selected + 1) % _completion.Items.Length;
      else if (actable.OnKeyDownWithRepeat(Key.UpArrow, KeyPropagationSettings.Default))
         _selected = (_selected + _completion.Items.Length - 1) % _completion.Items.Length;
      else if (actable.OnKeyDown(Key.Escape, KeyPropagationSettings.Default))
         popup.Close(animate: false);
      else if (actable.OnKeyDown(Key.Tab, KeyPropagationSettings.Default) || actable.OnKeyDown(Key.Enter, KeyPropagationSettings.Default))
         Accept(ref text, _completion.Items[Math.Min(_selected, _completion.Items.Length - 1)]);
      else
         return false;
      return true;
   }

   private void Accept(ref string text, PathCompletion item)
   {
      // ReplaceStart and ReplaceLength come from the completion computed for this same text, which
      // is why the Draw method accepts only before the text can change again.
      text = text[.._completion.ReplaceStart] + item.Text + text[(_completion.ReplaceStart + _completion.ReplaceLength)..];
      _moveCaretTo = _completion.ReplaceStart + item.Text.Length;
      _completedFor = null;
      // Resetting the completion stops a later key press from applying these offsets to the edited
      // text.
      _completion = default;
   }

   /// <summary>Draws the completion menu for the caret; returns the entry clicked, or <c>null</c>.</summary>
   private PathCompletion? DrawCompletion(Gui gui, Popup popup, LayoutNode editorNode, EntityDefinition inputType, string text, int caret)
   {
      if (_completedFor != (text, caret))
      {
         _completedFor = (text, caret);
         _completion = PathLangCompletion.Complete(inputType, text, caret);
         // The selection goes back to the first entry whenever the text or the caret moves.
         _selected = 0;
      }
      if (_completion.Items is not { Length: > 0 } items)
      {
         popup.Close(animate: false);
         return null;
      }
      if (!popup.IsOpen())
         return null;

      PathCompletion? accepted = null;
      using var attachment = popup.Enter(PopupPlacement.Below(editorNode).Offset(0, 4));
      using (var menu = GuiControls.EnterDropDownFrame(gui, editorNode))
      {
         var panel = gui.CurrentNode.Rect;
         // At most 12 entries are drawn; the arrow keys can still select entries beyond these,
         // which then are not shown.
         for (int i = 0; i < items.Length && i < 12; i++)
         {
            using (gui.EnterDataScope(i))
            using (var row = GuiControls.EnterDropDownRow(gui, gui.Node(), panel, i == _selected, selected: false, groupStart: false, out var rowActable))
            {
               // The selection follows the pointer only when the mouse actually moves, so a
               // resting pointer does not undo a selection made with the arrow keys.
               if (rowActable.OnHover() && gui.Input.MouseDelta != System.Numerics.Vector2.Zero && _selected != i)
               {
                  _selected = i;
                  gui.RequestPass("Completion hovered");
               }
               GuiControls.DrawDropDownEntry(gui, items[i].Text, null, detail: items[i].Detail);
               if (rowActable.OnPointerDown(MouseButtons.Left))
                  accepted = items[i];
            }
         }
      }
      return accepted;
   }

   /// <summary>The lines below the editor - the bound program's reads, or what makes it unreadable.</summary>
   private static void DrawStatus(Gui gui, EntityDefinition? inputType, PathProgram? bound)
   {
      if (inputType is null)
      {
         DrawLine(gui, BaseModelText.PickTargetTypeFirst, Colors.TextMuted);
         return;
      }
      var predicate = bound?.Predicates[0];
      // A missing program, which can only occur with no input type, counts as not runnable as
      // well.
      if (predicate?.IsRunnable is not true)
      {
         using (gui.Node().Width(Size.Expand()).Padding(10, 8).Gap(4).Enter())
         {
            gui.DrawSdBackgroundRect(6).SolidColor(Colors.ErrorBackground).Stroke(Colors.ErrorBorder, 1);
            foreach (var diagnostic in bound?.Predicates[0].Diagnostics ?? [])
               using (gui.Node().Width(Size.Expand()).Enter())
               {
                  gui.SetTextSize(12);
                  gui.SetTextFont(Fonts.FontSemiBold);
                  gui.SetTextColor(Colors.Error);
                  gui.SetWordWrap(WordWrap.ScrollOnOneLine);
                  gui.DrawText(diagnostic.Message);
               }
            DrawLine(gui, BaseModelText.RuleGrantsNothingUntilBound, Colors.TextHeader);
         }
         return;
      }
      DrawLine(gui, BaseModelText.Binds, Colors.TextMuted);

      // Reaching this point means predicate is runnable, so bound is not null.
      var reads = bound.ReadSet(0);
      if (reads.Length == 0)
         return;
      DrawLine(gui, BaseModelText.ReadsChangeAccess, Colors.TextMuted);
      foreach (var fieldId in reads)
         if (inputType.Model.Collection.TryGetById<IField>(fieldId, out var field))
            DrawLine(gui, $"{field.OwningEntity.Label}.{field.Label}", Colors.TextTitle);
   }

   private static void DrawLine(Gui gui, string text, PgColor color)
   {
      using var _ = gui.Node().Width(Size.Expand()).Enter();
      gui.SetTextSize(12);
      gui.SetTextColor(color);
      gui.SetWordWrap(WordWrap.ScrollOnOneLine);
      gui.DrawText(text);
   }
}
