/*
 * Exposes the assembly that contains ColorField, and a ModelAssembly named Directory built over
 * it; both are created once in static readonly fields.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Torridor.Data.Model;
using Torridor.DirectoryModel.Entities;
using Torridor.DirectoryModel.FieldTypes;

namespace Torridor.DirectoryModel;

// The Directory plugin's assembly and its model description.
internal static class DirectoryModelPlugin
{
    public static readonly Assembly Assembly = typeof(ColorField).Assembly;

    public static readonly ModelAssembly ModelAssembly = new("Directory", Assembly);
}
