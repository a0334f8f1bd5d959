using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// An immutable collection of data relation schemas.
	/// </summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class DataRelationSchemaCollection : NamedObjectReadOnlyCollection<DataRelationSchema>
	{
		internal DataRelationSchemaCollection(IEnumerable<DataRelationSchema> relations) : base(relations)
		{
		}
	}
}
