using System;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Factory for the DataPanel.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataPanelFactory : PanelFactory<DataPanel>
	{
		/// <summary>
		/// The panel docks first in the left region and is gated by the DataPanel license feature.
		/// </summary>
		public DataPanelFactory()
			: base(
				PanelTypeIdentifiers.DataPanel, 
				() => Resources.DataPanelTitle, 
				() => Resources.DataPanelMenuText, 
				null, 
				new DockingPlacement(PanelRegion.Left, 0), 
				PanelState.Docked, 
				LicensedFeatures.DataPanel, 
				null,
				serviceProvider => new DataPanel()) 
		{
		}


		/// <summary>
		/// Whether the Panel should be visible in a menu showing open panel actions.
		/// </summary>
		/// <param name="serviceProvider">Service provider.</param>
		public override bool IsUserActionVisible(IServiceProvider serviceProvider)
		{
			return true;
		}
	}
}
