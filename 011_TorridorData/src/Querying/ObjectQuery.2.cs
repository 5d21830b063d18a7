using System.Text.Json;

using MessagePack;

using Torridor.Data.DatabaseLayer;

namespace Torridor.Data.Querying;

// The native representation of an object query.
[MessagePackObject]
internal sealed class ObjectQuery
{
    [Key(0)]
    public required QuerySource[] Sources;

    // The filter each candidate must pass.
    [Key(1)]
    public ISearchCriterion? Filter;

    // The result properties, each with its direction.
    [Key(2)]
    public QuerySort[] Sorts = [];

    // The group levels, outermost first.
    [Key(3)]
    public GroupLevel[] Groups = [];

    [Key(4)]
    public Guid? TreeId = null;

    /// <summary>
    /// The encoding is JSON, not MessagePack, and QuerySource's $t tags carry the source kinds.
    /// </summary>
    public string Encode() =>
        JsonSerializer.Serialize(this, QueryJson.Options);

    // Copies every field of other by reference.
    public void CopyFrom(ObjectQuery other)
    {
        Sources = other.Sources;
        Filter = other.Filter;
        Sorts = other.Sorts;
        Groups = other.Groups;
        TreeId = other.TreeId;
    }

    // A shallow copy: the sources and criteria are shared by reference.
    public ObjectQuery Clone()
    {
        // Sources is required, so it has to be set in the initializer; CopyFrom then assigns the
        // same array again.
        var copy = new ObjectQuery { Sources = Sources };
        copy.CopyFrom(this);
        return copy;
    }

    public static ObjectQuery TryDecode(ReadOnlySpan<char> text)
    {
        // Corrupt data is logged rather than thrown.
        var (query, error) =
            SafeJson.Deserialize<ObjectQuery>(text, QueryJson.Options);
        // The query is returned even when an error was logged.
        if (error != null)
        {
            Torridor.Diagnostics.Logging.Log(
                Torridor.Diagnostics.LogFlags.Critical,
                $"Could not decode object query: {error}");
        }
        return query;
    }
}

// An ObjectQuery minus its sources.
internal sealed class ReferenceQuery
{
    public ISearchCriterion? Filter;
    public QuerySort[] Sorts = [];
    public GroupLevel[] Groups = [];
    public Guid? TreeId = null;

    /// <summary>
    /// The filter and the arrays are shared by reference with the query, not copied.
    /// </summary>
    public static ReferenceQuery Of(ObjectQuery query) => new()
    {
        Filter = query.Filter,
        Sorts = query.Sorts,
        Groups = query.Groups,
        TreeId = query.TreeId
    };

    /// <summary>
    /// Every query built here shares this instance's filter, sorts and groups, so a change to one
    /// of those arrays shows in all of them.
    /// </summary>
    public ObjectQuery Over(QuerySource source) => new()
    {
        Sources = [source],
        Filter = Filter,
        Sorts = Sorts,
        Groups = Groups,
        TreeId = TreeId
    };
}

// One level of grouping: rows are put into buckets by the values of the
// field with this id.
[MessagePackObject]
internal struct GroupLevel
{
    [Key(0)]
    public Guid FieldId;

    [Key(1)]
    public GroupBucket[] Buckets;

    [Key(2)]
    public bool HideOther;

    [Key(3)]
    public bool IncludeEmpty;

    /// <summary>
    /// new GroupLevel() runs this constructor and gets an empty Buckets, but default(GroupLevel)
    /// skips it and leaves Buckets null.
    /// </summary>
    public GroupLevel()
    {
        FieldId = default;
        HideOther = false;
        IncludeEmpty = false;
        Buckets = [];
    }
}
