namespace RalnoNia.Internal;

/// <summary>
/// A lock for very short sections: Claim spins until it holds the lock.
/// </summary>
public class SimpleSpinLock
{
    int held;

    public void Claim()
    {
        var spinner = new SpinWait();
        while (Interlocked.CompareExchange(ref held, 1, 0) != 0)
            spinner.SpinOnce();
    }

    public void Release() => Volatile.Write(ref held, 0);
}
