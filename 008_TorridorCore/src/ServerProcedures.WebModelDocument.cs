/*
 * MessagePack model documents with their model version and active key.
 */
using MessagePack;

namespace Torridor.Core;

[MessagePackObject(false)]
public struct ModelDocuments {
    [Key(0)] public string[] Documents;
    [Key(1)] public int ModelVersion;
    [Key(2)] public string ActiveModelKey;
}
