using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// An immutable collection of data hierarchy schemas.
	/// </summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class DataHierarchySchemaCollection : NamedObjectReadOnlyCollection<DataHierarchySchema>
	{
		/// <summary>
		/// Lookup by name comes from NamedObjectReadOnlyCollection; this type only passes the
		/// hierarchies to it.
		/// </summary>
		internal DataHierarchySchemaCollection(IEnumerable<DataHierarchySchema> hierarchies) : base(hierarchies)
		{
		}
	}
}
