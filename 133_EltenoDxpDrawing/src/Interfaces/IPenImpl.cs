/*
 * Backend pen made by CreatePen from a colour and width; its colour, width, dash style, caps,
 * join, miter limit and compound array can all be changed afterwards.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IPenImpl : IDisposable
	{
		Color Color { get; set; }

		float[] CompoundArray { get; set; }

		SfDashStyle DashStyle { get; set; }

		SfLineCap EndCap { get; set; }

		SfLineJoin LineJoin { get; set; }

		float MiterLimit { get; set; }

		SfLineCap StartCap { get; set; }

		float Width { get; set; }
	}
}
