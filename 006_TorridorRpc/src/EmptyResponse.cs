namespace Torridor.Rpc;

/// <summary>The result of a procedure that answers with nothing but its completion (written as an empty array).</summary>
readonly struct EmptyResponse;
