using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.CurveFit;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// Represents a fitting model for analyzing a visualization.
	/// </summary>
	[ApiVersion("2.1.0")]
	[PersistenceVersion(3, 0)]
	[ExtensionBase(typeof(FittingModelStandIn))]
	[Serializable]
	public abstract class FittingModel : DocumentNode
	{
		#region Protected property names class

		/// <summary>
		/// Provides access to property names for properties owned by the FittingModel or derived classes.
		/// </summary>
		[ApiVersion("2.1.0")]
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Prevents a default instance of the PropertyNames class from being created.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// Gets the property name of the Enabled property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public new static readonly PropertyName Enabled = DocumentNode.PropertyNames.CreatePropertyName(nameof(Enabled));

			/// <summary>
			/// Gets the property name of the ManualUpdate property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName ManualUpdate = DocumentNode.PropertyNames.CreatePropertyName(nameof(ManualUpdate));

			/// <summary>
			/// Gets the propertyname of the IndividualFittingModes property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName IndividualFittingModes = DocumentNode.PropertyNames.CreatePropertyName(nameof(IndividualFittingModes));

			/// <summary>
			/// Gets the property name of the Name property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Name = DocumentNode.PropertyNames.CreatePropertyName(nameof(Name));

			/// <summary>
			/// Gets the propertyname of the FeatureMapDefinition property.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName FeatureMapDefinition = DocumentNode.PropertyNames.CreatePropertyName(nameof(FeatureMapDefinition));

			/// <summary>
			/// Gets the propertyname of the FeatureMapName property.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName FeatureMapName = DocumentNode.PropertyNames.CreatePropertyName(nameof(FeatureMapName));

			/// <summary>
			/// Gets the propertyname of the ColorBypassed property.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName ColorBypassed = DocumentNode.PropertyNames.CreatePropertyName(nameof(ColorBypassed));

			/// <summary>
			/// Gets the propertyname of the PanelsBypassed property.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName PanelsBypassed = DocumentNode.PropertyNames.CreatePropertyName(nameof(PanelsBypassed));

			/// <summary>
			/// Gets the propertyname of the Result property.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName Results = DocumentNode.PropertyNames.CreatePropertyName(nameof(Results));

			/// <summary>
			/// Gets the propertyname of the ManualResults property.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName ManualResults = DocumentNode.PropertyNames.CreatePropertyName(nameof(ManualResults));
		}

		#endregion

		#region Private property names class

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName ResultVariables = DocumentNode.PropertyNames.CreatePropertyName("ResultVariables");

			public static readonly PropertyName TypeId = DocumentNode.PropertyNames.CreatePropertyName("TypeId");

			public static readonly PropertyName CurrentCategoryFeatures = DocumentNode.PropertyNames.CreatePropertyName("CurrentCategoryFeature");

			public static readonly PropertyName ManualResultsPerPanel = DocumentNode.PropertyNames.CreatePropertyName("ManualResultsPerPanel");

			public static readonly PropertyName Curves = DocumentNode.PropertyNames.CreatePropertyName("Curves");

			public static readonly PropertyName Points = DocumentNode.PropertyNames.CreatePropertyName("Points");
		}

		#endregion

		#region Property based fields

		private TypeIdentifier typeId;
		private readonly ResultVariableCollection resultVariables;
		private readonly UndoableProperty<bool> manualUpdate;
		private readonly UndoableDictionary<CategoryKey, CurveFitResult> manualResults;
		private readonly UndoableProperty<IndividualFittingModes> individualFittingModes;
		private readonly UndoableProperty<string> featureMapName;
		private readonly UndoableProperty<bool> enabled;
		[NonSerialized]
		private readonly RuntimeProperty<CurveFitResultContainerCollection> results;
		[NonSerialized]
		private readonly RuntimeProperty<FeatureMapDefinition> featureMapDefinition;
		[NonSerialized]
		private readonly RuntimeProperty<bool> colorBypassed;
		[NonSerialized]
		private readonly RuntimeProperty<bool> panelsBypassed;
		[NonSerialized]
		private readonly RuntimeProperty<Dictionary<CategoryKey, int>> currentCategoryFeatures;
		private readonly UndoableKeyedCollection<string, ReferenceCurve> curves;
		private readonly UndoableKeyedCollection<string, ReferencePoint> points;
		[NonSerialized]
		private readonly RuntimeProperty<Dictionary<TrellisPanelInfo, ICurveFitResultContainerCollection>> manualResultsPerPanel;

		#endregion

		#region Constructors
		internal FittingModel() : base()
		{
			// Enabled by default.
			CreateProperty(PropertyNames.Enabled, out this.enabled, true);
			// New models update automatically.
			CreateProperty(PropertyNames.ManualUpdate, out this.manualUpdate, false);
			CreateProperty(PropertyNames.ManualResults, out this.manualResults);
			// The result variable collection is the same instance for the life of the model;
			// ConfigureModel clears and refills it.
			CreateReadOnlyProperty(PrivatePropertyNames.ResultVariables, new ResultVariableCollection(), out this.resultVariables);
			// New models fit individually per trellis panel by default.
			CreateProperty(PropertyNames.IndividualFittingModes, out this.individualFittingModes, IndividualFittingModes.Trellis);
			// No feature map is named until one is set.
			CreateProperty(PropertyNames.FeatureMapName, out this.featureMapName, null);
			CreateProperty(PrivatePropertyNames.Curves, ReferenceCurve.PropertyNames.Name, out this.curves);
			CreateProperty(PrivatePropertyNames.Points, ReferencePoint.PropertyNames.Name, out this.points);
			// Runtime properties are created the same way here and after deserialization, because
			// they are never persisted.
			InitRuntimeProperties(out this.results, out this.featureMapDefinition, out this.colorBypassed, out this.panelsBypassed, out this.currentCategoryFeatures, out this.manualResultsPerPanel);
		}

		private void InitRuntimeProperties(
			out RuntimeProperty<CurveFitResultContainerCollection> results,
			out RuntimeProperty<FeatureMapDefinition> featureMapDefinition,
			out RuntimeProperty<bool> colorBypassed,
			out RuntimeProperty<bool> panelsBypassed,
			out RuntimeProperty<Dictionary<CategoryKey, int>> currentCategoryFeatures,
			out RuntimeProperty<Dictionary<TrellisPanelInfo, ICurveFitResultContainerCollection>> manualResultsPerPanel)
		{
			// Results are recomputed on demand when their trigger fires.
			CreateRuntimeProperty(PropertyNames.Results, out results, ResultTriggerDeclarer, ResultComputer);
			CreateRuntimeProperty(PropertyNames.FeatureMapDefinition, out featureMapDefinition, FeatureMapDefinition_Trigger, FeatureMapDefinition_Compute);

			CreateRuntimeProperty(PropertyNames.ColorBypassed, out colorBypassed, ColorBypassed_Trigger, ColorBypassed_Compute);
			CreateRuntimeProperty(PropertyNames.PanelsBypassed, out panelsBypassed, PanelsBypassed_Trigger, PanelsBypassed_Compute);

			CreateRuntimeProperty(PrivatePropertyNames.CurrentCategoryFeatures, out currentCategoryFeatures, CurrentCategoryFeatures_Trigger, CurrentCategoryFeatures_Compute);
			CreateRuntimeProperty(PrivatePropertyNames.ManualResultsPerPanel, out manualResultsPerPanel, ManualResultsPerPanel_Trigger, ManualResultsPerPanel_Compute);
		}

		/// <summary>
		/// The feature map definition depends on the fitting modes and on the y-axis feature map
		/// definition. When the y-axis is absent, only the modes are watched.
		/// </summary>
		private static Trigger FeatureMapDefinition_Trigger_(DocumentNode node)
		{
			FittingModel fittingModel = (FittingModel)node;
			ScaleAxis yAxis = fittingModel.YAxis;
			var conf = new List<Trigger>();
			conf.Add(Trigger.CreatePropertyTrigger(fittingModel, PropertyNames.IndividualFittingModes));
			if (yAxis != null)
			{
				conf.Add(Trigger.CreatePropertyTrigger(yAxis, Axis.PropertyNames.FeatureMapDefinition));
			}

			return Trigger.CreateCompositeTrigger(conf.ToArray());
		}

		private static Trigger ColorBypassed_Trigger_(DocumentNode node)
		{
			var yAxis = ((FittingModel)node).YAxis;
			// Without a y-axis the bypass never changes.
			if (yAxis == null)
			{
				return Trigger.NeverTrigger;
			}

			return Trigger.CreatePropertyTrigger(yAxis, Axis.PropertyNames.FeatureMapDefinition);
		}

		private static Trigger PanelsBypassed_Trigger_(DocumentNode node)
		{
			var yAxis = ((FittingModel)node).YAxis;
			// Without a y-axis the bypass never changes.
			if (yAxis == null)
			{
				return Trigger.NeverTrigger;
			}

			return Trigger.CreatePropertyTrigger(yAxis, Axis.PropertyNames.FeatureMapDefinition);
		}

		/// <summary>
		/// Results recompute on configuration changes, filtering and streaming values, and on
		/// whatever the subclass trigger declares.
		/// </summary>
		internal Trigger ResultTriggerDeclarer(DocumentNode node)
		{
			return Trigger.CreateCompositeTrigger(
				ConfigurationTrigger(node),
				ValuesTrigger(node),
				GetResultTrigger(node));
		}

		internal Trigger ConfigurationTrigger(DocumentNode node)
		{
			var fm = (FittingModel)node;

			var xAxis = fm.XAxis;
			var yAxis = fm.YAxis;
			var cAxis = fm.ColorAxis;
			var sAxis = fm.ShapeAxis;
			var trellis = fm.Trellis;

			var triggerList = new List<Trigger>();

			// xAxis may be null if the fittingmodel is used with a visualization that don't have axes. Radar charts for example.
			if (xAxis != null)
			{
				triggerList.Add(Trigger.CreatePropertyTrigger(xAxis,
					Axis.PropertyNames.DataConfiguration, ScaleAxisBase.PropertyNames.TransformType
					));
			}

			// yAxis may be null if the fittingmodel is used with a visualization that don't have axes. Radar charts for example.
			if (yAxis != null)
			{
				triggerList.Add(Trigger.CreatePropertyTrigger(yAxis,
					Axis.PropertyNames.DataConfiguration,
					ScaleAxisBase.PropertyNames.TransformType,
					ScaleAxisBase.PropertyNames.IndividualScaling,
					ScaleAxisBase.PropertyNames.IndividualScalingMode));
			}

			if (cAxis != null)
			{
				triggerList.Add(Trigger.CreatePropertyTrigger(cAxis, Axis.PropertyNames.DataConfiguration));
			}

			if (sAxis != null)
			{
				triggerList.Add(Trigger.CreatePropertyTrigger(sAxis, Axis.PropertyNames.DataConfiguration));

				// Changing the marker class can make pie markers appear, which matter for support
				// checks and categories, so the scatter plot is watched as well.
				var scatterPlot = sAxis.Context.GetAncestor<ScatterPlot>();
				if (scatterPlot != null)
				{
					triggerList.Add(Trigger.CreatePropertyTrigger(scatterPlot, ScatterPlot.PropertyNames.MarkerClass));
				}
			}

			// The trellis axes and the trellis mode change the panels.
			if (trellis != null)
			{
				triggerList.Add(Trigger.CreateCompositeTrigger(
					Trigger.CreateSubTreeTrigger(trellis, typeof(TrellisAxis), Axis.PropertyNames.DataConfiguration),
					Trigger.CreatePropertyTrigger(trellis, Visuals.Trellis.PropertyNames.TrellisMode)));
			}

			// Changes to the fitting modes or to the feature map definition change the categories,
			// so both invalidate the results.
			triggerList.Add(Trigger.CreatePropertyTrigger(fm, PropertyNames.IndividualFittingModes, PropertyNames.FeatureMapDefinition));
			// Adding or removing result variables changes what each fit outputs.
			triggerList.Add(Trigger.CreatePropertyTrigger(ResultVariables, DocumentNodeListBase<ResultVariable>.PropertyNames.Items));

			// This trigger is added to ensure that the Update method is applied when a expression-property inside the fitting model is changed.
			triggerList.Add(Trigger.CreatePropertyTrigger(Context.GetAncestor<Visualization>(), Visualization.PropertyNames.DataConfiguration));
			return Trigger.CreateCompositeTrigger(triggerList.ToArray());
		}

		private static Trigger ValuesTrigger(DocumentNode node)
		{
			// Filtering or streaming value changes alter the fitted data without any configuration
			// change. Marking is excluded, so marking does not trigger a refit.
			var decl = Trigger.CreateCompositeTrigger(
				node.Context.GetAncestor<Visualization>().Data.FilteringTrigger,
				node.Context.GetAncestor<Visualization>().PlotDataModel.StreamingValuesWithoutMarkingTrigger);
			return decl;
		}
		#endregion

		#region "non-persistent data"

		/// <summary>
		/// Gets or sets the result variables of this fitting model. Type-specific and for internal use only.
		/// </summary>
		/// <remarks>
		/// This is an internal property used to deserialize information for this specific type of fitting model.
		/// Should not be used by any other code.
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal ResultVariableCollection ResultVariables
		{
			get
			{
				return resultVariables;
			}
		}

		/// <summary>
		/// Gets a data source for distributing the results of the fitting model for exporting purposes.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IEnumerable<CurveFitResult> Results
		{
			get
			{
				// Enumerating the results may trigger evaluation of lazy results.
				foreach (ICurveFitResultContainer c in this.InternalResults)
				{
					CurveFitResult r = c.Result;
					yield return r;
				}
			}
		}

		/// <summary>
		/// Gets the results that should for exporting purposes, i.e. getting the correspondence between result index and feature.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IEnumerable<CurveFitResult> ExportResults
		{
			get
			{
				// The manual dictionary is returned directly in manual mode, while the automatic
				// path goes through the lazily computed containers.
				return this.ManualUpdate ? this.manualResults.Values : this.Results;
			}
		}

		/// <summary>
		/// Get the category key for the result.
		/// </summary>
		/// <remarks>
		/// Usually, we just want to do the reverse - to get the result for a specific category.
		/// But this method is intended to be used when we already have a result object in hand,
		/// and we want to find out the corresponding category for this object.
		/// </remarks>
		/// <param name="result"></param>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal CategoryKey GetCategoryKeyForExport(CurveFitResult result)
		{
			// In manual mode a result is found by reference identity among the stored values, and
			// null is returned if it is not one of them.
			if (this.ManualUpdate)
			{
				foreach (var kvp in this.manualResults)
				{
					if (object.ReferenceEquals(kvp.Value, result))
					{
						return kvp.Key;
					}
				}
				return null;
			}

			// Category -1 is the single result computed without a feature map, and it has the
			// empty key.
			if (result.Category == -1)
			{
				return CategoryKey.Empty;
			}

			// The category is mapped back through the current feature map.
			return CategoryKey.Create(this.GetFeatureMap().GetKey(result.Category));
		}
		#endregion

		#region properties connected to serialization

		/// <summary>
		/// Gets or sets a value indicating whether the model is enabled.
		/// </summary>
		[ApiVersion("2.1.0")]
		public new bool Enabled
		{
			get { return enabled.Value; }
			set { enabled.Value = value; }
		}

		/// <summary>
		/// Gets the type identifier of this instance.
		/// </summary>
		[ApiVersion("2.1.0")]
		public TypeIdentifier TypeId
		{
			get
			{
				// TypeId is set once, either by the internal setter, by deserialization or by
				// ResolveTypeId. Reading it before then throws.
				if (typeId is null) throw new InvalidOperationException("The TypeId property has not yet been set.");
				return typeId;
			}
			[DoNotUseOutsideAssembly]
			internal set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				// Write-once: a second assignment throws even when the value is equal.
				if (typeId != null) throw new InvalidOperationException("The TypeId property can only be set once.");
				typeId = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the fitting model is in manual update mode.
		/// </summary>
		public bool ManualUpdate
		{
			[ApiVersion("2.1.0")]
			get { return manualUpdate.Value; }
			[ApiVersion("2.1.0")]
			set
			{
				// Manual mode requires the model to be enabled. Turning it off is always allowed.
				if (!(this.Enabled) & value)
				{
					throw ExceptionHelper.InvalidOperation("Manual update cannot be enabled if the model isn't Enabled.");
				}
				manualUpdate.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets individual fitting modes for the fitting model.
		/// </summary>
		[ApiVersion("2.1.0")]
		public IndividualFittingModes IndividualFittingModes
		{
			get { return individualFittingModes.Value; }
			set { individualFittingModes.Value = value; }
		}

		/// <summary>
		/// Gets the "bypassed" mode of the panels-aspect of the fitting model.
		/// </summary>
		internal bool PanelsBypassed
		{
			get { return this.panelsBypassed.Value; }
		}

		/// <summary>
		/// Gets the "bypassed" mode of the color-aspect of the fitting model.
		/// </summary>
		internal bool ColorBypassed
		{
			get { return this.colorBypassed.Value; }
		}

		/// <summary>
		/// Gets the individual feature modes for the fitting model.
		/// </summary>
		internal PlotDataFeatureStatisticsDefinition.FeatureModes IndividualFeatureModes
		{
			get
			{
				// The fitting modes are cast to the plot data feature modes, and the bypass flags
				// are ORed in. For example, Trellis with ColorBypassed gives Trellis | Color.
				PlotDataFeatureStatisticsDefinition.FeatureModes featureMode = (PlotDataFeatureStatisticsDefinition.FeatureModes)this.IndividualFittingModes;
				//Consider "bypassing"
				if (this.ColorBypassed)
				{
					featureMode |= PlotDataFeatureStatisticsDefinition.FeatureModes.Color;
				}
				if (this.PanelsBypassed)
				{
					featureMode |= PlotDataFeatureStatisticsDefinition.FeatureModes.Trellis;
				}
				return featureMode;
			}
		}

		/// <summary>
		/// Gets or sets the name of the selected feature map.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal string FeatureMapName
		{
			get { return featureMapName.Value; }
			set { featureMapName.Value = value; }
		}

		/// <summary>
		/// Gets the feature map definition. Generated from the visualization configuration.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal FeatureMapDefinition FeatureMapDefinition
		{
			get { return featureMapDefinition.Value; }
		}

		/// <summary>
		/// Gets the trellis object.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Trellis Trellis
		{
			// Throws when no host service exists.
			get { return this.Context.GetService<IFittingModelHost>().Trellis; }
		}

		[DoNotUseOutsideAssembly]
		internal IEnumerable<string> LineFeatures
		{
			get
			{
				IFittingModelHost host = this.Context.GetService<IFittingModelHost>();
				// Null when no host service exists.
				return host?.LineFeatures;
			}
		}


		/// <summary>
		/// Gets the internal results, being either per-category, or manually updated.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ICurveFitResultContainerCollection InternalResults
		{
			get
			{
				// Manual results are wrapped anew on each read, using the current feature map to
				// map keys back to categories.
				return this.ManualUpdate ? new ManualCurveFitResultContainerCollection(this.manualResults, this.GetFeatureMap()) : this.results.Value;
			}
		}

		internal IDictionary<CategoryKey, int> CurrentCategoryFeatures
		{
			get
			{
				return this.currentCategoryFeatures.Value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal IDictionary<TrellisPanelInfo, ICurveFitResultContainerCollection> ManualResultsPerPanel
		{
			get
			{
				return this.manualResultsPerPanel.Value;
			}
		}
		#endregion

		#region subtree items
		/// <summary>
		/// Gets the reference curves.
		/// </summary>
		internal IList<ReferenceCurve> Curves => curves;

		/// <summary>
		/// Gets the reference points.
		/// </summary>
		internal IList<ReferencePoint> Points => points;
		#endregion

		/// <summary>
		/// Gets the x-axis of the visualization associated with the plot data. Type-specific and intended for internal use only.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ScaleAxis XAxis => this.Context.GetService<IFittingModelHost>()
			.XAxis;

		/// <summary>
		/// Gets the y-axis of the visualization associated with the plot data. Type-specific and intended for internal use only.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ScaleAxis YAxis => this.Context.GetService<IFittingModelHost>()
			.YAxis;

		/// <summary>
		/// Gets the color axis of the visualization associated with the plot data. Type-specific and intended for internal use only.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ColorAxis ColorAxis => this.Context.GetService<IFittingModelHost>()
			.ColorAxis;

		/// <summary>
		/// Gets the shape axis of the visualization associated with the plot data. Type-specific and intended for internal use only.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ShapeAxis ShapeAxis => this.Context.GetService<IFittingModelHost>()
			.ShapeAxis;

		#region Update
		/// <summary>
		/// Updates the results of the fitting model.
		/// </summary>
		[ApiVersion("2.1.0")]
		public void Update()
		{
			// Update is only allowed in manual mode.
			if (!this.ManualUpdate)
				throw ExceptionHelper.InvalidOperation("The " + nameof(this.Update) + " operation is only allowed when " + nameof(this.ManualUpdate) + " is set to true");

			// Update is only allowed while the model is enabled.
			if (!this.Enabled)
				throw ExceptionHelper.InvalidOperation("The " + nameof(this.Update) + " operation is only allowed when the model is " + nameof(this.Enabled) + ".");

			// The whole recomputation runs as one transaction. Progress is sized by the automatic
			// result count, not by the feature count.
			this.Transactions.ExecuteTransaction(() =>
			{
				ProgressService.CurrentProgress.ExecuteSubtask(Properties.Resources.CurveFittingUpdatingCurveFit, this.results.Value.Count, Properties.Resources.CurveFittingUpdatingCurveFitCounter, () =>
				{
					// Stored results are cleared first, so categories that no longer exist are
					// dropped.
					this.manualResults.Clear();

					var featureMap = this.GetFeatureMap();

					if (featureMap != null)
					{
						// Categories are evaluated in ascending order.
						for (int category = 0; category < featureMap.FeatureCount; category++)
						{
							this.UpdateCategory(category);

							ProgressService.CurrentProgress.TryReportProgress();

							try
							{
								ProgressService.CurrentProgress.CheckCancel();
							}
							catch (CanceledException)
							{
								return;
							}
						}
					}
					else
					{
						// No feature map means one result under the empty key, evaluated for
						// category -1.
						this.UpdateCategory(-1);
					}
				});
			});
		}

		/// <summary>
		/// Gets a data source that represents the fitting model. Intended for export.
		/// </summary>
		[ApiVersion("2.1.0")]
		public DataSource GetResultsDataSource()
		{
			// Export requires an enabled model.
			if (!this.Enabled)
				throw new InvalidOperationException("The fitting model has to be enabled before getting the results.");
			return new CurveFitDataSource(this);
		}
		#endregion

		#region Event handlers

		/// <summary>
		/// Declare internal event handlers.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method should not be called directly. It is automatically called by the infrastructure.
		/// </para>
		/// <para>
		/// Internal event handlers are guaranteed to be executed before event handlers declared using the
		/// <see cref="PropertyChanged"/> event. You should not depend on any other event handler ordering.
		/// </para>
		/// </remarks>
		/// <param name="eventManager"> The <see cref="InternalEventManager"/> instance that the handlers should be declared on.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Runs when the manual update mode changes.
			eventManager.AddEventHandler(ManualUpdateChanged, Trigger.CreatePropertyTrigger(this, FittingModel.PropertyNames.ManualUpdate));
			eventManager.AddEventHandler((DocumentNode changedNode, PropertyName propertyName) =>
				{
					// Runs when the subclass configuration trigger fires.
					this.ConfigureModel();
				},
			this.GetConfigureModelTriggerCore());
			// Resolved again at the end of each transaction, so a model attached after the
			// registry became available still gets its id.
			this.AddTransactionCompletingCallback(this.ResolveTypeId);
		}

		private void ManualUpdateChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			// Switching to manual mode takes a snapshot of the current automatic results, keyed by
			// category key, so the chart does not change at the switch. Switching back discards
			// the snapshot.
			if (this.ManualUpdate)
			{
				var featureMap = this.GetFeatureMap();

				ProgressService.CurrentProgress.ExecuteSubtask(Properties.Resources.CurveFittingUpdatingCurveFit, this.results.Value.Count, Properties.Resources.CurveFittingUpdatingCurveFitCounter, () =>
				{
					foreach (CurveFitResultContainer result in this.results.Value)
					{
						if (result.Category != -1)
						{
							// Reading results.Value here forces the automatic results to be
							// computed if they were still pending.
							CategoryKey categoryKey = CategoryKey.Create(featureMap.GetKey(result.Category));
							this.manualResults.Add(categoryKey, result.Result);
						}
						else
						{
							this.manualResults.Add(CategoryKey.Empty, result.Result);
						}

						ProgressService.CurrentProgress.TryReportProgress();

						try
						{
							ProgressService.CurrentProgress.CheckCancel();
						}
						catch (CanceledException)
						{
							return;
						}
					}
				});
			}
			else
			{
				// Leaving manual mode discards the snapshot.
				this.manualResults.Clear();
			}
		}

		/// <summary>
		/// Gets the trigger used to configure the fitting model.
		/// </summary>
		/// <returns> The trigger used to configure the fitting model.</returns>
		[ApiVersion("2.1.0")]
		protected virtual Trigger GetConfigureModelTriggerCore()
		{
			// The default never reconfigures after attach; configuration then happens only in
			// OnConfigure.
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Clears the manually updated results.
		/// </summary>
		internal void ResetManualResults()
		{
			// Clears the stored manual results but leaves ManualUpdate unchanged.
			this.manualResults.Clear();
		}
		#endregion

		#region results
		/// <summary>
		/// Computes a result for the given trellis panel info.
		/// </summary>
		/// <returns>An enumeration of CurveFitResults.</returns>
		/// <remarks>
		/// We need to return an enumeration since we should be able to distinguish between no results
		/// and an error-result. (So that we don't divert into different execution paths.)
		/// </remarks>
		private IEnumerable<ICurveFitResultContainer> GetResultsForPanel(TrellisPanelInfo tpi)
		{
			// Timed for diagnostics.
			using (Timing.BeginBlock(nameof(GetResultsForPanel)))
			{
				// In manual mode the results are grouped per panel once, in ManualResultsPerPanel.
				// Panels with no stored result return nothing.
				if (this.ManualUpdate)
				{
					//Optimization rule: Allocate memory for result properties only on demand
					if (this.ManualResultsPerPanel.TryGetValue(tpi, out var columns) == true)
					{
						foreach (ICurveFitResultContainer result in columns)
						{
							yield return result;
						}
					}
					yield break;
				}

				//No optimization here!
				foreach (ICurveFitResultContainer result in this.InternalResults)
				{
					if (result.TrellisPanelInfo.Equals(tpi))
					{
						yield return result;
					}
				}
			}
		}

		private IEnumerable<ICurveFitResultContainer> GetResultsForRows(IndexSet subsetRows)
		{
			using (Timing.BeginBlock(nameof(GetResultsForRows)))
			{
				// Null when categories are not split.
				FeatureMap featureMap = this.GetFeatureMap();

				if (featureMap != null)
				{
					foreach (ICurveFitResultContainer row in this.InternalResults)
					{
						// Matched on whether the category's rows intersect the panel rows.
						if (FittingModel.HasMatchingRows(row.Category, subsetRows, featureMap))
						{
							yield return row;
						}
					}
				}
				else
				{
					// Without a feature map, every result belongs to the panel.
					foreach (ICurveFitResultContainer row in this.InternalResults)
					{
						yield return row;
					}
				}
			}
		}

		/// <summary>
		/// Feature -1 or no map means the single overall result, which is shown whenever the panel
		/// has any rows at all.
		/// </summary>
		private static bool HasMatchingRows(int feature, IndexSet subsetRows, FeatureMap featureMap)
		{
			using (Timing.BeginBlock(nameof(FittingModel) + "." + nameof(FittingModel.HasMatchingRows)))
			{
				if (feature != -1 && featureMap != null)
				{
					return featureMap.GetFeatureRows(feature)
									 .Intersects(subsetRows);
				}

				// Empty panels show no result.
				return !subsetRows.IsEmpty;
			}
		}

		[DoNotUseOutsideAssembly]
		internal int GetFeatureYMapperIndex(int resultFeature)
		{
			// Negative features are rejected.
			Robustness.ValidateArgumentNotNegative(nameof(resultFeature), resultFeature);
			// Throws if the y-axis is absent.
			FeatureMap featureMap = this.YAxis.FeatureMap;
			FeatureMap fmodelFeatureMap = this.GetFeatureMap();

			// Without a y-axis feature map there is a single y mapper, which is index 0.
			if (featureMap == null)
			{
				return 0;
			}

			// A representative row of the fitting model's feature is looked up to find which
			// feature of the y-axis map it falls in. For example, fit feature 3 → row 57 → y-axis
			// feature 1, which selects YDeviceMappers[1].
			int row = fmodelFeatureMap.GetFeatureRow(resultFeature);
			return featureMap.GetFeature_POOR_PERFORMANCE(row);
		}

		[DoNotUseOutsideAssembly]
		internal DeviceMapper GetFeatureYMapper(int resultFeature, Plot2dPanel panel)
		{
			DeviceMapper deviceMapper = panel.YDeviceMapper;
			// A single mapper on the panel wins. The per-feature array is used only when no single
			// mapper exists, and an index beyond the array leaves the result null.
			if (deviceMapper == null && panel.YDeviceMappers != null)
			{
				int featureMapIndex = this.GetFeatureYMapperIndex(resultFeature);
				if (featureMapIndex < panel.YDeviceMappers.Length)
				{
					deviceMapper = panel.YDeviceMappers[featureMapIndex];
				}
			}

			return deviceMapper;
		}

		[DoNotUseOutsideAssembly]
		internal INumericRowMapper GetFeatureYRowMapper(int resultFeature, Plot2dPanel panel)
		{
			INumericRowMapper rowMapper = panel.YRowMapper;
			if (rowMapper == null && panel.YRowMappers != null)
			{
				// Uses the same index as the device mapper.
				int featureMapIndex = this.GetFeatureYMapperIndex(resultFeature);
				if (featureMapIndex < panel.YRowMappers.Length)
				{
					rowMapper = panel.YRowMappers[featureMapIndex];
				}
			}

			return rowMapper;
		}

		private Trigger GetResultTrigger(DocumentNode node)
		{
			// Rejects a null node.
			Robustness.ValidateArgumentNotNull(nameof(node), node);
			return this.GetResultTriggerCore();
		}

		#endregion

		#region "calculate result"
		/// <summary>
		/// Fits the model to the given data and writes the results to the output.
		/// </summary>
		/// <param name="data">The data to fit the model to.</param>
		/// <param name="output">The output that receives the results.</param>
		[ApiVersion("2.1.0")]
		protected abstract void Fit(FittingModelData data, FittingModelOutput output);

		/// <summary>
		/// Gets a value indicating whether the model supports batch mode.
		/// </summary>
		[Protected]
		[DoNotUseOutsideAssembly]
		internal virtual bool CanBatchFit
		{
			get { return false; }
		}

		[Protected]
		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is protected and marked firmly as 'do not use outside the assembly'.")]
		[SuppressMessage("Microsoft.Contracts", "CC1055:AddArgumentValidationToImplementNonNullInterfaceMethodContract", Justification = "This is protected and marked firmly as 'do not use outside the assembly'.")]
		internal virtual Dictionary<int, FittingModelOutput> BatchFit(List<int> categories,
			Dictionary<string, Pair<ResultVariable, int>> validationDictionary)
		{
			// Subclasses that return true from CanBatchFit must override this.
			throw ExceptionHelper.NotImplemented("CanBatchFit true without any implementation of BatchFit");
		}

		/// <summary>
		/// The lazy containers hold only a category and its panel info. Each fit is evaluated when
		/// its result is read.
		/// </summary>
		private CurveFitResultContainerCollection CreateLazyResultCollection()
		{
			CurveFitResultContainerCollection result = new CurveFitResultContainerCollection();

			foreach (Pair<int, TrellisPanelInfo> idWithTPI in this.EnumerateResultKeys())
			{
				// Each lazy container starts with no result.
				result.Add(new LazyCurveFitResultContainer(idWithTPI.First, idWithTPI.Second));
			}
			return result;
		}

		/// <summary>
		/// One key per feature-map category, with its trellis panel info when the map has trellis
		/// axes. Without a map there is a single key of -1 with no panel info.
		/// </summary>
		private IEnumerable<Pair<int, TrellisPanelInfo>> EnumerateResultKeys()
		{
			FeatureMap featureMap = this.GetFeatureMap();

			if (featureMap != null)
			{
				GetTrellisingMode(featureMap, out var trellisInPanels, out var trellisInRowsColumns);
				if (trellisInPanels)
				{
					for (int category = 0; category < featureMap.FeatureCount; category++)
					{
						var tpi = CreateTrellisPanelInfoForPanels(featureMap, category);
						// Panel info comes from the Panels axis.
						yield return new Pair<int, TrellisPanelInfo>(category, tpi);
					}
				}
				else if (trellisInRowsColumns)
				{
					for (int category = 0; category < featureMap.FeatureCount; category++)
					{
						var tpi = CreateTrellisPanelInfoForRowsColumns(featureMap, category);
						// Panel info comes from rows, columns and pages.
						yield return new Pair<int, TrellisPanelInfo>(category, tpi);
					}
				}
				else
				{
					for (int category = 0; category < featureMap.FeatureCount; category++)
					{
						// No panel info without trellis.
						yield return new Pair<int, TrellisPanelInfo>(category, null);
					}
				}
			}
			else
			{
				// The single uncategorized result.
				yield return new Pair<int, TrellisPanelInfo>(-1, null);
			}
		}

		/// <summary>
		/// Batch mode fits all categories in one call. A category missing from the returned
		/// dictionary gets no container, while a key not present in the enumerated categories would
		/// throw at the panel info lookup.
		/// </summary>
		private CurveFitResultContainerCollection CreateExplicitResultCollection()
		{
			var tpis = new Dictionary<int, TrellisPanelInfo>();
			var validationDictionary = FittingModelOutput.CreateValidationDictionary(this);
			var categories = new List<int>();
			foreach (Pair<int, TrellisPanelInfo> idWithTPI in this.EnumerateResultKeys())
			{
				// Categories are kept in enumeration order.
				categories.Add(idWithTPI.First);
				// Panel info is looked up later by category.
				tpis[idWithTPI.First] = idWithTPI.Second;
			}

			//Store the results requested.
			Dictionary<int, FittingModelOutput> c = this.BatchFit(categories, validationDictionary);

			var result = new CurveFitResultContainerCollection();

			foreach (KeyValuePair<int, FittingModelOutput> kvp in c)
			{
				int category = kvp.Key;

				FittingModelOutput outputArgs = kvp.Value;

				// The output is made read-only before it is stored.
				result.Add(new ExplicitCurveFitResultContainer(category, tpis[category],
					outputArgs.AsReadOnly()));
			}

			return result;
		}

		/// <summary>
		/// Evaluates the fitting model for the given category.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal CurveFitResult InternalEvaluate(int category)
		{
			// Temporary column storage lives only for the duration of one fit and is disposed
			// afterwards. The output is made read-only before it is returned.
			Elteno.Dxp.Data.Computations.GlobalMethodRegistry api = this.Context.GetService<Elteno.Dxp.Data.Computations.GlobalMethodRegistry>();

			using (Timing.BeginBlock(nameof(InternalEvaluate)))
			using (var tempCxx = new CxxTemporaryStorage(this.Context.GetService<CxxSession>(), api))
			{
				FittingModelData data = new FittingModelData(this, category, tempCxx);

				// The result's column origin combines the x and y origins of the data that was
				// fitted.
				FittingModelOutput output = new FittingModelOutput(this, category, ColumnOrigin.Combine(data.GetXOrigin(), data.GetYOrigin()));

				Fit(data, output);

				return output.AsReadOnly();
			}
		}
		#endregion

		#region Axis and System Rows

		/// <summary>
		/// Attempts to get the base table rows for the given category.
		/// Returns empty selection if there's a problem like being inside an empty viz, or base table already filtered away.
		/// </summary>
		[DoNotUseOutsideAssembly]
		[SuppressMessage("Contracts", "CC1055:AddArgumentValidationToImplementNonNullInterfaceMethodContract", Justification = "Result can be null and is checked by the caller.")]
		internal Selection TryGetBaseTableSelection(int category, out string error)
		{
			// Cleared on every path; only the external-data branch sets a message, and that branch
			// is also the only one that returns null rather than a selection.
			error = string.Empty;

			// The host visualization.
			Visualization viz = this.Context.GetAncestor<Visualization>();

			DataTable baseTable = viz.Data.DataTableReference;

			// Without a base table there are no rows to select.
			if (baseTable == null)
			{
				return Selection.CreateEmpty();
			}

			if (category == -1)
			{
				// An empty view gives no rows even when the table exists.
				if (viz.PlotDataModel.HasEmptyView)
				{
					return Selection.CreateEmpty();
				}

				// Category -1 covers all filtered rows.
				return viz.Data.GetFilteredRows();
			}

			FeatureMap featureMap = this.GetFeatureMap();

			// One key value per level.
			object[] categoryKey = featureMap.GetKey(category);

			IList<string> axisNames = featureMap.Definition.AxisNames;

			// A map without axes covers all filtered rows.
			if (!featureMap.HasAxes)
			{
				return viz.Data.GetFilteredRows();
			}

			var methodArguments = new Dictionary<string, Selection>();
			int axisIndex = 0;

			StringBuilder condition = new StringBuilder();
			// Empty before the first condition, so no leading " AND " is written.
			string conjunction = string.Empty;

			bool referenceToFilteredBaseTable = false;

			// Axes follow the order given in the definition.
			foreach (string axisName in axisNames)
			{
				var config = viz.DataConfiguration.GetAxisConfiguration(axisName);

				foreach (var levelExpression in config.Expressions)
				{
					// Set as soon as any axis has a level expression, even one skipped below. An
					// empty condition then means "every filtered row" instead of "no rows".
					referenceToFilteredBaseTable = true;
					// Column-names or subset levels still hold a slot in the category key, so the
					// index must advance to keep later levels aligned with their key values.
					if (levelExpression.IsColumnNamesOrSubsets)
					{
						axisIndex++;
						continue;
					}

					// Rows can only be mapped back by a query against an in-memory base table, so
					// external data stops here with a configuration error and a null result.
					if (baseTable.IsExternal)
					{
						error = Properties.Resources.ConfigurationErrorFittingModel_CannotMapRowsForExternalData;
						return null;
					}

					// Holds the levels produced from this expression.
					var expressions = new List<AxisExpressionParsed>();

					// First it is checked if the axis expression is a hierarchy.
					// In the else if clause the axis expression is checked if it is one or more
					// subsets or the source column directly.
					var continuousExpression = levelExpression.AsPlotExpressionWithoutPreprocessor().MakeContinuous();

					if (continuousExpression.IsValid)
					{
						var hierarchyExpression = continuousExpression.CreateHierarchyExpression(
							axisName,
							NestingMode.Nested,
							new QualifiedTypeCheckContext(baseTable, (IDataPropertyRegistry)null),
							baseTable.Name);

						if (hierarchyExpression != null)
						{
							expressions.AddRange(hierarchyExpression.GetLevelsAsAxisExpressions());
						}
					}

					// When no hierarchy came out, the level expression itself is used, so every
					// level always adds at least one condition.
					if (expressions.Count == 0)
					{
						expressions.Add(levelExpression);
					}

					foreach (var levelExp in expressions)
					{
						condition.Append(conjunction);
						conjunction = " AND ";

						// Names are qualified with the base table.
						AxisExpressionParsed levelExpression2 = levelExp.QualifyNames(baseTable.Name);

						// Exact-match axes are evaluated after filtering. The rewritten expression
						// needs the filtered rows, passed as the "FilteredRows" argument; it is
						// added once, however many levels ask for it.
						if (config.EvaluationMode == PlotDataAxisEvaluationMode.AfterFiltering)
						{
							levelExpression2 = levelExpression2.RewriteForEvaluatingAfterFiltering(baseTable);
							if (!methodArguments.ContainsKey("FilteredRows"))
							{
								methodArguments.Add("FilteredRows", viz.Data.GetFilteredRows());
							}
						}

						// Aliases and post-aggregations are removed before querying.
						levelExpression2 = levelExpression2.WithoutAlias().WithoutPostAggregations();

						// The expression is wrapped in the cache annotation method.
						string e = "_InternalCacheAnnotationMethod(" + levelExpression2.PrettyPrint() + ")";

						// The key holds one value per level across all axes, in axis order.
						object val = categoryKey[axisIndex];

						// A null key value needs "is null", since "= null" would match no row.
						if (val == null)
						{
							condition.Append(e);
							condition.Append(" is null");
						}
						else
						{
							condition.Append(e);
							condition.Append(" = ");
							// The value is formatted as an expression literal.
							condition.Append(ExpressionUtilities.FormatObjectValue(val));
						}
						// Advances the key position.
						axisIndex++;
					}
				}
			}

			// An empty condition is reached only when every level was a column-names or subset
			// level, or when there were no level expressions at all.
			if (condition.Length == 0)
			{
				if (referenceToFilteredBaseTable)
				{
					// Every filtered row belongs to this category.
					return viz.Data.GetFilteredRows();
				}

				// No level expressions were present.
				return Selection.CreateEmpty();
			}

			// The per-level conditions are joined with " AND ", for example "a = 1 AND b is null",
			// and then intersected with the currently filtered rows.
			return viz.Data.GetFilteredRows().And(Selection.CreateFromQuery(condition.ToString(), baseTable, methodArguments, 1));
		}

		[DoNotUseOutsideAssembly]
		internal string GetCategoryRows3(int category)
		{
			Visualization viz = this.Context.GetAncestor<Visualization>();

			// Without a data table the condition never matches.
			if (viz.Data.DataTableReference == null)
			{
				return "false";
			}

			var trueViewname = viz.PlotDataModel.View;

			// Without a view there is nothing to query, so no row matches.
			if (trueViewname == null)
			{
				return "false";
			}

			if (category != -1)
			{
				// Requires that a feature map exists.
				FeatureMap featureMap = this.GetFeatureMap();

				// The category must be a valid index into the feature map.
				object[] categoryKey = featureMap.GetKey(category);

				IList<string> axisNames = featureMap.Definition.AxisNames;

				if (!featureMap.HasAxes)
				{
					// With no axes, the category covers every row.
					return "true";
				}

				int axisIndex = 0;
				StringBuilder condition = new StringBuilder();
				string conjunction = string.Empty;

				foreach (string axisName in axisNames)
				{
					var config = viz.DataConfiguration.GetAxisConfiguration(axisName);

					// One condition per hierarchy level across all axes. The total must equal the
					// key length, which the check after the loop enforces.
					int noOfLevels = config.HierarchyExpression.LevelExpressions.Count;
					for (int levelIndex = 0; levelIndex < noOfLevels; levelIndex++)
					{
						condition.Append(conjunction);
						conjunction = " AND ";

						// The key column is preferred when the view has one; otherwise the level
						// column holds the value to compare.
						string columnName = PlotDataModelNames.GetAxisKeyColumnName(axisName, levelIndex);
						if (!trueViewname.ContainsColumn(columnName))
						{
							columnName = PlotDataModelNames.GetAxisLevelColumnName(axisName, levelIndex);
						}

						// The name is escaped and qualified with the view.
						string e = ExpressionUtilities.EscapeQualifiedName(columnName, trueViewname.Name);

						object val = categoryKey[axisIndex];

						if (val == null)
						{
							condition.Append(e);
							condition.Append(" is null");
						}
						else
						{
							condition.Append(e);
							condition.Append(" = ");
							condition.Append(ExpressionUtilities.FormatObjectValue(val));
						}
						// Advances the key position.
						axisIndex++;
					}
				}

				// A mismatch means the key entries were paired with the wrong levels, so any
				// condition built here would select the wrong rows. It is rejected instead of
				// returned.
				if (axisIndex != categoryKey.Length)
				{
					throw ExceptionHelper.InvalidOperation(
						"Internal error evaluating the fitting model. The number of axis configuration levels did not match the retrieved data count.");
				}

				if (condition.Length == 0)
				{
					// No levels were found.
					return "false";
				}
				return condition.ToString();
			}
			// Category -1 means no feature map, so the whole view belongs to the single result.
			return "true";
		}

		private void UpdateCategory(int category)
		{
			FeatureMap featureMap = this.GetFeatureMap();

			// A map splits the results into categories.
			if (featureMap is object)
			{
				var categoryKey = CategoryKey.Create(featureMap.GetKey(category));
				// A key that is already present is overwritten rather than added, because Add
				// would reject the duplicate.
				if (this.manualResults.ContainsKey(categoryKey))
				{
					this.manualResults[categoryKey] = this.InternalEvaluate(category);
				}
				else
				{
					this.manualResults.Add(categoryKey, this.InternalEvaluate(category));
				}
			}
			else
			{
				// Category -1 is added, never overwritten. Update clears the dictionary before
				// calling this, which keeps the empty key unique.
				this.manualResults.Add(CategoryKey.Empty, this.InternalEvaluate(-1));
			}
		}
		#endregion

		#region subclass

		/// <summary>
		/// Creates a curve evaluator.
		/// </summary>
		/// <param name="curve">The curve to evaluate.</param>
		/// <param name="feature">The features.</param>
		/// <param name="panel">The panel to the device coordinates for.</param>
		/// <returns>A new curve evaluator.</returns>
		[Protected]
		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is protected and marked firmly as 'do not use outside the assembly'.")]
		[SuppressMessage("Microsoft.Contracts", "CC1055:AddArgumentValidationToImplementNonNullInterfaceMethodContract", Justification = "This is protected and marked firmly as 'do not use outside the assembly'.")]
		internal virtual ICurveEvaluator CreateCurveEvaluator(ReferenceCurve curve, int feature, Plot2dPanel panel)
		{
			// No evaluator is returned when the panel has no y mapper for this feature.
			DeviceMapper outputMapper = this.GetFeatureYMapper(feature, panel);
			if (outputMapper != null)
			{
				RectangleF bounds = panel.OuterBounds;
				RangeF activeDeviceRange = new RangeF(bounds.Left, bounds.Right);
				// Transposed panels use the vertical extent as the active range.
				if (panel.IsTransposed)
				{
					activeDeviceRange = new RangeF(bounds.Top, bounds.Bottom);
				}

				return new ReferenceCurveEvaluator(curve, this.Context.GetService<DataManager>(), panel.XDeviceMapper, activeDeviceRange, outputMapper);
			}

			return null;
		}

		/// <summary>
		/// Gets the numeric x and y row values mapped from the fitting model data.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="storage">The storage.</param>
		/// <returns>A Tuple of (XValuesCursor, XColumnOrigin, YValuesCursor, YColumnOrigin).</returns>
		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is protected and marked firmly as 'do not use outside the assembly'.")]
		internal Tuple<DataValueCursor<double>, ColumnOrigin, DataValueCursor<double>, ColumnOrigin> GetRowValues(int category, CxxTemporaryStorage storage)
		{
			using (Timing.BeginBlock(nameof(GetRowValues)))
			{
				INumericRowMapper xRowMapper = CreateNumericRowMapperFromAxis(this.XAxis, category);
				INumericRowMapper yRowMapper = CreateNumericRowMapperFromAxis(this.YAxis, category);

				// Both cursors read from the x-axis view.
				DataView2 view = this.XAxis.View;

				Pair<CxxDataColumn, CxxDataColumn> cachedColumns;

				// If either axis has no usable mapper, both columns are left empty so the x and y
				// values always stay the same length.
				if (xRowMapper.IsEmpty || yRowMapper.IsEmpty)
				{
					cachedColumns = storage.CreateColumns(Array.Empty<DataValue<double>>(), ColumnOrigin.InvalidColumn,
						Array.Empty<DataValue<double>>(), ColumnOrigin.InvalidColumn);
				}
				else
				{
					Visualization vis = this.Context.GetAncestor<Visualization>();

					ParsedSelectItem whereClause = null;

					// With no data table, or an empty view in the uncategorized case, the cursors
					// are built with a false where clause and yield no rows. The columns are still
					// created, with their proper origins.
					if (vis.Data.DataTableReference == null)
					{
						whereClause = ParsedSelectItem.False;
					}
					else if (category != -1)
					{
						// Feature categories are zero-based while DENSE_RANK starts at 1. Category
						// 0 therefore matches the rows whose feature column value ranks first:
						// rank 1 minus 1 equals 0.
						whereClause = ParsedSelectItem.Equal(
							ParsedSelectItem
								.DenseRank(ParsedSelectItem.Column(new QualifiedName(this.GetFeatureMap()
									.FeatureColumn.Name, view.Name)))
								.Minus(ParsedSelectItem.One),
							ParsedSelectItem.Constant(category, DataType.Integer));
					}
					else if (vis.PlotDataModel.HasEmptyView)
					{
						whereClause = ParsedSelectItem.False;
					}

					// Both cursors share the same where clause and view, so x and y values line up
					// row by row. They are disposed right after the values have been copied into
					// storage.
					using (var xCursor = new CursorEnumerable(whereClause, xRowMapper, view))
					using (var yCursor = new CursorEnumerable(whereClause, yRowMapper, view))
					{
						cachedColumns = storage.CreateColumns(xCursor, xCursor.Origin, yCursor, yCursor.Origin);
					}
				}

				// Each cached column is wrapped as a cursor and returned together with its origin.
				return Tuple.Create(DataValueCursor.Create<double>((IDataColumn)new CachedDataColumn(cachedColumns.First)), cachedColumns.First.ColumnOrigin,
					DataValueCursor.Create<double>((IDataColumn)new CachedDataColumn(cachedColumns.Second)), cachedColumns.Second.ColumnOrigin);
			}
		}

		[DoNotUseOutsideAssembly]
		internal AxisTransformType GetAxisTransformType(ScaleAxis axis, int resultFeature)
		{
			FeatureMap axisFeatureMap = axis.FeatureMap;
			if (axisFeatureMap != null)
			{
				// The index returned is a feature of the axis map, and its key selects the
				// per-scale transform type. Without an axis map the axis-wide transform applies.
				int rowInAxis = this.GetFeatureYMapperIndex(resultFeature);
				CategoryKey key = CategoryKey.Create(axisFeatureMap.GetKey(rowInAxis));
				return axis.IndexedTransformType[key];
			}

			return axis.TransformType;
		}

		private INumericRowMapper CreateNumericRowMapperFromAxis(ScaleAxis axis, int category)
		{
			if (axis.AxisMode == AxisMode.Categorical)
			{
				// The column may be null.
				IDataColumn axisColumn = axis.Column;
				if (axisColumn is object)
				{
					// All rows of the axis column are included; restricting to the category
					// happens later through the cursor's where clause.
					var rows = new IndexSet(axisColumn.RowValues.Count, true);

					// The category and leaf index columns are found by suffixing the axis column
					// name. They must exist in the axis view under those names.
					var categoryCategoryColumn = DataColumn.GetImplementationColumn(axis.View.GetColumn(axisColumn.Properties.Name + "_Category"));
					var categoryLeafIndexColumn = DataColumn.GetImplementationColumn(axis.View.GetColumn(axisColumn.Properties.Name + "LeafNodeIndex"));
					return new Elteno.Dxp.Data.Visuals.CategoricalRowMapper(DataColumn.GetImplementationHierarchy(axisColumn), categoryCategoryColumn, categoryLeafIndexColumn, axis.NestingMode, axis.DataCategoryMode, rows);
				}
				else
				{
					// Categorical axes with no column get a mapper with no data. It reports itself
					// empty, and GetRowValues then yields no values.
					return new Elteno.Dxp.Data.Visuals.CategoricalRowMapper(null, null, null, axis.NestingMode, axis.DataCategoryMode, null);
				}
			}
			else
			{

				// Uses the per-scale transform.
				IValueTransformer transformer = ValueTransformerFactory.CreateTransformer(this.GetAxisTransformType(axis, category));
				// With a transformer the ranges are set invalid; without one they are set empty.
				// Both ranges are passed for the two range arguments of the mapper.
				Range range = transformer != null ? Range.InvalidRange : Range.EmptyRange;
				return ContinuousRowMapper.Create(axis.Column, transformer, range, range, null);
			}
		}

		/// <summary>
		/// Implements an IEnumerable-wrapper to a DataRowCursor and a mapper.
		/// </summary>
		private sealed class CursorEnumerable : IEnumerable<DataValue<double>>, IDisposable
		{
			private readonly DataRowCursor2 rowCursor;
			/// <summary>
			/// Reads the mapped values.
			/// </summary>
			private readonly ExpressionCursor<double> cursor;
			private readonly ColumnOrigin origin;

			public CursorEnumerable(ParsedSelectItem whereClause, INumericRowMapper mapper, DataView2 view)
			{
				// Built over the axis view.
				var crsBuilder = new DataRowCursorBuilder(view);

				// The return value is not checked; the builder's origin and the cursor are taken
				// from whatever was produced.
				mapper.TryCreateTransformedNumericCursor(out var xCurBuilder);

				this.origin = xCurBuilder.Origin;

				// The where clause is set before the cursor is created.
				crsBuilder.Where(whereClause);

				this.cursor = crsBuilder.Create(xCurBuilder);

				// Building the cursor runs the query.
				this.rowCursor = crsBuilder.Build();
			}

			/// <summary>
			/// The origin of the mapped column.
			/// </summary>
			public ColumnOrigin Origin => this.origin;

			/// <summary>
			/// Each call to the enumerator advances the same underlying row cursor, so the sequence
			/// can be read through only once.
			/// </summary>
			public IEnumerator<DataValue<double>> GetEnumerator()
			{
				while (rowCursor.MoveNext())
				{
					// Each value is read at the current row position.
					yield return (DataValue<double>)cursor.CurrentDataValueDoNotUse;
				}
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				// Delegates to the generic enumerator.
				return GetEnumerator();
			}

			/// <summary>
			/// Only the row cursor is disposed here. The expression cursor is read through it.
			/// </summary>
			public void Dispose()
			{
				this.rowCursor.Dispose();
			}
		}
		#endregion

		#region "creation of shared objects"
		/// <summary>
		/// These axes are left out of feature descriptions.
		/// </summary>
		private static readonly string[] TrellisAxesNames = new string[] { "Panels", "Rows", "Columns", "Pages" };

		private static readonly StatelessDependencyDeclarer FeatureMapDefinition_Trigger = FeatureMapDefinition_Trigger_;

		private static readonly StatelessDependencyDeclarer ColorBypassed_Trigger = ColorBypassed_Trigger_;

		private static readonly StatelessDependencyDeclarer PanelsBypassed_Trigger = PanelsBypassed_Trigger_;

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Method is guaranteed to only be called through other methods that perform the argument check.")]
		private static readonly StatelessPropertyComputer<FeatureMapDefinition> FeatureMapDefinition_Compute = node =>
		{
			FittingModel thisFittingModel = (FittingModel)node;
			// The order of axis names follows the checks below.
			List<string> axisNames = new List<string>();

			// True only when the y-axis exists and scales individually.
			bool scalingEnabled = false;

			if (thisFittingModel.YAxis != null && thisFittingModel.YAxis.IndividualScaling)
			{
				scalingEnabled = true;
			}

			// The scaling branch.
			if (scalingEnabled)
			{
				// With individual y scaling, a split by y scale adds the same axes as the matching
				// fitting mode would. "Color" is added when the scales follow color, and "Panels"
				// when they follow trellis.
				if ((thisFittingModel.YAxis.IsDualScalesOrColor && thisFittingModel.SplitByYScaling()) ||
				    (thisFittingModel.IndividualFittingModes & IndividualFittingModes.Color) != 0)
				{
					axisNames.Add("Color");
				}

				if ((thisFittingModel.YAxis.IndividualScalingMode == IndividualScalingMode.Trellis && thisFittingModel.SplitByYScaling()) ||
				    (thisFittingModel.IndividualFittingModes & IndividualFittingModes.Trellis) != 0)
				{
					axisNames.Add("Panels");
				}

				if ((thisFittingModel.IndividualFittingModes & IndividualFittingModes.Shape) != 0)
				{
					axisNames.Add("Shape");
				}

				// Line features come from the host and may be null when the host does not provide
				// any; in that case nothing is added.
				if ((thisFittingModel.IndividualFittingModes & IndividualFittingModes.Line) != 0)
				{
					IEnumerable<string> lineFeatures = thisFittingModel.LineFeatures;

					// The host may provide none.
					if (lineFeatures is object)
					{
						axisNames.AddRange(lineFeatures);
					}
				}
			}
			else if (thisFittingModel.IndividualFittingModes != IndividualFittingModes.None)
			{
				if ((thisFittingModel.IndividualFittingModes & IndividualFittingModes.Color) != 0)
				{
					axisNames.Add("Color");
				}

				if ((thisFittingModel.IndividualFittingModes & IndividualFittingModes.Trellis) != 0)
				{
					axisNames.Add("Panels");
				}

				if ((thisFittingModel.IndividualFittingModes & IndividualFittingModes.Shape) != 0)
				{
					axisNames.Add("Shape");
				}

				if ((thisFittingModel.IndividualFittingModes & IndividualFittingModes.Line) != 0)
				{
					IEnumerable<string> lineFeatures = thisFittingModel.LineFeatures;

					// The host may provide none.
					if (lineFeatures is object)
					{
						axisNames.AddRange(lineFeatures);
					}
				}
			}
			else
			{
				// No individual scaling and no fitting modes means no feature map at all.
				// GetFeatureMap then returns null and a single result is computed, keyed by
				// category -1.
				return null;
			}

			// The definition carries the selected map name.
			return new FeatureMapDefinition(thisFittingModel.FeatureMapName, (IEnumerable<string>)axisNames);
		};

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Method is guaranteed to only be called through other methods that perform the argument check.")]
		private Trigger CurrentCategoryFeatures_Trigger(DocumentNode node)
		{
			// Same configuration and values triggers as the results, minus the subclass trigger.
			Trigger constructRe = Trigger.CreateCompositeTrigger(
				ConfigurationTrigger(node),
				ValuesTrigger(node));

			return constructRe;
		}

		/// <summary>
		/// Recomputed when the mode, the current categories or the stored manual results change.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ManualResultsPerPanel_Trigger = node =>
			Trigger.CreatePropertyTrigger(
				node,
				PropertyNames.ManualUpdate,
				PrivatePropertyNames.CurrentCategoryFeatures,
				PropertyNames.ManualResults);

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Method is guaranteed to only be called through other methods that perform the argument check.")]
		[SuppressMessage("Microsoft.Contracts", "CC1062:ValidateArgumentNotNullBeforeNonNullReturningCall", Justification = "Method is guaranteed to only be called through other methods that perform the argument check.")]
		private static readonly StatelessPropertyComputer<Dictionary<CategoryKey, int>> CurrentCategoryFeatures_Compute =
			node =>
			{
				FittingModel fittingModel = (FittingModel)node;
				// A fresh dictionary is built each time.
				var result = new Dictionary<CategoryKey, int>();

				// Null when categories are not split.
				FeatureMap featureMap = fittingModel.GetFeatureMap();

				if (featureMap is object)
				{
					for (int category = 0; category < featureMap.FeatureCount; category++)
					{
						// Maps each category key to its zero-based index. Without a feature map it
						// holds the single entry Empty → -1.
						result.Add(CategoryKey.Create(featureMap.GetKey(category)), category);
					}
				}
				else
				{
					result.Add(CategoryKey.Empty, -1);
				}
				return result;
			};

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Method is guaranteed to only be called through other methods that perform the argument check.")]
		private static readonly StatelessPropertyComputer<Dictionary<TrellisPanelInfo, ICurveFitResultContainerCollection>> ManualResultsPerPanel_Compute =
			node =>
			{
				FittingModel fittingModel = (FittingModel)node;
				// A fresh dictionary is built each time.
				var result = new Dictionary<TrellisPanelInfo, ICurveFitResultContainerCollection>();

				// Null when categories are not split.
				FeatureMap featureMap = fittingModel.GetFeatureMap();

				bool trellisInPanels = false;
				bool trellisInRowsColumns = false;
				if (featureMap is object)
				{
					// Without a map, the default panel info is used.
					GetTrellisingMode(featureMap, out trellisInPanels, out trellisInRowsColumns);
				}

				foreach (var kvp in fittingModel.manualResults)
				{
					// Stored manual results whose key is no longer a current category are skipped.
					// They stay in the manual results but are not drawn.
					if (fittingModel.CurrentCategoryFeatures.TryGetValue(kvp.Key, out int category))
					{
						TrellisPanelInfo tpi;
						if (trellisInPanels)
						{
							tpi = FittingModel.CreateTrellisPanelInfoForPanels(featureMap, category);
						}
						else if (trellisInRowsColumns)
						{
							tpi = FittingModel.CreateTrellisPanelInfoForRowsColumns(featureMap, category);
						}
						else
						{
							// Without trellis axes, all manual results share one panel info of (0,
							// 0, 0).
							tpi = new TrellisPanelInfo(0, 0, 0);
						}

						// Grouped by panel info.
						if (!result.TryGetValue(tpi, out ICurveFitResultContainerCollection coll))
						{
							//Don't waste time and memory on empty stuff
							coll = new ManualCurveFitResultContainerCollection();
							result.Add(tpi, coll);
						}

						((ManualCurveFitResultContainerCollection)coll).Add(new ManualCurveFitResultContainer(category, kvp.Value, tpi));
					}
				}

				// Holds only panels that have results.
				return result;
			};

		private static readonly StatelessPropertyComputer<bool> ColorBypassed_Compute = node =>
		{
			FittingModel fittingModel = (FittingModel)node;
			// Bypassed only when the y-axis scales individually and by color or dual scales, and
			// the model splits by y scale.
			if (fittingModel.YAxis != null && fittingModel.YAxis.IndividualScaling && fittingModel.YAxis.IsDualScalesOrColor && fittingModel.SplitByYScaling())
			{
				return true;
			}

			return false;
		};

		private static readonly StatelessPropertyComputer<bool> PanelsBypassed_Compute = node =>
		{
			FittingModel fittingModel = (FittingModel)node;
			// Same as the color bypass, but for scaling per trellis panel.
			if (fittingModel.YAxis != null && fittingModel.YAxis.IndividualScaling &&
			    fittingModel.YAxis.IndividualScalingMode == IndividualScalingMode.Trellis && fittingModel.SplitByYScaling())
			{
				return true;
			}

			return false;
		};

		private static readonly StatelessPropertyComputer<CurveFitResultContainerCollection> ResultComputer = node =>
		{
			// Batch capability is decided per model type.
			FittingModel thisFittingModel = (FittingModel)node;

			// Models that opt into batch fitting get explicit results computed up front; all
			// others get lazy results.
			if (thisFittingModel.CanBatchFit)
			{
				return thisFittingModel.CreateExplicitResultCollection();
			}

			return thisFittingModel.CreateLazyResultCollection();
		};
		#endregion

		#region generic framework


		/// <summary>
		/// Called when the transaction that added or detached the object completes.
		/// </summary>
		/// <remarks>
		/// This method should not be called directly. It is automatically called by the infrastructure.
		/// </remarks>
		protected override void OnConfigure()
		{
			base.OnConfigure();
			// Configuration runs before type resolution.
			this.ConfigureModel();
			this.ResolveTypeId();
		}

		private void ResolveTypeId()
		{
			if (this is FittingModelStandIn)
			{
				// A deserialized id is never overwritten.
				this.typeId ??= FittingModelTypeIdentifiers.FittingModelStandIn;
				return;
			}

			// Without a registry, typeId stays unchanged.
			FittingModelRegistry factoryService = this.Context.GetService<FittingModelRegistry>();
			if (factoryService != null)
			{
				IFittingModelFactory factory;
				// A known id is re-resolved through its factory; otherwise the runtime type is
				// used. When no factory matches, typeId stays as it was.
				if (this.typeId != null)
				{
					factory = factoryService.FindFactory(this.typeId);
				}
				else
				{
					factory = factoryService.FindFactory(GetType());
				}

				if (factory != null)
				{
					// The factory's id replaces any existing id.
					this.typeId = factory.TypeId;
				}
			}
		}

		/// <summary>
		/// Creates a curve with the specific name and expression and adds it to the FittingModel.
		/// </summary>
		/// <param name="curveName">The curve variable name of the new curve.</param>
		/// <param name="displayName">The displayname of the curve.</param>
		/// <param name="expression">The expression of the new curve.</param>
		/// <returns>A reference to the created curve.</returns>
		[ApiVersion("2.1.0")]
		protected ReferenceCurve CreateCurve(string curveName, string displayName, string expression)
		{
			// Curves and points are added only before the model is attached to a document, which
			// in practice means in the constructor.
			if (this.IsAttached == false)
			{
				// Created unattached.
				var c = new ReferenceCurve(curveName, displayName, expression);
				// The curve is stored under its name.
				this.curves.Add(c);
				return c;
			}
			else
			{
				throw new InvalidOperationException("CreateCurve should only be used in the constructor.");
			}
		}

		/// <summary>
		/// Creates a point with the specific name and expressions and adds it to the FittingModel.
		/// </summary>
		/// <param name="name">The name of the new point.</param>
		/// <param name="displayName">The displayname of the point.</param>
		/// <param name="xExpression">The x expression of the new point.</param>
		/// <param name="yExpression">The y expression of the new point.</param>
		/// <returns>A reference to the created point.</returns>
		[ApiVersion("2.1.0")]
		protected ReferencePoint CreatePoint(string name, string displayName, string xExpression, string yExpression)
		{
			if (this.IsAttached == false)
			{
				// Created unattached.
				var p = new ReferencePoint(name, displayName, xExpression, yExpression);
				// The point is stored under its name.
				this.points.Add(p);
				return p;
			}
			else
			{
				throw new InvalidOperationException("CreatePoint should only be used in the constructor.");
			}
		}

		/// <summary>
		/// Gets the reference curve with <paramref name="curveName"/> as its curve variable name.
		/// Throws exception if no curve exists with that name.
		/// </summary>
		/// <param name="curveName">The name of the reference curve to be returned.</param>
		/// <returns>The reference curve that should be returned.</returns>
		[ApiVersion("2.1.0")]
		protected ReferenceCurve GetCurve(string curveName)
		{
			// The keyed collection throws for an unknown name, as the summary states.
			return this.curves[curveName];
		}

		/// <summary>
		/// Gets the reference point with <paramref name="pointName"/> as its point variable name.
		/// Throws exception if no point exists with that name.
		/// </summary>
		/// <param name="pointName">The name of the reference point to be returned.</param>
		/// <returns>The reference point that should be returned.</returns>
		[ApiVersion("2.1.0")]
		protected ReferencePoint GetPoint(string pointName)
		{
			// Throws for an unknown name.
			return this.points[pointName];
		}

		#endregion

		#region "deprecated features kept for compatibility"

		/// <summary>
		/// Gets a localized description from the <paramref name="resultVariable"/>.
		/// </summary>
		/// <param name="resultVariable">The variable to get the localized string for.</param>
		/// <returns>A localized description.</returns>
		[Protected]
		internal virtual string GetLocalizedDescriptionFromName(ResultVariable resultVariable)
		{
			// This method currently returns the description. Was used to have localized information here.
			return resultVariable.Description;
		}
		#endregion

		#region Compat stuff

		/// <summary>
		/// Make DisplayName publicly available to facilitate sorting in user interface,
		/// without changing the existing GetDisplayNameCore API.
		/// </summary>
		internal string DisplayName => this.GetDisplayNameCore();


		/// <summary>
		/// Gets the display name of the fitting model.
		/// </summary>
		/// <returns> The display name of the fitting model.</returns>
		[DoNotUseOutsideAssembly]
		internal virtual string GetDisplayNameCore()
		{
			// Throws if TypeId has not been resolved yet.
			return this.TypeId.DisplayName;
		}
		#endregion

		#region Configure model

		[DoNotUseOutsideAssembly]
		internal virtual void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
		}

		/// <summary>
		/// The feature map definition is registered only while the model is enabled and categories
		/// are needed.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			if (this.Enabled)
			{
				// The && binds first: (y-axis exists and scales individually) or any fitting mode
				// set. This matches the condition in GetFeatureMap.
				if (this.YAxis != null && this.YAxis.IndividualScaling || this.IndividualFittingModes != IndividualFittingModes.None)
				{
					//Add the feature Map definition
					conf.AddFeatureMapDefinition(this.FeatureMapDefinition);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal virtual IList<string> GenerateTooltipText(ReferenceCurve referenceCurve, int category, ResultValueCollection resultValues)
		{
			// No custom tooltip text by default.
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal virtual IList<string> GenerateLabelText(ReferenceCurve referenceCurve, int category, ResultValueCollection resultValues)
		{
			// No custom label text by default.
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal virtual IDataFormatter GetResultVariableFormatter(string resultVariableName)
		{
			// No custom result formatter by default.
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal virtual void GetActiveRanges(ReferenceCurve curve, DocumentNode target, IList<Range> ranges, int feature, bool forcePositive)
		{
		}

		/// <summary>
		/// Gets the display name of the model combined with the display name of its first curve, when they differ.
		/// </summary>
		internal string GetModelCurveDisplayName()
		{
			// When there is no curve, or the names match, only the model name is shown.
			ReferenceCurve modelCurve = this.Curves.Count > 0 ? this.Curves[0] : null;
			if (modelCurve != null && !string.Equals(this.DisplayName, modelCurve.DisplayName, StringComparison.Ordinal))
			{
				return Localization.Format(Properties.Resources.FormatPairWithColonSeparator, this.DisplayName, modelCurve.DisplayName);
			}

			return this.DisplayName;
		}

		/// <summary>
		/// Configures the model using the trellis axes and the y-axes.
		/// </summary>
		[Protected]
		internal virtual void ConfigureModel()
		{
			// Result variables are rebuilt from scratch in one transaction. The curves and points
			// then sync their details against the new set.
			this.Transactions.ExecuteTransaction(() =>
			{
				this.ResultVariables.Clear();
				// The configurator collects the details.
				var conf = new FittingModelConfigurator(this);
				try
				{
					// The subclass configures its result variables and details.
					this.ConfigureModelCore(conf);
					//Configure the created reference objects: Details
					foreach (ReferenceCurve curve in this.Curves)
					{
						// Details are synchronized against the new variables.
						curve.Details.SynchronizeReferenceVariableDetails(this.ResultVariables, conf.GetDetails(curve));
					}

					foreach (ReferencePoint point in this.Points)
					{
						// Details are synchronized against the new variables.
						point.Details.SynchronizeReferenceVariableDetails(this.ResultVariables, conf.GetDetails(point));
					}
				}
				finally
				{
					// The configurator is closed even when ConfigureModelCore throws.
					conf.Close();
				}
			});
		}

		/// <summary>
		/// Configures the fitting model.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method is invoked when the trigger returned in GetConfigureModelTriggerCore() has been fired.
		/// </para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		protected abstract void ConfigureModelCore(FittingModelConfigurator configurator);

		/// <summary>
		/// Checks whether the fitting model can be used in the given visualization.
		/// </summary>
		/// <param name="visualContent"> The visual content where the fitting model should be used. </param>
		/// <param name="reasonForNotSupporting"> If the method returns false, a reason for this should be stated in this parameter. Can be null if the method returns true. </param>
		/// <returns> A bool indicating whether it supports a certain visualization or not.</returns>
		/// <remarks>
		/// <para>
		/// This method does basic checks for certain visualization types.
		/// This should not be overridden, but use a more elaborate call such as <see cref="SupportsVisualConfigurationCore(VisualContent,out string)"/>
		/// </para>
		/// <para>
		/// Checks:
		/// Bar charts: Sorted, maximum height, stacked
		/// Line charts: Scaling per line
		/// Combination charts: Sorted, stacked
		/// </para>
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal virtual bool SupportsVisualConfigurationInternalCore(VisualContent visualContent, out string reasonForNotSupporting)
		{
			// Bar chart checks.
			if (visualContent is BarChart bars)
			{
				// Sorted bars are rejected.
				if (bars.SortedBars)
				{
					reasonForNotSupporting = Properties.Resources.VisualConfigNotSupportedBarsSorted;
					return false;
				}

				// Hundred-percent bars are rejected.
				if (bars.HundredPercentBars)
				{
					reasonForNotSupporting = Properties.Resources.VisualConfigNotSupportedBarsMaxHeight;
					return false;
				}

				var axisConfiguration = bars.DataConfiguration;
				// Stacking is checked only when the chart has a data configuration.
				if (axisConfiguration != null && bars.IsPotentiallyStacked(axisConfiguration))
				{
					reasonForNotSupporting = Properties.Resources.VisualConfigNotSupportedBarsStacked;
					return false;
				}
			}

			// Line charts with individual scaling per line are rejected, whatever the fitting
			// mode.
			if (visualContent is LineChart lines && lines.ShowIndividualScaling)
			{
				reasonForNotSupporting = Properties.Resources.VisualConfigNotSupportedScalingPerLine;
				return false;
			}

			// Combination chart checks.
			if (visualContent is CombinationChart c)
			{
				// A non-empty sort order counts as sorted.
				if (!c.SortBy.IsEmpty)
				{
					reasonForNotSupporting = Properties.Resources.VisualConfigNotSupportedBarsSorted;
					return false;
				}

				// Any stack mode other than None is treated as stacked.
				if (c.Bars.StackMode != StackMode.None)
				{
					reasonForNotSupporting = Properties.Resources.VisualConfigNotSupportedBarsStacked;
					return false;
				}
			}

			// Supported; the reason is empty.
			reasonForNotSupporting = string.Empty;
			return true;
		}

		/// <summary>
		/// Checks whether the fitting model can be used in the given visualization.
		/// Makes some common checks before invoking <see cref="SupportsVisualConfigurationCore(VisualContent,out string) "/>.
		/// </summary>
		/// <param name="visualContent"> The visual content where the fitting model should be used.</param>
		/// <param name="reasonForNotSupporting"> If the method returns false, a reason for this should be stated in this parameter. Can be null if the method returns true.</param>
		/// <returns>A bool stating whether the fitting model is supported in the specific visual or not.</returns>
		/// <remarks>
		/// <para>
		/// This method does basic checks for certain visualization types.
		/// First it checks for certain basic mistakes such as mixing pie markers and curves per color.
		/// Then it calls functions that handle individual visualization types.
		/// </para>
		/// <para>
		/// Currently the function makes the following checks:
		/// Scatter plots: Pie markers combined with curve per color or per shape
		/// Box plots: Sorting
		/// </para>
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal bool SupportsVisualConfiguration(VisualContent visualContent, out string reasonForNotSupporting)
		{
			// Pie markers cannot be split per color or per shape. Color is checked first, so when
			// both modes are set only the color reason is reported.
			if (visualContent is ScatterPlot scatterPlot && scatterPlot.MarkerClass == MarkerClass.Chart)
			{
				if ((this.IndividualFittingModes & IndividualFittingModes.Color) != 0)
				{
					reasonForNotSupporting = Properties.Resources.VisualConfigNotSupportedPieMarkersAndCurvePerColor;
					return false;
				}
				else if ((this.IndividualFittingModes & IndividualFittingModes.Shape) != 0)
				{
					reasonForNotSupporting = Properties.Resources.VisualConfigNotSupportedPieMarkersAndCurvePerShape;
					return false;
				}
			}

			// Sorted box plots are rejected for every model except reference lines.
			if (visualContent is BoxPlot boxplot && boxplot.IsSorting && !(this is ReferenceLineFittingModel))
			{
				reasonForNotSupporting = Properties.Resources.VisualConfigNotSupportedSortedBoxPlot;
				return false;
			}

			// The reason is taken from whichever check failed first. The second check runs only
			// when the first passes.
			if (SupportsVisualConfigurationInternalCore(visualContent, out reasonForNotSupporting) && SupportsVisualConfigurationCore(visualContent, out reasonForNotSupporting))
			{
				return true;
			}

			// At least one check failed.
			return false;
		}

		/// <summary>
		/// Checks whether the fitting model can be used in the given visualization.
		/// </summary>
		/// <param name="visualContent">It contains the visual content in which the fitting model will used.</param>
		/// <param name="reasonForNotSupporting">This can not be null, if the method returns false there should be reason for this stated.</param>
		/// <returns>A bool indicating whether it supports a certain visualization or not.</returns>
		[ApiVersion("2.1.0")]
		protected virtual bool SupportsVisualConfigurationCore(VisualContent visualContent, out string reasonForNotSupporting)
		{
			reasonForNotSupporting = string.Empty;
			// Supported by default.
			return true;
		}

		[DoNotUseOutsideAssembly]
		internal FittingModel Duplicate()
		{
			// The copy is a deep copy of the subtree, including curves and points.
			return this.DuplicateSubtree<FittingModel>();
		}

		[DoNotUseOutsideAssembly]
		internal static TrellisPanelInfo CreateTrellisPanelInfoForPanels(FeatureMap featureMap, int category)
		{
			// Uses the Panels node index.
			return new TrellisPanelInfo(featureMap.GetAxisNodeIndex("Panels", category));
		}

		[DoNotUseOutsideAssembly]
		internal static TrellisPanelInfo CreateTrellisPanelInfoForRowsColumns(FeatureMap featureMap, int category)
		{
			// Axes absent from the map report -1 and are mapped to index 0. For example, with only
			// a Rows axis and row index 2, the result is (0, 2, 0).
			int columnIndex = featureMap.GetAxisNodeIndex("Columns", category);
			columnIndex = columnIndex == -1 ? 0 : columnIndex;
			int rowIndex = featureMap.GetAxisNodeIndex("Rows", category);
			rowIndex = rowIndex == -1 ? 0 : rowIndex;
			int pageIndex = featureMap.GetAxisNodeIndex("Pages", category);
			pageIndex = pageIndex == -1 ? 0 : pageIndex;

			return new TrellisPanelInfo(columnIndex, rowIndex, pageIndex);
		}

		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is protected and marked firmly as 'do not use outside the assembly'.")]
		internal FeatureMap GetFeatureMap()
		{
			// If yaxis is null, a FeatureMap could not have been created.
			if (this.YAxis == null)
			{
				// No map is possible without a y-axis.
				return null;
			}

			// The plot data model only holds a map under this name when ConfigurePlotData
			// registered the definition, which requires the same condition. A missing map still
			// falls through to null.
			if (this.YAxis.IndividualScaling || this.IndividualFittingModes != IndividualFittingModes.None)
			{
				// The map is looked up by name.
				FeatureMap featureMap = this.Context.GetService<PlotDataModel>()
				                            .GetFeatureMap(this.FeatureMapName);
				if (featureMap != null)
				{
					return featureMap;
				}
			}

			// Either no split is configured or the map is missing.
			return null;
		}

		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is protected and marked firmly as 'do not use outside the assembly'.")]
		internal ColorInfo GetFeatureColor(int feature, ColorInfo defaultColor)
		{
			// The default color is kept unless the checks below pass.
			ColorInfo colorToReturn = defaultColor;
			FeatureMap featureMap = this.GetFeatureMap();

			// Only a categorical color axis has per-category colors.
			if (featureMap is object && this.ColorAxis is object && this.ColorAxis.AxisMode == AxisMode.Categorical)
			{
				// Color splitting must be active.
				if (this.ColorBypassed || (this.IndividualFittingModes & IndividualFittingModes.Color) != 0)
				{
					// A color per feature is used only when the map has a Color axis and the color
					// axis uses a category mapper. Otherwise the default color is kept.
					if (featureMap.ContainsAxis("Color") && this.ColorAxis.RowMapper is CategoryMapper)
					{
						// The leaf index selects the color category.
						int leafIndex = featureMap.GetAxisLeafIndex("Color", feature);
						colorToReturn = this.ColorAxis.GetColorForLeafIndex(leafIndex);
					}
				}
			}

			return colorToReturn;
		}

		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "feature", Justification = "This is protected and marked firmly as 'do not use outside the assembly'.")]
		internal string GetFeatureDescription(int feature)
		{
			// Empty when there is no feature map.
			FeatureMap featureMap = this.GetFeatureMap();
			if (featureMap is object)
			{
				// The display value leaves out the trellis axes named in TrellisAxesNames, since
				// the panel already shows them.
				return featureMap.GetDisplayValue(feature, TrellisAxesNames);
			}

			// No feature description without a map.
			return string.Empty;
		}

		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Contracts", "CC1055:AddArgumentValidationToImplementNonNullInterfaceMethodContract", Justification = "This is protected and marked firmly as 'do not use outside the assembly'.")]
		internal virtual bool UseAntiAlias()
		{
			// Curves are drawn anti-aliased by default.
			return true;
		}

		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Marked firmly as 'do not use outside the assembly'.")]
		[SuppressMessage("Microsoft.Contracts", "CC1055:AddArgumentValidationToImplementNonNullInterfaceMethodContract", Justification = "Marked firmly as 'do not use outside the assembly'.")]
		internal IEnumerable<ICurveFitResultContainer> GetResultForPanel(Plot2dPanel panel)
		{
			// Without a feature map, both trellis flags stay false.
			FeatureMap featureMap = this.GetFeatureMap();
			bool trellisInPanels = false;
			bool trellisInRowsColumns = false;
			if (featureMap is object)
			{
				GetTrellisingMode(featureMap, out trellisInPanels, out trellisInRowsColumns);
			}

			// Panel trellis comes first.
			if (trellisInPanels)
			{
				// The panel's first trellis leaf node must be the same index that
				// CreateTrellisPanelInfoForPanels produced, or lookups by panel info find nothing.
				int index = panel.TrellisLeafNodes[0];
				//Create key for trellis panel info
				return this.GetResultsForPanel(new TrellisPanelInfo(index));
			}
			else if (trellisInRowsColumns)
			{
				// Leaf nodes are read in column, row, page order to match the TrellisPanelInfo
				// built in CreateTrellisPanelInfoForRowsColumns.
				int coli = panel.TrellisLeafNodes[0];
				int rowi = panel.TrellisLeafNodes[1];
				// The page index.
				int pagei = panel.TrellisLeafNodes[2];
				return this.GetResultsForPanel(new TrellisPanelInfo(coli, rowi, pagei));
			}
			else
			{
				// Without trellis axes in the map, results are matched by the rows shown in the
				// panel instead of by panel info.
				return this.GetResultsForRows(panel.Rows);
			}
		}

		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1", Justification = "This is meant as output only. The usage of the second parameter in a function call doesn't promise any side effects to a user since a user doesn't create the input.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is protected and marked firmly as 'do not use outside the assembly'.")]
		internal static void GetTrellisingMode(FeatureMap featureMap, out bool trellisInPanels, out bool trellisInRowsColumns)
		{
			// Panels is checked separately from Rows, Columns and Pages. Callers test the panels
			// case first, so a map with both is treated as panels.
			trellisInPanels = featureMap.ContainsAxis("Panels");
			// Any one of the three axes counts as row or column trellising.
			trellisInRowsColumns = featureMap.ContainsAxis("Columns") || featureMap.ContainsAxis("Rows") || featureMap.ContainsAxis("Pages");
		}
		#endregion

		#region protected api

		/// <summary>
		/// Determines whether the results computation is dependant of the xy-data, false means having no dependency.
		/// </summary>
		internal bool FitResultsDependOnData()
		{
			// Reference-curve models compute their results from expressions alone, so x and y data
			// do not affect them.
			if (this.TypeId == FittingModelTypeIdentifiers.ReferenceCurveFittingModel)
			{
				// Independent of the data.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines whether the x-axis configuration of the fitting model should split the calculation per y-scale.
		/// </summary>
		[Protected]
		internal virtual bool SplitByYScaling()
		{
			// Returning false stops y-axis individual scaling from splitting the fit into separate
			// categories.
			return true;
		}

		/// <summary>
		/// Gets the trigger that determines when the results should be recalculated.
		/// </summary>
		/// <returns>The trigger that determines when the results should be recalculated.</returns>
		[ApiVersion("2.1.0")]
		protected virtual Trigger GetResultTriggerCore()
		{
			// By default, only configuration and data changes trigger a recompute.
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Fits the curve fit model to the data and collects the resulting values, or reports the errors to the output.
		/// </summary>
		/// <returns>A value indicating whether the model was solved.</returns>
		[DoNotUseOutsideAssembly]
		internal static bool FitAndHandleResult(CurveFitModel cfm, FittingModelData data, FittingModelOutput output, string contextErrorMessage, out List<ResultValue> resultValues, out List<string> resultWarnings)
		{
			// Both lists are always returned, even when empty.
			resultValues = new List<ResultValue>();
			resultWarnings = new List<string>();

			// When the fit fails, the model's own errors are reported; the context message is used
			// only if the model gave none. The return value is Solved, which is separate from the
			// Fit result.
			if (cfm.Fit((ICurveFitData)data))
			{
				// Each solved variable is collected.
				foreach (CurveFitVariable variable in cfm.CurveFitVariables)
				{
					// Stored by name and value.
					resultValues.Add(new ResultValue(variable.Name, variable.Value));
				}
			}
			else if (cfm.HasErrors)
			{
				foreach (CurveFitError fitError in cfm.GetErrors())
				{
					// Each error from the model is reported separately.
					output.AddError(fitError.Message);
				}
			}
			else
			{
				// Used only when the model reports no errors of its own.
				output.AddError(contextErrorMessage);
			}

			// The return value tells the caller whether to add a result.
			return cfm.Solved;
		}

		/// <summary>
		/// Fits the curve fit model to the data and adds the result to the output when the model was solved.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static void FitAndHandleResult(CurveFitModel cfm, FittingModelData data, FittingModelOutput output, string contextErrorMessage)
		{
			// A result is added only when the model was solved. Warnings are always empty here.
			if (FitAndHandleResult(cfm, data, output, contextErrorMessage, out var resultValues, out var resultWarnings))
			{
				// The values are copied to an array.
				output.AddResult(resultWarnings, resultValues.ToArray());
			}
		}
		#endregion

		#region Serialization

		/// <summary>
		/// Initializes a new instance of the FittingModel class from serialized data.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected FittingModel(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The read order here does not have to match the write order in GetObjectData; only
			// the property names pair the values. Runtime properties are rebuilt instead of being
			// restored.
			DeserializeProperty(info, context, PropertyNames.Enabled, out this.enabled);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, out this.typeId);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ResultVariables, out this.resultVariables);
			DeserializeProperty(info, context, PropertyNames.ManualUpdate, out this.manualUpdate);
			DeserializeProperty(info, context, PropertyNames.ManualResults, out this.manualResults);
			DeserializeProperty(info, context, PropertyNames.IndividualFittingModes, out this.individualFittingModes);
			DeserializeProperty(info, context, PropertyNames.FeatureMapName, out this.featureMapName);
			DeserializeProperty(info, context, PrivatePropertyNames.Curves, ReferenceCurve.PropertyNames.Name, out this.curves);
			DeserializeProperty(info, context, PrivatePropertyNames.Points, ReferencePoint.PropertyNames.Name, out this.points);
			// Same initialization as in the normal constructor.
			InitRuntimeProperties(out this.results, out this.featureMapDefinition, out this.colorBypassed, out this.panelsBypassed, out this.currentCategoryFeatures, out this.manualResultsPerPanel);
		}

		/// <summary>
		/// Populates the serialization info with the data of this fitting model.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.enabled);
			// Runtime properties are recomputed on load, so only persistent state is written.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, this.typeId);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ResultVariables, this.resultVariables);
			SerializeProperty(info, context, this.manualUpdate);
			SerializeProperty(info, context, this.manualResults);
			SerializeProperty(info, context, this.individualFittingModes);
			SerializeProperty(info, context, this.featureMapName);
			SerializeProperty(info, context, this.curves);
			SerializeProperty(info, context, this.points);
		}
		#endregion
	}
}
