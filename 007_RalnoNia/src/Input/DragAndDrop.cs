namespace RalnoNia;

/// <summary>
/// A payload carried by a drag: the dragged element sets it each frame while dragging, a target
/// peeks at it while hovered and accepts it when the button is released over it.
/// </summary>
public readonly unsafe struct GuiDragAndDrop
{
    sealed class Carried
    {
        public string Tag;
        public object Payload;
    }

    // Payloads are managed values, so they are kept beside the Gui, by its address.
    static readonly Dictionary<nint, Carried> carried = new();

    readonly Gui gui;

    public GuiDragAndDrop(Gui gui) => this.gui = gui;

    Carried Current
    {
        get
        {
            lock (carried)
            {
                if (!carried.TryGetValue((nint)gui.DataPtr, out var c)) return null;
                // A drag ends with the button: a payload left after the release frame is dropped.
                ref var mouse = ref gui.InputSystem.Devices.Mouse;
                if (!mouse.OnButtonHold(0) && !mouse.OnButtonUp(0))
                {
                    carried.Remove((nint)gui.DataPtr);
                    return null;
                }
                return c;
            }
        }
    }

    public void SetPayload<T>(string tag, T payload)
    {
        lock (carried) carried[(nint)gui.DataPtr] = new Carried { Tag = tag, Payload = payload };
    }

    public void SetPayload<T>(string tag, ref T payload) => SetPayload(tag, payload);

    public bool HasActivePayload() => Current != null;

    public bool HasActivePayload<T>(string tag) => Current is { Payload: T } c && c.Tag == tag;

    public bool PeekPayloadData<T>(string tag, ref T payload)
    {
        if (Current is not { Payload: T value } c || c.Tag != tag) return false;
        payload = value;
        return true;
    }

    /// <summary>True in the frame the button is released with the payload of the tag.</summary>
    public bool AcceptPayload<T>(string tag) =>
        HasActivePayload<T>(tag) && gui.InputSystem.Devices.Mouse.OnButtonUp(0) && gui.State.IsFirstPassThisFrame();

    /// <summary>As <see cref="AcceptPayload{T}(string)"/>, handing out the accepted payload.</summary>
    public bool AcceptPayload<T>(string tag, out T payload)
    {
        payload = default;
        return PeekPayloadData(tag, ref payload) && AcceptPayload<T>(tag);
    }

    /// <summary>
    /// Ends the drag of a payload of the type. In the release frame the payload stays, so a target
    /// drawn after the dragged element still accepts it; <see cref="Current"/> drops it after.
    /// </summary>
    public void DropPayload<T>()
    {
        lock (carried)
            if (carried.TryGetValue((nint)gui.DataPtr, out var c) && c.Payload is T && !gui.InputSystem.Devices.Mouse.OnButtonUp(0))
                carried.Remove((nint)gui.DataPtr);
    }
}

public partial struct Gui
{
    public GuiDragAndDrop DragAndDrop => new(this);
}
