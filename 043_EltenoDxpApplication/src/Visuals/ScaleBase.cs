/*
 * Holds the settings of one chart scale and draws, measures and hit-tests it. Label orientation,
 * label visibility, maximum tick count and gridline visibility are undoable dictionaries keyed by
 * CategoryKey, each exposed through an indexed wrapper whose root value serves the whole scale.
 * The serialization constructor and GetObjectData convert these between the per-category form and
 * the single values of older formats. For drawing, BeginRender clears the per-scale items in the
 * Plot2dViewContext, and Render fills them with the chosen tick list, renderable scale and
 * rendered labels. Pick and gridline rendering then read those cached items, so they depend on
 * Render having run earlier in the same view pass. Row mappers come from an IRowMapperProvider
 * service, and the mapper's type selects between the continuous and the categorical code paths.
 */
using System;
using Shape = Elteno.Dxp.Application.Visuals.Styles.Shape;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using FontInfo = Elteno.Dxp.Framework.Styles.FontInfo;
using DrawingRectangle = System.Drawing.Rectangle;
using DrawingSize = System.Drawing.Size;
using DrawingSystemFonts = System.Drawing.SystemFonts;
using IDrawingFont = System.Drawing.Font;

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// Describes the common properties of a <see cref="ScaleAxis"/>.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(45, 0)]
	[PersistenceCompatibilityFieldRemoved(45, 0, "LabelOrientation", typeof(LabelOrientation))]
	[PersistenceCompatibilityFieldAdded(45, 0, "LabelOrientation", typeof(CategoryKey))]
	[PersistenceCompatibilityFieldRemoved(45, 0, "ShowLabels", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(45, 0, "ShowLabels", typeof(CategoryKey))]
	[PersistenceCompatibilityFieldRemoved(45, 0, "MaximumNumberOfTicks", typeof(int))]
	[PersistenceCompatibilityFieldAdded(45, 0, "MaximumNumberOfTicks", typeof(CategoryKey))]
	[PersistenceCompatibilityFieldRemoved(45, 0, "ShowGridlines", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(45, 0, "ShowGridlines", typeof(CategoryKey))]
	public abstract class ScaleBase : DocumentNode, IFormattingHost, IPlot2dPanelMapperProvider {
		/// <summary>
		/// The default maximum number of ticks in a Scale.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static int DefaultScaleMaximumNumberOfTicks = 20;
		internal const float TickMarkSize = 4.0f;
		/// <summary>
		/// Lower and upper bounds passed to every IndexedInt that wraps maximumNumberOfTicks, in
		/// both constructors.
		/// </summary>
		private const int MinNumberOfTicks = 2;
        private const int MaxNumberOfTicks = 1000;
        /// <summary>
        /// Undoable flag read by Render and Pick, which both return at once when it is false.
        /// </summary>
        private readonly UndoableProperty<bool> visible;
        /// <summary>
        /// Per-category label orientations. In formats older than 45.0 only one value was stored,
        /// and the deserializer puts it under CategoryKey.Empty.
        /// </summary>
        private readonly UndoableDictionary<CategoryKey, LabelOrientation> labelOrientation;
        private readonly UndoableDictionary<CategoryKey, bool> labels;
        private readonly UndoableDictionary<CategoryKey, int> maximumNumberOfTicks;
        private readonly UndoableDictionary<CategoryKey, bool> gridlines;
		private readonly UndoableProperty<ScaleModel> model;
		private readonly UndoableProperty<bool> ticksOnMidpoint;
		/// <summary>
		/// Created once as read-only properties and exposed through IFormattingHost. InitFrom and
		/// CopyIndexedProperties copy into them and never replace them.
		/// </summary>
		private readonly Formatting formatting;
		private readonly Formatting defaultFormatting;

		/// <summary>
		/// Read and written only by the obsolete LabelMode property; it is still persisted.
		/// </summary>
		private readonly UndoableProperty<ScaleLabelMode> labelMode;
		/// <summary>
		/// Alignment as constructed. The Alignment property rotates it when the host is transposed,
		/// and IsHorizontal reads this raw field.
		/// </summary>
		private readonly Alignment alignment;
		/// <summary>
		/// Only persisted and restored here; nothing in this class reads it otherwise.
		/// </summary>
		private readonly string name;

        /// <summary>
        /// Not serialized, so both constructors rebuild these wrappers over the restored
        /// dictionaries. Being readonly, they can only be assigned there.
        /// </summary>
        [NonSerialized] private readonly IndexedInt indexedMaximumNumberOfTicks;
        [NonSerialized] private readonly IndexedBool indexedLabels;
        [NonSerialized] private readonly IndexedLabelOrientation indexedLabelOrientation;
        [NonSerialized] private readonly IndexedBool indexedGridlines;

        #region Property Names
		/// <summary>
		/// Describes the available property names in ScaleBase.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Gets the name of the LabelOrientation property.
			/// </summary>
			/// <remarks>
			/// <see cref="ScaleBase.LabelOrientation"/>.
			/// </remarks>
		    [ApiVersion("2.0")]
            public static readonly PropertyName LabelOrientation = CreatePropertyName("LabelOrientation");

			/// <summary>
			/// Gets a value that indicates whether tick labels are displayed.
			/// </summary>
			/// <remarks>
			/// <see cref="ScaleBase.ShowLabels"/>.
			/// </remarks>
		    [ApiVersion("2.0")]
            public static readonly PropertyName ShowLabels = CreatePropertyName("ShowLabels");

			/// <summary>
			/// Gets a value that indicates the maximum number of tick labels (default is 20).
			/// </summary>
			/// <remarks>
			/// <see cref="ScaleBase.MaximumNumberOfTicks"/>.
			/// </remarks>
		    [ApiVersion("2.0")]
            public static readonly PropertyName MaximumNumberOfTicks = CreatePropertyName("MaximumNumberOfTicks");

			/// <summary>
			/// Gets the name of the Font property.
			/// </summary>
			/// <remarks>
			/// <see cref="ScaleBase.Font"/>.
			/// </remarks>
		    [ApiVersion("2.0")]
            public static readonly PropertyName Font = new FontPropertyName("Font", FontCategory.ScaleLabels);

			/// <summary>
			/// Gets the name of the ShowGridlines property.
			/// </summary>
			/// <remarks>
			/// <see cref="ScaleBase.ShowGridlines"/>.
			/// </remarks>
		    [ApiVersion("2.0")]
            public static readonly PropertyName ShowGridlines = CreatePropertyName("ShowGridlines");

			#region Internal property names. These might never be needed.

			internal static readonly PropertyName Model = CreatePropertyName("ScaleModel");
			internal static readonly PropertyName TicksOnMidpoint = CreatePropertyName("TicksOnMidpoint");

			#endregion

			#region Stuff that should have been in the base class.

			/// <summary>
			/// Gets a value that indicates whether the tick labels should be reversed or not.
			/// </summary>
			[Obsolete("Use ScaleAxis.Reversed instead.")]
			[EditorBrowsable(EditorBrowsableState.Never)]
            [ApiVersion("2.0")]
            public static readonly PropertyName Reverse = CreatePropertyName("Reverse");
           
			/// <summary>
			/// Gets a value indicating whether this axis is visible or not.
			/// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Visible = CreatePropertyName("Visible");

			/// <summary>
			/// Gets a value indicating the span of the scale.
			///  </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Span = CreatePropertyName("Span");

			/// <summary>
			/// Gets the name of the LabelMode property.
			/// </summary>
			/// <remarks>
			/// <see cref="ScaleBase.LabelMode"/>.
			/// </remarks>
            [ApiVersion("2.1.0")]
            [Obsolete("This property name is not used.")]
            [EditorBrowsable(EditorBrowsableState.Never)]
			public static readonly PropertyName LabelMode = CreatePropertyName("LabelMode");

			#endregion
		}

		/// <summary>
		/// Keys used only to persist the alignment, name and the two Formatting objects. They stay
		/// out of the public PropertyNames set.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			public static readonly PropertyName Alignment = CreatePropertyName("Alignment");
			public static readonly PropertyName Name = CreatePropertyName("Name");
			public static readonly PropertyName Formatting = CreatePropertyName("Formatting");
			public static readonly PropertyName DefaultFormatting = CreatePropertyName("DefaultFormatting");
		}
		#endregion

		[DoNotUseOutsideAssembly]
		internal ScaleBase(string name, Alignment alignment) {
			// Each indexed wrapper is built right after its dictionary because it wraps that
			// instance. Setting RootValue then gives the defaults: horizontal labels, labels and
			// gridlines shown, and the current DefaultScaleMaximumNumberOfTicks.
			CreateProperty(PropertyNames.Visible, out visible, true);
			CreateProperty(PropertyNames.LabelOrientation, out labelOrientation);
			indexedLabelOrientation = new IndexedLabelOrientation(labelOrientation);
            indexedLabelOrientation.RootValue = LabelOrientation.Horizontal;
            CreateProperty(PropertyNames.ShowLabels, out labels);
            indexedLabels = new IndexedBool(labels);
            indexedLabels.RootValue = true;
            CreateProperty(PropertyNames.ShowGridlines, out gridlines);
            indexedGridlines = new IndexedBool(gridlines);
            indexedGridlines.RootValue = true;
			CreateProperty(PropertyNames.Model, out model, ScaleModel.Automatic);
			CreateProperty(PropertyNames.TicksOnMidpoint, out ticksOnMidpoint, true);
			CreateProperty(PropertyNames.LabelMode, out labelMode, ScaleLabelMode.Value);
			CreateReadOnlyProperty(PrivatePropertyNames.Formatting, new Formatting(), out formatting);
			CreateReadOnlyProperty(PrivatePropertyNames.DefaultFormatting, new Formatting(), out defaultFormatting);
			this.alignment = alignment;
			this.name = name;
            CreateProperty(PropertyNames.MaximumNumberOfTicks, out maximumNumberOfTicks);
            // Bounds 2 and 1000 go to the wrapper. How out-of-range values are handled is left to
            // IndexedInt.
            indexedMaximumNumberOfTicks = new IndexedInt(maximumNumberOfTicks, MinNumberOfTicks, MaxNumberOfTicks);
            indexedMaximumNumberOfTicks.RootValue = ScaleBase.DefaultScaleMaximumNumberOfTicks;
            // Both constructors call this, so deserialized nodes get the same event relay as new
            // ones.
            InitRuntimeNodes();
		}

		private void InitRuntimeNodes() {
			// Relays change events for the obsolete Reverse name from the Reversed property of the
			// nearest ScaleAxisBase ancestor. With no such ancestor the trigger never fires.
			CreateEventRelay(
				PropertyNames.Reverse,
				a => {
					var scaleAxis = Context.GetAncestor<ScaleAxisBase>();
					return scaleAxis != null ? Trigger.CreatePropertyTrigger(scaleAxis, ScaleAxisBase.PropertyNames.Reversed) : Trigger.NeverTrigger;
				},
				EventRelayMode.PropagateEventsInAffectedViews);
		}

		#region Public properties

		/// <summary>
		/// Gets or sets the orientation of the labels along this scale.
		/// </summary>
		public LabelOrientation LabelOrientation {
			[ApiVersion("2.0")]
			get {
                // Root value only. Per-category values are reached through
                // IndexedLabelOrientation.
                return this.indexedLabelOrientation.RootValue;
			}
			[ApiVersion("2.0")]
			set {
                this.indexedLabelOrientation.RootValue = value;
			}
		}
        /// <summary>
        /// Gets or sets the orientation of labels 
        /// on the different categories of this scale.
        /// </summary>
        public IndexedLabelOrientation IndexedLabelOrientation {
            [ApiVersion("10.9.0")]
            get { return this.indexedLabelOrientation; }
        }

        /// <summary>
        /// An empty key means the whole scale and sets the root value. Any other key sets only that
        /// category's entry. SetShowLabels, SetMaximumNumberOfTicks and SetShowGridlines follow the
        /// same rule.
        /// </summary>
        internal void SetLabelOrientation(CategoryKey key, LabelOrientation value) {
            if (key.IsEmpty) {
                this.LabelOrientation = value;
            } else {
                this.IndexedLabelOrientation[key] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether tick labels are displayed along this scale.
        /// </summary>
        public bool ShowLabels {
            [ApiVersion("2.0")]
            get {
                return this.indexedLabels.RootValue;
            }
            [ApiVersion("2.0")]
            set {
                this.indexedLabels.RootValue = value;
            }
        }
        /// <summary>
        /// Gets or sets a value that indicates whether tick labels are displayed 
        /// on the different categories of this scale.
        /// </summary>
        public IndexedBool IndexedShowLabels {
            [ApiVersion("10.9.0")]
            get { return this.indexedLabels; }
        }

        internal void SetShowLabels(CategoryKey key, bool value) {
            if (key.IsEmpty) {
                this.ShowLabels = value;
            } else {
                this.IndexedShowLabels[key] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates the maximum number of tick labels 
        /// that are displayed along this scale, when they overlap (default is 20).
        /// </summary>
        public int MaximumNumberOfTicks {
            [ApiVersion("2.0")]
            get {
                return this.indexedMaximumNumberOfTicks.RootValue;
            }
            [ApiVersion("2.0")]
            set {
                this.indexedMaximumNumberOfTicks.RootValue = value;
            }
        }
        /// <summary>
        /// Gets or sets a value that indicates the maximum number of tick labels 
        /// that are displayed on the different categories of this scale.
        /// </summary>
        public IndexedInt IndexedMaximumNumberOfTicks {
            [ApiVersion("10.9.0")]
            get { return this.indexedMaximumNumberOfTicks; }
        }

        internal void SetMaximumNumberOfTicks(CategoryKey key, int value) {
            if (key.IsEmpty) {
                this.MaximumNumberOfTicks = value;
            } else {
                this.IndexedMaximumNumberOfTicks[key] = value;
            }
        }

        /// <summary>
		/// Gets or sets the Font of the tick labels.
		/// Please use FontMetadata property instead, this is not supported on Linux.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use FontMetadata instead.")]
		public IDrawingFont Font {
			[ApiVersion("2.0")]
			get {
				// Reads through FontInternal, which goes through FontMetadata. So this getter,
				// FontMetadata and FontInternal all resolve the same stored font.
				return this.FontInternal.ConvertToSystemDrawing();
			}
			[ApiVersion("2.0")]
			set {
				// Converts to an SfFont and stores it through FontInternal, which ends in the
				// FontMetadata setter.
				this.FontInternal = value.ConvertToSfFont();
			}
		}

		/// <summary>
		/// Gets or sets the FontMetadata that describes how the text of the axis tick labels is presented.
		/// Please use this instead of the [Obsolete] Font property which does not work in Linux.
		/// </summary>
		/// <remarks>A <see cref="FontMetadata"/> can only be set to a value that represents an explicitly set font.</remarks>
		public FontMetadata FontMetadata
		{
			[ApiVersion("12.5.0")]
			get { return this.GetFontInfo(PropertyNames.Font, ContainmentModel.ScaleArea[ContainmentModel.VisualContent]).ToMetadata(); }
			[ApiVersion("12.5.0")]
			set
			{
				// Null is rejected before conversion. The result is written to the nullable
				// FontInfo property that Render checks.
				Robustness.ValidateArgumentNotNull("value", value);
				this.FontInfo = value.ToFontInfo();
			}
		}

		internal SfFont FontInternal
		{
			get
			{
                // Round-trips through the metadata so the cached font matches what FontMetadata
                // reports.
                return FontMetadata.ToFontInfo().ToCachedFont();
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				// Wraps the font in a FontInfo and sets it through FontMetadata, so the null check
				// and the storage path are shared.
				this.FontMetadata = new FontInfo(value).ToMetadata(); ;
			}
        }

        /// <summary>
        /// Gets or sets a value that indicates whether gridlines are displayed along this scale.
        /// </summary>
        public bool ShowGridlines {
            [ApiVersion("2.0")]
            get {
                return this.indexedGridlines.RootValue;
            }
            [ApiVersion("2.0")]
            set {
                this.indexedGridlines.RootValue = value;
            }
        }
        /// <summary>
        /// Gets or sets a value that indicates whether gridlines are displayed 
        /// on the different categories of this scale.
        /// </summary>
        public IndexedBool IndexedShowGridlines {
            [ApiVersion("10.9.0")]
            get { return this.indexedGridlines; }
        }

        internal void SetShowGridlines(CategoryKey key, bool value) {
            if (key.IsEmpty) {
                this.ShowGridlines = value;
            } else {
                this.IndexedShowGridlines[key] = value;
            }
        }

        /// <summary>
		/// Gets or sets the label mode of this scale.
		/// </summary>
		[Obsolete("This property is not used.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ScaleLabelMode LabelMode {
			[ApiVersion("2.1.0")]
			get { return this.labelMode.Value; }
			[ApiVersion("2.1.0")]
			set { this.labelMode.Value = value; }
		}
		#endregion

		#region Internal properties

		/// <summary>
		/// Gets the formatting for this scale.
		/// </summary>
		public Formatting Formatting { [ApiVersion("2.2.0")] get { return ((IFormattingHost)this).Formatting; } }

		[DoNotUseOutsideAssembly]
		internal bool TicksOnMidpoint {
			get { return ticksOnMidpoint.Value; }
			set { ticksOnMidpoint.Value = value; }
		}

		internal ScaleModel Model {
			get { return model.Value; }
			set { model.Value = value; }
		}

		[DoNotUseOutsideAssembly]
		internal virtual ScaleLabelLayout LabelLayoutInternal {
			// The base layout makes GetMaximumNumberOfTicks use the configured
			// MaximumNumberOfTicks. An override returning any other layout gets
			// DefaultScaleMaximumNumberOfTicks instead.
			get { return ScaleLabelLayout.MaximumNumberOfTicks; }
		}

		#endregion

		#region Obsolete/deprecated properties
		/// <summary>
		/// Should the tick labels be reversed or not?
		/// </summary>
		[Obsolete("Use ScaleAxis.Reversed instead.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool Reverse {
			[ApiVersion("2.0")]
			get {
				// The property is now on ScaleAxisModel instead.
				var scaleAxis = Context.GetAncestor<ScaleAxisBase>();
				// Reports false when there is no ScaleAxisBase ancestor. The setter below does
				// nothing in that case.
				return scaleAxis != null && scaleAxis.Reversed;
			}
			[ApiVersion("2.0")]
			set {
				var scaleAxis = Context.GetAncestor<ScaleAxisBase>();
				if (scaleAxis != null) {
					scaleAxis.Reversed = value;
				}
			}
		}
		#endregion

		/// <summary>
		/// Works only on the root orientation. Any value other than Horizontal becomes Horizontal.
		/// </summary>
		internal void ToggleLabelOrientation() {
			if (this.LabelOrientation == LabelOrientation.Horizontal)
				this.LabelOrientation = LabelOrientation.Vertical;
			else
				this.LabelOrientation = LabelOrientation.Horizontal;
		}

		/// <summary>
		/// Draws the scale's base line across the panel's full extent, on one edge of the scale
		/// area. Bottom uses the area's top edge, Left its right edge, Top its bottom edge and
		/// Right its left edge.
		/// </summary>
		internal static void RenderScaleLine(RenderContext ctx, RectangleF panelBounds, DrawArea drawArea, Alignment scaleAlignment) {
			var box = drawArea.Box;
			// A styled shape is used only when the box is named "scale-area".
			var shape = box != null && box.Name.Equals("scale-area") ? new Shape(ContainmentModel.ScaleLine, box, null) : null;
			var outerBounds = drawArea.OuterBounds;

			// When the box is not named scale-area, the line is drawn with the box colour. A null
			// box draws no line.
			using (var lineDrawingPen = shape != null ? shape.CreateStrokePen() : box != null ? new SfPen(box.Color.ToColor()) : null) {
				if (lineDrawingPen != null) {
					switch (scaleAlignment) {
						case Alignment.Bottom:
							ctx.DrawLine(lineDrawingPen, panelBounds.X, outerBounds.Y, panelBounds.Right, outerBounds.Y);
							break;
						case Alignment.Left:
							ctx.DrawLine(lineDrawingPen, outerBounds.Right, panelBounds.Y, outerBounds.Right, panelBounds.Bottom);
							break;
						case Alignment.Top:
							ctx.DrawLine(lineDrawingPen, panelBounds.X, outerBounds.Bottom, panelBounds.Right, outerBounds.Bottom);
							break;
						case Alignment.Right:
							ctx.DrawLine(lineDrawingPen, outerBounds.X, panelBounds.Y, outerBounds.X, panelBounds.Bottom);
							break;
						// Other alignments draw nothing. The using block still disposes the pen.
						default: return;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this axis is visible or not.
		/// </summary>
		public bool Visible {
			[ApiVersion("2.0")]
			get { return visible.Value; }
			[ApiVersion("2.0")]
			set { visible.Value = value; }
		}

		internal virtual Alignment Alignment {
			get {
				// When the host is transposed, the constructed alignment is rotated: Left to
				// Bottom, Right to Top, Top to Right and Bottom to Left. Any other value is
				// returned unchanged.
				IScaleAxisHost axisCollection = Context.GetService<IScaleAxisHost>();
				if (axisCollection != null && axisCollection.IsTransposed) {
					switch (this.alignment) {
						case Alignment.Left:
							return Alignment.Bottom;
						case Alignment.Right:
							return Alignment.Top;
						case Alignment.Top:
							return Alignment.Right;
						case Alignment.Bottom:
							return Alignment.Left;
					}
				}
				return this.alignment;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating the span of the scale in the non-data/categorical dimension, for example the height of an x-scale.
		/// When not set, the default span will vary depending on the panel size and the content of the scale.
		/// To clear the value and return an unset span please use <see cref="M:ScaleSpan.ClearValue"/>.
		/// Setting the span to a too small value might cause the tick labels not to fit/be rendered properly.
		/// Values that do not fit into these constraints will be ignored. Currently, these constraints are: 40px for y-scales, 23px for x-scales and 9px for colored axis.
		/// Trying to set span to a value outside these bounds will not work.  
		/// </summary>
		public virtual float Span {
			// The base getter and setter always throw, so OnResize, which assigns Span, works only
			// when a subclass overrides it.
			[ApiVersion("2.0")]
			get { throw new InvalidOperationException("Use Span property on Scale instead"); }
			[ApiVersion("2.0")]
			set { throw new InvalidOperationException("Use Span property on Scale instead"); }
		}

		/// <summary>
		/// Copies root values only, not per-category entries (CopyIndexedProperties does that).
		/// Model and TicksOnMidpoint are not copied.
		/// </summary>
		internal virtual void InitFrom(ScaleBase sourceScale) {
			this.FontInfo = sourceScale.FontInfo;
			this.LabelOrientation = sourceScale.LabelOrientation;
            this.MaximumNumberOfTicks = sourceScale.MaximumNumberOfTicks;
            this.ShowGridlines = sourceScale.ShowGridlines;
            this.ShowLabels = sourceScale.ShowLabels;
			this.Visible = sourceScale.Visible;
			this.Formatting.InitFrom(sourceScale.Formatting);
			this.DefaultFormatting.InitFrom(sourceScale.DefaultFormatting);
		}

		internal float GetPreferredSpan(RenderContext ctx, IScale scale) {
			// The scale font is made current so that measurement in the helpers uses it.
			using (ctx.UseFont(this.FontInternal)) {
				var mapper = ((IPlot2dPanelMapperProvider)this).RowMapper;
				// Continuous and discrete-value mappers are measured by ContinuousTickList except
				// in previews. A category mapper goes to HierarchicalScale. Every other case,
				// including a null mapper or a continuous mapper in preview, falls through to 0.
				if ((mapper is ContinuousRowMapper || mapper is DiscreteValueRowMapper) && ctx.RenderPurpose != RenderPurpose.Preview) {
					return ContinuousTickList.GetPreferredSpan(ctx, scale);
				}
				var mapper2 = mapper as CategoryMapper;
				if (mapper2 != null) {
					var scaleAxis = this.Context.GetAncestor<ScaleAxis>();
					return HierarchicalScale.GetPreferredSpan(ctx, mapper2, scale, scaleAxis);
				}
			}
			return 0;
		}

		/// <summary>
		/// Must run before Render in each pass. Clearing the tick list makes PickContinuousScale
		/// compute a fresh one, and the empty label list is what Render later appends to.
		/// </summary>
		internal void BeginRender(int pageIndex, Plot2dViewContext viewContext) {
			viewContext.Items.SetTickList(this, null);
			viewContext.Items.SetRenderableScale(this, null);
			viewContext.Items.SetRenderedLabels(this, new List<RenderedLabel>());
		}

		internal void Render(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper deviceMapper, Plot2dViewContext viewContext, ScaleRenderSettings scaleRenderSettings) {
			// An invisible scale draws nothing, and Pick likewise ignores it.
			if (!this.Visible)
				return;

			SfFont font;

			// An explicit, non-null FontInfo wins. Otherwise the draw area's box font is used,
			// unless there is no box, in which case the scale's own font is used anyway.
			if (drawArea.Box == null || (this.FontInfo.HasValue && !this.FontInfo.Value.IsNull)) {
				font = this.FontInternal;
			} else {
				font = drawArea.Box.CreateCachedFont();
			}

			var renderContext = ctx;
			var sfFont = font;
			var fontScope = renderContext.UseFont(sfFont);

			// The font scope is disposed in finally, which also covers the early return for an
			// invalid category range.
			try {
				var heatMap = this.Context.GetAncestor<HeatMap>();

				// No scale line is drawn for heat maps or when there are no panels. The first
				// panel's bounds set the line's length.
				if (panelList != null && panelList.Count > 0 && heatMap == null)
					RenderScaleLine(ctx, panelList[0].OuterBounds, drawArea, this.Alignment);

				var outerBounds = drawArea.OuterBounds;
				var mapper = ((IPlot2dPanelMapperProvider)this).RowMapper;
				if ((mapper is ContinuousRowMapper || mapper is DiscreteValueRowMapper) && ctx.RenderPurpose != RenderPurpose.Preview) {
					// Computes and caches the tick list and renderable scale once per pass.
					// Gridline rendering later reuses the same tick list.
					PickContinuousScale(ctx, deviceMapper, mapper, drawArea, viewContext, scaleRenderSettings);

					var renderableTickList = viewContext.Items.GetRenderableScale(this);

					if (renderableTickList != null) {
						var renderedLabels = renderableTickList.RenderScale(ctx, drawArea.Box, deviceMapper, outerBounds.Location);
						viewContext.Items.GetRenderedLabels(this).AddRange(renderedLabels);
					}
				}
				else if (mapper is CategoryMapper) {
					var categoryMapper = (CategoryMapper)mapper;
					// An invalid category range produces no labels, gridline helper or sort
					// arrows.
					if (!categoryMapper.ActiveCategoryRange.IsValidRange)
						return;

					if (!categoryMapper.IsEmpty) {
						var scaleAxis = this.Context.GetAncestor<ScaleAxis>();

						var renderedLabels = HierarchicalScale.RenderScale(ctx, outerBounds, drawArea.Box, new CategoricalRangeDeviceMapper(categoryMapper, deviceMapper), scaleAxis, this, viewContext);
						viewContext.Items.GetRenderedLabels(this).AddRange(renderedLabels);
					}

					if (heatMap != null) {
						// The clip is widened by one pixel on each side along the scale. For a
						// horizontal scale at Left 10 with Width 100, the clip runs from 9 and is
						// 102 wide, with 1 extra pixel of height; a vertical scale gets Height
						// plus 2 instead.
						var deviceRange = this.IsHorizontal ? new RectangleF(outerBounds.Left - 1, outerBounds.Top, outerBounds.Width + 2, outerBounds.Height + 1) : new RectangleF(outerBounds.Left, outerBounds.Top - 1, outerBounds.Width, outerBounds.Height + 2);

						using (ctx.UseClip(deviceRange, false)) {
							// Sort arrows are placed against the labels just recorded for this
							// scale in this pass.
							heatMap.RenderSortArrows(Alignment, ctx, viewContext.Items.GetRenderedLabels(this), deviceRange);
						}
					}
				}
			}
			finally {
				if (fontScope != null)
					fontScope.Dispose();
			}
		}

		/// <summary>
		/// Estimates the ticks from every candidate tick list for the scale. The row mapper is
		/// passed as the formatter only if it implements INumericValueFormatter; otherwise null is
		/// passed.
		/// </summary>
		internal IList<ContinuousTickList.RenderableTick> GetEstimatedTickList(IScale scale, DrawArea drawArea, DeviceMapper deviceMapper) {
			INumericRowMapper rowMapper = ((IPlot2dPanelMapperProvider)this).RowMapper;
			return ContinuousScaleBenchmark.EstimatedBenchmarkLists(ContinuousTickModel.GetTickLists(scale, rowMapper), rowMapper as INumericValueFormatter, deviceMapper, scale, drawArea);
		}

		internal void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Plot2dViewContext viewContext, SingleScalePageArea singleScalePageArea) {
			if (!this.Visible)
				return;

			Plot2dPanel targetPanel = null;
			// Takes the first panel whose horizontal or vertical extent contains the point.
			// Matching in only one dimension is enough.
			foreach (Plot2dPanel plot2dPanel in layout.Panels) {
				RectangleF outerBounds = plot2dPanel.OuterBounds;
				if (outerBounds.Left <= pickInfo.Position.X && outerBounds.Right >= pickInfo.Position.X || outerBounds.Top <= pickInfo.Position.Y && outerBounds.Bottom >= pickInfo.Position.Y) {
					targetPanel = plot2dPanel;
					break;
				}
			}
			if (targetPanel != null) {
				DeviceMapper yDeviceMapper = targetPanel.YDeviceMapper;
				if (yDeviceMapper != null) {
					ContinuousRowMapper yValueMapper = targetPanel.YRowMapper as ContinuousRowMapper;
					// On a transposed layout the screen X feeds the Y details and the screen Y
					// feeds the X details. The value mapper is null when the row mapper is not
					// continuous.
					float yPosition = layout.IsTransposed ? pickInfo.Position.X : pickInfo.Position.Y;
					pickInfo.YCoordinateDetails = Plot2dPickInfo.CoordinateDetails.Create(yDeviceMapper, yValueMapper, yPosition, null);
				}
				DeviceMapper xDeviceMapper = targetPanel.XDeviceMapper;
				if (xDeviceMapper != null) {
					ContinuousRowMapper xValueMapper = targetPanel.XRowMapper as ContinuousRowMapper;
					float xPosition = layout.IsTransposed ? pickInfo.Position.Y : pickInfo.Position.X;
					pickInfo.XCoordinateDetails = Plot2dPickInfo.CoordinateDetails.Create(xDeviceMapper, xValueMapper, xPosition, null);
				}
			}
			bool labelHit = false;
			// Hit tests the labels recorded by the last Render. Coordinate details above are
			// filled in whether or not a label is hit.
			if (viewContext.Items.GetRenderedLabels(this) != null) {
				foreach (RenderedLabel renderedLabel in viewContext.Items.GetRenderedLabels(this)) {
					if (renderedLabel.Bounds.Contains(pickInfo.Position)) {
						var heatMap = this.Context.GetAncestor<HeatMap>();

						// For an unsplit heat map's horizontal scale with no X expression and a
						// hidden row dendrogram, a label hit returns a button wired to the live
						// heat map's sort handler.
						if (this.IsHorizontal && heatMap != null && heatMap.XAxis.PlotExpression.IsEmpty && !heatMap.RowDendrogram.Visible && !heatMap.Trellis.IsTrellising) {
							var liveHeatMap = new DocumentNodeHandle<HeatMap>(heatMap).LiveNode;
							var plot2DButton = new Plot2dButton(renderedLabel);
							plot2DButton.Click += liveHeatMap.SortingLabelClicked;
							plot2DButton.Tag = renderedLabel.Label;
							pickInfo.SetResult(plot2DButton, this);
							pickInfo.ScaleAreaBase = singleScalePageArea;
							return;
						}

						// SetResult is called for every label that contains the point, in list
						// order, before the scale area is assigned once below.
						pickInfo.SetResult(renderedLabel, this);
						labelHit = true;
					}
				}
			}
			if (labelHit) {
				pickInfo.ScaleAreaBase = singleScalePageArea;
				return;
			}

			// A point in the scale area that hits no label still counts as a scale hit, with a
			// null label.
			if (area.Contains(pickInfo.Position)) {
				pickInfo.SetResult((RenderedLabel)null, this);
				pickInfo.ScaleAreaBase = singleScalePageArea;
				return;
			}
		}

		void IPlot2dPanelMapperProvider.RenderGridlines(RenderContext ctx, DeviceMapper deviceMapper, DrawArea drawArea, Plot2dViewContext viewContext) {
			// Gridlines are hidden only through the root ShowGridlines value here.
			if (!this.ShowGridlines)
				return;

			INumericRowMapper mapper = ((IPlot2dPanelMapperProvider)this).RowMapper;
			if (mapper is ContinuousRowMapper || mapper is DiscreteValueRowMapper) {
				// Uses the tick list cached by Render in this view pass. If none was cached, such
				// as in a preview, no gridlines are drawn for continuous scales.
				var tickList = viewContext.Items.GetTickList(this);
				if (tickList != null)
					tickList.RenderGridlines(ctx, deviceMapper, drawArea.OuterBounds, this.IsHorizontal);
			}
			else {
				var mapper2 = mapper as CategoryMapper;
				if (mapper2 != null) {
					HierarchicalScale.RenderGridlines(ctx, drawArea.OuterBounds, new CategoricalRangeDeviceMapper(mapper2, deviceMapper), this);
				}
			}
		}

		INumericRowMapper IPlot2dPanelMapperProvider.RowMapper {
			get {
				// Null when the context offers no IRowMapperProvider. Callers then take the
				// fall-through paths.
				var provider = this.Context.GetService<IRowMapperProvider>();
				return provider == null ? null : provider.GetRowMapper(this);
			}
		}

		DeviceMapper IPlot2dPanelMapperProvider.CreateDeviceMapper(RenderContext ctx, RangeF deviceRange) {
			Robustness.ValidateArgumentNotNull("ctx", ctx);

			INumericRowMapper rowMapper = ((IPlot2dPanelMapperProvider)this).RowMapper;
			if (rowMapper == null)
				return null;

			Range valueRange = rowMapper.NumericRange;
			if (rowMapper is CategoryMapper) {
				// Widens category ranges by half a step on each side so that integer category
				// positions sit mid-band. For example, categories 0 to 4 map over -0.5 to 4.5.
				valueRange = new Range(valueRange.Low - 0.5, valueRange.High + 0.5);
			}
			var scaleAxis = this.Context.GetAncestor<ScaleAxisBase>();
			if (scaleAxis != null && scaleAxis.Reversed) {
				// A reversed ScaleAxisBase ancestor swaps the ends of the device range instead of
				// the value range.
				deviceRange = new RangeF(deviceRange.High, deviceRange.Low);
			}
			return new DeviceMapper(valueRange, deviceRange);
		}

        internal ScaleBase(
			SerializationInfo info,
			StreamingContext context)
			: base(info, context) {
			this.DeserializeProperty(info, context, PropertyNames.Visible, out this.visible);
			var persistedVersion = GetPersistedVersion(info, context, typeof(ScaleBase));
            // From version 45.0 on, the per-category dictionary is read whole. Older data holds
            // one value under the same name, which becomes the CategoryKey.Empty entry.
            if (persistedVersion.GreaterThanOrEqual(45, 0)) {
                DeserializeProperty(info, context, PropertyNames.LabelOrientation, out this.labelOrientation);
            } else {
                CreateProperty(PropertyNames.LabelOrientation, out this.labelOrientation);
                this.labelOrientation[CategoryKey.Empty] =
                    (LabelOrientation)info.GetValue(PropertyNames.LabelOrientation.Internals.Name, typeof(LabelOrientation));
            }
			// No RootValue is set here, so the restored dictionary contents stand as loaded.
			this.indexedLabelOrientation = new IndexedLabelOrientation(this.labelOrientation);

            if (persistedVersion.GreaterThanOrEqual(45, 0)) {
                DeserializeProperty(info, context, PropertyNames.ShowLabels, out this.labels);
            } else {
                CreateProperty(PropertyNames.ShowLabels, out this.labels);
                this.labels[CategoryKey.Empty] =
                    (bool)info.GetValue(PropertyNames.ShowLabels.Internals.Name, typeof(bool));
            }
            this.indexedLabels = new IndexedBool(this.labels);
           
            if (persistedVersion.GreaterThanOrEqual(45, 0)) {
                DeserializeProperty(info, context, PropertyNames.ShowGridlines, out this.gridlines);
            } else {
                CreateProperty(PropertyNames.ShowGridlines, out this.gridlines);
                this.gridlines[CategoryKey.Empty] =
                    (bool)info.GetValue(PropertyNames.ShowGridlines.Internals.Name, typeof(bool));
            }
            this.indexedGridlines = new IndexedBool(this.gridlines);

			this.DeserializeProperty(info, context, PropertyNames.Model, out this.model);
			this.DeserializeProperty(info, context, PropertyNames.TicksOnMidpoint, out this.ticksOnMidpoint);
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Alignment, out this.alignment);
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, out name);
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultFormatting, out this.defaultFormatting);
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Formatting, out this.formatting);
			this.DeserializeProperty(info, context, PropertyNames.LabelMode, out this.labelMode);
            // The font is restored by its property name into the node's nullable property store;
            // it has no field of its own.
            this.DeserializeProperty(info, context, (FontPropertyName)PropertyNames.Font);

            if (persistedVersion.GreaterThanOrEqual(45, 0)) {
                DeserializeProperty(info, context, PropertyNames.MaximumNumberOfTicks, out this.maximumNumberOfTicks);
            } else {
                this.CreateProperty(PropertyNames.MaximumNumberOfTicks, out this.maximumNumberOfTicks);
                this.maximumNumberOfTicks[CategoryKey.Empty] = (int)info.GetValue(PropertyNames.MaximumNumberOfTicks.Internals.Name, typeof(int));
            }
            // Rebuilt with the same 2 to 1000 bounds as the other constructor.
            this.indexedMaximumNumberOfTicks = new IndexedInt(this.maximumNumberOfTicks, MinNumberOfTicks, MaxNumberOfTicks);

			InitRuntimeNodes();
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
            this.SerializeProperty(info, context, visible);
			this.SerializeProperty(info, context, (FontPropertyName)PropertyNames.Font);
			this.SerializeProperty(info, context, model);
			this.SerializeProperty(info, context, ticksOnMidpoint);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Alignment, alignment);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, name);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Formatting, formatting);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultFormatting, defaultFormatting);
			this.SerializeProperty(info, context, labelMode);

            // Writing a version older than 45.0 keeps only the root value of each indexed setting,
            // so per-category entries are not written in that format.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(45, 0)) {
                this.SerializeProperty(info, context, maximumNumberOfTicks);
                this.SerializeProperty(info, context, labels);
                this.SerializeProperty(info, context, labelOrientation);
                this.SerializeProperty(info, context, gridlines);
            } else {
                info.AddValue(PropertyNames.MaximumNumberOfTicks.Internals.Name, this.indexedMaximumNumberOfTicks.RootValue);
                info.AddValue(PropertyNames.ShowLabels.Internals.Name, this.indexedLabels.RootValue);
                info.AddValue(PropertyNames.LabelOrientation.Internals.Name, this.indexedLabelOrientation.RootValue);
                info.AddValue(PropertyNames.ShowGridlines.Internals.Name, this.indexedGridlines.RootValue);
            }
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks) {
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			// UpdateFormatters runs as a configure callback once the node is resolved after
			// loading.
			compatibilityCallbacks.AddCompatibilityConfigureCallback(this, UpdateFormatters, false);
		}

		internal static void UpdateFormatters(CompatibilityItemCollection items, DocumentNode node) {
			ScaleBase scaleBase = (ScaleBase)node;
			var documentManager = (DocumentManager<Document>)scaleBase.Context.GetService<IDocumentManager>();

			// We only need this fix when opening a 4.x file in 5.0+,
			// and only when in the context of a visualization (where we
			// have data information available).
			if (documentManager != null && documentManager.DxpFileMetadata != null && documentManager.DxpFileMetadata.IsPre5_0()) {
				// The formatters below are adjusted only when the Visualization's data
				// configuration is valid, an Axis ancestor exists and a configuration with that
				// axis name is found.
				PlotDataConfiguration dataConfiguration = scaleBase.Context.GetAncestor<Visualization>().DataConfiguration;
				if (dataConfiguration != null && dataConfiguration.IsValid) {
					var axis = scaleBase.Context.GetAncestor<Axis>();
					if (axis == null)
						return;

					PlotDataAxisConfiguration plotDataAxisConfiguration = dataConfiguration.AxisConfigurations.FirstOrDefault((PlotDataAxisConfiguration configuration) => configuration.Name == axis.Name);
					if (plotDataAxisConfiguration == null)
						return;

					// Applies only to unpivot axes with more than one level type. Only then do the
					// current and pre-5.0 result types need to be compared.
					if (plotDataAxisConfiguration.IsUnpivotAxis && plotDataAxisConfiguration.LevelTypes.Count > 1) {
						DataType unpivotResultType = DataType.GetUnpivotResultType(plotDataAxisConfiguration.LevelTypes);
						DataType pre50unpivotResultType = DataType.GetPre50UnpivotResultType(plotDataAxisConfiguration.LevelTypes);
						// Both types must be numeric and must differ, because the formatters are
						// cast as number formatters.
						if (unpivotResultType != pre50unpivotResultType && unpivotResultType.IsNumeric && pre50unpivotResultType.IsNumeric) {
							IndexedFormatter<NumberFormatter> indexedFormatter = (IndexedFormatter<NumberFormatter>)scaleBase.Formatting.GetIndexedFormatter(unpivotResultType);
							IndexedFormatter<NumberFormatter> indexedFormatter2 = (IndexedFormatter<NumberFormatter>)scaleBase.Formatting.GetIndexedFormatter(pre50unpivotResultType);
							// Categories already present for the current type are kept. For
							// example, with pre-5.0 keys A and B and a current key A, only B is
							// cast and copied.
							foreach (CategoryKey categoryKey in indexedFormatter2.Categories) {
								if (!indexedFormatter.Contains(categoryKey)) {
									indexedFormatter[categoryKey] = indexedFormatter2[categoryKey].CastFormatter(unpivotResultType);
								}
							}
						}
					}
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal static double MapFromDevice(DeviceMapper deviceMapper, ContinuousRowMapper rowmapper, float deviceValue) {
			// Converts a device coordinate to a value. A transformer's inverse is applied only
			// when TryInverseTransform succeeds; otherwise the untransformed position is returned.
			double position = deviceMapper.MapFromDevice(deviceValue);
			double transformedPosition;
			if (rowmapper != null && rowmapper.Transformer != null && rowmapper.Transformer.TryInverseTransform(position, out transformedPosition))
				position = transformedPosition;
			return position;
		}

		/// <summary>
		/// Rounds to the coarsest power-of-ten multiple still inside the range. For 123.456 in 100
		/// to 200, the nearest end is 23.456 away, so the exponent is 0 and the first rounding
		/// gives 123. Then 120 and 100 stay in range, but 0 does not, so 100 is returned.
		/// </summary>
		internal static double FindRoundValueInRange(double value, Range range) {
			// A zero-width range returns its low end, and a reversed range is swapped first.
			if (range.Width == 0.0)
				return range.Low;
			if (range.Width < 0.0)
				range = new Range(range.High, range.Low);

			// similar to how RangeLog10 works
			int exponent = (int)(Math.Log10(Math.Abs(Math.Min(Math.Abs(value - range.High), Math.Abs(value - range.Low)))) - 1.0);
			double factor = Math.Pow(10.0, exponent);
			double value1 = factor * Math.Floor(value / factor + 0.5);
			double value2 = value1;
			double multiplier = 10.0;
			// Stops at the first candidate outside the range or when the multiplier reaches one
			// million. The last in-range candidate is kept.
			while (value2 >= range.Low && value2 <= range.High && multiplier < 1000000.0) {
				value2 = multiplier * factor * Math.Floor(value / (factor * multiplier) + 0.5);
				multiplier *= 10.0;
				if (value2 >= range.Low && value2 <= range.High)
					value1 = value2;
			}
			return value1;
		}

		internal void PickContinuousScale(RenderContext ctx, DeviceMapper deviceMapper, INumericRowMapper rowMapper, DrawArea drawArea, Plot2dViewContext viewContext, ScaleRenderSettings scaleRenderSetting) {
			// Computes only when BeginRender has cleared the cache, so repeated calls in one pass
			// reuse the first result.
			if (viewContext.Items.GetTickList(this) == null && rowMapper != null) {
				ParallelCoordinatePlot parallelCoordinatePlot = this.Context.GetAncestor<ParallelCoordinatePlot>();
				CategoryKey category = CategoryKey.Empty;
				
				// Inside a parallel coordinate plot, the active column's expression becomes the
				// category passed when building the renderable scale. Otherwise the empty key is
				// used.
				if (parallelCoordinatePlot != null && parallelCoordinatePlot.Columns != null && parallelCoordinatePlot.Columns.ActivePlotColumnReference != null)
					category = new CategoryKey(parallelCoordinatePlot.Columns.ActivePlotColumnReference.Expression);
				ContinuousTickList tickList = ContinuousScaleBenchmark.GetBestTicklist(ctx, rowMapper, deviceMapper, scaleRenderSetting, drawArea);
				viewContext.Items.SetTickList(this, tickList);
				
				ContinuousTickList.RenderableScale renderableTickList = tickList.GetRenderableScale(ctx, rowMapper as INumericValueFormatter, deviceMapper, scaleRenderSetting, category, drawArea);
				viewContext.Items.SetRenderableScale(this, renderableTickList);
			}
		}

		[DoNotUseOutsideAssembly]
		internal static int GetMaximumNumberOfTicks(IScale scale) {
			// Both public overloads reduce to the private helper, which honours the configured
			// maximum only for the MaximumNumberOfTicks layout.
			return ScaleBase.GetMaximumNumberOfTicks(scale.LabelLayoutInternal, scale.MaximumNumberOfTicks);
		}

        [DoNotUseOutsideAssembly]
		internal static int GetMaximumNumberOfTicks(ScaleBase scale) {
            return GetMaximumNumberOfTicks(scale.LabelLayoutInternal, scale.MaximumNumberOfTicks);
		}

		[DoNotUseOutsideAssembly]
		private static int GetMaximumNumberOfTicks(ScaleLabelLayout scaleLabelLayout, int maximumNumberOfTicks) {
			return scaleLabelLayout == ScaleLabelLayout.MaximumNumberOfTicks ? maximumNumberOfTicks : ScaleBase.DefaultScaleMaximumNumberOfTicks;
		}

		internal void OnResize(ResizeHandle resizeHandle, System.Drawing.Size size) {
			var resize = 0;
			// The size is treated as the drag delta, signed by handle side. A Left handle with
			// width 10 on an original 50 asks for 60, which is then clamped to the available span
			// range.
			switch (resizeHandle.Alignment) {
				case Alignment.Bottom:
					resize = -size.Height;
					break;
				case Alignment.Left:
					resize = size.Width;
					break;
				case Alignment.Top:
					resize = size.Height;
					break;
				case Alignment.Right:
					resize = -size.Width;
					break;
				default:
					// Any handle alignment other than the four sides is rejected.
					throw new ArgumentOutOfRangeException();
			}

			this.Span = resizeHandle.AvailableSpanRange.Clamp(resizeHandle.OriginalWidth + resize);
		}

		#region IFormattingHost Members ////////////////////////////////////////////////

		Formatting IFormattingHost.Formatting { get { return this.formatting; } }

		[DoNotUseOutsideAssembly]
		internal Formatting DefaultFormatting { get { return ((IFormattingHost)this).DefaultFormatting; } }
		Formatting IFormattingHost.DefaultFormatting { get { return this.defaultFormatting; } }

		string IFormattingHost.GetName(CategoryKey key) {
			// With no Axis ancestor, the node's type name is used as the formatting name.
			var axis = this.Context.GetAncestor<Axis>();
			if (axis == null)
				return this.GetType().Name;
			var scaleAxis = this.Context.GetAncestor<ScaleAxis>();
			// With individual scaling, a null key gets the default individual-scaling text after
			// the axis name. Any other key is appended as is.
			if (scaleAxis != null && scaleAxis.IndividualScaling) {
				if (key == null)
					return ((IDataAxis)axis).DisplayName + Resources.ColonWithSpaceStringForDisplay + Resources.IndividualScalingFormattingDefault;
				return ((IDataAxis)axis).DisplayName + Resources.ColonWithSpaceStringForDisplay + key;
			}

			// A single expression is named with the visualization's axis name map. Otherwise the
			// whole expression's display string is used.
			if (axis.PlotExpression.IsSingle) {
				var axisNameMap = axis.GetAncestor<Visualization>().GetAxisNameMap();
				return ((IDataAxis)axis).DisplayName + Resources.ColonWithSpaceStringForDisplay + axis.PlotExpression.AxisExpressions[0].GetDisplayName(null, false, false, axisNameMap);
			}

			return ((IDataAxis)axis).DisplayName + Resources.ColonWithSpaceStringForDisplay + axis.PlotExpression.GetDisplayString();
		}

		#endregion

		/// <summary>
		/// Null or a null font means no explicit font, in which case Render falls back to the draw
		/// area's box font.
		/// </summary>
		internal Elteno.Dxp.Framework.Styles.FontInfo? FontInfo { get { return this.GetNullableProperty((FontPropertyName)PropertyNames.Font); } set { this.SetNullableProperty((FontPropertyName)PropertyNames.Font, value); } }

		/// <summary>
		/// Built from the Alignment property, so it changes when the host becomes transposed.
		/// </summary>
		internal string Id { get { return "ScaleBase:" + this.Alignment.ToString(); } }

		/// <summary>
		/// Replaces all per-category entries of the four indexed settings and the formatting,
		/// unlike InitFrom, which copies root values only.
		/// </summary>
		internal virtual void CopyIndexedProperties(ScaleBase from) {
			this.labelOrientation.ReplaceAll(from.labelOrientation);
			this.labels.ReplaceAll(from.labels);
			this.maximumNumberOfTicks.ReplaceAll(from.maximumNumberOfTicks);
            this.gridlines.ReplaceAll(from.gridlines);
			this.Formatting.CopyIndexedProperties(from.Formatting);
        }

        internal bool IsHorizontal
        {
            get
            {
                // Uses the constructed alignment and flips the result on a transposed host,
                // matching the rotation done by Alignment.
                bool horizontalScale = this.alignment == Alignment.Bottom || this.alignment == Alignment.Top;
                IScaleAxisHost scaleAxisHost = this.Context.GetService<IScaleAxisHost>();
                if (scaleAxisHost != null && scaleAxisHost.IsTransposed)
                {
                    return !horizontalScale;
                }
                return horizontalScale;
            }
        }

        internal bool ParallelLabels
		{
			get
            {
				// Labels are parallel when their orientation runs along the scale: horizontal on a
				// horizontal scale or vertical on a vertical one.
				LabelOrientation labelOrientation = this.GetActualLabelOrientation();
				bool isHorizontal = this.IsHorizontal;
				return ((isHorizontal && labelOrientation == Visuals.LabelOrientation.Horizontal) || (!isHorizontal && labelOrientation == LabelOrientation.Vertical));
			}
		}

        internal LabelOrientation GetActualLabelOrientation()
        {
            ScaleAxis scaleAxis = this.Context.GetAncestor<ScaleAxis>();
            if (scaleAxis != null)
            {
                // Individual scaling by a categorical, non-empty color axis overrides the setting.
                // It forces labels perpendicular to the scale, so ParallelLabels is then false.
                if (scaleAxis.IndividualScaling && scaleAxis.IndividualScalingMode == IndividualScalingMode.Color)
                {
                    var colorAxis = this.Context.GetService<ColorAxis>();

                    if (colorAxis != null && colorAxis.AxisMode == AxisMode.Categorical && !colorAxis.PlotExpression.IsEmpty)
                    {
                        if (!this.IsHorizontal)
                            return Visuals.LabelOrientation.Horizontal;
                        else
                            return Visuals.LabelOrientation.Vertical;
                    }
                }
            }
            
            // Otherwise the root orientation is used. Per-category entries are not consulted here.
            return this.LabelOrientation;
		}
	}
}
