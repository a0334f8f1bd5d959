using System.Diagnostics;
using System.Diagnostics.Contracts;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	public sealed partial class BoxPlot
	{
		#region PanelLayout

		/// <summary>
		/// Gets the layout of the specified panel.
		/// </summary>
		/// <param name="panel">A <see cref="Plot2dPanel"/>.</param>
		/// <returns>The layout of the specified panel.</returns>
		[DoNotUseOutsideAssembly]
		internal PanelLayout GetPanelLayout( Plot2dPanel panel )
		{
			// The layout is built lazily and cached on the panel; rendering clears it to force a
			// rebuild.
			if ( panel.CustomData == null )
			{
				PanelLayout panelLayout = BuildPanelLayout( panel );
				panel.CustomData = panelLayout;
			}
			// CustomData must hold only a PanelLayout for this plot, or the cast below throws.
			Debug.Assert( panel.CustomData is PanelLayout );
			return (PanelLayout) panel.CustomData;
		}

		#endregion
	}
}
