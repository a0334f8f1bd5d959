#if !NETSTANDARD1_3 && !NETSTANDARD2_0
using System;
#endif
using System.Collections.Generic;
using System.ComponentModel;
#if !NETSTANDARD1_3 && !NETSTANDARD2_0
using System.Drawing;
#endif
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Visuals

{

    /// <summary>

    /// An abstract axis supporting the Categorical / Continuous scale by row mapper mechanism.

    /// </summary>

    [ApiVersion("2.0")]

    [PersistenceVersion(34, 0)]

    [PersistenceCompatibilityFieldAdded(34, 0, "ZoomRange", typeof(AxisRange))]

    [PersistenceCompatibilityFieldRemoved(34, 0, "UserSetZoomRange", typeof(AxisRange))]

    [PersistenceCompatibilityFieldRemoved(34, 0, "UserHasSetZoomRange", typeof(bool))]

    [Serializable]

    public abstract class ScaleAxisBase : Axis, IZoomable, IRowMapperProvider, IFormattingAxis

    {

        #region Property names

        /// <summary>

        /// Datasource property names for Elteno.Dxp.Application.Visuals.ScaleAxisBase

        ///

        /// Inherits: Base class property names:  

        ///  <see cref="Axis.PropertyNames"/>    

        /// </summary>

        [ApiVersion("2.0")]

        public abstract new class PropertyNames : Axis.PropertyNames

        {

            [ApiVersion("2.0")]

            public static readonly PropertyName ManualZoom = CreatePropertyName("ManualZoom");

            [ApiVersion("2.0")]

            public static readonly PropertyName IncludeZeroInAutoZoom = CreatePropertyName("IncludeZeroInAutoZoom");

            [ApiVersion("2.0")]

            public static readonly PropertyName Range = CreatePropertyName("Range");

            [ApiVersion("2.0")]

            public static readonly PropertyName ZoomRange = CreatePropertyName("ZoomRange");

            internal static readonly PropertyName InitialZoomRange = CreatePropertyName("InitialZoomRange");

            [Obsolete("Use TransformType instead.")]

            [EditorBrowsable(EditorBrowsableState.Never)]

            [ApiVersion("2.0")]

            public static readonly PropertyName UseLogTransform = CreatePropertyName("UseLogTransform");

            [ApiVersion("2.0")]

            public static readonly PropertyName ShowAxisSelector = CreatePropertyName("ShowAxisSelector");

            [ApiVersion("2.1.0")]

            public static readonly PropertyName TransformType = CreatePropertyName("TransformType");

            [ApiVersion("2.1.0")]

            public static readonly PropertyName Reversed = CreatePropertyName("Reversed");

            [ApiVersion("2.1.0")]

            public static readonly PropertyName IndividualScaling = CreatePropertyName("IndividualScaling");

            [ApiVersion("2.1.0")]

            public static readonly PropertyName IndividualScalingMode = CreatePropertyName("IndividualScalingMode");

            [ApiVersion("2.2.0")]

            public static readonly PropertyName TitleFont = Axis.PropertyNames.TitleFont;
        }


        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames

        {

            public static readonly PropertyName CategoricalAxis = CreatePropertyName("CategoricalAxis");

            public static readonly PropertyName ContinuousAxis = CreatePropertyName("ContinuousAxis");

            public static readonly PropertyName CurrentRanges = CreatePropertyName("CurrentRanges");

            public static readonly PropertyName InhibitAnimation = CreatePropertyName("InhibitAnimation");

        }

        #endregion

        #region Persisted property fields

        private readonly CategoricalScaleAxis categoricalAxis;

        private readonly ContinuousScaleAxis continuousAxis;



        private readonly UndoableProperty<bool> manualZoom;

        private readonly UndoableProperty<AxisRange> zoomRange;

        private readonly UndoableProperty<InitialZoomRange> initialZoomRange;

        private readonly UndoableProperty<bool> showAxisSelector;

        private readonly UndoableProperty<bool> inhibitAnimation;



        private readonly UndoableProperty<bool> individualScaling;

        private readonly UndoableProperty<IndividualScalingMode> individualScalingMode;



        private readonly UndoableDictionary<CategoryKey, bool> includeZeroInAutoZoom;

        private readonly UndoableDictionary<CategoryKey, AxisRange> range;

        private readonly UndoableDictionary<CategoryKey, bool> reversed;

        private readonly UndoableDictionary<CategoryKey, AxisTransformType> transformType;

        #endregion



        #region Cache indexed properties

        [NonSerialized]

        private readonly IndexedAxisTransformType indexedTransformType;

        [NonSerialized]

        private readonly IndexedBool indexedReversed;

        [NonSerialized]

        private readonly IndexedAxisRange indexedRange;

        [NonSerialized]

        private readonly IndexedBool indexedIncludeZeroInAutoZoom;

        #endregion

        [NonSerialized]

        private readonly RuntimeProperty<RangesContainer> currentRanges;

        internal abstract ScaleBase ScaleBase { get; }

        private static readonly StatelessPropertyComputer<RangesContainer> CurrentRanges_Compute =  (DocumentNode node) =>

            {

                ScaleAxisBase axis = (ScaleAxisBase)node;

                var rowMapper = axis.RawRowMapper;



                if (axis.AxisMode == AxisMode.Continuous)

                {

                    return axis.CalculateContinuousRanges();

                }

                var ranges = axis.ComputeCategoricalRanges(rowMapper as CategoryMapper);

                return new RangesContainer(new Ranges[] { ranges});

            };



        [DoNotUseOutsideAssembly]
        internal static bool TryTransformRange(IValueTransformer transformer, Elteno.Dxp.Data.Range range, out Elteno.Dxp.Data.Range transformedRange)
        {
            transformedRange = range;

            if (transformer != null)
            {
                double low, high;
                if (!transformer.TryTransform(range.Low, out low)
                    || !transformer.TryTransform(range.High, out high))
                {
                    return false;
                }

                transformedRange = new Elteno.Dxp.Data.Range(low, high);
            }
            return true;
        }
        static bool TryInverseTransformRange(IValueTransformer transformer, Elteno.Dxp.Data.Range transformedRange, out Elteno.Dxp.Data.Range range)
        {
            range = Elteno.Dxp.Data.Range.EmptyRange;
            NullableRange nullableRange;
            if (!TryInverseTransformRange(transformer, NullableRange.FromRange(transformedRange), out nullableRange))
            {
                return false;
            }
            range = nullableRange.ToRange();
            return true;
        }

        static bool TryInverseTransformRange(IValueTransformer transformer, NullableRange transformedRange, out NullableRange range)
        {
            range = transformedRange;

            if (transformer != null)
            {
                double? low = null;
                double? high = null;
                if (transformedRange.Low != null)
                {
                    double value;
                    if (!transformer.TryInverseTransform(transformedRange.Low.Value, out value))
                    {
                        return false;
                    }
                    low = value;
                }
                if (transformedRange.High != null)
                {
                    double value;
                    if (!transformer.TryInverseTransform(transformedRange.High.Value, out value))
                    {
                        return false;
                    }
                    high = value;
                }

                range = new NullableRange(low, high);
            }
            return true;
        }

        #region initialization

        internal ScaleAxisBase(string name, AxisConfiguration configuration)

            : base(name, configuration)

        {

            CreateProperty(PropertyNames.ManualZoom, out manualZoom, false);

            CreateProperty(PropertyNames.ZoomRange, out zoomRange, AxisRange.DefaultRange);

            CreateProperty(PropertyNames.InitialZoomRange, out initialZoomRange, new InitialZoomRange());

            CreateProperty(PropertyNames.ShowAxisSelector, out showAxisSelector, true);

            CreateProperty(PrivatePropertyNames.InhibitAnimation, out inhibitAnimation, false);



            // Init multiple scaling properties.

            CreateProperty(PropertyNames.IndividualScaling, out individualScaling, false);

            CreateProperty(PropertyNames.IndividualScalingMode, out individualScalingMode, IndividualScalingMode.Color);



            CreateProperty(PropertyNames.IncludeZeroInAutoZoom, out includeZeroInAutoZoom);

            indexedIncludeZeroInAutoZoom = new IndexedBool(includeZeroInAutoZoom) { RootValue = false };



            CreateProperty(PropertyNames.Range, out range);

            indexedRange = new IndexedAxisRange(range) { RootValue = default(AxisRange) };



            CreateProperty(PropertyNames.Reversed, out reversed);

            indexedReversed = new IndexedBool(reversed) { RootValue = false };



            CreateProperty(PropertyNames.TransformType, out transformType);

            indexedTransformType = new IndexedAxisTransformType(transformType) { RootValue = AxisTransformType.None };



            if (configuration.PreferredAxisMode == AxisMode.Categorical || configuration.SupportsAxisModes)

            {

                CreateReadOnlyProperty(PrivatePropertyNames.CategoricalAxis, new CategoricalScaleAxis(configuration), out categoricalAxis);

            }

            if (configuration.PreferredAxisMode == AxisMode.Continuous || configuration.SupportsAxisModes)

            {

                CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new ContinuousScaleAxis(configuration), out continuousAxis);

            }

            InitRuntimeProperties(out currentRanges);

        }

        void InitRuntimeProperties(out RuntimeProperty<RangesContainer> currentRanges)
        {

            CreateRuntimeProperty(PrivatePropertyNames.CurrentRanges, out currentRanges,

                CurrentRanges_Trigger,

                CurrentRanges_Compute);



            CreateEventRelay(PropertyNames.UseLogTransform,

                a => Trigger.CreatePropertyTrigger(this, PropertyNames.TransformType),

                EventRelayMode.PropagateEventsInAffectedViews);

        }

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)

        {

            base.DeclareInternalEventHandlers(eventManager);

            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,

                (node, propertyName) => { ResetRanges(); },

                Trigger.CreatePropertyTrigger(this, Axis.PropertyNames.GroupingEquivalentChanged));



            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,

                (a, b) => { if (!IndividualScaling) { ResetRanges(); } },

                Trigger.CreatePropertyTrigger(this, PropertyNames.TransformType));



            if (Configuration.SupportsMultipleScalings)
            {

                var plot = Context.GetAncestor<Visualization>();

                eventManager.AddEventHandler(

                    InternalEventExecutionMode.ExecuteInCurrentView,

                    OnAxisExpressionChanged,

                    Trigger.CreateSubTreeTrigger(plot, typeof(Axis), Axis.PropertyNames.GroupingEquivalentChanged)

                );



                var trellis = plot as TrellisVisualization;

                if (trellis != null)

                {

                    eventManager.AddEventHandler(

                        InternalEventExecutionMode.ExecuteInCurrentView,

                        OnTrellisModeChanged,

                        Trigger.CreatePropertyTrigger(trellis.Trellis, Trellis.PropertyNames.TrellisMode)

                    );

                }

            }



            eventManager.AddEventHandler(

                InternalEventExecutionMode.ExecuteInCurrentView,

                OnIndividualScalingChanged,

                Trigger.CreatePropertyTrigger(this, PropertyNames.IndividualScaling, PropertyNames.IndividualScalingMode)

            );

        }



        void OnAxisExpressionChanged(DocumentNode node, PropertyName changedProperty)

        {

            if (IndividualScaling)

            {

                var e = (Axis)node;

                if (e.Name == "Color" && IsDualScalesOrColor)

                {

                    ResetMultipleScaling(true);

                }

                if (IsTrellisAxis(e) && IndividualScalingMode == IndividualScalingMode.Trellis)

                {

                    ResetMultipleScaling(true);

                }

            }

        }



        void OnTrellisModeChanged(DocumentNode node, PropertyName changedProperty)

        {

            if (IndividualScaling && IndividualScalingMode == IndividualScalingMode.Trellis)

            {

                ResetMultipleScaling(true);

            }

        }



        void ResetMultipleScaling(bool resetDock)

        {

            ResetIndexedProperties(resetDock);

            ResetRanges();

        }





        internal virtual void ResetIndexedProperties(bool resetDock)

        {

            if (Configuration.SupportsMultipleScalings)

            {

                IndexedIncludeZeroInAutoZoom.Clear();

                IndexedRange.Clear();

                IndexedReversed.Clear();

                IndexedTransformType.Clear();

            }

        }



        internal virtual void OnIndividualScalingChanged(DocumentNode node, PropertyName changedProperty)

        {

            bool resetDock = (!IndividualScaling || !IsDualScalesOrColor);

            ResetMultipleScaling(resetDock);

        }



        static bool IsTrellisAxis(Axis axis)

        {

            return axis.Name == "Panels" || axis.Name == "Rows" || axis.Name == "Columns" || axis.Name == "Pages";

        }

        #endregion



        internal override void ClearDataReferences()

        {

            if (IndividualScaling)

            {

                IndividualScaling = false;

            }

            if (Configuration.PreferredAxisMode == AxisMode.Categorical)

            {

                Expression = "<>";

            }

            else

            {

                Expression = "";

            }

            if (TransformType != AxisTransformType.None)

            {

                TransformType = AxisTransformType.None;

            }

            if (Reversed)

            {

                Reversed = false;

            }

            Binding = null;

        }



        #region properties

        /// <summary>

        /// Gets or sets whether to display log transform. Not applicable to categorical axis.

        /// </summary>

        [Obsolete("Use ScaleAxisBase.TransformType instead.")]

        [EditorBrowsable(EditorBrowsableState.Never)]

        [ApiVersion("2.0")]

        public bool UseLogTransform

        {

            get

            {

                return TransformType == AxisTransformType.Log10;

            }

            set

            {

                TransformType = value ? AxisTransformType.Log10 : AxisTransformType.None;

            }

        }



        /// <summary>

        /// Gets or sets a value indicating if the axis selector control should be visible. By default the axis selector control is defined

        /// as visible; but if it is defined as hidden, the axis selector control will not show. Not applicable to a categorical axis.

        /// </summary>

        [ApiVersion("2.0")]

        public bool ShowAxisSelector

        {

            get

            {

                return showAxisSelector.Value;

            }

            set

            {

                showAxisSelector.Value = value;

            }

        }



        /// <summary>

        /// Gets or sets true if the axis zoom range is defined by the user; if set to false the axis range is set to AxisRange.DefaultRange

        /// </summary>

        [ApiVersion("2.0")]

        public bool ManualZoom

        {

            get

            {

                return manualZoom.Value;

            }

            set

            {

                if (ManualZoom != value)

                {

                    InternalTransaction(delegate

                    {

                        manualZoom.Value = value;

                        ZoomRange = AxisRange.DefaultRange;

                    });

                }

            }

        }



        /// <summary>

        /// Gets or sets if the range shold be increased to include zero.

        /// </summary>

        [ApiVersion("2.0")]

        public bool IncludeZeroInAutoZoom

        {

            get

            {

                return indexedIncludeZeroInAutoZoom.RootValue;

            }

            set

            {

                indexedIncludeZeroInAutoZoom.RootValue = value;

            }

        }



        /// <summary>

        /// Gets or sets the axis range of numeric axes. Not applicable to categorical axis.

        /// The range can be specified in adverse order, e.g. 100:1, and is automatically reordered when return either of its low and high boundaries. Further reference to Low and High

        /// in the range thus reflects the order of the current values; i.e the Low value is always reflecting the chronologically lowest value.

        /// </summary>

        [ApiVersion("2.0")]

        public AxisRange Range

        {

            get

            {

                return indexedRange.RootValue;

            }

            set

            {

                indexedRange.RootValue = value;

            }

        }



        /// <summary>

        /// Gets or sets the axis zoom range of numeric axes. The axis range is the valid range of the axis (i.e that covers the data points in the chart.

        /// The zoom range is the user-defined zoom range (i.e by slider zooming). Not applicable to categorical axis. The range can be specified in adverse order, e.g. 100:1, and is automatically reordered when return either of its low and high boundaries. Further reference to Low and High

        /// in the range thus reflects the order of the current values; i.e the Low value is always reflecting the chronologically lowest value.

        /// </summary>

        [ApiVersion("2.0")]

        public AxisRange ZoomRange

        {

            get

            {

                return zoomRange.Value;

            }

            set

            {

                zoomRange.Value = value;

            }

        }



        /// <summary>

        /// Gets or sets the axis transformation type for numeric axes.

        /// </summary>

        [ApiVersion("2.1.0")]

        public AxisTransformType TransformType

        {

            get

            {

                return indexedTransformType.RootValue;

            }

            set

            {

                indexedTransformType.RootValue = value;

            }

        }



        /// <summary>

        /// Gets the indexed property interface for scale transformation types.

        /// </summary>

        [ApiVersion("2.1.0")]

        public IndexedAxisTransformType IndexedTransformType

        {

            get

            {

                ValidateIndividualScalingSupported();

                return indexedTransformType;

            }

        }



        /// <summary>

        /// Gets or sets if the axis range is reversed.

        /// </summary>

        [ApiVersion("2.1.0")]

        public bool Reversed

        {

            get

            {

                return indexedReversed.RootValue;

            }

            set

            {

                indexedReversed.RootValue = value;

            }

        }



        /// <summary>

        /// Gets the indexed property interface for scale reversions.

        /// </summary>

        [ApiVersion("2.1.0")]

        public IndexedBool IndexedReversed

        {

            get

            {

                ValidateIndividualScalingSupported();

                return indexedReversed;

            }

        }



        /// <summary>

        /// Gets or sets whether to display an individual scale next to the main scale. Not applicable to categorical axis.

        /// </summary>

        [ApiVersion("2.1.0")]

        public bool IndividualScaling

        {

            get

            {

                return individualScaling.Value;

            }

            set

            {

                ValidateIndividualScalingSupported();

                Transactions.ExecuteTransaction(delegate

                {

                    if (value != individualScaling.Value)

                    {

                        EnableAutomaticScaleDockAssignmentIfEnteringMultipleScalesByColor(value, this.IndividualScalingMode);

                    }

                    individualScaling.Value = value;

                });

            }

        }

