/*
 * Backend text layout settings (alignment along and across lines, format flags and trimming) that
 * DrawString and MeasureString read through SfStringFormat.
 */
using System;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IStringFormatImpl : IDisposable, IGraphicsBackendAware
	{
		SfStringAlignment Alignment { get; set; }
		SfStringFormatFlags FormatFlags { get; set; }
		SfStringAlignment LineAlignment { get; set; }
		SfStringTrimming Trimming { get; set; }
	}
}
