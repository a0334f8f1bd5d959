/*
 * Text alignment values numbered 0 to 2 by position, the same numbers as System.Drawing's
 * StringAlignment.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Enums
{
	[Serializable]
	[SystemEnumCopy(typeof(StringAlignment))]
	internal enum SfStringAlignment
	{
		Near,
		Center,
		Far
	}
}
