/*
 * Lists two font variants, normal and small caps, with explicit values.
 */
namespace Elteno.Dxp.Framework.Styles
{
	internal enum FontVariant
	{
		Normal = 0,

		SmallCaps = 1
	}
}
