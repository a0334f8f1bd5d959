/*
 * Adds setting a named property value to the read access it inherits.
 */
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Collections
{
	internal interface IDataPropertyContainer : IDataPropertiesAccessor
	{
		void SetProperty(string name, object value);
	}
}
