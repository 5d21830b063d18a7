/*
 * Finds the base model's assembly and loads its embedded model document once. The first
 * ReadModelDocument call reads and deserializes the "baseModel.json" resource inside a trace
 * event, and later calls return the same ModelData.
 */
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel;

/// <summary>Model and plugin registration of the base model.</summary>
internal static class BaseModelPlugin
{
    public static readonly System.Reflection.Assembly Assembly = typeof(FieldTypes.StringField).Assembly;

    public static readonly Torridor.Data.Model.ModelAssembly ModelAssembly =
        new("BaseModel", Assembly);

    /// <summary>
    /// Lazy's default thread-safe mode runs the factory only once, even across threads. If the
    /// factory throws, that exception is cached and rethrown on every later access.
    /// </summary>
    private static readonly
        System.Lazy<Torridor.Data.Model.ModelData> Document = new(() =>
        {
            using (Torridor.Diagnostics.BeginEventScope eventScope =
                       Torridor.Diagnostics.Systrace.BeginEvent("Read BaseModel json"))
            {
                using var docReader = new System.IO.StreamReader(
                    Assembly.GetManifestResourceStream("baseModel.json")!);
                var (data, error) = Torridor.Data.Model.ModelJson.DeserializeModel(
                    docReader.ReadToEnd());
                return data ?? throw new System.IO.InvalidDataException(error);
            }
        });

    public static Torridor.Data.Model.ModelData ReadModelDocument() => Document.Value;
}
