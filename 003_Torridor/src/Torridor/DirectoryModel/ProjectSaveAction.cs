using System;
using System.Linq;
using Torridor.Data.PluginInterfaces;
using Torridor.DirectoryModel.Entities;

namespace Torridor.DirectoryModel;

// Creating a project with no shorthand or no color makes one up: the shorthand from the
// name's initials, the color picked at random from the palette. Values already set are kept.
internal class ProjectSaveAction : ISaveAction<Project>
{
    // The colors a new project's color is picked from.
    public static readonly uint[] Palette =
    [
        0xD4E2FFFF,
        0xE6F7E9FF,
        0xEFE5FFFF,
        0xFCE6D6FF,
        0xDAF4F5FF,
        0xFFF1D1FF,
    ];

    public void OnSave(Project obj, SaveContext context)
    {
        // Only creation fills gaps; clearing a value later leaves it empty.
        if (!context.IsNew) return;

        // An empty shorthand counts as unset, as does color 0, so 0 can never be kept as a chosen
        // color.
        if (obj.Shorthand.Length == 0)
            obj.Shorthand = Shorthand(obj.Name);
        if (obj.Color == 0)
            obj.Color = Palette[Random.Shared.Next(Palette.Length)];
    }

    /// <summary>
    /// Takes the first two letters of a single word, or the first letters of the first two words,
    /// upper-cased: "apollo" gives "AP", "new web site" gives "NW", "x" gives "X", blank gives "".
    /// </summary>
    public static string Shorthand(string name)
    {
        var words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(word => word.Trim())
            .Where(word => word.Length > 0).ToArray();
        var shorthand = words.Length switch
        {
            0 => "",
            1 => words[0][..Math.Min(2, words[0].Length)],
            _ => $"{words[0][0]}{words[1][0]}",
        };
        return shorthand.ToUpperInvariant();
    }
}
