// Part of the renderer stand-in (see the README): RalnoNia's GPU render targets and custom effects
// are not rebuilt. Here a render target is the window itself: what is drawn inside one goes
// straight to the screen, drawing the target adds nothing, and no custom effect runs, so the
// commands an effect would be handed are never made. The client's theme transition therefore
// captures nothing: its snapshot stays blank (transparent) and the new theme simply shows.
using System.Numerics;

namespace RalnoNia;

/// <summary>An offscreen frame the GUI can draw into; in the stand-in, the window.</summary>
public struct PgRenderTarget
{
    internal Gui Gui;

    /// <summary>Draws what follows into the target until the scope ends.</summary>
    public RenderTargetScope Enter() => new() { Gui = Gui, StateIndex = Gui.State.GetState() };
}

public struct RenderTargetScope : IDisposable
{
    internal Gui Gui;
    internal int StateIndex;

    /// <summary>Restores the drawing state the scope began with.</summary>
    public void Dispose() => Gui.State.SetState(StateIndex);
}

/// <summary>
/// What a custom effect is handed to copy between targets and textures. The stand-in runs no
/// custom effects, so it never makes one.
/// </summary>
public ref struct PgRenderCommands
{
    /// <summary>The target the effect's result goes to.</summary>
    public PgRenderTarget Output;

    public PgRect RegionOf(PgRenderTarget target) => throw NotRun();
    public void Blit(PgRenderTarget src, PgRect region, PgTexture dst) => throw NotRun();
    public void Blit(PgRenderTarget src, PgRect region, PgRenderTarget dst) => throw NotRun();

    static NotSupportedException NotRun() => new("The renderer stand-in runs no custom effects.");
}

public static class PgRenderTargetExtensions
{
    /// <summary>A target for this frame only.</summary>
    public static PgRenderTarget GetTempRenderTarget(this Gui gui) => new() { Gui = gui };

    /// <summary>
    /// Draws the target's content in the current node. In the stand-in that content is already on
    /// the screen, so this adds nothing; the effects built on it go nowhere.
    /// </summary>
    public static EffectBuilder DrawRenderTarget(this Gui gui, PgRenderTarget target) => gui.BuildEffect();
}

public ref partial struct EffectBuilder
{
    /// <summary>Runs the custom effect registered under the id; the stand-in runs none.</summary>
    public EffectBuilder CustomEffect<TArgs>(TagId effect, in TArgs args) => this;
}
