using MessagePack;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// Matches items whose field's ID set contains the current user.
/// </summary>
[MessagePackObject]
internal sealed class CurrentUserCriterion : ISearchCriterion;
