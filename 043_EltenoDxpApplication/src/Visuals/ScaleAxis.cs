/*
 * Implements a scale axis node that owns a Scale, optional ErrorBars and ScaleLabels, and supports
 * the Color, Trellis and Dual individual scaling modes. In Dual mode each feature is docked Near
 * or Far. Indexed properties, formatters and ranges are then keyed by the dock rather than by the
 * feature. Continuous ranges are unioned per dock and can be stretched so that zero sits at the
 * same height on both sides. The class also draws the axis-selector title for export and preview,
 * builds the row and device mappers that a Plot2dPanel uses for Y, and copies multiple-scale
 * settings between XY plots when their expressions match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// An <see cref="Axis"/> representing a Scale axis.
    /// </summary>
    [ApiVersion("2.0")]
    [PersistenceVersion(45, 0)]
    [PersistenceCompatibilityFieldAdded(45, 0, "SelfReferenceSetInDualsScalesMode", typeof(ScaleAxis))]
    [Serializable]
    public sealed class ScaleAxis : ScaleAxisBase, IRenderableAxis, IImageAxis, IPlot2dPanelMultiMapperProvider
    {
        #region Propertynames

        /// <summary>
        /// The <see cref="PropertyName"/> instances used by this node.
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : ScaleAxisBase.PropertyNames
        {
            // ReSharper disable once EmptyConstructor
            #pragma warning disable 1591
            protected PropertyNames()
            #pragma warning restore 1591
            { }

            #pragma warning disable 1591
            /// <summary>
            /// Names the event relay created in InitRuntimeProperties; it is a runtime relay and is
            /// never written by GetObjectData.
            /// </summary>
            internal static readonly PropertyName DualScalesScaleDockEventRelay = CreatePropertyName("DualScalesScaleDockEventRelay");

            #pragma warning restore 1591
        }

        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            // ReSharper disable once EmptyConstructor
            protected PrivatePropertyNames()
            { }

            /// <summary>
            /// Keys under which the owned Scale, ScaleLabels and ErrorBars are stored in the
            /// serialization info.
            /// </summary>
            public static readonly PropertyName
                ScaleLabels = CreatePropertyName("ScaleLabels"),
                Scale = CreatePropertyName("Scale"),
                ErrorBars = CreatePropertyName("ErrorBars");

            /// <summary>
            /// Key for the self cross-reference; it is read and written only from persistence
            /// version 45.0, which matches the PersistenceCompatibilityFieldAdded attribute on the
            /// class.
            /// </summary>
            internal static readonly PropertyName SelfReferenceSetInDualsScalesMode = CreatePropertyName("SelfReferenceSetInDualsScalesMode");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only child created once from the axis name and alignment, or restored by
        /// deserialization; it is never replaced afterwards.
        /// </summary>
        private readonly Scale scale;

        /// <summary>
        /// Gets the <see cref="Scale"/> owning this axis.
        /// </summary>
        /// <value>Returns a <see cref="Scale"/> representing a scale axis.</value>
        public Scale Scale
        {
            [ApiVersion("2.0")]
            get { return scale; }
        }

        /// <summary>
        /// Holds null when the axis was built with a configuration that does not use error bars;
        /// HasErrorBars and the ErrorBars getter both test this null.
        /// </summary>
        private readonly UndoableProperty<ErrorBars> errorBars;

        /// <summary>
        /// Gets or sets the <see cref="ErrorBars"/> owning this axis.
        /// </summary>
        /// <value>Returns an <see cref="ErrorBars"/> representing error bars for this axis.</value>
        public ErrorBars ErrorBars
        {
            [ApiVersion("3.0.0")]
            get
            {
                // Throws rather than returning null, so callers that may meet an axis without
                // error bars should test HasErrorBars first.
                if (errorBars.Value == null) throw new NotSupportedException(Localization.FormatInvariant("Error bars are not supported for this axis ({0}).", Name));
                return errorBars.Value;
            }
            [DoNotUseOutsideAssembly]
            internal set { errorBars.Value = value; }
        }

        /// <summary>
        /// Null-check alternative to the throwing ErrorBars getter.
        /// </summary>
        internal bool HasErrorBars
        {
            get { return errorBars.Value != null; }
        }


        private readonly ScaleLabels scaleLabels;

        /// <summary>
        /// Gets the <see cref="ScaleLabels"/> owning this axis.
        /// </summary>
        /// <value>Returns a <see cref="ScaleLabels"/> representing the labels of a scale axis.</value>
        public ScaleLabels ScaleLabels
        {
            [ApiVersion("6.0.0")]
            get { return scaleLabels; }
        }

        /// <summary>
        /// Both flags must hold: a mode of Dual with IndividualScaling off counts as disabled, and
        /// so does IndividualScaling on with another mode.
        /// </summary>
        internal bool IsDualScalesEnabled
        {
            get { return IndividualScaling && IndividualScalingMode == IndividualScalingMode.Dual; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Chains to the full constructor with ErrorBarConfiguration.None.
        /// </summary>
        internal ScaleAxis(string name, AxisConfiguration configuration, Alignment alignment)
            : this(name, configuration, alignment, ErrorBarConfiguration.None)
        {

        }

        internal ScaleAxis(string name, AxisConfiguration configuration, Alignment alignment, ErrorBarConfiguration errorBarsConfiguration)
            : base(name, configuration)
        {
            // Each property is registered under its private name, and the same name is used to
            // restore it in the deserialization constructor.
            CreateReadOnlyProperty(PrivatePropertyNames.Scale, new Scale(name, alignment), out scale);
            // Error bars exist only when the configuration asks for them; otherwise the undoable
            // value starts as null.
            CreateProperty(PrivatePropertyNames.ErrorBars, out errorBars, errorBarsConfiguration.UseErrorBar ? new ErrorBars(errorBarsConfiguration) : null);
            CreateReadOnlyProperty(PrivatePropertyNames.ScaleLabels, new ScaleLabels(), out scaleLabels);
            // The self-reference starts empty; OnIndividualScalingChanged fills it when Dual
            // scaling is switched on.
            CreateProperty(
                PrivatePropertyNames.SelfReferenceSetInDualsScalesMode,
                out selfReferenceSetInDualsScalesMode,
                null);
            // Runs after every property is registered, because the relay it builds refers to the
            // self-reference property by name.
            InitRuntimeProperties();

        }

        /// <summary>
        /// Shared by both constructors because the relay is runtime state and is not restored from
        /// the stream.
        /// </summary>
        private void InitRuntimeProperties()
        {
            // The mutable trigger follows whichever axis the self-reference currently points to
            // and watches that axis's Scale.Dock. Dock changes are therefore relayed to affected
            // views only while the reference is set, which is while Dual scaling is on.
            CreateEventRelay(
                PropertyNames.DualScalesScaleDockEventRelay,
                node => Trigger.CreateMutablePropertyTrigger(
                    node,
                    PrivatePropertyNames.SelfReferenceSetInDualsScalesMode,
                    (ScaleAxis scaleAxis) => Trigger.CreatePropertyTrigger(scaleAxis.Scale, Scale.PropertyNames.Dock)),
                EventRelayMode.PropagateEventsInAffectedViews);
        }

        /// <summary>
        /// Keeps the self-reference in step with the scaling flags so that the Dock relay turns on
        /// and off together with Dual mode.
        /// </summary>
        internal override void OnIndividualScalingChanged(DocumentNode node, PropertyName changedProperty)
        {
            // Uses the same condition as IsDualScalesEnabled: a reference to this axis in Dual
            // mode, and null in any other case.
            selfReferenceSetInDualsScalesMode.Value = IndividualScaling && IndividualScalingMode == IndividualScalingMode.Dual
                ? this
                : null;
           
            // Base handling runs after the reference is updated, so anything it triggers already
            // sees the new relay state.
            base.OnIndividualScalingChanged(node, changedProperty);
        }

        #endregion

        #region Deserialization

        /// <summary>
        /// Cross-reference to this same axis, set only in Dual mode; it acts as the switch for the
        /// DualScalesScaleDockEventRelay.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<ScaleAxis> selfReferenceSetInDualsScalesMode;

        /// <summary>
        /// Restores fields in version-aware order and creates defaults for data that older streams
        /// do not contain.
        /// </summary>
        private ScaleAxis(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Scale, out scale);
            // The persisted version of this type decides which of the later optional fields are
            // present in the stream.
            var persistedVersion = GetPersistedVersion(info, context, typeof(ScaleAxis));
            DeserializeProperty(info, context, PrivatePropertyNames.ErrorBars, out errorBars);
            // Streams older than 13.0 carry no ScaleLabels, so a new default instance is created
            // instead.
            if (persistedVersion.GreaterThanOrEqual(13, 0))
            {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ScaleLabels, out scaleLabels);
            }
            else
            {
                CreateReadOnlyProperty(PrivatePropertyNames.ScaleLabels, new ScaleLabels(), out scaleLabels);
            }

            // Streams older than 45.0 lack the self-reference, so it starts as null, exactly as in
            // a freshly constructed axis.
            if (persistedVersion.GreaterThanOrEqual(45, 0))
                DeserializeProperty(
                    info,
                    context,
                    PrivatePropertyNames.SelfReferenceSetInDualsScalesMode,
                    out selfReferenceSetInDualsScalesMode);
            else
                CreateProperty(
                    PrivatePropertyNames.SelfReferenceSetInDualsScalesMode,
                    out selfReferenceSetInDualsScalesMode,
                    null);

            // The relay is not persisted, so it is rebuilt here just as in the normal constructor.
            InitRuntimeProperties();
        }

        #endregion

        #region Serialization

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first; the fields that follow match what the deserialization
            // constructor reads back.
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Scale, scale);
            SerializeProperty(info, context, errorBars);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ScaleLabels, scaleLabels);
            
            // The self-reference is written only when the target version is 45.0 or later, the
            // same threshold the reader checks.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(45, 0))
                SerializeProperty(info, context, selfReferenceSetInDualsScalesMode);
        }

        #endregion

        #region Indexed Properties

        /// <summary>
        /// In Dual mode the per-feature key is replaced by a key built from that feature's dock.
        /// Every feature on the same side therefore shares one set of indexed values, such as
        /// transform type or reversed. For example, a feature whose key maps to ScaleDock.Far reads
        /// its properties under the Far key.
        /// </summary>
        internal override CategoryKey GetIndexedPropertyKey(FeatureMap featureMap, int featureIndex)
        {
            CategoryKey key = base.GetIndexedPropertyKey(featureMap, featureIndex);

            if (IsDualScalesEnabled)
                key = new CategoryKey(Scale.IndexedDock[key]);

            return key;
        }

        /// <inheritdoc/>
        [DoNotUseOutsideAssembly]
        internal override void ConfigureIndexedProperties(PlotDataConfigurationBuilder conf, IList<IDataAxis> axes)
        {
            // In Dual mode each category in the dock assignment mapping is projected through its
            // dock's indexed values. Transform type is passed as an int and each boolean as 1 or
            // 0, so categories on the same side get identical settings.
            if (IsDualScalesEnabled)
            {
                // Create and configure indexed properties for the Dual-scales feature.
                ImmutableDictionary<CategoryKey, ScaleDock> mapping = Scale.ScaleDockAssignment.Mapping;

                IIndexedProperty dockedTransformType = IndexedProperty<ScaleDock>.AsIIndexedProperty(mapping,
                    dock => (int)IndexedTransformType[dock]);
                conf.AddIndexedProperty("TransformType", axes, dockedTransformType);

                IIndexedProperty dockedReversed = IndexedProperty<ScaleDock>.AsIIndexedProperty(mapping,
                    dock => IndexedReversed[dock] ? 1 : 0);
                conf.AddIndexedProperty("Reversed", axes, dockedReversed);

                IIndexedProperty dockedIncludeZeroInAutoZoom = IndexedProperty<ScaleDock>.AsIIndexedProperty(mapping,
                    dock => IndexedIncludeZeroInAutoZoom[dock] ? 1 : 0);
                conf.AddIndexedProperty("IncludeZeroInAutoZoom", axes, dockedIncludeZeroInAutoZoom);
            }
            else
            {
                // Back down to regular functionality.
                base.ConfigureIndexedProperties(conf, axes);
            }
        }

        /// <summary>
        /// Dock assignments are cleared only when the caller asks for it and the configuration
        /// supports multiple scalings; the remaining indexed properties are reset by the base class
        /// either way.
        /// </summary>
        internal override void ResetIndexedProperties(bool resetDock)
        {
            if (resetDock && Configuration.SupportsMultipleScalings)
                Scale.IndexedDock.Clear();

            base.ResetIndexedProperties(resetDock);
        }

        #endregion

        #region RangeHelper

        /// <summary>
        /// Supplies the owned Scale to the base range logic.
        /// </summary>
        internal override ScaleBase ScaleBase
        {
            get { return Scale; }
        }

        /// <summary>
        /// Every category mode is accepted by this axis.
        /// </summary>
        internal override bool SupportsCategoryMode(CategoryMode categoryMode)
        {
            return true;
        }

        #endregion

        #region GetService

        /// <summary>
        /// Overridden to implement <see cref="INodeContext.GetService" />.
        /// </summary>
        protected override object GetService(Type serviceType)
        {
            // Answers requests for ScaleAxis with itself, so other nodes can find this axis
            // through the service chain; all other service types fall through to the base class.
            if (serviceType == typeof(ScaleAxis))
            {
                return this;
            }

            return base.GetService(serviceType);
        }

        #endregion

        #region Ranges

        /// <summary>
        /// Current ranges depend on Dock, so a change in dock assignment invalidates them.
        /// </summary>
        internal override Trigger GetCurrentRangesTriggerCore()
        {
            return Trigger.CreatePropertyTrigger(Scale, Scale.PropertyNames.Dock);
        }

        /// <summary>
        /// Decides whether the near and far automatic ranges should share their zero position.
        /// Fixed ranges or transforms on either side rule it out, both sides including zero allows
        /// it, and otherwise the hosting visualization decides.
        /// </summary>
        internal bool ShouldAlignOriginForDualScales()
        {
            // If fixed ranges are registered, the user has specified the ranges and we should not attempt to align either end.
            if (IndexedRange[ScaleDock.Near] != AxisRange.DefaultRange ||
                IndexedRange[ScaleDock.Far] != AxisRange.DefaultRange)
                return false;

            // If any floor is specified (!= default), we should not attempt to align.
            if (IndexedTransformType[ScaleDock.Near] != AxisTransformType.None ||
                IndexedTransformType[ScaleDock.Far] != AxisTransformType.None)
                return false;

            // If both ends include zero, then we should align (although handled elsewhere).
            if (IndexedIncludeZeroInAutoZoom[ScaleDock.Near] && IndexedIncludeZeroInAutoZoom[ScaleDock.Far])
                return true;

            // Without a host service the answer is false; the filter output of the host call is
            // not used here.
            var visualization = Context.GetService<IScaleAxisHost>();
            return visualization != null && visualization.GetAlignOriginOfAutomaticRanges(this, out IndexSet filter);
        }

        /// <summary>
        /// Returns a shared relative position for zero, given the relative zero positions of the
        /// two axes.
        /// </summary>
        internal static double ComputeSharedOriginForDualScales(double normalizedOrigin1, double normalizedOrigin2)
        {
            // We use a formula which confines our results to the area from fromend to the far end.
            // We don't want to look at the "distance" between the to numbers since we are picking the
            // center between 0.6; 0.001 and 0.4; 0.999 and that would confine the center to be 0.0005
            // from zero.. and then we would get the extremes of both axes.
            double low = Math.Max(normalizedOrigin1, normalizedOrigin2);
            double high = Math.Min(normalizedOrigin1, normalizedOrigin2);
            // low is the larger input and high the smaller. For inputs 0.5 and 0.25 the result is
            // 0.5 / (1 + 0.5 - 0.25) = 0.4, and for 0.6 and 0.4 it is 0.6 / 1.2 = 0.5. Equal
            // inputs x give x / 1 = x, so two axes that already agree keep their origin.
            return low / (1 + low - high);
        }

        /// <summary>
        /// Works only in Dual mode with a feature map and returns null otherwise. activeRanges
        /// holds the base range at index 0 and feature i at index i + 1; the returned list keeps
        /// that same offset, with baseRanges in slot 0.
        /// </summary>
        internal override RangesContainer CalculateContinuousRangesCore(IList<Range> activeRanges, Ranges baseRanges)
        {
            FeatureMap featureMap = FeatureMap;

            if (featureMap != null && IndividualScalingMode == IndividualScalingMode.Dual)
            {
                int featureCount = featureMap.FeatureCount;
                var dock = Scale.IndexedDock;

                // Use separate Y axis scales for the different point symbol shapes
                var nearAxisKeyCategories = new bool[featureCount];
                // Slot 0 carries baseRanges, which matches the i + 1 offset used for features in
                // activeRanges and in the loop at the end.
                var ranges = new List<Ranges>(featureCount + 1) {baseRanges};
                var emptyRanges = new Ranges();

                for (int i = 0; i < featureCount; i++)
                {
                    var key = CategoryKey.Create(featureMap.GetKey(i));
                    nearAxisKeyCategories[i] = dock[key] == ScaleDock.Near;

                    // Placeholder entries keep the list the right length; each one is overwritten
                    // with its dock's ranges after the near and far ranges are computed.
                    ranges.Add(emptyRanges);
                }

                // Both accumulators start invalid, and SafeUnion then folds in the active range of
                // each feature on that side.
                Range nearAxisRange = Elteno.Dxp.Data.Range.InvalidRange;
                Range farAxisRange = Elteno.Dxp.Data.Range.InvalidRange;

                // Create near (left, lower) zoom ranges
                for (int i = 0; i < featureCount; i++)
                {
                    // Each feature contributes only to the range of the side it is docked on.
                    if (nearAxisKeyCategories[i])
                        nearAxisRange = Elteno.Dxp.Data.Range.SafeUnion(nearAxisRange, activeRanges[i + 1]);
                    else
                        farAxisRange = Elteno.Dxp.Data.Range.SafeUnion(farAxisRange, activeRanges[i + 1]);
                }

                // Alignment is attempted only when both sides actually have data; with one side
                // empty there is nothing to line up against.
                if (ShouldAlignOriginForDualScales() && !nearAxisRange.IsEmptyRange && !farAxisRange.IsEmptyRange)
                {
                    // Zero is forced into both ranges.
                    Range zero = new Range(0, 0);
                    // Zero is forced into both ranges so that it lies inside each of them before
                    // the relative origins are measured.
                    nearAxisRange = Elteno.Dxp.Data.Range.Union(nearAxisRange, zero);
                    farAxisRange = Elteno.Dxp.Data.Range.Union(farAxisRange, zero);

                    // A reversed axis runs the other way on screen, so its relative origin is
                    // mirrored (1 - x) and both values are then measured in the same direction.
                    double nearNormOrigin = GetRelativeOriginOfRange(nearAxisRange);
                    bool nearReversed = IndexedReversed[ScaleDock.Near];
                    if (nearReversed)
                        nearNormOrigin = 1 - nearNormOrigin;

                    double farNormOrigin = GetRelativeOriginOfRange(farAxisRange);
                    bool farReversed = IndexedReversed[ScaleDock.Far];
                    if (farReversed)
                        farNormOrigin = 1 - farNormOrigin;

                    // One shared position is chosen for zero, and both ranges are then stretched
                    // to put zero there.
                    double relativeOrigin = ComputeSharedOriginForDualScales(nearNormOrigin, farNormOrigin);

                    // For a reversed axis the target is mirrored back into that axis's own
                    // direction before scaling.
                    nearAxisRange = ScaleRangeToRelativeOrigin(nearAxisRange, nearReversed ? 1 - relativeOrigin : relativeOrigin);
                    farAxisRange = ScaleRangeToRelativeOrigin(farAxisRange, farReversed ? 1 - relativeOrigin : relativeOrigin);
                }

                // Near and Far ranges are each computed once, under the dock key, and are then
                // shared by every feature on that side.
                var nearRanges = CalculateContinuousRanges(new CategoryKey(ScaleDock.Near), nearAxisRange);
                var farRanges = CalculateContinuousRanges(new CategoryKey(ScaleDock.Far), farAxisRange);

                // Create ZoomRanges
                for (int i = 0; i < featureCount; i++)
                {
                    // Replaces the placeholders: each feature slot receives the ranges of the side
                    // it is docked on.
                    ranges[i + 1] = nearAxisKeyCategories[i] ? nearRanges : farRanges;
                }

                // The container carries the per-feature list plus the two per-dock results.
                return new RangesContainer(ranges, nearRanges, farRanges);
            }

            return null;
        }

        /// <summary>
        /// Initialize this axis from another.
        /// </summary>
        /// <param name="sourceAxis">The source <see cref="Axis"/> to copy settings from.</param>
        /// <returns>Returns true if initialization succeeded.</returns>
        internal override bool InitFrom(Axis sourceAxis)
        {
            // The gridline preference is applied before anything is copied, so it stays set even
            // when the method later returns false.
            var preferences = Context.GetService<PreferenceManager>().GetPreference<VisualizationPreferences>();
            Scale.ShowGridlines = preferences.GridlinesVisible;

            if (!base.InitFrom(sourceAxis))
                return false;

            // A source that is not a ScaleAxis yields false after the base settings have already
            // been copied; only the Scale settings are skipped.
            var scaleAxis = sourceAxis as ScaleAxis;
            if (scaleAxis == null)
                return false;

            Scale.InitFrom(scaleAxis.Scale);
            return true;
        }

        #endregion

        #region IRenderableAxis Members

        Alignment IRenderableAxis.Alignment
        {
            get { return scale.Alignment; }
        }

        /// <summary>
        /// Adds a second, Right-aligned selector position when the axis subsets expressions, so
        /// that names docked Far get a place of their own.
        /// </summary>
        IList<Alignment> IRenderableAxis.Alignments
        {
            get
            {
                var alignments = new List<Alignment>();

                Alignment alignment = ((IRenderableAxis) this).Alignment;
                alignments.Add(alignment);

                if (IsSubsettingExpressions())
                    alignments.Add(Alignment.Right);

                return alignments;
            }
        }

        SizeF IRenderableAxis.GetPreferredSize(RenderContext ctx, Alignment alignment)
        {
            // Only export and preview renders reserve room for the title; any other purpose gets
            // an empty size.
            if (ctx.RenderPurpose != RenderPurpose.Export && ctx.RenderPurpose != RenderPurpose.Preview)
                return SizeF.Empty;

            // A single default column-names level produces no title, so no room is reserved.
            if (PlotExpression.IsSingleDefaultColumnNamesLevel)
                return SizeF.Empty;

            using (ctx.UseFont(TitleFontInternal))
            {
                string output = GetDisplayNamesOfExpression();

                // When subsetting, only the names assigned to this alignment's side are measured.
                if (IsSubsettingExpressions())
                    output = GetDisplayNamesOfExpression(alignment);

                if (scale.IsHorizontal)
                    return ctx.MeasureString(output, 0);

                // A vertical axis draws the text rotated, so the measured width and height are
                // swapped.
                var size = ctx.MeasureString(output, 0);
                return new SizeF(size.Height, size.Width);
            }
        }

        void IRenderableAxis.Render(RenderContext ctx, RectangleF bounds, Alignment alignment)
        {
            // Mirrors GetPreferredSize: nothing is drawn outside export and preview.
            if (ctx.RenderPurpose != RenderPurpose.Export && ctx.RenderPurpose != RenderPurpose.Preview)
                return;

            using (ctx.UseFont(TitleFontInternal))
            using (ctx.UseNewStringFormat(false))
            {
                ctx.FillRectangle(StyleManager.GetAxisBackgroundColor(), bounds);
                ctx.StringFormat.Alignment = SfStringAlignment.Center;
                ctx.StringFormat.LineAlignment = SfStringAlignment.Center;

                bool scaleIsHorizontal = scale.IsHorizontal;

                // When subsetting, this fitted result is replaced below by the side-filtered
                // names, which are drawn without fitting.
                var output = SearchForLongestString(ctx, scaleIsHorizontal, bounds);

                if (IsSubsettingExpressions())
                    output = GetDisplayNamesOfExpression(alignment);

                if (scaleIsHorizontal)
                {
                    ctx.DrawString(StyleManager.GetAxisForegroundColor(), output, bounds);
                }
                else
                {
                    ctx.DrawVerticalString(StyleManager.GetAxisForegroundColor(), output, bounds, true);
                }
            }
        }

        /// <summary>
        /// Returns the whole title when it fits; otherwise it searches truncation values between 0
        /// and the longest display-name length.
        /// </summary>
        private string SearchForLongestString(RenderContext ctx, bool scaleIsHorizontal, RectangleF bounds)
        {
            // Try to fit whole string
            var output = GetDisplayNamesOfExpression();
            if (FitsInto(ctx.MeasureString(output,0), bounds, scaleIsHorizontal))
                return output;

            // Binary search for a smaller fitting string.
            return BinarySearchForLongestString(ctx, scaleIsHorizontal, bounds, 0, GetLongestDisplayNameLength());
        }

        /// <summary>
        /// Bisects the truncation value: a midpoint whose string fits becomes the new upper bound,
        /// and one that does not fit becomes the new lower bound. The midpoint rounds up, and the
        /// loop stops once it equals upper. With lower 0 and upper 10, the first probe is 5; if
        /// that fits, the next is 3. The string for the final probe is returned. If lower is not
        /// below upper from the start, the empty string is returned.
        /// </summary>
        private string BinarySearchForLongestString(RenderContext ctx, bool scaleIsHorizontal, RectangleF bounds, int lower,
            int upper)
        {
            var output = "";
            while (lower < upper)
            {
                // Adding 1 before halving rounds the midpoint up, so with lower = upper - 1 it
                // reaches upper and the loop ends instead of repeating.
                int truncatedCharacters = (lower + upper + 1) / 2;
                output = GetTruncatedDisplayNamesOfExpression(truncatedCharacters);

                if (truncatedCharacters == upper)
                    break;

                if (FitsInto(ctx.MeasureString(output,0), bounds, scaleIsHorizontal))
                    upper = truncatedCharacters;
                else
                    lower = truncatedCharacters;
            }
            return output;
        }

        /// <summary>
        /// For a vertical axis the text is drawn rotated, so its width is compared with the
        /// rectangle's height and its height with the width.
        /// </summary>
        private static bool FitsInto(SizeF fit, RectangleF rectangle, bool isHorizontal)
        {
            if (isHorizontal)
                return fit.Width <= rectangle.Width && fit.Height <= rectangle.Height;
            return fit.Width <= rectangle.Height && fit.Height <= rectangle.Width;
        }

        bool IRenderableAxis.Visible
        {
            // The selector is hidden inside a 3D scatter plot even when ShowAxisSelector is on.
            get { return ShowAxisSelector && Context.GetAncestor<ScatterPlot3D>() == null; }
        }

        /// <summary>
        /// The axis-name map comes from the enclosing Visualization when there is one; without it,
        /// null is passed on.
        /// </summary>
        private string GetTruncatedDisplayNamesOfExpression(int truncatedCharacters)
        {
            DataTable table = Context.GetService<VisualizationData>().DataTableReference;
            Visualization visualization = Context.GetAncestor<Visualization>();
            IDictionary<string, string> axisNameMap = null;
            if (visualization != null)
                axisNameMap = visualization.GetAxisNameMap();
            return PlotExpression.GetTruncatedDisplayString(table, truncatedCharacters, false, axisNameMap);
        }

        /// <summary>
        /// Supplies the upper bound for the truncation search.
        /// </summary>
        private int GetLongestDisplayNameLength()
        {
            DataTable table = Context.GetService<VisualizationData>().DataTableReference;
            Visualization visualization = Context.GetAncestor<Visualization>();
            IDictionary<string, string> axisNameMap = null;
            if (visualization != null)
                axisNameMap = visualization.GetAxisNameMap();
            return PlotExpression.LongestDisplayStringLength(table, axisNameMap);
        }

        private string GetDisplayNamesOfExpression()
        {
            // Truncation value 0 is what SearchForLongestString uses for the whole, untruncated
            // title.
            return GetTruncatedDisplayNamesOfExpression(0);
        }

        /// <summary>
        /// Keeps only the expression names docked on the side that matches the alignment: Left with
        /// Near and Right with Far. Any other alignment yields an empty string; matching names are
        /// joined with ", ".
        /// </summary>
        private string GetDisplayNamesOfExpression(Alignment alignment)
        {
            DataTable table = Context.GetService<VisualizationData>().DataTableReference;

            List<string> terms = new List<string>(); // Only store terms that are part of this axis.
            foreach (AxisExpressionParsed axisExpression in PlotExpression.AxisExpressions)
            {
                string displayName = axisExpression.GetDisplayName(table, false);
                // Dock assignments are looked up by an expression's display name, the same key
                // GetScaleDock and GetDualScaleFormatter use.
                ScaleDock dock = Scale.IndexedDock[displayName];

                if ((alignment == Alignment.Left && dock == ScaleDock.Near) ||
                    (alignment == Alignment.Right && dock == ScaleDock.Far))
                {
                    terms.Add(displayName);
                }
            }

            return string.Join(", ", terms.ToArray());
        }

        #endregion

        #region IImageAxis Members

        /// <summary>
        /// Explicit IImageAxis members expose existing properties unchanged.
        /// </summary>
        ScaleLabels IImageAxis.Labels
        {
            get { return ScaleLabels; }
        }

        PlotExpressionParsed IImageAxis.PlotExpression
        {
            get { return PlotExpression; }
        }

        string IImageAxis.ErrorMessage
        {
            get { return ErrorMessage; }
        }

        #endregion

        #region Scaling Modes

        INodeContext IImageAxis.Context
        {
            get { return Context; }
        }

        ITransactions IImageAxis.Transactions
        {
            get { return Transactions; }
        }

        /// <summary>
        /// Both properties change inside one transaction, so switching to Dual is applied as a
        /// single step.
        /// </summary>
        internal void EnableDualScales()
        {
            Transactions.ExecuteTransaction(() =>
            {
                IndividualScalingMode = IndividualScalingMode.Dual;
                IndividualScaling = true;
            });
        }

        /// <summary>
        /// In single or Trellis scaling only the selector on the scale's own dock is shown. In Dual
        /// and Color modes Near is always shown.
        /// </summary>
        internal override bool IsAxisSelectorVisible(ScaleDock dock)
        {
            if (!ShowAxisSelector)
                return false;

            if (!IndividualScaling || IndividualScalingMode == IndividualScalingMode.Trellis)
                return Scale.Dock == dock;

            if (dock == ScaleDock.Near)
                return true;

            // For Dual, show Far only when subsetting, i.e., when the scale can contain multi-categories.
            return IsSubsettingExpressions();
        }

        /// <summary>
        /// Records which scale mode the user picked and from where. An unrecognized mode throws
        /// while IndividualScaling is on.
        /// </summary>
        internal void LogChangeScaleModeUserAction(bool contextIsContextMenu)
        {
            string source = (contextIsContextMenu) ? "ContextMenu" : "Dialog";

            string scaleData = "Single";
            if (IndividualScaling)
            {
                switch (IndividualScalingMode)
                {
                    case IndividualScalingMode.Color:
                        scaleData = "PerColor";
                        break;
                    case IndividualScalingMode.Trellis:
                        scaleData = "PerTrellisPanel";
                        break;
                    case IndividualScalingMode.Dual:
                        scaleData = "Dual";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Assumes the axis sits under a Visualization, because the ancestor is dereferenced
            // without a check.
            var plotType = Context.GetAncestor<Visualization>().TypeId.Name;

            AnalysisApplication.LogAction(AnalysisAction.ChangeNumberOfScales, true, scaleData, plotType, source);
        }

        /// <summary>
        /// Resolves a formatter for one dock, in order: Real's formatter when there is no column,
        /// then formatting stored under the dock key, then a formatter exported by the expressions
        /// on that dock when subsetting, or else the column's own formatter, then default
        /// formatting, and finally a new localized formatter. With skipDefault set, an exported or
        /// column formatter equal to the type's default is passed over.
        /// </summary>
        internal IDataFormatter GetDualScaleFormatter(ScaleDock dock, bool skipDefault)
        {
            IDataColumn column = Column;
            if (column == null)
                return DataType.Real.Formatter;

            DataType type = column.Properties.DataType;

            CategoryKey key = new CategoryKey(dock);
            var formatter = Scale.Formatting.GetFormatter(type, key);
            if (formatter != null)
                return formatter;

            // Check to see if the plot exported the column's formatting to multiColF or multiColM axes.
            // This isn't part of the standard use case, but it is one of the situation that has been reported where it makes sense
            // with dual scales.
            ColorAxis colorAxis = Context.GetService<ColorAxis>();
            PlotExpressionTypeChecked plotExpressionTypeChecked;
            // The exported-formatting path needs both subsetting and a type-checked expression;
            // otherwise the column's formatter is tried instead.
            if (IsSubsettingExpressions() && PlotExpressionTypeChecked.TryGetExpression(out plotExpressionTypeChecked))
            {
                var axisExpressions = new List<AxisExpressionTypeChecked>();

                IDataTable dataTable = Context.GetService<VisualizationData>().DataTableReference;
                var expressions = PlotExpression.AxisExpressions;
                var axisExpressionsTypeChecked = plotExpressionTypeChecked.AxisExpressions;
                // The parsed and type-checked expression lists are read by the same index, so they
                // are assumed to be parallel.
                for (int numExpression = 0; numExpression < expressions.Count; numExpression++)
                {
                    string displayName = expressions[numExpression].GetDisplayName(dataTable, false);
                    if (Scale.IndexedDock[displayName] != dock)
                        continue;
                    
                    var axisExpressionTypeChecked = axisExpressionsTypeChecked[numExpression];

                    axisExpressions.Add(axisExpressionTypeChecked);
                }

                if (axisExpressions.Count > 0)
                {
                    IDataFormatter exportedFormatting = null;
                    // type is overwritten with the unpivoted data type, and the default-formatting
                    // lookup below then uses that type.
                    AxisExpressionTypeChecked.GetUnpivotDataTypeAndFormatter(axisExpressions, out type, out exportedFormatting);
                    if (!skipDefault || !type.EqualsDefaultFormatter(exportedFormatting))
                        return exportedFormatting;
                }
            }
            else
            {
                // Check to see if the plot wrote any formatting to the dataTable.
                IDataFormatter dataTableFormatter = Column.Properties.Formatter;
                if (!skipDefault || !type.EqualsDefaultFormatter(dataTableFormatter))
                    return dataTableFormatter;
            }

            // Default!
            formatter = Scale.DefaultFormatting.GetFormatter(type);
            if (formatter != null) return formatter; // if found in Default as well return it

            return type.CreateLocalizedFormatter();
        }

        /// <summary>
        /// Builds the list indexed by the feature cursor's values. Without a feature map it holds
        /// one entry. In Dual mode one per-dock formatter per feature comes first, followed by one
        /// subscale formatter per feature. A null subscale formatter falls back to the column
        /// formatter.
        /// </summary>
        private IList<IDataFormatter> GetFormatterPerFeature()
        {
            var formatterPerFeatureIndex = new List<IDataFormatter>();
            DataType type = Column.Properties.DataType;

            if (FeatureMap == null)
            {
                var formatter = Scale.Formatting.GetFormatter(type) ?? Column.Properties.Formatter;
                formatterPerFeatureIndex.Add(formatter);
                return formatterPerFeatureIndex;
            }

            // Insert the dual-scales formatters first, one per feature, reusing the near and far formatters.
            if (IsDualScalesEnabled)
            {
                // Both per-dock formatters are resolved once and reused for every feature on that
                // side.
                IDataFormatter nearDock = GetDualScaleFormatter(ScaleDock.Near, false);
                IDataFormatter farDock = GetDualScaleFormatter(ScaleDock.Far, false);
                foreach (Feature feature in FeatureMap.GetFeatures())
                {
                    CategoryKey key = new CategoryKey(feature.Parts);
                    var dock = Scale.IndexedDock[key];
                    formatterPerFeatureIndex.Add(dock == ScaleDock.Near ? nearDock : farDock);
                }
            }

            // Create subscale formatters after the dual-scale ones
            foreach (Feature feature in FeatureMap.GetFeatures())
            {
                CategoryKey key = new CategoryKey(feature.Parts);
                var formatter = GetScaleFormatterForFeature(key, type) ?? Column.Properties.Formatter;
                formatterPerFeatureIndex.Add(formatter);
            }

            return formatterPerFeatureIndex;
        }

        /// <summary>
        /// Produces display strings for Y values, formatting each row with the entry chosen by its
        /// feature index. Every output row is marked valid; an invalid value becomes the
        /// formatter's FormatInvalid text.
        /// </summary>
        internal IDataRowCompatibleCursor<string> CreateFormattedCursor(DataRowCursorBuilder builder)
        {
            var formatterPerFeatureIndex = GetFormatterPerFeature();
            var yCursor = builder.Create(Column);
            ExpressionCursor<int> featureCursor = null;
            if (FeatureMap != null)
                featureCursor = FeatureMap.CreateCursor(builder);

            // The cursor and feature cursors are created once and captured, and each block reads
            // their current block in step with the row count.
            return builder.Create((string[] values, bool[] valids, int count) =>
            {
                bool[] yCursorValids;
                object[] yValues = yCursor.GetCurrentBlockAsObject(out yCursorValids);
                if (featureCursor != null)
                {
                    bool[] isValidsOfFeatureIndexes;
                    var featureIndexes = featureCursor.GetCurrentBlock(out isValidsOfFeatureIndexes);
                    for (int i = 0; i < count; i++)
                    {
                        values[i] = yCursorValids[i]
                            ? formatterPerFeatureIndex[featureIndexes[i]].Format(yValues[i])
                            : formatterPerFeatureIndex[featureIndexes[i]].FormatInvalid(null);
                        valids[i] = true;
                    }
                }
                else
                {
                    // Without a feature map every row uses the single formatter at index 0.
                    var formatter = formatterPerFeatureIndex[0];
                    for (int i = 0; i < count; i++)
                    {
                        values[i] = yCursorValids[i] ? formatter.Format(yValues[i]) : formatter.FormatInvalid(null);
                        valids[i] = true;
                    }
                }
            });
        }

        /// <summary>
        /// Plot data is rebuilt when either the individual-scaling flag or the mode changes.
        /// </summary>
        internal void ConfigureMultipleScalesPlotDataTriggers(IList<Trigger> triggers)
        {
            // Check to see if scaling mode has changed
            triggers.Add(Trigger.CreatePropertyTrigger(this,
                PropertyNames.IndividualScaling, PropertyNames.IndividualScalingMode));
        }

        /// <summary>
        /// Adds the axes that split the data for individual scaling. Color and Dual both split by
        /// the color axis; Trellis splits by the panel axis in Panels mode and otherwise by the
        /// page, row and column axes.
        /// </summary>
        internal void AddIndividualScalingAxes(List<IDataAxis> axes, ColorAxis colorAxis, Trellis trellis)
        {
            if (IndividualScaling)
            {
                switch (IndividualScalingMode)
                {
                    case IndividualScalingMode.Color:
                    case IndividualScalingMode.Dual:
                        axes.Add(colorAxis);
                        break;
                    case IndividualScalingMode.Trellis:
                        if (trellis.TrellisMode == TrellisMode.Panels)
                        {
                            axes.Add(trellis.PanelAxis);
                        }
                        else
                        {
                            axes.Add(trellis.PageAxis);
                            axes.Add(trellis.RowAxis);
                            axes.Add(trellis.ColumnAxis);
                        }
                        break;
                    default:
                        throw ExceptionHelper.InvalidOperation("Unknown scaling mode: {0}.", IndividualScalingMode);
                }
            }
        }

        /// <summary>
        /// Without individual scaling every expression sits on Near; otherwise the dock is looked
        /// up by the display name of the index-th Y expression.
        /// </summary>
        private ScaleDock GetScaleDock(int index)
        {
            if (!IndividualScaling)
                return ScaleDock.Near;

            IDataAxis axis = this;
            DataTable dataTable = Context.GetService<VisualizationData>().DataTableReference;
            string key = axis.PlotExpressionParsed.AxisExpressions[index].GetDisplayName(dataTable, false);

            return Scale.IndexedDock[key];
        }

        /// <summary>
        /// Lazily yields the categories that own separate scales in Color mode, and nothing in any
        /// other mode. Subsetting with a valid expression yields one key per display name;
        /// otherwise it yields one key per feature, or nothing when there is no view or feature
        /// map.
        /// </summary>
        internal IEnumerable<CategoryKey> GetColorCategories()
        {
            if (IndividualScalingMode != IndividualScalingMode.Color)
                yield break;

            if (IsSubsettingExpressions() && PlotExpression.IsValid)
            {
                DataTable dataTable = Context.GetService<VisualizationData>().DataTableReference;
                foreach (AxisExpressionParsed axisExpression in PlotExpression.AxisExpressions)
                {
                    string displayName = axisExpression.GetDisplayName(dataTable, false);
                    yield return new CategoryKey(displayName);
                }
            }
            else
            {
                if (View == null)
                    yield break;

                FeatureMap featureMap = FeatureMap;
                if (featureMap == null)
                    yield break;

                foreach (Feature feature in featureMap.GetFeatures())
                    yield return new CategoryKey(feature.Parts);
            }
        }

        /// <summary>
        /// Returns a measure of <see cref="IndividualScalingMode"/> appropriate for the passed in feature.
        /// This rule is used for color, size, shape and other types of indexed properties on the plot.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal IDataFormatter GetScaleFormatterForFeature(CategoryKey featureKey, DataType dataType)
        {
            CategoryKey key = featureKey;
            
            // Only the mode is checked here, not IndividualScaling, when switching to the dock
            // key.
            if (IndividualScalingMode == IndividualScalingMode.Dual)
            {
                var dock = Scale.IndexedDock[featureKey];
                key = new CategoryKey(dock);
            }

            return Scale.Formatting.GetFormatter(dataType, key);
        }

        /// <exclude/>
        void IPlot2dPanelMultiMapperProvider.SetMappers(Plot2dPanel panel)
        {
            // The block is timed under its name. Without a feature map no mappings are set.
            using (Timing.BeginBlock("SetPanelYMappers"))
            {
                FeatureMap featureMap = GetFeatureMap();
                if (featureMap == null)
                    return;

                // A transposed panel maps values horizontally from left to right; otherwise from
                // the bottom edge to the top edge, so low values appear at the bottom.
                RangeF deviceRange = panel.IsTransposed
                    ? new RangeF(panel.InnerBounds.Left, panel.InnerBounds.Right)
                    : new RangeF(panel.InnerBounds.Bottom, panel.InnerBounds.Top);

                // Dual and Color scaling give each feature its own mapper pair; in other cases the
                // panel gets one pair for its trellis feature.
                if (IsMultipleMappersPerPanel)
                {
                    int featureCount = featureMap.FeatureCount;
                    var deviceMappers = new DeviceMapper[featureCount];
                    var rowMappers = new ContinuousRowMapper[featureCount];

                    for (int i = 0; i < featureCount; i++)
                    {
                        rowMappers[i] = CreateRowMapper(i);
                        deviceMappers[i] = CreateDeviceMapper(deviceRange, i);
                    }

                    panel.SetYMappings(featureMap, rowMappers, deviceMappers);
                }
                else
                {
                    int feature = panel.TrellisFeatureIndex;
                    INumericRowMapper rowMapper = CreateRowMapper(feature);
                    DeviceMapper deviceMapper = CreateDeviceMapper(deviceRange, feature);
                    panel.SetYMappings(featureMap, rowMapper, deviceMapper);
                }
            }
        }

        private bool IsMultipleMappersPerPanel
        {
            // Requires individual scaling, a Dual or Color style mode, and an existing feature
            // map.
            get { return IndividualScaling && IsDualScalesOrColor && FeatureMap != null; }
        }

        [CanBeNull]
        internal FeatureMap GetFeatureMap()
        {
            return FeatureMap;
        }

        /// <summary>
        /// Feature -1 stands for single scaling with one range, so an empty-range mapper is
        /// returned for re-aligning from axis values.
        /// </summary>
        internal ContinuousRowMapper CreateRowMapper(int feature)
        {
            // This is needed to support re-aligning from axis values.
            if (feature == -1) // For single scalings there is only one range.
                return ContinuousRowMapper.Create(Column, Elteno.Dxp.Data.Range.EmptyRange);

            Ranges ranges = GetCurrentRanges(feature);

            // Ensure that numbers are always NumberFormatters as this allows us to perform axis alignments based on decimal positions.
            IDataFormatter formatter = null;
            // In Dual mode the per-dock formatter is used with skipDefault set, so a plain default
            // formatter is skipped in favour of later fallbacks.
            if (IsDualScalesEnabled)
            {
                CategoryKey key = CategoryKey.Create(FeatureMap.GetKey(feature));
                ScaleDock dock = Scale.IndexedDock[key];
                formatter = GetDualScaleFormatter(dock, skipDefault: true);
            }
            else
            {
                // Outside Dual mode a formatter is taken only from the mapped expression's first
                // column, and only when it is a NumberFormatter; otherwise it stays null.
                int expressionIndex = MapFeatureToExpression(feature);
                if (expressionIndex >= 0)
                {
                    AxisExpressionParsed expression = PlotExpression.AxisExpressions[expressionIndex];
                    DataTable dataTable = Context.GetService<VisualizationData>().DataTableReference;
                    QualifiedName columnName = expression.FirstColumnNameQualified;
                    if (dataTable != null && columnName != null &&
                        dataTable.Columns.TryGetValue(columnName.Name, out DataColumn column) &&
                        column.RowValues.Formatter is NumberFormatter)
                    {
                        formatter = column.RowValues.Formatter;
                    }
                }
            }

            // The transform is read through the indexed key, which in Dual mode is the dock key,
            // so features on one side share a transform.
            CategoryKey key1 = GetIndexedPropertyKey(FeatureMap, feature);
            AxisTransformType transformType = IndexedTransformType[key1];
            return ContinuousRowMapper.Create(Column, ValueTransformerFactory.CreateTransformer(transformType), ranges.ZoomRange, ranges.RawZoomRange, formatter);
        }

        /// <summary>
        /// Finds which Y expression a feature belongs to by locating the column-names level on the
        /// splitting axis. Returns -1 for a single expression, a non-continuous axis, or when no
        /// splitting axis carries column names.
        /// </summary>
        private int MapFeatureToExpression(int feature)
        {
            if (PlotExpression.IsMultiple && AxisMode == AxisMode.Continuous)
            {
                if (IsDualScalesOrColor)
                {
                    var colorAxis = Context.GetService<ColorAxis>();
                    if (colorAxis.AxisMode == AxisMode.Continuous && colorAxis.PlotExpression.ContainsColumnNamesLevel())
                    {
                        return FindExpressionIndex(colorAxis, feature);
                    }
                }
                else if (IndividualScalingMode == IndividualScalingMode.Trellis)
                {
                    var trellis = Context.GetService<Trellis>();
                    if (trellis.TrellisMode == TrellisMode.Panels)
                    {
                        if (trellis.PanelAxis.PlotExpression.ContainsColumnNamesLevel())
                            return FindExpressionIndex(trellis.PanelAxis, feature);
                    }
                    else
                    {
                        if (trellis.RowAxis.PlotExpression.ContainsColumnNamesLevel())
                            return FindExpressionIndex(trellis.RowAxis, feature);
                        if (trellis.ColumnAxis.PlotExpression.ContainsColumnNamesLevel())
                            return FindExpressionIndex(trellis.ColumnAxis, feature);
                        if (trellis.PageAxis.PlotExpression.ContainsColumnNamesLevel())
                            return FindExpressionIndex(trellis.PageAxis, feature);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Counts the hierarchy levels contributed by the expressions before the column-names
        /// level, climbs from the feature's leaf up to that depth, and takes the position within
        /// that level modulo the number of Y expressions. For example, with three expressions a
        /// node four positions into the level maps to 4 % 3 = 1, the second expression.
        /// </summary>
        private int FindExpressionIndex(Axis axis, int feature)
        {
            int depthOffset = 0;
            foreach (var expression in axis.PlotExpression.AxisExpressions)
            {
                if (expression.IsColumnNamesLevel)
                    break;
                if (expression.IsSimplePrunedHierarchyLevel)
                {
                    DataTable dataTable = Context.GetService<VisualizationData>().DataTableReference;
                    var metaData =
                        dataTable.Columns[expression.DataTableHierarchyNames.First().Name].GetMetadataHierarchy();
                    // A pruned hierarchy contributes at most its level count. A three-level
                    // hierarchy pruned at level 1 adds min(3, 2) = 2.
                    depthOffset += Math.Min(metaData.LevelCount, expression.PruneLevel + 1);
                }
                else if (expression.IsBinByDateTime)
                {
                    // A binned date-time expression contributes its prune level plus one.
                    depthOffset += expression.BinByDateTimeParameters.PruneLevel + 1;
                }
                else
                {
                    depthOffset++;
                }
            }

            var hierarchy = DataColumn.GetImplementationHierarchy(axis.Column);
            // A depth at or beyond the hierarchy's level count means there is no column-names
            // level to read, so -1 is returned.
            if (depthOffset >= hierarchy.LevelCount)
                return -1;

            int leaf = FeatureMap.GetAxisLeafIndex(axis.Name, feature) + hierarchy.Leaves.First;
            // Climbs one parent per level between the leaves and the target depth; a depth equal
            // to LevelCount - 1 needs no steps.
            for (int i = 0; i < hierarchy.LevelCount - depthOffset - 1; i++)
                leaf = hierarchy.GetParent(leaf);
            int levelStart = hierarchy.GetNodesForLevel(depthOffset).First;
            return (leaf - levelStart) % PlotExpression.AxisExpressions.Count;
        }

        /// <summary>
        /// Feature -1 gets an empty-range mapper, as in CreateRowMapper. A reversed axis, keyed by
        /// dock in Dual mode, swaps the device range's ends so that high values map to the low end.
        /// </summary>
        internal DeviceMapper CreateDeviceMapper(RangeF deviceRange, int feature)
        {
            // This is needed to support re-aligning from axis values.
            if (feature == -1)
                return new DeviceMapper(Elteno.Dxp.Data.Range.EmptyRange, deviceRange);

            RangeF deviceRange1 = deviceRange;
            FeatureMap featureMap = FeatureMap;
            CategoryKey reversedKey = GetIndexedPropertyKey(featureMap, feature);
            if (IndexedReversed[reversedKey])
                deviceRange1 = new RangeF(deviceRange.High, deviceRange.Low);

            return new DeviceMapper(GetCurrentRanges(feature).ZoomRange, deviceRange1);
        }

        /// <summary>
        /// Acts only when both plots are XY plots and the target already uses individual scaling.
        /// </summary>
        internal static void TryCopyMultipleScaleSettings(Visualization fromPlot, Visualization toPlot)
        {
            if (fromPlot is IXyPlot from)
            {
                if (toPlot is IXyPlot to && to.YAxis.IndividualScaling)
                    TryCopyMultipleScaleSettings(from, to);
            }
        }

        /// <summary>
        /// The indexed properties are copied when the settings still apply; otherwise individual
        /// scaling on the target is turned off.
        /// </summary>
        internal static void TryCopyMultipleScaleSettings(IXyPlot fromPlot, IXyPlot toPlot)
        {
            if (AreMultipleScaleSettingsApplicable(fromPlot, toPlot))
                toPlot.YAxis.CopyIndexedProperties(fromPlot.YAxis);
            else
                toPlot.YAxis.IndividualScaling = false;
        }

        /// <summary>
        /// Settings carry over only when the modes match and the Y expressions are equal. Color and
        /// Dual also need equal color expressions, and Trellis needs the same trellis mode and
        /// equal splitting expressions.
        /// </summary>
        internal static bool AreMultipleScaleSettingsApplicable(IXyPlot from, IXyPlot to)
        {
            // Both expressions must be valid; an invalid expression never counts as equal, even to
            // another invalid one.
            bool EqualExpressions(Axis e, Axis f) =>
                e.PlotExpression.IsValid && f.PlotExpression.IsValid &&
                e.PlotExpression.IsEqualTo(f.PlotExpression, true, false);

            ColorAxis colorAxisFrom = from.ColorAxis;
            Trellis trellisFrom = from.Trellis;
            ColorAxis colorAxisTo = to.ColorAxis;
            Trellis trellisTo = to.Trellis;
            
            // Check that Y expression and modes match
            if (from.YAxis.IndividualScalingMode != to.YAxis.IndividualScalingMode)
                return false;
            if (!EqualExpressions(from.YAxis, to.YAxis))
                return false;

            // If coloring by this expression, the expression needs to match
            if (from.YAxis.IndividualScalingMode == IndividualScalingMode.Color ||
                from.YAxis.IndividualScalingMode == IndividualScalingMode.Dual)
            {
                // Copy the index properties only if the expressions are equal, this is needed to pick up the correct color index map etc.
                if (!EqualExpressions(colorAxisFrom, colorAxisTo))
                    return false;
            }
            else if (from.YAxis.IndividualScalingMode == IndividualScalingMode.Trellis)
            {
                if (trellisFrom.TrellisMode != trellisTo.TrellisMode)
                    return false;

                // Copy the index properties only if the expressions are equal, this is needed to pick up the correct color index map etc.
                if (trellisFrom.TrellisMode == TrellisMode.Panels)
                {
                    if (!EqualExpressions(trellisFrom.PanelAxis, trellisTo.PanelAxis))
                        return false;
                }
                else
                {
                    if (!EqualExpressions(trellisFrom.RowAxis, trellisTo.RowAxis)
                        || !EqualExpressions(trellisFrom.ColumnAxis, trellisTo.ColumnAxis)
                        || !EqualExpressions(trellisFrom.PageAxis, trellisTo.PageAxis))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
