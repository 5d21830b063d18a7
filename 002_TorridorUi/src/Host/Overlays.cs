/*
 * Keeps open overlays and draws them each frame in the order they were opened. Each one gets a
 * data scope from its own id and a state scope of its own. An overlay closes when its draw
 * function returns false, and closed ones are removed at the start of the next Draw.
 */
using System;
using System.Collections.Generic;
using RalnoNia;

namespace Torridor.Ui.Host;

public sealed class Overlays
{
    private readonly List<Overlay> _overlays = [];
    private int _nextId;

    public Overlay Open(Func<Gui, bool> draw)
    {
        var overlay = new Overlay(_nextId++, draw);
        _overlays.Add(overlay);
        return overlay;
    }

    public void Draw(Gui gui)
    {
        _overlays.RemoveAll(overlay => !overlay.IsOpen);
        using var scope = gui.EnterDataScope("overlays");
        for (int i = 0; i < _overlays.Count; i++)
        {
            var overlay = _overlays[i];
            if (!overlay.IsOpen)
                continue;
            gui.SetDataScope(overlay.Id);
            using (gui.EnterStateScope())
                if (!overlay.DrawFunc(gui))
                    overlay.Close();
        }
    }
}
