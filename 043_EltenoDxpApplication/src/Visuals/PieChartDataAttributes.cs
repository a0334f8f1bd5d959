/*
 * Holds the render context, panel, plot, color and sector size axes, current sector and details
 * used for pie chart layout and rendering. Every member is a plain get and set with no checks. In
 * PieChart.GetToolTipsForPies, one comes from the pie marker and its panel's Rows are set to a
 * single pie's rows before the layout is asked for.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// PieChart specific data attributes.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class PieChartDataAttributes
	{
		RenderContext renderContext;
		Plot2dPanel panel;
		Visualization plot;
		ColorAxis colorAxis;
		/// <summary>
		/// This field backs the SectorSizeAxis property.
		/// </summary>
		SectorSizeAxis yAxis;
		PieChartSectorInformation currentSector;
		Details details;

		/// <remarks />
		public RenderContext RenderContext
		{
			get { return this.renderContext; }
			set { this.renderContext = value; }
		}

		/// <remarks />
		public Plot2dPanel Panel
		{
			get { return this.panel; }
			set { this.panel = value; }
		}

		/// <remarks />
		public Visualization Plot
		{
			get { return this.plot; }
			set { this.plot = value; }
		}

		/// <remarks />
		public ColorAxis ColorAxis
		{
			get { return this.colorAxis; }
			set { this.colorAxis = value; }
		}

		/// <remarks />
		public SectorSizeAxis SectorSizeAxis
		{
			get { return this.yAxis; }
			set { this.yAxis = value; }
		}

		internal PieChartSectorInformation CurrentSector
		{
			get { return this.currentSector; }
			set { this.currentSector = value; }
		}

		/// <remarks />
		public Details Details
		{
			get { return this.details; }
			set { this.details = value; }
		}
	}
}
