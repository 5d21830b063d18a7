/*
 * Wraps a 4x4 GUI transform together with its inverse, perspective settings and the mouse input
 * mapped into the transformed space. CreateTransform derives a new transform from the one in the
 * Gui state, inverts it, and remaps the mouse through the inverse. Pixel alignment uses only the
 * scale and translation read from the matrix. TryDecomposeTRS checks whether the matrix is a pure
 * 2D translate, rotate and scale, and ToString relies on it to print a short form.
 */
using System;
using System.Numerics;

namespace RalnoNia;

public partial struct GuiTransform
{
	/// <summary>
	/// Length of the matrix's 2D x-axis row, which covers both rotation and scale.
	/// </summary>
	private float scaleX
	{
		get
		{
			float m11 = Transform.M11;
			float m12 = Transform.M12;
			return PgMath.Sqrt(m11 * m11 + m12 * m12);
		}
	}

	private float scaleY
	{
		get
		{
			float m21 = Transform.M21;
			float m22 = Transform.M22;
			return PgMath.Sqrt(m21 * m21 + m22 * m22);
		}
	}

	private float translateX => Transform.M41;

	private float translateY => Transform.M42;

	private float invScaleX => 1f / scaleX;

	private float invScaleY => 1f / scaleY;

	/// <summary>
	/// Identity in both directions, so the input is the raw mouse position and delta.
	/// </summary>
	public static GuiTransform Default(Gui gui)
	{
		GuiTransform result = default(GuiTransform);
		result.Transform = (result.TransformInverse = Matrix4x4.Identity);
		result.Input = new TransformedInput
		{
			MouseDelta = gui.InputSystem.UntransformedMouseDelta,
			MousePosition = gui.InputSystem.UntransformedMousePosition,
			Gui = gui
		};
		return result;
	}

	/// <summary>
	/// Maps x to screen space, rounds to a whole pixel and maps back. Rotation and shear are
	/// ignored. For example, scaleX 2, translateX 0.5 and x 3.3 give 7.1, which rounds to 7, and (7
	/// - 0.5) / 2 = 3.25.
	/// </summary>
	public float AlignToPixelsX(float x)
	{
		return (PgMath.Round(scaleX * x + translateX) - translateX) * invScaleX;
	}

	public float AlignToPixelsY(float y)
	{
		return (PgMath.Round(scaleY * y + translateY) - translateY) * invScaleY;
	}

	/// <summary>
	/// Also reports the shift the alignment applied; in the 3.3 example above, delta is 3.25 - 3.3
	/// = -0.05.
	/// </summary>
	public float AlignToPixelsX(float x, out float delta)
	{
		float aligned = (PgMath.Round(scaleX * x + translateX) - translateX) * invScaleX;
		delta = aligned - x;
		return aligned;
	}

	public float AlignToPixelsY(float y, out float delta)
	{
		float aligned = (PgMath.Round(scaleY * y + translateY) - translateY) * invScaleY;
		delta = aligned - y;
		return aligned;
	}

	public Vector2 AlignToPixels(Vector2 screenPos)
	{
		Vector2 result = default(Vector2);
		result.X = AlignToPixelsX(screenPos.X);
		result.Y = AlignToPixelsY(screenPos.Y);
		return result;
	}

	public override bool Equals(object obj)
	{
		if (obj is GuiTransform)
		{
			GuiTransform other = (GuiTransform)obj;
			return Equals(other);
		}
		return false;
	}

	/// <summary>
	/// Translation is always filled in, even when it fails. It succeeds only if the z and w rows
	/// and columns are identity and both 2D axes are longer than 1e-5. The normalized x-axis must
	/// also be perpendicular to the y-axis within 1e-5. For example, M11 0, M12 2, M21 -3, M22 0
	/// gives a rotation of atan2(1, 0) ≈ 1.57 and a scale of (2, 3). Scale holds axis lengths, so
	/// it is never negative.
	/// </summary>
	public static bool TryDecomposeTRS(Matrix4x4 m, out Vector2 translation, out float rotationRad, out Vector2 scale)
	{
		translation = new Vector2(m.M41, m.M42);
		if (m.M13 != 0f || m.M14 != 0f || m.M23 != 0f || m.M24 != 0f || m.M31 != 0f || m.M32 != 0f || m.M33 != 1f || m.M34 != 0f || m.M43 != 0f || m.M44 != 1f)
		{
			rotationRad = 0f;
			scale = default(Vector2);
			return false;
		}
		float xAxisX = m.M11;
		float xAxisY = m.M12;
		float yAxisX = m.M21;
		float yAxisY = m.M22;
		float lengthX = PgMath.Sqrt(xAxisX * xAxisX + xAxisY * xAxisY);
		if (lengthX < 1E-05f)
		{
			rotationRad = 0f;
			scale = default(Vector2);
			return false;
		}
		xAxisX /= lengthX;
		xAxisY /= lengthX;
		if (PgMath.Abs(xAxisX * yAxisX + xAxisY * yAxisY) > 1E-05f)
		{
			rotationRad = 0f;
			scale = default(Vector2);
			return false;
		}
		float lengthY = PgMath.Sqrt(yAxisX * yAxisX + yAxisY * yAxisY);
		if (lengthY < 1E-05f)
		{
			rotationRad = 0f;
			scale = default(Vector2);
			return false;
		}
		rotationRad = PgMath.Atan2(xAxisY, xAxisX);
		scale = new Vector2(lengthX, lengthY);
		return true;
	}

