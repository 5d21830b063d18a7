#nullable enable
namespace Torridor.Client.AppLifetime
{
    using global::System.Text.Json.Serialization;

    [JsonSourceGenerationOptions(IncludeFields = true, WriteIndented = true)]
    [JsonSerializable(typeof(global::Torridor.Client.Shared.Ui.SerializedSplitItem))]
    [JsonSerializable(typeof(global::Torridor.Client.Shared.Ui.SerializedUiState))]
    [JsonSerializable(typeof(global::System.Collections.Generic.Dictionary<string, System.Text.Json.JsonElement>))]
    [JsonSerializable(typeof(string))]
    internal partial class ClientJsonContext : JsonSerializerContext
    {
    }
}
