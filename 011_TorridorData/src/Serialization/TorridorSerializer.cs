/*
 * Builds the shared MessagePack options, putting the block formatter factory ahead of the default
 * AOT factory, with hash-flooding resistance enabled.
 */
using MessagePack;

namespace Torridor.Data.Serialization;

internal static class TorridorSerializer
{
    public static MessagePackSerializerOptions CreateOptions()
    {
        var resolver = new MessagePackFormatterResolver(
            BlockFormatterFactory.Instance,
            MessagePackFormatterFactory.DotNetOptimizedAot)
        {
            HashFloodingResistant = true
        };

        return new(resolver);
    }

    public static MessagePackSerializerOptions Options { get; } =
        CreateOptions();
}
