/*
 * Carries a response's request id, optional attachment and optional error message.
 */
namespace Torridor.Rpc;

struct ResponseMetaData
{
    public Guid RequestId;
    public byte[]? Attachment;
    public string? Error;
}
