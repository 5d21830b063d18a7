/*
 * Thrown as an IOException with a message when an RPC connection is lost.
 */
using System.IO;


namespace Torridor.Rpc;

sealed class RpcConnectionLostException(string message) : IOException(message);
