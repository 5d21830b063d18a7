using System;

namespace Torridor.Ui;

// How a wired command should look on the pane that offers it.
internal readonly record struct CommandUi(string? Confirm,
    Func<CreationFlow>? Flow)
{
}

// An icon: its name and its glyph.
public readonly record struct IconInfo(string Name, string Glyph);
