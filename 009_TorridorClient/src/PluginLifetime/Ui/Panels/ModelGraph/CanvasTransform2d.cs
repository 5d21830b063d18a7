using System.Numerics;
using RalnoNia;

namespace Torridor.Client.PluginLifetime.Ui.Panels.ModelGraph;

// The 2d canvas transform: pan and zoom accumulate into the target matrix.

internal struct CanvasTransform2d
{
	public bool IsInitialized;
	public Matrix4x4 Current;
	public Matrix4x4 Target;
	public float SmoothSpeed;

	// Zooms around a screen-space origin, keeping that screen point fixed.
	public void Zoom(float scale, Vector2 screenOrigin)
	{
		// The scale is centred on the screen origin, so that point maps to itself; with scale 2 at
		// origin (100, 50), the point (110, 50) moves to (120, 50).
		Target *= Matrix4x4.CreateScale(scale, scale, 1f, new Vector3(screenOrigin, 0f));
	}

	// Pans by a screen-space delta.
	public void Pan(Vector2 delta)
	{
		// Applied after the existing target, so the delta is in screen space whatever the current
		// zoom.
		Target *= Matrix4x4.CreateTranslation(delta.X, delta.Y, 0f);
	}

	// Resets the target to the identity transform.
	public void Reset()
	{
		Target = Matrix4x4.Identity;
	}

	// Converts a screen-space position to canvas space using the current transform.
	public Vector2 ScreenToCanvas(Vector2 screenPosition)
	{
		// Falls back to the unchanged position when Current is not invertible, such as after a
		// zero scale.
		return Matrix4x4.Invert(Current, out var matrix)
			? PgMath.TransformPoint(screenPosition, ref matrix)
			: screenPosition;
	}
}
