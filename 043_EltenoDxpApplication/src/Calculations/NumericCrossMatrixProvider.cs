using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using log4net;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.NumericDataSet;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Calculations {
	/// <summary>
	/// Provides the data of a line chart visual as a numeric cross matrix.
	/// The visual is set up without active filtering and marking when the
	/// provider is created.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(10, 10)]
	[Serializable]
	internal sealed class NumericCrossMatrixProvider : DocumentNode {

		/// <summary>
		/// Base class for persistence property names.
		/// This pattern is to prevent external code from
		/// accessing property names directly.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>Default constructor</summary>
			protected PropertyNames() { }
		}

		private static readonly ILog Logger = LogManager.GetLogger(typeof(NumericCrossMatrixProvider));

		/// <summary>
		/// Class used for private property names to avoid conflicts with
		/// externally declared property names
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {

			/// <summary>Default constructor</summary>
			protected PrivatePropertyNames() { }

			/// <summary>Key for <see cref="LineChart"/>.</summary>
			public static readonly PropertyName LineChart = CreatePropertyName("LineChart");

			/// <summary>Key for <see cref="PersistentPlotView"/>.</summary>
			public static readonly PropertyName PersistentPlotView = CreatePropertyName("PersistentPlotView");
		}

		private readonly UndoableProperty<Visual> lineChart;
		private readonly UndoableProperty<PersistentPlotView> persistentPlotView;

		/// <summary>
		/// Constructor used to create a NumericCrossMatrixProvider for a visual
		/// </summary>
		/// <param name="visual">The visual to calculate the numeric cross matrix for</param>
		/// <param name="document">The document containing the visual</param>
		public NumericCrossMatrixProvider(Visual visual, Document document) {
			// The plot view is created from the visual before the visual becomes a property of
			// this node.
			CreateProperty(PrivatePropertyNames.PersistentPlotView, out persistentPlotView, new PersistentPlotView(visual, document));
			CreateProperty(PrivatePropertyNames.LineChart, out lineChart, visual);
			// The chart is set to ignore active filtering, marking and its own filterings, so the
			// matrix covers all rows.
			LineChart.Data.UseActiveFiltering = false;
			LineChart.Data.MarkingReference = null;
			LineChart.Data.Filterings.ReplaceAll(new DataSelection[0]);
		}

		/// <summary>
		/// Restore constructor
		/// </summary>
		private NumericCrossMatrixProvider(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			DeserializeProperty(info, context, PrivatePropertyNames.PersistentPlotView, out persistentPlotView);
			DeserializeProperty(info, context, PrivatePropertyNames.LineChart, out lineChart);
		}

		/// <summary>
		/// Gets a list of <see cref="DataColumn"/> that this calculation depends on.
		/// </summary>
		public IList<DataColumn> ColumnDependencies {
			get {
				List<DataColumn> dependencies = new List<DataColumn>();

				LineChart visual = LineChart;
				if (visual != null) {
					if (PersistentPlotView != null) {
						// The transformation is dependent on the axis column references of the RowTransformation.
						dependencies.AddRange(PersistentPlotView.GetColumnDependencies(visual));
					}

					// Find column depedencies in calculated columns.
					dependencies.AddRange(visual.DataConfiguration.FindUsedReferences(true));
				}
				return dependencies;
			}
		}

		/// <summary>
		/// Provides additional filtering selection dependencies for this calculation.
		/// </summary>
		public IList<DataFilteringSelection> DataFilteringSelectionDependencies {
			get {
				var dependencies = new List<DataFilteringSelection>();

				if (PersistentPlotView != null) {
					var selection = PersistentPlotView.FilterSelection;
					if (selection != null) {
						dependencies.Add(selection);
					}
				}

				return dependencies;
			}
		}

		/// <summary>
		/// Provides additional marking selection dependencies for this calculation.
		/// </summary>
		public IList<DataMarkingSelection> DataMarkingSelectionDependencies {
			get {
				var dependencies = new List<DataMarkingSelection>();

				var lineChartVisual = LineChart;

				if (lineChartVisual != null) {
					DataSelection filteringMarkingSelection = null;
					if ((PersistentPlotView != null) && (PersistentPlotView.FilterSelection != null)) {
						// The plot view's first marking is left out only when it has a filter
						// selection.
						filteringMarkingSelection = PersistentPlotView.Marking[0];
					}

					// Add the dependent data selections from the chart.
					foreach (var filteringSelection in lineChartVisual.Data.Filterings) {
						var markingSelection = filteringSelection as DataMarkingSelection;
						// The comparison is by reference, so only the plot view's own marking
						// object is left out. Other marking selections in the chart's filterings
						// stay as dependencies.
						if (markingSelection != null && (object)filteringMarkingSelection != (object)markingSelection) {
							dependencies.Add(markingSelection);
						}
					}
				}

				return dependencies;
			}
		}

		/// <summary>
		/// The visual that this lines provider is calculation columns for
		/// </summary>
		public LineChart LineChart {
			get {
				// The value is null after Clear and stays null until it is set again.
				if (lineChart.Value == null) {
					return null;
				}
				return lineChart.Value.As<LineChart>();
			}
		}

		public NumericDataSet NumericDataSet {
			get {
				var lineChart = LineChart;
				if (lineChart == null) {
					return null;
				}

				var dataView = lineChart.PlotDataModel.View as DataView2;
				if (dataView == null) {
					return null;
				}

				bool showIndividualScaling = lineChart.ShowIndividualScaling;
				bool logScaling = !showIndividualScaling && lineChart.YAxis.TransformType == AxisTransformType.Log10;
				bool breakOnEmpty = !lineChart.BreakOnEmpty;
				bool doLogTransformOnYAxis = lineChart.XAxis.TransformType == AxisTransformType.Log10;

				return new NumericDataSet(dataView, logScaling, showIndividualScaling, breakOnEmpty, doLogTransformOnYAxis);
			}
		}

		/// <summary>
		/// The persistent plot view
		/// </summary>
		private PersistentPlotView PersistentPlotView {
			get {
				return persistentPlotView.Value;
			}
		}

		/// <summary>
		/// Clears any references to chart
		/// </summary>
		public void Clear() {
			lineChart.Value = null;
		}

		public List<double> CalculateAverageMasterFromMarked(IndexSet markedRows) {
			// Filter selections are set up before the data set is read. This throws if the chart
			// has no data configuration.
			InitFilterSelections();
			NumericDataSet dataSet = NumericDataSet;
			// No data set, or a continuous X axis with more than 1000 columns, gives an empty list
			// rather than one entry per column.
			if (dataSet == null || (dataSet.HasContinuousXAxis() && dataSet.ColumnCount > 1000)) {
				return new List<double>();
			}

			// The data set is transposed here. Each data set column is one output entry, and each
			// value array from GetValues holds one value per column.
			int nbrOfRows = dataSet.ColumnCount; // Row = master/column, column = feature i.e. this is transposed
			int[] counts = new int[nbrOfRows];
			double[] averages = new double[nbrOfRows];

			// Null values are skipped, so each average covers only the marked rows that hold a
			// value in that column.
			foreach (double?[] values in dataSet.GetValues(markedRows)) {
				for (int i = 0; i < values.Length; ++i) {
					if (values[i].HasValue) {
						averages[i] += values[i].Value;
						++counts[i];
					}
				}
			}

			double[] ret = new double[nbrOfRows];
			for (int i = 0; i < nbrOfRows; ++i) {
				// A column with no marked value has count 0 and sum 0, so its entry becomes 0/0,
				// which is NaN.
				ret[i] = averages[i] / counts[i];
			}
			return new List<double>(ret);
		}

		public void InitFilterSelections() {
			LineChart visual = LineChart;
			if (visual != null) {
				// The data manager might throw if the data configuration is null.
				// It is not subject to commit, making it also throw if called from here
				// during deserialization, so make the error more informative that the
				// default exception message.
				if (visual.DataConfiguration == null) {
					throw ExceptionHelper.InvalidOperation("Data configuration must not be null");
				}

				PersistentPlotView.InitFilterSelections(visual);
			}
		}

		/// <summary>
		/// Returns the feature of each row in the root table, or -1 where the row has none
		/// </summary>
		internal IEnumerable<int> GetFeatureForEachBaseRow() {
			// The sequence is lazy. Nothing is read until it is enumerated, and the chart state at
			// that time is used.
			var chart = LineChart;
			if (chart == null) {
				yield break;
			}
			var dataView = chart.PlotDataModel.View as DataView2WithHierarchies;
			if (dataView == null) {
				// A view without hierarchies yields -1 for every root table row.
				for (int i = 0; i < chart.Data.DataTableReference.RowCount; i++) {
					yield return -1;
				}
			} else {

				// A view without the feature column yields 0 for every row, which puts all rows in
				// one group.
				if (!dataView.ContainsColumn("Feature_Feature")) {

					for (int i = 0; i < chart.Data.DataTableReference.RowCount; i++) {
						yield return 0; // Matrix plot have no features so it should not be splitted up
					}
				}
				else {
					StringBuilder sb = new StringBuilder();
					Utilities.AppendIdentifier(sb, "Feature_Feature", dataView.GetName());
					// The base map and cursor are disposed only when enumeration ends or the
					// enumerator is disposed.
					using (var disposeCollection = new DisposableCollection()) {

						var baseMap = dataView.CreateBaseMap(disposeCollection);

						var queryString = baseMap.GetQueryForKMeans(ColumnExpressionParsed.Create(sb.ToString(), PreprocessorContext.Empty));
						var methodRegistry = dataView.Context.GetService<GlobalMethodRegistry>();
						var propRegistry = dataView.Context.GetService<IDataPropertyRegistry>();
						var session = dataView.Context.GetService<Elteno.Dxp.Data.Cxx.CxxSession>();

						var context = new QualifiedTypeCheckContext(methodRegistry, propRegistry, session);
						context.AddIncludingRelatedTables(dataView);


						QueryExpressionParsed parseTree = QueryExpressionParsed.Create(queryString);

						context.HorribleHackForFreeColumnsDoNotUse(parseTree);

						MetadataBuilder builder = new MetadataBuilder(propRegistry);
						builder.Add(dataView);
						builder.Add(dataView.GetRootTable().TableGroup);

						builder.HorribleHackForFreeColumnsDoNotUse(parseTree);

						var metaData = builder.Build();

						int currentInputIndex = 0;
						using (var RowCursor = new DataRowCursor2(parseTree, context, metaData, dataView.GetRootTable().Name)) {
							// Cursor 0 carries the feature id and cursor 1 carries the root row
							// index.
							var idCursor = (IDataRowCompatibleCursor<int>)RowCursor.Cursors[0];
							var rowCursor = (IDataRowCompatibleCursor<int>)RowCursor.Cursors[1];


							while (RowCursor.MoveNext()) {
								if (!rowCursor.IsCurrentValueValid) {
									throw new InvalidOperationException("Unexpected invalid rowindex");
								}

								int currentRow = rowCursor.CurrentValue;
								// Root row indices must arrive in ascending order. Each skipped
								// index is filled with -1 so that the output stays aligned with
								// root rows. For example, cursor rows 0 and 2 give id, -1, id.
								if (currentInputIndex == currentRow) {
									currentInputIndex++;
								}
								else {
									// A row index lower than the next expected one means rows came
									// back out of order or repeated, and validation fails.
									Robustness.Validate(currentInputIndex < currentRow, "NumericCrossMatrixProvider called with incorrect input data");
									while (currentInputIndex != currentRow) {
										currentInputIndex++;
										yield return -1;
									}
									currentInputIndex++;
								}

								// A row with no valid id is yielded as -1 and still uses up its
								// position.
								if (idCursor.IsCurrentValueValid) {
									yield return idCursor.CurrentValue;
								}
								else {
									yield return -1;
								}

							}

						}

						// Rows after the last one the cursor returned are padded with -1. With
						// RowCount 4 and a last cursor row of 1, two -1 values follow.
						int lastRow = chart.Data.DataTableReference.RowCount;
						// With zero rows nothing is padded.
						if (lastRow > 0) {
							while (currentInputIndex != lastRow) {
								currentInputIndex++;
								yield return -1;
							}

						}
					}
				}
			}

		}


		/// <summary>
		/// Returns the root table
		/// </summary>
		internal DataTable GetRootDataTable() {
			// Returns null when the chart has been cleared.
			LineChart vis = LineChart;
			if (vis == null) {
				return null;
			}
			return vis.Data.DataTableReference;
		}
		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="info"/> is <c>null</c>.</exception>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, persistentPlotView);
			SerializeProperty(info, context, lineChart);
		}
	}
}
