/*
 * Provides the abstract base for trellised two-dimensional plots. It owns a Trellis settings
 * object, persists it together with the default font, and drives layout, rendering, picking,
 * marking, zooming and highlighting through a Plot2dViewContext. Most view-context entry points
 * lock the context's SyncRoot, scope the default font onto the RenderContext, and pass one of the
 * OnXxxPanel virtual hooks to the context's Plot2dLayout. That PlotLayout is created by
 * InitViewContext, which within this class is only called from Layout, so Layout has to run on a
 * context before Render, Pick, MarkArea or the zoom methods use it. Layered subclasses redirect
 * data-model and trellis lookups to their trellis or interactive layer.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Linq;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.TrellisBy;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Base class for advanced visualizations supporting trellising, i.e. scatter plots, line charts, and box and whisker plots.
	/// </summary>
	[Serializable()]
	[PersistenceVersion(17, 0)]
	[ApiVersion("2.0")]
	public abstract class TrellisVisualization : Visualization
	{
		/// <summary>
		/// Created in the constructor or restored on deserialization as a read-only property, and
		/// never reassigned afterwards, so the Trellis property returns the same instance for the
		/// life of the visualization.
		/// </summary>
		private readonly Trellis trellis;

		/// <summary>
		/// Provides names of properties directly accessible on instances of the TrellisVisualization class in the object model.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : Visualization.PropertyNames
		{
			/// <summary>
			/// Provides the name of the DefaultFont property
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName DefaultFont = new FontPropertyName("DefaultFont", FontCategory.OtherLabels);

			/// <summary>
			/// Protected constructor.
			/// </summary>
			protected PropertyNames() { }
		}

		/// <summary>
		/// Holds the persistence name of the Trellis property outside the public PropertyNames
		/// class. The constructor, the deserialization constructor and GetObjectData must all use
		/// this same name.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }
			internal static readonly PropertyName Trellis = CreatePropertyName("Trellis");
		}

		[Internal.Protected]
		internal TrellisVisualization()
		{
			// Registers the Trellis as a read-only child property and stores it in the field
			// through the out parameter, so the document node and the field refer to the same
			// object.
			CreateReadOnlyProperty(PrivatePropertyNames.Trellis, new Trellis(), out trellis);
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected TrellisVisualization(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads the property names that GetObjectData writes, restoring the Trellis and the
			// default font after the base class state.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Trellis, out trellis);
			DeserializeProperty(info, context, (FontPropertyName)PropertyNames.DefaultFont);
		}

		internal abstract IZoomable[] GetAxesForZoom();

		/// <summary>
		/// Supplies the detail settings used by GetTooltipRendererSettings, GeneratePlotDetailsCore
		/// and GetService.
		/// </summary>
		internal abstract Details GetDetails();

		/// <summary>
		/// Called from Render just before panel content is drawn, and only when includePanels is
		/// true.
		/// </summary>
		internal abstract void LogRendering();

		/// <summary>
		/// The default font used in this visualization.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use DefaultFontMetadata instead.")]
		public Font DefaultFont
		{
			// Both accessors convert through DefaultFontInternal, so they read and write the same
			// stored DefaultFont property as DefaultFontMetadata.
			[ApiVersion("2.0")]
			get { return DefaultFontInternal.ConvertToSystemDrawing(); }
			[ApiVersion("2.0")]
			set { DefaultFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// The default font used in this visualization.
		/// </summary>
		/// <since>12.5</since>
		public FontMetadata DefaultFontMetadata
		{
			// Reads the DefaultFont property through GetFontInfo in the VisualContent containment
			// model and converts the result to the public metadata form.
			[ApiVersion("12.5.0")]
			get { return this.GetFontInfo(PropertyNames.DefaultFont, ContainmentModel.VisualContent).ToMetadata(); }
			[ApiVersion("12.5.0")]
			set 
			{
				// A null value is rejected before conversion, so the font cannot be cleared
				// through this setter.
				Robustness.ValidateArgumentNotNull("value", value);
				this.SetFont(PropertyNames.DefaultFont, value.ToFontInfo());
			}
		}

		internal SfFont DefaultFontInternal
		{
			// Goes round-trip through DefaultFontMetadata, so the internal font and the public
			// properties never disagree; Layout, Render, Pick, MarkArea and the zoom methods scope
			// this font onto their RenderContext.
			get { return DefaultFontMetadata.ToFontInfo().ToCachedFont(); }
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				DefaultFontMetadata = new FontInfo(value).ToMetadata();
			}
		}

		/// <summary>
		/// Gets the <see cref="Trellis"/> object that contains all settings for trellising for the visualization.<br />
		/// To switch between producing standard visualizations or trellised visualizations, use <see cref="Trellis.IsTrellising" />.
		/// By default the visualization will not trellis. For how to trellis, see <see cref="Trellis.TrellisMode" />.
		/// </summary>
		public Trellis Trellis
		{
			[ApiVersion("2.0")]
			get { return trellis; }
		}

		/// <summary>
		/// These base defaults report no zoom support, no alternative marking and no preference for
		/// hardware rendering; subclasses override them as needed.
		/// </summary>
		internal virtual bool CanZoom
		{
			get { return false; }
		}

		internal virtual bool HasAlternativeMarking
		{
			get { return false; }
		}

		internal virtual bool PreferHardwareRendering
		{
			get { return false; }
		}

		/// <summary>
		/// Forwards an activation at the point to the layout, which reaches subclasses through
		/// OnActivatePanel. The lock serializes this with layout and rendering on the same view
		/// context.
		/// </summary>
		internal void Activate(Plot2dViewContext viewContext, RenderContext ctx, PointF point)
		{
			lock (viewContext.SyncRoot)
			{
				using (Timing.BeginBlock("TrellisVisualization.Activate"))
				using (ctx.UseFont(DefaultFontInternal))
				{
					viewContext.PlotLayout.Activate(ctx, point, OnActivatePanel);
				}
			}
		}

		/// <summary>
		/// Adds plot messages associated with any configuration issues in the visualization.
		/// </summary>
		/// <param name="messages">The plot messages to be added.</param>
		[Internal.Protected]
		internal override void GeneratePlotMessagesCore(IList<PlotMessage> messages)
		{
			base.GeneratePlotMessagesCore(messages);

			// Only plots implementing IXyPlot are checked here. Dual Y scales combined with a
			// continuous color axis are reported as an error message, not thrown as an exception.
			IXyPlot xyPlot = this as IXyPlot;
			if (xyPlot != null && xyPlot.YAxis.IsDualScalesEnabled &&
				xyPlot.ColorAxis.AxisMode == AxisMode.Continuous)
			{
				messages.Add(PlotMessage.Error(Resources.VisualizationConfigurationError_DualScalesAndContinuousColoring));
			}
		}

		internal override void ClearDataReferencesCore()
		{
			base.ClearDataReferencesCore();
			// The trellis axes hold their own data references, so they are cleared in addition to
			// the base visualization's references.
			this.Trellis.ClearDataReferences();
		}

		internal override void GetDefaultLegendItems(IList<LegendItem> items)
		{
			base.GetDefaultLegendItems(items);
			// The trellis contributes a single legend item, added after the base items.
			items.Add(this.Trellis.LegendItem);
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);
			// A feature map over the panels is requested only while trellising.
			// ConfigureRuleDefinitions adds a column named with a Feature_ prefix on this same map
			// name, so the two names must stay in step.
			if (this.Trellis.IsTrellising)
			{
				var columnReferences = new List<string> { "Panels" };
				var definition = new FeatureMapDefinition("TRELLIS_FEATURE_MAP", columnReferences);
				conf.AddFeatureMapDefinition(definition);
			}
		}

		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);
			// Plot data is rebuilt when the trellis mode changes, or when the data configuration
			// of any Axis under the Trellis changes.
			triggers.Add(Trigger.CreatePropertyTrigger(this.Trellis,
				Trellis.PropertyNames.TrellisMode));
			triggers.Add(Trigger.CreateSubTreeTrigger(
				this.Trellis, typeof(Axis), Axis.PropertyNames.DataConfiguration));
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);
			// Uses the same triggers as ConfigurePlotDataTriggers, so rule definitions are
			// recomputed whenever the trellis data would be.
			triggers.Add(Trigger.CreatePropertyTrigger(this.Trellis,
				Trellis.PropertyNames.TrellisMode));
			triggers.Add(Trigger.CreateSubTreeTrigger(
				this.Trellis, typeof(Axis), Axis.PropertyNames.DataConfiguration));
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			// While trellising, an integer column for the trellis feature map is registered in the
			// type-check context. This happens before the base class builds rule definitions, so
			// rule expressions that refer to it type-check.
			if (trellis.IsTrellising)
			{
				ImmutableListBuilder<ColumnOrigin> origins = new ImmutableListBuilder<ColumnOrigin>();

				// Collects the column origin of every axis expression. An axis whose type-checked
				// expression cannot be obtained adds nothing.
				Action<Axis> addOrigins = axis =>
				{
					PlotExpressionTypeChecked expression;
					if (axis.PlotExpressionTypeChecked.TryGetExpression(out expression))
					{
						foreach (var typeCheckedAxisExpression in expression.AxisExpressions)
						{
							origins.Add(typeCheckedAxisExpression.TypecheckedSyntaxTree.ColumnOrigin);
						}
					}
				};

				// Only the axes of the active mode contribute origins: the panel axis in panels
				// mode, otherwise the row, column and page axes.
				if (trellis.TrellisMode == TrellisMode.Panels)
				{
					addOrigins(trellis.PanelAxis);
				}
				else
				{
					addOrigins(trellis.RowAxis);
					addOrigins(trellis.ColumnAxis);
					addOrigins(trellis.PageAxis);
				}

				var featureMapColumnName = new QualifiedName("Feature_TRELLIS_FEATURE_MAP", configurationBuilder.DataConfiguration.ViewName);
				// The column's origin is an indirect trellis calculation over the collected
				// origins, which ties it back to the columns that define the panels.
				configurationBuilder.TypeCheckContext.AddAdditionalFakeColumn(featureMapColumnName, DataType.Integer.DefaultProperties,
					ColumnOrigin.Indirect(OriginCalculationType.TrellisColumn, origins.Build()));
			}
			// Runs after the extra column is added, and also when not trellising.
			base.ConfigureRuleDefinitions(configurationBuilder);
		}

		[Internal.DoNotUseOutsideAssembly]
		internal Plot2dLayerManager CreateLayerManager(VisualizationIssueCollection issues)
		{
			// Only visualizations implementing IFittingModelHost have fitting-model layers; any
			// other visualization gets no layer manager.
			var fittingModelHost = this as IFittingModelHost;
			if (fittingModelHost == null)
				return null;

			var layers = new List<IPlot2dLayer>();
			foreach (var fittingModel in fittingModelHost.FittingModels)
			{
				// Disabled models are skipped silently. An enabled model that does not support the
				// current configuration is reported as a notification, but only when it gives a
				// non-empty reason.
				if (fittingModel.Enabled)
				{
					string problem;
					if (fittingModel.SupportsVisualConfiguration(this, out problem))
					{
						// Within each model, visible curves are added before visible points, so
						// layer order follows model order, then curves, then points.
						foreach (var curve in fittingModel.Curves)
						{
							if (curve.Visible)
								layers.Add(curve);
						}
						foreach (var point in fittingModel.Points)
						{
							if (point.Visible)
								layers.Add(point);
						}
					}
					else if (!string.IsNullOrEmpty(problem))
					{
						issues.Report(Localization.FormatInvariant(Resources.VisualizationConfiguration, TypeId.DisplayName), problem, SeverityRank.Notification, fittingModel.GetModelCurveDisplayName());
					}
				}
			}
			// Returns null instead of an empty manager, so callers must treat null as meaning no
			// fitting layers.
			if (layers.Count == 0)
				return null;

			var layerManager = new Plot2dLayerManager();
			layerManager.AddNewLayerProvider(layers);
			return layerManager;
		}

		internal virtual Trigger CreateTooltipTrigger()
		{
			// Tooltips refresh when, anywhere under this visualization, a detail item's value
			// renderer changes, the detail item list changes, or a virtual value renderer's column
			// producer or renderer changes.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(this, typeof(ExpressionDetailItem), ExpressionDetailItem.PropertyNames.ValueRenderer),
				Trigger.CreateSubTreeTrigger(this, typeof(DetailItemCollection), DetailItemCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(this, typeof(VirtualValueRendererSettings), VirtualValueRendererSettings.PropertyNames.VirtualColumnProducer, VirtualValueRendererSettings.PropertyNames.ValueRenderer)
				);
		}

		internal virtual IEnumerable<ValueRendererSettings> GetTooltipRendererSettings()
		{
			return this.GetDetails().Items.ListRendererSettings();
		}

		internal void DoZoom(Plot2dViewContext viewContext, ZoomState zoomState)
		{
			// A null state does nothing. A state with its own Apply delegate runs that delegate
			// directly, without the lock or a transaction. Otherwise OnDoZoom runs inside a single
			// transaction under the view context lock.
			if (zoomState != null)
			{
				if (zoomState.Apply != null)
				{
					zoomState.Apply();
				}
				else
				{
					lock (viewContext.SyncRoot)
					{
						Transactions.ExecuteTransaction(() =>
						{
							using (Timing.BeginBlock("TrellisVisualization.DoZoom"))
							{
								OnDoZoom(viewContext, zoomState);
							}
						});
					}
				}
			}
		}

		/// <summary>
		/// Draws one page into layoutRectangle. Axis sizes are measured first to size the legend,
		/// and the description and legend take their rectangles out of layoutRectangle. The
		/// remainder is laid out and rendered, and the legend and description are drawn afterwards.
		/// </summary>
		internal void DrawVisualization(SfGraphics graphics, RectangleF layoutRectangle, int pageNumber, RenderPurpose renderPurpose)
		{
			// maximum panel size
			var availableLeft = GetPanelPreferredSize(graphics, layoutRectangle, Alignment.Left).Width;
			var availableBottom = GetPanelPreferredSize(graphics, layoutRectangle, Alignment.Bottom).Height;
			var availableTop = GetPanelPreferredSize(graphics, layoutRectangle, Alignment.Top).Height;
			var availableRight = GetPanelPreferredSize(graphics, layoutRectangle, Alignment.Right).Width;

			// LayoutDescription and LayoutLegend both shrink layoutRectangle by ref, so this order
			// decides which one claims space first; the plot receives what is left.
			RectangleF descriptionRect = LayoutDescription(ref layoutRectangle, graphics);

			RectangleF legendRect = LayoutLegend(ref layoutRectangle, availableLeft, availableRight, availableBottom, availableTop);

			StyleSheet customStyleSheet = Context.GetService<StyleManager>().StyleSheet;
			Box box = Box.CreatePath(ContainmentModel.VisualContent, customStyleSheet);
			box.Lock();

			// following using-block is in order that the ViewContext is disposed asap, since it can introduce cycles
			using (var viewContextHandle = DisposeHandle<VisualViewContext>.Create(CreatePlot2dViewContext(box)))
			{
				// Without a RenderManager service the plot itself is not drawn, although the
				// legend and description still are.
				var renderManager = Context.GetService<RenderManager>();
				if (renderManager != null)
				{
					using (var renderContext = renderManager.CreateContext(graphics, layoutRectangle, renderPurpose))
					{
						Layout((Plot2dViewContext)viewContextHandle.Value, renderContext, layoutRectangle, pageNumber);
						Render((Plot2dViewContext)viewContextHandle.Value, renderContext);
					}
				}

				// Empty rectangles returned by the layout steps skip the matching drawing.
				if (!legendRect.IsEmpty)
				{
					Legend.Render(graphics, viewContextHandle, legendRect, renderPurpose);
				}

				if (!descriptionRect.IsEmpty)
				{
					DrawDescription(graphics, descriptionRect);
				}
			}
		}

		internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
		{
			// Draws the trellis page that is active at runtime.
			DrawVisualization(graphics, layoutRectangle, Trellis.ActivePageIndexRuntime, renderPurpose);
		}

		internal override IEnumerable<string> EnumerateClassesCore()
		{
			// The trellis class name is yielded before the base class names. The iterator is lazy,
			// so nothing runs until it is enumerated.
			yield return "trellis-visualization";
			foreach (var className in base.EnumerateClassesCore())
			{
				yield return className;
			}
		}

		internal double EstimateComplexity()
		{
			using (Timing.BeginBlock("TrellisVisualization.EstimateComplexity"))
			{

				// Complexity is the total row count of the outer and inner views across all
				// layers. For example, two layers with 1000 and 500 view rows plus one inner view
				// of 200 rows give 1700. Views that are null add nothing.
				int complexity = 0;
				foreach (var plotDataModel in GetAllLayersPlotDataModels())
				{
					if (plotDataModel.View != null)
						complexity += plotDataModel.View.GetRowCount();
					if (plotDataModel.InnerView != null)
						complexity += plotDataModel.InnerView.GetRowCount();
				}

				return complexity;
			}
		}

		internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
		{
			// Details are produced only for marked rows of the interactive layer's view; with no
			// view, nothing is added.
			var dataView = GetPlotDataModelForInteractiveLayer().View;
			if (dataView == null)
				return;

			StyleSheet customStyleSheet = Context.GetService<StyleManager>().StyleSheet;
			Box box = Box.CreatePath(ContainmentModel.VisualContent, customStyleSheet);
			box.Lock();

			// A 1x1 bitmap supplies a throwaway graphics object, so that Layout and Render can
			// populate the view context, which is then handed to the details cursor.
			using (var viewContext = CreatePlot2dViewContext(box))
			using (SfImage image = new SfBitmap(1, 1))
			using (SfGraphics graphics = SfGraphics.FromImage(image))
			using (var renderContext = new RenderContext(graphics, false,
				new RectangleF(new PointF(0.0f, 0.0f),
					new SizeF(image.Width, image.Height)),
				FontGlobals.DefaultFont,
				RenderPurpose.Export))
			{
				this.Layout(viewContext, renderContext, renderContext.Bounds, this.Trellis.ActivePageIndexRuntime);
				Render(viewContext, renderContext);
				var rowCursorBuilder = new DataRowCursorBuilder(dataView);

				// The marking cursor and the detail generators are created from the same builder
				// before Build, so each MoveNext advances them together.
				var markings = dataView.GetColumn("__Marking__");
				var isMarked = rowCursorBuilder.Create<bool>(markings);
				var details = new DetailsCursor(this.GetDetails().GetDetailGenerators(rowCursorBuilder));
				details.ViewContext = viewContext;

				using (var cursor = rowCursorBuilder.Build())
				{
					while (cursor.MoveNext())
					{
						// One list of details is added per marked row, in row order. Cancellation
						// is checked after each such row, so a long run can stop partway through.
						if (isMarked.CurrentValue)
						{
							var list = new List<IPlotDetail>();
							details.ForCurrent(list.Add);
							toolTips.Add(list);

							ProgressService.CurrentProgress.CheckCancel();
							ProgressService.CurrentProgress.TryReportProgress();
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends the trellis axes for the active mode to the base axes: the panel axis in panels
		/// mode, otherwise the page, row and column axes in that order. Layout, Render and
		/// GetPanelPreferredSize walk this list, so its order decides which axis takes space first.
		/// </summary>
		internal override IList<IDataAxis> GetAxes()
		{
			IList<IDataAxis> dataAxis = base.GetAxes();

			if (this.Trellis.TrellisMode == TrellisMode.Panels)
			{
				dataAxis.Add(this.Trellis.PanelAxis.DataConfiguration);
			}
			else
			{
				dataAxis.Add(this.Trellis.PageAxis.DataConfiguration);
				dataAxis.Add(this.Trellis.RowAxis.DataConfiguration);
				dataAxis.Add(this.Trellis.ColumnAxis.DataConfiguration);
			}

			return dataAxis;
		}

		internal override IEnumerable<Axis> GetLegendAxes()
		{
			var t = Trellis;
			// The base axes are materialized once so Contains can be checked repeatedly. All four
			// trellis axes are considered whatever the mode, but any already present among the
			// base axes are left out.
			var baseLegendAxes = base.GetLegendAxes().ToArray();
			return baseLegendAxes.Concat(
				// Trellis axes that are not already included by base axes
				new[] { t.RowAxis, t.ColumnAxis, t.PageAxis, t.PanelAxis }.Where(a => !baseLegendAxes.Contains(a))
			);
		}

		[Internal.Protected]
		internal virtual DetailsRetriever GetPlotDetailOverride(DetailItem detailItem, DataRowCursorBuilder cursorBuilder)
		{
			// The base class supplies no retriever for any detail item.
			return null;
		}

		internal override bool InitFrom(Visualization sourceVisualization)
		{
			// Base state is copied first, then the trellis settings when the source is also a
			// trellis visualization. The result is false whatever the base call returned.
			base.InitFrom(sourceVisualization);
			var trellisVisualization = sourceVisualization as TrellisVisualization;
			if (trellisVisualization != null)
				this.Trellis.InitFrom(trellisVisualization.Trellis, true);

			return false;
		}

		internal virtual void InitViewContext(Plot2dViewContext viewContext)
		{
			TrellisVisualization tv = null;
			// A layered visualization with a trellis layer takes that layer's plot data model and
			// Trellis for the layout; otherwise this visualization's own are used. Each call
			// replaces any previous PlotLayout.
			var v = this as ILayeredVisualization;
			if(v != null) tv = v.GetTrellisVisualization();

			viewContext.PlotLayout = new Plot2dLayout(viewContext, tv == null ? this.PlotDataModel : tv.PlotDataModel, tv == null ? this.Trellis : tv.Trellis);
			// The layout items get a fresh handle on every call.
			viewContext.LayoutItemsHandle = DisposeHandle<VisualViewContextLayoutItems>.Create(new VisualViewContextLayoutItems());
		}

		internal override VisualViewContext InternalCreatePlotViewContext(Box containerBox)
		{
			return CreatePlot2dViewContext(containerBox);
		}

		internal virtual Plot2dViewContext CreatePlot2dViewContext(Box containerBox)
		{
			// Subclasses can return a derived context; the base builds a plain context for the
			// given box.
			return new Plot2dViewContext(containerBox);
		}

		/// <summary>
		/// Clears earlier issues, stores the bounds and rebuilds the layout. It then takes space
		/// away for each visible axis in GetAxes order, collects plot messages, and lays out the
		/// panels. When includeAxes is false, the panels get the full bounds.
		/// </summary>
		internal void Layout(Plot2dViewContext viewContext, RenderContext ctx, RectangleF bounds, int page, bool includeAxes = true)
		{
			using (Timing.BeginBlock("TrellisVisualization.Layout"))
			{
				lock (viewContext.SyncRoot)
				{
					viewContext.PlotIssues.Clear();
					viewContext.Bounds = bounds;
					InitViewContext(viewContext);

					// Layout axes
					if (includeAxes)
					{
						foreach (var dataAxis in this.GetAxes())
						{
							var renderableAxis = dataAxis as IRenderableAxis;
							if (renderableAxis != null && renderableAxis.Visible)
							{
								// Ensure axis isn't too big.
								SizeF axisSize = renderableAxis.GetPreferredSize(ctx, renderableAxis.Alignment);
								// Clamping keeps an axis from claiming more than the current
								// bounds; for example, an axis wanting 120 wide inside bounds 80
								// wide takes 80.
								axisSize.Width = Math.Min(bounds.Width, axisSize.Width);
								axisSize.Height = Math.Min(bounds.Height, axisSize.Height);

								// An axis shown on both sides moves the origin right by its width
								// and has its width taken off once for each side, matching what
								// Render reserves for it.
								if (renderableAxis.Alignments.Count > 1)
								{
									// Both axes at the same time
									bounds.Location = new PointF(bounds.X + axisSize.Width, bounds.Y);
									bounds.Size = new SizeF(bounds.Width - axisSize.Width, bounds.Height);
									bounds.Size = new SizeF(bounds.Width - axisSize.Width, bounds.Height);
								}
								else
								{
									// Bottom and right axes only shrink the size, while left and
									// top axes also move the origin past the axis.
									switch (renderableAxis.Alignment)
									{
										case Alignment.Bottom: // X
											bounds.Size = new SizeF(bounds.Width, bounds.Height - axisSize.Height);
											break;
										case Alignment.Left:   // Y
											bounds.Location = new PointF(bounds.X + axisSize.Width, bounds.Y);
											bounds.Size = new SizeF(bounds.Width - axisSize.Width, bounds.Height);
											break;
										case Alignment.Top:  // X
											bounds.Location = new PointF(bounds.X, bounds.Y + axisSize.Height);
											bounds.Size = new SizeF(bounds.Width, bounds.Height - axisSize.Height);
											break;
										case Alignment.Right:   // Y
											bounds.Size = new SizeF(bounds.Width - axisSize.Width, bounds.Height);
											break;
									}
								}
							}
						}
					}
					// Layout content
					List<PlotMessage> plotMessages = new List<PlotMessage>();
					// For layered visualizations, the trellis layer's messages are gathered first.
					// The interactive layer's messages are gathered only when the trellis layer
					// reported none.
					var layeredVis = this as ILayeredVisualization;

					if (layeredVis != null)
					{
						var trellisPlot = layeredVis.GetTrellisVisualization();
						if (trellisPlot != null)
						{
							trellisPlot.GeneratePlotMessages(plotMessages);
						}
						if (plotMessages.Count == 0)
						{
							var plotLayer = layeredVis.GetInteractiveVisualization();

							if (plotLayer != null)
							{
								plotLayer.GeneratePlotMessages(plotMessages);
							}
						}
					}
					else
					{
						this.GeneratePlotMessages(plotMessages);
					}

					foreach (var issue in plotMessages)
					{
						viewContext.PlotIssues.ReportLayoutMessage(issue);
					}

					// Issues are reported into the same PlotIssues collection that was cleared at
					// the start, after the messages.
					this.GeneratePlotIssues(viewContext.PlotIssues);

					using (ctx.UseFont(DefaultFontInternal))
					{
						// Panels are laid out in the bounds left after the axes, with
						// OnLayoutPanel available for subclass work.
						viewContext.PlotLayout.Layout(ctx, bounds, page, OnLayoutPanel);
					}
				}
			}
		}

		internal Plot2dMarkInfo MarkArea(Plot2dViewContext viewContext, RenderContext ctx, RectangleF bounds, bool alternativeMarking, bool alongAxisMarking, bool offsetPoints = false)
		{
			// The rectangle becomes four corners (top-left, top-right, bottom-right, bottom-left),
			// so it can go through the same polygon marking path as a lasso.
			var boundsPoints = new List<PointF>();
			// add corners in order to clock-wise, to better suit lasso math
			boundsPoints.Add(new PointF(bounds.Left, bounds.Top));
			boundsPoints.Add(new PointF(bounds.Right, bounds.Top));
			boundsPoints.Add(new PointF(bounds.Right, bounds.Bottom));
			boundsPoints.Add(new PointF(bounds.Left, bounds.Bottom));

			return MarkArea(viewContext, ctx, boundsPoints, alternativeMarking, alongAxisMarking, offsetPoints);
		}

		internal Plot2dMarkInfo MarkArea(Plot2dViewContext viewContext, RenderContext ctx, IList<PointF> bounds, bool alternativeMarking, bool alongAxisMarking, bool offsetPoints = false)
		{
			lock (viewContext.SyncRoot)
			{
				using (ctx.UseFont(DefaultFontInternal))
				{
					// Marking works on the interactive layer's view; without a view there is
					// nothing to mark.
					var dataView = GetPlotDataModelForInteractiveLayer().View;

					if (dataView == null)
						return null;

					var markInfo = new Plot2dMarkInfo(dataView, bounds, alternativeMarking, alongAxisMarking);

					viewContext.PlotLayout.Mark(ctx, markInfo, OnMarkPanel, offsetPoints);
					// Null means the area covered no marked items, so callers need only test for
					// null.
					return markInfo.IncludesMarkedItems ? markInfo : null;
				}
			}
		}

		/// <summary>
		/// The virtual hooks below are passed to Plot2dLayout by the matching operation in this
		/// class. Empty bodies mean the base plot does nothing for that step.
		/// </summary>
		[Internal.Protected]
		internal virtual void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point)
		{
		}

		[Internal.Protected]
		internal virtual void OnDoZoom(Plot2dViewContext viewContext, object zoomState)
		{
		}

		[Internal.Protected]
		internal virtual void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo)
		{
		}

		[Internal.Protected]
		internal virtual void OnLayoutPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
		}

		[Internal.Protected]
		internal virtual void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo)
		{
		}

		[Internal.Protected]
		internal virtual void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo)
		{
		}

		[Internal.Protected]
		internal virtual void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo)
		{
		}

		/// <summary>
		/// Every concrete plot must draw its own panel content and highlight; Render and
		/// RenderHighlight pass these methods to the layout.
		/// </summary>
		[Internal.Protected]
		internal abstract void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel);

		[Internal.Protected]
		internal abstract void OnRenderPanelHighlight(
			Plot2dViewContext viewContext,
			RenderContext ctx,
			Plot2dPanel panel,
			IndexSet highlightedPanelRows,
			IndexSet highlightedInnerViewRows);

		[Internal.Protected]
		internal virtual void OnRenderPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, bool movedLabels)
		{
		}

		[Internal.Protected]
		internal virtual void OnZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, Plot2dViewContext viewContext, Plot2dPanel panel, PointF point, double zoomFactor)
		{
		}

		/// <summary>
		/// The base returns no zoom state, and DoZoom ignores a null state.
		/// </summary>
		[Internal.Protected]
		internal virtual ZoomState OnZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, RectangleF rectangle)
		{
			return null;
		}

		/// <summary>
		/// Collects into pickInfo what lies within maxDistance of the point, through OnPickPanel.
		/// The info is returned even when nothing was hit.
		/// </summary>
		internal Plot2dPickInfo Pick(Plot2dViewContext viewContext, RenderContext ctx, PointF point, float maxDistance, bool offsetPoint = false)
		{
			lock (viewContext.SyncRoot)
			using (ctx.UseFont(DefaultFontInternal))
			{
				using (Timing.BeginBlock("TrellisVisualization.Pick"))
				{
					Plot2dPickInfo pickInfo = new Plot2dPickInfo(point, maxDistance);
					viewContext.PlotLayout.Pick(ctx, pickInfo, OnPickPanel, offsetPoint);
					return pickInfo;
				}
			}
		}

		internal PickResult PickNext(Plot2dViewContext viewContext, RenderContext ctx, PickDirection direction)
		{
			lock (viewContext.SyncRoot)
			using (ctx.UseFont(DefaultFontInternal))
			{
				// With no direction, the currently highlighted rows are returned instead of moving
				// to another item.
				if ( direction == PickDirection.None)
					return new PickResult(CalculateHighlightedRows());

				Plot2dPickNextInfo pickInfo = new Plot2dPickNextInfo(direction);
				viewContext.PlotLayout.PickNext(ctx, pickInfo, OnPickNextPanel);
				return pickInfo.Result;
			}
		}

		/// <summary>
		/// Draws axes and panel labels but not panel content.
		/// </summary>
		internal void RenderFrame(Plot2dViewContext viewContext, RenderContext ctx)
		{
			Render(viewContext, ctx, false, true);
		}

		internal void Render(Plot2dViewContext viewContext, RenderContext ctx)
		{
			Render(viewContext, ctx, true, true);
		}

		[Internal.DoNotUseOutsideAssembly]
		internal PlotDataModel GetPlotDataModelForInteractiveLayer()
		{
			// Layered visualizations use the interactive layer's model and return null when there
			// is no interactive layer; other visualizations use their own model.
			var model = this.PlotDataModel;
			var layeredVis = this as ILayeredVisualization;
			if (layeredVis != null)
			{
				var plot = layeredVis.GetInteractiveVisualization();
				if (plot == null)
					return null;

				model = plot.PlotDataModel;
			}
			return model;
		}

		[Internal.DoNotUseOutsideAssembly]
		internal virtual IEnumerable<PlotDataModel> GetAllLayersPlotDataModels()
		{
			// By default only this visualization's model; subclasses can return one per layer,
			// which changes what EstimateComplexity counts and what UpdateData evaluates.
			return new[] { this.PlotDataModel };
		}

		/// <summary>
		/// Starts from the bounds Layout stored, which still include the axis area, and repeats the
		/// same axis subtractions, so each axis draws in the strip that Layout reserved for it.
		/// </summary>
		internal void Render(Plot2dViewContext viewContext, RenderContext ctx, bool includePanels, bool includeAxes = true)
		{
			using (Timing.BeginBlock("TrellisVisualization.Render"))
			{
				lock (viewContext.SyncRoot)
				{
					// Antialiasing is switched off on the context before any axis or panel drawing
					// here, and this method does not restore it.
					ctx.AntiAlias = false;
					RectangleF bounds = viewContext.Bounds;

					// Render axes
					if (includeAxes)
					{
						var dataAxis = this.GetAxes();

						foreach (var dataAx in dataAxis)
						{
							var renderableAxis = dataAx as IRenderableAxis;
							if (renderableAxis != null && renderableAxis.Visible)
							{
								// Ensure axis isn't too big.
								SizeF axisSize = renderableAxis.GetPreferredSize(ctx, renderableAxis.Alignment);
								axisSize.Width = Math.Min(bounds.Width, axisSize.Width);
								axisSize.Height = Math.Min(bounds.Height, axisSize.Height);

								// A dual-sided axis is drawn twice, first in a strip at the left
								// edge and then at the right edge of the narrowed bounds, with its
								// width removed once for each side.
								if (renderableAxis.Alignments.Count > 1)
								{
									// Both X and Y axis are available at the same time
									renderableAxis.Render(ctx, new RectangleF(bounds.Left, bounds.Top, axisSize.Width, bounds.Height), Alignment.Left);
									// Give room for the left axis.
									bounds.Location = new PointF(bounds.X + axisSize.Width, bounds.Y);
									bounds.Size = new SizeF(bounds.Width - axisSize.Width, bounds.Height);

									renderableAxis.Render(ctx, new RectangleF(bounds.Right - axisSize.Width, bounds.Top, axisSize.Width, bounds.Height), Alignment.Right);
									// Give room for the right axis
									bounds.Size = new SizeF(bounds.Width - axisSize.Width, bounds.Height);
								}
								else
								{
									switch (renderableAxis.Alignment)
									{
										case Alignment.Bottom: // X
											renderableAxis.Render(ctx, new RectangleF(bounds.Left, bounds.Bottom - axisSize.Height, bounds.Width, axisSize.Height), renderableAxis.Alignment);
											// Give room for the axis.
											bounds.Size = new SizeF(bounds.Width, bounds.Height - axisSize.Height);
											break;
										case Alignment.Left:   // Y
											renderableAxis.Render(ctx, new RectangleF(bounds.Left, bounds.Top, axisSize.Width, bounds.Height), renderableAxis.Alignment);
											// Give room for the axis.
											bounds.Location = new PointF(bounds.X + axisSize.Width, bounds.Y);
											bounds.Size = new SizeF(bounds.Width - axisSize.Width, bounds.Height);
											break;
										case Alignment.Top:  // X
											renderableAxis.Render(ctx, new RectangleF(bounds.Left, bounds.Top, bounds.Width, axisSize.Height), renderableAxis.Alignment);
											// Give room for the axis.
											bounds.Location = new PointF(bounds.X, bounds.Y + axisSize.Height);
											bounds.Size = new SizeF(bounds.Width, bounds.Height - axisSize.Height);
											break;
										case Alignment.Right:   // Y
											renderableAxis.Render(ctx, new RectangleF(bounds.Right - axisSize.Width, bounds.Top, axisSize.Width, bounds.Height), renderableAxis.Alignment);
											// Give room for the axis.
											bounds.Size = new SizeF(bounds.Width - axisSize.Width, bounds.Height);
											break;
									}
								}
							}
						}
					}

					using (ctx.UseFont(DefaultFontInternal))
					{
						// Without panels, only panel labels are laid out, and LogRendering is not
						// called.
						if (includePanels)
						{
							//Render traces and features
							LogRendering();
							viewContext.PlotLayout.Render(ctx, OnRenderPanel, OnLayoutPanelLabels, OnRenderPanelLabels);
						}
						else
						{
							viewContext.PlotLayout.Render(ctx, OnLayoutPanelLabels);
						}
					}
				}
			}
		}
		internal bool RenderHighlight(Plot2dViewContext viewContext, RenderContext ctx)
		{
			// Returns false with nothing drawn when there is no highlight to show.
			var pair = GetHighlightSelections();
			if (pair == null)
			{
				return false;
			}

			RenderHighlight(pair, viewContext, ctx);

			return true;
		}

		internal virtual SfBitmap CreateHighlightImage(Plot2dViewContext viewContext, Plot2dPickInfo pickinfo)
		{
			// Builds a bitmap the size of the plot layout that holds only the highlight for the
			// picked item, or returns null when the view is empty or nothing is to be highlighted.
			// A picked button that can draw its own highlight takes precedence over row
			// highlighting.
			if (this.PlotDataModel.HasEmptyView)
				return null;

			var indexSets = GetHighlightIndexSets(pickinfo);
			bool hasPlot2dButton = pickinfo.HasPlot2dButton && pickinfo.Plot2dButton.CanRenderHighlight;
			if (indexSets.First.IsEmpty && indexSets.First.IsEmpty && !hasPlot2dButton)
			{
				return null;
			}
			var bounds = Rectangle.Round(viewContext.PlotLayout.Bounds);
			var bitmap = new SfBitmap(bounds.Width, bounds.Height);
			// On success the bitmap belongs to the caller; on any failure it is disposed here
			// before the exception is rethrown.
			try
			{
				using (var g = SfGraphics.FromImage(bitmap))
				using (var renderContext = Context.GetService<RenderManager>().CreateContext(g, bounds, RenderPurpose.Display))
				{
					if (hasPlot2dButton)
					{
						pickinfo.Plot2dButton.RenderHighlight(viewContext, renderContext);
					}
					else
					{
						RenderHighlight(indexSets, viewContext, renderContext);
					}
				}
				return bitmap;
			}
			catch
			{
				bitmap.Dispose();
				throw;
			}

		}

		internal Pair<IndexSet, IndexSet> GetHighlightIndexSets(Plot2dPickInfo pickinfo)
		{
			// Rows come from the first source the pick has, in this order: a marker label, a table
			// selection provider whose table is the interactive view or its inner view, then a
			// base table selection provider. Failing all of these, the rows are an all-false set
			// over the view rows.
			var vis = this.GetInteractiveVisualization();
			if (vis == null)
				return null;
			IndexSet rows = null;
			if (pickinfo.HasPickedMarkerLabel)
				rows = pickinfo.PickedMarkerLabel.Marker.Rows;
			else if (pickinfo.HasIVisualizationTableSelectionProvider)
			{
				// A provider without its own table is taken to refer to the interactive view.
				IMarkableTable rowTable = pickinfo.IVisualizationTableSelectionProvider.MarkableTable ?? vis.PlotDataModel.View;
				if(rowTable.Equals(vis.PlotDataModel.View) || rowTable.Equals(vis.PlotDataModel.InnerView))
					rows = pickinfo.IVisualizationTableSelectionProvider.Rows;
			}
			else if (pickinfo.HasBaseTableSelectionProvider)
			{
				rows = pickinfo.IBaseTableSelectionProvider.MarkingIndexSet;
			}
			if (rows == null)
				rows = new IndexSet(vis.PlotDataModel.View.GetRowCount(), false);

			// With an inner view, the picked rows become the second set and the first set becomes
			// all view rows set to true; for example, picking rows 2 and 5 on a 10-row view gives
			// a full 10-row set and the set {2, 5}. Without an inner view, the second set is
			// empty.
			var secondaryRows = new IndexSet();
			if (vis.PlotDataModel.InnerView != null)
			{
				secondaryRows = rows;
				rows = new IndexSet(vis.PlotDataModel.View.GetRowCount(), true); // only render highlighted outer set if there's an inner view
			}
			return new Pair<IndexSet, IndexSet>(rows, secondaryRows);
		}

		internal void RenderHighlight(Pair<IndexSet, IndexSet> indexSets, Plot2dViewContext viewContext, RenderContext ctx)
		{
			using (Timing.BeginBlock("TrellisVisualization.RenderHighlight"))
			{
				lock (viewContext.SyncRoot)
				{
					using (ctx.UseFont(DefaultFontInternal))
					{
						viewContext.PlotLayout.RenderHighlight(ctx, this.OnRenderPanelHighlight, indexSets.First, indexSets.Second);
					}
				}
			}
		}

		internal Pair<IndexSet, IndexSet> GetHighlightSelections()
		{
			// Uses the interactive layer's highlighted rows. The inner set is computed only when
			// an inner view exists and is otherwise null. Null is returned when there is no
			// interactive layer or no highlighted outer row, which RenderHighlight treats as
			// nothing to draw.
			IndexSet innerRows = null;
			var interactiveVis = GetInteractiveVisualization();
			if (interactiveVis == null)
				return null;
			IndexSet rows = interactiveVis.CalculateHighlightedRows();
			if (interactiveVis.PlotDataModel.InnerView != null)
			{
				innerRows = interactiveVis.PlotDataModel.GetHighlightedRows().GetIndexSet(
					interactiveVis.PlotDataModel.InnerView,
					interactiveVis.DataConfiguration,
					interactiveVis.Data.GetFilteredRows());
			}

			if (rows == null || rows.IsEmpty)
			{
				return null;
			}

			return new Pair<IndexSet, IndexSet>(rows, innerRows);
		}

		internal override bool SupportsSelections()
		{
			return true;
		}

		internal virtual void UpdateData()
		{
			// Re-evaluates the views of every layer's plot data model.
			foreach (var pdm in GetAllLayersPlotDataModels())
			{
				pdm.EvaluateViews();
			}
		}

		internal IPlot2dZoomAroundPointResult ZoomAroundPoint(Plot2dViewContext viewContext, RenderContext ctx, PointF point, double zoomFactor)
		{
			// Locks the view context and routes the zoom through the layout to OnZoomAroundPoint,
			// with the default font scoped on the context.
			using (Timing.BeginBlock("TrellisVisualization.ZoomAroundPoint"))
			{
				lock (viewContext.SyncRoot)
				using (ctx.UseFont(DefaultFontInternal))
				{
					return viewContext.PlotLayout.ZoomAroundPoint(ctx, point, zoomFactor, OnZoomAroundPoint);
				}
			}
		}

		internal ZoomState ZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx, RectangleF bounds)
		{
			// The returned ZoomState comes from the layout via OnZoomRectangle, and DoZoom is what
			// applies it.
			using (Timing.BeginBlock("TrellisVisualization.ZoomRectangle"))
			{
				lock (viewContext.SyncRoot)
				using (ctx.UseFont(DefaultFontInternal))
				{
					return viewContext.PlotLayout.Zoom(ctx, bounds, OnZoomRectangle);
				}
			}
		}

		/// <summary>
		/// Called when the visualization is serialized. Returns serialized data that will be passed to the
		/// constructor upon deserialization.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes the names that the deserialization constructor reads back; changing one side
			// without the other stops saved documents from loading.
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Trellis, trellis);
			SerializeProperty(info, context, (FontPropertyName)PropertyNames.DefaultFont);
		}

		/// <summary>
		/// Returns which changes cause this visualization to rerender itself.
		/// </summary>
		/// <returns>Trigger</returns>
		protected override Trigger GetRenderTriggerCore()
		{
			// Layered visualizations also rerender when the interactive layer reference changes,
			// and when that referenced layer's appearance, values or marking change.
			if (this is ILayeredVisualization)
			{
				return Trigger.CreateCompositeTrigger(
							AppearanceTrigger,
							this.PlotDataModel.ValuesTrigger,
							this.PlotDataModel.MarkingTrigger,
							Trigger.CreateMutablePropertyTrigger(this, Maps.MapChart.PropertyNames.InteractiveLayerReference,
									new ReferenceTriggerDeclarer<Maps.MapChartDataLayer>(interactiveLayer => Trigger.CreateCompositeTrigger(
															interactiveLayer.Visualization.AppearanceTrigger,
															interactiveLayer.Visualization.PlotDataModel.ValuesTrigger,
															interactiveLayer.Visualization.PlotDataModel.MarkingTrigger)
													))
							);
			}
			else
			{
				return Trigger.CreateCompositeTrigger(
					AppearanceTrigger,
					this.PlotDataModel.ValuesTrigger,
					this.PlotDataModel.MarkingTrigger);
			}
		}

		/// <summary>
		/// Returns the service of the given type provided by this visualization.
		/// </summary>
		/// <param name="serviceType"></param>
		protected override object GetService(Type serviceType)
		{
			// Details, Trellis and this visualization are served directly; any other service type
			// falls through to the base class.
			if (serviceType == typeof(Details))
			{
				return GetDetails();
			}
			else if (serviceType == typeof(Trellis))
			{
				return Trellis;
			}
			else if (serviceType == typeof(TrellisVisualization))
			{
				return this;
			}
			return base.GetService(serviceType);
		}

		private SizeF GetPanelPreferredSize(SfGraphics graphics, RectangleF layoutRectangle, Alignment alignment)
		{
			// The context has no font and is used only for measuring axis sizes.
			using (var ctx = new RenderContext(graphics, false, layoutRectangle, (SfFont)null, RenderPurpose.Export))
			{
				foreach (var dataAxis in this.GetAxes())
				{
					var renderableAxis = dataAxis as IRenderableAxis;
					// Returns the preferred size of the first visible axis in GetAxes order that
					// can sit on the given side, or an empty size when there is none.
					if (renderableAxis != null && renderableAxis.Visible && renderableAxis.Alignments.Contains(alignment))
					{
						return renderableAxis.GetPreferredSize(ctx, alignment);
					}
				}
				return SizeF.Empty;
			}
		}

		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
		{
			foreach (var prop in base.GetConfigurableProperties())
				yield return prop;

			// The trellis-by configuration is yielded after all the base configurable properties.
			yield return TrellisByConfiguration.Create(this);
		}
	}
}
