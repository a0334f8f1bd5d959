/*
 * Try-pattern lookup of an overriding value for a typed styled property.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Styles
{
	internal interface IStyledPropertyOverride
	{
		bool TryGetValue<T>(StyledPropertyName<T> propertyName, out T value);
	}
}
