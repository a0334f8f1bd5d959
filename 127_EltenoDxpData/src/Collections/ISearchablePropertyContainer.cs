/*
 * Looks up property values by name, with a separate check for whether a value exists.
 */
namespace Elteno.Dxp.Data.Collections
{
	internal interface ISearchablePropertyContainer
	{
		bool HasPropertyValue(string propertyName);
		object GetPropertyValue(string propertyName);
	}
}
