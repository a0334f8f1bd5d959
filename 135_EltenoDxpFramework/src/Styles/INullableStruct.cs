/*
 * Lets a struct report, through IsNull, that it holds no value.
 */
namespace Elteno.Dxp.Framework.Styles
{
	internal interface INullableStruct
	{
		bool IsNull { get; }
	}
}
