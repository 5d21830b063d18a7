using MessagePack;
using SerializerFoundation;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.PluginInterfaces;
using Torridor.Rpc;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime;

/// <summary>A plugin's IPluginRpc — a Call writes the method name, the build number and the
/// arguments into one plugin request frame; what comes back is the result's bytes, decoded
/// against the replica.</summary>
internal sealed class PluginRpc : IPluginRpc
{
    private readonly IRpcSender _sender;
    private readonly int _build;
    private readonly RpcWire _wire;

    public PluginRpc(IRpcSender sender, int build, DbSession replica)
    {
        _sender = sender;
        _build = build;
        _wire = new RpcWire(replica, Torridor.Data.Serialization.TorridorSerializer.CreateOptions());
    }

    public MessagePackSerializerOptions Options => _wire.Options;

    public Task<T> Call<T>(string method, ReadOnlySpan<byte> arguments)
    {
        var frame = new RpcFrame();
        // Order is fixed: header, then the build number, then the raw argument bytes.
        RpcFrameWriteBuffer wb = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Plugin, method);
        wb.WriteInt32(_build);
        // Arguments are copied as already-serialized bytes; they are not re-encoded here.
        arguments.CopyTo(frame.GetSpan(arguments.Length));
        frame.Advance(arguments.Length);
        // The reader is passed per call so the result is decoded through the same RpcWire and
        // replica the frame was built with.
        return _sender.SendRequest(method, frame, new WireResult<T>(_wire));
    }
}

internal sealed class WireResult<T> : IRpcResultReader<T>
{
    private readonly RpcWire _wire;

    public WireResult(RpcWire wire)
    {
        _wire = wire;
    }

    public T Read(ReadOnlySpan<byte> result) => _wire.Read<T>(result);
}
