/*
 * Counts pass requests within a frame and, when PanicOnMaxPasses is set, panics on a request that
 * arrives once the frame's pass budget is spent. Clear resets the count.
 */
using RalnoNia.Debugging;

namespace RalnoNia;
  public struct RequestPassLog
  {
    public uint TotalCount;

    public void Add(Gui gui, string reason)
    {
      TotalCount++;
      var remainingPassBudget = (uint)gui.Config.MaxPassesPerFrame;
      // Example: with MaxPassesPerFrame 4 and 3 completed passes, 3 + 1 >= 4, so the panic fires;
      // with 2 completed it does not.
      if (gui.Config.PanicOnMaxPasses && gui.State.CompletedPassesThisFrame + 1 >= remainingPassBudget)
      {
        PgDebug.Panic(
          $"RequestPass with no pass budget left - the frame already used its {gui.Config.MaxPassesPerFrame} passes (Config.MaxPassesPerFrame), so this request would be dropped. " +
          $"Something requests a new pass every pass, commonly layout results (Rect reads) feeding back into layout inputs. " +
          $"{TotalCount} pass requests this frame; this request: \"{reason}\". " +
          $"Set Config.PanicOnMaxPasses = false to serve the frame anyway instead of panicking."
        );
      }
    }
    public void Clear()
    {
      TotalCount = 0;
    }
  }
