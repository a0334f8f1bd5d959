/*
 * Holds the settings that decide marker size from a continuous column: a Range, a ScaleType, a
 * continuous sub-axis and a size legend item, all stored as document properties and restored in
 * the order they are serialized. RowMapper_Compute turns Range and the sub-axis's active range
 * into a numeric range, made symmetric about zero for ratio scale. RowMapper_Trigger recomputes
 * that range when either setting changes. CreateSizeMapper picks a marker size range from the
 * view's MarkerSizeState and builds a SizeMapper, which maps numeric values into that size range
 * one at a time or as cursor expressions, clamping them to the data range. Changing the axis
 * expression clears Range.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Cursors;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A container that holds everything needed to manage the size of marks in a scatter plot.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 10)]
    [ApiVersion("2.0")]
    public sealed class SizeAxis : Axis
    {
        /// <summary>
        /// Property names used by <see cref="SizeAxis"/> and <see cref="SizeAxisContinuous"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : Axis.PropertyNames
        {
            /// <summary>
            /// The name for the Range property. Notifications are received when the value of the <see cref="SizeAxis.Range"/> property changes.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Range = CreatePropertyName("Range");

            /// <summary>
            /// The name for the ScaleType property. Notifications are received when the value of the<see cref="SizeAxis.ScaleType"/> property changes.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName ScaleType = CreatePropertyName("ScaleType");



            /// <summary>
            /// Creates a new instance of this class.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Names for the two read-only child nodes. Being private, they stay out of the public
        /// PropertyNames set.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName ContinuousAxis = CreatePropertyName("ContinuousAxis");
            public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");

            protected PrivatePropertyNames()
            {
            }
        }

        /// <summary>
        /// Created once in the constructor or restored on deserialization, and never replaced;
        /// Continuous and LegendItem return them directly.
        /// </summary>
        private readonly SizeAxisContinuous continuousAxis;
        private readonly LegendSizeItem legendItem;
        /// <summary>
        /// Undoable values. Range defaults to AxisRange.DefaultRange and ScaleType to
        /// IntervalScale, and both feed RowMapper_Compute.
        /// </summary>
        private readonly UndoableProperty<AxisRange> range;
        private readonly UndoableProperty<ContinuousScaleType> scaleType;

        /// <summary>
        /// Defaults to a continuous axis configuration.
        /// </summary>
        internal SizeAxis(string name)
            : this(name, AxisConfiguration.ContinuousAxis())
        {
        }

        internal SizeAxis(string name, AxisConfiguration configuration)
            : base(name, configuration)
        {
            CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new SizeAxisContinuous(configuration), out continuousAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendSizeItem(true), out legendItem);
            CreateProperty(PropertyNames.Range, out range, AxisRange.DefaultRange);
            CreateProperty(PropertyNames.ScaleType, out scaleType, ContinuousScaleType.IntervalScale);
        }
        /// <summary>
        /// Listens to changes in the expression property and resets the range of the axis.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            //For expression
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                delegate
                {
                    // Any range set for the previous expression is dropped; null is passed for
                    // both ends.
                    Range = new AxisRange(null, null); // resetting the range.
                },
                Trigger.CreatePropertyTrigger(this, PropertyNames.Expression));
        }

        private SizeAxis(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out continuousAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
            DeserializeProperty(info, context, PropertyNames.Range, out range);
            DeserializeProperty(info, context, PropertyNames.ScaleType, out scaleType);
        }

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, continuousAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
            SerializeProperty(info, context, range);
            SerializeProperty(info, context, scaleType);
        }

        /// <summary>Sets the marker size range. Markers are scaled with the data range being mapped to this size range.</summary>
        /// <param name="viewContext">Visualization <see cref="VisualViewContext"/>.</param>
        /// <param name="sizeRange">The size range in pixels.</param>
        [DoNotUseOutsideAssembly]
        internal static void SetMarkerSizeRangeInPixels(VisualViewContext viewContext, Range sizeRange)
        {
            // Stores the pixel range on the view's items. CreateSizeMapper reads it only when no
            // 3D range is set.
            viewContext.Items.MarkerSizeRangeInPixels = sizeRange;
        }

        /// <summary>Sets the marker size range. Markers are scaled with the data range being mapped to this size range.</summary>
        /// <param name="viewContext">Visualization <see cref="VisualViewContext"/>.</param>
        /// <param name="sizeRange">The size range in scene units. The value is relative to WorldMap.Box.Width.</param>
        [DoNotUseOutsideAssembly]
        internal static void SetMarkerSizeRange3D(VisualViewContext viewContext, RangeF sizeRange)
        {
            // A 3D range stored here takes priority over both the pixel range and the per-layer
            // range in CreateSizeMapper.
            viewContext.Items.MarkerSizeRange3D = sizeRange;
        }

        [DoNotUseOutsideAssembly]
        internal static void SetMarkerSizeRangeForLayer(VisualViewContext viewContext, Range sizeRange, Maps.MarkerLayerVisualization layerVisualization)
        {
            // Stored per layer. CreateSizeMapper reads it only for an axis inside a
            // MarkerLayerVisualization, and only when neither the 3D nor the pixel range is set.
            viewContext.Items.SetMarkerSizeRangeForLayer(layerVisualization, sizeRange);
        }

        private const string MarkerSizeRangeInPixels = "MarkerSizeRangeInPixels";

        private const string MarkerSizeRange3D = "MarkerSizeRange3D";

        /// <summary>
        /// Gets the size continuous axis.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal SizeAxisContinuous Continuous
        {
            get
            {
                return continuousAxis;
            }
        }

        /// <summary>
        /// Gets the item to use when displaying the size legend section.
        /// </summary>
        /// <returns>The legend item.</returns>
        public LegendSizeItem LegendItem
        {
            [ApiVersion("2.0")]
            get
            {
                return legendItem;
            }
        }

        /// <summary>
        /// Gets or sets the range to use when displaying the axis.
        /// </summary>
        /// <returns>The range to use.</returns>
        /// <returns><seealso cref="AxisRange"/> for more info about ranges.</returns>
        public AxisRange Range
        {
            [ApiVersion("2.0")]
            get
            {
                return range.Value;
            }
            [ApiVersion("2.0")]
            set
            {
                range.Value = value;
            }
        }

        /// <summary>
        /// The scale type to use.
        /// </summary>
        public ContinuousScaleType ScaleType
        {
            [ApiVersion("2.0")]
            get
            {
                return scaleType.Value;
            }
            [ApiVersion("2.0")]
            set
            {
                scaleType.Value = value;
            }
        }

        internal bool Enabled
        {
            get
            {
                // The axis counts as enabled as soon as its plot expression is non-empty.
                return !PlotExpression.IsEmpty;
            }
        }

        /// <summary>
        /// Maps numeric column values to marker sizes. For ratio scale, the device mapper's domain
        /// runs from 0 to the row mapper's high end and values pass through Abs, so a value's sign
        /// does not change its size. Otherwise the domain is the row mapper's full numeric range.
        /// Values outside the range are clamped to its ends before mapping.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class SizeMapper
        {
            private readonly ContinuousRowMapper rowMapper;
            private readonly DeviceMapper mapper;
            private readonly bool ratioScale;
            private readonly bool sizeIsPixels;

            internal SizeMapper(ContinuousRowMapper rowMapper, float sizeMin, float sizeMax, bool ratioScale, bool sizeIsPixels)
            {
                this.rowMapper = rowMapper;
                this.ratioScale = ratioScale;
                this.sizeIsPixels = sizeIsPixels;

                // Example: if NumericRange is -5..5, the ratio domain is 0..5 and both -4 and 4
                // are mapped as 4; interval scale uses -5..5 directly.
                if (ratioScale)
                {
                    mapper = new DeviceMapper(new Range(0.0, rowMapper.NumericRange.High),
                                              new RangeF(sizeMin, sizeMax));
                }
                else
                {
                    mapper = new DeviceMapper(rowMapper.NumericRange, new RangeF(sizeMin, sizeMax));
                }
            }

            /// <summary>
            /// Gets the boolean indicating whether size value is in device pixels
            /// </summary>
            public bool SizeIsPixels
            {
                get { return sizeIsPixels; }
            }

            public ExpressionCursor<double> CreateSortCursor(DataRowCursorBuilder cursorBuilder)
            {
                // Returns null when the row mapper's column has no implementation column, so
                // callers must handle having no sort cursor.
                CxxDataColumn dataColumn = DataColumn.GetImplementationColumn(rowMapper.DataColumn);
                if (dataColumn != null)
                {
                    QualifiedName columnName = new QualifiedName(dataColumn.Properties.Name, cursorBuilder.TableName);

                    // The sort key follows the mapping: ratio scale sorts on the absolute numeric
                    // value, matching sizes that depend only on magnitude.
                    string expression = Localization.FormatInvariant(ratioScale ? "Abs(NumericValue({0}))" : "NumericValue({0})",
                                                                     ExpressionUtilities.EscapeQualifiedName(columnName));
                    ColumnExpressionParsed parsedExpression = ColumnExpressionParsed.Create(expression, PreprocessorContext.Empty);
                    return cursorBuilder.Create<double>(parsedExpression, dataColumn.ColumnOrigin);
                }

                return null;
            }

            public ExpressionCursor<float> CreateCursor(DataRowCursorBuilder cursorBuilder)
            {
                ExpressionCursorBuilder<double> numericValue;
                rowMapper.TryCreateTransformedNumericCursor(out numericValue);

                // Builds the per-row expression in stages. The transformed numeric value is mapped
                // and clamped through MapToDeviceValue, cast to double for Abs, then cast to
                // single precision for the cursor.
                return cursorBuilder.Create<float>(ExpressionCursorBuilder.Cast<float>(
                    ExpressionCursorBuilder.Abs(ExpressionCursorBuilder.Cast<double>(MapToDeviceValue(numericValue), DataType.Real)),
                    DataType.SingleReal));
            }

            public string GetFormattedValue(double numericValue)
            {
                return rowMapper.GetFormattedValue(numericValue);
            }

            /// <summary>
            /// Example, interval scale with range 2..10: 15 is mapped as 10 and 1 as 2. Ratio scale
            /// with range -5..5: 7 is mapped as 5, -8 as Abs(-5) = 5, and -3 as 3.
            /// </summary>
            public float MapToDeviceValue(double numericValue)
            {
                if (ratioScale)
                {
                    if (numericValue > rowMapper.NumericRange.High)
                    {
                        return mapper.MapToDevice(Math.Abs(rowMapper.NumericRange.High));
                    }
                    if (numericValue < rowMapper.NumericRange.Low)
                    {
                        return mapper.MapToDevice(Math.Abs(rowMapper.NumericRange.Low));
                    }
                    else
                    {
                        return mapper.MapToDevice(Math.Abs(numericValue));
                    }
                }
                else
                {
                    // Interval scale clamps against the device mapper's own domain, which the
                    // constructor set to the row mapper's range.
                    if (numericValue < mapper.NumericRange.Low)
                        return mapper.MapToDevice(mapper.NumericRange.Low);
                    if (numericValue > mapper.NumericRange.High)
                        return mapper.MapToDevice(mapper.NumericRange.High);

                    return mapper.MapToDevice(numericValue);
                }
            }

            /// <summary>
            /// Expression form of the scalar overload. It builds the same clamping as nested If
            /// expressions evaluated per row: it tests the high end first, then the low end,
            /// otherwise it maps the value. This gives the same result as the scalar path for each
            /// value.
            /// </summary>
            public ExpressionCursorBuilder<float> MapToDeviceValue(ExpressionCursorBuilder<double> numericValue)
            {
                if (ratioScale)
                {
                    ExpressionCursorBuilder<double> highVal = ExpressionCursorBuilder.ValidConstant<double>(rowMapper.NumericRange.High, DataType.Real);
                    ExpressionCursorBuilder<double> lowVal = ExpressionCursorBuilder.ValidConstant<double>(rowMapper.NumericRange.Low, DataType.Real);

                    ExpressionCursorBuilder<float> absNum = mapper.MapToDevice(ExpressionCursorBuilder.Abs(numericValue));
                    ExpressionCursorBuilder<float> absLow = mapper.MapToDevice(ExpressionCursorBuilder.Abs(lowVal));
                    ExpressionCursorBuilder<float> absHigh = mapper.MapToDevice(ExpressionCursorBuilder.Abs(highVal));

                    ExpressionCursorBuilder<float> checkLow = ExpressionCursorBuilder.If<float>(ExpressionCursorBuilder.LessThan(numericValue, lowVal),
                                                     absLow, absNum);
                    return ExpressionCursorBuilder.If<float>(ExpressionCursorBuilder.GreaterThan(numericValue, highVal), absHigh, checkLow);
                }
                else
                {
                    ExpressionCursorBuilder<double> highVal = ExpressionCursorBuilder.ValidConstant<double>(mapper.NumericRange.High, DataType.Real);
                    ExpressionCursorBuilder<double> lowVal = ExpressionCursorBuilder.ValidConstant<double>(mapper.NumericRange.Low, DataType.Real);

                    ExpressionCursorBuilder<float> actualValue = mapper.MapToDevice(numericValue);
                    ExpressionCursorBuilder<float> mappedLowValue = mapper.MapToDevice(lowVal);
                    ExpressionCursorBuilder<float> mappedHighValue = mapper.MapToDevice(highVal);

                    ExpressionCursorBuilder<float> checkLow = ExpressionCursorBuilder.If<float>(ExpressionCursorBuilder.LessThan(numericValue, lowVal),
                                                 mappedLowValue, actualValue);
                    return ExpressionCursorBuilder.If<float>(ExpressionCursorBuilder.GreaterThan(numericValue, highVal), mappedHighValue, checkLow);
                }
            }
        }

        internal SizeMapper CreateSizeMapper(VisualViewContext viewContext)
        {
            return CreateSizeMapper(viewContext.GetMarkerSizeState());
        }

        internal SizeMapper CreateSizeMapper(MarkerSizeState markerSizeState)
        {
            ContinuousRowMapper rowMapper = Continuous.RowMapper;

            RangeF sizeRange = RangeF.InvalidRange;

            bool validSizeData = false;
            bool sizeIsPixels = false;

            // The size range is chosen in this order: 3D range, then pixel range, then per-layer
            // range. Only the last two set sizeIsPixels.
            if (markerSizeState.MarkerSizeRange3D.HasValue)
            {
                sizeRange = markerSizeState.MarkerSizeRange3D.Value;
                validSizeData = true;
            }
            else if (markerSizeState.MarkerSizeRangeInPixels.HasValue)
            {
                Range range = markerSizeState.MarkerSizeRangeInPixels.Value;
                sizeRange = new RangeF((float)range.Low, (float)range.High);
                sizeIsPixels = true;
                validSizeData = true;
            }
            else
            {
                // Only an axis with a MarkerLayerVisualization ancestor can use a per-layer range.
                Maps.MarkerLayerVisualization layerVisualization = Context.GetAncestor<Maps.MarkerLayerVisualization>();
                if (layerVisualization != null)
                {
                    Range? range =markerSizeState.GetMarkerSizeRangeForLayer(layerVisualization);
                    if (range.HasValue)
                    {
                        sizeRange = new RangeF((float)range.Value.Low, (float)range.Value.High);
                        sizeIsPixels = true;
                        validSizeData = true;
                    }
                }
            }

            // Null means no size mapping: no range was found, the row mapper has no data column,
            // or the chosen range is invalid.
            if (!validSizeData || rowMapper.DataColumn == null || !sizeRange.IsValidRange)
            {
                return null;
            }
            // Ratio scaling is chosen only when ScaleType is RatioScale.
            return new SizeMapper(rowMapper, sizeRange.Low, sizeRange.High, ScaleType == ContinuousScaleType.RatioScale, sizeIsPixels);
        }

        internal override Trigger RowMapper_Trigger(DocumentNode node)
        {
            // RowMapper_Compute reads Range and ScaleType, so a change to either must recompute
            // the row mapper, alongside the base triggers.
            return Trigger.CreateCompositeTrigger(
                                                                base.RowMapper_Trigger(node),
                                                                Trigger.CreatePropertyTrigger(this, PropertyNames.Range),
                                                                Trigger.CreatePropertyTrigger(this, PropertyNames.ScaleType)
                );
        }

        internal override INumericRowMapper RowMapper_Compute(DocumentNode node)
        {
            if (RawRowMapper != null)
            {
                // Range supplies a numeric range based on the continuous sub-axis's active range.
                Range range   = Range.GetNumericRange(Continuous.ActiveRange);
                if (ScaleType == ContinuousScaleType.RatioScale)
                {
                    // Example: a range of -3..5 becomes -5..5, so the largest magnitude sets both
                    // ends.
                    double maxAbsRange = Math.Max(Math.Abs(range.Low), Math.Abs(range.High));
                    range = new Range(-maxAbsRange, maxAbsRange); // make it a symetric range
                }

                return ((ContinuousRowMapper)RawRowMapper).WithNewRanges(null, range, range);
            }
            // Without a raw row mapper there is nothing to rescale.
            return null;
        }

        internal override  ICategoricalAxis GetCategoricalAxis()
        {
            // Size is never categorical, so no categorical axis is returned.
            return null;
        }

        internal override IContinuousAxis GetContinuousAxis()
        {
            // The continuous sub-axis serves as this axis's continuous axis.
            return continuousAxis;
        }

        /// <summary>
        /// Container for the size mapping of continuous axis data.
        /// </summary>
        [Serializable]
        [PersistenceVersion(2, 10)]
        [ApiVersion("2.0")]
        public sealed class SizeAxisContinuous : Axis.ContinuousAxis
        {
            /// <summary>
            /// Passes the configuration straight to the base continuous axis and adds no state of
            /// its own.
            /// </summary>
            [Protected]
            internal SizeAxisContinuous(AxisConfiguration configuration)
                : base(configuration)
            {
            }
            private SizeAxisContinuous(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }
    }
}
