/*
 * MessagePack criterion carrying one free-text string, empty by default.
 */
using MessagePack;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
internal sealed class FullTextCriterion : ISearchCriterion
{
    [Key(0)]
    public string Value = "";
}
