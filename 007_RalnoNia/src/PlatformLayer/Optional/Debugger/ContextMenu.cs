/*
 * Disposing a context-menu scope only disposes the PopupScope it holds.
 */
namespace RalnoNia.PlatformLayer.Optional.Debugger;

public partial struct ContextMenu
{
    public partial struct Scope : System.IDisposable
    {
        public void Dispose()
        {
            PopupScope.Dispose();
        }
    }
}
