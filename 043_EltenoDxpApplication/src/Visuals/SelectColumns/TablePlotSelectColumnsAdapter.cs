/*
 * Lets the column selector show and edit the columns of a table plot. The selected columns come
 * from a continuous plot expression built from the plot's own columns and resolved against its
 * data table. That selected set is passed on when listing the columns that can still be picked,
 * and it is filtered by the search pattern. Add, remove, clear and reorder requests go directly to
 * the plot's column collection. The plot offers no aggregation or binning settings, and no choice
 * of data table.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Visuals.SelectColumns
{
	internal class TablePlotSelectColumnsAdapter : ISelectColumns
	{
		/// <summary>
		/// Filter text passed to the shared listing of available columns; it is fixed for the life
		/// of this adapter.
		/// </summary>
		private readonly string searchPattern;

		private readonly TablePlot plot;

		public bool IsAdditionalSettingsEnabled => plot.IsAggregationEnabled();

		/// <summary>
		/// Rebuilt on every read from the plot's current columns, so it never goes stale after the
		/// columns change.
		/// </summary>
		private PlotExpressionParsed PlotExpressions
		{
			get
			{
				ParsedExpressionListBuilder<ParsedPostAggregatingExpression> parsedExpressionListBuilder = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
				foreach (TableColumn tableColumn in plot.TableColumns)
				{
					// A column with no data column is treated as virtual and is referenced by its
					// bare name with an empty table part; data columns use their full qualified
					// name.
					ParsedColumnObject expression = ((tableColumn.DataColumn == null) ? ParsedSelectItem.Column(new QualifiedName(tableColumn.VirtualColumn.Name, string.Empty)) : ParsedSelectItem.Column(tableColumn.DataColumn.QualifiedName));
					parsedExpressionListBuilder.Add(new ParsedPostAggregatingExpression(expression, ImmutableList<ASTLayoutInformation>.Empty, ImmutableList<ParsedSelectItem>.Empty, null));
				}
				// A plot with no columns returns the shared empty expression rather than a
				// continuous expression over an empty list.
				if (parsedExpressionListBuilder.Count == 0)
				{
					return PlotExpressionParsed.EmptyContinuous;
				}
				ParsedContinuousPlotExpression parsedExpression = new ParsedContinuousPlotExpression(parsedExpressionListBuilder.Build());
				return new PlotExpressionParsed(parsedExpression, parsedExpression.PrettyPrint, UsedPreprocessorVariables.None);
			}
		}

		public TablePlotSelectColumnsAdapter(TablePlot plot, string searchPattern)
		{
			this.plot = plot;
			this.searchPattern = searchPattern;
		}

		public Trigger GetUpdateTrigger()
		{
			// When the plot's data table reference changes, the declarer follows it to the new
			// table's column collection, so adding or removing table columns also fires.
			Trigger trigger = Trigger.CreateMutablePropertyTrigger((DocumentNode)plot.Data, VisualizationData.PropertyNames.DataTableReference, OnChangeTableReferenceTrigger);
			// Fires on any change to the plot's column list, its appearance trigger, or the
			// referenced table and its columns.
			return Trigger.CreateCompositeTrigger(Trigger.CreateSubTreeTrigger((DocumentNode)plot.TableColumns, typeof(TableColumnCollection), new PropertyName[1] { TableColumnCollection.PropertyNames.Items }), plot.AppearanceTrigger, trigger);
		}

		public IEnumerable<DataTableItem> GetAvailableColumns()
		{
			DataTable dataTableReference = plot.Data.DataTableReference;
			if (dataTableReference != null)
			{
				// The current selection goes to the shared helper, which is told to list virtual
				// columns but not date parts or hierarchies.
				Set<DataTableItem> selectedColumns = new Set<DataTableItem>(GetSelectedColumns());
				return SelectColumnsAdapter.GetAvailableColumns(searchPattern, dataTableReference, null, new List<DataTableItem>(), new List<DataTableItem>(), selectedColumns, plot.VirtualColumnProducers.GetVirtualColums(), showVirtualColumns: true, showDateParts: false, showHierarchies: false);
			}
			// Without a data table, nothing is available and nothing is selected.
			return new List<DataTableItem>();
		}

		/// <summary>
		/// A table plot neither aggregates nor bins its columns, so there is no aggregation method
		/// to offer and the binning settings are the disabled defaults.
		/// </summary>
		public IEnumerable<SelectColumnsAdapter.AggregationMethodWrapper> GetAdditionalSettings(int[] selectedColumnIndices, out string commonAggregationMethod, out DataTable commonSelectedDataTable, out SelectColumnsAdapter.AutoBinSettings autoBinSettings)
		{
			commonAggregationMethod = null;
			commonSelectedDataTable = null;
			autoBinSettings = new SelectColumnsAdapter.AutoBinSettings(false, false, 0, 0, 0);
			return new List<SelectColumnsAdapter.AggregationMethodWrapper>();
		}

		/// <summary>
		/// A table plot shows its columns unaggregated; aggregation cannot be set.
		/// </summary>
		public void SetAggregationMethod(int[] columnIndices, string aggregationMethod)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Auto-binning cannot be set on a table plot, matching the disabled bin settings returned
		/// by GetAdditionalSettings.
		/// </summary>
		public void SetAutoBinning(bool autoBinning, int numberOfBins, int[] columnIndices)
		{
			throw new System.NotSupportedException();
		}

		public IEnumerable<DataTableItem> GetSelectedColumns()
		{
			DataTable dataTableReference = plot.Data.DataTableReference;
			if (dataTableReference != null)
			{
				return SelectColumnsAdapter.GetDataTableItemsFromExpressions(PlotExpressions, dataTableReference, plot.VirtualColumnProducers.GetVirtualColums());
			}
			return new List<DataTableItem>();
		}

		public IEnumerable<DataTable> GetAvailableDataTables()
		{
			// Yields an empty sequence, so no data table can be picked through this adapter.
			yield break;
		}

		public void Add(IEnumerable<DataTableItem> columns)
		{
			// If there is no data table, Add does nothing, not even open a transaction.
			if (plot.Data.DataTableReference != null)
			{
				// Services are fetched once here and then used for every column added inside the
				// transaction.
				ValueRendererRegistry registry = plot.Context.GetService<ValueRendererRegistry>();
				PreferenceManager preferenceManager = plot.Context.GetService<PreferenceManager>();
				plot.Transactions.ExecuteTransaction((Executor)delegate
				{
					using TransactionHandle transactionHandle = plot.BeginInternalTransaction();
					foreach (DataTableItem column in columns)
					{
						// The table reference is checked again for each item; if it has become
						// null, the remaining items are skipped.
						if (plot.Data.DataTableReference == null)
						{
							continue;
						}
						if (column is DataColumnDataTableItem { Column: var column2 })
						{
							// Data column items are matched by name against the current table's
							// columns, and a name that is not found is skipped.
							if (plot.Data.DataTableReference.Columns.TryGetValue(column2.Properties.Name, out var dataColumn))
							{
								plot.AddAndConfigureColumn(registry, preferenceManager, dataColumn);
							}
							continue;
						}
						// Any other item is matched to a virtual column by the first column name
						// in its expression. The first match is added, and an item with no match
						// adds nothing.
						foreach (VirtualColumn virtualColum in plot.VirtualColumnProducers.GetVirtualColums())
						{
							if (virtualColum.Name == ((AbstractExpression2)column.Expression).ColumnNamesQualified.First().Name)
							{
								plot.AddAndConfigureColumn(registry, preferenceManager, virtualColum);
								break;
							}
						}
					}
					transactionHandle.FlagForCommit();
				});
			}
		}

		public void Remove(int[] columnIndices)
		{
			// Indices are passed straight to the collection, so they must refer to positions in
			// the plot's column list.
			plot.TableColumns.RemoveAt(columnIndices);
		}

		public void RemoveAll()
		{
			plot.TableColumns.Clear();
		}

		public void MoveUp(int[] columnIndices)
		{
			plot.TableColumns.MoveUp(columnIndices);
		}

		public void MoveDown(int[] columnIndices)
		{
			plot.TableColumns.MoveDown(columnIndices);
		}

		private static Trigger OnChangeTableReferenceTriggerPrivate(DataTable dataTable)
		{
			return Trigger.CreatePropertyTrigger((DocumentNode)dataTable.Columns, new PropertyName[1] { DataColumnCollection.PropertyNames.Items });
		}

		/// <summary>
		/// Static and shared by every instance; it maps the referenced table to a trigger on that
		/// table's column items.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<DataTable> OnChangeTableReferenceTrigger = new ReferenceTriggerDeclarer<DataTable>(OnChangeTableReferenceTriggerPrivate);
	}
}
