/*
 * Tracks the GUI's current drawing state (z-index, clip area, blend color, transform, text
 * settings and more) and records it as snapshots that can be referenced by index. Push methods
 * save the previous value on a matching arena stack, install the new value and set a bit in
 * DirtySnapshotFlags, and the Pop methods restore the saved value the same way. GetState turns the
 * dirty bits into a new snapshot: each changed property's value is appended to SnapshotDataBuffer,
 * and its byte offset is stored in current, which is then added to Snapshots. Read and
 * ReadTransform fetch values back by those offsets. Init must run before any of this, and it
 * registers OnDisposeGui so the arena storage is released when the Gui is disposed.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia;

public partial struct GuiState
{
	/// <summary>
	/// Reads the data scope system's current scope pointer as an nint, so TakeSnapshot can store it
	/// as a plain value.
	/// </summary>
	public unsafe nint ScopeNodePointer => new IntPtr((void*)gui.InternalData.DataScopeSystem.CurrentScope);

	/// <summary>
	/// Dereferences the z-index system's current node, so a current node must exist whenever this
	/// is read.
	/// </summary>
	public unsafe int ZIndex => (*gui.InternalData.ZIndexNodeSystem.Current).ZIndex;

	/// <summary>
	/// The system stores the group index plus one, so a stored 0 comes out as -1.
	/// </summary>
	public int InteractableNotificationGroup => (int)(gui.InternalData.InteractableSystem.CurrentNotificationGroupIndexPlusOne - 1);

	public bool IsFirstPassThisFrame()
	{
		return CompletedPassesThisFrame == 0u;
	}

	/// <summary>
	/// Each value is padded to a 4-byte boundary after it is written, so every offset that
	/// TakeSnapshot records is 4-aligned.
	/// </summary>
	private unsafe void Write<T>(in T value) where T : unmanaged
	{
		SnapshotDataBuffer.PushStruct(value);
		SnapshotDataBuffer.Align4();
	}

	/// <summary>
	/// Returns a pointer into the snapshot buffer at a byte offset taken from a GuiStateSnapShot
	/// field, not a copy of the value.
	/// </summary>
	internal unsafe T* Read<T>(uint position) where T : unmanaged
	{
		return SnapshotDataBuffer.ReadStruct<T>(position);
	}

	/// <summary>
	/// Dereferences the pointer, so the caller gets its own copy of the transform.
	/// </summary>
	internal unsafe GuiTransform ReadTransform(uint position)
	{
		return *Read<GuiTransform>(position);
	}

	private void Dispose()
	{
		SnapshotDataBuffer.Dispose();
		Snapshots.Dispose();
		stackGuiState.Dispose();
		stackZIndex.Dispose();
		stackClipArea.Dispose();
		stackBlendColor.Dispose();
		stackTransform.Dispose();
		stackTextSize.Dispose();
		stackFontHinting.Dispose();
		stackTextColor.Dispose();
		stackParagraphAdvanceAlign.Dispose();
		stackParagraphCrossAlign.Dispose();
		stackTextAdvanceOffset.Dispose();
		stackTextCrossOffset.Dispose();
		stackGlyphAdvanceOffset.Dispose();
		stackWhitespaceAdvanceOffset.Dispose();
		stackBaselineCrossOffset.Dispose();
		stackParagraphFirstLineAdvanceOffset.Dispose();
		stackParagraphBodyLineAdvanceOffset.Dispose();
		stackTabAdvanceSize.Dispose();
		stackParagraphCrossGap.Dispose();
		stackParagraphJustifyMode.Dispose();
		stackLineCrossSize.Dispose();
		stackLineLeadingTrimMode.Dispose();
		stackLineTruncation.Dispose();
		stackLineOverflowMode.Dispose();
		stackTextFont.Dispose();
		stackTextCaseMode.Dispose();
		stackTextFrame.Dispose();
		stackInteractableNotificationGroup.Dispose();
	}

	/// <summary>
	/// Sets the starting transform to the identity, with input taken straight from the
	/// untransformed mouse. It then creates an empty byte buffer and empty lists in the Gui's
	/// allocation context, and hooks OnDisposeGui to the Gui's dispose event.
	/// </summary>
	internal unsafe void Init(Gui gui)
	{
		this.gui = gui;
		Transform = GuiTransform.Default(gui);
		current = default(GuiStateSnapShot);
		SnapshotDataBuffer = ArenaByteBuffer.Create(gui.InternalData.AllocationContext, 0u);
		Snapshots = ArenaList<GuiStateSnapShot>.Create(gui.InternalData.AllocationContext, 0L);
		stackGuiState = ArenaList<int>.Create(gui.InternalData.AllocationContext, 0L);
		stackZIndex = ArenaList<Ptr<ZIndexNode>>.Create(gui.InternalData.AllocationContext, 0L);
		stackClipArea = ArenaList<GuiClipArea>.Create(gui.InternalData.AllocationContext, 0L);
		stackBlendColor = ArenaList<PgColor>.Create(gui.InternalData.AllocationContext, 0L);
		stackTransform = ArenaList<GuiTransform>.Create(gui.InternalData.AllocationContext, 0L);
		stackTextSize = ArenaList<float>.Create(gui.InternalData.AllocationContext, 0L);
		stackFontHinting = ArenaList<FontHintingConfig>.Create(gui.InternalData.AllocationContext, 0L);
		stackTextColor = ArenaList<PgColor>.Create(gui.InternalData.AllocationContext, 0L);
		stackParagraphAdvanceAlign = ArenaList<float>.Create(gui.InternalData.AllocationContext, 0L);
		stackParagraphCrossAlign = ArenaList<float>.Create(gui.InternalData.AllocationContext, 0L);
		stackTextAdvanceOffset = ArenaList<float>.Create(gui.InternalData.AllocationContext, 0L);
		stackTextCrossOffset = ArenaList<float>.Create(gui.InternalData.AllocationContext, 0L);
		stackGlyphAdvanceOffset = ArenaList<TextLength>.Create(gui.InternalData.AllocationContext, 0L);
		stackWhitespaceAdvanceOffset = ArenaList<TextLength>.Create(gui.InternalData.AllocationContext, 0L);
		stackBaselineCrossOffset = ArenaList<TextLength>.Create(gui.InternalData.AllocationContext, 0L);
		stackParagraphFirstLineAdvanceOffset = ArenaList<TextLength>.Create(gui.InternalData.AllocationContext, 0L);
		stackParagraphBodyLineAdvanceOffset = ArenaList<TextLength>.Create(gui.InternalData.AllocationContext, 0L);
		stackTabAdvanceSize = ArenaList<TextLength>.Create(gui.InternalData.AllocationContext, 0L);
		stackParagraphCrossGap = ArenaList<TextLength>.Create(gui.InternalData.AllocationContext, 0L);
		stackParagraphJustifyMode = ArenaList<ParagraphJustifyMode>.Create(gui.InternalData.AllocationContext, 0L);
		stackLineCrossSize = ArenaList<LineCrossSize>.Create(gui.InternalData.AllocationContext, 0L);
		stackLineLeadingTrimMode = ArenaList<LineLeadingTrimMode>.Create(gui.InternalData.AllocationContext, 0L);
		stackLineTruncation = ArenaList<LineTruncation>.Create(gui.InternalData.AllocationContext, 0L);
		stackLineOverflowMode = ArenaList<LineOverflowMode>.Create(gui.InternalData.AllocationContext, 0L);
		stackTextFont = ArenaList<PgFont>.Create(gui.InternalData.AllocationContext, 0L);
		stackTextLineBreakMode = ArenaList<LineBreakMode>.Create(gui.InternalData.AllocationContext, 0L);
		stackTextLineFeedMode = ArenaList<LineFeedMode>.Create(gui.InternalData.AllocationContext, 0L);
		stackTextCaseMode = ArenaList<TextCaseMode>.Create(gui.InternalData.AllocationContext, 0L);
		stackTextFrame = ArenaList<TextFrame>.Create(gui.InternalData.AllocationContext, 0L);
		stackInteractableNotificationGroup = ArenaList<int>.Create(gui.InternalData.AllocationContext, 0L);
		gui.InternalData.Events.DisposeGui.Add((delegate*<Gui, void>)&OnDisposeGui);
	}

	/// <summary>
	/// When nothing has changed since the last snapshot, this returns the same index again and adds
	/// no entry. Repeated calls between changes therefore share one snapshot.
	/// </summary>
	public int GetState()
	{
		if (DirtySnapshotFlags != StateProp.None)
		{
			TakeSnapshot();
		}
		return CurrentSnapShotIndex;
	}

	/// <summary>
	/// Only the properties flagged dirty get new offsets. Offsets left in current by earlier
	/// snapshots are kept for the unchanged properties, so snapshots can share data in the buffer.
	/// </summary>
	private unsafe void TakeSnapshot()
	{
		if (DirtySnapshotFlags == StateProp.None)
		{
			return;
		}
		// Handles one flag per pass, lowest bit first. For example, with bits 2 and 5 set,
		// TrailingZeroCount gives 2, that case runs, and the bit is cleared; the next pass gives
		// 5. The loop ends when no bits remain.
		for (StateProp stateProp = DirtySnapshotFlags; stateProp != StateProp.None; stateProp &= ~(StateProp)(1L << BitOperations.TrailingZeroCount((ulong)stateProp)))
		{
			switch ((StateProp)(1L << BitOperations.TrailingZeroCount((ulong)stateProp)))
			{
			// Writes a pointer to the current z-index node, not the numeric z-index.
			case StateProp.ZIndex:
			{
				current.ZIndex = (uint)SnapshotDataBuffer.Position;
				Ptr<ZIndexNode> zIndexNode = new Ptr<ZIndexNode>(gui.InternalData.ZIndexNodeSystem.Current);
				Write(in zIndexNode);
				break;
			}
			case StateProp.ClipArea:
				current.ClipArea = (uint)SnapshotDataBuffer.Position;
				Write(in ClipArea);
				break;
			case StateProp.BlendColor:
				current.BlendColor = (uint)SnapshotDataBuffer.Position;
				Write(in BlendColor);
				break;
			case StateProp.Transform:
				current.Transform = (uint)SnapshotDataBuffer.Position;
				Write(in Transform);
				break;
			case StateProp.TextFontSize:
				current.TextFontSize = (uint)SnapshotDataBuffer.Position;
				Write(in TextFontSize);
				break;
			case StateProp.TextFontHintingConfig:
				current.TextFontHintingConfig = (uint)SnapshotDataBuffer.Position;
				Write(in TextFontHintingConfig);
				break;
			case StateProp.TextColor:
				current.TextColor = (uint)SnapshotDataBuffer.Position;
				Write(in TextColor);
				break;
			case StateProp.ParagraphAdvanceAlign:
				current.ParagraphAdvanceAlign = (uint)SnapshotDataBuffer.Position;
				Write(in ParagraphAdvanceAlign);
				break;
			case StateProp.ParagraphCrossAlign:
				current.ParagraphCrossAlign = (uint)SnapshotDataBuffer.Position;
				Write(in ParagraphCrossAlign);
				break;
			case StateProp.TextAdvanceOffset:
				current.TextAdvanceOffset = (uint)SnapshotDataBuffer.Position;
				Write(in TextAdvanceOffset);
				break;
			case StateProp.TextCrossOffset:
				current.TextCrossOffset = (uint)SnapshotDataBuffer.Position;
				Write(in TextCrossOffset);
				break;
			case StateProp.GlyphAdvanceOffset:
				current.GlyphAdvanceOffset = (uint)SnapshotDataBuffer.Position;
				Write(in GlyphAdvanceOffset);
				break;
			case StateProp.WhitespaceAdvanceOffset:
				current.WhitespaceAdvanceOffset = (uint)SnapshotDataBuffer.Position;
				Write(in WhitespaceAdvanceOffset);
				break;
			case StateProp.BaselineCrossOffset:
				current.BaselineCrossOffset = (uint)SnapshotDataBuffer.Position;
				Write(in BaselineCrossOffset);
				break;
			case StateProp.ParagraphFirstLineAdvanceOffset:
				current.ParagraphFirstLineAdvanceOffset = (uint)SnapshotDataBuffer.Position;
				Write(in ParagraphFirstLineAdvanceOffset);
				break;
			case StateProp.ParagraphBodyLineAdvanceOffset:
				current.ParagraphBodyLineAdvanceOffset = (uint)SnapshotDataBuffer.Position;
				Write(in ParagraphBodyLineAdvanceOffset);
				break;
			case StateProp.TabAdvanceSize:
				current.TabAdvanceSize = (uint)SnapshotDataBuffer.Position;
				Write(in TabAdvanceSize);
				break;
			case StateProp.ParagraphCrossGap:
				current.ParagraphCrossGap = (uint)SnapshotDataBuffer.Position;
				Write(in ParagraphCrossGap);
				break;
			case StateProp.ParagraphJustifyMode:
				current.ParagraphJustifyMode = (uint)SnapshotDataBuffer.Position;
				Write(in ParagraphJustifyMode);
				break;
			case StateProp.LineCrossSize:
				current.LineCrossSize = (uint)SnapshotDataBuffer.Position;
				Write(in LineCrossSize);
				break;
			case StateProp.LineLeadingTrimMode:
				current.LineLeadingTrimMode = (uint)SnapshotDataBuffer.Position;
				Write(in LineLeadingTrimMode);
				break;
			case StateProp.LineTruncation:
				current.LineTruncation = (uint)SnapshotDataBuffer.Position;
				Write(in LineTruncation);
				break;
			case StateProp.LineOverflowMode:
				current.LineOverflowMode = (uint)SnapshotDataBuffer.Position;
				Write(in LineOverflowMode);
				break;
			case StateProp.TextFont:
				current.TextFont = (uint)SnapshotDataBuffer.Position;
				Write(in TextFont);
				break;
			case StateProp.TextLineBreakMode:
				current.TextLineBreakMode = (uint)SnapshotDataBuffer.Position;
				Write(in TextLineBreakMode);
				break;
			case StateProp.TextLineFeedMode:
				current.TextLineFeedMode = (uint)SnapshotDataBuffer.Position;
				Write(in TextLineFeedMode);
				break;
			case StateProp.TextCaseMode:
				current.TextCaseMode = (uint)SnapshotDataBuffer.Position;
				Write(in TextCaseMode);
				break;
			case StateProp.TextFrame:
				current.TextFrame = (uint)SnapshotDataBuffer.Position;
				Write(in TextFrame);
				break;
			case StateProp.InteractableNotificationGroup:
			{
				current.InteractableNotificationGroup = (uint)SnapshotDataBuffer.Position;
				// Copies the computed property into a local because Write takes its argument by
				// in-reference.
				int notificationGroup = InteractableNotificationGroup;
				Write(in notificationGroup);
				break;
			}
			case StateProp.FocusNavigationScope:
				current.FocusNavigationScope = (uint)SnapshotDataBuffer.Position;
				Write(in CurrentFocusNavigationScope);
				break;
			case StateProp.ScopeNodePointer:
			{
				current.ScopeNodePointer = (uint)SnapshotDataBuffer.Position;
				nint scopeNode = ScopeNodePointer;
				Write(in scopeNode);
				break;
			}
			case StateProp.GuiMode:
				current.GuiMode = (uint)SnapshotDataBuffer.Position;
				Write(in GuiMode);
				break;
			case StateProp.ScrollView:
				current.ScrollView = (uint)SnapshotDataBuffer.Position;
				Write(in CurrentScrollView);
				break;
			case StateProp.Popup:
				current.Popup = (uint)SnapshotDataBuffer.Position;
				Write(in CurrentPopup);
				break;
			case StateProp.SelectorTag:
			{
				current.SelectorTag = (uint)SnapshotDataBuffer.Position;
				Ptr<SelectorTagEntry> selectorTag = new Ptr<SelectorTagEntry>(gui.InternalData.SelectorSystem.CurrentTag);
				Write(in selectorTag);
				break;
			}
			// Any flagged bit without a case here aborts the snapshot midway, after some offsets
			// in current were already updated.
			default:
				throw new InvalidOperationException("Unsupported state property.");
			}
		}
		// The new snapshot is the last list entry, so its index is Count - 1.
		Snapshots.Add(current);
		DirtySnapshotFlags = StateProp.None;
		CurrentSnapShotIndex = (int)Snapshots.Count - 1;
	}

	public void PushGuiState(in int val)
	{
		stackGuiState.Add(val);
		SetState(val);
	}

	public void PopGuiState()
	{
		int val = stackGuiState.Pop();
		SetState(val);
	}

	/// <summary>
	/// Saves the node that is current before it is replaced, so PopZIndex can put it back.
	/// </summary>
	public unsafe void PushZIndex(ZIndexNode* val)
	{
		ZIndexNode* current = gui.InternalData.ZIndexNodeSystem.Current;
		gui.InternalData.ZIndexNodeSystem.SetZIndex(val);
		stackZIndex.Add(new Ptr<ZIndexNode>(current));
		DirtySnapshotFlags |= StateProp.ZIndex;
	}

	public unsafe void PushZIndex(in int value)
	{
		ZIndexNode* current = gui.InternalData.ZIndexNodeSystem.Current;
		gui.InternalData.ZIndexNodeSystem.SetZIndex(value, true);
		stackZIndex.Add(new Ptr<ZIndexNode>(current));
		DirtySnapshotFlags |= StateProp.ZIndex;
	}

	/// <summary>
	/// Pushes one level above the current z-index; for example, from 3 it pushes 4.
	/// </summary>
	public void PushZIndex()
	{
		int val = ZIndex + 1;
		PushZIndex(in val);
	}

	/// <summary>
	/// With overrideValue set, index is used as the absolute z-index. Otherwise it is relative:
	/// with a current z-index of 3 and index 2, 5 is pushed.
	/// </summary>
	public void PushZIndex(int index, bool overrideValue)
	{
		if (overrideValue)
		{
			PushZIndex(in index);
			return;
		}
		int val = ZIndex + index;
		PushZIndex(in val);
	}

	/// <summary>
	/// Restores the node pointer saved by the matching push and marks z-index dirty, so the next
	/// snapshot records it.
	/// </summary>
	public unsafe void PopZIndex()
	{
		Ptr<ZIndexNode> val = stackZIndex.Pop();
		gui.InternalData.ZIndexNodeSystem.SetZIndex((ZIndexNode*)val);
		DirtySnapshotFlags |= StateProp.ZIndex;
	}

	/// <summary>
	/// Builds the clip area from the rectangle under the current transform, with the current clip
	/// area and the overrideClip flag passed along to FromRect.
	/// </summary>
	public void PushClipRect(PgRect clipRect, bool overrideClip = false)
	{
		GuiClipArea val = GuiClipArea.FromRect(clipRect, Transform, ClipArea, overrideClip);
		PushClipArea(in val);
	}

	public void PushClipShape(Vector2 position, SdShape shape, bool overrideClip = false)
	{
		GuiClipArea val = GuiClipArea.FromShape(position, shape, Transform, ClipArea, overrideClip);
		PushClipArea(in val);
	}

	/// <summary>
	/// Besides flagging the change for snapshots, this pushes the clip area to the current UI mesh
	/// so geometry added afterwards uses it.
	/// </summary>
	public unsafe void PushClipArea(in GuiClipArea val)
	{
		stackClipArea.Add(ClipArea);
		ClipArea = val;
		DirtySnapshotFlags |= StateProp.ClipArea;
		gui.CurrentUiMesh.SetClipArea(ClipArea);
	}

	public void PopClipArea()
	{
		GuiClipArea val = stackClipArea.Pop();
		ClipArea = val;
		DirtySnapshotFlags |= StateProp.ClipArea;
		gui.CurrentUiMesh.SetClipArea(ClipArea);
	}

	public unsafe void PushBlendColor(in PgColor val)
	{
		stackBlendColor.Add(BlendColor);
		DirtySnapshotFlags |= StateProp.BlendColor;
		BlendColor = val;
		gui.CurrentUiMesh.SetBlendColor(val);
	}

	/// <summary>
	/// Without overrideValue, the new color is the current blend color multiplied by the given one,
	/// so nested pushes build up.
	/// </summary>
	public void PushBlendColor(PgColor color, bool overrideValue)
	{
		if (!overrideValue)
		{
			color = BlendColor * color;
		}
		PushBlendColor(in color);
	}

	public void PopBlendColor()
	{
		PgColor val = stackBlendColor.Pop();
		DirtySnapshotFlags |= StateProp.BlendColor;
		BlendColor = val;
		gui.CurrentUiMesh.SetBlendColor(val);
	}

	/// <summary>
	/// After a transform change, the mesh gets the new matrix and the clip rectangle's inverse form
	/// is recomputed from RawClipRect through the new inverse. The clip area changed as a result,
	/// so its dirty bit is set as well.
	/// </summary>
	internal void ApplyTransformToMeshAndClipRect()
	{
		gui.CurrentUiMesh.SetTransform(Transform.Transform);
		gui.State.ClipArea.InverseClipRect = gui.State.ClipArea.RawClipRect * Transform.TransformInverse;
		gui.State.DirtySnapshotFlags |= StateProp.ClipArea;
	}

	/// <summary>
	/// Saves the old transform, installs the new one and resyncs the mesh and clip area.
	/// PopTransform undoes this in the same order.
	/// </summary>
	public unsafe void PushTransform(in GuiTransform val)
	{
		stackTransform.Add(Transform);
		Transform = val;
		DirtySnapshotFlags |= StateProp.Transform;
		ApplyTransformToMeshAndClipRect();
	}

	/// <summary>
	/// By default mtx is composed with the current transform rather than replacing it; see
	/// CreateTransform.
	/// </summary>
	public void PushTransform(Matrix4x4 mtx, bool multiplyInCurrentTransform = true)
	{
		GuiTransform val = GuiTransform.CreateTransform(gui, mtx, multiplyInCurrentTransform);
		PushTransform(in val);
	}

	public void PopTransform()
	{
		GuiTransform val = stackTransform.Pop();
		Transform = val;
		DirtySnapshotFlags |= StateProp.Transform;
		ApplyTransformToMeshAndClipRect();
	}

	/// <summary>
	/// Static so that Init can register its address as a function pointer. It disposes the state
	/// held by the Gui passed in.
	/// </summary>
	internal static void OnDisposeGui(Gui gui)
	{
		gui.State.Dispose();
	}
}
