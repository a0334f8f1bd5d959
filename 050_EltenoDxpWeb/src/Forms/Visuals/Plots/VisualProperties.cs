/*
 * Serves as the server side of a visual's properties popout. It creates the child web controls,
 * applies the client's named callbacks to the document model, and writes the current state to a
 * JSON settings bundle. That state covers title, description, data table, markings, subsets,
 * trellis, coloring, legend and error bars. The constructor registers trellis axis trays and
 * change triggers, AttachChildren adds the formatting, rule builder and optional coordinate system
 * controls, and a derived class calls ErrorBars to turn on error bar editing. Callbacks in
 * ApplyActionCore change document nodes, and the registered triggers call HandleUpdates.
 * CreateSettings then rebuilds the bundle and finishes with the derived CreateSettingsCore.
 * Indices sent back by the client refer to lists that CreateSettings built in the same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.CoordinateSystemPreferences;
using Elteno.Dxp.Web.Forms.Visuals.LegendView;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PropertiesPopout;
using Elteno.Dxp.Web.Utilities;
using ColorTranslator = Elteno.Dxp.Web.Utilities.ColorTranslator;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
using Elteno.Dxp.Framework.Services;
namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// The base class for all Title And Captions controls for VisualProperties. </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class VisualProperties<T> : VisualPropertiesBase where T : DocumentNode
	{
		/// <summary>
		/// Built from a resource string and used as the "cell values" entry in the color-by list.
		/// GetJsonForColorBy offers it first, and OnColorByMeasure turns it back into
		/// CategoryKey.Empty.
		/// </summary>
		private static readonly CategoryKey CellValuesCategoryKey = new CategoryKey(WebControlResources.ColorByCellValues);
		/// <summary>
		/// Parallel to additionalControlsIdentifier: entry i of one pairs with entry i of the
		/// other. CreateSettings walks both with a single counter, so controls should only be added
		/// through AddAdditionalControl, which appends to both lists together.
		/// </summary>
		private readonly List<AxisTrayWebViewControl> additionalControls;
		/// <summary>
		/// Holds two tray controls per available error bar wrapper, in wrapper order. The first of
		/// each pair is built with true and is read as "UpperErrorExpression", and the second is
		/// read as "LowerErrorExpression".
		/// </summary>
		private readonly List<AxisTrayWebViewControl> errorBarsControls;
		private readonly List<string> additionalControlsIdentifier;
		/// <summary>
		/// Keyed by a name that serves both as the settings key in CreateSettings and as the
		/// callback identifier in ApplyActionCore. Dictionary.Add throws on a duplicate name.
		/// </summary>
		private readonly Dictionary<string, FormattingNode> formattingNodes;
		private readonly T content;
		/// <summary>
		/// Stays null until ErrorBars runs with the error bar license enabled. GetErrorBarsWrappers
		/// dereferences it, so that method must only run once the handler exists.
		/// </summary>
		private ErrorBarsUiHandler errorBarsHandler;
		private FormattingWebControl formattingWebControl;
		/// <summary>
		/// Replaced on every CreateSettings for a Visualization. OnChangeDataTable does nothing
		/// while it is still null.
		/// </summary>
		private DataTableChangeHandler dataTableChangeHandler;
		/// <summary>
		/// Created in AttachChildren only for a map chart, or a map layer that can change
		/// projection. The "ShowCRSDialog" callback uses it.
		/// </summary>
		private CoordinateSystemPreferencesWebControl coordinateReferenceSystemWebControl;
		/// <summary>
		/// Created in AttachChildren. Its Generation is stamped into the color JSON and compared by
		/// the delete and move callbacks to spot requests built from older settings.
		/// </summary>
		private RuleBuilderWebControl ruleBuilderWebControl;

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualProperties&lt;T&gt;"/> class. </summary>
		/// <param name="content">The content.</param>
		protected VisualProperties(T content)
		{
			this.content = content;

			// Starts visible, which also makes the additional axis trays visible, because their
			// visibility reads this property.
			ClientVisible = true;

			additionalControls = new List<AxisTrayWebViewControl>();
			additionalControlsIdentifier = new List<string>();
			errorBarsControls = new List<AxisTrayWebViewControl>();
			formattingNodes = new Dictionary<string, FormattingNode>();

			// A trellis visualization gets four axis trays for rows, columns, pages and panels.
			// Each identifier becomes a key in the settings bundle that holds that tray's own
			// settings.
			if (content is TrellisVisualization trellisVisualization)
			{
				AddAdditionalControl("TrellisRows", new AxisTrayWebViewControl(trellisVisualization.Trellis.RowAxis));
				AddAdditionalControl("TrellisColumns", new AxisTrayWebViewControl(trellisVisualization.Trellis.ColumnAxis));
				AddAdditionalControl("TrellisPages", new AxisTrayWebViewControl(trellisVisualization.Trellis.PageAxis));
				AddAdditionalControl("TrellisPanels", new AxisTrayWebViewControl(trellisVisualization.Trellis.PanelAxis));
			}
			// Runs last so the content field is set before the triggers are built from it and from
			// its legend.
			InitTriggers();
		}

		/// <summary>
		/// Gets the content of the VisualizationModel instance. </summary>
		internal T Content
		{
			get { return content; }
		}

		/// <summary>
		/// Gets the VisualContent. The getter is virtual so that the StipPropertiesWorker can be used as well. </summary>
		internal virtual VisualContent VisualContent
		{
			// Returns null when T is not a VisualContent. Every VisualContent-dependent branch
			// below checks for that null.
			get { return content as VisualContent; }
		}

		/// <summary>
		/// Gets the name of the type id. If VisualContent is null, this method returns null. </summary>
		internal virtual string TypeIdName
		{
			get
			{
				// TypeIdName is null for content that is not a VisualContent.
				if (VisualContent != null)
				{
					return VisualContent.TypeId.Name;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the legend.</summary>
		internal virtual Legend Legend
		{
			get
			{
				// Only a Visualization has a legend, so any other content yields null and the
				// legend callbacks and settings are skipped.
				var visualization = VisualContent as Visualization;
				if (visualization == null)
				{
					return null;
				}
				return visualization.Legend;
			}
		}

		/// <summary>
		/// Gets the formatting web control.</summary>
		protected FormattingWebControl FormattingWebControl
		{
			get
			{
				return formattingWebControl;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this is a properties popout, where script handling must be supported.</summary>
		protected override bool IsScriptNode
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Enable editing of only the default color rule. </summary>
		protected virtual bool EnableAddColorRules
		{
			get
			{
				// The check looks only at the first ColorAxis among the visualization's axes. A
				// visualization with no color axis cannot add rules.
				var visualization = Content as Visualization;
				if (visualization == null)
				{
					return false;
				}

				// Later color axes are ignored, so the answer depends on the first one only.
				var category = visualization.GetAxes().OfType<ColorAxis>().FirstOrDefault();
				return category != null && category.CanAddRules();
			}
		}

		/// <summary>
		/// Show the section to add rules. </summary>
		protected virtual bool ShowAddColorRules
		{

			get
			{
				// Sent to the client in the "Colors" bundle next to EnableAddColorRules. Derived
				// classes can override it to hide the add-rule section.
				return true;
			}
		}

		/// <summary>
		/// Enable multiple colors scales of categories under one group. </summary>
		protected virtual bool EnableMultipleColorScales
		{
			get
			{
				var visualization = Content as Visualization;
				if (visualization == null)
				{
					return false;
				}

				// Multiple scales are enabled only when the first color axis has a continuous
				// part.
				var category = visualization.GetAxes().OfType<ColorAxis>().FirstOrDefault();
				return category != null && category.Continuous != null;
			}
		}


		internal void AddAdditionalControl(string identifier, AxisTrayWebViewControl control)
		{
			// The lambda reads ClientVisible each time visibility is checked, so later changes to
			// ClientVisible reach the tray without re-registering it.
			control.View.Settings.IsVisible = () => ClientVisible;
			additionalControls.Add(control);
			additionalControlsIdentifier.Add(identifier);
		}

		/// <summary>
		/// The order is the base children, the additional trays built in the constructor, the
		/// optional coordinate system control, then the formatting and rule builder controls. Error
		/// bar trays are added separately by RebuildErrorBarsControls.
		/// </summary>
		internal override void AttachChildren()
		{
			base.AttachChildren();
			foreach (var control in additionalControls)
			{
				AddControl(control);
			}

			// Content and content are the same object here. A map chart always gets the coordinate
			// system control, but a map layer gets it only when it can change projection.
			if (Content is MapChart || (content is MapChartLayer layer && layer.CanChangeProjection))
			{
				coordinateReferenceSystemWebControl = new CoordinateSystemPreferencesWebControl();
				AddControl(coordinateReferenceSystemWebControl);
			}

			// The formatting and rule builder controls exist only after this method runs.
			// Callbacks that use them assume AttachChildren has already been called.
			formattingWebControl = new FormattingWebControl();
			AddControl(formattingWebControl);

			ruleBuilderWebControl = new RuleBuilderWebControl();
			AddControl(ruleBuilderWebControl);
		}

		/// <summary>
		/// Lazily yields a wrapper per axis expression index, Y axis first and then X axis,
		/// skipping wrappers that are not available. For example, Y with expressions [a, b] where b
		/// is unavailable, and X with one available expression, gives [Y0, X0], so client index 1
		/// means X0. Each enumeration builds new wrapper objects.
		/// </summary>
		internal IEnumerable<ErrorBarsWrapper> GetErrorBarsWrappers()
		{
			if (errorBarsHandler.YAxis != null)
			{
				// The loop bound is the expression count of the error bars' own axis, so the
				// number of wrappers follows the current plot expression.
				for (var i = 0; i < errorBarsHandler.YAxis.ErrorBars.Axis.PlotExpression.AxisExpressions.Count; i++)
				{
					var wrapper = new ErrorBarsWrapper(errorBarsHandler.YAxis.ErrorBars, i);
					if (wrapper.IsAvailable())
					{
						yield return wrapper;
					}
				}
			}

			if (errorBarsHandler.XAxis != null)
			{
				for (var i = 0; i < errorBarsHandler.XAxis.ErrorBars.Axis.PlotExpression.AxisExpressions.Count; i++)
				{
					var wrapper = new ErrorBarsWrapper(errorBarsHandler.XAxis.ErrorBars, i);
					if (wrapper.IsAvailable())
					{
						yield return wrapper;
					}
				}
			}
		}

		/// <summary>
		/// Adds one JSON element per available wrapper. The index advances by two per wrapper to
		/// reach that wrapper's upper and lower tray controls in errorBarsControls. This relies on
		/// the controls having been built from the same wrapper sequence.
		/// </summary>
		internal void AddErrorBars(List<JsonBundle> errorBarsList)
		{
			var index = 0;

			foreach (var wrapper in GetErrorBarsWrappers())
			{
				// The checked state is stored per category in the error bars' IndexedEnabled map,
				// so each expression of an axis can be switched on separately.
				var currenState = wrapper.ErrorBars.IndexedEnabled[wrapper.Category];

				var element = new JsonBundle();
				element["Text"] = wrapper.ToString();
				element["Checked"] = currenState;

				var data = new JsonBundle();
				// These two string values are the ones OnErrorBarUseMarkerColor compares against
				// when a radio button changes.
				data["ErrorBarUseMarkerColor"] = wrapper.ErrorBars.UseMarkerColor ? "UseMarkerColor" : "UseCustomColor";
				data["ErrorBarColor"] = ColorTranslator.ConvertToJavaScriptColor(wrapper.ErrorBars.FixedColor);
				data["ShowEndCaps"] = wrapper.ErrorBars.ShowEndCaps;
				data["IncludeInAxisRange"] = wrapper.ErrorBars.IncludeInAxisRange;
				data["UpperErrorExpression"] = errorBarsControls[index++].CreateSettings();
				data["LowerErrorExpression"] = errorBarsControls[index++].CreateSettings();

				element["Data"] = data;
				errorBarsList.Add(element);
			}
		}

		internal void ErrorBars(ScaleAxis xaxis, ScaleAxis yaxis)
		{
			// Without an update trigger, only the expression triggers and the handler's own
			// triggers cause updates.
			ErrorBars(xaxis, yaxis, Trigger.NeverTrigger);
		}

		internal void ErrorBars(ScaleAxis xaxis, ScaleAxis yaxis, Trigger updateTrigger)
		{
			// When the error bar feature is not licensed, nothing is set up: errorBarsHandler
			// stays null, and both the error bar callbacks and the "ErrorBar" settings are
			// skipped.
			var licenseManager = Content.Context.GetService<LicenseManager>();
			if (licenseManager.IsEnabled(LicensedFeatures.ErrorBars))
			{
				errorBarsHandler = new ErrorBarsUiHandler(xaxis, yaxis, updateTrigger);

				// A missing axis gets a trigger that never fires, so either axis may be null.
				var xExpressionTrigger = xaxis != null ? Trigger.CreatePropertyTrigger(xaxis, Axis.PropertyNames.Expression) : Trigger.NeverTrigger;
				var yExpressionTrigger = yaxis != null ? Trigger.CreatePropertyTrigger(yaxis, Axis.PropertyNames.Expression) : Trigger.NeverTrigger;

				// The set of wrappers depends on each axis expression, so the trays are rebuilt
				// whenever an expression changes.
				AddEventHandler(RebuildErrorBarsControls, xExpressionTrigger, yExpressionTrigger);
				// Changes reported by the handler, such as error bar property edits, re-run
				// HandleUpdates so the settings are sent again.
				AddEventHandler(HandleUpdates, errorBarsHandler.GetTriggers());

				// Builds the first set of trays right away, since no trigger has fired yet.
				RebuildErrorBarsControls();
			}
		}

		/// <summary>
		/// Adds event handler for each Trigger, calling the handler without argument.</summary>
		/// <param name="eventHandler">The event handler.</param>
		/// <param name="triggers">The triggers.</param>
		protected void AddEventHandler(ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			// The handler runs only when the streaming flag is false, so updates during streaming
			// are skipped.
			EventManager.AddThreadSafeStreamingEventHandler(isStreaming =>
 {
 if (!isStreaming)
 {
 eventHandler();
 }
 }, triggers);
		}

		/// <summary>
		/// Adds formatting settings. </summary>
		/// <param name="name">The name.</param>
		/// <param name="visualization">The visualization.</param>
		protected void AddFormattingSettings(string name, Visualization visualization)
		{
			// The name must be unique across all AddFormattingSettings overloads, because every
			// overload writes into the same dictionary.
			formattingNodes.Add(name, new VisualizationFormattingNode(visualization));
		}

		/// <summary>
		/// Adds formatting settings. </summary>
		/// <param name="name">The name.</param>
		/// <param name="axis">The axis.</param>
		protected void AddFormattingSettings(string name, IFormattingAxis axis)
		{
			formattingNodes.Add(name, new FormattingAxisFormattingNode(axis));
		}

		/// <summary>
		/// Adds formatting settings. </summary>
		/// <param name="name">The name.</param>
		/// <param name="formattingNode">The formatting node.</param>
		protected void AddFormattingSettings(string name, FormattingNode formattingNode)
		{
			formattingNodes.Add(name, formattingNode);
		}

		/// <summary>
		/// Adds multiple scales formatting settings. </summary>
		/// <param name="scaleAxis">The scale axis.</param>
		protected void AddMultipleScalesFormattingSettings(ScaleAxis scaleAxis)
		{
			// Registers three fixed keys at once: one multiple-scales node and two dual-scale
			// nodes for the near and far docks of the same axis. Calling this twice, or using one
			// of these names elsewhere, throws a duplicate-key error.
			formattingNodes.Add("YAxisFormatting", new MultipleScalesFormattingNode(scaleAxis));
			formattingNodes.Add("YAxisFormattingNear", new DualScalesFormattingNode(scaleAxis, ScaleDock.Near));
			formattingNodes.Add("YAxisFormattingFar", new DualScalesFormattingNode(scaleAxis, ScaleDock.Far));
		}


		/// <summary>
		/// Applies the action.</summary>
		/// <param name="callbackIdentifier">The id.</param>
		/// <param name="arguments">The arguments.</param>
		/// <returns>True if it was handled</returns>
		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			// Dispatches on exact ordinal matches, and the first matching branch wins. A
			// recognized identifier returns true even when its handler ends up changing nothing.
			// Anything unmatched goes to the base class.
			if ("ShowFormattingDialog".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				var jsonArgs = JsonBundle.Deserialize(arguments);
				FormattingNode formattingNode;
				// The lookup uses the "key" field of the JSON arguments. An unknown key still
				// counts as handled and opens nothing.
				if (formattingNodes.TryGetValue(jsonArgs.GetString("key", null), out formattingNode))
				{
					formattingNode.ShowFormattingDialog(formattingWebControl, jsonArgs);
				}
				return true;
			}

			if ("ShowCRSDialog".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				// The dialog is initialized with the current content each time it is requested.
				coordinateReferenceSystemWebControl.InitializeCoordinateSystemPreferencesWebViewControl(Content);
				return true;
			}

			var visualContent = VisualContent;
			if (visualContent != null)
			{
				// The title callbacks need only a VisualContent. The branches after this also need
				// a Visualization.
				if ("TitleExpression".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					visualContent.Visual.TitleExpression = arguments;
					return true;
				}

				if ("ShowTitleBar".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					// Convert.ToBoolean throws on text other than a boolean literal.
					// ShowDescription below uses TryParse instead and ignores bad input.
					visualContent.Visual.ShowTitle = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
					return true;
				}
			}

			var visualization = visualContent as Visualization;
			if (visualization != null)
			{
				FormattingNode formattingNode;
				// Formatting node names are checked before every fixed identifier that follows. A
				// node registered under one of those names would take over its callback.
				if (formattingNodes.TryGetValue(callbackIdentifier, out formattingNode))
				{
					formattingNode.ApplyFormattingOption(arguments, FormattingWebControl);
					return true;
				}

				if ("ShowFormattingOptions".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					var jsonArgs = JsonBundle.Deserialize(arguments);
					var id = jsonArgs.GetString("key", null);
					var selected = jsonArgs.GetStringArray("data", true);
					// An absent "data" array is treated as no known settings.
					var knownSettings = selected != null ? selected.ToList() : new List<string>();
					var items = FormattingWebAdapter.GetFormattingItems(visualization, knownSettings);

					// The script is queued under a key that includes this control's Id. The id is
					// JavaScript-string-encoded and the items are serialized as a JSON literal for
					// the client dropdown.
					EnqueueScript("ShowFormattingOptions" + Id, (sb) => sb.AppendFormat("Elteno.Visuals.PropertiesPopout.CustomDropDown.prototype.showItems('{0}', {1});", System.Web.HttpUtility.JavaScriptStringEncode(id), JsonSerializer.Serialize(items)));
					return true;
				}

				if ("SetFormattingOptions".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					var jsonArgs = JsonBundle.Deserialize(arguments);
					var id = jsonArgs.GetString("key", null);
					var selected = jsonArgs.GetStringArray("data", true);
					var knownSettings = selected != null ? selected.ToList() : new List<string>();
					FormattingWebAdapter.ApplyFormattingOption(visualization, id, knownSettings, FormattingWebControl);

					return true;
				}

				if ("ShowColorRuleDialog".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					var jsonArgs = JsonBundle.Deserialize(arguments);
					// While the rule builder dialog is open, further show or add requests are
					// ignored.
					if (ruleBuilderWebControl.DialogIsShown)
					{
						return true;
					}

					// The coloring is found by "coloringid", and "ruleIndex" is the zero-based
					// index GetJsonForColors sent for editable rules.
					PerformOnColoring(visualization, jsonArgs, coloring => ruleBuilderWebControl.EditRule(coloring, jsonArgs.GetInt("ruleIndex")));
					return true;
				}

				if ("AddColorRule".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					var jsonArgs = JsonBundle.Deserialize(arguments);
					if (ruleBuilderWebControl.DialogIsShown)
					{
						return true;
					}
					var host = visualization.Context.GetService<IColoringHost>();
					if (host == null)
					{
						return true;
					}
					var coloringsAndKeys = host.GetColoringsAndKeys();
					if (coloringsAndKeys == null)
					{
						return true;
					}
					// "index" is the position of the coloring in the host's list. It matches the
					// "index" field GetJsonForColors wrote for each coloring group.
					var coloringAndKey = coloringsAndKeys[jsonArgs.GetInt("index")];
					ruleBuilderWebControl.AddRule(coloringAndKey.First);
					return true;
				}

				if ("DeleteRule".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					var jsonArgs = JsonBundle.Deserialize(arguments);
					// A request carrying an older rule builder generation is dropped, so a delete
					// from stale client data does not hit a different rule.
					if (jsonArgs.GetInt("generation") != ruleBuilderWebControl.Generation)
					{
						return true;
					}

					PerformOnColoring(visualization, jsonArgs, coloring => ruleBuilderWebControl.DeleteRule(coloring, jsonArgs.GetInt("ruleIndex")));
					return true;
				}

				if ("MoveColorRule".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					var jsonArgs = JsonBundle.Deserialize(arguments);
					// Uses the same generation guard as DeleteRule before moving a rule from
					// "ruleIndex" to "moveTo".
					if (jsonArgs.GetInt("generation") != ruleBuilderWebControl.Generation)
					{
						return true;
					}

					PerformOnColoring(visualization, jsonArgs, coloring => ruleBuilderWebControl.MoveRule(coloring,
						jsonArgs.GetInt("ruleIndex"), jsonArgs.GetInt("moveTo")));
					return true;
				}

				if ("ResetColorRules".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					// Unlike the other coloring callbacks, a missing host throws here instead of
					// being ignored.
					var coloringHost = ((DocumentNode)visualization).Context.GetService<IColoringHost>();
					if (coloringHost == null)
					{
						throw new InvalidOperationException("The reset coloring button should only be avaiable for visualizations which can provide a coloring host.");
					}
					((DocumentNode)visualization).Transactions.ExecuteTransaction(() => coloringHost.ResetColoring());
					return true;
				}

				if ("ChangeDataTable".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnChangeDataTable(arguments);
					return true;
				}

				if ("ChangeMarking".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnChangeMarking(visualization, arguments);
					return true;
				}

				if ("MarkingLimits".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnMarkingLimits(visualization, arguments);
					return true;
				}

				if ("MarkingCombinationMethod".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnMarkingCombinationMethod(visualization, arguments);
					return true;
				}

				if ("LimitingMarkingsEmptyBehavior".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnLimitingMarkingsEmptyBehavior(visualization, arguments);
					return true;
				}

				if ("LimitingMarkingsEmptyMessage".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnLimitingMarkingsEmptyMessage(visualization, arguments);
					return true;
				}

				if ("ShowDescription".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					if (bool.TryParse(arguments, out var value))
					{
						visualization.ShowDescription = value;
					}
					return true;
				}

				if ("DescriptionExpression".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					visualization.DescriptionExpression = arguments;
					return true;
				}


				// The callback is accepted only when the visualization supports filling
				// time-series gaps. Otherwise the identifier falls through to later checks and
				// finally to the base class.
				if (visualization.SupportsFillTimeSeriesGaps && "CompensateMissing".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnCompensateMissing(arguments, visualization);
					return true;
				}

				if ("Subset".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnSubset(arguments, visualization);
					return true;
				}

				// Trellis identifiers are matched only for trellis content. "TrellisLayers" counts
				// as handled even when the content is not a map chart.
				if (Content is TrellisVisualization trellisVisualization)
				{
					if ("TrellisLayers".Equals(callbackIdentifier, StringComparison.Ordinal))
					{
						if (Content is MapChart mapChart)
						{
							OnTrellisLayer(arguments, mapChart);
						}
						return true;
					}

					if ("TrellisMode".Equals(callbackIdentifier, StringComparison.Ordinal))
					{
						OnTrellisMode(arguments, trellisVisualization);
						return true;
					}

					if ("TrellisManual".Equals(callbackIdentifier, StringComparison.Ordinal))
					{
						OnTrellisManual(arguments, trellisVisualization);
						return true;
					}

					if ("TrellisManualRows".Equals(callbackIdentifier, StringComparison.Ordinal))
					{
						OnTrellisManualRows(arguments, trellisVisualization);
						return true;
					}

					if ("TrellisManualColumns".Equals(callbackIdentifier, StringComparison.Ordinal))
					{
						OnTrellisManualColumns(arguments, trellisVisualization);
						return true;
					}
				}
				if ("EvaluateColorRuleBy".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnEvaluateColorRuleBy(arguments, visualization);
					return true;
				}

				if ("ColorByMeasure".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnColorByMeasure(arguments, visualization);
					return true;
				}
				if ("ColorScheme".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnColorScheme(arguments, visualization);
					return true;
				}

				if ("Color".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnColor(arguments, visualization);
					return true;
				}

				if ("Series".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnSeries(arguments, visualization);
					return true;
				}
			}

			// Legend is non-null only for a Visualization, so visualization is also non-null
			// inside this block.
			if (Legend != null)
			{
				if ("Legend".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnLegend(arguments, Legend);
					return true;
				}

				if ("LegendPosition".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnLegendPosition(arguments, Legend);
					return true;
				}

				if ("LegendItem".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnLegendItem(arguments, Legend);
					return true;
				}

				if ("LegendItemShowTitle".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnLegendItemShowTitle(arguments, Legend);
					return true;
				}

				if ("LegendItemShowAxisSelector".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnLegendItemShowAxisSelector(arguments, Legend);
					return true;
				}

				if ("LegendMaxValuesPerLegendItem".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnLegendMaxValuesPerLegendItem(arguments, Legend);
					return true;
				}

				if ("DockItemsToLegendCheckbox".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnDockItemsToLegendCheckbox(arguments, Legend, visualization);
					return true;
				}
			}

			// ErrorBars

			if (errorBarsHandler != null)
			{
				// The error bar callbacks use the index carried in the arguments to pick a wrapper
				// from GetErrorBarsWrappers.
				if ("ErrorBar".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnErrorBar(arguments);
					return true;
				}

				if ("ErrorBarUseMarkerColor".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnErrorBarUseMarkerColor(arguments);
					return true;
				}

				if ("ErrorBarColor".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnErrorBarColor(arguments);
					return true;
				}

				if ("ShowEndCaps".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnShowEndCaps(arguments);
					return true;
				}

				if ("IncludeInAxisRange".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					OnIncludeInAxisRange(arguments);
					return true;
				}
			}

			// Unhandled identifiers, including those whose guard conditions failed, go to the base
			// implementation.
			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		/// <summary>
		/// Runs the action only when a coloring host exists, it returns a list, and that list has a
		/// coloring with the id from "coloringid". In every other case it does nothing.
		/// </summary>
		private static void PerformOnColoring(Visualization visualization, JsonBundle jsonArgs, Action<Coloring> action)
		{
			jsonArgs.TryGetGuid("coloringid", out var identifier);
			var host = visualization.Context.GetService<IColoringHost>();
			if (host == null)
			{
				return;
			}
			var coloringsAndKeys = host.GetColoringsAndKeys();
			if (coloringsAndKeys == null)
			{
				return;
			}
			if (TryGetColoringForId(coloringsAndKeys, identifier, out var coloring))
			{
				action(coloring);
			}
		}

		/// <summary>
		/// Builds change triggers from the current content, and each one re-runs HandleUpdates.
		/// Content that lacks a feature gets a trigger that never fires, so every feature can still
		/// go into one registration.
		/// </summary>
		private void InitTriggers()
		{
			var vis = VisualContent as Visualization;
			// Any change to the visualization's subsets refreshes the popout's Subset list.
			var filteringsTrigger = vis != null ? vis.Data.Subsets.ModificationTrigger : Trigger.NeverTrigger;
			// Fill-gaps changes and data configuration changes are watched only when the
			// visualization supports filling time-series gaps.
			var trigger = vis != null && vis.SupportsFillTimeSeriesGaps
				? Trigger.CreatePropertyTrigger(vis, Visualization.PropertyNames.FillTimeSeriesGaps, Visualization.PropertyNames.DataConfiguration)
				: Trigger.NeverTrigger;

			var trellisContent = Content as TrellisVisualization;
			// Watches the trellis mode and the three manual-layout properties that CreateSettings
			// sends.
			var trellisModeTrigger = trellisContent == null ? Trigger.NeverTrigger : Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(trellisContent.Trellis, Trellis.PropertyNames.TrellisMode, Trellis.PropertyNames.ManualLayout, Trellis.PropertyNames.ManualRowCount, Trellis.PropertyNames.ManualColumnCount)
				);

			var hasRenderTrigger = Trigger.NeverTrigger;
			var legendTrigger = Trigger.NeverTrigger;
			if (VisualContent != null)
			{
				hasRenderTrigger = VisualContent.GetRenderTrigger();
			}

			if (Legend != null)
			{
				var itemTriggers = new List<Trigger>();
				// Per-item triggers are built for the legend items present now. Items added later
				// are noticed through the Items collection trigger.
				foreach (LegendItem item in GetLegendItems(Legend))
				{
					itemTriggers.Add(Trigger.CreatePropertyTrigger(item, LegendItem.PropertyNames.Visible, LegendItem.PropertyNames.HasContent, LegendItem.PropertyNames.ShowTitle));
					var legendAxisItem = item as LegendAxisItem;
					if (legendAxisItem != null)
					{
						itemTriggers.Add(Trigger.CreatePropertyTrigger(legendAxisItem, LegendAxisItem.PropertyNames.ShowAxisSelector));
					}
				}
				// Combines the legend's visibility, its item collection and the per-item triggers
				// into one trigger.
				legendTrigger = Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(Legend, Legend.PropertyNames.Visible),
					Trigger.CreatePropertyTrigger(Legend.Items, Legend.LegendItemCollection.PropertyNames.Items),
					Trigger.CreateCompositeTrigger(itemTriggers.ToArray()));
				AddEventHandler(HandleUpdates, legendTrigger);
			}

			// Watches only ShowTitle and TitleExpression on the visual, the two values
			// CreateSettings sends.
			Trigger visualTrigger = VisualContent != null && VisualContent.Visual != null ? Trigger.CreatePropertyTrigger(VisualContent.Visual, Elteno.Dxp.Application.Visual.PropertyNames.ShowTitle,
				Elteno.Dxp.Application.Visual.PropertyNames.TitleExpression) : Trigger.NeverTrigger;

			// The subtree trigger fires when any Axis under the content changes its expression or
			// plot expression, so axis trays and coloring options stay current.
			AddEventHandler(HandleUpdates, visualTrigger, filteringsTrigger, legendTrigger, trellisModeTrigger, trigger,
				Trigger.CreateSubTreeTrigger(Content, typeof(Axis), Axis.PropertyNames.Expression, Axis.PropertyNames.PlotExpression), hasRenderTrigger);
		}

		/// <summary>
		/// Reads the coloring, rule and detail ids, the base64 category key, an HTML color and the
		/// empty flag. LegendWebView.SetColor then applies the color to the host's current
		/// colorings.
		/// </summary>
		private static void OnColor(string arguments, Visualization visualization)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var host = visualization.Context.GetService<IColoringHost>();
			if (host == null)
			{
				return;
			}
			jsonArgs.TryGetGuid("coloringid", out var coloringId);
			jsonArgs.TryGetGuid("ruleid", out var ruleId);
			jsonArgs.TryGetGuid("detailid", out var detailid);
			// The key is the base64 form GetJsonForColors wrote for each legend entry.
			var key = CategoryKey.FromBase64String(jsonArgs.GetString("key"));
			var color = System.Drawing.ColorTranslator.FromHtml(jsonArgs.GetString("color"));
			var isEmpty = jsonArgs.GetBool("isempty", false);
			LegendWebView.SetColor(host.GetColoringsAndKeys(), coloringId, ruleId, detailid, isEmpty, key, color);
		}

		/// <summary>
		/// Takes the first pair whose coloring id equals the identifier. The result is false when
		/// none matches.
		/// </summary>
		private static bool TryGetColoringForId(List<Pair<Coloring, RuleResultKey>> coloringsAndKeys, Guid identifier, out Coloring coloring)
		{
			var pair = coloringsAndKeys.FirstOrDefault(c => c.First.Id.Equals(identifier));
			coloring = pair?.First;
			return coloring != null;
		}

		private static void OnColorScheme(string arguments, Visualization visualization)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			// "schemeid" is cast straight to the preset enum, and the coloring id is passed on as
			// a string.
			ColorSchemeHandler.SetColorScheme(visualization,
				(ColorSchemeDefinition.PresetType)jsonArgs.GetInt("schemeid"),
				jsonArgs.GetString("coloringid"));
		}

		private static void OnTrellisLayer(string arguments, MapChart mapChart)
		{
			// The client sends back the layer hash code that CreateSettings used as the layer's
			// value. An unparsable or unmatched value leaves the trellis layer unchanged.
			if (int.TryParse(arguments, out var trellisLayerHashCode))
			{
				var newRef = mapChart.DataLayers.SingleOrDefault(dl => dl.GetHashCode() == trellisLayerHashCode);
				if (newRef != null)
				{
					mapChart.TrellisLayerReference = newRef;
				}
			}
		}

		private static void OnTrellisManualColumns(string arguments, TrellisVisualization trellisVisualization)
		{
			// Non-numeric text is ignored, and the parsed count is assigned without a range check
			// here.
			if (int.TryParse(arguments, out var trellisManualLayoutColumnCount))
			{
				trellisVisualization.Trellis.ManualColumnCount = trellisManualLayoutColumnCount;
			}
		}

		private static void OnTrellisManualRows(string arguments, TrellisVisualization trellisVisualization)
		{
			if (int.TryParse(arguments, out var trellisManualLayoutRowCount))
			{
				trellisVisualization.Trellis.ManualRowCount = trellisManualLayoutRowCount;
			}
		}

		private static void OnTrellisManual(string arguments, TrellisVisualization trellisVisualization)
		{
			if (bool.TryParse(arguments, out var trellisManualLayout))
			{
				trellisVisualization.Trellis.ManualLayout = trellisManualLayout;
			}
		}

		private static void OnTrellisMode(string arguments, TrellisVisualization trellisVisualization)
		{
			// Enum.TryParse accepts the name string that CreateSettings sent as "TrellisMode".
			// Unknown text is ignored.
			if (Enum.TryParse(arguments, out TrellisMode trellisMode))
			{
				trellisVisualization.Trellis.TrellisMode = trellisMode;
			}
		}

		private static void OnColorByMeasure(string arguments, Visualization visualization)
		{
			// The argument is the base64 value from GetJsonForColorBy. Choosing the cell-values
			// entry becomes CategoryKey.Empty, which GetJsonForColorBy reads back as the
			// cell-values option.
			var selection = CategoryKey.FromBase64String(arguments);
			if (CellValuesCategoryKey.Equals(selection))
			{
				selection = CategoryKey.Empty;
			}

			if (selection != null)
			{
				if (visualization is HeatMap heatmap)
				{
					((DocumentNode)visualization).Transactions.ExecuteTransaction(() =>
					{
						heatmap.ColorCategory = selection;
						var otherColorings = heatmap.Colorings.Where(c => !c.IsDefaultScheme).ToList();
						otherColorings.ForEach(c => heatmap.Colorings.Remove(c));
					});
					return;
				}

				if (visualization is CrossTablePlot crosstable)
				{
					((DocumentNode)visualization).Transactions.ExecuteTransaction(() =>
					{
						crosstable.ColorCategory = selection;
						var otherColorings = crosstable.Colorings.Where(c => !c.IsDefaultScheme).ToList();
						otherColorings.ForEach(c => crosstable.Colorings.Remove(c));
					});
				}
			}
		}

		/// <summary>
		/// Enum.Parse throws on a name that is not a series type. The indexed value is written only
		/// when it differs from the current one.
		/// </summary>
		private static void OnSeries(string arguments, Visualization visualization)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var key = CategoryKey.FromBase64String(jsonArgs.GetString("key"));
			var seriesType = (CombinationChartSeriesType)Enum.Parse(typeof(CombinationChartSeriesType), jsonArgs.GetString("seriestype"));
			var indexed = ((DocumentNode)visualization).Context.GetService<IndexedCombinationChartSeriesType>();

			if (key != null && indexed != null && indexed[key] != seriesType)
			{
				indexed[key] = seriesType;
			}
		}

		private static void OnLegendItemShowAxisSelector(string arguments, Legend legend)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var isChecked = jsonArgs.GetBool("isChecked", false);
			var checkBoxId = jsonArgs.GetInt("checkBoxId", 0);
			// checkBoxId is a position in the legend item list, in the same order as the
			// "LegendItem" array in CreateSettings. Items that are not axis items, or that have no
			// axis selector, are left alone.
			var item = GetLegendItems(legend).ToList()[checkBoxId] as LegendAxisItem;
			if (item != null)
			{
				if (item.HasAxisSelector || item.HasAdditionalAxisSelectors)
				{
					item.ShowAxisSelector = isChecked;
				}
			}
		}

		private static void OnDockItemsToLegendCheckbox(string arguments, Legend legend, Visualization visualization)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var isChecked = jsonArgs.GetBool("isChecked", false);
			var checkBoxId = jsonArgs.GetInt("checkBoxId", 0);
			var item = GetLegendItems(legend).ToList()[checkBoxId];
			if (item != null)
			{
				item.ShowSubItemsInHorizontalLegend = isChecked;
				// Logs the new orientation as horizontal or vertical, with the visual type name as
				// context.
				AnalysisApplication.LogAction(AnalysisAction.LegendOrientation, true, visualization.TypeId.Name, item.ShowSubItemsInHorizontalLegend ? "Horizontally" : "Vertically", "PropertiesDialog");
			}
		}

		private static void OnLegendItemShowTitle(string arguments, Legend legend)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var isChecked = jsonArgs.GetBool("isChecked", false);
			var checkBoxId = jsonArgs.GetInt("checkBoxId", 0);
			GetLegendItems(legend).ToList()[checkBoxId].ShowTitle = isChecked;
		}

		private static void OnLegendItem(string arguments, Legend legend)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var isChecked = jsonArgs.GetBool("isChecked", false);
			var checkBoxId = jsonArgs.GetInt("checkBoxId", 0);
			GetLegendItems(legend).ToList()[checkBoxId].Visible = isChecked;
		}

		private static void OnLegend(string arguments, Legend legend)
		{
			if (bool.TryParse(arguments, out var legendVisible))
			{
				legend.Visible = legendVisible;
			}
		}

		private static void OnLegendPosition(string arguments, Legend legend)
		{
			// Any value other than exactly "left" docks the legend on the right.
			legend.Dock = arguments.Equals("left", StringComparison.Ordinal) ? LegendDock.Left : LegendDock.Right;
		}

		private static void OnLegendMaxValuesPerLegendItem(string arguments, Legend legend)
		{
			if (int.TryParse(arguments, out var legendMaxValuesPerLegendItem))
			{
				// Logs the old and new values before assigning the new one. Non-numeric input is
				// ignored.
				AnalysisApplication.LogAction(AnalysisAction.ChangeMaxValuesPerLegendItem, true, legend.MaxValuesPerLegendItem.ToString(), legendMaxValuesPerLegendItem.ToString(), ((DocumentNode)legend).GetAncestor<Elteno.Dxp.Application.Visual>().TypeId.Name);
				legend.MaxValuesPerLegendItem = legendMaxValuesPerLegendItem;
			}
		}

		private static void OnMarkingLimits(Visualization visualization, string arguments)
		{

			// "text" is a marking name from the MarkingLimits list. Checking the box adds that
			// marking to the visualization's filterings, and unchecking removes it.
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var isChecked = jsonArgs.GetBool("isChecked", false);
			var text = jsonArgs.GetString("text", null);
			DataMarkingSelection limitingSelection;
			if (((DocumentNode)visualization).Context.GetService<DataManager>().Markings.TryGetValue(text, out limitingSelection))
			{
				if (isChecked)
				{
					visualization.Data.Filterings.Add(limitingSelection);
				}
				else
				{
					visualization.Data.Filterings.Remove(limitingSelection);
				}
			}
		}

		private static void OnMarkingCombinationMethod(Visualization visualization, string arguments)
		{
			if (Enum.TryParse(arguments, out DataSelectionCombinationMethod dataSelectionCombinationMethod))
			{
				visualization.Data.MarkingCombinationMethod = dataSelectionCombinationMethod;
			}
		}

		private static void OnLimitingMarkingsEmptyBehavior(Visualization visualization, string arguments)
		{
			if (Enum.TryParse(arguments, out LimitingMarkingsEmptyBehavior behavior))
			{
				visualization.Data.LimitingMarkingsEmptyBehavior = behavior;
			}
		}

		private static void OnLimitingMarkingsEmptyMessage(Visualization visualization, string arguments)
		{
			// The text is stored as sent, with no parsing.
			visualization.Data.LimitingMarkingsEmptyMessage = arguments;
		}

		/// <summary>
		/// checkBoxId indexes the subsets in the order CreateSettings wrote the "Subset" array.
		/// </summary>
		private static void OnSubset(string arguments, Visualization visualization)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var isChecked = jsonArgs.GetBool("isChecked", false);
			var checkBoxId = jsonArgs.GetInt("checkBoxId", 0);
			var plotVisualizationSubset = visualization.Data.Subsets[checkBoxId];
			visualization.HandleMultipleSelections(plotVisualizationSubset, isChecked);
		}

		private static void OnCompensateMissing(string arguments, Visualization visualization)
		{
			if (bool.TryParse(arguments, out var compensateMissing))
			{
				visualization.FillTimeSeriesGaps = compensateMissing;
			}
		}

		/// <summary>
		/// Yields a category key from the display name of each axis expression that has no data
		/// table or hierarchy names. These become the extra color-by choices.
		/// </summary>
		private static IEnumerable<CategoryKey> GetMeasuresFromAxes(IEnumerable<IDataAxis> axes)
		{
			foreach (var axis in axes)
			{
				foreach (var axisExpressionParsed in axis.PlotExpressionParsed.AxisExpressions.Where(axisExpressionParsed => axisExpressionParsed.DataTableAndAxisHierarchyNames.Count == 0))
				{
					yield return new CategoryKey(axisExpressionParsed.GetDisplayName(null, false));
				}
			}
		}

		/// <summary>
		/// Builds one group per coloring, holding its legend entries. It returns null when there is
		/// no coloring host or no list.
		/// </summary>
		private JsonBundle GetJsonForColors(Visualization visualization)
		{
			var indexed = ((DocumentNode)visualization).Context.GetService<IndexedCombinationChartSeriesType>();
			var host = ((DocumentNode)visualization).Context.GetService<IColoringHost>();
			if (host == null)
			{
				return null;
			}
			var coloringsAndKeys = host.GetColoringsAndKeys();
			if (coloringsAndKeys == null)
			{
				return null;
			}

			// itemCount runs across all colorings, while itemCounter resets for each coloring.
			var itemCount = 0;
			var parentItems = new List<JsonBundle>();
			var index = 0;
			foreach (var coloringAndKeys in coloringsAndKeys)
			{
				var itemCounter = 0;
				var truncated = false;
				var allLegendItems = new List<JsonBundle>();
				foreach (var colorLegendEntry in coloringAndKeys.First.GetLegendColors(coloringAndKeys.Second))
				{
					// Caps each coloring at 250 entries. Once more than 250 have been seen in
					// total, later colorings stop after 20. With 300 entries in each of two
					// colorings, the first keeps entries 0 to 249. The second keeps 0 to 19,
					// because at entry 20 itemCount is 270 and itemCounter is 21. Null entries
					// also count.
					if (itemCounter++ >= 250 || (itemCount++ > 250 && itemCounter > 20))
					{
						truncated = true;
						break;
					}
					var entry = colorLegendEntry;

					if (entry != null)
					{
						var singleItem = new JsonBundle
						{
							{"coloringid", coloringAndKeys.First.Id},
							{ "key", entry.Key != null ? entry.Key.ToBase64String() : string.Empty },
							{"color", ColorTranslator.ConvertToJavaScriptColor(entry.Color)},
							{"role", entry.IsEmptyItem ? "empty" : entry.IsOtherItem ? "other" : null},
							{"text", entry.Text},
							{"generation", ruleBuilderWebControl.Generation}
						};

						// Rule and detail ids are sent only when set. OnColor reads them back as
						// "ruleid" and "detailid".
						if (entry.RuleId != Guid.Empty)
						{
							singleItem["ruleid"] = entry.RuleId;
						}
						if (entry.DetailId != Guid.Empty)
						{
							singleItem["detailid"] = entry.DetailId;
						}

						// RuleIndex is one-based, with 0 meaning no rule. A zero-based "ruleIndex"
						// is sent only for rules that are neither categorical nor continuous, and
						// the edit, delete and move callbacks use it.
						if (entry.RuleIndex > 0)
						{
							var rule = coloringAndKeys.First[entry.RuleIndex - 1];
							if (!(rule is CategoricalColorRule || rule is ContinuousColorRule))
							{
								singleItem.Add("ruleIndex", entry.RuleIndex - 1);
							}
						}

						// When a series-type service exists, every entry is marked as a series and
						// gets an image path for its current type.
						if (indexed != null)
						{
							singleItem["series"] = true;
							singleItem["img"] = RenderSeriesItemUrl(indexed, entry.Key);
						}
						allLegendItems.Add(singleItem);
					}
				}
				// "index" is the group's position in the host's list, which AddColorRule uses.
				// Every group carries the rule builder generation.
				parentItems.Add(new JsonBundle
				{
					{"generation", ruleBuilderWebControl.Generation},
					{"index", index++},
					{"key", coloringAndKeys.Second.BaseKey.ToString()},
					{"items", allLegendItems},
					{"truncated", truncated}
				});
			}

			return new JsonBundle().Add("colorings", parentItems).
				Add("ShowAddColorRules", ShowAddColorRules).
				Add("EnableAddColorRules", EnableAddColorRules);
		}

		private static string RenderSeriesItemUrl(IndexedCombinationChartSeriesType indexedSeriesType, CategoryKey categoryKey)
		{
			// Returns an empty path when there is no service or no key, for example for an entry
			// with a null key.
			if (indexedSeriesType == null || categoryKey == null)
			{
				return string.Empty;
			}
			// The image file name is the series type's enum name, for example a type named Line
			// gives "Images/PropertiesPopout/Line.png".
			return "Images/PropertiesPopout/" + indexedSeriesType[categoryKey].ToString() + ".png";
		}

		/// <summary>
		/// Returns null unless the visualization is a heat map or a cross table. For those, the
		/// cell-values option comes first, then measure options from the two category axes, which
		/// are added only when the measure axis has exactly one expression.
		/// </summary>
		private static JsonBundle GetJsonForColorBy(Visualization visualization)
		{
			var allMeasures = new List<CategoryKey> { CellValuesCategoryKey };
			var selectedOption = CellValuesCategoryKey;
			if (visualization is HeatMap heatMap)
			{
				if (heatMap.MeasureAxis.AxisExpressionDisplayNameToDataType.Count == 1)
				{
					allMeasures.AddRange(GetMeasuresFromAxes(new IDataAxis[] { heatMap.YAxis, heatMap.XAxis }));
				}

				// The selected option stays as cell values while ColorCategory is empty.
				if (!heatMap.ColorCategory.IsEmpty)
				{
					selectedOption = heatMap.ColorCategory;
				}
			}
			else if (visualization is CrossTablePlot crossTablePlot)
			{
				if (crossTablePlot.MeasureAxis.AxisExpressionDisplayNameToDataType.Count == 1)
				{
					allMeasures.AddRange(GetMeasuresFromAxes(new IDataAxis[] { crossTablePlot.RowAxis, crossTablePlot.ColumnAxis }));
				}

				if (!crossTablePlot.ColorCategory.IsEmpty)
				{
					selectedOption = crossTablePlot.ColorCategory;
				}
			}
			else
			{
				return null;
			}

			var json = new JsonBundle();
			var items = new List<JsonBundle>();
			json["items"] = items;
			foreach (var str in allMeasures)
			{
				// Every option is sent unchecked. The current choice is reported only through the
				// "text" field.
				items.Add(new JsonBundle
				{
					{"text", str.LastPart},
					{"value", str.ToBase64String()},
					{"enabled", true},
					{"checked", false}
				});
			}
			json["text"] = selectedOption.LastPart;
			return json;
		}

		/// <summary>
		/// The coloring is found by type: first an IConditionalColorAxis with a color axis, then an
		/// IColorAxis, then the default scheme of a heat map or cross table. With no coloring the
		/// bundle has an empty item list and no "text".
		/// </summary>
		private static JsonBundle GetJsonForEvaluteColorRuleBy(Visualization visualization)
		{
			var json = new JsonBundle();
			var items = new List<JsonBundle>();
			json["items"] = items;
			Coloring coloring = null;
			if (visualization is IConditionalColorAxis conditionalColorAxis)
			{
				if (conditionalColorAxis.HasColorAxis)
				{
					coloring = conditionalColorAxis.ColorAxis.Coloring;
				}
			} else if (visualization is IColorAxis colorAxis)
			{
				coloring = colorAxis.ColorAxis.Coloring;
			}
			else if (visualization is HeatMap heatMap)
			{
				coloring = heatMap.Colorings.FirstOrDefault(c => c.IsDefaultScheme);
			}
			else if (visualization is CrossTablePlot crossTable)
			{
				coloring = crossTable.Colorings.FirstOrDefault(c => c.IsDefaultScheme);
			}
			if (coloring != null)
			{
				var evaluateColorByOptions = new ColoringAdapter(coloring).GetEvaluateColorByOption();
				// Stays as the not-applicable text when no option is marked selected.
				var selectedText = WebControlResources.PropertiesPopout_NotApplicable;
				foreach (var option in evaluateColorByOptions)
				{
					// "value" is a two-character code, per column then per trellis. For example,
					// per column with no per trellis gives "10". OnEvaluateColorRuleBy reads it
					// back one character at a time.
					items.Add(new JsonBundle { { "text", option.DisplayText }, { "perTrellis", option.PerTrellis }, { "value", (option.PerColumn ? "1" : "0") + (option.PerTrellis ? "1" : "0") }, { "selected", option.Selected }, { "enabled", true }, });
					if (option.Selected)
					{
						selectedText = option.DisplayText;
					}
				}
				json["text"] = selectedText;
			}
			return json;
		}

		private static IEnumerable<LegendItem> GetLegendItems(Legend legend)
		{
			return legend.Items;
		}

		/// <summary>
		/// Removes and disposes the old trays, then creates an upper and lower tray for each
		/// wrapper currently available. It runs again whenever an axis expression changes.
		/// </summary>
		private void RebuildErrorBarsControls()
		{
			foreach (var control in errorBarsControls)
			{
				RemoveControl(control);
				control.Dispose();
			}
			errorBarsControls.Clear();

			foreach (var wrapper in GetErrorBarsWrappers())
			{
				errorBarsControls.Add(new AxisTrayWebViewControl(wrapper, true));
				errorBarsControls.Add(new AxisTrayWebViewControl(wrapper, false));
			}

			foreach (var control in errorBarsControls)
			{
				AddControl(control);
			}
		}

		private void OnIncludeInAxisRange(string arguments)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var isChecked = jsonArgs.GetBool("isChecked", false);
			var checkBoxId = jsonArgs.GetInt("checkBoxId", 0);
			// The index refers to the wrapper order of GetErrorBarsWrappers at the time of the
			// call.
			GetErrorBarsWrappers().ToList()[checkBoxId].ErrorBars.IncludeInAxisRange = isChecked;
		}

		private void OnEvaluateColorRuleBy(string arguments, Visualization visualization)
		{
			// The argument must hold at least two characters in the "value" format of
			// GetJsonForEvaluteColorRuleBy. For example, "01" means not per column but per
			// trellis.
			var perColumn = arguments[0]=='1';
			var perTrellis = arguments[1]=='1';

			Coloring coloring=null;
			ColoringCollection coloringCollection = null;
			// The coloring is chosen in the same type order as GetJsonForEvaluteColorRuleBy, so
			// the value that was shown is the one that changes.
			if (visualization is IConditionalColorAxis conditionalColorAxis)
			{
				if (conditionalColorAxis.HasColorAxis)
				{
					coloring = conditionalColorAxis.ColorAxis.Coloring;
				}
			}else if (visualization is IColorAxis colorAxis)
			{
				coloring = colorAxis.ColorAxis.Coloring;
			}
			else if (visualization is HeatMap heatMap)
			{
				coloringCollection = heatMap.Colorings;
				coloring = coloringCollection.FirstOrDefault(c => c.IsDefaultScheme);

			}else if (visualization is CrossTablePlot crossTable)
			{
				coloringCollection = crossTable.Colorings;
				coloring = coloringCollection.FirstOrDefault(c => c.IsDefaultScheme);
			}
			if (coloring != null)
			{
				// Both flags are set and, for heat maps and cross tables, every non-default
				// coloring is removed, all in one transaction.
				Content.Transactions.ExecuteTransaction(() =>
				{
					coloring.EvaluatePerColumn = perColumn;
					coloring.EvaluatePerTrellis = perTrellis;
					if (coloringCollection != null)
					{
						var otherColorings = coloringCollection.Where(c => !c.IsDefaultScheme).ToList();
						otherColorings.ForEach(c => coloringCollection.Remove(c));
					}
				});
			}
		}

		private void OnShowEndCaps(string arguments)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var isChecked = jsonArgs.GetBool("isChecked", false);
			var checkBoxId = jsonArgs.GetInt("checkBoxId", 0);
			GetErrorBarsWrappers().ToList()[checkBoxId].ErrorBars.ShowEndCaps = isChecked;
		}

		private void OnErrorBarColor(string arguments)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var color = jsonArgs.GetString("color", null);
			var colorFieldId = jsonArgs.GetInt("colorFieldId", 0);
			// The color is parsed from HTML color text, and colorFieldId indexes the current
			// wrapper list.
			GetErrorBarsWrappers().ToList()[colorFieldId].ErrorBars.FixedColor = System.Drawing.ColorTranslator.FromHtml(color);
		}

		private void OnErrorBarUseMarkerColor(string arguments)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var radioButtonValue = jsonArgs.GetString("radioButtonValue", null);
			var radioButtonId = jsonArgs.GetInt("radioButtonId", 0);
			// Any value other than "UseMarkerColor" switches to the custom fixed color.
			GetErrorBarsWrappers().ToList()[radioButtonId].ErrorBars.UseMarkerColor = radioButtonValue == "UseMarkerColor";
		}

		private void OnErrorBar(string arguments)
		{
			var jsonArgs = JsonBundle.Deserialize(arguments);
			var isChecked = jsonArgs.GetBool("isChecked", false);
			var checkBoxId = jsonArgs.GetInt("checkBoxId", 0);
			var axisWrappers = GetErrorBarsWrappers().ToList();
			// Turns on or off the error bars for the category of the wrapper at that index.
			axisWrappers[checkBoxId].ErrorBars.IndexedEnabled[axisWrappers[checkBoxId].Category] = isChecked;
		}

		private void OnChangeDataTable(string arguments)
		{

			// The argument is a table name. The switch happens only when the most recent handler
			// from CreateSettings allows changing the table and knows that name.
			if (dataTableChangeHandler != null && dataTableChangeHandler.IsChangeSelectorAvailable && dataTableChangeHandler.Tables.TryGetValue(arguments, out var table))
			{
				dataTableChangeHandler.ChangeDataTable(table);
			}
		}

		private void OnChangeMarking(Visualization visualization, string arguments)
		{

			// A known marking name sets the marking reference. The resource "None" text clears it,
			// and any other text is ignored.
			if (content.Context.GetService<DataManager>().Markings.TryGetValue(arguments, out var selection))
			{
				visualization.Data.MarkingReference = selection;
			}
			else if (arguments.Equals(WebControlResources.DataTableTray_None, StringComparison.Ordinal))
			{
				visualization.Data.MarkingReference = null;
			}
		}

		/// <summary>
		/// Builds the full settings bundle. Sections for content features that are missing are left
		/// out, and CreateSettingsCore runs at the end so derived classes can add or override keys.
		/// </summary>
		internal override void CreateSettings(JsonBundle bundle)
		{
			bundle["controlId"] = Id;
			bundle["TypeId"] = TypeIdName;

			var visualContent = VisualContent;

			if (visualContent != null)
			{
				// Replaces the TypeId set just above with the same name taken directly from the
				// visual content.
				bundle["TypeId"] = visualContent.TypeId.Name;

				if (visualContent.Visual != null)
				{
					bundle["TitleExpression"] = visualContent.Visual.TitleExpression;
					bundle["ShowTitleBar"] = visualContent.Visual.ShowTitle;
				}

				if (visualContent is Visualization visualization)
				{
					foreach (var item in formattingNodes)
					{
						// Each formatting node writes its own settings under its registration
						// name, which is also its callback identifier.
						item.Value.CreateSettings(bundle, item.Key);
					}

					bundle["ShowDescription"] = visualization.ShowDescription;
					bundle["DescriptionExpression"] = visualization.DescriptionExpression;

					// A new handler is built each time settings are built; its trigger is registered once.
					var isFirstDataTableChangeHandler = dataTableChangeHandler == null;
					// The new handler replaces the old one, so OnChangeDataTable works with the
					// tables listed in the latest settings.
					dataTableChangeHandler = new DataTableChangeHandler(visualization);
					if (isFirstDataTableChangeHandler)
					{
						AddEventHandler(HandleUpdates, dataTableChangeHandler.GetTrigger());
					}
					var json=new JsonBundle();
					var tableName = dataTableChangeHandler.CurrentTableName;
					json["items"] = LegendDataTableItemPart.GetTableItems(
						dataTableChangeHandler,
						tableName, IsInAuthorMode);

					json["fxEnabled"] = FeatureToggles.InteractiveDataFunctionTuning;
					// Shows the resource "None" text when the visualization has no current table
					// name.
					json["text"] = !string.IsNullOrEmpty(tableName)
						? tableName
						: WebControlResources.DataTableTray_None;
					json["canChange"] = dataTableChangeHandler.IsChangeSelectorAvailable;
					bundle["PropertiesDataTable"] = json;

					bundle["PropertiesMarking"] = LegendMarkingItemPart.CreateSettings(visualization, true, null);

					var currentMarkings = visualization.Data.Filterings.Markings.ToList();
					var markings = visualization.Context.GetService<DataManager>();
					// Add other markers

					var other = new List<JsonBundle>();

					foreach (var marking in markings.Markings)
					{
						var limit = new JsonBundle();
						limit["Text"] = marking.Name;
						// A marking is checked when the visualization already uses it as a
						// filtering. The names sent here are the ones OnMarkingLimits looks up.
						limit["Checked"] = currentMarkings.Contains(marking);

						limit["Color"] = ColorTranslator.ConvertToJavaScriptColor(marking.Color);
						// The border is the marking color with each channel scaled to three
						// quarters using integer division. For example, RGB (200, 100, 10) gives
						// (150, 75, 7).
						limit["Bordercolor"] = ColorTranslator.ConvertToJavaScriptColor(System.Drawing.Color.FromArgb(marking.Color.R * 3 / 4, marking.Color.G * 3 / 4, marking.Color.B * 3 / 4));

						other.Add(limit);
					}

					bundle["MarkingLimits"] = other.ToArray();
					bundle["MarkingCombinationMethod"] = visualization.Data.MarkingCombinationMethod.ToString();
					bundle["LimitingMarkingsEmptyBehavior"] = visualization.Data.LimitingMarkingsEmptyBehavior.ToString();
					bundle["LimitingMarkingsEmptyMessage"] = visualization.Data.LimitingMarkingsEmptyMessage;
					if (visualization.SupportsFillTimeSeriesGaps)
					{
						bundle["CompensateMissing"] = visualization.FillTimeSeriesGaps;
						// TimeSeries is true only when filling gaps will be attempted and the data
						// table reference exists and is not external.
						bundle["TimeSeries"] = PlotDataModel.WillAttemptToFillTimeSeriesGaps(visualization.DataConfiguration) && visualization.Data.DataTableReference != null && !visualization.Data.DataTableReference.IsExternal;
					}

					var renderInfo = new List<JsonBundle>();
					// Subsets are listed in collection order, and OnSubset uses that order for its
					// checkbox index.
					foreach (var subset in visualization.Data.Subsets)
					{
						var element = new JsonBundle();
						element["Text"] = subset.DisplayName;
						element["Checked"] = subset.Enabled;
						renderInfo.Add(element);
					}

					bundle["Subset"] = renderInfo.ToArray();

					if (visualization is TrellisVisualization)
					{
						var trellisVisualization = visualization as TrellisVisualization;
						bundle["TrellisMode"] = trellisVisualization.Trellis.TrellisMode.ToString();
						bundle["TrellisManual"] = trellisVisualization.Trellis.ManualLayout;
						bundle["TrellisManualRows"] = trellisVisualization.Trellis.ManualRowCount;
						bundle["TrellisManualColumns"] = trellisVisualization.Trellis.ManualColumnCount;
						if (trellisVisualization is MapChart mapChart)
						{
							var layers = new List<JsonBundle>();
							var currentLayer = mapChart.TrellisLayerReference;
							var layerLabel = string.Empty;
							// Layers are listed in reverse order, each with its hash code as the
							// value OnTrellisLayer matches on.
							foreach (var layer in mapChart.DataLayers.Reverse())
							{
								var item = new JsonBundle();
								item["text"] = layer.Title;
								item["value"] = layer.GetHashCode();
								item["enabled"] = true;
								if (layer == currentLayer)
								{
									item["checked"] = true;
									layerLabel = layer.Title;
								}
								else
								{
									item["checked"] = false;
								}
								layers.Add(item);
							}

							var trellisLayers = new JsonBundle();
							trellisLayers["items"] = layers;
							if (layers.Count > 0)
							{
								// When no layer matches the current reference, the label falls
								// back to the first layer listed.
								trellisLayers["text"] = !string.IsNullOrEmpty(layerLabel) ? layerLabel : layers.First()["text"];
							}
							else
							{
								trellisLayers["text"] = string.Empty;
							}

							bundle["TrellisLayers"] = trellisLayers;
						}
					}

					bundle["EvaluateColorRuleBy"] = GetJsonForEvaluteColorRuleBy(visualization);

					bundle["ColorByMeasure"] = GetJsonForColorBy(visualization);
					bundle["ColorSchemes"] = ColorSchemeHandler.GetColorSchemesBundle(visualization);

					// Legend colors are gathered while evaluation of data views on the application
					// thread is suppressed, for the duration of this scope.
					using (new DataViewEvaluationOnApplicationThreadSuppression())
					{
						bundle["Colors"] = GetJsonForColors(visualization);
					}

					bundle["EnableMultipleColorScales"] = EnableMultipleColorScales;
				}

				if (errorBarsHandler != null)
				{
					var errorbars = new List<JsonBundle>();
					// Written only after ErrorBars has set up a handler. Each element carries the
					// settings of its upper and lower tray controls.
					AddErrorBars(errorbars);
					bundle["ErrorBar"] = errorbars.ToArray();
				}

				var count = 0;
				foreach (var ctrl in additionalControls)
				{
					// The counter pairs each control with the identifier at the same position in
					// additionalControlsIdentifier.
					bundle[additionalControlsIdentifier[count++]] = ctrl.CreateSettings();
				}
			}

			if (Legend != null)
			{
				bundle["Legend"] = Legend.Visible;
				bundle["LegendPosition"] = Legend.Dock == LegendDock.Left ? "left" : "right";
				bundle["LegendMaxValuesPerLegendItem"] = Legend.MaxValuesPerLegendItem;
				// Sends the input bounds for the maximum number of values per legend item, from 1
				// to 250.
				bundle["LegendMaxValuesPerLegendItemMinValue"] = 1;
				bundle["LegendMaxValuesPerLegendItemMaxValue"] = 250;
				var list = new List<JsonBundle>();

				foreach (LegendItem v in GetLegendItems(Legend))
				{
					var element = new JsonBundle();
					// Access-key markers are removed from the title before it is shown as checkbox
					// text.
					element["Text"] = v.Title.StripAccessKeys();
					element["Checked"] = v.Visible;
					var element2 = new JsonBundle();
					// Text, filterings and fitting-model items get no show-title option. An axis
					// item gets an axis-selector option only when it has a selector or additional
					// selectors.
					if (!(v is LegendTextItem) && !(v is LegendFilteringsItem) && !(v is LegendFittingModelCollectionItem))
					{
						element2["LegendItemShowTitle"] = v.ShowTitle;
						if (v is LegendAxisItem legendAxisItem)
						{
							if (legendAxisItem.HasAxisSelector || legendAxisItem.HasAdditionalAxisSelectors)
							{
								element2["LegendItemShowAxisSelector"] = legendAxisItem.ShowAxisSelector;
							}
						}
					}
					// The horizontal-docking option appears only for items that can be horizontal,
					// and OnDockItemsToLegendCheckbox sets it.
					if (v.CanBeHorizontal)
					{
						element2["DockItemsToLegendCheckbox"] = v.ShowSubItemsInHorizontalLegend;
					}
					element["Data"] = element2;
					list.Add(element);
				}
				bundle["LegendItem"] = list.ToArray();
			}
			CreateSettingsCore(bundle);
		}

		/// <summary>
		/// Override in derived classes to allow specific properties other than the general ones. </summary>
		/// <param name="bundle">The bundle</param>
		protected abstract void CreateSettingsCore(JsonBundle bundle);
	}
}
