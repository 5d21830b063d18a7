/*
 * Gives the effect builder a buffer assertion method whose body is empty.
 */
using System.Numerics;
using RalnoNia.Internal;

namespace RalnoNia;

public unsafe ref partial struct EffectBuilder
{
    public void AssertCanAddToBuffer() { }
}
