/*
 * Left, center or right placement of a text area background image.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals
{
	[PersistenceVersion(13, 0)]
	internal enum HtmlTextAreaBackgroundImageHorizontalPosition
	{
		Left,

		Center,

		Right,
	}
}
