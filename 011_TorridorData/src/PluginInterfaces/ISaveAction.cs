using System.Buffers;
using MessagePack;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Guest;
using Torridor.Data.Querying;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Runs whenever an object of a type is saved.
/// </summary>
/// <typeparam name="T">The generated struct of the type the behavior is defined against.</typeparam>
public interface ISaveAction<in T> where T : ITransactionObject
{
    /// <summary>
    /// Runs as part of the save; no result is returned, so anything to report goes through the
    /// context.
    /// </summary>
    void OnSave(T obj, SaveContext context);
}
