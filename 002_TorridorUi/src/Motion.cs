using System.Numerics;
using RalnoNia;
using Torridor.Ui.Host;

namespace Torridor.Ui;

/// <summary>
/// Framerate-independent easing toward target values, with the eased state kept in the gui storage
/// at the call site.
/// </summary>
public static class Motion
{
	/// <summary>
	/// Below this distance a value is considered to have arrived.
	/// </summary>
	public const float Epsilon = 0.001f;

	/// <summary>
	/// Multiplies every easing rate and removal linger; <c>0</c> turns transitions off. Set per client
	/// instance (see <see cref="ClientInstance.Current"/>) rather than statically, so clients running in
	/// the same process animate independently.
	/// </summary>
	public static float Speed
	{
		// Motion speed lives on the current client instance, so a value set here affects only that
		// client.
		get => ClientInstance.Current.MotionSpeed;
		set => ClientInstance.Current.MotionSpeed = value;
	}

	/// <summary>
	/// The surviving fraction of the gap after one frame's easing toward a target, with a
	/// framerate-independent <paramref name="rate"/> in 1/s. <c>0</c> when transitions are off.
	/// </summary>
	public static float EaseFactor(this Gui gui, float rate)
	{
		// Checked before the exponent so that a zero Speed jumps straight to the target rather
		// than freezing there at factor 1.
		if (Speed == 0)
			return 0.0f;

		// For example, a rate of 20 at 60 fps keeps exp(-20/60), about 0.72, of the gap per frame,
		// and two 30 fps frames shrink it by the same amount.
		return MathF.Exp(-rate * Speed * gui.Time.DeltaTime);
	}

	/// <summary>
	/// Eases the value persisted at <paramref name="current"/> toward <paramref name="target"/> with a
	/// framerate-independent <paramref name="rate"/> in 1/s, snapping below <see cref="Epsilon"/>.
	/// </summary>
	public static void Ease(this Gui gui, ref float current, float target, float rate = 20.0f)
	{
		// A factor of 0 snaps straight to the target; that is how transitions are switched off.
		current = target + (current - target) * gui.EaseFactor(rate);

		// Snapping stops the value creeping asymptotically, so equality checks settle; until then
		// the next frame is asked for, so the motion goes on without input.
		if (MathF.Abs(current - target) < Motion.Epsilon)
			current = target;
		else
			gui.RequestFrameIn(0);
	}

	/// <summary>
	/// Eases a scalar at this call site: what was eased toward <paramref name="target"/> last frame is
	/// read from the storage at this call site and written back. A first sighting is shown at
	/// <paramref name="target"/> itself, so a thing's first frame is its resting state.
	/// </summary>
	public static float Ease(this Gui gui, float target, float rate = 20.0f)
	{
		return gui.EaseFrom(target, target, rate);
	}

	/// <summary>
	/// Eases a scalar at this call site, from a first sighting at <paramref name="start"/>.
	/// </summary>
	public static float EaseFrom(this Gui gui, float start, float target, float rate = 20.0f)
	{
		// Start only seeds storage on a first sighting; later frames read the persisted value.
		ref float current = ref gui.Storage.GetFloat(ref start);
		gui.Ease(ref current, target, rate);
		return current;
	}

	/// <summary>
	/// Eases the value persisted at <paramref name="current"/> toward <paramref name="target"/> with a
	/// framerate-independent <paramref name="rate"/> in 1/s, snapping below <see cref="Epsilon"/>.
	/// </summary>
	public static void Ease(this Gui gui, ref Vector2 current, Vector2 target, float rate = 20.0f)
	{
		current = target + (current - target) * gui.EaseFactor(rate);

		if (Vector2.Distance(current, target) < Motion.Epsilon)
			current = target;
		else
			gui.RequestFrameIn(0);
	}

	/// <summary>
	/// Eases a position from the storage at this call site: what was eased toward
	/// <paramref name="target"/> last frame is read and written back. A first sighting is shown at
	/// <paramref name="target"/> itself.
	/// </summary>
	public static Vector2 Ease(this Gui gui, Vector2 target, float rate = 20.0f)
	{
		ref Vector2 current = ref gui.Storage.GetStruct(target);
		gui.Ease(ref current, target, rate);
		return current;
	}

	/// <summary>
	/// Eases a transform matrix from the storage at this call site: what was eased toward
	/// <paramref name="target"/> last frame is read and written back. A first sighting is shown at
	/// <paramref name="target"/> itself.
	/// </summary>
	public static Matrix4x4 Ease(this Gui gui, Matrix4x4 target, float rate = 20.0f)
	{
		ref Matrix4x4 current = ref gui.Storage.GetStruct(target);
		float factor = gui.EaseFactor(rate);
		// Every entry is interpolated linearly, which is only an approximation for rotations.
		current = target + (current - target) * factor;

		// Arrival is judged from the x and y translation entries alone.
		if (MathF.Abs(current.M41 - target.M41) < Motion.Epsilon && MathF.Abs(current.M42 - target.M42) < Motion.Epsilon)
			current = target;
		else
			gui.RequestFrameIn(0);

		return current;
	}

	/// <summary>
	/// Advances the parameter of an amount-driven animation toward <paramref name="target"/> at constant
	/// speed, <c>1</c> unit per <paramref name="seconds"/> at <see cref="Speed"/> <c>1</c>. The
	/// parameter lands exactly on <paramref name="target"/>, so the caller can test arrival
	/// with <c>t == target</c>.
	/// </summary>
	public static void Progress(this Gui gui, ref float t, float target, float seconds, float maxDeltaTime = float.MaxValue)
	{
		// With Speed 0 the step is infinite, so t jumps to target at once. For example, a delta of
		// 0.016 at seconds 0.2 and Speed 1 gives a step of 0.08.
		float step = Speed == 0 ? float.PositiveInfinity : MathF.Min(gui.Time.DeltaTime, maxDeltaTime) * Speed / seconds;

		// Clamping on the final step keeps t from overshooting, so t == target is exact.
		if (MathF.Abs(target - t) <= step)
			t = target;
		else
		{
			t += MathF.Sign(target - t) * step;
			gui.RequestFrameIn(0);
		}
	}
}
