using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Contains heuristics for common visualization tasks.
	/// </summary>
	internal class PlotHeuristics
	{
		private readonly string name;
		private readonly Dictionary<string, object> properties;

		/// <summary>
		/// Creates an instance of a heuristics class.
		/// </summary>
		/// <param name="name">The name of the heuristics class</param>
		protected PlotHeuristics(string name)
		{
			this.name = name;
			properties = new Dictionary<string, object>();
		}

		/// <summary>
		/// The name of the heuristics class.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Changes the aggregation expressions to values suitable for the aggregation mode of the visualization.
		/// </summary>
		/// <param name="plot">The plot to apply the aggregation methods to.</param>
		/// <returns><c>true</c> if the method succeeded, <c>false</c> if not.</returns>
		/// <exception cref="ArgumentNullException">Thrown if plot is <c>null</c>.</exception>
		public static bool ApplyAggregationMethods(Visualization plot)
		{
			Robustness.ValidateArgumentNotNull("plot", plot);

			var plotConfigure = plot.Context.GetService<IPlotConfigureService>();
			return plotConfigure.ConfigurePlot(new AggregationHeuristics());
		}

		/// <summary>
		/// Configures the axis, such that it can show contents of a hierarchy column.
		/// </summary>
		/// <param name="axis">The axis for which to apply the preprocessor expression.</param>
		/// <param name="dataProperty">The hierarchy property for which to apply the preprocessor expression.</param>
		/// <param name="propertyContainer">The property container restricting the property value, if any.</param>
		/// <param name="propertyClass">The property class of the data property, for the final product.</param>
		/// <param name="columnName">The column name of the data column, if the axis is valid for only a certain column.</param>
		/// <returns>Whether the expression was sucessfully applied or not.</returns>
		public static bool ApplyPreprocessorExpression(Axis axis, IDataProperty dataProperty, IDataPropertyContainer propertyContainer, DataPropertyClass propertyClass, string columnName)
		{
			Robustness.ValidateArgumentNotNull(nameof(axis), axis);
			Robustness.ValidateArgumentNotNull(nameof(dataProperty), dataProperty);
			Robustness.Validate(dataProperty.DataType == DataType.String, "Data property must be of type string.");

			var plotConfigure = axis.Context.GetService<IPlotConfigureService>();
			return plotConfigure != null && plotConfigure.ConfigurePlot(new PreProcessorHeuristics(axis, dataProperty, propertyContainer, propertyClass, columnName));
		}

		/// <summary>
		/// Applies a new aggregation method to single expression.
		/// </summary>
		/// <param name="axis">The axis to apply the aggregation method to, </param>
		/// <param name="expressionIndex">The index of the expression to apply the method to.</param>
		/// <param name="aggregationMethod">The aggregation method to apply.</param>
		/// <returns><c>true</c> if the method succeeded, <c>false</c> if not.</returns>
		/// <exception cref="ArgumentNullException">Thrown if axis is <c>null</c>.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the expressionIndex is out of range.</exception>
		/// <exception cref="ArgumentNullException">Thrown if aggregationMethod is <c>null</c>.</exception>
		public static bool ChangeAxisAggregationMethod(IDataAxis axis, int expressionIndex, string aggregationMethod)
		{
			Robustness.ValidateArgumentNotNull("axis", axis);
			Robustness.ValidateArgumentIndex("expressionIndex", axis.PlotExpressionParsed.AxisExpressions.Count, expressionIndex);
			Robustness.ValidateArgumentNotNull("aggregationMethod", aggregationMethod);

			var plotConfigure = axis.GetService<IPlotConfigureService>();
			return plotConfigure != null && plotConfigure.ConfigurePlot(new AxisAggregationMethodHeuristics(axis, expressionIndex, aggregationMethod));
		}

		/// <summary>
		/// Applies a new expression to an axis, modifying the axis mode if needed.
		/// </summary>
		/// <remarks>This method can result in axis mode changes.</remarks>
		/// <typeparam name="T">The axis type, can be exactly one of XAxis, YAxis or ScaleAxis</typeparam>
		/// <param name="axis">The axis to apply the expression to.</param>
		/// <param name="expressions">The expression to apply.</param>
		/// <returns><c>true</c> if the method succeeded, <c>false</c> if not.</returns>
		public static bool ChangeAxisExpressions<T>(T axis, string expressions)
			where T : DocumentNode, IDataAxis
		{
			Robustness.ValidateArgumentNotNull(nameof(axis), axis);
			Robustness.ValidateArgumentNotNull(nameof(expressions), expressions);
			return ChangeAxisExpressions(axis, PlotExpressionParsed.Create(expressions, axis), -1, -1);
		}

		/// <summary>
		/// Applies a new expression, optionally with a preprocessor context.
		/// </summary>
		/// <param name="axis">The axis to apply the expression to.</param>
		/// <param name="expressions">The expression to apply.</param>
		/// <param name="preprocessorContext">Optional preprocessor context.</param>
		/// <returns><c>true</c> if the method succeeded, <c>false</c> if not.</returns>
		public static bool ChangeAxisExpressions(IDataAxis axis, string expressions, DocumentNode preprocessorContext)
		{
			Robustness.ValidateArgumentNotNull("axis", axis);
			Robustness.ValidateArgumentNotNull("expressions", expressions);

			return ChangeAxisExpressions(axis, PlotExpressionParsed.Create(expressions, preprocessorContext), -1, -1);
		}

		/// <summary>
		/// Applies the <paramref name="expressions"/> to the <paramref name="axis"/> instance.
		/// </summary>
		/// <param name="axis">The axis to apply the expression to.</param>
		/// <param name="expressions">The expressions to be applied.</param>
		/// <param name="firstIndex">The index of the expression in the axis expression collection that will be the first one to be changed.</param>
		/// <param name="lastIndex">The index of the expression in the axis expression collection that will be the last one to be changed.</param>
		/// <returns><c>true</c> if the method succeeded, <c>false</c> if not.</returns>
		public static bool ChangeAxisExpressions(IDataAxis axis, PlotExpressionParsed expressions, int firstIndex = -1, int lastIndex = -1)
		{
			Robustness.ValidateArgumentNotNull(nameof(axis), axis);
			Robustness.ValidateArgumentNotNull(nameof(expressions), expressions);

			if (firstIndex == -1 && lastIndex == -1)
			{
				firstIndex = 0;
				lastIndex = expressions.AxisExpressions.Count - 1;
			}

			var plotConfigure = axis.GetService<IPlotConfigureService>();
			return plotConfigure != null && plotConfigure.ConfigurePlot(new AxisExpressionHeuristics(axis, expressions, firstIndex, lastIndex));
		}

		/// <summary>
		/// Applies the <paramref name="expressions"/> to the <paramref name="axis"/> instance while changing its <paramref name="axisMode"/>.
		/// </summary>
		/// <param name="axis">The axis to apply the expression to.</param>
		/// <param name="expressions">The expressions to be applied.</param>
		/// <param name="axisMode">The new axis mode.</param>
		/// <param name="firstIndex">The index of the expression in the axis expression collection that will be the first one to be changed.</param>
		/// <param name="lastIndex">The index of the expression in the axis expression collection that will be the last one to be changed.</param>
		/// <returns><c>true</c> if the method succeeded, <c>false</c> if not.</returns>
		public static bool ChangeAxisExpressions(IDataAxis axis, PlotExpressionParsed expressions, AxisMode axisMode, int firstIndex = -1, int lastIndex = -1)
		{
			Robustness.ValidateArgumentNotNull(nameof(axis), axis);
			Robustness.ValidateArgumentNotNull(nameof(expressions), expressions);

			if (firstIndex == -1 && lastIndex == -1)
			{
				firstIndex = 0;
				lastIndex = expressions.AxisExpressions.Count - 1;
			}

			var plotConfigure = axis.GetService<IPlotConfigureService>();
			return plotConfigure != null && plotConfigure.ConfigurePlot(new AxisExpressionHeuristics(axis, expressions, axisMode, firstIndex, lastIndex));
		}

		/// <summary>
		/// Changes the axis to a specific mode.
		/// </summary>
		/// <param name="axis">The axis who's mode to change.</param>
		/// <param name="axisMode">The new mode.</param>
		/// <returns><c>true</c> if the change succeeded, <c>false</c> if not.</returns>
		public static bool ChangeAxisMode(IDataAxis axis, AxisMode axisMode)
		{
			Robustness.ValidateArgumentNotNull(nameof(axis), axis);

			var plotConfigure = axis.GetService<IPlotConfigureService>();
			return plotConfigure != null && plotConfigure.ConfigurePlot(new AxisModeHeuristics(axis, axisMode));
		}

		/// <summary>
		/// Changes an expression column to a new expression.
		/// </summary>
		/// <param name="plotColumn">The column to modify.</param>
		/// <param name="expression">The new expression.</param>
		/// <returns><c>true</c> if the change succeeded, <c>false</c> if not.</returns>
		public static bool ChangeColumnExpression(ExpressionColumn plotColumn, string expression)
		{
			Robustness.ValidateArgumentNotNull(nameof(expression), expression);
			return ChangeColumnExpression(plotColumn, PlotExpressionParsed.Create(expression, (Elteno.Dxp.Framework.DocumentModel.DocumentNode)null).AxisExpressions[0]);
		}

		/// <summary>
		/// Changes an expression column to a new expression.
		/// </summary>
		/// <param name="plotColumn">The column to modify.</param>
		/// <param name="expression">The new expression.</param>
		/// <returns><c>true</c> if the change succeeded, <c>false</c> if not.</returns>
		public static bool ChangeColumnExpression(ExpressionColumn plotColumn, AxisExpressionParsed expression)
		{
			Robustness.ValidateArgumentNotNull(nameof(plotColumn), plotColumn);
			Robustness.ValidateArgumentNotNull(nameof(expression), expression);

			var plotConfigure = plotColumn.Context.GetService<IPlotConfigureService>();
			return plotConfigure != null && plotConfigure.ConfigurePlot(new ColumnExpressionHeuristics(plotColumn, expression));
		}

		/// <summary>
		/// Gets the external column expression that corresponds the given internal expression.
		/// </summary>
		/// <param name="node">Node used to get data from.</param>
		/// <param name="expression">The internal expression to convert.</param>
		/// <param name="result">The result.</param>
		/// <returns><c>true</c> if the operation succeeded, <c>false</c> otherwise.</returns>
		public static bool GetColumnExpression(DocumentNode node, AxisExpressionParsed expression, out string result)
		{
			Robustness.ValidateArgumentNotNull(nameof(node), node);
			Robustness.ValidateArgumentNotNull(nameof(expression), expression);

			var plotConfigure = node.Context.GetService<IPlotConfigureService>();
			if (plotConfigure != null)
			{
				var heuristics = new DetachedColumnExpressionHeuristics(expression);
				var operationSuccessful = plotConfigure.ConfigurePlot(heuristics);
				result = heuristics.GetExpression();
				return operationSuccessful;
			}

			result = null;
			return false;
		}

		/// <summary>
		/// Changes the <see cref="IndividualScalingMode"/> for the given plot and axis.
		/// </summary>
		/// <param name="plot">The plot to modify.</param>
		/// <param name="axis">The axis to modify.</param>
		/// <returns><c>true</c> if the method succeeded, <c>false</c> if not.</returns>
		public static bool ChangeIndividualScalingMode(TrellisVisualization plot, ScaleAxis axis)
		{
			Robustness.ValidateArgumentNotNull("axis", axis);

			var plotConfigure = plot.Context.GetService<IPlotConfigureService>();
			return plotConfigure != null && plotConfigure.ConfigurePlot(new IndividualScalingModeHeuristics(plot, axis));
		}

		/// <summary>
		/// Enables additional grid scale according to a specific axis.
		/// </summary>
		/// <param name="axis">The axis for which additional grid scale should be applied.</param>
		/// <returns><c>true</c> if the method succeeded, <c>false</c> if not.</returns>
		public static bool EnableDualScales(ScaleAxis axis)
		{
			Robustness.ValidateArgumentNotNull("axis", axis);
			var plotConfigure = axis.Context.GetService<IPlotConfigureService>();
			return plotConfigure != null && plotConfigure.ConfigurePlot(new EnableDualScalesHeuristics(axis));
		}

		/// <summary>
		/// Returns the data expressions needed to display content from a hierarchy column.
		/// </summary>
		/// <param name="axis">The axis for which to apply the preprocessor expression.</param>
		/// <param name="dataProperty">The hierarchy property for which to apply the preprocessor expression.</param>
		/// <param name="propertyContainer">The property container restricting the property value, if any.</param>
		/// <param name="propertyClass">The property class of the data property, for the final product.</param>
		/// <param name="columnName">The column name of the data column, if the axis is valid for only a certain column.</param>
		/// <returns>The expression.</returns>
		public static string GetPreProcessorExpression(Axis axis, IDataProperty dataProperty, IDataPropertyContainer propertyContainer, DataPropertyClass propertyClass, string columnName)
		{
			Robustness.ValidateArgumentNotNull("axis", axis);
			Robustness.ValidateArgumentNotNull("dataProperty", dataProperty);
			Robustness.Validate(dataProperty.DataType == DataType.String, Localization.Format("Data property must be of type string."));

			return PreProcessorHeuristics.GetPreProcessorPropertyExpression(axis, dataProperty, propertyContainer, propertyClass, columnName);
		}

		/// <summary>
		/// Applies heuristics per plot type.
		/// </summary>
		/// <param name="plot">The visualization to apply the heuristics to.</param>
		/// <returns><c>true</c> if the method succeeded, <c>false</c> if not.</returns>
		public bool Apply(Visualization plot)
		{
			return OnApply(plot);
		}

		/// <summary>
		/// Returns the property value associated with the given property name, or <c>null</c> if it's not present.
		/// </summary>
		/// <param name="propertyName">The property to get the value of.</param>
		/// <returns>The value.</returns>
		public object GetProperty(string propertyName)
		{
			return properties.ContainsKey(propertyName) ? properties[propertyName] : null;
		}

		/// <summary>
		/// Sets the property.
		/// </summary>
		/// <param name="propertyName">The property to set the value of.</param>
		/// <param name="value">The value to set.</param>
		public void SetProperty(string propertyName, object value)
		{
			properties[propertyName] = value;
		}

		/// <summary>
		/// Called from <see cref="Apply"/>. Should be overridden by subclasses if needed.
		/// </summary>
		/// <param name="plot">The plot to apply the heuristics to.</param>
		/// <returns><c>true</c> if the method succeeded, <c>false</c> if not.</returns>
		protected virtual bool OnApply(Visualization plot)
		{
			return false;
		}

		/// <summary>
		/// Picks the axis mode the expressions fit best, or returns the current mode when no switch
		/// applies. A switch only happens when the axis has the target sub-axis (Continuous or
		/// Categorical) configured.
		/// </summary>
		private static AxisMode GetSuggestedAxisMode(DataTable dataTable, IDataAxis axis, PlotExpressionTypeChecked expressions, bool aggregationEnabled)
		{
			// Secondary tables are in use when more than one table is referenced, or when the
			// single referenced table is not the plot's own table. For example, {"Main"} on table
			// "Main" gives false, while {"Other"} or {"Main","Other"} gives true.
			bool anySecondaryTablesUsed = expressions.TableNames.Count > 1 || (expressions.TableNames.Count == 1 && !expressions.TableNames.Contains(dataTable.Name));

			if (axis.AxisMode == AxisMode.Categorical && axis.Continuous != null)
			{
				// We are in categorical mode, maybe we should switch to continuous, if this is possible
				bool allAxisExpressionsAreCategorical = true;

				foreach (AxisExpressionTypeChecked expression in expressions.AxisExpressions)
				{
					// Despite the flag's name, one expression that is categorical on the plot's
					// own table is enough to block the switch to continuous. When secondary tables
					// are used, no expression counts as categorical here.
					if (IsCategoricalExpression(dataTable, expression, aggregationEnabled) && !anySecondaryTablesUsed)
					{
						allAxisExpressionsAreCategorical = false;
						break;
					}
				}

				// Switch to continuous only if no categorical expression is present and multiple expressions are supported when given
				if (allAxisExpressionsAreCategorical && !expressions.IsEmpty &&
					(!expressions.IsMultiple || axis.Configuration.SupportsMultipleExpressions))
				{
					return AxisMode.Continuous;
				}
			}
			else if (axis.AxisMode == AxisMode.Continuous && axis.Categorical != null)
			{
				// Is it possible we should switch axis type?
				bool isCategoricalExpression = false;

				// An empty expression on a continuous axis is treated as categorical, so a cleared
				// continuous axis falls back to categorical mode when it can.
				if (expressions.IsEmpty)
				{
					isCategoricalExpression = true;
				}
				else
				{
					foreach (AxisExpressionTypeChecked expression in expressions.AxisExpressions)
					{
						if (IsCategoricalExpression(dataTable, expression, aggregationEnabled) && !anySecondaryTablesUsed)
						{
							isCategoricalExpression = true;
							break;
						}
					}
				}

				// Switch to categorical if a categorical expression is present or if multiple expressions on the axis aren't supported
				if (isCategoricalExpression || (expressions.IsMultiple && !axis.Configuration.SupportsMultipleExpressions))
				{
					return AxisMode.Categorical;
				}
			}

			return axis.AxisMode;
		}

		/// <summary>
		/// Returns the expression unchanged unless it is a simple column or a binning and its
		/// aggregating state differs from the requested one. Otherwise it rebuilds it as a plain
		/// continuous column, or as an aggregated one.
		/// </summary>
		private static AxisExpressionParsed GetSuggestedColumnExpression(Visualization plot, DataTable dataTable, bool aggregate, AxisExpressionTypeChecked expression, bool preferFirstToCount)
		{
			if ((!expression.IsSimple && !expression.IsBinning) || aggregate == expression.IsAggregating)
			{
				return expression.AsParsed();
			}

			// The table qualifier is dropped only for the plot's own table, so columns from other
			// tables keep their table name.
			QualifiedName name = expression.ColumnNamesQualified.First();
			if (name.HasTableName && name.TableName == dataTable.Name)
			{
				name = new QualifiedName(name.Name, null);
			}
			if (aggregate)
			{
				DataTable originTable = dataTable;
				if (expression.TableNames.Count > 0)
				{
					// If the table lookup fails, TryGetValue sets originTable to null, not back to
					// dataTable, and the column lookup that follows then dereferences null.
					plot.Context.GetService<DataManager>().Tables.TryGetValue(expression.TableNames.First(), out originTable);
				}

				string aggregationMethod = ColumnCategories.GetSuggestedAggregationMethod(originTable.Columns[name.Name], string.Empty);

				// If this is a string column and "Count" was choosen as the default aggregation method, it might make more sense with "First".
				if (preferFirstToCount && expression.DataType == DataType.String)
				{
					// Only count-style defaults are replaced with "First", and only when the
					// origin table registers that method. Every other suggested method is kept.
					if (aggregationMethod == "Count" || aggregationMethod == "CountBig" || aggregationMethod == "UniqueCount")
					{
						if (originTable.Capabilites.MethodRegistry.HasMethod("First"))
						{
							aggregationMethod = "First";
						}
					}
				}

				return PlotExpressionParsed.SingleColumnMethodContinuous(aggregationMethod, name).AxisExpressions[0];
			}

			return AxisExpressionParsed.ColumnContinuous(name);
		}

		/// <summary>
		/// Decides whether an expression should be shown on a categorical axis. Post-aggregate
		/// expressions are never categorical, and level, subset, row-number and time-part
		/// expressions always are.
		/// </summary>
		private static bool IsCategoricalExpression(DataTable dataTable, AxisExpressionTypeChecked expression, bool aggregationEnabled)
		{
			// Check properties defined by our specification
			AxisExpressionParsed exp = expression.AsParsed();
			if (exp.HasPostAggregateExpression)
			{
				return false;
			}

			if (exp.IsColumnNamesLevel || exp.IsSubsetsName || exp.IsSimpleTimeLevel || exp.IsSimplePrunedHierarchyLevel || exp.IsRowNumber)
			{
				return true;
			}

			// If we arrive here, we must find out whether
			// this is some "plain" aggregation or non-trivial expression
			DataTable tableToLookupIn = dataTable;
			DataType type = expression.DataType;

			if (expression.ColumnNamesQualified.Count > 0)
			{
				QualifiedName qName = expression.ColumnNamesQualified.First();
				if (qName.HasTableName)
				{
					// When the named table is not found, tableToLookupIn becomes null and the
					// Contains call below fails for a simple column.
					dataTable.Context.GetService<DataManager>().Tables.TryGetValue(qName.TableName, out tableToLookupIn);
				}

				if (expression.IsSimpleColumn && tableToLookupIn.Columns.Contains(qName.Name))
				{
					DataColumn column = tableToLookupIn.Columns[qName.Name];
					ColumnCategory columnCategory = ColumnCategories.GetCategory(column);

					switch (columnCategory)
					{
						case ColumnCategory.Time:
							// A date or time column is categorical unless the expression yields a
							// non-integer numeric type.
							if (!type.IsNumeric || type.IsInteger)
							{
								return true;
							}
							break;
					}
				}
			}

			// If we are dealing with DateTime values, take care not to check for
			// AggregationMethods when List Mode is enabled or we are doing an external aggregation.
			if (type.IsTime && (!aggregationEnabled || dataTable.IsExternal))
			{
				return false;
			}

			// Anything non-numeric is categorical except TimeSpan.
			return !type.IsNumeric && type != DataType.TimeSpan;
		}

		#region Nested type: AggregationHeuristics

		/// <summary>
		/// Brings every continuous axis and expression column in line with the plot's current
		/// aggregation setting. It preserves the first simple aggregation method already used on an
		/// axis.
		/// </summary>
		private class AggregationHeuristics : PlotHeuristics
		{
			public AggregationHeuristics()
				: base("Aggregation")
			{
			}

			protected override bool OnApply(Visualization plot)
			{
				DataTable dataTable = plot.Data.DataTableReference;
				if (dataTable == null)
				{
					return false;
				}

				// Everything runs in one data table transaction, so all axes and columns change
				// together.
				dataTable.Transactions.ExecuteTransaction(() =>
				{
					bool aggregationEnabled = plot.IsAggregationEnabled();
					foreach (IDataAxis axis in plot.GetAxes())
					{
						// Annotating axes and axes without aggregation support are skipped, and so
						// are categorical or empty axes.
						if (axis.AxisMode == AxisMode.Continuous && !axis.PlotExpressionParsed.IsEmpty && string.IsNullOrEmpty(axis.AnnotatesAxis)
							&& axis.Configuration.SupportsAggregation)
						{
							// Check the first aggregation expression on the axis,
							// and attempt to preserve it if we're switching aggregation mode.

							string aggregationMethod = string.Empty;
							// The loop stops at the first expression that has a simple method.
							// When none has one, aggregationMethod stays empty and a method is
							// suggested per column below.
							foreach (AxisExpressionParsed parsedExp in axis.PlotExpressionParsed.AxisExpressions)
							{
								if (parsedExp.TryGetSimpleMethod(out aggregationMethod))
								{
									break;
								}
							}

							PlotExpressionTypeChecked typedExp;
							if (axis.PlotExpressionTypeChecked.TryGetExpression(out typedExp))
							{
								var typeChecked = axis.PlotExpressionTypeChecked.Expression.AxisExpressions;
								// The lambda captures a local copy of the axis, not the loop
								// variable, for the suggestion call.
								IDataAxis tmpAxis = axis;

								DataManager manager = plot.Context.GetService<DataManager>();
								axis.PlotExpressionParsed = axis.PlotExpressionParsed.Replace(
									(i, a) =>
									{
										// An expression is left alone if it is neither simple nor
										// a simple cumulative sum, or if it already aggregates
										// exactly when aggregation is enabled. The && binds
										// tighter than ||.
										if (!a.IsSimple && !a.IsSimpleCumulativeSum || (aggregationEnabled == typeChecked[i].IsAggregating))
										{
											return a;
										}

										QualifiedName name = a.FirstColumnNameQualified;
										if (aggregationEnabled)
										{
											// Once a method has been suggested, aggregationMethod
											// is reused for every later expression on the same
											// axis, because the variable is shared across the
											// Replace calls.
											if (string.IsNullOrEmpty(aggregationMethod))
											{
												// Note that there might exist a better aggregation method than what is guessed; this algorithm is just a quite safe heuristics...
												DataTable dt = dataTable;
												// A column qualified with another table is resolved
												// from the DataManager. The table name is compared
												// without case.
												if (name.HasTableName && !name.TableName.Equals(dataTable.Name, StringComparison.OrdinalIgnoreCase))
												{
													dt = manager.Tables[name.TableName];
												}

												aggregationMethod = ColumnCategories.GetSuggestedAggregationMethod(dt.Columns[name.Name], string.Empty, tmpAxis);
											}

											return PlotExpressionParsed.SingleColumnMethodContinuous(aggregationMethod, name).AxisExpressions[0];
										}

										return PlotExpressionParsed.ColumnContinuous(name).AxisExpressions[0];
									});
							}
						}
					}

					// This value is null unless a subclass set it, and null is read as false.
					bool preferFirstToCount = (bool?) GetProperty("PreferFirstToCount") ?? false;

					foreach (IExpressionColumn column in plot.GetExpressionColumns())
					{
						AxisExpressionTypeChecked typedExp;
						if (column.TryGetTypeCheckedInternalExpression(out typedExp))
						{
							column.InternalExpression = GetSuggestedColumnExpression(plot, plot.Data.DataTableReference, aggregationEnabled, typedExp, preferFirstToCount);
						}
					}
				});

				return true;
			}
		}

		#endregion

		#region Nested type: AxisAggregationMethodHeuristics

		/// <summary>
		/// Applies one aggregation method to a single expression on an axis. An empty method
		/// removes aggregation instead.
		/// </summary>
		private class AxisAggregationMethodHeuristics : PlotHeuristics
		{
			private readonly string aggregationMethod;
			private readonly IDataAxis axis;
			private readonly int expressionIndex;

			public AxisAggregationMethodHeuristics(IDataAxis axis, int expressionIndex, string aggregationMethod)
				: base("AxisAggregationMethod")
			{
				this.axis = axis;
				this.expressionIndex = expressionIndex;
				this.aggregationMethod = aggregationMethod;

				SetProperty("Axis", axis);
				SetProperty("ExpressionIndex", expressionIndex);
				SetProperty("AggregationMethod", aggregationMethod);
			}

			protected override bool OnApply(Visualization plot)
			{
				DataTable dataTable = plot.Data.DataTableReference;
				if (dataTable == null)
				{
					return false;
				}

				// Aggregation counts as enabled here only if the plot aggregates, the axis has a
				// continuous part, and its configuration supports aggregation.
				bool aggregationEnabled = plot.IsAggregationEnabled() && axis.Continuous != null && axis.Configuration.SupportsAggregation;
				// A non-empty method cannot be applied when aggregation is off, so the call fails
				// instead of being silently ignored.
				if (!aggregationEnabled && aggregationMethod.Length > 0)
				{
					return false;
				}

				if (aggregationMethod.Length > 0)
				{
					var typeChecked = axis.PlotExpressionTypeChecked.Expression.AxisExpressions;
					PlotExpressionParsed updated = axis.PlotExpressionParsed.Replace((i, a) =>
					{
						// The target index is always rewritten. Other indexes are rewritten only
						// when they are simple (or simple cumulative sum) and their aggregating
						// state differs from the enabled flag.
						if ((!a.IsSimple && !a.IsSimpleCumulativeSum || aggregationEnabled == typeChecked[i].IsAggregating) && (i != expressionIndex))
						{
							return a;
						}

						QualifiedName name = a.FirstColumnNameQualified;
						return PlotExpressionParsed.SingleColumnMethodContinuous(aggregationMethod, name).AxisExpressions[0];
					});
					axis.PlotExpressionParsed = updated.MakeContinuous();
				}
				else
				{
					var typeChecked = axis.PlotExpressionTypeChecked.Expression.AxisExpressions;
					PlotExpressionParsed updated = axis.PlotExpressionParsed.Replace((i, a) =>
					{
						// With an empty method, every aggregating simple expression becomes a
						// plain continuous column, and non-aggregating ones are kept.
						if ((a.IsSimple || a.IsSimpleCumulativeSum) && typeChecked[i].IsAggregating)
						{
							return PlotExpressionParsed.ColumnContinuous(a.FirstColumnNameQualified).AxisExpressions[0];
						}

						return a;
					});

					// The axis mode is suggested from the type-checked expressions the axis holds
					// before this assignment, not from the updated ones.
					axis.PlotExpressionParsed = (GetSuggestedAxisMode(dataTable, axis, axis.PlotExpressionTypeChecked.Expression, aggregationEnabled)) == AxisMode.Categorical
						? updated.MakeCategorical()
						: updated.MakeContinuous();
				}

				return true;
			}
		}

		#endregion

		#region Nested type: AxisExpressionHeuristics

		/// <summary>
		/// Applies new expressions to the expression range from firstIndex to lastIndex of an axis.
		/// It either guesses the axis mode or forces a given one, and may auto-bin columns.
		/// </summary>
		private class AxisExpressionHeuristics : PlotHeuristics
		{
			private readonly IDataAxis axis;
			private readonly AxisMode axisMode;
			private readonly PlotExpressionParsed expressions;
			private readonly int firstIndex;
			private readonly int lastIndex;

			public AxisExpressionHeuristics(IDataAxis axis, PlotExpressionParsed expressions, int firstIndex, int lastIndex)
				: base("AxisExpressions")
			{
				this.axis = axis;
				this.firstIndex = firstIndex;
				this.lastIndex = lastIndex;
				this.expressions = expressions;

				// The mode defaults to the axis's current mode. The overload below overrides it
				// and turns guessing off.
				axisMode = axis.AxisMode;
				SetProperty("Axis", axis);
				SetProperty("Expressions", expressions);
				SetProperty("AllowAutoBin", true);
				SetProperty("GuessAxisMode", true);
			}

			public AxisExpressionHeuristics(IDataAxis axis, PlotExpressionParsed expressions, AxisMode axisMode, int firstIndex, int lastIndex)
				: this(axis, expressions, firstIndex, lastIndex)
			{
				this.axisMode = axisMode;
				SetProperty("AxisMode", axisMode);
				SetProperty("GuessAxisMode", false);
			}

			private bool GuessAxisMode
			{
				get
				{
					object guessAxisModeProperty = GetProperty("GuessAxisMode");
					return guessAxisModeProperty != null && (bool) guessAxisModeProperty;
				}
			}

			/// <summary>
			/// Type checking failure leads to a fallback. Otherwise the axis is rebuilt inside a
			/// plot transaction.
			/// </summary>
			protected override bool OnApply(Visualization plot)
			{
				PlotExpressionTypeChecked typedExpressions;
				DataTable dataTable = plot.Data.DataTableReference;
				if (dataTable == null)
				{
					return false;
				}

				// Names are qualified with the plot's table so that type checking and the table
				// comparisons below work with explicit table names. The result is unqualified
				// again before it is stored.
				PlotExpressionParsed qualifiedExpressions = expressions.QualifyNames(dataTable.Name);

				DataManager dataManager = plot.Context.GetService<DataManager>();
				var qualifiedExpressionTypeCheckContext = new QualifiedTypeCheckContext(dataManager);
				if (plot.DataConfiguration.IsValid)
				{
					qualifiedExpressionTypeCheckContext.Combine(plot.DataConfiguration.TypeCheckContext, true);
				}

				try
				{
					typedExpressions = qualifiedExpressions.CreateTypecheckedExpression(qualifiedExpressionTypeCheckContext, dataTable.Name);
				}
				catch (ExpressionTypeException)
				{
					// Fallback in case we have a single column expression
					if (qualifiedExpressions.IsSingle)
					{
						// Only a single expression that names an existing column is retried as
						// that plain column, in the current mode.
						QualifiedName colName = qualifiedExpressions.ColumnNamesQualified.FirstOrDefault();
						if (colName != null)
						{
							// Does the column exist?
							DataColumn dataColumn;
							DataTable tableForLookup;
							if (dataManager.Tables.TryGetValue(colName.TableName, out tableForLookup) && tableForLookup.Columns.TryGetValue(colName.Name, out dataColumn))
							{
								// Switch to "plain" expression. If this is not possible, go on to plan three.
								PlotExpressionParsed newExp;
								if (axisMode == AxisMode.Continuous)
								{
									newExp = PlotExpressionParsed.ColumnContinuous(colName);
								}
								else
								{
									newExp = PlotExpressionParsed.ColumnCategorical(colName);
								}

								// Retrying is skipped when the plain form equals the failing
								// expression, which prevents endless recursion through
								// ChangeAxisExpressions.
								if (!newExp.IsEqualTo(qualifiedExpressions, false, true))
								{
									return ChangeAxisExpressions(axis, newExp, -1, -1);
								}
							}
						}
					}

					// Fallback solution; reset to a valid empty expression
					PlotExpressionParsed fallbackExpression = expressions.Unqualify(dataTable.Name);
					// The fallback flips the mode when the axis has no sub-axis for the
					// expression's current mode.
					if (fallbackExpression.IsContinuous && axis.Continuous == null)
					{
						axis.PlotExpressionParsed = fallbackExpression.MakeCategorical();
					}
					else if (!fallbackExpression.IsContinuous && axis.Categorical == null)
					{
						axis.PlotExpressionParsed = fallbackExpression.MakeContinuous();
					}
					else
					{
						axis.PlotExpressionParsed = fallbackExpression;
					}
					return true;
				}

				plot.Transactions.ExecuteTransaction(() =>
				{
					// This must run before the mode is computed, because it reads the axis's
					// current expression before that expression is replaced.
					UpdateCategoryModeForTime();

					bool hasCategoricalAxis = axis.Categorical != null;
					// A forced categorical mode on an axis without a categorical part is
					// recomputed instead of being used. The && binds tighter than ||.
					AxisMode newAxisMode = GuessAxisMode || axisMode == AxisMode.Categorical && !hasCategoricalAxis ?
						GetSuggestedAxisMode(dataTable, axis, typedExpressions, plot.IsAggregationEnabled())
						:
						axisMode;
					if (newAxisMode == AxisMode.Categorical && !hasCategoricalAxis)
					{
						// This can still throw inside the transaction when the suggested mode is
						// categorical but the axis has no categorical part.
						throw ExceptionHelper.InvalidOperation("Attempt to set categorical expression on unsupported axis.");
					}

					// If the current expression is invalid we simply skip the normal heuristics; otherwise disaster will happen when mixing
					// categorical and continuous axes, and converting back and forth.
					PlotExpressionParsed parsedExpression;

					if (!axis.PlotExpressionParsed.IsValid)
					{
						// When the current expression is invalid, only the mode is changed, and
						// the binning and aggregation heuristics below are skipped.
						parsedExpression = (newAxisMode == AxisMode.Continuous) ? qualifiedExpressions.MakeContinuous() : qualifiedExpressions.MakeCategorical();
					}
					else
					{
						// Enable autobinning if required by the heuristics.
						bool allowAutoBin = true.Equals(GetProperty("AllowAutoBin"));

						// Modify the expression.
						if (newAxisMode == AxisMode.Continuous)
						{
							IImmutableSet<string> usedTables = typedExpressions.TableNames;
							bool anySecondaryTablesUsed = usedTables.Count > 1 || (usedTables.Count == 1 && !usedTables.Contains(dataTable.Name));

							// Secondary tables force aggregation, so the cross-table values are
							// aggregated even in list mode.
							bool aggregationEnabled = anySecondaryTablesUsed || plot.IsAggregationEnabled();

							parsedExpression = CreateContinuousExpression(axis, axis.PlotExpressionParsed.QualifyNames(dataTable.Name), axis.Configuration.SupportsAggregation, hasCategoricalAxis,
								qualifiedExpressions, typedExpressions, dataTable, anySecondaryTablesUsed, aggregationEnabled, allowAutoBin, firstIndex, lastIndex);
						}
						else
						{
							bool allowShowFilteredRange = SupportsShowFilteredRange();
							CategoryMode newCategoryMode;
							parsedExpression = CreateCategoricalExpression(axis.PlotExpressionParsed.QualifyNames(dataTable.Name),
								axis.Categorical.CategoryMode, axis.Configuration.PreferredCategoryMode, qualifiedExpressions, dataTable, allowAutoBin, allowShowFilteredRange, firstIndex, lastIndex, plot, out newCategoryMode);
							// The category mode chosen while building the expression is written
							// back to the axis.
							axis.Categorical.CategoryMode = newCategoryMode;
						}
					}

					axis.PlotExpressionParsed = parsedExpression.Unqualify(dataTable.Name);
				});

				return true;
			}

			/// <summary>
			/// Iterate over the expressions that are meant to be applied to the axis and automatically change
			/// the categorical continous mode based on the expressions.
			/// </summary>
			private static PlotExpressionParsed CreateCategoricalExpression(PlotExpressionParsed currentExpression, CategoryMode currentCategoryMode, CategoryMode preferredCategoryMode,
				PlotExpressionParsed newExpression, DataTable dataTable, bool allowAutoBin, bool allowShowFilteredRange, int firstIndex, int lastIndex, Visualization plot, out CategoryMode newCategoryMode)
			{
				// Builds the categorical form. Within the index range, plain numeric columns with
				// many distinct values are auto-binned into 5 bins, and time columns become
				// date-time binnings. The chosen category mode is returned through
				// newCategoryMode.
				CategoryMode categoryModeToUse = currentCategoryMode;

				// Find out if binning is currently utilized on the category-axis. If so, make sure that the preferred setting is used.
				if (currentCategoryMode == CategoryMode.ShowAll)
				{
					if (currentExpression.AxisExpressions.Any(e => e.IsSimpleBinning))
					{
						categoryModeToUse = preferredCategoryMode;
					}
				}

				newExpression = newExpression.Replace((i, a) =>
				{
					if (i < firstIndex || i > lastIndex)
					{
						return a;
					}

					bool isSimpleColumn = a.IsSimple;
					if (isSimpleColumn)
					{
						// Only columns from the plot's own table count as simple here, because the
						// lookup below uses dataTable.
						isSimpleColumn = a.FirstColumnNameQualified.TableName == dataTable.Name;
					}
					else if (categoryModeToUse == preferredCategoryMode && a.IsSimpleBinning)
					{
						// Don't consider binned columns to behave like simple columns when one of them is added to a plot that is in
						// ShowAll mode and the preferred mode is to show filtered rows. This way the binning axis gets modified as less as possible.
						categoryModeToUse = CategoryMode.ShowAll;
					}

					if (!isSimpleColumn)
					{
						return a;
					}

					QualifiedName name = a.FirstColumnNameQualified;
					DataColumn column = dataTable.Columns[name.Name];
					CxxDataColumn cxxDataColumn = column.AsCxxDataColumn();
					ColumnCategory columnCategory = ColumnCategories.GetCategory(column);

					// If we are about to insert a column that doesn't fit nicely in a category axis,
					// make sure we are allowed to autobin it.
					if (allowAutoBin)
					{
						if (cxxDataColumn.Properties.DataType.IsNumeric &&
							(ColumnCategories.CategoryImpliesNumericData(columnCategory) ||
							columnCategory == ColumnCategory.Automatic))
						{
							// Auto-binning starts only once the distinct count exceeds the data
							// type's AutoIndexUniqueValueCount.
							if (cxxDataColumn.DistinctValues.HasCountLargerThan(cxxDataColumn.Properties.DataType.AutoIndexUniqueValueCount))
							{
								// If we have the same column on the corresponding axes before
								// make a "plain column" again to preserve settings
								if ((i < currentExpression.AxisExpressions.Count) && currentExpression.AxisExpressions[i].IsSimpleBinning &&
									currentExpression.AxisExpressions[i].ColumnNamesQualified.Contains(name))
								{
									return PlotExpressionParsed.ColumnContinuous(name).AxisExpressions[0];
								}

								// Show all categories when the preferred mode was in use and the column gets auto binned.
								if (categoryModeToUse == preferredCategoryMode)
								{
									categoryModeToUse = CategoryMode.ShowAll;
								}

								return PlotExpressionParsed.BinnedColumnLevelContinuous(name, 5).AxisExpressions[0];
							}
						}

						// No autobinning in categorical mode for time, because it shows too many categorical values.
						if (cxxDataColumn.Properties.DataType.IsTime)
						{
							if (allowShowFilteredRange)
							{
								// If supported, select optimized mode to handle large number of categories
								categoryModeToUse = CategoryMode.ShowFilteredRange;
							}

							return global::Elteno.Dxp.Application.PlotHeuristics.Recommendation.GenerateBinByDateTimeCategoricalExpression(column, plot.MinNumberOfBinsWhenTimeBinning).MakeContinuous().AxisExpressions[0];
						}
					}

					return (a.HasDisplayName
							   ? PlotExpressionParsed.ColumnContinuous(name, a.GetDisplayName(dataTable, false, false, null))
							   : PlotExpressionParsed.ColumnContinuous(name)
						   ).AxisExpressions[0];
				});

				newCategoryMode = categoryModeToUse;

				// Post-aggregate expressions are removed entirely, so the result can have fewer
				// expressions than the input.
				newExpression = newExpression.RemoveAll(aep => aep.HasPostAggregateExpression); // No aggregation method is allowed when we make categorical expressions, the list mode will always be in this mode.
				return newExpression.MakeCategorical();
			}

			/// <summary>
			/// Builds the continuous form. Without aggregation, aggregating methods are stripped
			/// (or columns are binned when the axis also has a categorical part). With aggregation,
			/// simple columns get suggested or preserved methods.
			/// </summary>
			private static PlotExpressionParsed CreateContinuousExpression(IDataAxis axis, PlotExpressionParsed currentExpression, bool supportsAggregation, bool hasCategoricalAxis,
				PlotExpressionParsed newExpression, PlotExpressionTypeChecked newExpressionTypeChecked, DataTable dataTable, bool anySecondaryTablesUsed, bool aggregate, bool allowAutoBin, int firstIndex, int lastIndex)
			{
				if (!aggregate || !supportsAggregation)
				{
					// If aggregation is not possible, move all aggregation methods to corresponding axis

					return newExpression.Replace((i, a) =>
					{
						if (i < firstIndex || i > lastIndex)
						{
							return a;
						}

						QualifiedName name = a.FirstColumnNameQualified;
						if (!a.IsSimple || (name == null))
						{
							// If we can't reuse this, for whatever reason, return the unmodified expression.
							return a;
						}

						// Ignore columns from other tables, since their displayType ("Cases" or similar) is irrelevant here
						if (name.TableName != dataTable.Name)
						{
							return a;
						}

						// Arrived here, we are dealing with local table and no aggregation support.
						// Time to see if this column should be binned instead.
						if (hasCategoricalAxis && !supportsAggregation)
						{
							DataColumn col = dataTable.Columns[name.Name];
							ColumnCategory columnCategory = ColumnCategories.GetCategory(col);
							CxxDataColumn cxxDataColumn = col.AsCxxDataColumn();
							if (allowAutoBin && cxxDataColumn.Properties.DataType.IsNumeric &&
								(ColumnCategories.CategoryImpliesNumericData(columnCategory) || columnCategory == ColumnCategory.Automatic))
							{
								if (cxxDataColumn.DistinctValues.HasCountLargerThan(cxxDataColumn.Properties.DataType.AutoIndexUniqueValueCount))
								{
									// If we have the same column on the corresponding axes before
									// make a "plain column" again to preserve settings
									if ((i < currentExpression.AxisExpressions.Count) && currentExpression.AxisExpressions[i].IsSimpleBinning &&
										currentExpression.AxisExpressions[i].ColumnNamesQualified.Contains(name))
									{
										return PlotExpressionParsed.ColumnContinuous(name).AxisExpressions[0];
									}

									return PlotExpressionParsed.BinnedColumnLevelContinuous(name, 5).AxisExpressions[0];
								}
							}
						}

						// Only keep aggregation methods not defined by type-checked expression (e.g., Cumulative Sum, Relative Sum)
						return !newExpressionTypeChecked.AxisExpressions[i].IsAggregating ? a : PlotExpressionParsed.ColumnContinuous(name).AxisExpressions[0];
					}).MakeContinuous();
				}

				// At this point, we know that aggregation is allowed.

				if ((newExpression.AxisExpressions.Count == 1
					 && newExpression.AxisExpressions[0].IsSimpleBinning
					 && !anySecondaryTablesUsed)
					&& allowAutoBin
					&& axis.Configuration.SupportsSplit)
				{
					// Special case which uses SplitBy aggregation for simple binned columns
					return newExpression.MakeContinuous();
				}

				// Need the table to be able to infer a reasonable method.
				DataManager manager = dataTable.Context.GetService<DataManager>();

				if (currentExpression.IsContinuous)
				{
					// Keeping the plain expression requires that old and new expressions both
					// carry no methods and that all new columns are numeric-category. Preprocessor
					// entities force aggregation.
					bool currentExpressionsAreSimpleEnough =
						currentExpression.AxisExpressions.All(ae => ae.MethodNames.Count == 0 && !ae.HasPostAggregateExpressionWithoutInitialExpression);

					// Aggregation method can only be transferred if all new methods are simple columns
					bool newExpressionsAreSimpleEnough =
						newExpression.AxisExpressions.All(ae => ae.MethodNames.Count == 0);

					// If the old expression was simple, and the new expression is simple,
					// keep the simple expression instead of using count() aggregations.
					if (currentExpressionsAreSimpleEnough && currentExpression.AxisExpressions.Count >= 1
						&& newExpression.AxisExpressions.Count >= 1 && newExpressionsAreSimpleEnough)
					{
						bool allowBinning = true;
						foreach (QualifiedName name in newExpression.ColumnNamesQualified)
						{
							DataTable table = manager.Tables[name.TableName];
							DataColumn column = table.Columns[name.Name];
							ColumnCategory columnCategory = ColumnCategories.GetCategory(column);

							// If we are looking at a category or boolean column, we don't need to try to smoosh the data
							// We can keep it simple.
							// Sadly, the string column type won't do here, because there is no way of knowing whether
							// or not it is meant to actually be a categorical column.
							if (!ColumnCategories.CategoryImpliesNumericData(columnCategory))
							{
								allowBinning = false;
								break;
							}
						}

						if (allowBinning)
						{
							if (!newExpression.IsPreprocessorEntitiesUsed)
							{
								return newExpression.MakeContinuous();
							}
						}
					}
				}

				// We iterate over the new expressions and replace all simple columns with column-template,
				// allowing the projection logic to use NDSC.
				bool sameNumberOfExpressionsOnTheAxis = currentExpression.AxisExpressions.Count == newExpression.AxisExpressions.Count;
				newExpression =
					newExpression.Replace((i, a) =>
					{
						QualifiedName name = a.FirstColumnNameQualified;
						if ((!a.IsSimpleColumn && !a.IsSimpleBinning) || (name == null))
						{
							// If we can't reuse this, for whatever reason, return the unmodified expression.
							return a;
						}

						// Resolve table.
						DataTable table = manager.Tables[name.TableName];
						DataColumn column = table.Columns[name.Name];
						var aggregationMethodNames = FindAggregationMethods(table, column).Select(method => method.Name).ToList();

						string aggregationMethod = string.Empty;

						// NOTE:
						// The heuristic is that if we are REPLACING existing expressions with new expressions of the same
						// number, we want to preserve the old method. If we are merging (n + m expressions)
						// we don't want to preserve the old aggregation method, because that is probably not what the user expected.
						if (sameNumberOfExpressionsOnTheAxis)
						{
							string existingMethod;
							bool willMakeSimpleColumn;
							// Only reuse the previously existing aggregation method if it is one of the allowed ones. Otherwise (e.g., if the old method was "Cumulative Sum") a new one needs to be found
							if (currentExpression.AxisExpressions[i].TryGetSimpleMethodEvenIfPostAggregatingExpressionsExist(out existingMethod, out willMakeSimpleColumn) && !willMakeSimpleColumn
								&& aggregationMethodNames.Any(method => method.Equals(existingMethod, System.StringComparison.OrdinalIgnoreCase)))
							{
								aggregationMethod = existingMethod;
							}
						}

						aggregationMethod = ColumnCategories.GetSuggestedAggregationMethod(column, aggregationMethod, axis);
						bool settingSumMethodAndExpressionIsSimpleEnoughForCumulativeSumTreatment = false;
						ColumnCategory columnCategory = ColumnCategories.GetCategory(column);
						// When a single expression is replaced, the old one was a cumulative sum
						// and the column is numeric, Sum is kept as a cumulative sum when the
						// table supports Sum. This applies only when firstIndex equals lastIndex.
						if (firstIndex == lastIndex && (i < currentExpression.AxisExpressions.Count) && (currentExpression.AxisExpressions[i].IsSimpleCumulativeSum)
							&& ColumnCategories.CategoryImpliesNumericData(columnCategory))
						{
							// If the old expression was Cumulative Sum and the user tries to apply Sum again, let's keep
							// Cumulative Sum instead (which calculates the sum). (Cummulative Sum supports only one
							// expression and will disappear for expressions that then involve more than one expression
							// or use more complex expressions. For those cases, in ApplyAggregationMethod(next) case
							// below, regular Sum will instead be 'suggested' as the aggregation method so users can
							// continue using those complex expressions simply by choosing Sum, as they already do
							// today.)
							string sumMethod = "Sum";
							if (aggregationMethodNames.Any(method => method.Equals(sumMethod, System.StringComparison.OrdinalIgnoreCase)))
							{
								settingSumMethodAndExpressionIsSimpleEnoughForCumulativeSumTreatment = true;
								aggregationMethod = sumMethod;
							}
						}

						return (settingSumMethodAndExpressionIsSimpleEnoughForCumulativeSumTreatment
								   ? PlotExpressionParsed.CumulativeSum(name)
								   : PlotExpressionParsed.SingleColumnMethodContinuous(aggregationMethod, name)
							   ).AxisExpressions[0];
					});

				return newExpression.MakeContinuous();
			}

			/// <summary>
			/// The "Default" method is offered only for cube measure columns.
			/// </summary>
			private static IEnumerable<IPublicMethod> FindAggregationMethods(DataTable table, DataColumn dataColumn)
			{
				var availableMethods = table.Capabilites.MethodRegistry.FindAggregationMethods(dataColumn.DataType);

				if (!dataColumn.Values.IsCubeMeasure)
				{
					availableMethods = availableMethods.Where(method => method.Name != "Default");
				}

				return availableMethods;
			}

			private static bool HasTimeExpression(PlotExpressionParsed expressions)
			{
				return expressions.AxisExpressions.Any(a => a.IsBinByDateTime);
			}

			/// <summary>
			/// Returns true if "Show Filtered Range" is supported in the current context.
			/// </summary>
			/// <remarks>
			/// This feature was added post-GA, so for now we need to limit users' access to this feature.
			/// </remarks>
			private bool SupportsShowFilteredRange()
			{
				// Show Filtered Range is offered only on an Axis with a categorical part that
				// supports the mode and prefers ShowFiltered.
				Axis eltenoAxis = axis as Axis;
				if (eltenoAxis == null || axis.Categorical == null || !eltenoAxis.SupportsCategoryMode(CategoryMode.ShowFilteredRange) ||
					eltenoAxis.Configuration.PreferredCategoryMode != CategoryMode.ShowFiltered)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Switches between ShowFiltered and ShowFilteredRange when date-time binning is added
			/// to or removed from the axis. Any other category mode is left unchanged.
			/// </summary>
			private void UpdateCategoryModeForTime()
			{
				if (!SupportsShowFilteredRange())
				{
					return;
				}

				bool currentAxisHasTime = axis.PlotExpressionParsed.IsValid && HasTimeExpression(axis.PlotExpressionParsed);
				bool newAxisHasTime = HasTimeExpression(expressions);

				// Change category mode based on time binning.
				if (!currentAxisHasTime && newAxisHasTime && axis.Categorical.CategoryMode == CategoryMode.ShowFiltered)
				{
					axis.Categorical.CategoryMode = CategoryMode.ShowFilteredRange;
				}
				else if (currentAxisHasTime && !newAxisHasTime && axis.Categorical.CategoryMode == CategoryMode.ShowFilteredRange)
				{
					axis.Categorical.CategoryMode = CategoryMode.ShowFiltered;
				}
			}
		}

		#endregion

		#region Nested type: AxisModeHeuristics

		private class AxisModeHeuristics : PlotHeuristics
		{
			private readonly IDataAxis axis;
			private readonly AxisMode axisMode;

			public AxisModeHeuristics(IDataAxis axis, AxisMode axisMode)
				: base("AxisMode")
			{
				this.axis = axis;
				this.axisMode = axisMode;
				SetProperty("Axis", axis);
				SetProperty("AxisMode", axisMode);
			}

			protected override bool OnApply(Visualization plot)
			{
				// The current expressions are re-applied over their full range in the new mode.
				// The guessing flag is off, but a categorical mode is still re-guessed when the
				// axis has no categorical part.
				AxisExpressionHeuristics impl = new AxisExpressionHeuristics(axis, axis.PlotExpressionParsed, axisMode, 0, axis.PlotExpressionParsed.AxisExpressions.Count - 1);
				return impl.Apply(plot);
			}
		}

		#endregion

		#region Nested type: ColumnExpressionHeuristics

		private class ColumnExpressionHeuristics : DetachedColumnExpressionHeuristics
		{
			private readonly ExpressionColumn plotColumn;

			public ColumnExpressionHeuristics(ExpressionColumn plotColumn, AxisExpressionParsed expression)
				: base(expression)
			{
				this.plotColumn = plotColumn;

				SetProperty("PlotColumn", plotColumn);
				// For plot columns, string columns prefer "First" over count methods.
				SetProperty("PreferFirstToCount", true);
			}

			protected override bool OnApply(Visualization plot)
			{
				// The column is assigned only when suggestion succeeds, and it is left untouched
				// on failure.
				if (base.OnApply(plot))
				{
					plotColumn.InternalExpression = GetInternalExpression();
					return true;
				}
				return false;
			}
		}

		#endregion

		#region Nested type: DetachedColumnExpressionHeuristics

		/// <summary>
		/// Computes a suggested column expression without assigning it to anything. The result
		/// stays null until OnApply succeeds.
		/// </summary>
		private class DetachedColumnExpressionHeuristics : PlotHeuristics
		{
			private readonly AxisExpressionParsed expression;

			private AxisExpressionParsed result;

			public DetachedColumnExpressionHeuristics(AxisExpressionParsed expression)
				: base("ColumnExpression")
			{
				this.expression = expression;

				SetProperty("Expression", expression);
			}

			protected override bool OnApply(Visualization plot)
			{
				DataTable dataTable = plot.Data.DataTableReference;
				if (dataTable == null)
				{
					return false;
				}

				// Parsing the pretty-printed text against the table re-creates the expression in
				// that table's context before it is qualified.
				PlotExpressionParsed parsedExpression = PlotExpressionParsed.Create(expression.PrettyPrint(), dataTable).QualifyNames(dataTable.Name);

				var qualifiedExpressionTypeCheckContext = new QualifiedTypeCheckContext(plot.Context.GetService<DataManager>());
				if (plot.DataConfiguration.TypeCheckContext != null)
				{
					qualifiedExpressionTypeCheckContext.Combine(plot.DataConfiguration.TypeCheckContext, true);
				}

				PlotExpressionTypeChecked typedExpressions;
				try
				{
					typedExpressions = parsedExpression.CreateTypecheckedExpression(qualifiedExpressionTypeCheckContext, dataTable.Name);
				}
				catch (ExpressionTypeException)
				{
					return false;
				}

				// If aggregation is enabled, and the end-result doesn't yield aggregated values,
				// aggregate the resulting expression using suggested aggregation methods, to
				// avoid no-match states for the trellised charts.
				bool preferFirstToCount = (bool?) GetProperty("PreferFirstToCount") ?? false;
				// Only the first expression is used. Any further expressions in the text are
				// ignored.
				result = GetSuggestedColumnExpression(plot, plot.Data.DataTableReference, plot.IsAggregationEnabled(), typedExpressions.AxisExpressions[0], preferFirstToCount).Unqualify(dataTable.Name);
				return true;
			}

			internal AxisExpressionParsed GetInternalExpression()
			{
				return result;
			}

			internal string GetExpression()
			{
				if (result == null)
				{
					return null;
				}

				return result.SyntaxTree.PrettyPrint();
			}
		}

		#endregion

		#region Nested type: IndividualScalingModeHeuristics

		private class IndividualScalingModeHeuristics : PlotHeuristics
		{
			private readonly ScaleAxis axis;
			private readonly TrellisVisualization trellisPlot;

			public IndividualScalingModeHeuristics(TrellisVisualization trellisPlot, ScaleAxis axis) : base("IndividualScalingMode")
			{
				this.trellisPlot = trellisPlot;
				this.axis = axis;
				SetProperty("Plot", trellisPlot);
				SetProperty("Axis", axis);
				SetProperty("LineAvailable", false);
				SetProperty("ColoringAvailable", true);
			}

			private bool ColoringAvailable
			{
				get
				{
					object colorAvailableProperty = GetProperty("ColoringAvailable");
					return colorAvailableProperty != null && (bool) colorAvailableProperty;
				}
			}

			private bool ColoringEnabled
			{
				get
				{
					ColorAxis colorAxis = axis.Context.GetService<ColorAxis>();
					return colorAxis != null && !colorAxis.PlotExpression.IsEmpty && colorAxis.AxisMode == AxisMode.Categorical;
				}
			}

			private bool LineAvailable
			{
				get
				{
					object lineAvailableProperty = GetProperty("LineAvailable");
					return lineAvailableProperty != null && (bool) lineAvailableProperty;
				}
			}

			protected override bool OnApply(Visualization plot)
			{
				// Trellising takes priority, then categorical coloring, then the line chart
				// option. The fallback is always Trellis, so the call always succeeds.
				if (trellisPlot.Trellis.IsTrellising)
				{
					axis.IndividualScalingMode = IndividualScalingMode.Trellis;
					return true;
				}
				if (ColoringEnabled && ColoringAvailable)
				{
					axis.IndividualScalingMode = IndividualScalingMode.Color;
					return true;
				}
				if (LineAvailable)
				{
					var line = plot as LineChart;
					if (line != null)
					{
						line.ShowIndividualScaling = true;
						return true;
					}
				}
				axis.IndividualScalingMode = IndividualScalingMode.Trellis;
				return true;
			}
		}
		#endregion

		#region Nested type: EnableDualScalesHeuristics

		private class EnableDualScalesHeuristics : PlotHeuristics
		{
			private readonly ColorAxis colorAxis;
			private readonly ScaleAxis axis;

			public EnableDualScalesHeuristics(ScaleAxis axis) : base("DualScales")
			{
				this.axis = axis;
				// The color axis is looked up once, at construction, and is assumed non-null in
				// OnApply.
				colorAxis = axis.GetService<ColorAxis>();
			}

			protected override bool OnApply(Visualization plot)
			{
				axis.EnableDualScales();
				// Ensure something is placed on the color axis, to avoid accidental removal of the second grid scale when its copy is removed.
				if (colorAxis.PlotExpression.IsEmpty)
				{
					colorAxis.Expression = "<[Axis.Default.Names]>";
				}

				var barChart = plot as BarChart;
				if (barChart != null)
				{
					// Stacking is turned off on bar charts while dual scales are enabled.
					barChart.StackMode = StackMode.None;
				}

				return true;
			}
		}
		#endregion

		#region Nested type: PreProcessorHeuristics

		private class PreProcessorHeuristics : PlotHeuristics
		{
			private readonly Axis axis;
			private readonly string columnName;
			private readonly IDataProperty dataProperty;
			private readonly DataPropertyClass propertyClass;
			private readonly IDataPropertyContainer propertyContainer;

			public PreProcessorHeuristics(Axis axis, IDataProperty dataProperty, IDataPropertyContainer propertyContainer, DataPropertyClass propertyClass, string columnName)
				: base("PreProcessor")
			{
				this.axis = axis;
				this.dataProperty = dataProperty;
				this.propertyContainer = propertyContainer;
				this.propertyClass = propertyClass;
				this.columnName = columnName;
			}

			public static string GetPreProcessorPropertyExpression(Axis axis, IDataProperty dataProperty, IDataPropertyContainer propertyContainer, DataPropertyClass propertyClass, string columnName)
			{
				string result;
				DataTable dataTable = axis.DataTable;
				// List-valued properties become multi-expression maps. Single values become one
				// preprocessor expression.
				if (dataProperty.IsListValued)
				{
					result = GetListValuedPropertyExpression(axis.Context.GetAncestor<Visualization>(), axis, dataTable, dataProperty, propertyContainer, propertyClass, columnName);
				}
				else
				{
					result = GetSingleValuePropertyExpression(dataTable, dataProperty, propertyClass, columnName);
				}

				return result;
			}

			/// <summary>
			/// Applies a new expression to an axis, modifying the axis mode if needed.
			/// </summary>
			protected override bool OnApply(Visualization plot)
			{
				DataTable dataTable = plot.Data.DataTableReference;
				if (dataTable == null)
				{
					return false;
				}

				if (dataProperty.IsListValued)
				{
					ApplyListValueProperty(plot);
				}
				else
				{
					ApplySingleValueProperty(dataTable);
				}
				return true;
			}

			private static string GetColumnNameFromPropertyValue(DataTable dataTable, IDataProperty dataProperty, IDataPropertyContainer propertyContainer)
			{
				string result = string.Empty;
				object propertyValue = GetPropertyValue(dataProperty, propertyContainer);
				if (propertyValue != null)
				{
					if (dataProperty.IsListValued)
					{
						string firstValue = null;

						var collection = propertyValue as IEnumerable;
						if (collection != null)
						{
							foreach (object propValue in collection)
							{
								// Only the first element is taken. A non-string element throws on
								// the cast.
								firstValue = (string) propValue;
								break;
							}
						}

						if (!string.IsNullOrEmpty(firstValue) && (dataTable.Columns.Contains(firstValue)))
						{
							result = firstValue;
						}
					}
					else
					{
						// Single values are cast directly, so a non-string value throws here.
						result = (string) propertyValue;
					}
				}
				return result;
			}

			private static string GetListValuedPropertyExpression(Visualization plot, IDataAxis axis, DataTable dataTable, IDataProperty dataProperty, IDataPropertyContainer propertyContainer, DataPropertyClass propertyClass, string columnName)
			{
				string unboundPreprocessorExpression = Preprocessor.CreateExpression(dataProperty, propertyClass, dataTable.Name, columnName, "{0}");
				string expression = string.Empty;

				AxisMode axisMode = axis.AxisMode;
				// A continuous axis that cannot hold multiple expressions but can change mode is
				// treated as categorical, so the values are nested instead of exploded.
				if (axisMode == AxisMode.Continuous && !axis.Configuration.SupportsMultipleExpressions && axis.Configuration.SupportsAxisModes)
				{
					axisMode = AxisMode.Categorical;
				}

				if (axisMode == AxisMode.Categorical)
				{
					// Nest the values on the categorical axis.
					expression = Localization.Format("<$map(\"$esc({0})\", \" {1}\")>", unboundPreprocessorExpression, "nest");
				}
				else if (axisMode == AxisMode.Continuous)
				{
					string preferredAggregationMethod = GetPreferredAggregationMethod(plot, axis, dataTable, dataProperty, propertyContainer);
					if (string.IsNullOrEmpty(preferredAggregationMethod))
					{
						// Explode a multi-valued expression using the comma-operator.
						expression = Localization.Format("$map(\"$esc({0})\", \",\")", unboundPreprocessorExpression);
					}
					else
					{
						// Add aggregation, and explode a multi-valued expression using the comma-operator.
						expression = Localization.Format("$map(\"{0}($esc({1}))\", \",\")", preferredAggregationMethod, unboundPreprocessorExpression);
					}
				}
				return expression;
			}

			private static string GetPreferredAggregationMethod(Visualization plot, IDataAxis axis, DataTable dataTable, IDataProperty dataProperty, IDataPropertyContainer propertyContainer)
			{
				if (!plot.IsAggregationEnabled())
				{
					return string.Empty;
				}
				string columnNameSuggestion = GetColumnNameFromPropertyValue(dataTable, dataProperty, propertyContainer);
				if (string.IsNullOrEmpty(columnNameSuggestion))
				{
					return plot.GetDefaultAggregationMethod(dataTable, null, false, axis);
				}
				DataColumn column;
				if (!dataTable.Columns.TryGetValue(columnNameSuggestion, out column))
				{
					return plot.GetDefaultAggregationMethod(dataTable, null, false, axis);
				}

				return ColumnCategories.GetSuggestedAggregationMethod(column, string.Empty, axis);
			}

			private static object GetPropertyValue(IDataProperty dataProperty, IDataPropertyContainer propertyContainer)
			{
				// A container overrides the property's own value, even when the container returns
				// null.
				return propertyContainer == null ? dataProperty.Value : propertyContainer.GetProperty(dataProperty.Name);
			}

			private static string GetSingleValuePropertyExpression(DataTable dataTable, IDataProperty dataProperty, DataPropertyClass propertyClass, string columnName)
			{
				return Preprocessor.CreateExpression(dataProperty, propertyClass, dataTable.Name, columnName, "{0}");
			}

			private void ApplyListValueProperty(Visualization plot)
			{
				axis.Expression = GetListValuedPropertyExpression(plot, axis, plot.Data.DataTableReference, dataProperty, propertyContainer, propertyClass, columnName);
			}

			private void ApplySingleValueProperty(DataTable dataTable)
			{
				// The empty format argument yields the bare preprocessor expression, which is
				// embedded and escaped below.
				string expression = Preprocessor.CreateExpression(dataProperty, propertyClass, dataTable.Name, columnName, string.Empty);

				object value = GetPropertyValue(dataProperty, propertyContainer);
				var columnPropertyValue = value as string;

				DataColumn col;
				if (columnPropertyValue != null && dataTable.Columns.TryGetValue(columnPropertyValue, out col))
				{
					if (col.IsHierarchyColumn)
					{
						// Hierarchical columns get some special treatment, to allow for pruning.
						var uniqueColumnName = Guid.NewGuid().ToString("N");
						expression = PlotExpressionParsed.PrunedHierarchyLevelCategorical(uniqueColumnName, 10, null).PrettyPrint().Replace(uniqueColumnName, expression);
					}
					else
					{
						expression = Localization.FormatInvariant("$esc({0})", expression);
					}

					// Apply axis mode change
					PlotExpressionParsed parsedExpression = PlotExpressionParsed.Create(expression, dataTable);
					// The parsed form is applied first so that the mode heuristics run. The
					// resulting text is then patched to put back the original preprocessor
					// wording.
					ChangeAxisExpressions(axis, parsedExpression);
					axis.Expression = axis.Expression.Replace(parsedExpression.PrettyPrint(), expression);
				}
				else
				{
					// If there's an unknown property, use the expression in a generic way.
					axis.Expression = FixExpressionAxisMode(Localization.FormatInvariant("$esc({0})", expression));
				}
			}

			/// <summary>
			/// If the expression was applied to a continouos axis, while the axis was categorical, we update the expression.
			/// </summary>
			private string FixExpressionAxisMode(string expression)
			{
				PlotExpressionParsed parsedExpression = PlotExpressionParsed.Create(expression, axis);
				var continuousAxis = axis.GetContinuousAxis();
				// A continuous expression on an axis with no continuous part is wrapped in angle
				// brackets, which makes it categorical.
				if (parsedExpression.IsContinuous && continuousAxis == null)
				{
					return Localization.FormatInvariant("<{0}>", expression);
				}

				return expression;
			}
		}

		#endregion
	}
}
