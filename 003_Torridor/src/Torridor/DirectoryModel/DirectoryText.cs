/*
 * Localized Directory texts. Each property picks an index into the key list, so that list's order
 * must hold.
 */
using System.Text.Json;
using Torridor.Data.Localization;

namespace Torridor.DirectoryModel;

public static class DirectoryText
{
    private static readonly TextKeys _keys = new("Directory", ["Color", "ProjectNeedsMember"]);
    public static Text Color => new(_keys, 0);
    public static Text ProjectNeedsMember => new(_keys, 1);
}
