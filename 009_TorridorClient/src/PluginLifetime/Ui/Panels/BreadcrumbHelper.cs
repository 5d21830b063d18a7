using System;
using System.Collections.Generic;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>
/// Walks an object's breadcrumb chains on the client: up through the parent ends of the model's
/// trees towards the roots, as far as the session holds the objects.
/// </summary>
internal static class BreadcrumbHelper
{
	/// <summary>
	/// True when some chain of tree parents above <paramref name="obj"/> passes through
	/// <paramref name="objId"/>, that is, when the object is one of its descendants.
	/// </summary>
	public static bool ChainExistsThatGoesThrough(RootEntity obj, Guid objId)
	{
		DbSession session = obj.DbSession;
		// Every parent is followed, since an object may hang in several trees; seen ends cycles.
		HashSet<Guid> seen = [obj.ObjId];
		Stack<Guid> open = new(seen);
		while (open.TryPop(out Guid current))
		{
			foreach (TreeDefinition tree in session.ModelCollection.GetAll<TreeDefinition>())
			{
				foreach (ReferenceField reference in tree.References)
				{
					foreach (Guid parent in session.GetAsoValues(current, reference.OtherId))
					{
						if (parent == objId) return true;
						if (seen.Add(parent)) open.Push(parent);
					}
				}
			}
		}

		return false;
	}
}
