using System.Collections.Generic;


namespace Elteno.Dxp.Data.Access {
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents a list of <see cref="DataColumnSchema"/> objects.
	/// </summary>
	///
	[DataAccessApi]
	[System.ComponentModel.ImmutableObject(true)]
	public sealed class DataColumnSchemaCollection : NamedObjectReadOnlyCollection<DataColumnSchema> {
		internal DataColumnSchemaCollection(IEnumerable<DataColumnSchema> columns) : base(columns){
		}
	}
}
