/*
 * MessagePack result shapes for membership, model export and blob fetch replies.
 */
using MessagePack;
using Torridor.Data.Localization;

namespace Torridor.Core;

[MessagePackObject]
public partial struct MembershipResult
{
	[Key(0)]
	public Text? Error;
}

[MessagePackObject]
public partial struct ModelExportResult
{
	public ModelExportResult()
	{
	}

	[Key(0)]
	public bool Success;

	[Key(1)]
	public string Error = string.Empty;
}

[MessagePackObject]
public partial struct BlobResponse
{
	/// <summary>
	/// The explicit constructor lets the initializer give Data an empty array, but
	/// default(BlobResponse) still leaves it null.
	/// </summary>
	public BlobResponse()
	{
	}

	[Key(0)]
	public bool Found;

	[Key(1)]
	public byte[] Data = [];
}
