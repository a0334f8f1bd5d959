using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using System;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// Represents a Column Values Line reference curve fitting model. The column values line
	/// is a line through a table's rows. The rows are sorted based on either the X, Y or any other
	/// column values. A LINE is always drawn on the plot.
	/// </summary>
	[Serializable]
	[ApiVersion("3.1.0")]
	[PersistenceVersion(6, 0)]
	public sealed class ColumnValuesLine : FittingModel, ITableReferenceFittingModel
	{
		/// <summary>
		/// Collection of property names associated with the <see cref="ColumnValuesLine"/> class. This class cannot be
		/// inherited outside of this assembly as the set of property names are not allowed to be extended.
		/// </summary>
		[ApiVersion("3.1.0")]
		public abstract class PropertyNames : FittingModel.PropertyNames
		{
			protected PropertyNames()
			{ }

			/// <summary>
			/// References the <see cref="DataTable"/> of the <see cref="ColumnValuesLine"/>.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName DataTableReference = CreatePropertyName("DataTableReference");

			/// <summary>
			/// References the x-values <see cref="DataColumn"/> of the <see cref="ColumnValuesLine"/>.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName XColumnReference = CreatePropertyName("XColumnReference");

			/// <summary>
			/// References the y-values <see cref="DataColumn"/> of the <see cref="ColumnValuesLine"/>.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName YColumnReference = CreatePropertyName("YColumnReference");

			/// <summary>
			/// References the sorting <see cref="DataColumn"/> of the <see cref="ColumnValuesLine"/>.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName SortColumnReference = CreatePropertyName("SortColumnReference");

			/// <summary>
			/// Break the line on empty values.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName BreakOnEmpty = CreatePropertyName("BreakOnEmpty");

			/// <summary>
			/// Whether the <see cref="ReferenceCurve.AffectAxisRanges"/> property of the <see cref="ColumnValuesLine"/> is on.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName AffectAxisRanges = CreatePropertyName("AffectAxisRanges");
			internal static readonly PropertyName SortByXValuesSelected = CreatePropertyName("SortByXValuesSelected");
			internal static readonly PropertyName TableRefreshChanged = CreatePropertyName("TableRefreshChanged");
		}

		internal const string LineBlobName = "MultiLine Binary Data";
		private static readonly StatelessDependencyDeclarer TableUpdateTrigger = TableUpdateTrigger_;
		private const string LineXMinName = "Line X-Range Minimum";
		private const string LineXMaxName = "Line X-Range Maximum";
		private const string LineYMinName = "Line Y-Range Minimum";
		private const string LineYMaxName = "Line Y-Range Maximum";

		private readonly UndoableCrossReferenceProperty<DataTable> dataTableReference;
		private readonly UndoableCrossReferenceProperty<DataColumn> xValuesColumnReference;
		private readonly UndoableCrossReferenceProperty<DataColumn> yValuesColumnReference;
		private readonly UndoableCrossReferenceProperty<DataColumn> sortColumnReference;
		private readonly UndoableProperty<bool> sortByXValuesSelected;
		private readonly UndoableProperty<bool> breakOnEmpty;
		private static readonly ReferenceTriggerDeclarer<DataColumn> RowValuesColumnReferenceTrigger = RowValuesColumnReferenceTrigger_;
		private static readonly ReferenceTriggerDeclarer<DataTable> ConfigureModelTableReferenceTrigger = ConfigureModelTableReferenceTrigger_;

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnValuesLine"/> class from scratch.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ColumnValuesLine() : base()
		{
			CreateProperty<DataTable>(PropertyNames.DataTableReference, out dataTableReference, null);
			CreateProperty<DataColumn>(PropertyNames.XColumnReference, out xValuesColumnReference, null);
			CreateProperty<DataColumn>(PropertyNames.YColumnReference, out yValuesColumnReference, null);
			CreateProperty<DataColumn>(PropertyNames.SortColumnReference, out sortColumnReference, null);
			CreateProperty(PropertyNames.BreakOnEmpty, out breakOnEmpty, false);
			CreateProperty(PropertyNames.SortByXValuesSelected, out sortByXValuesSelected, true);

			ReferenceCurve line = CreateCurve("line", Resources.ColumnValuesLineDefaultName, "0");
			line.Details.Clear();
			line.Details.Add(new LineNameReferenceDetailItem());
			line.Details.Add(new ColumnValuesLineNameReferenceDetailItem(ColumnValuesLineNamesIndicator.DataTableIndicator));
			line.Details.Add(new ColumnValuesLineNameReferenceDetailItem(ColumnValuesLineNamesIndicator.XValuesColumnIndicator));
			line.Details.Add(new ColumnValuesLineNameReferenceDetailItem(ColumnValuesLineNamesIndicator.YValuesColumnIndicator));
			line.Details.Add(new ColumnValuesLineNameReferenceDetailItem(ColumnValuesLineNamesIndicator.SortColumnIndicator));

			InitEventRelays();
		}

		private ColumnValuesLine(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.DataTableReference, out dataTableReference);
			DeserializeProperty(info, context, PropertyNames.XColumnReference, out xValuesColumnReference);
			DeserializeProperty(info, context, PropertyNames.YColumnReference, out yValuesColumnReference);
			DeserializeProperty(info, context, PropertyNames.SortColumnReference, out sortColumnReference);
			DeserializeProperty(info, context, PropertyNames.BreakOnEmpty, out breakOnEmpty);
			DeserializeProperty(info, context, PropertyNames.SortByXValuesSelected, out sortByXValuesSelected);
			InitEventRelays();
		}

		/// <summary>
		/// Gets a representation of the fitted curve.
		/// </summary>
		[ApiVersion("3.1.0")]
		public ReferenceCurve Line
		{
			get { return GetCurve("line"); }
		}

		/// <summary>
		/// Gets or sets the current <see cref="DataTable"/>.
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown if the assigned value is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Thrown if the assigned value is a table that does not exist in the <see cref="Document"/>.</exception>
		/// <exception cref="TableRelationException">Thrown if the assigned table is not related to the Node Table.</exception>
		/// <exception cref="CrossDocumentReplaceException">Thrown if setting this property would replace a table reference of one <see cref="Document"/> with an equal table reference from another <see cref="Document"/>.</exception>
		/// <exception cref="DocumentNodeNotUndoableException">Thrown if the property belongs to a node that has been removed from its previous <see cref="Document"/> and it is therefore not allowed to write the property.</exception>
		[ApiVersion("3.1.0")]
		public DataTable DataTableReference
		{
			get { return dataTableReference.Value; }
			set { dataTableReference.Value = value; }
		}

		/// <summary>
		/// Gets or sets the current x-values column used when calculating the <see cref="ColumnValuesLine"/>.
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown if the assigned value is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Thrown if the assigned value is a column that does not exist in the <see cref="DataTableReference"/>.</exception>
		/// <exception cref="CrossDocumentReplaceException">Thrown if setting this property would replace a column reference of one <see cref="Document"/> with an equal column reference from another <see cref="Document"/>.</exception>
		/// <exception cref="DocumentNodeNotUndoableException">Thrown if the property belongs to a node that has been removed from its previous <see cref="Document"/> and it is therefore not allowed to write the property.</exception>
		[ApiVersion("3.1.0")]
		public DataColumn XColumnReference
		{
			get { return xValuesColumnReference.Value; }
			set { xValuesColumnReference.Value = value; }
		}

		/// <summary>
		/// Gets or sets the current y-values column used when calculating the <see cref="ColumnValuesLine"/>.
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown if the assigned value is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Thrown if the assigned value is a column that does not exist in the <see cref="DataTableReference"/>.</exception>
		/// <exception cref="CrossDocumentReplaceException">Thrown if setting this property would replace a column reference of one <see cref="Document"/> with an equal column reference from another <see cref="Document"/>.</exception>
		/// <exception cref="DocumentNodeNotUndoableException">Thrown if the property belongs to a node that has been removed from its previous <see cref="Document"/> and it is therefore not allowed to write the property.</exception>
		[ApiVersion("3.1.0")]
		public DataColumn YColumnReference
		{
			get { return yValuesColumnReference.Value; }
			set { yValuesColumnReference.Value = value; }
		}

		/// <summary>
		/// Gets or sets the current sorting column to be used when sorting the <see cref="ColumnValuesLine"/>.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown if the assigned value is a column that does not exist in the <see cref="DataTableReference"/>.</exception>
		/// <exception cref="CrossDocumentReplaceException">Thrown if setting this property would replace a column reference of one <see cref="Document"/> with an equal column reference from another <see cref="Document"/>.</exception>
		/// <exception cref="DocumentNodeNotUndoableException">Thrown if the property belongs to a node that has been removed from its previous <see cref="Document"/> and it is therefore not allowed to write the property.</exception>
		[ApiVersion("3.1.0")]
		public DataColumn SortColumnReference
		{
			get { return sortColumnReference.Value; }
			set { sortColumnReference.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the <see cref="ColumnValuesLine"/> should be broken on empty rows.
		/// </summary>
		[ApiVersion("3.1.0")]
		public bool BreakOnEmpty
		{
			get { return breakOnEmpty.Value; }
			set { breakOnEmpty.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the line is included as part of the axis ranges.
		/// </summary>
		[ApiVersion("3.1.0")]
		public bool AffectAxisRanges
		{
			get { return Line.AffectAxisRanges; }
			set { Line.AffectAxisRanges = value; }
		}

		internal bool SortByXValuesSelected
		{
			get { return sortByXValuesSelected.Value; }
			set { sortByXValuesSelected.Value = value; }
		}

		[DoNotUseOutsideAssembly]
		internal override bool SupportsVisualConfigurationInternalCore(VisualContent visualContent, out string reasonForNotSupporting)
		{
			if (XAxis != null && XAxis.AxisMode == AxisMode.Categorical)
			{
				reasonForNotSupporting = Resources.ColumnValuesLineCategoricalXAxisInformationText;
				return false;
			}
			if (YAxis != null && YAxis.AxisMode == AxisMode.Categorical)
			{
				reasonForNotSupporting = Resources.ColumnValuesLineCategoricalYAxisInformationText;
				return false;
			}

			// Special check for handling DateTime X Axes
			if (XAxis != null && XColumnReference != null && XAxis.AxisMode == AxisMode.Continuous && XAxis.PlotExpression.AxisExpressions.Count > 0
				&& XAxis.PlotExpression.AxisExpressions[0].IsBinByDateTime && XColumnReference.DataType.IsTime)
			{
				reasonForNotSupporting = null;
				return true;
			}

			if (XAxis != null && XColumnReference != null && XAxis.DataType.IsTime != XColumnReference.DataType.IsTime)
			{
				reasonForNotSupporting = Resources.ColumnValuesLineXValuesColumnDateTimeMissMatchInformationText;
				return false;
			}
			if (YAxis != null && YColumnReference != null && YAxis.DataType.IsTime != YColumnReference.DataType.IsTime)
			{
				reasonForNotSupporting = Resources.ColumnValuesLineYValuesColumnDateTimeMissMatchInformationText;
				return false;
			}
			BarChart barChart = visualContent as BarChart;
			if (barChart != null && barChart.HundredPercentBars)
			{
				reasonForNotSupporting = Resources.VisualConfigNotSupportedBarsMaxHeight;
				return false;
			}
			LineChart lineChart = visualContent as LineChart;
			if (lineChart != null && lineChart.ShowIndividualScaling)
			{
				reasonForNotSupporting = Resources.VisualConfigNotSupportedScalingPerLine;
				return false;
			}

			reasonForNotSupporting = string.Empty;
			return true;
		}

		[DoNotUseOutsideAssembly]
		internal override void GetActiveRanges(ReferenceCurve curve, DocumentNode target, IList<Range> ranges, int feature, bool forcePositive)
		{
			base.GetActiveRanges(curve, target, ranges, feature, forcePositive);

			if (target == XAxis)
			{
				double xMin = Double.MaxValue;
				double xMax = Double.MinValue;
				foreach (ICurveFitResultContainer container in InternalResults)
				{
					foreach (ResultValueCollection bag in container.Result.Results)
					{
						double min = (double)bag.GetResult(LineXMinName).Value;
						if (min < xMin)
						{
							xMin = min;
						}
						double max = (double)bag.GetResult(LineXMaxName).Value;
						if (xMax < max)
						{
							xMax = max;
						}
					}
				}
				if (xMin != Double.MaxValue)
				{
					ranges.Add(new Range(xMin, xMax));
				}
			}
			else if (target == YAxis)
			{
				double yMin = Double.MaxValue;
				double yMax = Double.MinValue;
				foreach (ICurveFitResultContainer container in InternalResults)
				{
					// We do not check IsAutoColorActivated as this calculation is only done when the value is set to false.
					if (container.Category < 0 || GetFeatureYMapperIndex(container.Category) == feature)
					{
						foreach (ResultValueCollection bag in container.Result.Results)
						{
							double min = (double)bag.GetResult(LineYMinName).Value;
							if (min < yMin)
							{
								yMin = min;
							}
							double max = (double)bag.GetResult(LineYMaxName).Value;
							if (yMax < max)
							{
								yMax = max;
							}
						}
					}
				}
				if (yMin != Double.MaxValue)
				{
					ranges.Add(new Range(yMin, yMax));
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal override ICurveEvaluator CreateCurveEvaluator(ReferenceCurve curve, Int32 feature, Plot2dPanel panel)
		{
			DeviceMapper deviceMapper = GetFeatureYMapper(feature, panel);
			IValueTransformer rowValuesTransform = (GetFeatureYRowMapper(feature, panel) as ContinuousRowMapper)?.Transformer;
			IValueTransformer xValuesTransform = (panel.XRowMapper as ContinuousRowMapper)?.Transformer;
			if (deviceMapper != null)
			{
				return new ColumnValuesLineEvaluator(panel.XDeviceMapper, xValuesTransform, deviceMapper, rowValuesTransform);
			}
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal string GetColumnName(ColumnValuesLineNamesIndicator nameIndicator)
		{
			switch (nameIndicator)
			{
				case ColumnValuesLineNamesIndicator.DataTableIndicator:
					return DataTableReference.Name;
				case ColumnValuesLineNamesIndicator.XValuesColumnIndicator:
					return XColumnReference.Name;
				case ColumnValuesLineNamesIndicator.YValuesColumnIndicator:
					return YColumnReference.Name;
				case ColumnValuesLineNamesIndicator.SortColumnIndicator:
					if (SortColumnReference == null)
					{
						return Resources.ColumnValuesLineSortColumnNullText;
					}
					else
					{
						return SortColumnReference.Name;
					}
				default:
					Robustness.ValidateEnumAfterContractBlock("nameIndicator", typeof(ColumnValuesLineNamesIndicator), nameIndicator);
					return "ColumnValuesLine Error - not a name";
			}
		}

		protected override Trigger GetConfigureModelTriggerCore()
		{
			Trigger dataTable = Trigger.CreateMutablePropertyTrigger<DataTable>(this, PropertyNames.DataTableReference, DataTable.PropertyNames.Name);
			Trigger xColumn = Trigger.CreateMutablePropertyTrigger(this, PropertyNames.XColumnReference, RowValuesColumnReferenceTrigger);
			Trigger yColumn = Trigger.CreateMutablePropertyTrigger(this, PropertyNames.YColumnReference, RowValuesColumnReferenceTrigger);
			Trigger sortColumn = Trigger.CreateMutablePropertyTrigger(this, PropertyNames.SortColumnReference, RowValuesColumnReferenceTrigger);
			Trigger shouldUpdate = Trigger.CreateMutablePropertyTrigger(this, PropertyNames.DataTableReference, ConfigureModelTableReferenceTrigger);

			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, PropertyNames.BreakOnEmpty),
				dataTable,
				xColumn,
				yColumn,
				sortColumn,
				shouldUpdate);
		}
		protected override void Fit(FittingModelData data, FittingModelOutput output)
		{
			// Check
			if (DataTableReference == null)
			{
				output.AddError(Resources.ConfigurationErrorFitFromTable_NoDataTable);
				return;
			}
			if (XColumnReference == null)
			{
				output.AddError(Resources.ColumnValuesLineXValuesColumnNullInformationText);
				return;
			}
			if (YColumnReference == null)
			{
				output.AddError(Resources.ColumnValuesLineYValuesColumnNullInformationText);
				return;
			}
			// Validate types
			if (XAxis.DataType.IsTime && !XColumnReference.DataType.IsTime)
			{
				output.AddError(Resources.ColumnValuesLineXValuesColumnDateTimeMissMatchInformationText);
			}
			if (YAxis.DataType.IsTime && !YColumnReference.DataType.IsTime)
			{
				output.AddError(Resources.ColumnValuesLineYValuesColumnDateTimeMissMatchInformationText);
			}

			// Do not try to retrieve column data of empty sources
			PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();
			if (plotDataModel.HasEmptyView)
			{
				return;
			}

			DataManager dataSource = Context.GetService<DataManager>();

			// Create a collection of lines, each drawn separately
			ChunkedList<ChunkedList<double>> lineXElements = new ChunkedList<ChunkedList<double>>();
			ChunkedList<ChunkedList<double>> lineYElements = new ChunkedList<ChunkedList<double>>();

			DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(DataTableReference);

			ExpressionCursor<double> xValues = cursorBuilder.CreateNumeric(XColumnReference);
			IValueTransformer xTransformer = XAxis.Continuous?.GetTransformer();
			ValueLog10Transformer yTransformer = UseLogTransform(YAxis, data.Category) ? new ValueLog10Transformer() : null;
			ExpressionCursor<double> yValues = cursorBuilder.CreateNumeric(YColumnReference);
			if (SortColumnReference != null)
			{
				// Read each column into memory
				ExpressionCursor<double> sortValues = cursorBuilder.CreateNumeric(SortColumnReference);

				// Read, sort and remove all empty, if needed
				ChunkedList<Pair<System.Nullable<double>, System.Nullable<double>>> values = new ChunkedList<Pair<System.Nullable<double>, System.Nullable<double>>>();
				ChunkedList<double> sortMap = new ChunkedList<double>();
				using (DisposableCollection objectsToDispose = new DisposableCollection())
				{
					using (DataRowCursor2 dataRowCursor = TryCreateCursor(cursorBuilder, dataSource, plotDataModel, DataTableReference, data, objectsToDispose, out var error))
					{
						if (dataRowCursor == null)
						{
							// Expected situation
							output.AddError(error);
							return;
						}

						while (dataRowCursor.MoveNext())
						{
							double? currentXValue = GetCurrentValue(xValues, xTransformer);
							double? currentYValue = GetCurrentValue(yValues, yTransformer);
							values.Add(new Pair<System.Nullable<double>, System.Nullable<double>>(currentXValue, currentYValue));
							sortMap.Add(sortValues.IsCurrentValueValid ? sortValues.CurrentValue : Double.MinValue);
						}
					}
				}

				Sorter.Sort(sortMap, values, 0, sortMap.Count, null, SorterPolicy.Stable);

				ChunkedList<double> lineX = new ChunkedList<double>();
				ChunkedList<double> lineY = new ChunkedList<double>();
				foreach (Pair<double?, double?> value in values)
				{
					if (value.First.HasValue && value.Second.HasValue)
					{
						lineX.Add(value.First.Value);
						lineY.Add(value.Second.Value);
					}
					else if (BreakOnEmpty)
					{
						// Emit LineGeometry
						if (1 < lineX.Count)
						{
							lineXElements.Add(lineX);
							lineYElements.Add(lineY);
						}
						// reset containers
						lineX = new ChunkedList<double>();
						lineY = new ChunkedList<double>();
					}
				}
				if (1 < lineX.Count)
				{
					lineXElements.Add(lineX);
					lineYElements.Add(lineY);
				}
			}
			else
			{
				// Read each column into memory
				ChunkedList<double> lineX = new ChunkedList<double>();
				ChunkedList<double> lineY = new ChunkedList<double>();
				using (DisposableCollection objectsToDispose = new DisposableCollection())
				{
					using (DataRowCursor2 dataRowCursor = TryCreateCursor(cursorBuilder, dataSource, plotDataModel, DataTableReference, data, objectsToDispose, out var error))
					{
						if (dataRowCursor == null)
						{
							// Expected situation
							output.AddError(error);
							return;
						}

						while (dataRowCursor.MoveNext())
						{
							double? currentXValue = GetCurrentValue(xValues, xTransformer);
							double? currentYValue = GetCurrentValue(yValues, yTransformer);
							if (currentXValue.HasValue && currentYValue.HasValue)
							{
								lineX.Add(currentXValue.Value);
								lineY.Add(currentYValue.Value);
							}
							else
							{
								if (BreakOnEmpty)
								{
									// Emit LineGeometry
									if (1 < lineX.Count)
									{
										lineXElements.Add(lineX);
										lineYElements.Add(lineY);
									}
									// reset containers
									lineX = new ChunkedList<double>();
									lineY = new ChunkedList<double>();
								}
							}
						}
					}
				}
				if (1 < lineX.Count)
				{
					lineXElements.Add(lineX);
					lineYElements.Add(lineY);
				}
			}

			// Create borders for lines and attachments for binary data
			ChunkedList<LineGeometry> lineGeometries = new ChunkedList<LineGeometry>();
			double minX = Double.MaxValue;
			double maxX = Double.MinValue;
			double minY = Double.MaxValue;
			double maxY = Double.MinValue;
			for (int i = 0; i < lineXElements.Count; i++)
			{
				Pair<double, double>[] linePoints = new Pair<double, double>[lineXElements[i].Count];
				for (int j = 0; j < linePoints.Length; j++)
				{
					double x = lineXElements[i][j];
					double y = lineYElements[i][j];
					linePoints[j] = new Pair<double, double>(x, y);

					// Update bounding box
					if (x < minX)
					{
						minX = x;
					}
					if (maxX < x)
					{
						maxX = x;
					}
					if (y < minY)
					{
						minY = y;
					}
					if (maxY < y)
					{
						maxY = y;
					}
				}
				LineGeometry line = new LineGeometry(linePoints);
				lineGeometries.Add(line);
			}

			if (0 < lineGeometries.Count)
			{
				// Create bounding box for all lines
				BoundingBox bounds = new BoundingBox(minX, minY, maxX, maxY);

				PolyLineGeometry multiLine = new PolyLineGeometry(lineGeometries, bounds);
				WKBMultiLineString bytes = new WKBMultiLineString(multiLine);
				BinaryLargeObject blob = bytes.GetBinaryLargeObject();

				ResultValue[] results = new ResultValue[]
				{
					new ResultValue(LineBlobName, new DistinctDataValue(blob)),
					new ResultValue(LineXMinName, new DistinctDataValue(minX)),
					new ResultValue(LineXMaxName, new DistinctDataValue(maxX)),
					new ResultValue(LineYMinName, new DistinctDataValue(minY)),
					new ResultValue(LineYMaxName, new DistinctDataValue(maxY))
				};

				output.AddResult(results);
			}
		}

		protected override void ConfigureModelCore(FittingModelConfigurator configurator)
		{
			configurator.RegisterResultVariable(LineBlobName, DataType.Binary,
				"MultiLine Binary Data - Display Name", "The data for this multiline in a binary coding.");

			configurator.RegisterResultVariable(LineXMinName, DataType.Real,
				"X Range Min - Display Name", "Minimum x-value for this line from column values.");
			configurator.RegisterResultVariable(LineXMaxName, DataType.Real,
				"X Range Max - Display Name", "Maximum x-value for this line from column values.");
			configurator.RegisterResultVariable(LineYMinName, DataType.Real,
				"Y Range Min - Display Name", "Minimum y-value for this line from column values.");
			configurator.RegisterResultVariable(LineYMaxName, DataType.Real,
				"Y Range Max - Display Name", "Maximum y-value for this line from column values.");
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, dataTableReference);
			SerializeProperty(info, context, xValuesColumnReference);
			SerializeProperty(info, context, yValuesColumnReference);
			SerializeProperty(info, context, sortColumnReference);
			SerializeProperty(info, context, breakOnEmpty);
			SerializeProperty(info, context, sortByXValuesSelected);
		}

		private DataRowCursor2 TryCreateCursor(DataRowCursorBuilder builder, DataManager manager, PlotDataModel plotDataModel, DataTable table, FittingModelData fittingModelData, DisposableCollection objectsToDispose, out string error)
		{
			// If the creation of the cursor fails, return null and output an error explaining why
			error = String.Empty;

			if (DataTableCollection.AreRelated(plotDataModel.View, table))
			{
				Selection rootTableSelection = TryGetBaseTableSelection(fittingModelData.Category, out error);
				if (rootTableSelection == null)
				{
					return null;
				}

				builder.Where(manager.Tables.TranslateRows(plotDataModel.View.GetRootTable(), table, rootTableSelection), table, objectsToDispose);
			}

			return builder.Build();
		}

		private static Trigger RowValuesColumnReferenceTrigger_(DataColumn dataColumn)
		{
			return Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.RowValues, DataColumn.PropertyNames.Name);
		}

		private static Trigger ConfigureModelTableReferenceTrigger_(DataTable table)
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(table.Columns, DataColumnCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumn), DataColumn.PropertyNames.Name));
		}

		private static Trigger TableUpdateTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger<DataTable>(node, PropertyNames.DataTableReference, DataTable.PropertyNames.NeedsRefresh, DataTable.PropertyNames.IsRefreshableByNeed);
		}

		private void InitEventRelays()
		{
			CreateEventRelay(PropertyNames.TableRefreshChanged, TableUpdateTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		private bool UseLogTransform(ScaleAxis axis, int featureIndex)
		{
			return axis.DataType.IsNumeric && GetAxisTransformType(axis, featureIndex) == AxisTransformType.Log10;
		}
		private static double? GetCurrentValue(ExpressionCursor<double> cursor, IValueTransformer transformer)
		{
			double? value = cursor.IsCurrentValueValid ? (double?)(cursor.CurrentValue) : null;
			if (value != null && transformer != null)
			{
				if (!transformer.TryTransform(value.Value, out double transformedValue))
				{
					value = null;
				}
			}
			return value;
		}
	}
}
