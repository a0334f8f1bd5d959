namespace Elteno.Dxp.Web
{
	using System;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Web.Export;
	using Elteno.Dxp.Web.Forms;

	/// <summary>
	/// Contains the Webclient-types extensions methods for <see cref="ViewRegistry"/>
	/// </summary>
	internal static class ViewRegistryWebControlExtensions
	{
		/// <summary>
		/// Registers the scatterplot 3d web control view type in <paramref name="viewRegistry"/>
		/// </summary>
		/// <remarks>
		/// This method is an extension method for the class <see cref="ViewRegistry"/>
		/// </remarks>
		public static void RegisterScatterPlot3DWebControl(this ViewRegistry viewRegistry, Type viewType)
		{
			// The registry is keyed by view kind and visual type; WebControlBase marks this entry
			// as the on-screen web view, so it stays separate from the export entry for
			// ScatterPlot3D.
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(ScatterPlot3D), viewType);
		}

		/// <summary>
		/// Registers the scatterplot 3d export view type in <paramref name="viewRegistry"/>
		/// </summary>
		/// <remarks>
		/// This method is an extension method for the class <see cref="ViewRegistry"/>
		/// </remarks>
		public static void RegisterScatterPlot3DExportControl(this ViewRegistry viewRegistry, Type exportViewType)
		{
			// IVisualContentExportView keys the export entry, so exporting a ScatterPlot3D
			// resolves to exportViewType rather than the on-screen control.
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(ScatterPlot3D), exportViewType);
		}
	}
}
