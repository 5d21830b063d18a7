/*
 * Gives widgets a view of input in their own transformed space. The stored mouse position and
 * delta come from GuiTransform, while key and button queries go straight to the devices of the
 * Gui's input system. Equality and hashing use only the mouse position and delta.
 */
using System;
using System.Numerics;

namespace RalnoNia;

public partial struct TransformedInput
{
	/// <summary>
	/// Returned by reference, so device queries act on the input system's own device state rather
	/// than a copy.
	/// </summary>
	public ref InputDevices Devices => ref Gui.InternalData.InputSystem.Devices;

	/// <summary>
	/// Read straight from the mouse; the transform doesn't affect the scroll delta.
	/// </summary>
	public Vector2 ScrollDelta => Devices.Mouse.ScrollDelta;

	public bool OnKeyUp(Key key)
	{
		return Devices.Keyboard.OnKeyUp(key);
	}

	public bool OnKeyDown(Key key)
	{
		return Devices.Keyboard.OnKeyDown(key);
	}

	public bool OnKeyHold(Key key)
	{
		return Devices.Keyboard.OnKeyHold(key);
	}

	public bool OnKeyDownWithRepeat(Key key)
	{
		return Devices.Keyboard.OnKeyDownWithRepeat(key);
	}

	public bool OnMouseDown(MouseButtons button)
	{
		return Devices.Mouse.OnButtonDown(button);
	}

	public bool OnMouseUp(MouseButtons button)
	{
		return Devices.Mouse.OnButtonUp(button);
	}

	public bool OnMouseHold(MouseButtons button = MouseButtons.Left)
	{
		return Devices.Mouse.OnButtonHold(button);
	}

	public bool OnMouseDown(int button)
	{
		return Devices.Mouse.OnButtonDown(button);
	}

	public bool OnMouseUp(int button)
	{
		return Devices.Mouse.OnButtonUp(button);
	}

	public bool OnMouseHold(int button)
	{
		return Devices.Mouse.OnButtonHold(button);
	}

	/// <summary>
	/// Gui is ignored, so inputs from different Gui instances compare equal when their mouse data
	/// matches.
	/// </summary>
	public bool Equals(TransformedInput other)
	{
		if (MousePosition.Equals(other.MousePosition))
		{
			return MouseDelta.Equals(other.MouseDelta);
		}
		return false;
	}

	public override bool Equals(object obj)
	{
		if (obj is TransformedInput)
		{
			TransformedInput other = (TransformedInput)obj;
			return Equals(other);
		}
		return false;
	}

	public override int GetHashCode()
	{
		return HashCode.Combine(MousePosition, MouseDelta);
	}

	public static bool operator ==(TransformedInput left, TransformedInput right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(TransformedInput left, TransformedInput right)
	{
		return !(left == right);
	}
}
