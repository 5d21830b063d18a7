/*
 * Stores model state in ModelDb through the caller's LMDB transaction, so nothing lasts unless the
 * caller commits it. Each document is written as JSON under ModelPrefix plus its key, and each
 * seed hash under SeedPrefix plus its key. The version is stored as four little-endian bytes, and
 * the active model key only when one is given. Given a keep set, it then scans every entry and
 * deletes the model and seed entries whose key is not in the set.
 */
namespace Torridor.Data.CoreModel;

using System.Buffers.Binary;
using System.Text;
using LightningDB;
using Torridor.Data.Model;

internal static partial class ModelStore
{
    /// <summary>
    /// Writes documents, seed hashes and the version in <paramref name="transaction"/>. With
    /// <paramref name="keep"/>, the stored models (and their seed hashes) whose keys it lacks are
    /// removed; with <paramref name="activeModelKey"/>, that key becomes the active one.
    /// </summary>
    static void Write(LightningTransaction transaction, DbEnvironment environment, IEnumerable<ModelData> documents,
        IReadOnlyList<(string Key, byte[] Hash)> seeds, int version, IReadOnlySet<string>? keep = null, string? activeModelKey = null)
    {
        foreach (var document in documents)
            transaction.Put(environment.ModelDb, Encoding.UTF8.GetBytes(ModelPrefix + document.Key),
                Encoding.UTF8.GetBytes(ModelJson.SerializeModel(document))).ThrowOnError();
        foreach (var (key, hash) in seeds)
            transaction.Put(environment.ModelDb, Encoding.UTF8.GetBytes(SeedPrefix + key), hash).ThrowOnError();

        Span<byte> versionBytes = stackalloc byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(versionBytes, version);
        transaction.Put(environment.ModelDb, Encoding.UTF8.GetBytes(VersionKey), versionBytes).ThrowOnError();
        if (activeModelKey != null)
            transaction.Put(environment.ModelDb, Encoding.UTF8.GetBytes(ActiveModelKey), Encoding.UTF8.GetBytes(activeModelKey)).ThrowOnError();
        if (keep == null)
            return;

        // Keys are collected first and deleted only after the cursor is disposed, so the scan
        // never deletes under its own cursor. They are copied because a cursor's key points into
        // LMDB memory.
        List<byte[]> dropped = [];
        using (var cursor = transaction.CreateCursor(environment.ModelDb))
        {
            for (var (result, key, _) = cursor.First(); result == MDBResultCode.Success; (result, key, _) = cursor.Next())
            {
                var name = Encoding.UTF8.GetString(key.AsSpan());
                // An entry under neither prefix, such as the version or active-key entry, is never
                // dropped. With keep {A}, ModelPrefix+"A" stays and SeedPrefix+"B" is removed.
                var prefix = name.StartsWith(ModelPrefix, StringComparison.Ordinal) ? ModelPrefix
                    : name.StartsWith(SeedPrefix, StringComparison.Ordinal) ? SeedPrefix : null;
                if (prefix != null && !keep.Contains(name[prefix.Length..]))
                    dropped.Add(key.CopyToNewArray());
            }
        }

        foreach (var key in dropped)
            transaction.Delete(environment.ModelDb, key).ThrowOnError();
    }
}
