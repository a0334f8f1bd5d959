using System;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	/// <summary>
	/// Provides items that need to be calculated once prior to rendering a map chart layer, which will
	/// then be used by all the render components.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class MapChartRenderContext
	{
		/// <summary>
		/// The X Axis data for the map
		/// 
		/// This can be a null reference if the Map Layer has no Axes property values specified.  This
		/// is valid for backwards compatibility in that the geocoding axis is calculated on render time if
		/// not configured in the properties
		/// </summary>
		private IDataColumn xColumn;

		/// <summary>
		/// The Y Axis data for the map
		/// 
		/// This can be a null reference if the Map Layer has no Axes property values specified.  This
		/// is valid for backwards compatibility in that the geocoding axis is calculated on render time if
		/// not configured in the properties
		/// </summary>
		private IDataColumn yColumn;

		/// <summary>
		/// Indicates whether the rendering code should render all Features once, or should render once
		/// for each mapped row.
		/// 
		/// This is useful when the paths being plotted on a map use columns that are completely detatched
		/// from the rows in the data - e.g. multi-source hierarchy markings.  In this case, there is no mapping
		/// between rows and that marking needs to be rendered once, regardless of the nubmer of rows
		/// </summary>
		[NonSerialized]
		private bool skipRowMapping;

		/// <summary>
		/// Contains the Rectangle within the tile, denoting where the map will be drawn.  This is typically
		/// a rectangle the entire size of the tile (0, 0, 256, 256) but will be smaller when there is some
		/// margin to leave white space around the edges (e.g. when printing)
		/// </summary>
		[NonSerialized]
		private RectangleF destinationRectangle;

		/// <summary>
		/// When true, features are drawn once rather than once per mapped row.
		/// </summary>
		public bool SkipRowMapping
		{
			get { return skipRowMapping; }
			set { skipRowMapping = value; }
		}

		/// <summary>
		/// Usually the full tile, for example 0, 0, 256, 256, and smaller when a margin is kept.
		/// </summary>
		public RectangleF DestinationRectangle
		{
			get { return destinationRectangle; }
			set { destinationRectangle = value; }
		}

		/// <summary>
		/// May be null when the layer has no axes set; callers must handle that case.
		/// </summary>
		public IDataColumn XColumn
		{
			get
			{
				return xColumn;
			}
			set
			{
				xColumn = value;
			}
		}

		public IDataColumn YColumn
		{
			get
			{
				return yColumn;
			}
			set
			{
				yColumn = value;
			}
		}
	}
}
