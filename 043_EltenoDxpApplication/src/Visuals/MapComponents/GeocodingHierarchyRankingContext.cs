/*
 * Bundles the three inputs used when ranking geocoding hierarchies into a read-only object: the
 * data table, the expected map column types and the parsed geocoding axis expression. They are
 * either read from a layer visualization or passed in directly.
 */
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class GeocodingHierarchyRankingContext
	{
		private readonly DataTable dataTable;
		private readonly IEnumerable<MapDataSourceColumn> geocodingTableExpectedMapColumnTypes;
		private readonly PlotExpressionParsed geocodingAxisPlotExpression;

		public GeocodingHierarchyRankingContext(LayerVisualization layerVisualization)
		{
			// The data table reference and the axis expression are captured once here, so later
			// changes to the layer are not seen by this context.
			dataTable = layerVisualization.Data.DataTableReference;
			geocodingTableExpectedMapColumnTypes = layerVisualization.GetGeocodingTableExpectedMapColumnTypes();
			geocodingAxisPlotExpression = layerVisualization.GeocodingAxis.PlotExpression;
		}
		/// <summary>
		/// Performs no null checks; each value is stored exactly as given.
		/// </summary>
		public GeocodingHierarchyRankingContext(DataTable dataTable, IEnumerable<MapDataSourceColumn> geocodingTableExpectedMapColumnTypes, PlotExpressionParsed geoPlotExpression)
		{
			this.dataTable = dataTable;
			this.geocodingTableExpectedMapColumnTypes = geocodingTableExpectedMapColumnTypes;
			this.geocodingAxisPlotExpression = geoPlotExpression;
		}

		public PlotExpressionParsed GeocodingAxisPlotExpression
		{
			get { return geocodingAxisPlotExpression; }
		}

		public IEnumerable<MapDataSourceColumn> GeocodingTableExpectedMapColumnTypes
		{
			get { return geocodingTableExpectedMapColumnTypes; }
		}

		public DataTable DataTable
		{
			get { return dataTable; }
		}
	}
}
