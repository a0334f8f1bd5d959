/*
 * Text rendering hints numbered 0 to 5 by position, the same numbers as System.Drawing's
 * TextRenderingHint.
 */
using System;
using System.ComponentModel;
using System.Drawing.Text;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Enums
{
	[SystemEnumCopy(typeof(TextRenderingHint))]
	internal enum SfTextRenderingHint
	{
		SystemDefault,
		/// <summary>
		/// Both single-bit-per-pixel hints are marked Obsolete, so compiling any use of them warns,
		/// and EditorBrowsable Never hides them from code completion.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Obsolete("Do not use. Only supported by the System.Drawing backend. Skia backend will throw!")]
		SingleBitPerPixelGridFit,
		[EditorBrowsable(EditorBrowsableState.Never), Obsolete("Do not use. Only supported by the System.Drawing backend. Skia backend will throw!")]
		SingleBitPerPixel,
		AntiAliasGridFit,
		AntiAlias,
		ClearTypeGridFit
	}
}
