using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Selections {
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Properties;

	/// <summary>
	/// Visits a selection and transforms it with a ReplaceData.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ReplaceDataTransformSelectionVisitor : TransformSelectionVisitor
	{
		private readonly bool fillNewValues;
		private readonly PrimaryKeyColumnsMapping ra;
		private readonly DataTable dataTable;
		
		/// <summary>
		/// Constructs the visitor.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="ra">The mapping between old and new rows.</param>
		/// <param name="fillNewValues">If the new values should be selected or deselected.</param>
		public ReplaceDataTransformSelectionVisitor(DataTable dataTable, PrimaryKeyColumnsMapping ra, bool fillNewValues)
		{
			this.fillNewValues = fillNewValues;
			this.ra = ra;
			this.dataTable = dataTable;
		}

		public override void Visit(IndexSetSelection selection)
		{
			// This is read even if invalid, so a stale set can still be checked against the old
			// row count.
			IndexSet indexSet = selection.GetIndexSetEvenIfInvalid(dataTable);
			
			// The data will have the same row count as the table, so the assert check is that the old row count matches.
			if (indexSet.Capacity != ra.OldRowCount)
			{
				indexSet = new IndexSet(ra.OldRowCount, fillNewValues);
				string summary = Resources.ReplaceDataIndexSetSelectionIssues;
				string detailed = Resources.ReplaceDataIndexSetSelectionIssuesSummary;
				string description = Resources.ReplaceDataIndexSetSelectionIssuesDescription;
				dataTable.Context.GetService<NotificationService>()?.AddWarningNotification(summary, detailed, description);
			}
			
			// The result is made read-only before wrapping, as selections here are treated as
			// immutable.
			IndexSet groundWork = this.ra.GetNewRowIndexes(indexSet, fillNewValues).SetReadOnly();
			CommitTranslate(new IndexSetSelection(groundWork, selection));
		}
	}
}
