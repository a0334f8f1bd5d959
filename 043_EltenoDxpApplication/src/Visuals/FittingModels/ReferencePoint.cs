/*
 * Places one marker per curve-fit result component of the ancestor fitting model, at an x/y
 * position obtained by evaluating two column expressions, and acts as a layer in a 2D plot.
 * Styling, expressions and names are undoable document properties written by GetObjectData and
 * read back by the serialization constructor. Parsed expressions, the display name and the active
 * axis ranges are runtime properties that recompute when the properties named in their triggers
 * change. OnLayoutPanel builds a list of device points and stores it in the panel's
 * CustomProperties under this node's id; OnRenderPanel, OnRenderPanelLabels and OnPickPanel read
 * that list back, so layout has to run for a panel before they do anything there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// Allows the user to plot a point specified by expressions returning numeric scalar values.
	/// </summary>
	[PersistenceVersion(17, 0)]
	[Serializable]
	[ApiVersion("2.1.0")]
	public sealed class ReferencePoint : DocumentNode, IPlot2dLayer
	{
		/// <summary>
		/// Contains constants with property names for <see cref="ReferencePoint"/>.
		/// </summary>
		[ApiVersion("2.1.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The property name for the color of the reference point.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Color = CreateStyledPropertyName<ColorInfo>("Color", Elteno.Dxp.Framework.Styles.ColorInfo.Red);

			/// <summary>
			/// The property name for the visible state of the reference point.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Visible = CreatePropertyName("Visible");

			/// <summary>
			/// The property name for the size property of the reference point (0-100).
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Size = CreatePropertyName("Size");

			/// <summary>
			/// The property name for the is background property of the reference point.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName IsBackground = CreatePropertyName("IsBackground");

			/// <summary>
			/// The property name for the marker shape of the reference point.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName MarkerShape = CreatePropertyName("MarkerShape");

			/// <summary>
			/// Gets the x expression for the reference point.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName XExpression = CreatePropertyName("XExpression");

			/// <summary>
			/// Gets the y expression for the reference point.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName YExpression = CreatePropertyName("YExpression");

			/// <summary>
			/// The property name for the collection of references associated with the reference point.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Details = CreatePropertyName("Details");

			/// <summary>
			/// The property name for the name of the reference point.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Name = CreatePropertyName("Name");

			/// <summary>
			/// The property name for the custom display name for the reference point.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName CustomDisplayName = CreatePropertyName("CustomDisplayName");

			/// <summary>
			/// The property name for the display name of the reference point. Combines having both <see cref="Name"/> and <see cref="CustomDisplayName"/>.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName DisplayName = CreatePropertyName("DisplayName");

			/// <summary>
			/// Fallback name shown by DisplayName whenever CustomDisplayName is null or empty; it
			/// is set from the constructor's displayName argument.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName AutoDisplayName = CreatePropertyName("AutoDisplayName");

			/// <summary>
			/// The property name for the affect axis ranges property of the reference point.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName AffectAxisRanges = CreatePropertyName("AffectAxisRanges");

			/// <summary>
			/// Runtime-only property holding the extents of the evaluated point values across all
			/// fitting results, one x/y pair per feature.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName ActiveRanges = CreatePropertyName("ActiveRanges");

			/// <summary>
			/// Stored in the range 0 to 1 (enforced by the Transparency setter) and persisted only
			/// from persistence version 17 on.
			/// </summary>
			internal static readonly PropertyName Transparency = CreatePropertyName("Transparency");

			/// <summary>
			/// The same property name object as Color, cast to its styled type so
			/// GetNullableProperty and SetNullableProperty can use it; the cast relies on Color
			/// being created through CreateStyledPropertyName&lt;ColorInfo&gt;.
			/// </summary>
			internal static readonly StyledPropertyName<ColorInfo> ColorInfo = (StyledPropertyName<ColorInfo>)Color;
		}

		// Some properties are computed from others. We keep the persisted backing store private and expose the dependant variable.
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Not persisted; the value is recomputed from XExpression by ParsedXExpressionCompute
			/// whenever ParsedXExpressionTrigger fires.
			/// </summary>
			public static readonly PropertyName ParsedXExpression = CreatePropertyName("ParsedXExpression");
			public static readonly PropertyName ParsedYExpression = CreatePropertyName("ParsedYExpression");
		}

		/// <summary>
		/// Snap tolerance passed to MarkerShape.HitTest when picking markers in OnPickPanel.
		/// </summary>
		const float LineShapeSnapDistance = 2.0f;

		/// <summary>
		/// Undoable properties are persisted; the fields marked NonSerialized below are runtime
		/// properties that InitRuntimeProperties rebuilds in both constructors.
		/// </summary>
		private readonly UndoableProperty<bool> visible;
		private readonly UndoableProperty<float> size;
		private readonly UndoableProperty<bool> isBackground;
		private readonly UndoableProperty<MarkerShape> markerShape;
		private readonly UndoableProperty<string> xExpression;
		private readonly UndoableProperty<string> yExpression;
		private readonly UndoableProperty<string> name;
		private readonly UndoableProperty<string> customDisplayName;
		private readonly UndoableProperty<string> autoDisplayName;
		private readonly UndoableProperty<bool> affectAxisRanges;
		private readonly UndoableProperty<double> transparency;
		/// <summary>
		/// Read-only property: the collection instance is fixed, its items can change; the
		/// constructor seeds it with one point-name detail.
		/// </summary>
		private readonly ReferenceDetailItemCollection referenceItemDetailCollection;
		[NonSerialized]
		private readonly RuntimeProperty<RangePair[]> activeRanges;
		[NonSerialized]
		private readonly RuntimeProperty<ColumnExpressionParsed> parsedXExpression;

		[NonSerialized]
		private readonly RuntimeProperty<ColumnExpressionParsed> parsedYExpression;
		[NonSerialized]
		private readonly RuntimeProperty<string> displayName;

		/// <summary>
		/// Gets or sets the color of the reference point.
		/// </summary>
		public Color Color
		{
			[ApiVersion("2.1.0")]
			get
			{
				// Without an explicit ColorInfo the color comes from the trellis panel box path
				// created for this node.
				var containerBox = ColorInfo ?? Box.CreatePath(ContainmentModel.TrellisPanel, this).Color;
				return containerBox.ToColor();
			}
			[ApiVersion("2.1.0")]
			set
			{
				// Assigning Color.Empty clears the explicit color, so the getter falls back to the
				// container box color again.
				ColorInfo = value.IsEmpty ? (ColorInfo?)null : Elteno.Dxp.Framework.Styles.ColorInfo.FromColor(value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the reference point is visible.
		/// </summary>
		public bool Visible
		{
			[ApiVersion("2.1.0")]
			get
			{
				return visible.Value;
			}
			[ApiVersion("2.1.0")]
			set
			{
				visible.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the size of markers in units of percent of the plot panel (0-100).
		/// </summary>
		public float Size
		{
			[ApiVersion("2.1.0")]
			get
			{
				return size.Value;
			}
			[ApiVersion("2.1.0")]
			set
			{
				// Values outside 0 to 100 are rejected before the stored size changes.
				Robustness.ValidateArgumentRange("Size", 0, 100, value);
				size.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the cross hair is a background marker or not.
		/// </summary>
		/// <remarks>
		/// Background markers are drawn behind the data. This is important for preserving inspectable information in the visualization.
		/// </remarks>
		public bool IsBackground
		{
			[ApiVersion("2.1.0")]
			get
			{
				return isBackground.Value;
			}
			[ApiVersion("2.1.0")]
			set
			{
				isBackground.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the marker shape...
		/// </summary>
		public MarkerShape MarkerShape
		{
			[ApiVersion("2.1.0")]
			get
			{
				return markerShape.Value;
			}
			[ApiVersion("2.1.0")]
			set
			{
				markerShape.Value = value;
			}
		}

		/// <summary>
		/// Gets the x expression for the reference point.
		/// </summary>
		public string XExpression
		{
			[ApiVersion("2.1.0")]
			get
			{
				return xExpression.Value;
			}
			internal set
			{
				// Null is rejected here; an empty string passes and is handed to
				// ColumnExpressionParsed.Create as-is.
				Robustness.ValidateArgumentNotNull("XExpression", value);
				xExpression.Value = value;
			}
		}

		/// <summary>
		/// Gets the y expression for the reference point.
		/// </summary>
		public string YExpression
		{
			[ApiVersion("2.1.0")]
			get
			{
				return yExpression.Value;
			}
			internal set
			{
				Robustness.ValidateArgumentNotNull("YExpression", value);
				yExpression.Value = value;
			}
		}

		/// <summary>
		/// Gets the details of the reference point.
		/// </summary>
		public ReferenceDetailItemCollection Details
		{
			[ApiVersion("2.1.0")]
			get
			{
				return this.referenceItemDetailCollection;
			}
		}

		/// <summary>
		/// Gets the name of the reference point.
		/// </summary>
		public string Name
		{
			[ApiVersion("2.1.0")]
			get
			{
				return this.name.Value;
			}
		}

		/// <summary>
		/// Gets or sets the custom display name of the reference point.
		/// </summary>
		/// <remarks>If <c>null</c>, the display name is equal to <see cref="Name"/>.</remarks>
		public string CustomDisplayName
		{
			[ApiVersion("2.1.0")]
			get
			{
				return this.customDisplayName.Value;
			}
			[ApiVersion("2.1.0")]
			set
			{
				this.customDisplayName.Value = value;
			}
		}

		/// <summary>
		/// Gets the display name of the reference point.
		/// </summary>
		public string DisplayName
		{
			[ApiVersion("2.1.0")]
			get
			{
				// Computed by DisplayNameCompute from CustomDisplayName and AutoDisplayName; it
				// has no setter.
				return this.displayName.Value;
			}
		}

		internal double Transparency
		{
			get
			{
				return this.transparency.Value;
			}
			set
			{
				// LayoutPoint passes 1 - Transparency into the marker's ColorInfo, so 0.25 here
				// becomes 0.75 there.
				Robustness.ValidateArgumentRange("value", 0.0, 1.0, value);
				this.transparency.Value = value;
			}
		}

		internal string AutoDisplayName
		{
			[DoNotUseOutsideAssembly]
			get
			{
				return this.autoDisplayName.Value;
			}
			[DoNotUseOutsideAssembly]
			set
			{
				this.autoDisplayName.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets whether this curve should affect axis expansion.
		/// </summary>
		public bool AffectAxisRanges
		{
			[ApiVersion("2.1.0")]
			get
			{
				return this.affectAxisRanges.Value;
			}
			[ApiVersion("2.1.0")]
			set
			{
				this.affectAxisRanges.Value = value;
			}
		}

		internal ColorInfo? ColorInfo
		{
			get
			{
				// Null means no explicit color; Color, GetColor and LayoutPoint then use a
				// container box color instead.
				return GetNullableProperty<ColorInfo>(PropertyNames.ColorInfo);
			}
			set
			{
				SetNullableProperty(PropertyNames.ColorInfo, value);
			}
		}

		[DoNotUseOutsideAssembly]
		internal FittingModel FittingModel
		{
			get
			{
				// Looked up from the node's ancestors on each access, so it reflects where the
				// node currently sits in the document.
				return Context.GetAncestor<FittingModel>();
			}
		}

		[DoNotUseOutsideAssembly]
		internal ColumnExpressionParsed ParsedXExpression
		{
			get
			{
				// Kept current by the runtime property machinery, which reparses whenever
				// XExpression changes.
				return this.parsedXExpression.Value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal ColumnExpressionParsed ParsedYExpression
		{
			get
			{
				return this.parsedYExpression.Value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal RangePair[] ActiveRanges
		{
			get
			{
				// Per-feature x/y extents computed by ActiveRanges_Compute.
				return this.activeRanges.Value;
			}
		}

		private Elteno.Dxp.Drawing.SfFont LabelFont
		{
			get
			{
				// Uses the enclosing collection's label font when the node lives inside a
				// FittingModelCollection, else the global default font.
				var fittingModelCollection = Context.GetAncestor<FittingModelCollection>();
				var fnt = Elteno.Dxp.Drawing.FontGlobals.DefaultFont;
				if (fittingModelCollection != null)
				{
					fnt = fittingModelCollection.LabelFontInternal;
				}
				return fnt;
			}
		}

		/// <summary>
		/// Key into panel.CustomProperties; using the node id keeps the layouts of several
		/// reference points on one panel apart.
		/// </summary>
		private string ReferencePointLayoutId => DocumentNodeId.ToString();

		/// <summary>
		/// Creates every persisted property with its default, then the runtime properties, whose
		/// triggers and computers read the persisted ones.
		/// </summary>
		internal ReferencePoint(string name, string displayName, string xExpression, string yExpression)
		{
			CreateProperty(PropertyNames.Visible, out this.visible, true);
			CreateProperty(PropertyNames.Size, out this.size, 3.5f);
			CreateProperty(PropertyNames.IsBackground, out this.isBackground, false);
			CreateProperty(PropertyNames.MarkerShape, out this.markerShape, new MarkerShape(MarkerType.Square));

			CreateProperty(PropertyNames.XExpression, out this.xExpression, xExpression);
			CreateProperty(PropertyNames.YExpression, out this.yExpression, yExpression);

			CreateProperty(PropertyNames.AffectAxisRanges, out this.affectAxisRanges, false);

			// An empty custom name counts as unset in DisplayNameCompute, so the displayName
			// argument is what shows initially.
			CreateProperty(PropertyNames.CustomDisplayName, out this.customDisplayName, string.Empty);

			CreateProperty(PropertyNames.AutoDisplayName, out this.autoDisplayName, displayName);
			CreateProperty(PropertyNames.Transparency, out transparency, 0);

			CreateReadOnlyProperty(PropertyNames.Details, new ReferenceDetailItemCollection(), out this.referenceItemDetailCollection);
			// Needs the Details collection created on the previous line, since it clears and fills
			// that collection.
			CreateDefaultPointDetails();

			CreateProperty(PropertyNames.Name, out this.name, name);

			// Runs last so the runtime properties find all the properties their triggers name
			// already created.
			InitRuntimeProperties(out this.activeRanges, out this.parsedXExpression, out this.parsedYExpression, out this.displayName);
		}

		/// <summary>
		/// Shared by both constructors; the out parameters let it assign the readonly runtime
		/// fields, which only a constructor may write.
		/// </summary>
		void InitRuntimeProperties(out RuntimeProperty<RangePair[]> activeRanges, out RuntimeProperty<ColumnExpressionParsed> parsedXExpression, out RuntimeProperty<ColumnExpressionParsed> parsedYExpression, out RuntimeProperty<string> displayName)
		{
			CreateRuntimeProperty(PropertyNames.ActiveRanges, out activeRanges, ActiveRanges_Trigger, ActiveRanges_Compute);
			CreateRuntimeProperty(PrivatePropertyNames.ParsedXExpression, out parsedXExpression, ParsedXExpressionTrigger, ParsedXExpressionCompute);
			CreateRuntimeProperty(PrivatePropertyNames.ParsedYExpression, out parsedYExpression, ParsedYExpressionTrigger, ParsedYExpressionCompute);
			CreateRuntimeProperty(PropertyNames.DisplayName, out displayName, DisplayNameTrigger, DisplayNameCompute);
		}

		/// <summary>
		/// Declares that ParsedXExpression depends on XExpression alone.
		/// </summary>
		static readonly StatelessDependencyDeclarer ParsedXExpressionTrigger = ParsedXExpressionTrigger_;

		static Trigger ParsedXExpressionTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.XExpression);
		}

		static readonly StatelessDependencyDeclarer ParsedYExpressionTrigger = ParsedYExpressionTrigger_;

		static Trigger ParsedYExpressionTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.YExpression);
		}

		static readonly StatelessDependencyDeclarer DisplayNameTrigger = DisplayNameTrigger_;

		static Trigger DisplayNameTrigger_(DocumentNode node)
		{
			// DisplayName recomputes when either AutoDisplayName or CustomDisplayName changes;
			// Name is not part of this trigger.
			return Trigger.CreatePropertyTrigger(node, PropertyNames.AutoDisplayName, PropertyNames.CustomDisplayName);
		}

		static readonly StatelessPropertyComputer<ColumnExpressionParsed> ParsedXExpressionCompute = (node) =>
		{
			var referencePoint = (ReferencePoint)node;
			// Parses against the DataManager service found in this node's context.
			return ColumnExpressionParsed.Create(referencePoint.XExpression, referencePoint.Context.GetService<DataManager>());
		};

		static readonly StatelessPropertyComputer<ColumnExpressionParsed> ParsedYExpressionCompute = (node) =>
		{
			var referencePoint = (ReferencePoint)node;
			return ColumnExpressionParsed.Create(referencePoint.YExpression, referencePoint.Context.GetService<DataManager>());
		};

		static readonly StatelessPropertyComputer<string> DisplayNameCompute = (node) =>
		{
			var referencePoint = (ReferencePoint)node;
			// Example: custom "" and auto "Point 1" yields "Point 1"; custom "Ref" yields "Ref"
			// whatever the auto name is.
			if (!string.IsNullOrEmpty(referencePoint.CustomDisplayName))
			{
				return referencePoint.CustomDisplayName;
			}

			return referencePoint.AutoDisplayName;
		};

		static readonly StatelessDependencyDeclarer ActiveRanges_Trigger = ActiveRanges_Trigger_;

		static Trigger ActiveRanges_Trigger_(DocumentNode node)
		{
			// ActiveRanges recomputes when the ancestor fitting model's Results or ManualResults
			// change.
			return Trigger.CreatePropertyTrigger(((ReferencePoint)node).FittingModel, FittingModel.PropertyNames.Results, FittingModel.PropertyNames.ManualResults);
		}

		/// <summary>
		/// Evaluates both expressions for every component of every internal result; components
		/// where either fails to produce a value are skipped and do not widen any range.
		/// </summary>
		static readonly StatelessPropertyComputer<RangePair[]> ActiveRanges_Compute = (node) =>
		{
			var referencePoint = (ReferencePoint)node;
			var dataManager = referencePoint.FittingModel.Context.GetService<DataManager>();

			var featureMap = referencePoint.FittingModel.YAxis.FeatureMap;
			// Without a feature map there is a single y slot at index 0, and every result maps to
			// it.
			int featureCount = featureMap?.FeatureCount ?? 1;
			Range[] inactiveYRanges = new Range[featureCount];
			Range inactiveRange = Range.InvalidRange;
			foreach (ICurveFitResultContainer draw in referencePoint.FittingModel.InternalResults)
			{
				CurveFitResult cfr = draw.Result;
				int category = draw.Category;

				int yIndex = 0;
				if (featureMap != null)
				{
					yIndex = referencePoint.FittingModel.GetFeatureYMapperIndex(category);
				}

				// lastRange starts from the x range gathered so far and lastYRange from this
				// result's feature slot, so ranges keep growing across results.
				var lastRange = inactiveRange;
				var lastYRange = inactiveYRanges[yIndex];

				foreach (ResultValueCollection component in cfr.Results)
				{
					double? xValue = null;
					double? yValue = null;
					if (ReferenceCurveEvaluator.TryParseExpressionToValue(dataManager, referencePoint.ParsedXExpression, component, out xValue) &&
						ReferenceCurveEvaluator.TryParseExpressionToValue(dataManager, referencePoint.ParsedYExpression, component, out yValue))
					{
						// Each value becomes a zero-width range that Union widens; x values 2, 5
						// and 3 end as the range 2 to 5.
						Range rangeForScaling = new Range(xValue.Value, xValue.Value);
						Range yRangeForScaling = new Range(yValue.Value, yValue.Value);
						if (lastRange.IsValidRange)
						{
							lastRange = Range.Union(lastRange, rangeForScaling);
						}
						else
						{
							lastRange = rangeForScaling;
						}

						if (lastYRange.IsValidRange)
						{
							lastYRange = Range.Union(lastYRange, yRangeForScaling);
						}
						else
						{
							lastYRange = yRangeForScaling;
						}
					}
				}

				if (lastRange.IsValidRange)
				{
					if (inactiveRange.IsValidRange)
					{
						inactiveRange = Range.Union(lastRange, inactiveRange);
					}
					else
					{
						inactiveRange = lastRange;
					}
				}

				if (lastYRange.IsValidRange)
				{
					// Written back to the feature's slot; because lastYRange started from that
					// slot, results sharing a feature accumulate into one range.
					inactiveYRanges[yIndex] = lastYRange;
				}
			}
			// Every pair carries the same combined x range, with its own feature's y range: with
			// two features and x values over 1 to 4, both pairs hold x 1 to 4.
			RangePair[] ranges = new RangePair[featureCount];
			for (int i = 0; i < featureCount; i++)
			{
				ranges[i] = new RangePair(inactiveRange, inactiveYRanges[i]);
			}

			return ranges;
		};

		/// <summary>
		/// Layout result for one marker in one panel: device location, marker span, color, optional
		/// placed label and tooltip lines.
		/// </summary>
		private class DeviceReferencePoint
		{
			readonly ColorInfo color;
			readonly PointF location;
			readonly float span;
			ReferenceItemLabel label;
			readonly List<string> tooltipTexts;

			public ColorInfo Color => this.color;

			public PointF Location => this.location;

			public float Span => this.span;

			public RectangleF Bounds
			{
				get
				{
					// The square is centered on the location: span 10 at (50,50) gives a rectangle
					// from (45,45) of size 10 by 10.
					var bounds = new RectangleF(this.location, new SizeF(this.span, this.span));
					bounds.Offset(-this.span / 2, -this.span / 2);
					return bounds;
				}
			}

			public ReferenceItemLabel Label
			{
				get { return this.label; }
				set { this.label = value; }
			}

			public IList<string> TooltipTexts => this.tooltipTexts;

			public DeviceReferencePoint(PointF location, float span, ColorInfo color)
			{
				this.color = color;
				this.location = location;
				this.span = span;
				this.tooltipTexts = new List<string>();
			}
		}

		/// <summary>
		/// Reads the persisted properties, derives Transparency for older documents, then rebuilds
		/// the runtime properties that are never persisted.
		/// </summary>
		private ReferencePoint(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Visible, out this.visible);
			DeserializeProperty(info, context, PropertyNames.Size, out this.size);
			DeserializeProperty(info, context, PropertyNames.IsBackground, out this.isBackground);
			DeserializeProperty(info, context, PropertyNames.MarkerShape, out this.markerShape);

			DeserializeProperty(info, context, PropertyNames.XExpression, out this.xExpression);
			DeserializeProperty(info, context, PropertyNames.YExpression, out this.yExpression);

			DeserializeReadOnlyProperty(info, context, PropertyNames.Details, out this.referenceItemDetailCollection);

			DeserializeProperty(info, context, PropertyNames.Name, out this.name);
			DeserializeProperty(info, context, PropertyNames.CustomDisplayName, out this.customDisplayName);
			DeserializeProperty(info, context, PropertyNames.AutoDisplayName, out this.autoDisplayName);

			DeserializeProperty(info, context, PropertyNames.AffectAxisRanges, out this.affectAxisRanges);

			DeserializeProperty<ColorInfo>(info, context, PropertyNames.ColorInfo);

			var itemPersistenceVersion = GetPersistedVersion(info, context, typeof(ReferencePoint));
			// Before version 17 there is no Transparency entry, so it is derived from the alpha
			// channel of the persisted "Color" value.
			if (itemPersistenceVersion.IsLessThan(17, 0))
			{
				var perceivedColor = info.GetValue<Color>("Color");
				var transparency = Elteno.Dxp.Framework.Styles.ColorInfo.TransparencyFromAlpha(perceivedColor.A);
				CreateProperty(PropertyNames.Transparency, out this.transparency, transparency);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.Transparency, out this.transparency);
			}

			// Runtime properties are not serialized and must be recreated exactly as in the other
			// constructor.
			InitRuntimeProperties(out this.activeRanges, out this.parsedXExpression, out this.parsedYExpression, out this.displayName);
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Transparency is written as its own property, which is what the version 17 branch of
			// the serialization constructor reads.
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.visible);

			SerializeProperty(info, context, PropertyNames.ColorInfo);

			SerializeProperty(info, context, this.size);
			SerializeProperty(info, context, this.isBackground);
			SerializeProperty(info, context, this.markerShape);

			SerializeProperty(info, context, this.xExpression);
			SerializeProperty(info, context, this.yExpression);

			SerializeProperty(info, context, this.affectAxisRanges);
			SerializeProperty(info, context, this.customDisplayName);
			SerializeProperty(info, context, this.autoDisplayName);

			SerializeReadOnlyProperty(info, context, PropertyNames.Details, this.referenceItemDetailCollection);
			SerializeProperty(info, context, this.name);

			SerializeProperty(info, context, this.transparency);
		}

		/// <summary>
		/// IsBackground picks the layer, placing the marker behind or in front of the data.
		/// </summary>
		LayerType IPlot2dLayer.LayerType => IsBackground ? LayerType.Background : LayerType.Foreground;

		void IPlot2dLayer.OnLayoutPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel)
		{
			// Always reset the state for the panel since state is updated with each layout.
			var tempPoints = new List<DeviceReferencePoint>();
			// Stored before the visibility check, so a hidden point replaces the previous layout
			// with an empty list and render and pick draw or hit nothing.
			panel.CustomProperties[ReferencePointLayoutId] = tempPoints;
			if (!Visible) return;

			var labelPlacer = new ReferencePointLabelPlacer(panel.LabelPlacementBitmap);
			// The marker span is the midpoint of the size range derived from the Size percent and
			// the panel's outer size.
			var sizeRange = SizeUtilities.CalculateSizeRange(this.Size, panel.OuterBounds.Size, true);
			var span = (float)sizeRange.Midpoint;

			var dataManager = this.FittingModel.Context.GetService<DataManager>();

			// The label font is active during layout, so labels created there are sized with the
			// same font OnRenderPanelLabels later draws them with.
			using (ctx.UseFont(LabelFont))
			{
				// There may be multiple directly/inversed calculations per curve, where the
				// drawables are collected within results together with the category (drilldown).
				foreach (ICurveFitResultContainer result in this.FittingModel.GetResultForPanel(panel))
				{
					LayoutPoint(context, ctx, panel, tempPoints, labelPlacer, span, result, dataManager);
				}
			}
		}

		void LayoutPoint(Plot2dViewContext context, RenderContext renderContext, Plot2dPanel panel, List<DeviceReferencePoint> deviceReferencePoints, ReferencePointLabelPlacer referencePointLabelPlacer, float span, ICurveFitResultContainer result, DataManager dataManager)
		{
			// Explicit color first, else the container box color; the fitting model may then
			// replace it with a feature color for the category.
			ColorInfo color = ColorInfo ?? context.ContainerBox.Color;
			color = FittingModel.GetFeatureColor(result.Category, color);

			// Transparency 0 keeps full opacity, 1 gives none.
			ColorInfo transparentColor = new ColorInfo(color, (float)(1.0 - Transparency));

			var curveFitResult = result.Result;

			foreach (ResultValueCollection component in curveFitResult.Results)
			{
				try
				{
					double? xValue = null;
					double? yValue = null;
					// Stays PointF.Empty when an expression yields no value, and warnings below
					// are then reported with that empty point.
					PointF pt = PointF.Empty;
					if (ReferenceCurveEvaluator.TryParseExpressionToValue(dataManager, ParsedXExpression, component, out xValue) &&
					ReferenceCurveEvaluator.TryParseExpressionToValue(dataManager, ParsedYExpression, component, out yValue))
					{
						// The y mapping depends on the result's feature category; the x mapping is
						// the panel's shared one.
						var deviceMapper = FittingModel.GetFeatureYMapper(result.Category, panel);

						float x = panel.XDeviceMapper.MapToDevice(xValue.Value);
						float y = deviceMapper.MapToDevice(yValue.Value);

						pt = new PointF(x, y);

						var devicePoint = new DeviceReferencePoint(pt, span, transparentColor);

						// Labels and tooltips are built only for markers whose bounds touch the
						// panel; markers outside are still added to the list below.
						if (panel.OuterBounds.IntersectsWith(devicePoint.Bounds))
						{
							var labelText = new List<string>();
							foreach (ReferenceDetailItem item in Details)
							{
								if (item.ShowInLabel)
								{
									labelText.Add(item.GetLabelText(result.Category, component));
								}

								if (item.ShowInTooltip)
								{
									devicePoint.TooltipTexts.Add(item.GetTooltipText(result.Category, component));
								}
							}

							if (labelText.Count > 0)
							{
								// A label may take at most 40% of the inner panel width and
								// height.
								var label = ReferenceItemLabel.Create(labelText,
									renderContext, panel.InnerBounds.Width * 0.4f,
									panel.InnerBounds.Height * 0.4f,
									panel.ViewContext.ContainerBox.Color,
									panel.ViewContext.ContainerBox.GetBackgroundColorInHierarchy());

								// The label is kept only if the placer finds room for it;
								// otherwise the marker is drawn without one.
								if (referencePointLabelPlacer.PlaceLabel(pt, new SizeF(span, span), label))
								{
									devicePoint.Label = label;
								}
							}
						}

						deviceReferencePoints.Add(devicePoint);
					}

					// Data issues
					foreach (string error in component.Warnings)
					{
						// Each warning on the component becomes a notification pointing at this
						// marker.
						context.PlotIssues.Report(FittingModel.TypeId.DisplayName, error, SeverityRank.Notification, GetFeaturedName(result.Category),
						new PointVisualizationIssueIndicator(panel.OuterBounds, MarkerShape, color, pt, new SizeF(span, span)));
					}
				}
				catch (ExpressionException ex)
				{
					// A failing expression is reported for this component and the loop moves on to
					// the next one; the panel indicator is attached only when trellising.
					PanelVisualizationIssueIndicator indicator = null;
					if (context.PlotLayout.IsTrellising)
					{
						indicator = new PanelVisualizationIssueIndicator(panel.OuterBounds);
					}
					context.PlotIssues.Report(FittingModel.TypeId.DisplayName,
						ExceptionHelper.GetUserMessage(ex),
						SeverityRank.Notification,
						GetFeaturedName(result.Category),
						indicator);
				}
			}

			// Curve errors
			foreach (string error in curveFitResult.Errors)
			{
				// Curve errors are reported once per result, not per component.
				PanelVisualizationIssueIndicator indicator = null;
				if (context.PlotLayout.IsTrellising)
				{
					indicator = new PanelVisualizationIssueIndicator(panel.OuterBounds);
				}

				context.PlotIssues.Report(FittingModel.TypeId.DisplayName, error, SeverityRank.Notification, GetFeaturedName(result.Category), indicator);
			}
		}

		string GetFeaturedName(int category)
		{
			// A negative category means no feature, so the plain display name is used; otherwise
			// e.g. "Ref (Sample A)".
			if (category >= 0)
			{
				var description = FittingModel.GetFeatureDescription(category);
				if (!string.IsNullOrEmpty(description))
				{
					return Localization.FormatInvariant("{0} ({1})", DisplayName, description);
				}
			}
			return DisplayName;
		}

		void IPlot2dLayer.OnRenderPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel)
		{
			object temp = null;
			if (panel.CustomProperties.TryGetValue(ReferencePointLayoutId, out temp))
			{
				// The list placed here by OnLayoutPanel for this panel.
				var tempPoints = temp as List<DeviceReferencePoint>;
				foreach (DeviceReferencePoint point in tempPoints)
				{
					// Each marker is drawn anti-aliased with a renderer for the current
					// MarkerShape.
					using (ctx.UseAntiAlias(true))
					{
						var renderer = new MarkerShapeRenderer(MarkerShape);
						var attributes = new DrawableItemAttributes(point.Color, point.Location, new SizeF(point.Span, point.Span));
						renderer.Render(ctx.Graphics, attributes, ctx.Bounds);
					}
				}
			}
		}

		void IPlot2dLayer.OnRenderPanelLabels(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel)
		{
			object temp = null;
			if (panel.CustomProperties.TryGetValue(ReferencePointLayoutId, out temp))
			{
				var tempPoints = temp as List<DeviceReferencePoint>;

				// Labels are drawn with the same font used while they were created in layout.
				using (ctx.UseFont(LabelFont))
				{
					foreach (DeviceReferencePoint point in tempPoints)
					{
						if (point.Label != null)
						{
							point.Label.Render(ctx);
						}
					}
				}
			}
		}

		void IPlot2dLayer.OnPickPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo)
		{
			object temp = null;
			if (panel.CustomProperties.TryGetValue(ReferencePointLayoutId, out temp))
			{
				var tempPoints = temp as List<DeviceReferencePoint>;
				foreach (DeviceReferencePoint point in tempPoints)
				{
					// A result of exactly 0.0 is treated as a hit on this marker.
					double hitTest = MarkerShape.HitTest(pickInfo.Position, MarkerShape, point.Location, point.Span, LineShapeSnapDistance, 0.0f);
					if (hitTest == 0.0)
					{
						var tooltips = new List<IPlotDetail>();
						foreach (string message in point.TooltipTexts)
						{
							var tooltip = new TextPlotDetail(message, 100);
							tooltips.Add(tooltip);
						}

						if (tooltips.Count > 0)
						{
							var pick = new ReferenceItemPickResult(tooltips, ctx, pickInfo.Position, DocumentNodeId.ToString());
							pickInfo.SetResult(pick);
						}
						// The first hit marker ends picking, even when it has no tooltip lines, so
						// labels are not checked afterwards.
						return;
					}
				}

				// Second pass: only truncated labels are pickable, and only when no result has
				// been set yet.
				foreach (DeviceReferencePoint point in tempPoints)
				{
					if (point.Label != null && point.Label.Truncated && !pickInfo.HasValue)
					{
						if (point.Label.Bounds.Contains(pickInfo.Position))
						{
							pickInfo.SetResult(point.Label);
							return;
						}
					}
				}
			}
		}

		bool IPlot2dLayer.Valid
		{
			get
			{
				// The layer always reports itself valid.
				return true;
			}
		}

		/// <summary>
		/// Same fallback rule as the Color getter, but with the caller's container box.
		/// </summary>
		internal Color GetColor(Box containerBox)
		{
			var containerBox2 = ColorInfo ?? containerBox.Color;
			return containerBox2.ToColor();
		}

		void CreateDefaultPointDetails()
		{
			// Clearing first makes the call reset the details to the single default point-name
			// item.
			this.referenceItemDetailCollection.Clear();
			this.referenceItemDetailCollection.Add(new PointNameReferenceItemDetail());
		}
	}
}
