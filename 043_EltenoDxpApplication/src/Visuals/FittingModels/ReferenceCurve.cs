using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Labels;
using System.Diagnostics;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.Visuals.FittingModels {
	/// <summary>
	/// Represents a reference curve of a curve fitting model.
	/// </summary>
	[Serializable]
	[ApiVersion("2.1.0")]
	[PersistenceVersion(17, 0)]
	public sealed class ReferenceCurve : DocumentNode, IPlot2dLayer {

		/// <summary>
		/// Names for all mutable properties of ReferenceCurve
		/// </summary>
		[ApiVersion("2.1.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Protected constructor to prevent instantiation.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// The name of the "Color" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Color = CreateStyledPropertyName<ColorInfo>("Color", global::Elteno.Dxp.Framework.Styles.ColorInfo.Black, false, null);

			/// <summary>
			/// The name of the "Visible" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Visible = CreatePropertyName("Visible");

			/// <summary>
			/// The name of the "LineStyle" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName LineStyle = CreatePropertyName("LineStyle");

			/// <summary>
			/// The name of the "Width" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Width = CreatePropertyName("Width");

			/// <summary>
			/// The name of the "IsBackground" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName IsBackground = CreatePropertyName("IsBackground");

			/// <summary>
			/// The name of the "Expression" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Expression = CreatePropertyName("Expression");
			/// <summary>
			/// The name of the "BeginExpression" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName BeginExpression = CreatePropertyName("BeginExpression");
			/// <summary>
			/// The name of the "EndExpression" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName EndExpression = CreatePropertyName("EndExpression");
			/// <summary>
			/// The name of the "Details" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Details = CreatePropertyName("Details");
			/// <summary>
			/// The name of the "Name" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Name = CreatePropertyName("Name");
			/// <summary>
			/// The name of the "CustomDisplayName" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName CustomDisplayName = CreatePropertyName("CustomDisplayName");
			/// <summary>
			/// The name of the "DisplayName" property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName DisplayName = CreatePropertyName("DisplayName");
			/// <summary>
			/// The name of the "AffectAxisRanges" property.
			/// </summary>
			internal static readonly PropertyName AffectAxisRanges = CreatePropertyName("AffectAxisRanges");
			/// <summary>
			/// For internal use only
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName AutoDisplayName = CreatePropertyName("AutoDisplayName");
			internal static readonly PropertyName Transparency = CreatePropertyName("Transparency");

            [DoNotUseOutsideAssembly]
            internal static readonly StyledPropertyName<ColorInfo> ColorInfo = (StyledPropertyName<ColorInfo>)Color;
        }

		private static readonly StatelessDependencyDeclarer ParsedExpressionTrigger = ParsedExpressionTrigger_;
		private static readonly StatelessDependencyDeclarer ParsedBeginExpressionTrigger = ParsedBeginExpressionTrigger_;
		private static readonly StatelessDependencyDeclarer ParsedEndExpressionTrigger = ParsedEndExpressionTrigger_;
		
		private static readonly StatelessDependencyDeclarer DisplayNameTrigger = DisplayNameTrigger_;

        private static readonly StatelessPropertyComputer<ColumnExpressionParsed> ParsedExpressionCompute = node => ColumnExpressionParsed.Create(((ReferenceCurve)node).Expression, node.Context.GetService<DataManager>());
        private static readonly StatelessPropertyComputer<ColumnExpressionParsed> ParsedBeginExpressionCompute = node => ColumnExpressionParsed.Create(((ReferenceCurve)node).BeginExpression, node.Context.GetService<DataManager>());
        private static readonly StatelessPropertyComputer<ColumnExpressionParsed> ParsedEndExpressionCompute = node => ColumnExpressionParsed.Create(((ReferenceCurve)node).EndExpression, node.Context.GetService<DataManager>());

		private readonly UndoableProperty<string> expression;
		private readonly UndoableProperty<string> beginExpression;
		private readonly UndoableProperty<string> endExpression;
		private readonly UndoableProperty<bool> visible;
		private readonly UndoableProperty<LineStyle> lineStyle;
		private readonly UndoableProperty<int> width;
		private readonly UndoableProperty<bool> isBackground;
		private readonly UndoableProperty<string> name;
		private readonly UndoableProperty<string> customDisplayName;
		private readonly UndoableProperty<string> autoDisplayName;
		private readonly ReferenceDetailItemCollection curveDetailCollection;
		private readonly UndoableProperty<bool> affectAxisRanges;
		private readonly UndoableProperty<double> transparency;
		[NonSerialized]
		private readonly RuntimeProperty<ColumnExpressionParsed> parsedExpression;
		[NonSerialized]
		private readonly RuntimeProperty<ColumnExpressionParsed> parsedBeginExpression;
		[NonSerialized]
		private readonly RuntimeProperty<ColumnExpressionParsed> parsedEndExpression;


		private class DeviceReferenceCurve {
			readonly ColorInfo color;
			readonly IList<IList<PointF>> segments;
			private readonly int category;
			private readonly ResultValueCollection resultValues;
			ReferenceItemLabel label;

			public ColorInfo Color {
				get { return color; }
			}

			public IList<IList<PointF>> Segments {
				get { return segments; }
			}

			public ReferenceItemLabel Label {
				get { return label; }
				set { label = value; }
			}
			public int Category {
				get { return category; }
			}

			public ResultValueCollection ResultValues {
				get { return resultValues; }
			}

			internal DeviceReferenceCurve(ColorInfo color, IList<IList<PointF>> segments, int category, ResultValueCollection resultValues) {
				this.color = color;
				this.segments = segments;
				this.category = category;
				this.resultValues = resultValues;
			}
		}

		/// <summary>
		/// The color of the curve.
		/// </summary>
		[ApiVersion("2.1.0")]
		public Color Color {
			// A null ColorInfo means no explicit colour, so the trellis panel box colour is
			// reported instead.
			get { return this.ColorInfo?.ToColor() ?? Box.CreatePath(ContainmentModel.TrellisPanel, this).Color.ToColor(); }
			[ApiVersion("2.1.0")]
			set { this.ColorInfo = value.IsEmpty ? (ColorInfo?) null : global::Elteno.Dxp.Framework.Styles.ColorInfo.FromColor(value); }
		}

		/// <summary>
		///	Gets or sets if the function is visible.
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool Visible {
			get { return visible.Value; }
			[ApiVersion("2.1.0")]
            set { visible.Value = value; }
		}

		/// <summary>
		///	Gets or sets the [LineStyle] of the function.
		/// </summary>
		[ApiVersion("2.1.0")]
		public LineStyle LineStyle {
			get { return lineStyle.Value; }
			[ApiVersion("2.1.0")]
			set {
				// Values outside the defined LineStyle members are rejected before being stored.
				Robustness.ValidateEnum("value", typeof(LineStyle), value);
				lineStyle.Value = value;
			}
		}

		/// <summary>
		///	Gets or sets the width of the function.
		/// </summary>
		[ApiVersion("2.1.0")]
		public int Width {
			get { return width.Value; }
			[ApiVersion("2.1.0")]
			set {
				// Width must lie between 1 and 10 inclusive.
				Robustness.ValidateArgumentRange("value", 1, 10, value);
				width.Value = value;
			}
		}

		/// <summary>
		///	Gets or sets if the function should be drawn in the background (behind the point cloud) or not.
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool IsBackground {
			get { return isBackground.Value; }
			[ApiVersion("2.1.0")]
			set { isBackground.Value = value; }
		}

		/// <summary>
		/// The expression from which to compute the curve. 
		/// </summary>
		[ApiVersion("2.1.0")]
		public string Expression {
			get { return expression.Value; }
			internal set {
				Robustness.ValidateArgumentNotNull("value", value);
				expression.Value = value;
			}
		}

		/// <summary>
		/// The expression which defines the x coordinate which where the curve starts. 
		/// </summary>
		internal string BeginExpression {
			get { return beginExpression.Value; }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				beginExpression.Value = value;
			}
		}

		/// <summary>
		/// The expression which defines the x coordinate which where the curve ends. 
		/// </summary>
		internal string EndExpression {
			get { return endExpression.Value; }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				endExpression.Value = value;
			}
		}


		/// <summary>
		/// Gets the custom details of this curve.
		/// 
		/// <para>
		/// A curve can contain custom CurveDetail items that are displayed in the label and/or tooltip of the curve.
		/// Default details are Name, Expression, Expression With Values, but these can be removed or changed if
		/// needed.
		/// </para>
		/// <para>
		/// This collection can not be changed, use the operations of the ReferenceDetailItemCollection instead.
		/// </para>
		/// </summary>
		/// <seealso cref="ReferenceDetailItemCollection"/>
		[ApiVersion("2.1.0")]
		public ReferenceDetailItemCollection Details {
			[ApiVersion("2.1.0")]
			get { return curveDetailCollection; }
		}

		/// <summary>
		/// The name of the curve. This is the name we received from the fitting library.
		/// To set the user defined name use the <code>DisplayName</code> property.
		/// <seealso cref="CustomDisplayName" />
		/// </summary>
		[ApiVersion("2.1.0")]
		public string Name
		{
			[ApiVersion("2.1.0")]
			get { return name.Value; }
		}

		/// <summary>
		/// Gets or sets the name which will be used in legends and other user visible places.
		/// 
		/// This is by default set to <code>Name</code> value we got from the library, but can be changed
		/// by the user to something more suitable, in that case we will never change this display name no 
		/// matter what values are given from the model again on synch ever.
		/// </summary>
		[ApiVersion("2.1.0")]
		public string CustomDisplayName
		{
			[ApiVersion("2.1.0")]
			get { return customDisplayName.Value; }
			[ApiVersion("2.1.0")]
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				customDisplayName.Value = value;
			}
		}

		/// <summary>
		/// Gets a display name. If the <code>CustomDisplayName</code> is set we will always return that value.
		/// Otherwise we will generate a name based on the <code>Expression</code> and the <code>NamePattern</code>
		/// that is set for the FittingModel.
		/// </summary>
		[ApiVersion("2.1.0")]
		public string DisplayName {
			[ApiVersion("2.1.0")]
			get {
				// A non-empty custom name always wins over generated names.
				if (CustomDisplayName.Length > 0) {
					return CustomDisplayName;
				}
				ReferenceLineFittingModel referenceLineModel = Context.GetAncestor<ReferenceLineFittingModel>();
				if (referenceLineModel != null) {
					return referenceLineModel.GetLineAutoDisplayName();
				}
				return AutoDisplayName;
			}
		}

		internal double Transparency {
			get { return transparency.Value; }
			set {
				// Transparency ranges from 0 (opaque) to 1 (fully transparent).
				Robustness.ValidateArgumentRange("value", 0, 1, value);
				transparency.Value = value;
			}
		}




		internal ColorInfo? ColorInfo {
			get { return GetNullableProperty<ColorInfo>(PropertyNames.ColorInfo); }
			set { SetNullableProperty(PropertyNames.ColorInfo, value); }
		}
		
		/// <summary>
		/// For internal use only
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal string AutoDisplayName {
			[DoNotUseOutsideAssembly]
			get { return autoDisplayName.Value; }
			[DoNotUseOutsideAssembly]
			set { autoDisplayName.Value = value; }
		}

        internal void SignalAutoDisplayNameChanged()
        {
            // Toggles between "Auto" and empty only to change the stored value, so the DisplayName
            // relay fires; the value itself is never used as a name once a
            // ReferenceLineFittingModel ancestor or custom name supplies one.
            AutoDisplayName = String.IsNullOrEmpty(AutoDisplayName) ? "Auto" : string.Empty;
        }

		internal bool AffectAxisRanges {
			get { return affectAxisRanges.Value; }
			set { affectAxisRanges.Value = value; }
		}

		internal bool CurveIsVisual() {
			string reason;
			// The curve is shown only when its model is enabled, the curve is visible and the
			// model supports the enclosing visual; the reason text is ignored.
			if (!FittingModel.Enabled || !Visible || !FittingModel.SupportsVisualConfiguration(FittingModel.Context.GetAncestor<VisualContent>(), out reason))
				return false;

			return true;
		}

		private string ReferenceCurveLayoutId {
			// The node id keys this curve's layout in the panel's custom properties, keeping
			// several curves on one panel apart.
			get { return DocumentNodeId.ToString(); }
		}

		internal FittingModel FittingModel {
			get { return Context.GetAncestor<FittingModel>(); }
		}

		/// <summary>
		/// For internal use only
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ColumnExpressionParsed ParsedExpression { get { return parsedExpression.Value; } }
		
		[DoNotUseOutsideAssembly]
		internal ColumnExpressionParsed ParsedBeginExpression { get { return parsedBeginExpression.Value; } }
		
		[DoNotUseOutsideAssembly]
		internal ColumnExpressionParsed ParsedEndExpression { get { return parsedEndExpression.Value; } }


		internal ReferenceCurve(string name, string displayName, string expression) {
			CreateProperty(PropertyNames.Visible, out visible, true);
			CreateProperty(PropertyNames.LineStyle, out lineStyle, LineStyle.Single);
			CreateProperty(PropertyNames.Width, out width, 2);
			CreateProperty(PropertyNames.IsBackground, out isBackground, false);
			CreateProperty(PropertyNames.Expression, out this.expression, expression);
			CreateProperty(PropertyNames.BeginExpression, out beginExpression, "");
			CreateProperty(PropertyNames.EndExpression, out endExpression, "");
			CreateProperty(PropertyNames.Name, out this.name, name);
			CreateProperty(PropertyNames.CustomDisplayName, out customDisplayName, String.Empty);
			CreateProperty(PropertyNames.AutoDisplayName, out autoDisplayName, displayName);
			CreateProperty(PropertyNames.AffectAxisRanges, out affectAxisRanges, false);
			CreateProperty(PropertyNames.Transparency, out transparency, 0);
			CreateReadOnlyProperty(PropertyNames.Details, new ReferenceDetailItemCollection(), out curveDetailCollection);
			
			CreateDefaultCurveDetails();
			// Runtime properties are created last because their computers read Expression,
			// BeginExpression and EndExpression, which must already exist.
			InitRuntimeProperties(out parsedExpression, out parsedBeginExpression, out parsedEndExpression);
		}

		private void InitRuntimeProperties(out RuntimeProperty<ColumnExpressionParsed> parsedExpression, out RuntimeProperty<ColumnExpressionParsed> parsedBeginExpression, out RuntimeProperty<ColumnExpressionParsed> parsedEndExpression) {
			CreateRuntimeProperty(PrivatePropertyNames.ParsedExpression, out parsedExpression, ParsedExpressionTrigger, ParsedExpressionCompute);
			CreateRuntimeProperty(PrivatePropertyNames.ParsedBeginExpression, out parsedBeginExpression, ParsedBeginExpressionTrigger, ParsedBeginExpressionCompute);
			CreateRuntimeProperty(PrivatePropertyNames.ParsedEndExpression, out parsedEndExpression, ParsedEndExpressionTrigger, ParsedEndExpressionCompute);

			// DisplayName has no stored value of its own; this relay raises its change event
			// whenever AutoDisplayName or CustomDisplayName changes.
			CreateEventRelay(PropertyNames.DisplayName, DisplayNameTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		private static Trigger ParsedExpressionTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(node, PropertyNames.Expression);
		}
		private static Trigger ParsedBeginExpressionTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(node, PropertyNames.BeginExpression);
		}
		private static Trigger ParsedEndExpressionTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(node, PropertyNames.EndExpression);
		}

		private static Trigger DisplayNameTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(node, PropertyNames.AutoDisplayName, PropertyNames.CustomDisplayName);
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() { }

			public static readonly PropertyName ParsedExpression = CreatePropertyName("ParsedExpression");
			public static readonly PropertyName ParsedBeginExpression = CreatePropertyName("ParsedBeginExpression");
			public static readonly PropertyName ParsedEndExpression = CreatePropertyName("ParsedEndExpression");
		}

        private ReferenceCurve(SerializationInfo info, StreamingContext context)
        	:base(info, context) {

			DeserializeProperty(info, context, PropertyNames.Expression, out expression);
			DeserializeProperty(info, context, PropertyNames.BeginExpression, out beginExpression);
			DeserializeProperty(info, context, PropertyNames.EndExpression, out endExpression);
			DeserializeProperty(info, context, PropertyNames.Visible, out visible);
			DeserializeProperty(info, context, PropertyNames.ColorInfo);
			DeserializeProperty(info, context, PropertyNames.LineStyle, out lineStyle);
			DeserializeProperty(info, context, PropertyNames.Width, out width);
			DeserializeProperty(info, context, PropertyNames.IsBackground, out isBackground);
			DeserializeProperty(info, context, PropertyNames.Name, out name);
			DeserializeProperty(info, context, PropertyNames.CustomDisplayName, out customDisplayName);
			DeserializeProperty(info, context, PropertyNames.AffectAxisRanges, out affectAxisRanges);
			DeserializeProperty(info, context, PropertyNames.AutoDisplayName, out autoDisplayName);
			DeserializeReadOnlyProperty(info, context, PropertyNames.Details, out curveDetailCollection);

			// Files persisted before version 17.0 stored no separate transparency; it is rebuilt
			// from the alpha channel of the old "Color" value, so an old semi-transparent colour
			// keeps its look after loading.
			if (GetPersistedVersion(info, context, typeof(ReferenceCurve)).IsLessThan(17, 0)) {
				var alpha = info.GetValue<Color>("Color").A;
				var transparency=global::Elteno.Dxp.Framework.Styles.ColorInfo.TransparencyFromAlpha(alpha);
				CreateProperty(PropertyNames.Transparency, out this.transparency, transparency);
			}
			else {
				DeserializeProperty(info, context, PropertyNames.Transparency, out transparency);
			}
			
			// Parsed expressions are runtime-only and never serialized, so they must be recreated
			// after every property they are computed from has been deserialized.
			InitRuntimeProperties(out parsedExpression, out parsedBeginExpression, out parsedEndExpression);
        }

        /// <summary>
        ///		Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, expression);
			SerializeProperty(info, context, beginExpression);
			SerializeProperty(info, context, endExpression);
			SerializeProperty(info, context, visible);
			SerializeProperty(info, context, PropertyNames.ColorInfo);
			SerializeProperty(info, context, lineStyle);
			SerializeProperty(info, context, width);
			SerializeProperty(info, context, isBackground);
			SerializeProperty(info, context, name);
			SerializeProperty(info, context, customDisplayName);
			SerializeProperty(info, context, affectAxisRanges);
			SerializeProperty(info, context, autoDisplayName);
			SerializeProperty(info, context, transparency);
			SerializeReadOnlyProperty(info, context, PropertyNames.Details, curveDetailCollection);
        }

		LayerType IPlot2dLayer.LayerType {
			get {
				return IsBackground ? LayerType.Background : LayerType.Foreground;
			}
		}

		void IPlot2dLayer.OnLayoutPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel) {
			// An expression containing an OVER method is rejected here as invalid, even when it
			// parses.
			bool invalid = !ParsedExpression.IsValid || ParsedExpression.HasOverMethod;
			if (invalid)
				context.PlotIssues.Report(FittingModel.TypeId.DisplayName, Resources.ConfigurationError_InvalidExpression, SeverityRank.Error);

			// Removing the stored layout ensures the render, label and pick passes find nothing
			// and draw nothing for a hidden or invalid curve.
			if (!Visible || invalid) {
				panel.CustomProperties.Remove(ReferenceCurveLayoutId);
				return;
			}

			using (Timing.BeginBlock("ReferenceCurve.IPlot2dLayer.OnLayoutPanel")) {
				var referenceCurves = new List<DeviceReferenceCurve>();
				// The list is stored on the panel before it is filled, so a panel whose results
				// yield no evaluator still holds an empty list and draws nothing.
				panel.CustomProperties[ReferenceCurveLayoutId] = referenceCurves;

				foreach (var result in FittingModel.GetResultForPanel(panel)) {
					var evaluator = FittingModel.CreateCurveEvaluator(this, result.Category, panel);
					// A null evaluator means this result's category gets no curve; it is skipped
					// without reporting an issue.
					if (evaluator != null) {
						LayoutCurve(context, ctx, panel, referenceCurves, result, evaluator);
					}
				}
			}
		}

		private void LayoutCurve(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel, List<DeviceReferenceCurve> referenceCurves, ICurveFitResultContainer result, ICurveEvaluator evaluator) {
			using (Timing.BeginBlock("ReferenceCurve.LayoutCurve")) {
                // Without an explicit colour the container box colour is used, before the
                // per-category feature colour is applied.
                var color0 = ColorInfo ?? context.ContainerBox.Color;
				var color = FittingModel.GetFeatureColor(result.Category, color0);
				// Transparency 0 gives opacity 1; transparency 0.25 gives opacity 0.75.
				var color2 = new ColorInfo(color, (float)(1-Transparency));
                var curveResult = result.Result;

				foreach (ResultValueCollection singleResultValue in curveResult.Results) {
					// An expression failure in one result value is reported and only that curve is
					// skipped; the remaining result values are still laid out.
					try {
						var segments = evaluator.Evaluate(singleResultValue, context, panel);

						var referenceCurve = new DeviceReferenceCurve(color2, segments, result.Category, singleResultValue);

						var labelPlacer = new ReferenceCurveLabelPlacer(segments, panel.LabelPlacementBitmap, panel.IsTransposed);
						var labelTexts = GenerateLabelText(result.Category, singleResultValue);

						if (labelTexts.Count > 0) {
							using (ctx.UseFont(LabelFont)) {
								var renderHorizontally = true;
								// Labels may take at most 40% of the panel's inner width and
								// height, e.g. 200 of a 500-pixel-wide panel.
								var maxWidth = panel.InnerBounds.Width * 0.4f;
								var maxHeight = panel.InnerBounds.Height * 0.4f;

								var referenceLineModel = FittingModel as ReferenceLineFittingModel;
								if (referenceLineModel != null && !referenceLineModel.IsDisplayedHorizontally) {
									renderHorizontally = false;
								}

								var label = ReferenceItemLabel.Create(
									labelTexts,
									ctx,
									maxWidth,
									maxHeight,
									panel.ViewContext.ContainerBox.Color,
									panel.ViewContext.ContainerBox.GetBackgroundColorInHierarchy(),
									renderHorizontally);

								// A label that cannot be placed is dropped; the curve is still
								// drawn without it.
								if (labelPlacer.PlaceLabel(label)) {
									referenceCurve.Label = label;
								}
							}
						}

						referenceCurves.Add(referenceCurve);

						foreach (var warning in singleResultValue.Warnings) {
							context.PlotIssues.Report(FittingModel.TypeId.DisplayName, warning, SeverityRank.Notification,
								GetFeaturedName(result.Category), new CurveVisualizationIssueIndicator(panel.OuterBounds, referenceCurve.Segments, color, Width, LineStyle));
						}
					} catch (ExpressionException x) {
						PanelVisualizationIssueIndicator indicator = null;
						// An issue indicator outlining the panel is only added when the plot is
						// trellised, where it identifies which panel failed.
						if (context.PlotLayout.IsTrellising)
							indicator = new PanelVisualizationIssueIndicator(panel.OuterBounds);
						context.PlotIssues.Report(FittingModel.TypeId.DisplayName, ExceptionHelper.GetUserMessage(x) ?? Resources.CurveFittingEvaluationErrorTitle,
							SeverityRank.Notification, GetFeaturedName(result.Category), indicator);
					}
				}

				foreach (string error in curveResult.Errors) {
					PanelVisualizationIssueIndicator indicator = null;
					if (context.PlotLayout.IsTrellising)
						indicator = new PanelVisualizationIssueIndicator(panel.OuterBounds);
					context.PlotIssues.Report(FittingModel.TypeId.DisplayName, error, SeverityRank.Notification, GetFeaturedName(result.Category), indicator);
				}
			}
		}

		private string GetFeaturedName(int category) {
			// A negative category means no feature, so the plain display name is used.
			if (category >= 0) {
				string description = FittingModel.GetFeatureDescription(category);
				if (!String.IsNullOrEmpty(description)) {
					return Localization.FormatInvariant("{0} ({1})", DisplayName, description);
				}
			}
			return DisplayName;
		}

		/// <summary>
		/// For internal use only.
		/// 
		/// Generate the tooltip text for this curve. If the function returns null the default text will be used,
		/// otherwise that text will be used and replace ALL curve tooltips.
		///  </summary>
		[Protected]
		// Protected, because the tooltip text is serialized, so white can't refactor
		[DoNotUseOutsideAssembly]
		// DoNotUse... because we can't promise this signature
		internal IList<string> GenerateTooltipText(int category, ResultValueCollection resultValues) {
			// A non-null list from the fitting model replaces every detail-based tooltip, even
			// when empty.
			IList<string> tooltips = FittingModel.GenerateTooltipText(this, category, resultValues);
			if (tooltips != null) {
				return tooltips;
			}
			tooltips = new List<string>();
			foreach (ReferenceDetailItem curveDetailItem in curveDetailCollection) {
				if (curveDetailItem.ShowInTooltip) {
					string tooltipText = curveDetailItem.GetTooltipText(category, resultValues);
					if (!String.IsNullOrEmpty(tooltipText)) {
						tooltips.Add(tooltipText);
					}
				}
			}
			return tooltips;
		}

		/// <summary>
		/// For internal use only.
		/// 
		/// Generate the label text for this curve. If the function returns null the default text will be used,
		/// otherwise that text will be used and replace ALL curve labels.
		///  </summary>
		[Protected]
		// Protected, because the label text is serialized, so white can't refactor
		[DoNotUseOutsideAssembly]
		// DoNotUse... because we can't promise this signature
		internal IList<string> GenerateLabelText(int category, ResultValueCollection resultValues) {
			// A non-null list from the fitting model replaces every detail-based label, even when
			// empty; an empty result skips label creation in LayoutCurve.
			IList<string> labels = FittingModel.GenerateLabelText(this, category, resultValues);
			if (labels != null) {
				return labels;
			}
			labels = new List<string>();
			foreach (ReferenceDetailItem curveDetailItem in curveDetailCollection) {
				if (curveDetailItem.ShowInLabel) {
					string labelText = curveDetailItem.GetLabelText(category, resultValues);
					if (!String.IsNullOrEmpty(labelText)) {
						labels.Add(labelText);
					}
				}
			}
			return labels;
		}

		void IPlot2dLayer.OnRenderPanelLabels(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel) {
			object referenceCurvesObject = null;
			if (panel.CustomProperties.TryGetValue(ReferenceCurveLayoutId, out referenceCurvesObject)) {
				using (ctx.UseFont(LabelFont)) {
					var referenceCurves = referenceCurvesObject as List<DeviceReferenceCurve>;
					// Labels are rendered in a separate pass from the curves, with the same font
					// used when they were measured during layout.
					foreach (DeviceReferenceCurve referenceCurve in referenceCurves) {
						if(referenceCurve.Label != null)
							referenceCurve.Label.Render(ctx);
					}
				}
			}
		}

		void IPlot2dLayer.OnRenderPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel) {
			object referenceCurvesObject = null;
			if (panel.CustomProperties.TryGetValue(ReferenceCurveLayoutId, out referenceCurvesObject)) {
				var referenceCurves = referenceCurvesObject as List<DeviceReferenceCurve>;

				Debug.Assert(referenceCurves != null);
				using (ctx.UseAntiAlias(FittingModel.UseAntiAlias())) {
					foreach (DeviceReferenceCurve referenceCurve in referenceCurves) {
						using (SfPen pen = LineStyleRenderer.CreatePen(referenceCurve.Color, Width, LineStyle)) {
							foreach (IList<PointF> segment in referenceCurve.Segments) {
								// A segment of fewer than two points cannot form a line and is
								// skipped.
								if (segment.Count >= 2) {
									using (var path = new SfGraphicsPath()) {
										var points = new PointF[segment.Count];
										segment.CopyTo(points, 0);

										if (panel.IsTransposed) {
											// Points are stored untransposed; transposition
											// happens on a copy just before drawing so picking and
											// labels keep the stored layout.
											Plot2dPanel.Transpose(points);
										}
										if (LineStyle == LineStyle.Dash || LineStyle == LineStyle.Dot) {
											// De dashade linjerna ska fortsätta snyggt in genom kanten på rutan 
											// därför utökas clippregionen med dashning- och width åt varje sidan.
											var clipRectangle = ctx.CurrentClip;
											// Dashed and dotted lines are clipped to a rectangle
											// enlarged by the pen width on every side, so the dash
											// pattern runs on past the edge instead of restarting
											// at it; e.g. width 3 grows a 100×80 clip to 106×86.
											clipRectangle.Inflate(Width, Width);

											var parts = CohenSutherland.Clip(points, clipRectangle);

											foreach (var part in parts) {
												path.AddLines(part);
											}
										}
										else {
											path.AddLines(points);
										}
										
										// In low resolution displays a vertical line might be split between two lines in the pixels. Having an offset solves this problem.
										if (points.Length == 2 && points[0].X == points[1].X && pen.Width == 2) {
											ctx.DrawPath(pen, path, new PointF(1f, 0f));
										} else {
											ctx.DrawPath(pen, path);
										}
										
									}
								}
							}
						}
					}
				}
			}
		}

		void IPlot2dLayer.OnPickPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo) {
			object referenceCurvesObject = null;
			if (panel.CustomProperties.TryGetValue(ReferenceCurveLayoutId, out referenceCurvesObject)) {
				var referenceCurves = referenceCurvesObject as List<DeviceReferenceCurve>;
				// The pick hit area is a 4×4 square centred on the pointer.
				RectangleF pickRect = new RectangleF(pickInfo.Position.X - 2, pickInfo.Position.Y - 2, 4, 4);
				if (panel.IsTransposed) {
					// Swapping X/Y and width/height maps the pick area into the untransposed
					// coordinates in which segments are stored.
					pickRect = new RectangleF(pickRect.Y, pickRect.X, pickRect.Height, pickRect.Width);
				}
				foreach (DeviceReferenceCurve referenceCurve in referenceCurves) {
					foreach (IList<PointF> segment in referenceCurve.Segments) {
						for (int i = 0; i < segment.Count - 1; i++) {
							PointF p1 = segment[i];
							PointF p2 = segment[i + 1];
							Segment seg = new Segment(p1, p2);
							if (seg.IsValid) {
								if (seg.Intersection(pickRect)) {
									List<IPlotDetail> details = new List<IPlotDetail>();
									foreach (string s in GenerateTooltipText(referenceCurve.Category, referenceCurve.ResultValues)) {
										details.Add(new TextPlotDetail(s, 100));
									}
									if (details.Count > 0) {
										ReferenceItemPickResult result =
											new ReferenceItemPickResult(details, ctx, pickInfo.Position, DocumentNodeId.ToString());
										pickInfo.SetResult(result);
									}

									// The first segment hit ends picking, even when no tooltip
									// text produced a result, so no label is considered
									// afterwards.
									return;
								}
							}
						}
					}
				}

				foreach (DeviceReferenceCurve referenceCurve in referenceCurves) {
					if (referenceCurve.Label != null) {
						// A label is only pickable when its text was truncated and nothing else
						// has already set a pick result.
						if (referenceCurve.Label.Truncated && !pickInfo.HasValue) {
							if (referenceCurve.Label.Bounds.Contains(pickInfo.Position)) {
								pickInfo.SetResult(referenceCurve.Label);
								return;
							}
						}
					}
				}
			}
		}

		bool IPlot2dLayer.Valid {
			get { return true; }
		}

		internal Color GetColor(Box containerBox) {
			return (ColorInfo ?? containerBox.Color).ToColor();
		}

		private void CreateDefaultCurveDetails() {
			// Clearing first leaves exactly the three default details: name, expression and
			// expression with values.
			curveDetailCollection.Clear();
			curveDetailCollection.Add(new CurveNameReferenceItemDetail());
			curveDetailCollection.Add(new CurveExpressionReferenceItemDetail());
			curveDetailCollection.Add(new CurveExpressionWithValuesReferenceItemDetail());
		}

		private SfFont LabelFont {
			get {
				FittingModelCollection collection = Context.GetAncestor<FittingModelCollection>();
				// Falls back to the default font when no FittingModelCollection ancestor exists.
				SfFont font = FontGlobals.DefaultFont;
				if (collection != null) {
					font = collection.LabelFontInternal;
				}
				return font;
			}
		}

		/// <summary>
		/// For internal use only
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void GetActiveRanges(Axis target, IList<Range> ranges, int feature, bool forcePositive) {
			FittingModel.GetActiveRanges(this, target, ranges, feature, forcePositive);
		}
	}
}
