using System.Diagnostics.CodeAnalysis;
using Torridor.Data.Localization;

namespace Torridor.BaseModel.PathLayer {
  /// <summary>The boolean connectives of a path.</summary>
  public enum AstLogicalOp {
    /// <summary>
    /// And comes first, so default(AstLogicalOp) is And.
    /// </summary>
    And,
    Or
  }}
