using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Data;

/// <summary>
///     The components used for setting up a database environment and opening it for data
///     operations.
/// </summary>
internal sealed class DbEnvironmentSetup
{
    /// <summary>
    ///     The paths to the files that specify the models.
    /// </summary>
    public required IReadOnlyList<string> ModelFilePaths;

    /// <summary>
    ///     The assembly that supplies the field types of the models.
    /// </summary>
    public required ModelAssembly FieldTypeAssembly;

    /// <summary>
    ///     The callback that provides the seed data for a newly created database.
    /// </summary>
    public required Func<DbEnvironment, Guid> CreateSeedData;

    /// <summary>
    ///     The data version of the first data migration.
    /// </summary>
    public required int FirstDataVersion;

    /// <summary>
    ///     The migrations of the database, in ascending order by their data version.
    /// </summary>
    public required IReadOnlyList<Action<DbSession>> DataMigrations;

    /// <summary>
    ///     The store that holds the bytes behind the blob fields, or <see langword="null"/> for
    ///     models that have no blob fields.
    /// </summary>
    public IBlobStore? Blobs;

    /// <summary>
    ///     Whether to accept models that use the model companion and their attributes.
    /// </summary>
    public bool Meta;
}
