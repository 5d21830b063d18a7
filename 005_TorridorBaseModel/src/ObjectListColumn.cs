using System;

namespace Torridor.BaseModel {
  /// <summary>
  /// One column of an object list, naming its field by id; Weight is 0 unless it is set.
  /// </summary>
  public struct ObjectListColumn {
    public required Guid FieldId;
    public float Weight;
  }
}
