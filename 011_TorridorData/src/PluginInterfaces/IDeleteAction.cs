using System.Buffers;
using MessagePack;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Guest;
using Torridor.Data.Localization;
using Torridor.Data.Querying;

namespace Torridor.Data.PluginInterfaces;
/// <summary>
/// Runs whenever an object of a type is deleted.
/// </summary>
/// <typeparam name="T">The generated struct of the type the behavior is defined against.</typeparam>
public interface IDeleteAction<in T> where T : ITransactionObject
{
    /// <param name="context">What brought the deletion about.</param>
    /// <returns>Why the deletion may not go ahead, or null to let it.</returns>
    Text? OnDelete(T deleted, DeleteContext context);
}
