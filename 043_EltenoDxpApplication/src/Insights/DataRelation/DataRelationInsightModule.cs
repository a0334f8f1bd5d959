using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Application.Insights.DataRelation
{
	/// <summary>
	/// Proposes a link from the selected column to each eligible table not yet reachable from its
	/// table, at most one insight per such table.
	/// </summary>
	internal class DataRelationInsightModule : AllTablesInsightModule
	{
		internal DataRelationInsightModule(DataTableCollection dataTables)
			: base(dataTables)
		{
		}

		/// <summary>
		/// Copy constructor used by CloneCore so each clone starts from the same table collection.
		/// </summary>
		internal DataRelationInsightModule(DataRelationInsightModule original)
			: base(original)
		{
		}

		public override InsightModuleBase CloneCore()
		{
			return new DataRelationInsightModule(this);
		}

		internal override Trigger GetConditionalRestartTrigger()
		{
			// Restarts when the base trigger fires, when a column is renamed or retyped, or when
			// columns are added or removed anywhere under the model.
			return Trigger.CreateCompositeTrigger(new Trigger[] { base.GetConditionalRestartTrigger(),
				Trigger.CreateSubTreeTrigger(Model, typeof(DataColumn), DataColumn.PropertyNames.Name, DataColumn.PropertyNames.DataType),
				Trigger.CreateSubTreeTrigger(Model, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items)
			});
		}

		internal override object GetConditionalRestartState()
		{
			// The hash covers only eligible columns in eligible tables, so changes elsewhere leave
			// the state equal and cause no restart.
			HashValueBuilder hashBuilder = HashValueBuilder.CreateHashValueBuilder();

			foreach (DataTable table in GetValidTables(Model))
			{
				foreach (DataColumn column in table.Columns.Where(IsValidColumn))
				{
					hashBuilder.Add(column.DocumentNodeId);
					hashBuilder.Add(column.Name);
					hashBuilder.Add(column.DataType);
				}
			}

			return hashBuilder.Build();
		}

		protected override bool AcceptsInputCore(InsightInput input)
		{
			// Linking needs at least two tables; inputs with no columns or with a handle whose
			// node is gone are rejected.
			if (Model.Count > 1 && input.Columns.Any())
				return input.Columns.All(handle => handle.Node != null);
			return false;
		}

		/// <summary>
		/// Insight only considers tables that are not external cubes, not hidden geocoding tables and that are included in axis controls.
		/// </summary>
		/// <param name="tableCollection">DataTableCollection</param>
		/// <returns>List of eligible tables</returns>
		private static IEnumerable<DataTable> GetValidTables(DataTableCollection tableCollection)
		{
			// These filters apply to the candidate tables only; the selected column's own table is
			// checked separately and only for being an external cube.
			return tableCollection.Where(t => !t.IsExternalCube && !t.IsHiddenGeocodingTable && t.IncludeInAxisControls);
		}

		/// <summary>
		/// Insight only considers non hierarchy columns that are string or integer type.
		/// </summary>
		/// <param name="column">DataColumn</param>
		/// <returns>Valid or invalid column</returns>
		private static bool IsValidColumn(DataColumn column)
		{
			// Hierarchy columns and types other than string or integer are never offered as either
			// side of a link.
			return !column.IsHierarchyColumn && (column.DataType == DataType.String || column.DataType.IsInteger);
		}

		internal override Insight[] ExecuteCore(InsightInput input)
		{
			// Data Relation insight run when we right click a column.
			// Not suitable while inputting all columns.
			if (input.Columns.Length != 1)
				return null;

			// Licence not available
			LicenseManager licenseManager = Model.Context.GetService<LicenseManager>();
			// Without the table-management licence no link can be made, so nothing is suggested.
			if (!LicensedFeatures.ManageDataTables.IsEnabled(licenseManager))
				return null;

			List<Insight> result = new List<Insight>();

			// This column will be left hand side of the inequality(rhs) for the matching path and therefore avoid single column double size cases.
			DataColumn lhsColumn = input.Columns[0].Node;

			// Check input columns for validity
			if (IsValidColumn(lhsColumn)) // if data column != valid: does not continue look for rhs
			{
				// Check interested table for validity
				DataTable interestedTable = lhsColumn.Context.GetAncestor<DataTable>();
				// The selected column's table is skipped only when it is an external cube; being
				// hidden or excluded from axis controls does not block it.
				if (!interestedTable.IsExternalCube)
				{
					// Get source table collection
					DataTableCollection sourceCollection = lhsColumn.Context.GetAncestor<DataTableCollection>();

					// A valid column combination is found if there is a valid route between from lhs table to rhs table each column from rhs table has to be checked if a valid route is to be found
					foreach (DataTable rhsTable in GetValidTables(sourceCollection))
					{
						// Get route including invalid relations
						if (!sourceCollection.GetRouteIncludingInvalidRelations(interestedTable, rhsTable, null, out var _))
						{
							// Only the first matching column is taken, so a table with several
							// candidates still yields one insight.
							DataColumn rhsColumn = rhsTable.Columns.Where(c => DataRelationInsight.IsValidInsight(lhsColumn, c)).FirstOrDefault();
							// Tables whose route check succeeds, including the selected table
							// itself when a route to itself exists, get no insight.
							if (rhsColumn != null)
							{
								// We know there exists valid relational column combination(s) between 2 tables that will result in same DataRelationInsight.
								result.Add(new DataRelationInsight(lhsColumn, rhsColumn));
							}
						}
					}
				}
			}
			// Returns an empty array when the column or its table is not eligible, but null for
			// multi-column input or a missing licence.
			return result.ToArray();
		}
	}
}
