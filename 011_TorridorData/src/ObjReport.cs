using Torridor.Data.DatabaseLayer;

namespace Torridor.Data;

/// <summary>
/// The existence-and-access report for one object: whether it exists, the general access level
/// and, in <see cref="Fields"/>, any per-field restriction.
/// </summary>
internal readonly record struct ObjReport(bool Exists, AccessLevel Level, FieldLevel[]? Fields = null)
{
   /// <summary>
   /// An object that does not exist, with no access and null Fields.
   /// </summary>
   public static readonly ObjReport NotFound = new ObjReport(false, AccessLevel.None);
   }
