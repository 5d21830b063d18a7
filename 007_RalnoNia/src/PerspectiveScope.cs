/*
 * Ends a perspective scope by disposing the state scope it holds; Exit does the same.
 */
namespace RalnoNia;

public partial struct PerspectiveScope : IDisposable
{
    public void Dispose()
    {
        StateScope.Dispose();
    }

    public void Exit() => Dispose();
}
