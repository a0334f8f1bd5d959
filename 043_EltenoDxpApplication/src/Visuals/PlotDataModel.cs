using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Provides access to aggregated data and the build result, i.e. the DataViews, constructed by the visualization.
	/// From within a visualization, one can use this document model instance to access the data that that visualization
	/// shows and manages.
	/// 
	/// Each visualization is responsible for interpreting terms in <see cref="Elteno.Dxp.Data.Visuals.PlotDataConfiguration"/>
	/// and for adding its own DataViews to the model.
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal sealed partial class PlotDataModel : DocumentNode
	{
		private const string ViewKey = "View", InnerViewKey = "InnerView", ShadowViewKey = "ShadowView",
		                     BarStatisticsViewKey = "BarStatisticsKey";

		/// <summary>
		/// Holds the outcome of the last view build; null until a build has produced one, which is
		/// why callers treat a null result as an error state.
		/// </summary>
		private readonly UndoableProperty<PlotDataBuildResult> buildResult;
		/// <summary>
		/// Keyed by view name; getters look views up here and the view triggers watch this
		/// property, so replacing entries fires the data triggers.
		/// </summary>
		private readonly UndoableDictionary<string, DataView2> views;
		/// <summary>
		/// Not serialized; it is recreated in WPS_SetupExternalEventHandlers, and for shared nodes
		/// it is stored in the session overrides instead of this field.
		/// </summary>
		[field: NonSerialized] private ExternalEventManager externalEventManager;
		private readonly RuntimeProperty<ImmutableDictionary<Guid, RuleResult>> ruleResult;
		private readonly RuntimeProperty<ImmutableDictionary<Guid, bool>> isRuleUsed;
		private readonly RuntimeProperty<ImmutableDictionary<Guid, int>> ruleIndexes;

		/// <summary>
		/// Not serialized, so a deserialized model reads the initial count of zero again.
		/// </summary>
		[NonSerialized]
		private readonly DesignPatternViolationProperty<int> performBuildViewsCount = new DesignPatternViolationProperty<int>(0);

		/// <summary>
		/// Name of the attribute that is used to store unpivot ids on the visualization data table.
		/// </summary>
		public static string UnpivotIdColumnName
		{
			get { return "Axis.Default.Names"; }
		}

		/// <summary>The name of a subset data axis</summary>
		public static string SubsetColumnName
		{
			get { return "Axis.Subsets.Names"; }
		}

		/// <summary>
		/// Name of the attribute that is used in ALL visualizations to store the outer row id.
		/// </summary>
		public static string OuterRowIdColumnName
		{
			get { return "__OuterRowId__"; }
		}

		/// <summary>
		/// Name of the attribute that is used in 2D scatter charts to store the current marking.
		/// </summary>
		public static string MarkingColumnName
		{
			get { return "__Marking__"; }
		}

		/// <summary>
		/// The internal name that is used for the abstract attribute used in multicentric visualizations to
		/// marry unpivot id:s on the underlying data.
		/// </summary>
		public static string InternalUnpivotIdColumnName
		{
			get { return "__UnpivotId__"; }
		}

		/// <summary>
		/// The views dictionary and build result must be created here because every getter and
		/// trigger below reads them; the build result starts as null.
		/// </summary>
		internal PlotDataModel()
		{
			CreateProperty(PropertyNames.Views, out views);
			CreateProperty(PrivatePropertyNames.BuildResult, out buildResult, null);
			InitRuntimeProperties(out ruleResult, out isRuleUsed, out ruleIndexes);
		}

		/// <summary>
		/// Deserialization restores the build result and views, but the runtime rule properties are
		/// rebuilt empty, just as in the default constructor.
		/// </summary>
		private PlotDataModel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.BuildResult, out buildResult);
			DeserializeProperty(info, context, PropertyNames.Views, out views);
			InitRuntimeProperties(out ruleResult, out isRuleUsed, out ruleIndexes);
		}

		#region Properties

		/// <summary>
		/// Gets the build result of the visualization. This can contain errors from the evaluation.
		/// </summary>
		/// <value>The build result.</value>
		public PlotDataBuildResult BuildResult
		{
			get { return buildResult.Value; }
			private set { buildResult.Value = value; }
		}

		/// <summary>
		/// Indicates whether the build table is considered an empty view for this visualization.
		/// This is true, for example, when the chart expression is empty.
		/// </summary>
		public bool HasEmptyView
		{
			// True whenever no view is stored under the main view key, whether the expression was
			// empty or the build has not yet added the view.
			get { return View == null; }
		}

		/// <summary>
		/// Gets the data view with hierarchies.
		/// </summary>
		/// <value>The data view with hierarchies.</value>
		public DataView2WithHierarchies View
		{
			// The cast throws if a view stored under this key is not a DataView2WithHierarchies; a
			// missing view gives null.
			get { return (DataView2WithHierarchies)GetView(ViewKey); }
		}

		/// <summary>
		/// Gets the data view without hierarchies.
		/// </summary>
		/// <value>The data view without hierarchies.</value>
		public DataView2 ViewWithoutHierarchies
		{
			get { return GetView("ViewImpl"); }
		}

		/// <summary> Gets the inner data view with hierarchies. </summary>
		public DataView2WithHierarchies InnerView
		{
			get { return (DataView2WithHierarchies)GetView(InnerViewKey); }
		}

		/// <summary> Gets the shadow view used when computing color ranges </summary>
		public DataView2 ShadowView
		{
			get { return GetView(ShadowViewKey); }
		}

		/// <summary>
		/// Gets DataView with base-D Statistics for bar charts.
		/// </summary>
		public DataView2 BarStatisticsView
		{
			get { return GetView(BarStatisticsViewKey); }
		}

		/// <summary>
		/// The collection of all data views created by the document.
		/// </summary>
		public IEnumerable<DataView2> AllViews
		{
			get { return views.Values; }
		}

		/// <summary>
		/// Returns a trigger representing the change of the highlight selection.
		/// </summary>
		public Trigger HighlightTrigger
		{
			get { return Trigger.CreatePropertyTrigger(Highlighting, HighlightSelection.PropertyNames.Selection); }
		}

		/// <summary>
		/// Returns the data table that the visualization is based on.
		/// </summary>
		public DataTable BaseTable
		{
			get { return (Context.GetService<VisualizationData>()).DataTableReference; }
		}

		/// <summary>
		/// Returns the marking.
		/// </summary>
		public DataSelection Marking
		{
			get { return (Context.GetService<VisualizationData>()).MarkingReference; }
		}

		/// <summary>
		/// Returns the highlightselection.
		/// </summary>
		public HighlightSelection Highlighting
		{
			get { return (Context.GetService<VisualizationData>()).Highlighting; }
		}

		/// <summary>
		/// Returns <c>true</c> if any kind of error exists.
		/// </summary>
		public bool HasErrors
		{
			// Builds views first so the answer reflects the current configuration; a missing build
			// result counts as an error, not as success.
			get
			{
				BuildViews();
				return BuildResult == null || BuildResult.Errors.Count > 0;
			}
		}

		/// <summary>
		/// Returns a trigger representing the views being rebuilt.
		/// </summary>
		public Trigger BuildTrigger
		{
			get { return Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.BuildResult); }
		}

		/// <summary>
		/// Returns a trigger representing a change of the streaming values without marking.
		/// </summary>
		public Trigger StreamingValuesWithoutMarkingTrigger
		{
			get
			{
				Trigger viewTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.Views);
				// Listens only to streaming views, and only for their fallback and non-marking
				// columns, so marking changes alone do not fire it.
				Trigger resultTrigger = Trigger.CreateSubTreeTrigger(this, typeof(StreamingDataView2Cxx),
				                                                     DataView2Cxx.PropertyNames.ColumnsFallback,
				                                                     DataView2.PropertyNames.ColumnsWithoutMarking);
				return Trigger.CreateCompositeTrigger(viewTrigger, resultTrigger);
			}
		}

		/// <summary>
		/// Returns a trigger representing a change of the data used to create this table.
		/// The values trigger requires the view being attached, which occurs after a <see cref="Elteno.Dxp.Framework.Commands.Command.Execute"/>
		/// AND the next <see cref="Elteno.Dxp.Framework.Scheduling.SimpleCoordinatedExternalCommand.OnNodeTreeSynchronized"/>.
		/// The result view will always be synchronized when.
		/// If the accessor exists, it will be synchronized before the model.
		/// </summary>
		public Trigger ValuesTrigger
		{
			get
			{
				Trigger viewTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.Views);
				// Includes IsAttached so the trigger also fires when a view is attached to the
				// tree, not only when its data changes.
				Trigger resultTrigger = Trigger.CreateSubTreeTrigger(this, typeof(DataView2), DocumentNode.PropertyNames.IsAttached,
				                                                     DataView2.PropertyNames.BaseResult, DataView2.PropertyNames.Columns);
				return Trigger.CreateCompositeTrigger(viewTrigger, resultTrigger);
			}
		}

		/// <summary>
		/// Returns a trigger representing a change of the data used to create this table.
		/// The values trigger requires the view being attached, which occurs after a <see cref="Elteno.Dxp.Framework.Commands.Command.Execute"/>
		/// AND the next <see cref="Elteno.Dxp.Framework.Scheduling.SimpleCoordinatedExternalCommand.OnNodeTreeSynchronized"/>.
		/// The result view will always be synchronized when.
		/// If the accessor exists, it will be synchronized before the model.
		/// </summary>
		public Trigger ValuesWithoutMarkingTrigger
		{
			get
			{
				Trigger viewTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.Views);
				Trigger resultTrigger = Trigger.CreateSubTreeTrigger(this, typeof(DataView2Cxx), DocumentNode.PropertyNames.IsAttached,
				                                                     DataView2.PropertyNames.ColumnsWithoutMarking,
				                                                     DataView2Cxx.PropertyNames.ColumnsFallback,
				                                                     DataView2Cxx.PropertyNames.DataViewDefinitionWithoutMarking);
				return Trigger.CreateCompositeTrigger(viewTrigger, resultTrigger);
			}
		}

		/// <summary>
		/// Returns a trigger representing a change of the data used to create this table.
		/// The values trigger requires the view being attached, which occurs after a <see cref="Elteno.Dxp.Framework.Commands.Command.Execute"/>
		/// AND the next <see cref="Elteno.Dxp.Framework.Scheduling.SimpleCoordinatedExternalCommand.OnNodeTreeSynchronized"/>.
		/// The result view will always be synchronized when.
		/// If the accessor exists, it will be synchronized before the model.
		/// </summary>
		public Trigger ValuesTriggerDirect
		{
			get
			{
				Trigger viewTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.Views);
				Trigger resultTrigger = Trigger.CreateSubTreeTrigger(this, typeof(DataView2), DocumentNode.PropertyNames.IsAttached,
				                                                     DataView2.PropertyNames.Values);
				return Trigger.CreateCompositeTrigger(viewTrigger, resultTrigger);
			}
		}

		/// <summary>
		/// Returns a trigger representing a change of the marking selection.
		/// </summary>
		public Trigger MarkingTrigger
		{
			get
			{
				// Watches which selection the marking reference points to and, through the mutable
				// trigger, changes inside that selection as well.
				return Trigger.CreateMutablePropertyTrigger(Context.GetService<VisualizationData>(),
				                                            VisualizationData.PropertyNames.MarkingReference,
				                                            markingSelectionReferenceTrigger);
			}
		}

		/// <summary>
		/// Returns how many times the views have been rebuilt (Design Pattern Violation Test)
		/// </summary>
		public int PerformBuildViewsCount
		{
			get { return performBuildViewsCount.GetValue(this); }
			private set { performBuildViewsCount.SetValue(this, value); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Is true if PlotDataModel will attempt to fill any of the time series axes of the provided conf,
		/// this is intended as a way to detect that a plot will potentially be doing more work than expected.
		/// </summary>
		/// <param name="conf"></param>
		/// <returns></returns>
		public static bool WillAttemptToFillTimeSeriesGaps(PlotDataConfiguration conf)
		{
			// Sanity check
			if (conf.DataTable == null)
			{
				// Without a data table no axis can be evaluated, so no gap filling can happen.
				return false;
			}

			TimeHierarchyLevel timeHierarchyLevel;
			QualifiedName unusedName;
			string unusedSimpleFunctionCallFunctionName;

			foreach (PlotDataAxisConfiguration axisConfiguration in conf.AxisConfigurations)
			{
				foreach (AxisExpressionParsed axisExpression in axisConfiguration.Expressions)
				{
					// Traverse all expressions. Maybe there is a time series + gap filling in the subexpressions.
					foreach (AxisExpressionParsed axisExpressionCandidate in conf.ExtractExpressions(axisExpression))
					{
						// Binning by date and time is treated as gap filling on its own, with no
						// need to look at the function call.
						if (axisExpressionCandidate.IsBinByDateTime)
						{
							return true;
						}
						// A single-function call whose name parses as a time hierarchy level also
						// counts; the column name it refers to is not used.
						if (axisExpressionCandidate.TryGetSimpleFunctionCall(out unusedSimpleFunctionCallFunctionName,
						                                                     out unusedName) &&
						    TimeHierarchyLevelParser.TryParse(unusedSimpleFunctionCallFunctionName, out timeHierarchyLevel))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Algorithm for extracting a string that represents a category.
		/// This category is to be displayed on for each unpivoted level for charts using Unpivot axis.
		/// </summary>
		public static IList<string> GetUnpivotCategories(PlotExpressionParsed plotExpression)
		{
			// Names are made unique against those already added, so two expressions with the same
			// display name give two distinct categories in expression order.
			List<string> unpivotCategories = new List<string>();
			foreach (AxisExpressionParsed expr in plotExpression.AxisExpressions)
			{
				bool changed;
				string unpivotCategory = NameString.CreateUniqueNameAllowEmpty(expr.GetDisplayName(null), unpivotCategories, out changed);
				unpivotCategories.Add(unpivotCategory);
			}
			return unpivotCategories;
		}

		/// <summary>
		/// Generates a column name from a dimension prefix and an index. This is the standardized way to generate column names
		/// for multidimensional data in the plot data construction.
		/// </summary>
		/// <param name="dimensionPrefix"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public static string GenerateColumnName(string dimensionPrefix, int index)
		{
			// An index of -1 means no suffix: for example prefix "Y" gives "Y" for -1 and "Y_2"
			// for 2.
			return index == -1
			       	? dimensionPrefix
			       	: dimensionPrefix + "_" + index;
		}
		#endregion

		internal StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			// The subscription follows the views dictionary, so views added or replaced later are
			// subscribed when the Views property changes.
			return new DynamicStreamingSubscriptionHandle<PlotDataModel, DataView2>(
				this,
				pdm => pdm.views.Values,
				dataView => dataView.SubscribeToStreamingData(),
				Trigger.CreatePropertyTrigger(this, PropertyNames.Views));
		}

		/// <summary>
		/// Visualizations, unless treacherous by design, must use this method in order to access their continuous data axis.
		/// </summary>
		/// <param name="axis">Data axis configuration</param>
		/// <returns>DataView</returns>
		public DataView2 GetContinuousScaleTable(IDataAxis axis)
		{
			// Keys follow the pattern "<axis>_Scale", with "Inner" prepended for inner axes; for
			// example an inner axis "X" reads "InnerX_Scale".
			string viewKey = axis.Name + "_Scale";
			if (axis.IsInner)
			{
				viewKey = "Inner" + viewKey;
			}
			return GetView(viewKey);
		}

		/// <summary>
		/// Visualizations, unless treacherous by design, must use this method in order to access their continuous data axis.
		/// </summary>
		/// <param name="axis">Data axis configuration</param>
		/// <returns>DataView</returns>
		public DataView2 GetContinuousScaleShadowTable(IDataAxis axis)
		{
			string viewKey = axis.Name + "_Scale";
			if (axis.IsInner)
			{
				viewKey = "Inner" + viewKey;
			}
			// The shadow prefix goes outside the inner prefix, for example "ShadowInnerX_Scale",
			// and must match how the builder names these views.
			viewKey = "Shadow" + viewKey;
			return GetView(viewKey);
		}

		/// <summary>
		/// Returns a data view containing information about additional view with the index <paramref name="additionalViewIndex"/>
		/// </summary>
		public DataView2 GetAdditionalView(int additionalViewIndex)
		{
			// For example index 2 reads the view stored as "2_View".
			string key = additionalViewIndex + "_View";
			return GetView(key);
		}

		/// <summary>
		/// Return the FeatureStatisticsView view.
		/// </summary>
		/// <returns>DataView2</returns>
		public DataView2 GetFeatureStatisticsView(string generatingModelId)
		{
			// For example model id "m1" reads "FeatureStatisticsm1View".
			return GetView("FeatureStatistics" + generatingModelId + ViewKey);
		}

		/// <summary>
		/// Returns a data view containing grand total values for aggregated view with base view name <paramref name="name"/>
		/// </summary>
		public DataView2 GetGrandTotalView(string name)
		{
			return GetView(name + "TotalView");
		}

		/// <summary>
		/// Returns a trigger representing a change of the data used to create this table.
		/// </summary>
		/// <returns>Trigger</returns>
		public Trigger GetViewRowCountTrigger()
		{
			return Trigger.CreateSubTreeTrigger(this, typeof(DataView2),
			                                    DataView2.PropertyNames.ColumnsWithoutMarking,
			                                    DataView2.PropertyNames.Columns);
		}

		/// <summary>
		/// Ensures that all views have been evaluated. 
		/// This method must not call any API method that might throw; rather, it silently ignores views that are in an erroneous state.
		/// </summary>
		public void EvaluateViews()
		{
			using (Timing.BeginBlock("PlotDataModel.EvaluateViews"))
			{
				// Called before building and forcing computation so the consistency check sees the
				// state before any view is computed.
				IsEvaluated(); // for forcing the DPD consistency check.

				BuildViews();
				foreach (DataView2 view in views.Values)
				{
					// Forces computation of every view, including auxiliary ones such as scale and
					// statistics views.
					view.ForceComputation();
				}
			}
		}

		/// <summary>
		/// Is true if this and all its internal views are evaluated.
		/// </summary>
		/// <returns>true if this and all its internal views are evaluated.</returns>
		public bool IsEvaluated()
		{
			using (Timing.BeginBlock("PlotDataModel.IsEvaluated"))
			{
				BuildViews();
				// All on an empty dictionary is true, so a model with no views counts as
				// evaluated.
				return views.Values.All(view => view.IsEvaluated());
			}
		}

		/// <summary>
		/// Is true if views are awaiting streaming data
		/// Viewer will build setup to retrieve streaming data
		/// </summary>
		public bool IsAwaitingStreamingData()
		{
			using (Timing.BeginBlock("PlotDataModel.IsAwaitingStreamingData"))
			{
				BuildViews();
				// Any on an empty dictionary is false, so a model with no views is never awaiting
				// streaming data.
				return views.Values.Any(view => view.IsAwaitingStreamingData());
			}
		}

		/// <summary>
		/// Is true if views are awaiting streaming data
		/// Viewer will build setup to also retrieve streaming data from non-marking columns
		/// </summary>
		public bool IsAwaitingNonMarkingStreamingData()
		{
			using (Timing.BeginBlock("PlotDataModel.IsAwaitingNonMarkingStreamingData"))
			{
				BuildViews();
				return views.Values.Any(view => view.IsAwaitingNonMarkingStreamingData());
			}
		}

		/// <summary>
		/// Is true if this and all its internal views are evaluated and valid in live mode.
		/// </summary>
		/// <returns>true if this and all its internal views are evaluated and valid in live mode.</returns>
		public bool IsEvaluatedAndValidInLive()
		{
			using (Timing.BeginBlock("PlotDataModel.IsEvaluatedAndValidInLive"))
			{
				BuildViews();
				return views.Values.All(view => view.IsEvaluatedAndValidInLive());
			}
		}

		/// <summary>
		/// Get marked rows from document model.
		/// </summary>
		/// <remarks>
		/// Returns <c>null</c> if no data view exists or if document model has no marking laid to it yet.
		/// </remarks>
		/// <returns>The marked rows in document model.</returns>
		public IndexSet GetMarkedRows_DoNotUseForNewCode()
		{
			// Without a main view there are no rows to mark, so null is returned rather than an
			// empty set.
			if (View == null)
			{
				return null;
			}
			// An empty marking on the base table gives a set sized to the view's row count with no
			// rows marked, before the view's own marking is consulted.
			if ((Marking != null) && (BaseTable != null))
			{
				// It might be a bit arbitrary to have this here, but it is the best place for it until we have a better solution in place.
				if (Marking.GetSelection2(BaseTable).IsEmpty())
				{
					return new IndexSet(View.GetRowCount(), false);
				}
			}
			return View.GetMarkedRows_DoNotUseForNewCode();
		}

		/// <summary>
		/// Gets the errors created when building the result. Dependent views are flushed before the method returns.
		/// </summary>
		/// <param name="errors">A collection of where the errors (strings) are gathered.</param>
		public void GetErrors(ICollection<string> errors)
		{
			BuildViews();

			// A null build result adds nothing, so callers cannot tell it apart from a build with
			// no errors; HasErrors does treat it as an error.
			if (BuildResult == null)
			{
				return;
			}

			foreach (string error in BuildResult.Errors.Values)
			{
				errors.Add(error);
			}
		}

		/// <summary>
		/// Gets the (possibly multi-line) errors that are non-trivial in the collection views in the model. This
		/// includes asynchronous errors occurring during view computation (e.g. the backend has gone down during
		/// streaming).The errors are for views such as the barcharts statistics, special views and potentially
		/// third-party attached models.
		/// </summary>
		/// <param name="errors">
		/// A collection indexed by the name of the view containing the error. Individual errors are not logged but the exception
		/// is returned to permit sorting based on type
		/// </param>
		public void GetViewEvaluationErrors(ICollection<ViewHandleError> errors)
		{
			// Unlike GetErrors this does not build views first; it reports only on the views
			// already present.
			foreach (DataView2 dataView in views.Values)
			{
				dataView.GetViewEvaluationErrors(errors);
			}
		}

		/// <summary>
		/// Gets direct warnings that may have been produced during building of the document model.
		/// </summary>
		/// <remarks>
		/// Direct warnings are warnings that are bound to the specific backend evaluation given the current document model.
		/// For example, if there are two equally named columns it can not be known which of those should be used unless
		/// there was a document model present and referenced. Another example is two columns with same name but from
		/// different tables.
		/// </remarks>
		/// <param name="warnings">Warnings contained in this collection afterwards.</param>
		public void GetViewEvaluationWarnings(ICollection<string> warnings)
		{
			foreach (DataView2 dataView in views.Values)
			{
				dataView.GetViewEvaluationWarnings(warnings);
			}
		}

		/// <summary>
		/// Gets the error created when building the result. Dependent views are flushed before the method returns.
		/// </summary>
		/// <param name="key">The key in the error dictionary in <see cref="PlotDataBuildResult"/>.</param>
		/// <returns>The error, or <c>null</c> if no error has occurred (yet).</returns>
		public string GetError(string key)
		{
			BuildViews();

			string error;
			// Null means either no build result yet or no error under that key.
			return BuildResult == null || !BuildResult.Errors.TryGetValue(key, out error)
			       	? null
			       	: error;
		}

		/// <summary>
		/// Gets the plot view column name that is used to communicate a particular plot expression with a given display name.
		/// </summary>
		/// <returns>The column name that was generated for a particular column/expression, or null if no name could be found.</returns>
		public string GetPlotViewColumnNameFromDisplayName(string displayName)
		{
			BuildViews();
			if (BuildResult == null)
			{
				// Unlike GetError, a missing build result is an exception here because no mapping
				// of names can be answered.
				throw ExceptionHelper.InvalidOperation("A build result should exist when retriving plot view column names.");
			}
			return BuildResult.GetNameFromDisplayName(displayName);
		}

		/// <summary>
		/// Gets the plot view column name that is used to communicate a particular plot expression with a given display name.
		/// </summary>
		/// <param name="displayName">The display name one wishes to retrieve the plot view column name from.</param>
		/// <param name="columnName">The out paramater containing the discovered plot view column name</param>
		/// <returns>True if succeeded, False if no match was found.</returns>
		public bool TryGetPlotViewColumnNameFromDisplayName(string displayName, out string columnName)
		{
			BuildViews();
			if (BuildResult == null)
			{
				throw ExceptionHelper.InvalidOperation("A build result should exist when retriving plot view column names.");
			}
			return BuildResult.TryGetNameFromDisplayName(displayName, out columnName);
		}

		/// <summary>
		/// Performs computation necessary to update view etc.
		/// Typically this is a consistency check for correct triggering.
		/// </summary>
		public void Update()
		{
			// Just do a consistency check
			BuildViews();
		}

		/// <summary>
		/// Returns all features with the given name stored in the feature map.
		/// </summary>
		/// <param name="name">The name of the features.</param>
		/// <returns>The found features. Null if no features exist with the given name.</returns>
		public IEnumerable<Feature> GetFeatures(string name)
		{
			BuildViews();
			IEnumerable<Feature> features = null;
			if (BuildResult != null)
			{
				FeatureMap featureMap;
				// The main view is searched first; the inner view is searched only when the main
				// view gave no features.
				if (View != null && View.TryGetFeatureMap(name, out featureMap))
				{
					features = featureMap.GetFeatures();
				}
				if (InnerView != null && features == null && InnerView.TryGetFeatureMap(name, out featureMap))
				{
					features = featureMap.GetFeatures();
				}
			}
			return features;
		}

		/// <summary>
		/// Returns the <see cref="FeatureMap"/> with the given name.
		/// </summary>
		/// <param name="name">The name of the feature map. in the data tree.</param>
		/// <returns>The found <see cref="FeatureMap"/>. Null if no features map with the given name is found.</returns>
		public FeatureMap GetFeatureMap(string name)
		{
			BuildViews();
			if (BuildResult != null)
			{
				FeatureMap featureMap;
				if (View != null && View.TryGetFeatureMap(name, out featureMap))
				{
					return featureMap;
				}
				if (InnerView != null && InnerView.TryGetFeatureMap(name, out featureMap))
				{
					return featureMap;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the category of an axis (corresponding to a UnpivotOuter=true column).
		/// </summary>
		/// <param name="axis">The axis with a UnpivotId attribute attached to it</param>
		/// <param name="expressionIndex">The index to retrieve from (since the unpivot construction separates outer partitions, all can have different categories, depending on the contents).</param>
		/// <returns>For example names of stocks, or properties of observable entities. Null if there is no unpivot expressions, or if the axis is unknown.</returns>
		public string GetUnpivotCategory(Axis axis, int expressionIndex)
		{
			return (BuildResult == null || axis.Name != BuildResult.UnpivotAxisName || expressionIndex >= BuildResult.UnpivotCategories.Count)
			       	? null
			       	: BuildResult.UnpivotCategories[expressionIndex];
		}

		/// <summary>
		/// Returns the name of each column that makes up a unique grouping in the resulting aggregated data.
		/// </summary>
		/// <param name="axesToOmit">This method will exclude the specified axes.</param>
		/// <param name="useInnerView">If true, bases its results on the inner aggregation.</param>
		/// <returns>The names of the columns that make up the data view definition. This includes all level columns, continuous non-empty axes, omitting continuous non-empty axes that are in fact aggregated.</returns>
		public IEnumerable<IDataColumn> EnumerateGroupingDimensions(string[] axesToOmit, bool useInnerView = false)
		{
			// With no view to read columns from there is nothing to enumerate; callers then get an
			// empty sequence.
			DataView2WithHierarchies dataView = useInnerView ? InnerView : View;
			if (dataView == null)
			{
				yield break;
			}

			PlotDataConfiguration dataConfiguration = GetDataConfiguration();

			// When the outer view is not aggregated its rows are not groups, so it has no grouping
			// columns; the inner view is always treated as aggregated.
			if (!dataConfiguration.AggregateOuter && !useInnerView)
			{
				yield break;
			}

			Predicate<PlotDataAxisConfiguration> isRequestedAxis =
				(axis) =>
				{
					// axesToOmit must not be null, because Contains is called on it for every
					// axis.
					if (axesToOmit.Contains(axis.Name)) // skip this axis
					{
						return false;
					}
					if (axis.IsInner && !useInnerView) // outer view does not include inner axes
					{
						return false;
					}
					return true;
				};

			Predicate<PlotDataAxisConfiguration> isContinuousGroupingAxis =
				(axis) =>
				{
					// Continuously binned axes are excluded here because the categorical loop
					// below already yields them by level.
					if (axis.IsContinuousBinning)
					{
						return false;
					}
					if (!string.IsNullOrEmpty(axis.AnnotatesAxis))
					{
						return false;
					}

					if (!axis.Expressions.IsSingle)
					{
						return false;
					}

					// Only single-expression axes reach here, so index 0 is the only expression.
					AxisExpressionParsed expr = axis.Expressions[0];
					// To avoid change in the category selector behavior (introduced by bug fix in 3.1.7), unpivot id column is never used as a grouping column.
					if (expr.IsSimpleColumn)
					{
						if (expr.FirstColumnNameQualified.Name == "__UnpivotId__")
						{
							return false;
						}
						if (expr.FirstColumnNameQualified.Name == "__Subset__")
						{
							return false; // Don't group subset expressions in the category selector chooser control.
						}
					}
					// A continuous axis groups only when it is aggregated by key and its single
					// expression is not itself an aggregation.
					return axis.ShouldAggregate && (axis.IsAggregating[0] == false);
				};

			foreach (PlotDataAxisConfiguration axis in dataConfiguration.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning.Where(
				a => isRequestedAxis(a)))
			{
				for (int levelIndex = 0; levelIndex < axis.LevelCount; levelIndex++)
				{
					// A level with a key expression is grouped by its key column, otherwise by its
					// level column.
					string name = axis.KeyExpressions[levelIndex] != null
					              	? PlotDataModelNames.GetAxisKeyColumnName(axis.Name, levelIndex)
					              	: PlotDataModelNames.GetAxisLevelColumnName(axis.Name, levelIndex);

					yield return dataView.GetColumn(name);
				}
			}

			foreach (PlotDataAxisConfiguration axis in dataConfiguration.ContinuousNonEmptyAxisConfigurations.Where(
				a => isRequestedAxis(a) && isContinuousGroupingAxis(a)))
			{
				yield return dataView.GetColumn(axis.Name);
			}
		}

		/// <summary>
		/// Returns the tuple id of the item that corresponds to the row in the model's data view at the specified row index.
		/// </summary>
		/// <param name="rowIndex">Specifies the row in the aggregated data view.</param>
		/// <param name="axesToOmit">This method will exclude the specified axes.</param>
		/// <returns>The tuple id used to identify rows in the data model.</returns>
		public string GetTupleId(int rowIndex, params string[] axesToOmit)
		{
			return GetTupleId(rowIndex, false, axesToOmit);
		}

		/// <summary>
		/// Returns the tuple id of the item that corresponds to the row in the model's data view at the specified row index.
		/// </summary>
		/// <param name="rowIndex">Specifies the row in the aggregated data view.</param>
		/// <param name="axesToOmit">This method will exclude the specified axes.</param>
		/// <param name="isInnerView">If true, bases its results on the inner aggregation.</param>
		/// <returns>The tuple id used to identify rows in the data model.</returns>
		public string GetTupleId(int rowIndex, bool isInnerView, params string[] axesToOmit)
		{
			// The view can be null; the cursor builder then receives null and this code adds no
			// check.
			var viewToUse = isInnerView ? InnerView : View;
			DataRowCursorBuilder builder = new DataRowCursorBuilder(viewToUse);
			builder.WhereRow(rowIndex);

			List<IDataColumn> groupingDimColumn = EnumerateGroupingDimensions(axesToOmit, isInnerView).ToList();
			// With no grouping columns every row shares the same empty id.
			if (groupingDimColumn.Count == 0)
			{
				return string.Empty; // Always the case for scatter plots.
			}

			List<IDataRowCompatibleCursor> cursors = new List<IDataRowCompatibleCursor>();
			foreach (IDataColumn column in groupingDimColumn)
			{
				cursors.Add(builder.Create(column));
			}

			List<object> values = new List<object>();

			using (DataRowCursor2 cursor = builder.Build())
			{
				while (cursor.MoveNext())
				{
					foreach (IDataRowCompatibleCursor valueCursor in cursors)
					{
						// Invalid values are hashed as null so rows with missing values still give
						// a stable id.
						values.Add(valueCursor.IsCurrentValueValid ? valueCursor.CurrentValueAsObject : null);
					}
				}
			}

			// The id is a hex hash of the grouping values in column order, so reordering axes or
			// levels changes every id.
			return HashValueBuilder.CreateHashValueForDataValues(values.ToArray()).AsHexString();
		}

		/// <summary>
		/// Get the filtering (highlight) selection of the viewer.
		/// </summary>
		/// <returns>The selection as <see cref="Elteno.Dxp.Data.DataSelection"/> object;
		/// an empty selection, if there is no known filtering, or no table.</returns>
		public Selection GetHighlightedRows()
		{
			if (this.View == null)
			{
				// Without a view the result is an empty selection, not null.
				return global::Elteno.Dxp.Data.Selections.Selection.CreateEmpty();
			}
			else
			{
				return this.Context.GetService<DataManager>().Highlight.GetSelection2(BaseTable);
			}
		}

		internal override bool OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(
			InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty,
			bool isUndoableProperty)
		{
			// Returning false means this node never asks for invalidation triggers to be fired in
			// its subtree.
			return false;
		}

		internal override void WPS_SetupExternalEventHandlers()
		{
			// If the document is in live mode we should merely resume the live mode operations without deserializing the externaleventhandlers.
			// Therefore they needn't be serialized (they wouldn't be recreated anyways, since there any change made would really be to the data)
			// Another important reason is that only the live-mode codepaths should depend on this external event handler, while otherwise it will
			// needlessly take the viewer into an invalid state (failing a consistency check in the external event managerss exit event handler)

			ExternalEventManager newEventManager = new ExternalEventManager();
			// Shared nodes keep the manager per session in the overrides, so each session gets its
			// own; other nodes keep it in the field.
			if (((INode)this).IsSharedNode)
			{
				SessionOverrides.CurrentOverrides.SetValue(this, newEventManager);
			}
			else
			{
				externalEventManager = newEventManager;
			}

			IPlotDataConfigurationProvider confProvider = Context.GetService<IPlotDataConfigurationProvider>();
			var externalEventManagerCustomizer = this.GetAncestorInterface<IPlotDataModelUndoHackTriggerProvider>();

			// Without an ancestor customizer the never trigger is used, so only data configuration
			// changes fire the handler.
			Trigger triggerToUse = externalEventManagerCustomizer != null
			                       	? externalEventManagerCustomizer.GetPlotDataModelUndoHackTrigger()
			                       	: Trigger.NeverTrigger;

			newEventManager.AddEventHandlerWithoutView(
				() =>
				{
					// Workaround for the absence of proper undo restore support in WPS. When undoing "LoadCommand" in live
					// mode, we do not know on external event manager level whether the view is coming from a server that
					// has now resumed or from one that has been evaluated without live mode. Therefore, we unconditionally
					// call the dataconfiguration setter, which will either perform a consistency check or move the live
					// data flow to the live backend server.
					DataManager dm = Context.GetService<DataManager>();
					// Nothing is checked until loading has finished, because the configuration may
					// not exist yet during a load.
					if (!dm.LoadTransactionCompleted)
					{
						return;
					}

					// Reading the configuration is what runs the consistency check or live move; a
					// null configuration after loading is treated as an invalid state.
					if (confProvider.DataConfiguration == null)
					{
						throw new InvalidOperationException();
					}
				},
				triggerToUse, confProvider.DataConfigurationTrigger);
		}
	}
}
