using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;

namespace Torridor.Ui;

/// <summary>
/// State for one object being created, shared between the flow UI and the save step.
/// </summary>
public sealed class CreationDraft
{
  public required DbSession Session;
  public required RootEntity Object;
  public required CreationContext Context;

  /// <summary>
  /// Indicates that the draft is being communicated to the server for saving. UI flows should disable all controls and
  /// indicate that the creation is running while this is set to true.
  /// </summary>
  public bool Saving;

  /// <summary>Indicates that flows are reacting to a command being run, which changes the label of confirm buttons.</summary>
  public bool RunsCommand;
}
