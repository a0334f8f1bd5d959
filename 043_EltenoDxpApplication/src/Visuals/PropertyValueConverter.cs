/*
 * Converts a property value of type T to an integer.
 */
namespace Elteno.Dxp.Application.Visuals
{
	internal delegate int PropertyValueConverter<T>(T value);
}
