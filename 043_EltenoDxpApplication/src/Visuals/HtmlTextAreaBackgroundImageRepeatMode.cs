/*
 * Repeat, RepeatX, RepeatY or NoRepeat tiling for a text area background image.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals
{
	[PersistenceVersion(13, 0)]
	internal enum HtmlTextAreaBackgroundImageRepeatMode
	{
		Repeat,

        RepeatX,

        RepeatY,

        NoRepeat,
	}
}
