/*
 * Mirrors System.Drawing's SmoothingMode with the same numbers: Default 0, HighSpeed 1,
 * HighQuality 2, None 3, AntiAlias 4, and Invalid -1.
 */
using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Enums
{
	[SystemEnumCopy(typeof(SmoothingMode))]
	internal enum SfSmoothingMode
	{
		Default,
		/// <summary>
		/// Obsolete makes the compiler warn on any use of this member, and EditorBrowsable Never
		/// hides it from code completion.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Obsolete("Do not use. Only supported by the System.Drawing backend. Skia backend will throw!")]
		HighSpeed,
		HighQuality,
		None,
		AntiAlias,
		[EditorBrowsable(EditorBrowsableState.Never), Obsolete("Do not use. Only supported by the System.Drawing backend. Skia backend will throw!")]
		Invalid = -1
	}
}
