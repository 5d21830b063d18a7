using Torridor.Data.Model;

namespace Torridor.BaseModel.Widgets;

/// <summary>
/// The options of a tree control ‚Äì which tree it shows.
/// </summary>
internal sealed record TreeOptions( ModelItemRef<TreeDefinition> Tree );
