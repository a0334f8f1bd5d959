/*
 * Holds a mutable map from data value types to external type info collections; AsImmutable hands
 * this dictionary to the DataTypeMapping constructor.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal class MutableDataTypeMapping
	{
		internal IDictionary<DataValueType, ExternalTypeInfoCollection> TypeMapping { get; set; } = new Dictionary<DataValueType, ExternalTypeInfoCollection>();

		public DataTypeMapping AsImmutable()
		{
			return new DataTypeMapping(this.TypeMapping);
		}
	}
}
