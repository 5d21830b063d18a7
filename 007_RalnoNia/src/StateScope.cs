/*
 * Disposing sets the GUI state back to the index held in StateToRestoreTo.
 */
using RalnoNia.Internal;

namespace RalnoNia;

public partial struct StateScope : IDisposable
{
    public void Dispose()
    {
        Gui.State.SetState(StateToRestoreTo);
    }
}
