/*
 * Immutable value pairing a button's title and icon with its availability.
 */
namespace Torridor.Ui;

public readonly record struct CommandButton(
  string Title,
  string Icon,
  Torridor.Data.Availability Availability
);
