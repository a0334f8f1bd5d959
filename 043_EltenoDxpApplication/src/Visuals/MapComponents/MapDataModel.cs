using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	/// <summary>
	/// Contains methods to calculate the data model controlling how a Map layer is
	/// related to the main plot data model
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class MapDataModel
	{
		#region Constants

		/// <summary>
		/// Sentinel row indexes; valid row indexes are never negative, so any negative value means
		/// there is no single match.
		/// </summary>
		internal const int NoMapping = -1;
		internal const int MultipleMappings = -2;

		#endregion

		/// <summary>
		/// Calculate the row mappings between the Map table and the DataView for the plot.  In the 
		/// case that the map layer is based on the same data table that the plot is based on
		/// (most common), we skip this method and simply assume a 1 (view rowId) to 1 (map rowId)
		/// mapping.  This can happen if the canvas Table is the same as the Map Layer table, or if the
		/// Map Layer is based on a lookup table and there is no relation between the lookup table
		/// and the rest of the tables in the plot (leading to a cross-join).
		/// 
		/// There are two cases that cause multiple data view rows to map to the same map layer row.
		/// 
		/// Firstly, DataTable's can be the result of a left join between a left and a right table
		/// where there are multiple rows in the right table joined against the same
		/// left table row.  The dataview is then the cross join between the left table and every
		/// row in the right table for each row in the left table, and so contains a number of duplicated
		/// rows in that case.
		/// 
		/// Secondly, the geocoding axis may use a function to calculate the geocoding axis values
		/// that returns the same value for many different input values.  One common example of this is
		/// using the substring() function to compute the map region name.
		/// 
		/// In both cases, the Map data can end up being rendered multiple times, causing aliasing
		/// and flickering.  In this case, the map layer will be rendered just once, using the untranslated data
		/// to perform the filtering and rendering, since that isn't subject to cross-join or multiple
		/// mapping semantics.
		/// 
		/// Finally, the mapping is performed iteratively, allowing 'gaps' in the cross join to
		/// be ignored and matches to still be found - e.g. where the caller stops the caculation in the
		/// middle of a block of duplicated rows.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static void CalculateManyToManyMapchartMapping(MapLayer layer, out ImmutableChunkedList mapRowsResult, out ImmutableChunkedList viewRowsResult)
		{
			// Both lists stay empty on every early return, and callers read an empty list as no
			// mapping.
			ChunkedList<int> mapRows = new ChunkedList<int>();
			ChunkedList<int> viewRows = new ChunkedList<int>();
			mapRows.Clear();
			viewRows.Clear();

			MapChart mapChart = layer.Context.GetAncestor<MapChart>();
			DataView2 viewPlotDataModel = mapChart.PlotDataModel.View;

			// Fast case -- Just return the values in sequence
			// Only do this when both the main plot and map layer have the same process scope
			if (mapChart.Data.DataTableReference != null && mapChart.Data.DataTableReference.IsExternal && layer.DataRelation == null) 
			{
				mapRowsResult = new ImmutableChunkedList(mapRows, false);
				viewRowsResult = new ImmutableChunkedList(viewRows, false);
				return;
			}

			// Same table, or no relation at all: each view row maps through its __RowId__ column,
			// so the result is one-to-one.
			if (viewPlotDataModel != null && (mapChart.Data.DataTableReference == layer.DataTable || layer.DataRelation == null))
			{
				IDataColumn rowIdColumn = viewPlotDataModel.GetColumn("__RowId__");
				DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(viewPlotDataModel);
				ExpressionCursor<int> mapRowIndexCursor = cursorBuilder.Create<int>(rowIdColumn);
				ExpressionCursor<int> viewRowIndexCursor = cursorBuilder.CreateRowIndex();
				using (DataRowCursor2 mapRowIndexWalker = cursorBuilder.Build())
				{
					while (mapRowIndexWalker.MoveNext())
					{
						mapRows.Add(mapRowIndexCursor.CurrentValue);
						viewRows.Add(viewRowIndexCursor.CurrentValue);
					}
				}
				// The two lists are filled in the same loop, so position k in each describes the
				// same pair.
				mapRowsResult = new ImmutableChunkedList(mapRows, true);
				viewRowsResult = new ImmutableChunkedList(viewRows, true);
				return;
			}

			// Slow case -- mapping has to be done
			// The SQL here tries to iterate through the cross-join between the view and map tables
			// while stopping as soon as a match has been found.  If the two tables have been 
			// left-joined, then this is a cross-join for each row in the map table against
			// a single row in the view by this SQL.
			if (viewPlotDataModel == null || !layer.DataRelation.IsValid)
			{
				mapRowsResult = new ImmutableChunkedList(mapRows, false);
				viewRowsResult = new ImmutableChunkedList(viewRows, false);
				return;
			}
			string axisIdentifier = "Identifier";
			IDataColumn axis_0;
			// The join compares against the view's identifier axis columns; without level 0 there
			// is nothing to match on.
			if (!viewPlotDataModel.TryGetColumn(PlotDataModelNames.GetAxisLevelColumnName(axisIdentifier, 0), out axis_0))
			{
				mapRowsResult = new ImmutableChunkedList(mapRows, false);
				viewRowsResult = new ImmutableChunkedList(viewRows, false);
				return;
			}
			// Aliases and nested table names are random GUIDs so they cannot clash with real
			// column or table names.
			string viewRowIdColumnAlias = Guid.NewGuid().ToString();
			string mapRowIdColumnAlias = Guid.NewGuid().ToString();
			string mapTableProjectionNestedTableName = Guid.NewGuid().ToString();
			string viewTableProjectionNestedTableName = Guid.NewGuid().ToString();
			// Create the query
			StringBuilder sql = new StringBuilder();
			sql.Append("SELECT ");
			// The alias names look swapped: the map-side row index is selected under the view
			// alias and the reverse. The read loop below swaps them back.
			Utilities.AppendIdentifier(sql, mapRowIdColumnAlias, viewTableProjectionNestedTableName);
			sql.Append(" AS ");
			Utilities.AppendIdentifier(sql, mapRowIdColumnAlias);
			sql.Append(", ");
			Utilities.AppendIdentifier(sql, viewRowIdColumnAlias, mapTableProjectionNestedTableName);
			sql.Append(" AS ");
			Utilities.AppendIdentifier(sql, viewRowIdColumnAlias);
			sql.Append(" FROM ");
			sql.Append("(");

			bool isInLeftTable = layer.DataRelation.LeftTable == layer.DataTable;
			sql.Append("(SELECT ");
			List<string> lhsExpressionParts = new List<string>();
			List<string> rhsExpressionParts = new List<string>();
			string layerDataTableName = layer.DataTable.Name;
			string viewDataTableName = viewPlotDataModel.GetName();
			// When the layer table is the right side of the relation, the names are swapped so the
			// expression is renamed with the layer on the left.
			if (!isInLeftTable)
			{
				string tmpTableName = layerDataTableName;
				layerDataTableName = viewDataTableName;
				viewDataTableName = tmpTableName;
			}
			layer.DataRelation.ParsedExpressionWithRenamedLeftAndRightTableNames(layerDataTableName, viewDataTableName).GetExpressionParts(isInLeftTable ? layer.DataRelation.LeftTable.Name : layer.DataRelation.RightTable.Name, rhsExpressionParts, lhsExpressionParts, true);//LHS and RHS flipped as it depends on whether or not we're expanding the left or right table
			string separator = string.Empty;
			List<string> aliasedMapLayerProjections = new List<string>();
			foreach (string datable_col in lhsExpressionParts)
			{
				sql.Append(separator);
				separator = ", ";
				sql.Append(datable_col);
				string datableProjectionAlias = Guid.NewGuid().ToString();
				aliasedMapLayerProjections.Add(datableProjectionAlias);
				sql.Append(" AS ");
				Utilities.AppendIdentifier(sql, datableProjectionAlias);
			}
			sql.Append(", ");
			// _InternalRowIndex() gives each layer table row its row number, carried through the
			// join.
			sql.Append("_InternalRowIndex()");
			sql.Append(" AS ");
			Utilities.AppendIdentifier(sql, viewRowIdColumnAlias);
			sql.Append(" FROM ");
			Utilities.AppendIdentifier(sql, layer.DataTable.Name);
			sql.Append(") AS ");
			Utilities.AppendIdentifier(sql, mapTableProjectionNestedTableName);
			// A left outer join keeps layer rows that match no view row; their view index is null
			// and is stored as NoMapping.
			sql.Append(" LEFT OUTER JOIN ");
			sql.Append("(SELECT ");

			separator = string.Empty;
			List<string> aliasedPlotViewProjections = new List<string>();
			int colIndex = 0;
			foreach (string viewCol in rhsExpressionParts)
			{
				sql.Append(separator);
				separator = ", ";
				ColumnExpressionParsed expr = ColumnExpressionParsed.Create(viewCol);
				// Each column in the relation's right-hand part is renamed to the view axis level
				// column with the same position, so part k compares against level k.
				foreach (QualifiedName colRef in expr.ColumnNamesQualified)
				{
					expr = expr.RenameColumn(new QualifiedName(colRef.Name, viewPlotDataModel.GetName()), new QualifiedName(PlotDataModelNames.GetAxisLevelColumnName(axisIdentifier, colIndex), viewPlotDataModel.GetName()));
				}
				sql.Append(expr.PrettyPrint());
				string viewProjectionAlias = Guid.NewGuid().ToString();
				aliasedPlotViewProjections.Add(viewProjectionAlias);
				sql.Append(" AS ");
				Utilities.AppendIdentifier(sql, viewProjectionAlias);
				colIndex++;
			}

			sql.Append(", ");
			sql.Append("_InternalRowIndex()");
			sql.Append(" AS ");
			Utilities.AppendIdentifier(sql, mapRowIdColumnAlias);
			sql.Append(" FROM ");
			Utilities.AppendIdentifier(sql, viewPlotDataModel.GetName());
			// End nested query
			sql.Append(") AS ");
			Utilities.AppendIdentifier(sql, viewTableProjectionNestedTableName);
			sql.Append(" ON ");

			separator = string.Empty;
			for (int i = 0; i < aliasedMapLayerProjections.Count; i++)
			{
				sql.Append(separator);
				separator = " AND ";
				Utilities.AppendIdentifier(sql, aliasedMapLayerProjections[i], mapTableProjectionNestedTableName);
				// The <=> operator is used for each pair so that null values can also match.
				sql.Append(" <=> ");
				Utilities.AppendIdentifier(sql, aliasedPlotViewProjections[i], viewTableProjectionNestedTableName);
			}

			// Set up environments
			sql.Append(")");//End Join predicate
			QualifiedTypeCheckContext typecheckContext = QualifiedTypeCheckContext.Create(viewPlotDataModel);
			typecheckContext.Add(layer.DataTable);
			MetadataBuilder mdBuilder = new MetadataBuilder(((DocumentNode)viewPlotDataModel).Context.GetService<IDataPropertyRegistry>());
			mdBuilder.Add(viewPlotDataModel);
			mdBuilder.Add(layer.DataTable, true);
			using (DataRowCursor2 walker = new DataRowCursor2(sql.ToString(), typecheckContext, mdBuilder.Build(), layer.DataTable.Name))
			{
				IDataRowCompatibleCursor<int> mapRowIndexCursor = (IDataRowCompatibleCursor<int>)walker.Cursors[0];
				IDataRowCompatibleCursor<int> viewRowIndexCursor = (IDataRowCompatibleCursor<int>)walker.Cursors[1];
				while (walker.MoveNext())
				{
					// Cursor 0 holds the view-side index and cursor 1 the map-side index, so each
					// value goes into the list swapped back.
					mapRows.Add(viewRowIndexCursor.IsCurrentValueValid ? viewRowIndexCursor.CurrentValue : NoMapping);
					viewRows.Add(mapRowIndexCursor.IsCurrentValueValid ? mapRowIndexCursor.CurrentValue : NoMapping);
				}
			}
			// A join can repeat rows, so this mapping is never marked one-to-one.
			mapRowsResult = new ImmutableChunkedList(mapRows, false);
			viewRowsResult = new ImmutableChunkedList(viewRows, false);
		}

		/// <summary>
		/// Calculates, for each map chart layer, the number of rows that were mapped onto each feature in the
		/// layer (typically, only a single row is mapped to any given feature - you can make some odd plots
		/// where this isn't the case but for normal plots this will only be 1).
		/// </summary>
		/// <param name="mapLayer">Map layer to calculate the data for</param>
		/// <param name="featureMap">The in-memory or on-disk Elteno shape file</param>
		/// <param name="mapRows">The row mapping information, previouslt calculated</param>
		/// <param name="viewRows">The row mapping information, previoulsy calculated</param>
		/// <returns>A list containing an immutable list of integers - the number of rows per feature in the
		/// featureMap table.  The immutable list might be null indicating that the list is just the identity
		/// mapping -i.e. each element has 1 row in the view mapped to it.</returns>
		[DoNotUseOutsideAssembly]
		internal static ImmutableList<ImmutableChunkedList> ComputeMapToViewIndexesForAllFeatures(
			MapLayer mapLayer,
			FeatureMap featureMap,
			IList<int> mapRows,
			IList<int> viewRows)
		{
			// With no feature map, all rows fall into a single feature 0.
			int featureCount = featureMap == null ? 1 : featureMap.FeatureCount;
			IList<int> rowToFeatureMapping = featureMap == null ? null : featureMap.GetFeatureIndexesForAllRows();

			PlotDataModel mainPlotModel = mapLayer.Context.GetService<PlotDataModel>();
			DataTable mainPlotModelBaseTable = mainPlotModel.BaseTable;
			DataView2WithHierarchies mainPlotModelDataView = mainPlotModel.View;

			// Each per-feature list has one slot per layer table row, and each slot starts as
			// NoMapping.
			int viewRowCount = mapLayer.DataTable.RowCount;
			ChunkedList<ChunkedList<int>> mapToViewRowIndexes = new ChunkedList<ChunkedList<int>>(featureCount);

			// Every feature begins as one-to-one and loses that flag once one of its slots is hit
			// twice.
			IndexSet oneToOneMappingForFeature = new IndexSet(featureCount, true);

			for (int i = 0; i < featureCount; i++)
			{
				ChunkedList<int> list = new ChunkedList<int>(viewRowCount);
				mapToViewRowIndexes.Add(list);
				for (int j = 0; j < viewRowCount; j++)
				{
					list.Add(NoMapping);
				}
			}

			if (mainPlotModelDataView != null && (mapLayer.DataTable == mainPlotModelBaseTable || (mapLayer.DataRelation != null && mapLayer.DataRelation.IsValid)))
			{
				for (int rowIdx = 0; rowIdx < mapRows.Count; ++rowIdx)
				{
					int mapRowIndex = mapRows[rowIdx];
					int viewRowIndex = viewRows[rowIdx];
					if (mapRowIndex != NoMapping && viewRowIndex != NoMapping)
					{
						// The feature is looked up by the view row index, so the feature map must
						// cover every view row index that appears.
						int featureIdx = (featureMap == null ? 0 : rowToFeatureMapping[viewRowIndex]);
						// A second hit on the same slot sets it to MultipleMappings, and later
						// hits leave it there.
						if (mapToViewRowIndexes[featureIdx][mapRowIndex] != NoMapping)
						{
							oneToOneMappingForFeature[featureIdx] = false;
							mapToViewRowIndexes[featureIdx][mapRowIndex] = MultipleMappings;
						}
						else
						{
							mapToViewRowIndexes[featureIdx][mapRowIndex] = viewRowIndex;
						}
					}
				}
			}

			ImmutableListBuilder<ImmutableChunkedList> builder = new ImmutableListBuilder<ImmutableChunkedList>();
			for (int i = 0; i < featureCount; i++)
			{
				builder.Add(new ImmutableChunkedList(mapToViewRowIndexes[i], oneToOneMappingForFeature[i]));
			}
			return builder.Build();
		}

		/// <summary>
		/// Converts from indexes that reference the main plot model index space to indexes that
		/// reference the map table.  The method uses intermediate mapping indexes to perform the conversion
		/// </summary>
		/// <param name="viewRowsToTranslate">A list of rows in the main plot data model</param>
		/// <param name="layer">The map layer</param>
		/// <param name="mapRows">A reference list used for creating a map between the main plot model and the map table</param>
		/// <param name="viewRows">A second reference list used for creating a map between the main plot model and the map table</param>
		/// <returns>A list of rows in the index space of the map table.  This corresponds to the list passed in.</returns>
		internal static IndexSet ConvertViewRowsToMapRows(
			IndexSet viewRowsToTranslate,
			MapLayer layer,
			IList<int> mapRows,
			IList<int> viewRows)
		{
			// Same condition the mapping was built under; in any other case the result is an empty
			// set.
			if (layer.Context.GetAncestor<Visualization>().Data.DataTableReference == layer.DataTable ||
			    (layer.DataRelation != null && layer.DataRelation.IsValid))
			{
				if (viewRows.Count > 0)
				{
					IndexSetBuilder mapTableIndices = new IndexSetBuilder(layer.DataTable.RowCount);
					for (int i = 0; i < viewRows.Count; i++)
					{
						// Negative entries are NoMapping or MultipleMappings, so they are skipped
						// before any lookup.
						if (viewRows[i] >= 0)
						{
							// A view row that maps to several map rows marks all of them.
							if (viewRowsToTranslate[viewRows[i]] && mapRows[i] >= 0)
							{
								mapTableIndices.AddIndex(mapRows[i]);
							}
						}
					}
					return mapTableIndices.Build();
				}
			}
			// The empty set still has the layer table size, so callers can index it by map row.
			return new IndexSet(layer.DataTable.RowCount, false);
		}
	}
}
