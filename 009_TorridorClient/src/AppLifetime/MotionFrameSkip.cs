using System.Diagnostics;
using RalnoNia;

namespace Torridor.Client.AppLifetime;

/// Skips motion frames (pointer moves, resizes, scrolling) whose pointer position changes
/// no hover state, and reports to the console every five seconds how many OnGui calls and
/// motion frames were run or skipped.
internal static class MotionFrameSkip
{
    private static long _lastReportTimestamp = Stopwatch.GetTimestamp();
    private static ulong _onGuiCalls;
    private static ulong _skippedFrames;
    private static ulong _motionFramesRun;

    private unsafe static bool MouseOverChanges(RalnoNia.Internal.ZIndexNode* node, RalnoNia.Gui gui, System.Numerics.Vector2 screenPosition, ref bool mouseOverUsed)
    {
        // Children are visited last-to-first, topmost first, so an upper node claims mouse-over
        // before those beneath it.
        for (var child = node->LastChild; child != null; child = child->Previous)
        {
            if (MouseOverChanges(child, gui, screenPosition, ref mouseOverUsed)) return true;
        }
        ref var interactables = ref node->Interactables;
        if (!interactables.IsAllocated) return false;
        for (var index = (int)interactables.Count - 1; index >= 0; index--)
        {
            var data = interactables[index].DataPtr;
            if (data is null) continue;
            const InteractionFlags InteractFlags = InteractionFlags.MouseOver | InteractionFlags.MouseDown
                                                 | InteractionFlags.MouseInteractedLeft | InteractionFlags.MouseInteractedRight | InteractionFlags.MouseInteractedMiddle
                                                 | InteractionFlags.MouseDeltaPosition | InteractionFlags.MouseDeltaScroll;
            // Nodes that request no mouse input can't change on a pointer move.
            if ((data->RequestFlags & InteractFlags) == 0) continue;
            // A state index outside the snapshots can't be resolved to a transform, so the frame
            // is treated as changed rather than skipped.
            if (data->StateIndex <= 0 || data->StateIndex >= gui.State.Snapshots.Count) return true;
            var stateReference = new RalnoNia.GuiStateReference(data->StateIndex);
            ref var transform = ref stateReference.GetTransform(gui);
            ref var clip = ref stateReference.GetClipArea(gui);
            var rect = data->LayoutNodePtr is not null ? data->LayoutNodePtr->Rect : data->Rect;
            var screenRect = RalnoNia.PgRect.Transform(rect, transform.Transform).ClipTo(clip.ClipRect);
            var onScreen = clip.ClipRect.Width > 0f && clip.ClipRect.Height > 0f && screenRect.Width > 0f && screenRect.Height > 0f;
            var local = RalnoNia.PgMath.TransformPoint(screenPosition, transform.TransformInverse);
            // Hit testing is done in the node's local space; an empty clip or zero-size rect is
            // never hovered.
            var hovered = onScreen && rect.Contains(local);
            if (hovered)
            {
                // The point must also lie inside the clip shape, or the clip rect when there is
                // none.
                hovered = clip.ClipShape is not null ? clip.ClipShape->ComputeSd(screenPosition) <= 0f : clip.ClipRect.Contains(screenPosition);
            }
            // A node shape overrides the rect test, measured from the rect centre, and replaces
            // the on-screen and clip results.
            if (data->Shape is not null) hovered = data->Shape->ComputeSd(local - rect.Center) <= 0f;
            // Once mouse-over is used only nodes that survive propagation stay candidates,
            // mirroring how hover is handed out.
            var isCandidate = hovered && ((data->PropagationSettings & PropagationSettings.SurviveMouseOverPropagation) != 0 || !mouseOverUsed);
            if (isCandidate && (data->PropagationSettings & PropagationSettings.AlwaysReceiveMouse) == 0)
            {
                // AlwaysReceiveMouse nodes take hover without blocking nodes beneath them.
                mouseOverUsed = true;
            }
            // A change only matters for nodes that react to enter, exit or over; anything else can
            // still be skipped.
            if (isCandidate != data->State.MouseOver && (data->RequestFlags & (InteractionFlags.MouseEntered | InteractionFlags.MouseExited | InteractionFlags.MouseOver)) != 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Whether the input waiting starts with pointer moves that change no hover state, so the host
    /// may take them without running a frame. A held button keeps frames running (a drag follows
    /// the pointer), as does a GUI that has not completed a frame yet.
    /// </summary>
    public unsafe static bool CanSkipUserFrame(RalnoNia.InputRelay relay, RalnoNia.Gui gui)
    {
        if (!relay.TryPeek(out var first) || first.Kind != RalnoNia.InputEventKind.SetCursorPosition) return false;
        ref var mouse = ref gui.InternalData.InputSystem.Devices.Mouse;
        var root = gui.InternalData.ZIndexNodeSystem.Root;
        var held = false;
        for (var button = 0; button < 3; button++) held |= mouse.OnButtonHold(button);
        // The position after the run of moves is the one the next frame would see.
        var position = first.Position;
        foreach (var e in relay)
        {
            if (e.Kind != RalnoNia.InputEventKind.SetCursorPosition) break;
            position = e.Position;
        }
        var mouseOverUsed = false;
        if (held || root == null || gui.State.CompletedPassCount == 0 || MouseOverChanges(root, gui, position, ref mouseOverUsed))
        {
            _motionFramesRun++;
            return false;
        }
        _skippedFrames++;
        return true;
    }

    public static void CountFrame(RalnoNia.Gui gui, ulong passesBefore)
    {
        // One frame can run several GUI passes, so the pass delta is added, not 1.
        _onGuiCalls += gui.State.CompletedPassCount - passesBefore;
        var elapsed = Stopwatch.GetElapsedTime(_lastReportTimestamp).TotalSeconds;
        if (elapsed < 5.0) return;
        // Quiet windows print nothing but still reset the counters below.
        if (_onGuiCalls + _skippedFrames != 0)
        {
            Console.WriteLine(
                $"[motion skip] last {elapsed:0.0}s: {_onGuiCalls} OnGui calls, {_skippedFrames} motion frames skipped, {_motionFramesRun} motion frames run -> {100.0 * _skippedFrames / (_onGuiCalls + _skippedFrames):0.0}% fewer OnGui calls, {100.0 * _skippedFrames / Math.Max(1, _skippedFrames + _motionFramesRun):0.0}% of motion frames skipped");
        }
        _lastReportTimestamp = Stopwatch.GetTimestamp();
        _onGuiCalls = 0;
        _skippedFrames = 0;
        _motionFramesRun = 0;
    }
}
