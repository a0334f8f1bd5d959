using System;
using Elteno.Dxp.Application.Visuals.Styles;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a visualization, for example a bar chart, a scatter plot, or a lattice plot.
	/// </summary>
	public abstract partial class Visualization : VisualContent, IPlotConfigureService, IPlotDataConfigurationProvider, IPlotActiveRangeProvider, IPlotSortOrderProvider, IDefinesImplicitDataProperties
	{
	#region Methods

		/// <summary>
		/// Gets all the active values of a specified axis.
		/// </summary>
		/// <param name="target">The axis to get the active values for.</param>
		/// <param name="rangePerFeature">The calculated active ranges per feature (i.e Facet).</param>
		/// <param name="usingFeatures">Indicates that the axis is in-use by Facet axes.</param>
		/// <param name="forcePositives"> If the corresponding axis expression should be forced positive.</param>
		protected virtual void GetActiveRanges(Axis target, IList<Data.Range> rangePerFeature, bool usingFeatures, IList<bool> forcePositives)
		{
			if(target == null)
				return;

			if(target.Column == null)
				return;

			if(target.AxisMode == AxisMode.Continuous)
			{
				var continuousScaleTable = PlotDataModel.GetContinuousScaleTable(target);
				if(continuousScaleTable != null)
				{
					// An empty scale table leaves every facet range as it was.
					if(continuousScaleTable.GetRowCount() == 0)
						return;
					var builder = new DataRowCursorBuilder(continuousScaleTable);
					ExpressionCursor<double> activeRangeMinCursor = builder.Create<double>(continuousScaleTable.GetColumn("Min"));
					ExpressionCursor<double> activeRangeMaxCursor = builder.Create<double>(continuousScaleTable.GetColumn("Max"));
					// The scale table must hold exactly one row per facet, because each row's
					// index is used directly as the slot into rangePerFeature. A count mismatch
					// would write ranges to the wrong facets or index past the list.
					Robustness.Validate(continuousScaleTable.GetRowCount() == rangePerFeature.Count, "Invalid continuous scale table; expected 1 row per feature!");
					ExpressionCursor<int> facetRowIndexCursor = builder.CreateRowIndex();
					using(var cursor = builder.Build())
					{
						while(cursor.MoveNext())
						{
							// A missing Min or Max becomes NaN, and then the table adds nothing
							// for that row.
							var activeRangeMax = activeRangeMaxCursor.IsCurrentValueValid ? activeRangeMaxCursor.CurrentValue : double.NaN;
							var activeRangeMin = activeRangeMinCursor.IsCurrentValueValid ? activeRangeMinCursor.CurrentValue : double.NaN;
							var numericRange = new List<Data.Range>();
							numericRange.Add(rangePerFeature[facetRowIndexCursor.CurrentValue]);
							// String columns ignore the Min and Max values from the table and use
							// the column's own numeric range, never forced positive.
							if(target.Column.Properties.DataType == DataType.String)
							{
								numericRange.Add(GetNumericRange(target.Column, false));
							}
							else if(!double.IsNaN(activeRangeMin) && !double.IsNaN(activeRangeMax))
							{
								numericRange.Add(new Data.Range(activeRangeMin, activeRangeMax));
							}
							// The union folds the incoming range for this facet together with the
							// table's range, so ranges only widen across repeated calls and never
							// shrink. If neither bound was usable, the list holds only the
							// incoming range and the entry is written back unchanged.
							rangePerFeature[facetRowIndexCursor.CurrentValue] = Elteno.Dxp.Data.Range.Union(numericRange);
						}
					}
				}
				else if(!usingFeatures)
				{
					var index = 0;
					var numericRange = new List<Data.Range>();
					numericRange.Add(rangePerFeature[index]);
					// Date-time binned continuous axes with a single expression take the active
					// range of the column rather than its full range, so the axis follows the data
					// that is currently active.
					if(target.IsContinuousBinnedAxis && target.PlotExpression.IsSingle && target.PlotExpression.AxisExpressions[0].IsBinByDateTime)
					{
						numericRange.Add(GetActiveNumericRange(target.Column));
					}
					else
					{
						numericRange.Add(GetNumericRange(target.Column, forcePositives[0]));
					}
					if(forcePositives[0])
					{
						// When positive values are forced, any valid range that touches zero or
						// goes below it is dropped before the union, so a log-style axis never
						// gets a non-positive bound. Invalid ranges are kept because they carry no
						// bounds to harm the union.
						numericRange = numericRange.FindAll(range => !range.IsValidRange || (range.Low > 0 && range.High > 0));
					}
					rangePerFeature[index] = Elteno.Dxp.Data.Range.Union(numericRange);
				}
			}
		}

		/// <summary>
		/// Return a trigger that list the properties that should affect the sorting of category breakdown.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="triggers"></param>
		[ProtectedAttribute()]
		internal virtual void GetSortOrderTrigger(DocumentNode target, IList<Trigger> triggers)
		{
		}

		/// <summary>
		/// Set the sorting of category breakdown.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="rowMapper"></param>
		[ProtectedAttribute()]
		internal virtual void SetSortOrder(DocumentNode target, CategoryMapper rowMapper)
		{
		}

		/// <summary>
		/// When document preferences have been copied to this document, this method is called to apply the relevant preferences.
		/// You should not call this method manually.
		/// </summary>
		/// <param name="preferenceManager">An object from which the relevant preference data can be retrieved.</param>
		protected override void ApplyUserPreferencesCore(PreferenceManager preferenceManager)
		{
			//Set the message font.
			var visualizationPreferences = preferenceManager.GetPreference<VisualizationPreferences>();
			// Details-on-demand tables never get the empty-marking message settings, but they
			// still get the general plot preferences below.
			if(!(this is DetailsOnDemandTablePlot))
			{
				Data.SetNullableProperty((FontPropertyName)VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont, visualizationPreferences.LimitingMarkingsEmptyMessageFontInfo);
				Data.LimitingMarkingsEmptyBehavior = visualizationPreferences.LimitingMarkingsEmptyBehavior;
				Data.LimitingMarkingsEmptyMessage = visualizationPreferences.LimitingMarkingsEmptyMessage;
			}

			ApplyPreferences.ApplyPlotPreferences(this);
		}

		/// <summary>
		/// Performs the auto-configuration for the visualization.
		/// </summary>
		internal virtual void AutoConfigureCore()
		{
			using(Timing.BeginBlock("Visualization.AutoConfigureCore"))
			{
				// Old data references are cleared before auto-configuration, so that filters, when
				// clauses and subsets from a previous configuration are not kept.
				ClearDataReferences();
				data.AutoConfigure();
				// The data table legend item is shown only when more than one table is offered in
				// axis controls.
				data.DataTableLegendItem.Visible = Context.GetService<Elteno.Dxp.Data.DataManager>().Tables.Count(table => table.IncludeInAxisControls) > 1;
				// Start with marking legend hidden on all visualizations.
				data.MarkingLegendItem.Visible = false;

				UpdateAxesEvaluationMode();
			}
		}

		/// <summary>
		/// Initializes this visualization with the data of another visualization.
		/// </summary>
		/// <param name="sourceVisualization">The visualization to be used as a source.</param>
		/// <returns><code>true</code> if all the visualization values were initialized; otherwise <code>false</code>.</returns>
		internal virtual bool InitFrom(Visualization sourceVisualization)
		{
			DescriptionExpression = sourceVisualization.DescriptionExpression;
			ShowDescription = sourceVisualization.ShowDescription;
			this.data.InitFrom(sourceVisualization.Data);
			UpdateAxesEvaluationMode();
			HandleMultipleSelections();
			// Charts that cannot fill time series gaps always have the option forced off, whatever
			// the source chart had.
			if(SupportsFillTimeSeriesGaps)
			{
				FillTimeSeriesGaps = sourceVisualization.FillTimeSeriesGaps;
			}
			else
			{
				FillTimeSeriesGaps = false;
			}
			ShowMultipleTablesMismatchWarnings = sourceVisualization.ShowMultipleTablesMismatchWarnings;
			this.Legend.InitFrom(sourceVisualization.Legend);
			this.HorizontalLegend.InitFrom(sourceVisualization.HorizontalLegend);
			if(SupportsTransparency)
			{
				Transparency = sourceVisualization.Transparency;
			}

			var source = sourceVisualization as IConditionalColorAxis;
			// Copying stops early when either chart has a conditional color interface but no color
			// axis, which skips the palette transfer below. The common settings above have already
			// been copied by then.
			if(source != null && !source.HasColorAxis)
				return false;
			var target = this as IConditionalColorAxis;
			if(target != null && !target.HasColorAxis)
				return false;

			//Manually handle the default categorical rule
			if(sourceVisualization is IColorAxis sourceChart)
			{
				if(this is IColorAxis targetChart && targetChart.ColorAxis != null)
				{
					var defaultTargetRule = targetChart.ColorAxis.DefaultCategoricalColoring.GetCategoricalColorRule();
					var actualSourceRule = sourceChart.ColorAxis.DefaultCategoricalColoring.GetCategoricalColorRule();
					if(actualSourceRule != null)
					{
						// Only the palette of the default categorical rule is copied, not the rule
						// itself, so the target keeps its own rule object.
						defaultTargetRule?.SetColors(actualSourceRule.GetPalette());
					}
				} 
			}
			return false;
		}

		/// <summary>
		/// Gets a collection of information about all AXIS properties in this visualization, including
		/// information about the actual axes.
		/// </summary>
		/// <returns></returns>
		internal virtual DimensionDescriptionCollection GetDimensions()
		{
			return new DimensionDescriptionCollection(this.Title);
		}

		/// <summary>
		/// Initializes this axis from a plot dimension.
		/// </summary>
		/// <param name="axis">The axis to initiate.</param>
		/// <param name="dimension">The class holding the dimension data. Null will cause the axis to be cleared</param>
		/// <param name="isMeasure">true if dimension represents a measure axis, false otherwise.</param>
		/// <param name="usedDimensions">A list containing all the dimension that already have been initiated.
		/// <seealso cref="PlotCommand.ExecuteCore"/>
		/// </param>
		internal bool InitAxisFromDimension(Axis axis, DimensionDescription dimension, bool isMeasure, IList<DimensionDescription> usedDimensions)
		{
			return InitAxisFromDimension(axis, dimension, isMeasure, usedDimensions, false);
		}

		/// <summary>
		/// Initializes this axis from a plot dimension.
		/// </summary>
		/// <param name="axis">The axis to initiate.</param>
		/// <param name="dimension">The class holding the dimension data. Null will cause the axis to be cleared</param>
		/// <param name="isMeasure">true if dimension represents a measure axis, false otherwise.</param>
		/// <param name="usedDimensions">A list containing all the dimension that already have been initiated.</param>
		/// <param name="useSingleExpression"></param>
		/// <seealso cref="PlotCommand.ExecuteCore"/>
		internal bool InitAxisFromDimension(Axis axis, DimensionDescription dimension, bool isMeasure, IList<DimensionDescription> usedDimensions, bool useSingleExpression)
		{
			bool ok = dimension != null;
			if(dimension != null)
			{
				var axisDImension = axis as IDataAxis;
				// A column names dimension is rejected for axes that should not carry that level,
				// before it is recorded as used.
				if(dimension.IsColumnNames && !IncludeColumnNamesExpression(axisDImension))
				{
					return false;
				}
				usedDimensions.Add(dimension);
				var alreadyCopiedAxis = dimension.Node as Axis;
				// An axis node that was already copied is reused directly. Only when there is
				// none, or copying from it fails, is the dimension's expression text parsed.
				if(alreadyCopiedAxis == null || !axis.InitFrom(alreadyCopiedAxis))
				{
					var parsedExpression = PlotExpressionParsed.Create(dimension.Expression, axis);
					if(parsedExpression.IsValid)
					{
						PlotHeuristics.ChangeAxisExpressions(axis, parsedExpression, -1, -1);
					}
					else
					{
						ok = false;
					}
				}
			}
			if(!ok)
			{
				// On failure, measure axes are cleared to an empty expression and category axes to
				// "<>". Both values are then reported as false below.
				axis.Expression = isMeasure ? string.Empty : "<>";
			}

			if(string.IsNullOrEmpty(axis.Expression) || axis.Expression == "<>")
			{
				return false;
			}
			// When a single expression is requested, every part after the first is discarded. For
			// example, a three-part expression keeps only part 0.
			if(useSingleExpression && axis.PlotExpression.IsMultiple)
			{
				axis.PlotExpression = axis.PlotExpression.GetPartAsPlotExpression(0);
			}

			// The after-initialization step runs only for axes that were actually filled, and
			// never when the dimension is null.
			dimension?.PerformAfterInitialization(axis);
			return true;
		}

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal void ClearDataReferences()
		{
			// Clearing runs in a transaction, so every reset done by ClearDataReferencesCore is
			// undone together.
			Transactions.ExecuteTransaction(ClearDataReferencesCore);
		}

		/// <summary>
		/// Called by ClearDataReferences in a transaction.
		/// Override when the visualization has other references to data objects such as expressions that must be cleared when the configuration is cleared.
		/// </summary>
		[ProtectedAttribute()]
		internal virtual void ClearDataReferencesCore()
		{
			this.Data.WhereClauseExpression = null;
			this.Data.WhenClause.Clear();
			if(SupportsSelections())
			{
				// Subsets are reset only on visualizations that support selections.
				data.Subsets.Reset();
			}
		}

		/// <summary>
		/// Called every time the visualization has been configured
		/// </summary>
		/// <seealso cref="IPlotConfigureService.Configure()"/>
		protected override void OnConfigure()
		{
			base.OnConfigure();
			// State is synchronized after the base configuration step, so it reflects the new
			// setup.
			data.SynchronizeState();
		}

		/// <summary>
		/// Called every time the visualization has been reconfigured
		/// </summary>
		protected override void OnReconfigure()
		{
			base.OnReconfigure();
			data.SynchronizeState();
		}

		/// <summary>
		/// Configures the visualization with a specified heuristics.
		/// </summary>
		/// <param name="heuristics">The heuristics that should be applied to configure the visualization.</param>
		/// <returns>True if configuration was sucessful, false otherwise.</returns>
		[ProtectedAttribute()]
		internal virtual bool OnConfigurePlot(PlotHeuristics heuristics)
		{
			bool aggregated = IsAggregationEnabled();
			IDataAxis axis = heuristics.GetProperty("Axis") as IDataAxis;

			bool ok = false;
			// Both the configuration and the aggregation fix-up run in one transaction, so they
			// are applied, or undone, as a single step.
			Transactions.ExecuteTransaction(() =>
			                                {
				                                if(axis != null)
				                                {
					                                ok = OnConfigureAxis(axis, heuristics);
				                                }
				                                else
				                                {
					                                ok = heuristics.Apply(this);
				                                }

				                                // Aggregation methods are reapplied only when
				                                // configuring switched aggregation on or off. A
				                                // change in that state would leave the axes holding
				                                // expressions of the wrong shape.
				                                if(aggregated != IsAggregationEnabled())
				                                {
					                                PlotHeuristics.ApplyAggregationMethods(this);
				                                }
			                                }
			);
			return ok;
		}

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal bool IsUsingColumnNamesLevel()
		{
			var configurations = DataConfiguration.AxisConfigurations;
			foreach(PlotDataAxisConfiguration configuration in configurations)
			{
				if(configuration.AxisMode == InternalAxisMode.Continuous)
				{
					if(configuration.Expressions.Any(expression => expression.IsColumnNamesLevel))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Determines if the columns names level should be included when initializing the provided axis.
		/// Enables controlling how the InitFrom dialog is working. Eg., changing the axes order in Scatter Plots.
		/// </summary>
		/// <param name="axis"></param>
		/// <returns>True if the axis changed is not the multiple axis</returns>
		internal virtual bool IncludeColumnNamesExpression(IDataAxis axis)
		{
			var addCategoricalLevel = false;
			if(axis.Categorical != null)
			{
				var multipleAxes = GetAxes();
				foreach(var multipleAxis in multipleAxes)
				{
					if(multipleAxis.Continuous != null && multipleAxis.Configuration.SupportsMultipleExpressions)
					{
						// The column names level is added only when the first continuous axis that
						// supports multiple expressions is a different axis from this one. Only
						// that first axis is checked.
						addCategoricalLevel = multipleAxis != axis;
						break;
					}
				}
			}
			return addCategoricalLevel;
		}

		/// <exclude/>
		internal virtual bool SupportsSelections()
		{
			return false;
		}

		/// <summary>
		/// Determines if the selections level should be included when initializing the provided axis.
		/// Enables controlling how the InitFrom dialog is working. Eg., changing the axes order in Scatter Plots.
		/// </summary>
		/// <param name="axis"></param>
		/// <returns>True if the axis changed can have the selections defined as level.</returns>
		internal virtual bool IncludeSelections(IDataAxis axis)
		{
			var addSelections = (axis.Categorical != null);
			return addSelections;
		}

		internal void HandleMultipleSelections(VisualizationSubset selection, bool enabled)
		{
			Transactions.ExecuteTransaction(() =>
			                                {
				                                selection.Enabled = enabled;
				                                // Subsets are only rearranged once two or more are
				                                // enabled. A single enabled subset needs no extra
				                                // level.
				                                if(data.Subsets.Count(sel => sel.Enabled) > 1)
				                                {
					                                HandleMultipleSelections();
				                                }
				                                if(this is BarChart bar && selection == data.Subsets.All &&
				                                   selection.Enabled && bar.ColorAxis.PlotExpression.ContainsSubsetsName() &&
				                                   bar.StackMode != StackMode.None)
				                                {
					                                // Stacking is switched off when the "All" subset is
					                                // enabled on a bar chart whose color axis already
					                                // splits by subsets. Bars for overlapping subsets
					                                // would otherwise be stacked on top of each other.
					                                bar.StackMode = StackMode.None;
				                                }
			}
			);
		}

		/// <exclude/>
		internal void HandleMultipleSelections()
		{
			if(!SupportsSelections())
			{
				return;
			}

			if(data.Subsets.Count(selection => selection.Enabled) < 2)
			{
				return;
			}

			var axes = GetAxes();
			// If any axis already shows the subsets level, the subclass hook is skipped, because
			// the subsets can already be told apart.
			var usesSelectionLevel = axes.Any(axis => axis.PlotExpressionParsed.ContainsSubsetsName());
			if(!usesSelectionLevel)
			{
				HandleMultipleSelectionsCore();
			}
		}

		/// <exclude/>
		internal virtual void HandleMultipleSelectionsCore()
		{
		}

		/// <summary>
		/// Called when configuring a specific plot.
		/// </summary>
		/// <param name="axis">The axis to configure. Can be used to supply hints about the configuration being ongoing.</param>
		/// <param name="heuristics">The heuristics that should be applied to implement changes in the visualization.</param>
		/// <returns></returns>
		[ProtectedAttribute()]
		internal virtual bool OnConfigureAxis(IDataAxis axis, PlotHeuristics heuristics)
		{
			// This check is made before the heuristics run, because they may turn a single
			// expression into several. The column names level is then added only when the axis has
			// just become multiple and no continuous axis uses that level yet.
			var isMultipleAxisThatSupportColumnNamesLevel = axis.Continuous != null && !(axis.PlotExpressionParsed.IsValid && axis.PlotExpressionParsed.IsMultiple) && axis.Configuration.SupportsMultipleExpressions;
			var heuristicsService = axis.GetService<IAxisConfigureService>();
			// The axis-specific configure service takes priority. The general heuristics are used
			// only when no such service exists or when it reports failure.
			bool ok = (heuristicsService != null && heuristicsService.ConfigureAxis(this, heuristics)) || heuristics.Apply(this);

			if(ok && isMultipleAxisThatSupportColumnNamesLevel && axis.AxisMode == AxisMode.Continuous && axis.PlotExpressionParsed.IsMultiple && !IsUsingColumnNamesLevel())
			{
				OnApplyColumnNamesLevel(axis);
			}

			return ok;
		}

		/// <summary>
		/// Add a Columns Names on the dragged axis
		/// </summary>
		/// <param name="multipleAxis"></param>
		[ProtectedAttribute()]
		internal virtual void OnApplyColumnNamesLevel(IDataAxis multipleAxis)
		{
		}

		/// <summary>
		/// Add the <see cref="PlotExpressionParsed.ColumnNamesCategorical" /> to the axis plot expression. This will enable columns names level.
		/// </summary>
		/// <param name="axis">The axis to update.</param>
		protected static void ApplyColumnNamesOnAxis(Axis axis)
		{
			Robustness.ValidateArgumentNotNull("axis", axis);
			axis.PlotExpression = axis.PlotExpression.Add(PlotExpressionParsed.ColumnNamesCategorical);
		}

		/// <summary>
		/// Add the <see cref="PlotExpressionParsed.SelectionsCategorical" /> to the axis plot expression. This will enable the selections level.
		/// </summary>
		/// <param name="axis">The axis to update.</param>
		protected static void ApplySelectionsOnAxis(Axis axis)
		{
			Robustness.ValidateArgumentNotNull("axis", axis);
			axis.PlotExpression = axis.PlotExpression.Add(PlotExpressionParsed.SelectionsCategorical);
		}

		/// <exclude/>
		internal string GetDefaultAggregationMethod(IDataTable dataTable, DataType dataType, bool preferFirstToCount, IDataAxis axis)
		{
			string defaultAggregationMethod = GetDefaultAggregationMethodCore(dataType, preferFirstToCount, axis);

			if(dataTable != null)
			{
				var registry = dataTable.MethodRegistry;
				// A method found by its name wins. The first aggregation method registered for the
				// data type is used only as a fallback, and the name is returned as it is when
				// neither exists.
				if(registry.HasMethod(defaultAggregationMethod))
				{
					return defaultAggregationMethod;
				}

				//Only test the dataType if we didn't find the method using a name tag.
				if(dataType != null)
				{
					IPublicMethod method = registry.FindAggregationMethods(dataType).FirstOrDefault();
					if(method != null)
					{
						return method.Name;
					}
				}
			}
			return defaultAggregationMethod;
		}

		/// <exclude/>
		internal virtual string GetDefaultAggregationMethodCore(DataType dataType, bool preferFirstToCount, IDataAxis axis)
		{
			if(dataType != null && dataType.IsNumeric)
			{
				return "Sum";
			}
			// Strings default to "First" only when no axis is given. Otherwise they fall through
			// to the preference flag, like any non-numeric type.
			if(dataType != null && (dataType).Equals(DataType.String) && axis == null)
			{
				return "First";
			}
			return preferFirstToCount ? "First" : "UniqueCount";
		}

		/// <exclude />
		[ProtectedAttribute()]
		internal void GeneratePlotMessages(List<PlotMessage> messages)
		{
			// The empty-marking message replaces every other message. Errors are not shown while
			// rendering is altered and this behavior is chosen.
			if(HasAlteredRendering() && Data.LimitingMarkingsEmptyBehavior == LimitingMarkingsEmptyBehavior.ShowMessage)
			{
				messages.Add(PlotMessage.Styled(Data.LimitingMarkingsEmptyMessage, Data.LimitingMarkingsEmptyMessageFontInternal));
				return;
			}

			var dataErrors = new List<string>();
			PlotDataModel.GetErrors(dataErrors);
			dataErrors.ForEach(error => messages.Add(PlotMessage.Error(error)));
			// Data errors hide evaluation errors, and evaluation errors hide the subclass
			// messages. Only the first non-empty tier is shown, which also counts any messages the
			// caller passed in.
			if(messages.Count > 0)
			{
				return;
			}

			var evaluationErrors = new List<ViewHandleError>();
			PlotDataModel.GetViewEvaluationErrors(evaluationErrors);
			var listOfMessages = new List<string>();
			foreach(var error in evaluationErrors)
			{
				var message = error.GetShortDisplayMessage();
				var hint = error.GetHint();
				if(!string.IsNullOrEmpty(hint))
				{
					message += Environment.NewLine + hint;
				}
				listOfMessages.Add(message);
			}
			// Identical message and hint pairs are collapsed, so the same error from several views
			// appears only once.
			messages.AddRange(listOfMessages.Distinct().Select(PlotMessage.Error));
			if(messages.Count > 0)
			{
				return;
			}

			GeneratePlotMessagesCore(messages);
		}

		/// <exclude />
		internal bool HasNonStreamingPlotMessages()
		{
			if(HasAlteredRendering() && Data.LimitingMarkingsEmptyBehavior == LimitingMarkingsEmptyBehavior.ShowMessage)
			{
				return true;
			}
			var dataErrors = new List<string>();
			PlotDataModel.GetErrors(dataErrors);
			if(dataErrors.Count > 0)
			{
				return true;
			}

			var evaluationErrors = new List<ViewHandleError>();
			PlotDataModel.GetViewEvaluationErrors(evaluationErrors);
			// An evaluation that is still pending does not count as a message here, so a chart
			// that is only waiting for results is not reported. Every other error type does count.
			var hasOnlyEmptyNoResultYetErrors = evaluationErrors.All(e => e is NoResultYetViewHandleError);
			if(!hasOnlyEmptyNoResultYetErrors)
			{
				return true;
			}

			var plotMessages = new List<PlotMessage>();
			GeneratePlotMessagesCore(plotMessages);
			return plotMessages.Count > 0;
		}

		/// <exclude/>
		[ProtectedAttribute()]
		internal virtual void GeneratePlotMessagesCore(IList<PlotMessage> messages)
		{
		}

		/// <exclude/>
		internal Trigger GetDescriptionTrigger()
		{
			var styleManager = Context.GetService<StyleManager>();
			//Update the description if the description font or the stylesheet has changed.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, PropertyNames.ShowDescription, PropertyNames.DescriptionFont, PropertyNames.Description),
				Trigger.CreatePropertyTrigger(styleManager, StyleManager.PropertyNames.StyleSheet));
		}

		/// <exclude/>
		[ProtectedAttribute()]
		internal virtual void GeneratePlotIssues(VisualizationIssueCollection issues)
		{
			foreach(var category in DataConfiguration.Warnings)
			{
				foreach(var warning in category.Value)
				{
					// When these warnings are turned off, the loop breaks out of this category, so
					// none of its warnings are reported. The other categories still are.
					if(category.Key == Resources.ConfigurationWarning_MultipleTables_Smearing_Title)
					{
						if(!ShowMultipleTablesMismatchWarnings)
						{
							break;
						}
						issues.ReportWithHelp(category.Key, warning, SeverityRank.Warning, Resources.ConfigurationWarning_MultipleTables_PropertyPageLinkMessage, new DocumentNodeHandle(Data.Relations), string.Empty);
					}
					else if(category.Key == Elteno.Dxp.Data.Properties.Resources.FilterRuleConfigErrorPlotIssueTitle)
					{
						issues.ReportWithHelp(category.Key, warning, SeverityRank.Notification, Resources.FilterRuleConfigErrorPropertyPageLinkMessge, new DocumentNodeHandle(filterRules), string.Empty);
					}
					else if(category.Key == Resources.DetailConfigErrorPlotIssueTitle)
					{
						var trellisVisualization = this as TrellisVisualization;
						if(trellisVisualization != null)
						{
							issues.ReportWithHelp(category.Key, warning, SeverityRank.Notification, Resources.DetailConfigErrorPropertyPageLinkMessage, new DocumentNodeHandle(trellisVisualization.GetDetails()), string.Empty);
						}
						else
						{
							issues.Report(category.Key, warning, SeverityRank.Notification);
						}
					}
					else if(category.Key == Resources.CompensateForMissingValuesPlotIssueTitle)
					{
						//Show the link to the appearance page (instead of the plot and data property page) as that is where the checkbox is.
						issues.ReportWithHelpPath(category.Key, warning, SeverityRank.Warning, Resources.ConfigurationWarning_CompensateForMissingValues_PropertyPageLinkMessage, Resources.AppearancePropertyDialogTitle, string.Empty);
					}
					else
					{
						issues.Report(category.Key, warning, SeverityRank.Notification);
					}
				}
			}

			var messages = new List<string>(); ;
			PlotDataModel.GetViewEvaluationWarnings(messages);
			foreach(var message in messages)
			{
				issues.Report(Resources.MarkingPlotIssueTitle, message, SeverityRank.Notification);
			}

			var markingReference = this.Data.MarkingReference;
			var dataTableReference = this.Data.DataTableReference;
			if (markingReference != null && dataTableReference != null)
			{
				if (!markingReference.IsSelectionValid(dataTableReference, out string reason))
				{
					// An invalid marking with no reason is not reported.
					if (reason != null)
					{
						issues.Report(Resources.MarkingPlotIssueTitle, reason, SeverityRank.Notification);
					}
				}
			}
		}

		/// <exclude />
		internal IList<PlotMessage> GetPlotMessages()
		{
			var list = new List<PlotMessage>();
			this.GeneratePlotMessages(list);
			return list;
		}

		/// <exclude/>
		internal override bool OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(InvalidationLevel invalidationLevel,
			InvalidationReason invalidationReason, ChangedProperty changedProperty, bool isUndoableProperty)
		{
			// A change to this node's own Appearance property is handled here without enqueueing
			// another Appearance event, so the event does not fire itself again.
			if(ReferenceEquals(changedProperty.Node, this) && ReferenceEquals(changedProperty.PropertyName, PrivatePropertyNames.Appearance))
			{
				return true;
			}
			EnqueueEventAndFireInvalidationTriggers_OBSOLETE_DO_NOT_USE(PrivatePropertyNames.Appearance, invalidationLevel, invalidationReason, changedProperty);
			return true;
		}

		[ProtectedAttribute()]
		internal virtual void SetDefaultFormatting(params IFormattingHost[] formattingHosts)
		{
			foreach(var formattingHost in formattingHosts)
			{
				var hostFormatting = formattingHost.DefaultFormatting;
				var numericDataTypes = new List<DataType>();
				foreach(var dataType in DataType.AvailableDataTypes)
				{
					if(dataType.IsNumeric)
						numericDataTypes.Add(dataType);
				}
				foreach(var dataType in numericDataTypes)
				{
					// Only number formats that are still empty are filled, so formats the user has
					// set are kept. Formatters that are not number formatters are skipped.
					if(hostFormatting.IsEmpty(dataType))
					{
						if(CreateAxisFormatterImplementation(dataType) is NumberFormatter defaultFormatter)
							hostFormatting.SetFormatter(defaultFormatter, dataType);
					}
				}
			}
		}


		/// <summary>
		/// Gets a service of a specified type.
		/// </summary>
		/// <param name="serviceType">The <see cref="System.Type"/> of service to retrieve.</param>
		/// <returns>A service of the specified type.</returns>
		protected override object GetService(Type serviceType)
		{
			if(serviceType == typeof(IPlotActiveRangeProvider))
				return this;
			if(serviceType == typeof(IPlotSortOrderProvider))
				return this;
			if(serviceType == typeof(IPlotDataConfigurationProvider))
				return this;
			if(serviceType == typeof(VisualizationData))
				return this.Data;
			if(serviceType == typeof(IHasDataTableReference))
			{
				return this.Data;
			}
			if(serviceType == typeof(PlotDataModel))
				return this.PlotDataModel;
			if(serviceType == typeof(IPlotConfigureService))
			{
				return this;
			}
			if(serviceType == typeof(FilterRuleCollection) && SupportsFilterRulesCore())
			{
				return filterRules;
			}
			if(serviceType == typeof(IDataPropertyRegistry))
			{
				// A registry is built only after the node has left the Created state. Until then
				// the base service is used instead. The registry of the visual collection, when
				// there is one, is preferred to the base one.
				if(InternalNodeState != InternalNodeState.New)
				{
					var visualCollection = Context.GetAncestor<VisualCollection>();
					IDataPropertyRegistry registry;
					if(visualCollection != null)
					{
						registry = visualCollection.GetService<IDataPropertyRegistry>();
					}
					else
					{
						registry = (IDataPropertyRegistry)base.GetService(serviceType);
					}

					return GetDataPropertyRegistry(registry);
				}
			}
			return base.GetService(serviceType);
		}

	#endregion//Methods
	}

}