#if !NETSTANDARD1_3 && !NETSTANDARD2_0
        /// <summary>
        /// Gets or sets the font of axis title.
        /// </summary>
        [ApiVersion("2.2.0")]
        [Obsolete("This API will not work on Linux. Please use TitleFontMetadata instead.", false)]
        public new Font TitleFont
        {
            get { return base.TitleFont; }
            set { base.TitleFont = value; }
        }
#endif

        /// <summary>
        /// Gets or sets the font metadata of axis title.
        /// </summary>
        [ApiVersion("12.5.0")]
        public new FontMetadata TitleFontMetadata
        {
            get { return base.TitleFontMetadata; }
            set { base.TitleFontMetadata = value; }
        }

        [DoNotUseOutsideAssembly]

        internal SfFont GetTitleFont(Styles.Box axisTitleBox)

        {

            return this.GetCachedFontValue(PropertyNames.TitleFont, axisTitleBox);

        }



        internal bool IsIndividualScaling { get { return FeatureMap != null; } }



        internal bool IsDualScalesOrColor

        {

            get

            {

                var mode = this.IndividualScalingMode;

                return mode == IndividualScalingMode.Color || mode == IndividualScalingMode.Dual;

            }

        }



        /// <summary>

        /// Gets or sets the mode to use when translating features into multiple scales.

        /// </summary>

        [ApiVersion("2.1.0")]

        public IndividualScalingMode IndividualScalingMode

        {

            get

            {

                return individualScalingMode.Value;

            }

            set

            {

                ValidateIndividualScalingSupported();



                Transactions.ExecuteTransaction(delegate

                {

                    if (value != individualScalingMode.Value)

                    {

                        EnableAutomaticScaleDockAssignmentIfEnteringMultipleScalesByColor(this.IndividualScaling, value);

                    }



                    individualScalingMode.Value = value;

                });

            }

        }



        void EnableAutomaticScaleDockAssignmentIfEnteringMultipleScalesByColor(bool individualScale, IndividualScalingMode individualScalingMode)
        {
            //If we are enabling individualScaling, only if if we are entering on Scale by color, do we need to enable automatic scale docking.
            if (individualScale && individualScalingMode == IndividualScalingMode.Color)
            {
                var scale = ScaleBase as Scale;
                if (scale != null)
                {
                    scale.IgnoreAutomaticScaleDockAssignment = false;
                }
            }

        }

        /// <summary>

        /// Gets the indexed property interface for ranges.

        /// </summary>

        [ApiVersion("2.1.0")]

        public IndexedAxisRange IndexedRange

        {

            get

            {

                ValidateIndividualScalingSupported();

                return indexedRange;

            }

        }



        /// <summary>

        /// Gets the indexed property interface for auto zoom behavior.

        /// </summary>

        [ApiVersion("2.1.0")]

        public IndexedBool IndexedIncludeZeroInAutoZoom

        {

            get

            {

                ValidateIndividualScalingSupported();

                return indexedIncludeZeroInAutoZoom;

            }

        }



        internal bool IsTransposed

        {

            get

            {

                IScaleAxisHost host = Context.GetService<IScaleAxisHost>();

                return host != null && host.IsTransposed;

            }

        }



        internal Range NumericRange

        {

            get

            {

                return this.CurrentRanges.RawDataRange;

            }

        }



        internal Range NumericZoomRange

        {

            get

            {

                return this.CurrentRanges.RawZoomRange;

            }

        }



        internal Range NumericTransformedZoomRange

        {

            get

            {

                return this.CurrentRanges.ZoomRange;

            }

        }



        internal Range NumericTransformedRange

        {

            get

            {

                return this.CurrentRanges.DataRange;

            }

        }

        #endregion

        #region operations

        /// <summary>

        /// Gets a categorical axis.

        /// </summary>

        [ApiVersion("2.0")]

        public CategoricalScaleAxis Categorical

        {

            get

            {

                return categoricalAxis;

            }

        }



        /// <summary>

        /// Gets a continuous axis.

        /// </summary>

        [ApiVersion("2.0")]

        public ContinuousScaleAxis Continuous

        {

            get

            {

                return continuousAxis;

            }

        }



        internal Ranges CurrentRanges

        {

            get

            {

                return this.currentRanges.Value.Ranges[0];

            }

        }



        internal Ranges GetCurrentRanges(int featureIndex)

        {

            return this.currentRanges.Value.Ranges[featureIndex + 1];

        }



        internal bool SupportsLogScaleWithCurrentSettings

        {

            get

            {

                if (Configuration.SupportsTransformations && AxisMode == AxisMode.Continuous)

                {

                    var map = Continuous.RowMapper;

                    if (map != null)

                    {

                        return map.DataType.IsNumeric;

                    }

                }

                return false;

            }

        }



        internal class Ranges

        {

            public Range RawDataRange = Elteno.Dxp.Data.Range.EmptyRange;

            public Range RawZoomRange = Elteno.Dxp.Data.Range.EmptyRange;

            public Range DataRange = Elteno.Dxp.Data.Range.EmptyRange;

            public Range ZoomRange = Elteno.Dxp.Data.Range.EmptyRange;

        }



        [DoNotUseOutsideAssembly]

        internal class RangesContainer

        {

            public readonly ImmutableList<Ranges> Ranges;
            public readonly Ranges NearRanges;
            public readonly Ranges FarRanges;

            public RangesContainer(IEnumerable<Ranges> ranges, Ranges nearRanges = null, Ranges farRanges = null)
            {

                this.Ranges = new ImmutableList<Ranges>(ranges);
                NearRanges = nearRanges;
                FarRanges = farRanges;
            }
        }



        internal override Trigger FeatureMapDefinition_Trigger(DocumentNode node)

        {

            return Trigger.CreatePropertyTrigger(this, PropertyNames.IndividualScaling, PropertyNames.IndividualScalingMode);

        }



        internal override FeatureMapDefinition FeatureMapDefinition_Compute(DocumentNode node)

        {

            if (!IndividualScaling)

            {

                return null;

            }

            List<string> featureGroupings = new List<string>();

            if (IsDualScalesOrColor)

            {

                featureGroupings.Add("Color");

            }

            else if (IndividualScalingMode == IndividualScalingMode.Trellis)

            {

                featureGroupings.Add("Panels");

            }

            return new FeatureMapDefinition(Name, featureGroupings);

        }



        private static Trigger CurrentRanges_Trigger(DocumentNode node)

        {

            ScaleAxisBase axis = (ScaleAxisBase)node;

            return Trigger.CreateCompositeTrigger(

                Trigger.CreatePropertyTrigger(axis, Axis.PropertyNames.Column, Axis.PropertyNames.RawRowMapper, PropertyNames.ZoomRange, PropertyNames.Range, PropertyNames.IncludeZeroInAutoZoom, PropertyNames.UseLogTransform, PropertyNames.Reversed),

                Trigger.CreateSubTreeTrigger(axis, typeof(Axis.ContinuousAxis), Axis.ContinuousAxis.PropertyNames.ActiveRange),

                axis.GetCurrentRangesTriggerCore());

        }



        internal virtual Trigger GetCurrentRangesTriggerCore()

        {

            return Trigger.NeverTrigger;

        }



        bool IsNormalizedAxis()

        {

            return Context.GetService<IPlotActiveRangeProvider>().IsNormalizedAxis(this);

        }



        #region Continuous ranges



        [Protected]

        internal Ranges CalculateContinuousRanges(CategoryKey propertyKey, Range activeRange)

        {

            Ranges ranges = new Ranges();



            if (IsNormalizedAxis())

            {

                ranges.RawDataRange = Range.GetNumericRange(activeRange);

                ranges.DataRange = ranges.RawDataRange;

                ranges.RawZoomRange = ZoomRange.GetNumericRange(ranges.RawDataRange);

                ranges.ZoomRange = ranges.RawZoomRange;

                ranges.DataRange = Elteno.Dxp.Data.Range.Union(ranges.ZoomRange, ranges.DataRange);

                return ranges;

            }



            if (IsIndividualScaling && propertyKey.IsEmpty)

            {

                ranges.RawDataRange = Elteno.Dxp.Data.Range.UnitRange;

                ranges.DataRange = Elteno.Dxp.Data.Range.UnitRange;

                ranges.RawZoomRange = Elteno.Dxp.Data.Range.Intersection(Elteno.Dxp.Data.Range.UnitRange, ZoomRange.GetNumericRange(ranges.RawDataRange));

                ranges.ZoomRange = ranges.RawZoomRange;

                return ranges;

            }



            var transformer = ValueTransformerFactory.CreateTransformer(GetTransformType(propertyKey));

            bool isLog = transformer is ValueLog10Transformer;

            ranges.RawDataRange = GetRange(propertyKey).GetNumericRange(activeRange);

            if (isLog && ranges.RawDataRange.Low <= 0)

            {

                ranges.RawDataRange = new Elteno.Dxp.Data.Range(activeRange.Low, Math.Max(activeRange.Low, ranges.RawDataRange.High));

            }



            if (!ManualZoom)

            {

                ranges.RawZoomRange = ranges.RawDataRange;

                if (GetIncludeZeroInAutoZoom(propertyKey) && !isLog && Column.Properties.DataType.IsNumeric)

                {

                    ranges.RawZoomRange = Elteno.Dxp.Data.Range.Union(ranges.RawZoomRange, new Elteno.Dxp.Data.Range(0, 0));

                }

                TryTransformRange(transformer, ranges.RawDataRange, out ranges.DataRange);

                TryTransformRange(transformer, ranges.RawZoomRange, out ranges.ZoomRange);

            }

            else if (IsIndividualScaling)

            {

                var reversed = IndexedReversed[propertyKey];



                TryTransformRange(transformer, ranges.RawDataRange, out ranges.DataRange);

                Elteno.Dxp.Data.Range normalizedRange = Elteno.Dxp.Data.Range.Intersection(Elteno.Dxp.Data.Range.UnitRange, ZoomRange.GetNumericRange(Elteno.Dxp.Data.Range.UnitRange));

                if (reversed)

                {

                    normalizedRange = new Elteno.Dxp.Data.Range(1 - normalizedRange.High, 1 - normalizedRange.Low);

                }

                ranges.ZoomRange = Elteno.Dxp.Data.Range.Denormalize(normalizedRange, ranges.DataRange);

                TryInverseTransformRange(transformer, ranges.ZoomRange, out ranges.RawZoomRange);

            }

            else

            {

                ranges.RawZoomRange = ZoomRange.GetNumericRange(ranges.RawDataRange);

                if (isLog && ranges.RawZoomRange.Low <= 0)

                {

                    ranges.RawZoomRange = new Elteno.Dxp.Data.Range(ranges.RawDataRange.Low, Math.Max(ranges.RawDataRange.Low, ranges.RawZoomRange.High));

                }

                TryTransformRange(transformer, ranges.RawDataRange, out ranges.DataRange);

                TryTransformRange(transformer, ranges.RawZoomRange, out ranges.ZoomRange);

            }

            ranges.DataRange = Elteno.Dxp.Data.Range.Union(ranges.ZoomRange, ranges.DataRange);



            return ranges;

        }



        internal virtual RangesContainer CalculateContinuousRangesCore(IList<Range> activeRanges, Ranges baseRanges)

        {

            return null;

        }



        RangesContainer CalculateContinuousRanges()

        {

            var features = FeatureMap;

            var featureCount = features != null ? features.FeatureCount : 0;

            if (Column == null)

            {

                var ranges = new Ranges[featureCount + 1];

                for (int i = 0; i < featureCount + 1; i++)

                {

                    ranges[i] = new Ranges();

                }

                return new RangesContainer(ranges);

            }



            List<Range> activeRanges = new List<Range>(featureCount + 1);



            activeRanges.Add(Continuous.GetActiveRange(-1));

            Ranges baseRanges = CalculateContinuousRanges(CategoryKey.Empty, activeRanges[0]);



            if (featureCount == 0)

            {

                return new RangesContainer(new Ranges[] { baseRanges });

            }



            for (int i = 0; i < featureCount; i++)

            {

                activeRanges.Add(Continuous.GetActiveRange(i));

            }



            var rangesContainer = CalculateContinuousRangesCore(activeRanges, baseRanges);

            if (rangesContainer != null)

            {

                return rangesContainer;

            }



            var host = Context.GetService<IScaleAxisHost>();

            IndexSet featuresToExclude;

            if (IsIndividualScaling

                && IndividualScalingMode == IndividualScalingMode.Color

                && host != null

                && host.GetAlignOriginOfAutomaticRanges(this, out featuresToExclude))

            {

                AlignAutomaticRangesAtOrigin(activeRanges, featuresToExclude);

            }



            List<Ranges> rangesList = new List<Ranges>(featureCount + 1) { baseRanges };

            for (int i = 0; i < featureCount; i++)

            {

                var key = CategoryKey.Create(features.GetKey(i));

                var ranges = CalculateContinuousRanges(key, activeRanges[i + 1]);

                rangesList.Add(ranges);

            }

            return new RangesContainer(rangesList);

        }

        #endregion



        #region Categorical ranges



        Ranges ComputeCategoricalRanges(CategoryMapper rowMapper)

        {

            Ranges ranges = new Ranges();



            if (rowMapper == null || rowMapper.LeafCount == 0)

            {

                return ranges;

            }



            Elteno.Dxp.Data.Range allRange = new Elteno.Dxp.Data.Range(0, rowMapper.LeafCount - 1);

            ranges.RawDataRange = Range.GetNumericRange(allRange);

            ranges.RawZoomRange = ManualZoom ? ZoomRange.GetNumericRange(ranges.RawDataRange) : Elteno.Dxp.Data.Range.Intersection(ranges.RawDataRange, allRange);

            ranges.DataRange = MapLeafToCategory(rowMapper, ranges.RawDataRange);

            ranges.ZoomRange = MapLeafToCategory(rowMapper, ranges.RawZoomRange);

            ranges.DataRange = Elteno.Dxp.Data.Range.Union(ranges.ZoomRange, ranges.DataRange);



            return ranges;

        }



        static NullableRange MapCategoryToLeaf(CategoryMapper rowMapper, NullableRange range)

        {

            int? low = null;

            if (range.Low != null)

            {

                int index = Math.Max(0, (int)(range.Low + 0.5));

                int leaf = rowMapper.MapCategoryToLeaf(index);

                low = leaf - rowMapper.FirstLeaf;

            }



            int? high = null;

            if (range.High != null)

            {

                int index = Math.Min(rowMapper.CategoryCount - 1, (int)(range.High + 0.5));

                int leaf = rowMapper.MapCategoryToLeaf(index);

                high = leaf - rowMapper.FirstLeaf;

            }



            if (low != null && high != null && low > high)

            {

                return new NullableRange(null, null);

            }



            return new NullableRange(low, high);

        }

        /// <summary>

        /// Map a leaf range to its category range.

        /// </summary>

        /// <remarks>

        /// We have to use the nearest category that has at least one data node in the ScaleAxisBase.

        /// y index of map category would be the number of true value in Categorical.CategoryRowMapper.CategoryNodes.

        /// include endpoint, round up for low end point, round down for high end point.

        /// Clamp to min/max.

        /// </remarks>

        /// <param name="rowMapper">The rowmapper.</param>

        /// <param name="range">The axis leaf range.</param>

        /// <returns></returns>

        [DoNotUseOutsideAssemblyAttribute]
        internal static Range MapLeafToCategory(CategoryMapper rowMapper, Range range)
        {
            if (rowMapper.CategoryCount == 0)
            {
                return Elteno.Dxp.Data.Range.EmptyRange;
            }
            int low = (int)(range.Low + 0.5);
            int high = (int)(range.High + 0.5);

            low = Math.Max(0, Math.Min(low, rowMapper.LeafCount - 1));
            high = Math.Max(0, Math.Min(high, rowMapper.LeafCount - 1));

            low += rowMapper.FirstLeaf;
            high += rowMapper.FirstLeaf;

            int lowIndex = -1, highIndex = -1;

            if (!rowMapper.CategoryNodes[low])
            {
                low = rowMapper.CategoryNodes.GetNextIndex(low);
            }
            if (low >= 0)
            {
                lowIndex = rowMapper.MapLeafToCategory(low);
            }
            if (!rowMapper.CategoryNodes[high])
            {
                high = rowMapper.CategoryNodes.GetPreviousIndex(high);
            }
            if (high >= 0)
            {
                highIndex = rowMapper.MapLeafToCategory(high);
            }

            if (lowIndex > highIndex || lowIndex < 0)
            {
                return Elteno.Dxp.Data.Range.EmptyRange;
            }
            return new Elteno.Dxp.Data.Range(lowIndex, highIndex);
        }
        #endregion



        #endregion

        #region Triggers

        internal override Trigger RowMapper_Trigger(DocumentNode node)

        {

            return Trigger.CreateCompositeTrigger(

                base.RowMapper_Trigger(node),

                Trigger.CreatePropertyTrigger(this, Axis.PropertyNames.RawRowMapper, PrivatePropertyNames.CurrentRanges)

                );

        }

        #endregion



        internal override INumericRowMapper RowMapper_Compute(DocumentNode node)

        {

            INumericRowMapper result = null;

            using (Timing.BeginBlock("ScaleAxis.RowMapper_Compute"))

            {

                var ranges = this.CurrentRanges;

                if (AxisMode == AxisMode.Continuous

                    && RawRowMapper is ContinuousRowMapper)

                {

                    var transformer = ((ContinuousAxis)GetContinuousAxis()).GetTransformer();

                    result = ((ContinuousRowMapper)RawRowMapper).WithNewRanges(transformer, ranges.ZoomRange, ranges.RawZoomRange);

                }

                else if (AxisMode == AxisMode.Categorical

                    && RawRowMapper is CategoryMapper)

                {

                    //This is a clone of the RowMapper, as we have just updated it with new ranges.

                    //Note: This is only updating the categories on the first and last axis.

                    var mapper = ((CategoryMapper)RawRowMapper).Clone();

                    mapper.NumericRange = ranges.ZoomRange;



                    Context.GetService<IPlotSortOrderProvider>().SetSortOrder(this, mapper);



                    //Set category gaps behind the scenes when applicable

                    IPlotHierarchyGapProvider hierarchyGapProvider = Context.GetService<IPlotHierarchyGapProvider>();

                    if (hierarchyGapProvider != null)

                    {

                        hierarchyGapProvider.SetGaps(this, mapper);

                    }



                    result = mapper;

                }

            }

            return result;

        }



        internal virtual bool IsAxisSelectorVisible(ScaleDock dock)

        {

            return ShowAxisSelector && dock == ScaleDock.Near;

        }



        #region IndexedProperty helpers



        internal bool GetReversed(CategoryKey key)

        {

            if (!key.IsEmpty)

            {

                return IndexedReversed[key];

            }

            return Reversed;

        }



        internal void SetReversed(CategoryKey key, bool value)

        {

            if (key.IsEmpty)

            {

                Reversed = value;

            }

            else

            {

                IndexedReversed[key] = value;

            }

        }



        internal bool GetIncludeZeroInAutoZoom(CategoryKey key)

        {

            if (!key.IsEmpty)

            {

                return IndexedIncludeZeroInAutoZoom[key];

            }

            return IncludeZeroInAutoZoom;

        }



        internal void SetIncludeZeroInAutoZoom(CategoryKey key, bool value)

        {

            if (key.IsEmpty)

            {

                IncludeZeroInAutoZoom = value;

            }

            else

            {

                IndexedIncludeZeroInAutoZoom[key] = value;

            }

        }



        internal AxisTransformType GetTransformType(CategoryKey key)

        {

            if (!key.IsEmpty)

            {

                return IndexedTransformType[key];

            }

            return TransformType;

        }



        internal void SetTransformType(CategoryKey key, AxisTransformType value)

        {

            if (key.IsEmpty)

            {

                TransformType = value;

            }

            else

            {

                IndexedTransformType[key] = value;

            }

        }



        internal AxisRange GetRange(CategoryKey key)

        {

            if (!key.IsEmpty)

            {

                return IndexedRange[key];

            }

            return Range;

        }



        internal void SetRange(CategoryKey key, AxisRange value)

        {

            if (key.IsEmpty)

            {

                Range = value;

            }

            else

            {

                IndexedRange[key] = value;

            }

        }

        #endregion



        internal void ResetRanges()

        {

            ResetRanges(true);

        }



        private void ResetRanges(bool resetOverallRange)

        {

            InternalTransaction(delegate

            {

                if (resetOverallRange)

                {

                    Range = AxisRange.DefaultRange;

                }

                zoomRange.Value = AxisRange.DefaultRange;

            });

        }



        internal AxisRange CalculateAxisRangeForDualScale(ScaleDock dock)

        {

            var ranges = dock == ScaleDock.Near ? currentRanges.Value.NearRanges : currentRanges.Value.FarRanges;

            if (ranges == null)

            {

                return AxisRange.DefaultRange;

            }

            CategoryKey key = new CategoryKey(dock);

            var transformer = ValueTransformerFactory.CreateTransformer(GetTransformType(key));

            return CalculateAxisRange(ranges.ZoomRange, transformer);

        }



        internal AxisRange CalculateAxisRange(CategoryKey key)

        {

            var transformer = ValueTransformerFactory.CreateTransformer(GetTransformType(key));

            Range range;

            if (key == null)

            {

                range = CurrentRanges.ZoomRange;

            }

            else

            {

                Range r = Elteno.Dxp.Data.Range.EmptyRange;

                Feature f = GetFeatureForCategoryKey(key);

                if (f != null)

                {

                    r = GetCurrentRanges(f.Index).ZoomRange;

                }

                range = r;

            }

            return CalculateAxisRange(range, transformer);

        }



        internal AxisRange CalculateAxisRange(Elteno.Dxp.Data.Range range, IValueTransformer transformer)

        {

            if (this.AxisMode != AxisMode.Continuous)

            {

                throw new InvalidOperationException(

                    Localization.FormatInvariant("Axis range cannot be calculated when the axis is categoric."));

            }

            Elteno.Dxp.Data.Range inverseTransformedRange;

            if (TryInverseTransformRange(transformer, range, out inverseTransformedRange)

                && Column != null)

            {

                var dataType = (this.RowMapper as ContinuousRowMapper).DataType;

                if (!(dataType.IsNumeric || dataType.IsTime || dataType == DataType.TimeSpan))

                {

                    dataType = DataType.Integer;

                }

                object low, high;

                if (DataType.TryConvertFromNumeric(inverseTransformedRange.Low, out low, dataType)

                    && DataType.TryConvertFromNumeric(inverseTransformedRange.High, out high, dataType))

                {

                    return new AxisRange(low, high);

                }

            }

            return AxisRange.DefaultRange;

        }



        internal AxisRange CalculateAxisRange(Elteno.Dxp.Data.Range range)

        {

            if (this.AxisMode != AxisMode.Continuous)

            {

                throw new InvalidOperationException(

                    "Axis range cannot be calculated when the axis is categorical.");

            }

            var transformer = Continuous.GetTransformer();

            return CalculateAxisRange(range, transformer);

        }



        internal virtual CategoryKey GetIndexedPropertyKey(FeatureMap featureMap, int featureIndex)

        {

            return CategoryKey.Create(featureMap.GetKey(featureIndex));

        }



        void AlignAutomaticRangesAtOrigin(IList<Elteno.Dxp.Data.Range> activeRanges, IndexSet featuresToExclude)

        {

            var feats = FeatureMap;

            var numRanges = activeRanges.Count;

            var automaticFeatures = new IndexSet(numRanges, false);

            var reversedFeatures = new IndexSet(numRanges, false);

            var meanOrigin = 0.0;

            var numOrigins = 0;

            for (int i = 0; i < feats.FeatureCount; i++)

            {

                if (featuresToExclude != null && featuresToExclude[i])

                {

                    continue;

                }

                var key = feats.GetKey(i);

                if (IndexedRange[key] == AxisRange.DefaultRange)

                {

                    automaticFeatures[i + 1] = true;

                    activeRanges[i + 1] = Elteno.Dxp.Data.Range.Union(activeRanges[i + 1], new Elteno.Dxp.Data.Range(0, 0));

                    var r = activeRanges[i + 1];

                    if (!r.IsEmptyRange)

                    {

                        var o = GetRelativeOriginOfRange(r);

                        if (IndexedReversed[key])

                        {

                            o = 1 - o;

                            reversedFeatures[i + 1] = true;

                        }

                        meanOrigin += o;

                        numOrigins++;

                    }

                }

            }

            if (numOrigins > 0)

            {

                meanOrigin /= numOrigins;

            }

            foreach (var i in automaticFeatures)

            {

                activeRanges[i] = ScaleRangeToRelativeOrigin(activeRanges[i], reversedFeatures[i] ? 1 - meanOrigin : meanOrigin);

            }

        }





        [DoNotUseOutsideAssembly]

        internal static double GetRelativeOriginOfRange(Elteno.Dxp.Data.Range range)

        {

            if (range.Low >= 0)

            {

                return 0;

            }

            else if (range.High <= 0)

            {

                return 1;

            }

            return (-range.Low) / (range.High - range.Low);

        }



        [DoNotUseOutsideAssembly]

        internal static Elteno.Dxp.Data.Range ScaleRangeToRelativeOrigin(Elteno.Dxp.Data.Range range, double relativeOrigin)

        {

            if (range.IsEmptyRange)

            {

                if (relativeOrigin >= 1)

                {

                    range = new Elteno.Dxp.Data.Range(-1, 0);

                }

                else

                {

                    range = new Elteno.Dxp.Data.Range(0, 1);

                }

            }



            if (relativeOrigin <= 0 || relativeOrigin >= 1)

            {

                return range;

            }



            if (Math.Abs(range.High / (1 - relativeOrigin)) > Math.Abs(range.Low / relativeOrigin))

            {

                return new Elteno.Dxp.Data.Range((relativeOrigin * -range.High) / (1 - relativeOrigin), range.High);

            }

            return new Elteno.Dxp.Data.Range(range.Low, (1 - relativeOrigin) * -range.Low / relativeOrigin);

        }

        #region IAxis members



        /// <summary>

        /// Extension point for services. Derived classes can override to return reference to own services implementing specific interfaces.

        /// </summary>

        /// <param name="serviceType"></param>

        /// <returns></returns>

        protected override object GetService(Type serviceType)

        {

            if (serviceType == typeof(IRowMapperProvider))

            {

                return this;

            }

            return base.GetService(serviceType);

        }



        #endregion



        /// <summary>

        /// Serialization constructor.

        /// </summary>

        /// <param name="info"></param>

        /// <param name="context"></param>

        protected ScaleAxisBase(SerializationInfo info, StreamingContext context) : base(info, context)

        {

            PersistenceVersionAttribute persistedVersion = base.GetPersistedVersion(info, context, typeof(ScaleAxisBase));



            DeserializeProperty(info, context, PropertyNames.ShowAxisSelector, out showAxisSelector);

            DeserializeProperty(info, context, PropertyNames.ManualZoom, out manualZoom);

            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, out categoricalAxis);

            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out continuousAxis);



            DeserializeProperty(info, context, PropertyNames.IndividualScaling, out individualScaling);

            DeserializeProperty(info, context, PropertyNames.IndividualScalingMode, out individualScalingMode);



            DeserializeProperty(info, context, PropertyNames.IncludeZeroInAutoZoom, out includeZeroInAutoZoom);

            DeserializeProperty(info, context, PropertyNames.Range, out range);

            DeserializeProperty(info, context, PropertyNames.Reversed, out reversed);

            DeserializeProperty(info, context, PropertyNames.TransformType, out transformType);



            if (persistedVersion.GreaterThanOrEqual(34, 0))

            {

                DeserializeProperty(info, context, PropertyNames.ZoomRange, out zoomRange);

                DeserializeProperty(info, context, PropertyNames.InitialZoomRange, out this.initialZoomRange);

            }

            else if (persistedVersion.GreaterThanOrEqual(10, 10))

            {

                var userSetZoomRange = (AxisRange)info.GetValue("UserSetZoomRange", typeof(AxisRange));

                CreateProperty(PropertyNames.ZoomRange, out zoomRange, userSetZoomRange);



                bool userHasSetZoomRange = info.GetBoolean("UserHasSetZoomRange");

                var initialZoomRange = (InitialZoomRange)info.GetValue("InitialZoomRange", typeof(InitialZoomRange));



                {

                    DeserializationContext.AddPostDeserializationCallback(

                        context,

                        () =>

                        {

                            if (!userHasSetZoomRange && initialZoomRange.Computed)

                            {

                                zoomRange.Value = initialZoomRange.Range;

                            }

                            if (IsNormalizedAxis() && TransformType != AxisTransformType.None)

                            {

                                zoomRange.Value = AxisRange.DefaultRange;

                            }

                        });

                    CreateProperty(PropertyNames.InitialZoomRange, out this.initialZoomRange, new InitialZoomRange());

                }

            }

            else

            {

                DeserializeProperty(info, context, PropertyNames.ZoomRange, out zoomRange);

                CreateProperty(PropertyNames.InitialZoomRange, out this.initialZoomRange, new InitialZoomRange());

            }



            if (persistedVersion.GreaterThanOrEqual(6, 0))

            {

                DeserializeProperty(info, context, PrivatePropertyNames.InhibitAnimation, out inhibitAnimation);

            }

            else

            {

                CreateProperty(PrivatePropertyNames.InhibitAnimation, out inhibitAnimation, false);

            }





            //Init cached properties

            this.indexedIncludeZeroInAutoZoom = new IndexedBool(includeZeroInAutoZoom);

            this.indexedRange = new IndexedAxisRange(range);

            this.indexedReversed = new IndexedBool(reversed);

            this.indexedTransformType = new IndexedAxisTransformType(transformType);



            InitRuntimeProperties(out this.currentRanges);

        }



        /// <summary>

        /// Serialization method

        /// </summary>

        /// <param name="info"></param>

        /// <param name="context"></param>

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)

        {

            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, categoricalAxis);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, continuousAxis);



            SerializeProperty(info, context, manualZoom);

            SerializeProperty(info, context, zoomRange);

            SerializeProperty(info, context, initialZoomRange);

            var persistingVersion = context.GetPersistingVersion();

            if (persistingVersion.IsLessThan(34, 0))

            {

                AxisRange tmpZoomRange = zoomRange.Value;

                bool userHasSetZoomRange = manualZoom.Value

                                           && tmpZoomRange.High != null

                                           && tmpZoomRange.Low != null;

                info.AddValue("UserSetZoomRange", tmpZoomRange);

                info.AddValue("UserHasSetZoomRange", userHasSetZoomRange);

            }

            SerializeProperty(info, context, showAxisSelector);

            SerializeProperty(info, context, inhibitAnimation);



            SerializeProperty(info, context, individualScaling);

            if (persistingVersion.IsGreaterThanOrEqual(45, 0))

            {

                SerializeProperty(info, context, individualScalingMode);

            }

            else

            {

                var mode = individualScalingMode.Value;

                var persistingMode = mode == IndividualScalingMode.Dual ? IndividualScalingMode.Color : mode;//Note: Dual is converted to scale by color. 

                info.AddValue(ScaleAxisBase.PropertyNames.IndividualScalingMode.Internals.Name, persistingMode, typeof(IndividualScalingMode));

            }



            SerializeProperty(info, context, includeZeroInAutoZoom);

            SerializeProperty(info, context, range);

            SerializeProperty(info, context, reversed);

            SerializeProperty(info, context, transformType);

        }



        internal override string ConfigurationError

        {

            get

            {

                var error = base.ConfigurationError;

                if (error != null)

                {

                    return error;

                }

                if (IndividualScaling)

                {

                    if (AxisMode == AxisMode.Categorical)

                    {

                        return Resources.ConfigurationError_IndividualScalingOnCategoricalAxis;

                    }

                    var dataTable = Context.GetService<VisualizationData>().DataTableReference;

                    if (dataTable != null)

                    {

                        if (PlotExpression.IsMultiple)

                        {

                            var names = new Set<string>();

                            foreach (var expression in PlotExpression.AxisExpressions)

                            {

                                var name = expression.GetDisplayName(dataTable, false);

                                if (names.Contains(name))

                                {

                                    return Localization.Format(Resources.ConfigurationError_IndividualScalingDuplicateColumn, name);

                                }

                                names.Add(name);

                            }

                        }

                        if (PlotExpressionTypeChecked.IsValid)

                        {

                            if (PlotExpressionTypeChecked.Expression.AxisExpressions.Any(expression => !expression.DataType.IsNumeric))

                            {

                                return Resources.ConfigurationError_IndividualScalingNonNumericData;

                            }

                        }

                    }

                }

                return null;

            }

        }



        internal override bool InitFrom(Axis sourceAxis)

        {

            if (!base.InitFrom(sourceAxis))

            {

                return false;

            }

            ScaleAxisBase scaleAxisBase = sourceAxis as ScaleAxisBase;

            if (scaleAxisBase == null)

            {

                return false;

            }



            this.ShowAxisSelector = scaleAxisBase.ShowAxisSelector;

            this.Reversed = scaleAxisBase.Reversed;

            if (Configuration.SupportsTransformations)

            {

                this.TransformType = scaleAxisBase.TransformType;

            }

            this.ManualZoom = scaleAxisBase.ManualZoom;

            if (this.ManualZoom)

            {

                this.ZoomRange = scaleAxisBase.ZoomRange;

            }

            if (Configuration.SupportsMultipleScalings

                && scaleAxisBase.Configuration.SupportsMultipleScalings

                && scaleAxisBase.IndividualScaling

                && SupportScaleMode(scaleAxisBase.IndividualScalingMode))

            {

                this.IndividualScaling = scaleAxisBase.IndividualScaling;

                this.IndividualScalingMode = scaleAxisBase.IndividualScalingMode;

            }

            return true;

        }



        /// <summary>

        /// Gets the continuous axis. This is required to avoid a break in serialization between old (2.2) and new (3.0).

        /// 

        /// This is NOT the public API that we keep for compatibility for the Continuous member.

        /// </summary>

        /// <returns>

        /// The continuous axis.

        /// </returns>

        internal override IContinuousAxis GetContinuousAxis()

        {

            return continuousAxis;

        }



        /// <summary>

        /// Gets the categorical axis. This is required to avoid a break in serialization between old (2.2) and new (3.0).

        /// 

        /// This is NOT the public API that we keep for compatibility for the Categorical member.

        /// </summary>

        /// <returns>

        /// The categorical axis.

        /// </returns>

        internal override ICategoricalAxis GetCategoricalAxis()

        {

            return categoricalAxis;

        }



        /// <summary>

        /// For internal use.

        /// </summary>

        /// <param name="conf">Configuration builder.</param>

        /// <param name="axes">Axes collection this axis belongs to.</param>

        [DoNotUseOutsideAssembly]

        internal virtual void ConfigureIndexedProperties(PlotDataConfigurationBuilder conf, IList<IDataAxis> axes)

        {

            var transformTypeProperty = IndexedProperty<AxisTransformType>.AsIIndexedProperty(this.transformType,

                (AxisTransformType transformType) =>

                {

                    switch (transformType)

                    {

                        case AxisTransformType.None: return 0;

                        case AxisTransformType.Log10: return 1;

                        default: throw new ArgumentOutOfRangeException("transformType");

                    }

                });

            conf.AddIndexedProperty("TransformType", axes, transformTypeProperty);



            var reversedProperty = IndexedProperty<bool>.AsIIndexedProperty(this.reversed, (bool reversed) => reversed ? 1 : 0);

            conf.AddIndexedProperty("Reversed", axes, reversedProperty);



            var includeZeroProperty = IndexedProperty<bool>.AsIIndexedProperty(this.includeZeroInAutoZoom, (bool includeZero) => includeZero ? 1 : 0);

            conf.AddIndexedProperty("IncludeZeroInAutoZoom", axes, includeZeroProperty);

        }



        internal override bool OnConfigureAxis(Visualization plot, PlotHeuristics heuristics)

        {

            if (heuristics.Name == "AxisExpressions" && heuristics.GetProperty("Axis") == (object)this)

            {

                var expressions = heuristics.GetProperty("Expressions") as PlotExpressionParsed;

                if (expressions != null

                    && expressions.IsSingle

                    && expressions.AxisExpressions[0].IsSimpleBinning

                    && PlotExpression.IsSingle

                    && !PlotExpression.AxisExpressions[0].IsBinning

                    && expressions.AxisExpressions[0].ColumnNamesQualified.Count == PlotExpression.AxisExpressions[0].ColumnNamesQualified.Count)

                {

                    var newColumns = expressions.AxisExpressions[0].ColumnNamesQualified;

                    var currentColumns = PlotExpression.AxisExpressions[0].ColumnNamesQualified;

                    bool sameColumns = newColumns.Count == currentColumns.Count;

                    if (sameColumns)

                    {

                        foreach (QualifiedName column in (IEnumerable<QualifiedName>)currentColumns)

                        {

                            if (!newColumns.Contains(column))

                            {

                                sameColumns = false;

                                break;

                            }

                        }

                    }

                    if (sameColumns)

                    {

                        heuristics.SetProperty("GuessAxisMode", false);

                    }

                }

            }

            return base.OnConfigureAxis(plot, heuristics);

        }



        private void ValidateIndividualScalingSupported()

        {

            if (!Configuration.SupportsMultipleScalings)

            {

                throw new InvalidOperationException("Individual scaling is not supported for this axis.");

            }

        }



        #region IZoomable



        Trigger IZoomable.RangeTrigger

        {

            get

            {

                return Trigger.CreatePropertyTrigger(this, Axis.PropertyNames.AxisMode, PropertyNames.ManualZoom, PropertyNames.Reversed, PropertyNames.ZoomRange, PropertyNames.Range, PrivatePropertyNames.CurrentRanges);

            }

        }



        bool IZoomable.CanZoom

        {

            get

            {

                return ManualZoom;

            }

        }



        bool IZoomable.IsAwaitingStreamingData

        {

            get

            {

                return Context.GetAncestor<Visualization>().IsAwaitingStreamingData();

            }

        }



        bool IZoomable.IsCategorical

        {

            get

            {

                return AxisMode == AxisMode.Categorical;

            }

        }



        bool IZoomable.Reversed

        {

            get

            {

                // Ignore the reversed setting when individual scaling is enabled.

                // This is because we don't want the main scales to be reversed when the features are.  

                // In that case we want the main scales to form a cut intervall, and reverse the scales actually attached to the features.    

                if (IndividualScaling)

                {

                    return false;

                }



                return Reversed;

            }

        }



        Elteno.Dxp.Data.Range IZoomable.Range

        {

            get { return NumericTransformedRange; }



        }



        // zoom range is already normalized from axis ranges and zoom inputs

        Elteno.Dxp.Data.Range IZoomable.ZoomRange

        {

            get { return NumericTransformedZoomRange; }

        }



        NullableRange IZoomable.SymbolicZoomRange

        {

            get { return new NullableRange(ZoomRange.Low == null ? (double?)null : NumericTransformedZoomRange.Low, ZoomRange.High == null ? (double?)null : NumericTransformedZoomRange.High); }

        }



        internal bool TryConvertZoomRange(NullableRange range, out AxisRange axisRange)

        {

            axisRange = AxisRange.DefaultRange;



            if (this.AxisMode == AxisMode.Continuous)

            {

                if (IsIndividualScaling || IsNormalizedAxis())

                {

                    axisRange = new AxisRange(range.Low, range.High);

                    return true;

                }



                NullableRange inverseTransformedRange;

                var transformer = Continuous.GetTransformer();

                if (TryInverseTransformRange(transformer, range, out inverseTransformedRange) && Column != null)

                {

                    var dataType = DataType;

                    if (!(dataType.IsNumeric || dataType.IsTime || dataType == DataType.TimeSpan))

                    {

                        dataType = DataType.Integer;

                    }

                    object low = null;

                    if (inverseTransformedRange.Low != null && !DataType.TryConvertFromNumeric(inverseTransformedRange.Low.Value, out low, dataType))

                    {

                        return false;

                    }



                    object high = null;

                    if (inverseTransformedRange.High != null && !DataType.TryConvertFromNumeric(inverseTransformedRange.High.Value, out high, dataType))

                    {

                        return false;

                    }

                    axisRange = new AxisRange(low, high);

                    return true;

                }

            }

            else

            {

                var rowMapper = RawRowMapper as CategoryMapper;

                if (rowMapper != null)

                {

                    NullableRange ClampToCategories(NullableRange r)

                    {

                        int maxIndex = rowMapper.CategoryCount - 1;

                        return new NullableRange(r.Low != null ? (double?)Math.Min(r.Low.Value, maxIndex) : null, r.High != null ? (double?)Math.Min(r.High.Value, maxIndex) : null);

                    }



                    var leafRange = MapCategoryToLeaf(rowMapper, ClampToCategories(range));

                    var low = leafRange.Low == null ? null : (object)((int)(leafRange.Low.Value + 0.5));

                    var high = leafRange.High == null ? null : (object)((int)(leafRange.High.Value + 0.5));



                    axisRange = new AxisRange(low, high);

                    return true;

                }

            }

            return false;

        }



        Action IZoomable.CreateZoomAction(NullableRange range)

        {

            AxisRange axisRange;

            var axis = new DocumentNodeHandle<ScaleAxisBase>(this);

            if (TryConvertZoomRange(range, out axisRange))

            {

                return () =>

                {

                    if (axis.AttachedLiveNode != null)

                    {

                        axis.AttachedLiveNode.ZoomRange = axisRange;

                    }

                };

            }

            return () => { };

        }



        void IZoomable.Reset()

        {

            ResetRanges(false);

        }



        [DoNotUseOutsideAssembly]

        internal bool CalculateZoomRange(double p, double zoomFactor, out AxisRange axisRange)

        {

            const double minOutZoom = 0.0;

            const double maxOutZoom = 1.0;



            axisRange = AxisRange.DefaultRange;



            if (!ManualZoom)

            {

                return false;

            }



            if (zoomFactor == 1 || zoomFactor <= 0)

            {

                return false;

            }



            p = Math.Max(minOutZoom, Math.Min(maxOutZoom, p));



            var dataRange = CurrentRanges.DataRange;

            var zoomRange = CurrentRanges.ZoomRange;



            if (zoomRange.Width == 0 && zoomFactor < 1)

            {

                return false;

            }



            if (zoomRange.Width == dataRange.Width && zoomFactor > 1)

            {

                return true;

            }



            var pZoom = zoomRange.Low + p * zoomRange.Width;

            var zoomRangeHalfWidthFactor = zoomRange.Width * zoomFactor;



            var low = pZoom - zoomRangeHalfWidthFactor * p;

            var high = pZoom + zoomRangeHalfWidthFactor * (1 - p);



            if (((IZoomable)this).IsCategorical)

            {

                // Make sure high and low are integers for Categorical range

                low = Math.Round(low);

                high = Math.Round(high);

                pZoom = Math.Round(pZoom);



                // Specal case: If rounded of both high and low is equal to zoomRange, we are in a situation

                // were we are staying with the same zoomRange.  Adjust either high or low to force different zoom range.

                if (low == zoomRange.Low && high == zoomRange.High)

                {

                    if (Math.Abs(pZoom - zoomRange.Low) < Math.Abs(pZoom - zoomRange.High))

                    {

                        // closer to low-end

                        if (zoomFactor < 1)

                        {

                            high--;

                        }

                        else

                        {

                            low--;

                        }

                    }

                    else if (Math.Abs(pZoom - zoomRange.Low) > Math.Abs(pZoom - zoomRange.High))

                    {

                        // closer to high-end

                        if (zoomFactor < 1)

                        {

                            low++;

                        }

                        else

                        {

                            high++;

                        }

                    }



                    // Check again, we still stuck, the zoom range might already be at the extremes of its range

                    // and now will it be clamped to be within the data range

                    low = Math.Max(dataRange.Low, low);

                    high = Math.Min(dataRange.High, high);



                    if (low == zoomRange.Low && high == zoomRange.High)

                    {

                        // Adjust either low or high in the opposite direction

                        if (zoomFactor < 1)

                        {

                            low++;

                            high--;

                        }

                        else

                        {

                            low--;

                            high++;

                        }

                    }

                }

            }

            else

            {

                if (low < dataRange.Low)

                {

                    high += dataRange.Low - low;

                    low += dataRange.Low - low;

                }

                if (high > dataRange.High)

                {

                    low -= high - dataRange.High;

                    high -= high - dataRange.High;

                }

            }



            NullableRange newRange = new NullableRange(low > dataRange.Low ? (double?)low : null, high < dataRange.High ? (double?)high : null);

            return TryConvertZoomRange(newRange, out axisRange);

        }

        #endregion



        #region Internal Copying/Comparing methods



        internal virtual void CopyIndexedProperties(ScaleAxisBase from)

        {

            if (Configuration.SupportsTransformations)

            {

                this.transformType.ReplaceAll(from.transformType);

            }

            this.reversed.ReplaceAll(from.reversed);

            this.includeZeroInAutoZoom.ReplaceAll(from.includeZeroInAutoZoom);

            this.range.ReplaceAll(from.range);

            this.ScaleBase.CopyIndexedProperties(from.ScaleBase);

        }



        internal bool IsSubsettingExpressions()

        {

            ColorAxis colorAxis = Context.GetService<ColorAxis>();

            if (colorAxis == null)

            {

                return false;

            }

            return IndividualScaling && colorAxis.PlotExpression.ContainsColumnNamesLevel() && colorAxis.PlotExpression.IsSingle && IsDualScalesOrColor;

        }



        #endregion



        #region Zoom



        internal Feature GetFeatureForCategoryKey(CategoryKey categoryKey)

        {

            foreach (Feature feature in GetFeatures())

            {

                if (categoryKey.Equals(CategoryKey.CreateFromFeature(feature)))

                {

                    return feature;

                }

            }

            return null;

        }



        internal Elteno.Dxp.Data.Range GetScaleRange(CategoryKey categoryKey)

        {

            if (categoryKey == null)

            {

                return CurrentRanges.ZoomRange;

            }

            else

            {

                Elteno.Dxp.Data.Range r = Elteno.Dxp.Data.Range.EmptyRange;

                Feature f = GetFeatureForCategoryKey(categoryKey);

                if (f != null)

                {

                    r = GetCurrentRanges(f.Index).ZoomRange;

                }

                return r;

            }

        }



        internal bool SupportScaleMode(IndividualScalingMode mode)

        {

            if (!Configuration.SupportsMultipleScalings)

            {

                return false;

            }



            if (mode == IndividualScalingMode.Color || mode == IndividualScalingMode.Dual)

            {

                if (Context.GetAncestor<Visualization>() is WaterfallChart)

                {

                    return false;

                }

            }



            return true;

        }

        #endregion



        #region IRowMapperProvider members



        INumericRowMapper IRowMapperProvider.GetRowMapper(object target)

        {

            return RowMapper;

        }

        #endregion



        #region IFormattingAxis members

        IFormattingHost IFormattingAxis.GetFormattingHost()

        {

            return ScaleBase;

        }



        bool IFormattingAxis.TryGetFormattingDataType(out DataType dataType)

        {

            return this.TryGetFormattingDataType(out dataType);

        }



        IEnumerable<Feature> IFormattingAxis.GetFeatures()

        {

            return GetFeatures();

        }

        #endregion



        #region Sub-axes



        /// <summary>

        /// Categorical scale axis.

        /// </summary>

        [ApiVersion("2.0")]

        [Serializable]

        [PersistenceVersion(4, 0)]

        public sealed class CategoricalScaleAxis : Axis.CategoricalAxis

        {

            internal CategoricalScaleAxis(AxisConfiguration configuration) : base(configuration)

            { }



            private CategoricalScaleAxis(SerializationInfo info, StreamingContext context) : base(info, context)

            { }

        }



        /// <summary>

        /// Continuous scale axis.

        /// </summary>

        [ApiVersion("2.0")]

        [Serializable]

        [PersistenceVersion(4, 0)]

        public sealed class ContinuousScaleAxis : Axis.ContinuousAxis

        {

            internal ContinuousScaleAxis(AxisConfiguration configuration)

                : base(configuration)

            {



            }



            private ScaleAxisBase ScaleAxisBase

            {

                get

                {

                    return Context.GetAncestor<ScaleAxisBase>();

                }

            }



            /// <summary>

            /// Called by the base ContinuousAxis class to discover triggers.

            /// </summary>

            [DoNotUseOutsideAssembly]

            internal override Trigger GetForcePositiveTrigger(DocumentNode node)

            {

                return Trigger.CreatePropertyTrigger(ScaleAxisBase, ScaleAxisBase.PropertyNames.TransformType);

            }



            /// <summary>

            /// Called by the base ContinuousAxis class to reveal whether forcePositive is set for a certain feature.

            /// </summary>

            [DoNotUseOutsideAssembly]

            internal override bool GetForcePositive(int featureIndex)

            {

                AxisTransformType transformType = AxisTransformType.None;

                ScaleAxisBase scaleAxis = ScaleAxisBase;

                if (featureIndex == -1)

                {

                    transformType = scaleAxis.TransformType;

                }

                else

                {

                    FeatureMap featureMap = scaleAxis.FeatureMap;

                    if (featureMap != null)

                    {

                        CategoryKey key = scaleAxis.GetIndexedPropertyKey(featureMap, featureIndex);

                        transformType = scaleAxis.IndexedTransformType[key];

                    }

                }

                return (transformType == AxisTransformType.Log10);

            }

            #region serialization

            private ContinuousScaleAxis(SerializationInfo info, StreamingContext context) : base(info, context)

            { }



            /// <summary>

            /// Serializes this object on the specified SerializationInfo.

            /// </summary>

            /// <param name="info"></param>

            /// <param name="context"></param>

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)

            {

                base.GetObjectData(info, context);

            }

            #endregion

        }



        #endregion

    }

}
