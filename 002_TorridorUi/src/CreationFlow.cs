using RalnoNia;
using Torridor.Ui.Controls;

namespace Torridor.Ui;

/// <summary>
/// Controls the creation of new objects, for a single supported <see cref="Data.ITransactionObject"/> implementation.
/// </summary>
public abstract class CreationFlow
{
  /// <summary>Not persisted between sessions.</summary>
  public abstract string Name { get; }

  /// <summary>Draw the creation flow UI. Should be called once per gui frame while creating.</summary>
  public abstract CreationStep Draw(Gui gui, CreationDraft draft);

  /// <summary>
  /// Use with using statement inside a <see cref="Draw"/> implementation to surround it with padding. This ensures
  /// proper vertical spacing between controls.
  /// </summary>
  protected static EnteredLayoutNodeScope EnterContent(Gui gui) =>
    gui.Node().Width(Size.Expand()).MaxHeight(Size.Expand()).Padding(20).Gap(14).Enter();

  /// <summary>
  /// Disables the create button if <paramref name="canCreate"/> is false. Convenience method to avoid repeating same
  /// builder boilerplate.
  /// </summary>
  protected static CreationStep CancelAndCreate(
    Gui gui,
    CreationDraft draft,
    bool canCreate = true
  )
  {
    // Row container so Cancel and Create are laid out side by side.
    gui.Node().Width(Size.Expand());
    if (gui.Button(UiText.Cancel, disabled: draft.Saving))
    {
      // Cancel is checked first, so when both report a click in the same frame Cancel wins.
      return CreationStep.Cancel;
    }

    // Stays clickable while saving but shows loading; callers should ignore Create while
    // draft.Saving is set.
    if (
      gui.Button(
        draft.RunsCommand ? UiText.Run : UiText.Create,
        primary: true,
        disabled: !canCreate,
        loading: draft.Saving
      )
    )
    {
      return CreationStep.Create;
    }

    // Returned on every frame without a click, so callers keep drawing the flow.
    return CreationStep.Working;
  }
}
