using System.Buffers;
using MessagePack;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Guest;
using Torridor.Data.Querying;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// One type's own rules.
/// </summary>
/// <typeparam name="T">The generated struct of the type the rules are defined against.</typeparam>
public interface IValidator<in T> where T : ITransactionObject
{
    void Validate(T obj, ValidationContext context);
}