	/// <summary>
	/// Prints only the parts that differ from identity, joined by ", ". For example, translation
	/// (10, 0) with scale 2 prints "P:(10, 0), S(2, 2)". Matrices that can't be decomposed fall
	/// back to Matrix4x4.ToString.
	/// </summary>
	public override string ToString()
	{
		Matrix4x4 transform = Transform;
		if (TryDecomposeTRS(transform, out var translation, out var rotationRad, out var scale))
		{
			if (translation == default(Vector2) && scale == new Vector2(1f, 1f) && rotationRad == 0f)
			{
				return "Identity";
			}
			string text = "";
			if (translation != default(Vector2))
			{
				text += $"P:({translation.X:0.##}, {translation.Y:0.##})";
			}
			if (scale != new Vector2(1f, 1f))
			{
				if (text.Length > 0)
				{
					text += ", ";
				}
				text += $"S({scale.X:0.##}, {scale.Y:0.##})";
			}
			if (rotationRad != 0f)
			{
				if (text.Length > 0)
				{
					text += ", ";
				}
				text += $"R:{rotationRad:0.##}";
			}
			return text;
		}
		return transform.ToString();
	}

	/// <summary>
	/// Input equality compares only the mouse position and delta.
	/// </summary>
	public bool Equals(GuiTransform other)
	{
		if (Transform.Equals(other.Transform) && Input.Equals(other.Input) && PerspectiveDistance == other.PerspectiveDistance)
		{
			return PerspectiveOrigin == other.PerspectiveOrigin;
		}
		return false;
	}

	/// <summary>
	/// Perspective fields are left out of the hash. Values that compare equal still hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		return HashCode.Combine(Transform, Input);
	}

	public static bool operator ==(GuiTransform left, GuiTransform right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(GuiTransform left, GuiTransform right)
	{
		return !(left == right);
	}

	public Vector2 ComputePixelSize()
	{
		return PgMath.ComputeAxisScalesAt(in TransformInverse, PerspectiveOrigin);
	}

	/// <summary>
	/// Maps the local position to screen space first, then evaluates the inverse's axis scales at
	/// that screen point.
	/// </summary>
	public Vector2 ComputePixelSizeAt(Vector2 position)
	{
		Vector2 contactPoint = PgMath.TransformPoint(position, in Transform);
		return PgMath.ComputeAxisScalesAt(in TransformInverse, contactPoint);
	}

	/// <summary>
	/// The delta is mapped together with the untransformed mouse position, so the mapping can
	/// depend on where the cursor is.
	/// </summary>
	public void ComputeTransformedInput(Gui gui)
	{
		Input.Gui = gui;
		Input.MousePosition = PgMath.TransformPoint(gui.InputSystem.UntransformedMousePosition, in TransformInverse);
		Input.MouseDelta = PgMath.TransformDelta(gui.InputSystem.UntransformedMouseDelta, gui.InputSystem.UntransformedMousePosition, in TransformInverse);
	}

	/// <summary>
	/// Perspective settings are inherited from the Gui's current transform. With the
	/// System.Numerics row-vector convention, current * mtx sends a point through the current
	/// matrix first and then through mtx.
	/// </summary>
	public static GuiTransform CreateTransform(Gui gui, Matrix4x4 mtx, bool multiplyInCurrentTransform = true)
	{
		GuiTransform guiTransform = default(GuiTransform);
		guiTransform.PerspectiveDistance = gui.State.Transform.PerspectiveDistance;
		guiTransform.PerspectiveOrigin = gui.State.Transform.PerspectiveOrigin;
		if (multiplyInCurrentTransform)
		{
			guiTransform.Transform = gui.State.Transform.Transform * mtx;
		}
		else
		{
			guiTransform.Transform = mtx;
		}
		// If the matrix can't be inverted, the inverse becomes a matrix whose only nonzero entries
		// are the float.MaxValue translation and M44.
		if (!PgMath.InvertPlaneTransform(in guiTransform.Transform, out guiTransform.TransformInverse))
		{
			guiTransform.TransformInverse = new Matrix4x4
			{
				M41 = float.MaxValue,
				M42 = float.MaxValue,
				M44 = 1f
			};
		}
		guiTransform.ComputeTransformedInput(gui);
		return guiTransform;
	}
}
