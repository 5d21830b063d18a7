namespace Torridor.Rpc;

/// <summary>Reads a response's result bytes into a value.</summary>
interface IRpcResultReader<out T> { T Read(ReadOnlySpan<byte> result); }
