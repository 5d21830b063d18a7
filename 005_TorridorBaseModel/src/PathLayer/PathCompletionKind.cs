namespace Torridor.BaseModel.PathLayer {
  /// <summary>What a path completion is filling in.</summary>
  public enum PathCompletionKind : byte {
    /// <summary>The type or entity being referenced.</summary>
    Reference,
    /// <summary>A field of the input.</summary>
    Field,
    /// <summary>A keyword of the path language.</summary>
    Keyword,
  }
}
