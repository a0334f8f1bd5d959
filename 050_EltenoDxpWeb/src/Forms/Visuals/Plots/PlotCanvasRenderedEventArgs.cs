/*
 * Event data carrying a dispose handle to the visual view context of a rendered plot canvas; the
 * handle is set once in the constructor and cannot be replaced afterwards.
 */
using System;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal sealed class PlotCanvasRenderedEventArgs : EventArgs
	{
		public PlotCanvasRenderedEventArgs(DisposeHandle<VisualViewContext> handle)
		{
			ViewContextHandle = handle;
		}

		public DisposeHandle<VisualViewContext> ViewContextHandle { get; private set; }
	}
}
