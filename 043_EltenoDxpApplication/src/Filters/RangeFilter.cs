/*
 * Filters the rows of one data column to those whose values fall inside a chosen range, and can
 * also keep or drop rows whose value is empty. It holds a user value range and a data range that
 * bounds it. Either range may hold the symbolic Low/High endpoints, which stand for the column's
 * current min and max. Undoable properties keep the persisted state. Runtime properties recompute
 * derived values when their declared triggers fire: the numeric range, the data range with its
 * normalizer, the filtered rows, the range left by other filters, and the limited value and data
 * ranges. Setters snap, type-check and clamp ranges. Conversions map column values to doubles and
 * back, and normalization maps them to 0..1 for the slider script that Initialize and Update emit
 * and whose events CreateModifyAction replays on the live node.
 */
namespace Elteno.Dxp.Application.Filters
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;

    using log4net;

    using Elteno.Dxp.Application.Tools;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.WebView;
    using Elteno.Dxp.Application.WebView.Plots;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Access.QueryExecution;
    using Elteno.Dxp.Data.Collections;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Computations.Internals;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.Formatters;
    using Elteno.Dxp.Data.Hub;
    using Elteno.Dxp.Data.Selections;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Diagnostics;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using Elteno.Dxp.Json;
    using Range = Elteno.Dxp.Data.Range;

    /// <summary>
    /// Persistence version 36.0 records that the stored ValueRange and ValueDataRange fields became
    /// ValueRangeImpl and ValueDataRangeImpl, and that three cross-reference fields were added. The
    /// deserialization constructor and GetObjectData both branch on this same 36.0 boundary, so the
    /// attributes and those branches must change together.
    /// </summary>
    [ApiVersion("2.0")]
    [Serializable]
    [ToolContext]
    [PersistenceVersion(36, 0)]
    [PersistenceCompatibilityFieldRemoved(36, 0, "ValueRange", typeof(ValueRange))]
    [PersistenceCompatibilityFieldAdded(36, 0, "ValueRangeImpl", typeof(ValueRange))]
    [PersistenceCompatibilityFieldRemoved(36, 0, "ValueDataRange", typeof(ValueRange))]
    [PersistenceCompatibilityFieldAdded(36, 0, "ValueDataRangeImpl", typeof(ValueRange))]
    [PersistenceCompatibilityFieldAdded(36, 0, "FilteredRowsDependsOnRowValues", typeof(RangeFilter))]
    [PersistenceCompatibilityFieldAdded(36, 0, "FilterDependsOnDistinctKeys", typeof(RangeFilter))]
    [PersistenceCompatibilityFieldAdded(36, 0, "FilterDependsOnMinAndMax", typeof(RangeFilter))]
    public sealed class RangeFilter : ColumnFilter, IRangeFilter
    {
        /// <summary>
        /// Static computer and trigger delegates are shared by every instance and receive the node
        /// as a parameter. InitRuntimeProperties pairs each computer with its trigger when it
        /// creates the runtime properties. This one builds the row selection for the current range
        /// and empty-value setting.
        /// </summary>
        private static readonly StatelessPropertyComputer<Selection> FilteredRowsCompute = ComputeFilteredRows;

        /// <summary>
        /// Declares what invalidates the filtered rows: the column reference and its table name,
        /// both stored ranges, IncludeEmpty, the old column, and the column's min/max or distinct
        /// keys, but the last only while the row-values cross reference is set.
        /// </summary>
        private static readonly StatelessDependencyDeclarer FilteredRowsTrigger = GetFilteredRowsTrigger;

        /// <summary>
        /// Computes the min and max of the column over the rows left by the other filters combined
        /// with this filter's own selection. It is stored under the NumericFilteredRange property
        /// name even though it holds a value range and not a numeric one.
        /// </summary>
        private static readonly StatelessPropertyComputer<ValueRange> FilteredValueRangeCompute =
            ComputeFilteredValueRange;

        /// <summary>
        /// Produces the pair of the numeric data range that the slider spans and the normalizer
        /// that maps it onto 0..1; the normalizer is null when that range is invalid.
        /// </summary>
        private static readonly StatelessPropertyComputer<ImmutablePair<Range, NormTransformer>>
            NumericDataRangeCompute = ComputeNumericDataRange;

        /// <summary>
        /// Recomputes the data range and normalizer when min/max or distinct keys, ValueDataRange,
        /// NumericRange or VisualScale change; NumericRange is included because the combined data
        /// range can widen to it.
        /// </summary>
        private static readonly StatelessDependencyDeclarer NumericDataRangeTrigger = GetNumericDataRangeTrigger;

        /// <summary>
        /// Recomputes the range left after filtering when the filter collection's filtered rows or
        /// filtered-by-others change, when the old column changes, or when the referenced column's
        /// row values change.
        /// </summary>
        private static readonly StatelessDependencyDeclarer NumericFilteredRangeTrigger = GetNumericFilteredRangeTrigger;

        /// <summary>
        /// Converts the limited ValueRange into doubles, resolving endpoint symbols to the current
        /// min and max.
        /// </summary>
        private static readonly StatelessPropertyComputer<Range> NumericRangeCompute = ComputeNumericRange;

        /// <summary>
        /// NumericRange follows the public ValueRange and also the column min/max or distinct keys,
        /// since the numeric form of an endpoint symbol depends on them.
        /// </summary>
        private static readonly StatelessDependencyDeclarer NumericRangeTrigger = GetNumericRangeTrigger;

        /// <summary>
        /// The limited value range depends on the raw stored range, the old column and the public
        /// ValueDataRange, because the stored value range is clamped into the data range.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ComputedValueRangeTrigger = ComputedValueRangeTrigger_;

        /// <summary>
        /// Yields the value range that callers see, which is the raw stored range after type
        /// checking and limiting to the data range.
        /// </summary>
        private static readonly StatelessPropertyComputer<ValueRange> ComputedValueRangeCompute =
            ComputedValueRangeCompute_;

        /// <summary>
        /// The limited data range depends on the raw stored data range, the old column, and the
        /// column min/max or distinct keys that it is clamped against.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ComputedValueDataRangeTrigger = ComputedValueDataRangeTrigger_;

        /// <summary>
        /// Yields the data range that callers see: clamped to the column, snapped to endpoints, and
        /// with concrete ends cast to the column type.
        /// </summary>
        private static readonly StatelessPropertyComputer<ValueRange> ComputedValueDataRangeCompute =
            ComputedValueDataRangeCompute_;

        /// <summary>
        /// Only used to log when a min/max view is materialized for a snapshot.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(RangeFilter));

        /// <summary>
        /// Cached selection of the rows this filter keeps. Like every runtime property it is marked
        /// non-serialized, and both constructors rebuild it through InitRuntimeProperties.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<Selection> filteredRows;

        /// <summary>
        /// Holds the min/max over the rows remaining after filtering, as a value range;
        /// NumericFilteredRange converts it to doubles.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ValueRange> filteredValueRange;

        /// <summary>
        /// When true, rows whose value is empty are ORed into the selection; when false, the
        /// selection is ANDed with not-null. It defaults to true in a new filter and again after
        /// Reset.
        /// </summary>
        private readonly UndoableProperty<bool> includeEmpty;

        /// <summary>
        /// Holds the combined data range (First) and its normalizer (Second), which
        /// NumericDataRange and Normalizer read.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ImmutablePair<Range, NormTransformer>> numericDataRangeAndNormalizer;

        /// <summary>
        /// Cached numeric form of the limited value range, used for normalization, stepping and
        /// distinct-key index lists.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<Range> numericRange;

        /// <summary>
        /// The raw stored data range, as set through the ValueDataRange setter; readers of the
        /// public property get the clamped, cast value from computedValueDataRange instead.
        /// </summary>
        private readonly UndoableProperty<ValueRange> valueDataRange;

        /// <summary>
        /// The raw stored value range, which may hold endpoint symbols. SetValueRange writes it
        /// directly, so every caller must snap or check values first.
        /// </summary>
        private readonly UndoableProperty<ValueRange> valueRange;

        /// <summary>
        /// The slider scale. Its setter accepts only values listed by ValidVisualScales, and
        /// OnConfigure drops back to Linear when Log10 stops being valid.
        /// </summary>
        private readonly UndoableProperty<VisualScale> visualScale;

        /// <summary>
        /// Derived from valueDataRange by ComputedValueDataRangeCompute_ and exposed through
        /// ValueDataRange.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ValueRange> computedValueDataRange;

        /// <summary>
        /// Derived from valueRange by ComputedValueRangeCompute_ and exposed through ValueRange.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ValueRange> computedValueRange;

        /// <summary>
        /// Holds this filter only while the value range has the same endpoint symbol at both ends,
        /// and null otherwise. The filtered-rows trigger and the streaming subscription follow this
        /// reference, so only such ranges react to min/max and row-value changes.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<RangeFilter> filteredRowsDependsOnRowValues;

        /// <summary>
        /// Holds this filter when the column's min and max are not based on distinct values.
        /// GetMinMax then reads MinAndMax2, and GetMinMaxAndDistinctKeysTrigger watches the min/max
        /// view through this reference.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<RangeFilter> filterDependsOnMinAndMax;

        /// <summary>
        /// Holds this filter when the column's min and max are based on distinct values, the
        /// opposite case to filterDependsOnMinAndMax. With a column, exactly one of the two is set;
        /// without one, both are null.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<RangeFilter> filterDependsOnDistinctKeys;

        /// <summary>
        /// Runs for documents flagged Pre5.0. Concrete range ends that normalize to exactly 0 or 1
        /// on a linear scale are replaced by Low/High endpoint symbols so they keep following the
        /// column's min and max. For example, with data 10..50 and a stored low of 10, the
        /// normalized low is 0, so the low becomes Endpoint.Low.
        /// </summary>
        private static void CompatibilityCallback(CompatibilityItemCollection c, Elteno.Dxp.Framework.DocumentModel.DocumentNode node)
        {
            // The callback is registered only for RangeFilter nodes in ResolveCompatibility, so
            // the cast matches that registration.
            var filter = (RangeFilter)node;
            // Frozen or reconfiguring nodes are left alone, and without a column the normalized
            // range cannot be computed.
            if (!filter.IsFrozen
                && filter.InternalNodeState != Framework.DocumentModel.InternalNodeState.Reconfiguring
                && filter.DataColumnReference != null)
            {
                // Check if 0 and 1 is used as range border in column filter.
                bool lowMath = false, highMath = false;
                // Read before the check below, because the 0/1 comparison needs both the
                // normalized form and the raw stored ends.
                Range normalizedLimit = filter.NormalizedRange;
                ValueRange limit = filter.valueRange.Value;
                // Only the identity transform is handled, since on a log scale normalized 0 and 1
                // are not the data range ends in value space.
                if (limit.IsValidRange
                    && filter.Transformer is IdentityTransformer
                    && normalizedLimit.IsValidRange)
                {
                    // Both flags require that the end is not already the matching endpoint symbol,
                    // so filters that already track the min or max are left unchanged.
                    lowMath = FloatingPoint.AlmostEqual(normalizedLimit.Low, 0)
                              && !ValueRange.Endpoint.Low.Equals(limit.Low);
                    highMath = FloatingPoint.AlmostEqual(normalizedLimit.High, 1)
                               && !ValueRange.Endpoint.High.Equals(limit.High);
                }

                // The non-short-circuit OR makes no difference here because both flags are already
                // computed; the ends that were not flagged keep their stored values.
                if (lowMath | highMath)
                {
                    // Change it to Min and Max.
                    filter.ValueRange = new ValueRange(
                        lowMath ? ValueRange.Endpoint.Low : limit.Low,
                        highMath ? ValueRange.Endpoint.High : limit.High);
                }
            }
        }
        
        /// <summary>
        /// A new filter starts with empty values included, a linear scale and full value and data
        /// ranges. Its min/max or distinct-key cross reference is chosen from the column, and it
        /// creates the runtime properties last, after the undoable properties their computers read.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal RangeFilter(DataColumn dataColumn)
            : base(dataColumn)
        {
            this.CreateProperty(PropertyNames.IncludeEmpty, out this.includeEmpty, true);
            this.CreateProperty(PropertyNames.VisualScale, out this.visualScale, Filters.VisualScale.Linear);
            this.CreateProperty(PropertyNames.ValueRangeImpl, out this.valueRange, ValueRange.FullValueRange);
            this.CreateProperty(PropertyNames.ValueDataRangeImpl, out this.valueDataRange, ValueRange.FullValueRange);
            this.CreateProperty(PrivatePropertyNames.FilteredRowsDependsOnRowValues, out this.filteredRowsDependsOnRowValues, null);
            // Both cross-reference helpers return null for a null column, so a filter created
            // without a column watches neither min/max nor distinct keys.
            this.CreateProperty(PrivatePropertyNames.FilterDependsOnMinAndMax, out this.filterDependsOnMinAndMax, this.DependsOnMinMax(dataColumn));
            this.CreateProperty(PrivatePropertyNames.FilterDependsOnDistinctKeys, out this.filterDependsOnDistinctKeys, this.DependsOnDistinctKeys(dataColumn));

            this.InitRuntimeProperties(
                out this.filteredRows,
                out this.numericRange,
                out this.numericDataRangeAndNormalizer,
                out this.filteredValueRange,
                out this.computedValueRange,
                out this.computedValueDataRange);
        }

        /// <summary>
        /// Restores state from either the pre-36.0 layout or the current one, then reads the fields
        /// that both layouts share and recreates the runtime properties.
        /// </summary>
        private RangeFilter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The persisted version decides which field names to read and which compatibility
            // items to register for later fixing.
            var persistedVersion = this.GetPersistedVersion(info, context, typeof(RangeFilter));

            // Before 36.0 the ranges were stored under the public names ValueRange and
            // ValueDataRange, and the three cross-reference fields did not exist.
            if (persistedVersion.IsLessThan(36, 0))
            {
                ValueRange tmpValueRange = GetSerializationInfoValue<ValueRange>(info, context, PropertyNames.ValueRange);
                this.CreateProperty(PropertyNames.ValueRangeImpl, out this.valueRange, tmpValueRange);
                ValueRange tmpValueDataRange = GetSerializationInfoValue<ValueRange>(info, context, PropertyNames.ValueDataRange);
                this.CreateProperty(PropertyNames.ValueDataRangeImpl, out this.valueDataRange, tmpValueDataRange);
                // Uses the same rule as UpdateTriggerHack: a range with the same endpoint symbol
                // at both ends depends on row values, so the cross reference is set to this
                // filter.
                this.CreateProperty(PrivatePropertyNames.FilteredRowsDependsOnRowValues, out this.filteredRowsDependsOnRowValues, (IsSameAndEndpoint(tmpValueRange)) ? this : null);
                // Both are left null here; the PRE_STREAMING_31 item makes FixDataTypes call
                // HandleDatatypeChangeImpl later, when the column is available.
                this.CreateProperty(PrivatePropertyNames.FilterDependsOnMinAndMax, out this.filterDependsOnMinAndMax, null);
                this.CreateProperty(PrivatePropertyNames.FilterDependsOnDistinctKeys, out this.filterDependsOnDistinctKeys, null);
                // The flag is read in ResolveCompatibility, which registers FixDataTypes to re-run
                // the setters on the restored ranges.
                this.AddCompatibilityItem(context, "PRE_STREAMING_31", true);
            }
            else
            {
                // From 36.0 on, all five fields are stored under their own property names.
                this.DeserializeProperty(info, context, PropertyNames.ValueRangeImpl, out this.valueRange);
                this.DeserializeProperty(info, context, PropertyNames.ValueDataRangeImpl, out this.valueDataRange);
                this.DeserializeProperty(info, context, PrivatePropertyNames.FilteredRowsDependsOnRowValues, out this.filteredRowsDependsOnRowValues);
                this.DeserializeProperty(info, context, PrivatePropertyNames.FilterDependsOnMinAndMax, out this.filterDependsOnMinAndMax);
                this.DeserializeProperty(info, context, PrivatePropertyNames.FilterDependsOnDistinctKeys, out this.filterDependsOnDistinctKeys);
            }

            // IncludeEmpty and VisualScale have the same names in both layouts.
            this.DeserializeProperty(info, context, PropertyNames.IncludeEmpty, out this.includeEmpty);
            this.DeserializeProperty(info, context, PropertyNames.VisualScale, out this.visualScale);

            // Runtime properties are not serialized, so they are created again after all the
            // stored fields are restored.
            this.InitRuntimeProperties(
                out this.filteredRows,
                out this.numericRange,
                out this.numericDataRangeAndNormalizer,
                out this.filteredValueRange,
                out this.computedValueRange,
                out this.computedValueDataRange);

            // Pre 5.0.
            if (persistedVersion.IsLessThan(11, 10))
            {
                // ResolveCompatibility turns this item into a CompatibilityCallback registration,
                // which rewrites 0/1 normalized ends as endpoint symbols.
                this.AddCompatibilityItem(context, "Version", "Pre5.0");
            }
        }

        /// <summary>
        /// Names used for change events and triggers. ValueRange and ValueDataRange name the
        /// limited values that event relays raise, while the Impl names identify the raw stored
        /// fields; before 36.0 the public names were also the storage names.
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : ColumnFilter.PropertyNames
        {
            /// <summary>
            /// Changing this property invalidates the filtered rows and the filter's update
            /// trigger.
            /// </summary>
            [ApiVersion("2.0")]
            public static new readonly PropertyName IncludeEmpty = CreatePropertyName("IncludeEmpty");

            /// <summary>
            /// Raised by an event relay whenever the computed data range's trigger fires, and used
            /// in the pre-36.0 storage layout.
            /// </summary>
            [ApiVersion("2.0")]
            public static new readonly PropertyName ValueDataRange = CreatePropertyName("ValueDataRange");

            /// <summary>
            /// Raised by an event relay whenever the computed value range's trigger fires;
            /// NumericRange and the update trigger listen to it.
            /// </summary>
            [ApiVersion("2.0")]
            public new static readonly PropertyName ValueRange = CreatePropertyName("ValueRange");

            /// <summary>
            /// VisualScale changes also produce NormalizedRange and NormalizedFilteredRange events
            /// through GetEventTargets.
            /// </summary>
            [ApiVersion("2.0")]
            public static new readonly PropertyName VisualScale = CreatePropertyName("VisualScale");

            /// <summary>
            /// Not backed by a property; GetEventTargets raises it when the column's Properties
            /// change, and LookupPropertyNameCore resolves it by name.
            /// </summary>
            internal static new readonly PropertyName HasDiscreteData
                = CreatePropertyName("HasDiscreteData");

            /// <summary>
            /// Raised by GetEventTargets when NumericFilteredRange or VisualScale changes.
            /// </summary>
            internal new static readonly PropertyName NormalizedFilteredRange
                = CreatePropertyName("NormalizedFilteredRange");

            /// <summary>
            /// Raised by GetEventTargets when NumericRange or VisualScale changes.
            /// </summary>
            internal new static readonly PropertyName NormalizedRange = CreatePropertyName("NormalizedRange");

            /// <summary>
            /// Names the runtime property that holds the data range and normalizer pair.
            /// </summary>
            internal new static readonly PropertyName NumericDataRange = CreatePropertyName("NumericDataRange");

            /// <summary>
            /// Names the runtime property that holds the min/max over the remaining rows.
            /// </summary>
            internal new static readonly PropertyName NumericFilteredRange
                = CreatePropertyName("NumericFilteredRange");

            /// <summary>
            /// Names the runtime property that holds the numeric form of the limited value range.
            /// </summary>
            internal new static readonly PropertyName NumericRange = CreatePropertyName("NumericRange");

            /// <summary>
            /// Names the runtime property behind the ValueRange getter.
            /// </summary>
            internal new static readonly PropertyName ComputedValueRange = CreatePropertyName("ComputedValueRange");

            /// <summary>
            /// Names the runtime property behind the ValueDataRange getter.
            /// </summary>
            internal new static readonly PropertyName ComputedValueDataRange
                = CreatePropertyName("ComputedValueDataRange");

            /// <summary>
            /// Change events on this name drive UpdateTriggerHack, the filtered rows and the
            /// computed value range.
            /// </summary>
            internal new static readonly PropertyName ValueRangeImpl = CreatePropertyName("ValueRangeImpl");

            /// <summary>
            /// Change events on this name drive the filtered rows and the computed data range.
            /// </summary>
            internal new static readonly PropertyName ValueDataRangeImpl
                = CreatePropertyName("ValueDataRangeImpl");
        }

        /// <summary>
        /// Names of the three cross-reference fields, which the triggers use to switch their
        /// dependencies on and off.
        /// </summary>
        private abstract class PrivatePropertyNames : Elteno.Dxp.Framework.DocumentModel.DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            { }

            internal static new readonly PropertyName FilteredRowsDependsOnRowValues
                = CreatePropertyName("FilteredRowsDependsOnRowValues");
            internal static new readonly PropertyName FilterDependsOnMinAndMax
                = CreatePropertyName("FilterDependsOnMinAndMax");
            internal static new readonly PropertyName FilterDependsOnDistinctKeys
                = CreatePropertyName("FilterDependsOnDistinctKeys");
        }

        /// <summary>
        /// The setter counts each change as a range filter change before storing the value, even
        /// when the value is the same.
        /// </summary>
        [ApiVersion("2.0")]
        public bool IncludeEmpty
        {
            get
            {
                return this.includeEmpty.Value;
            }

            set
            {
                CorePerformanceCounters.Filter.IncrementRangeFilterChangeCount();
                this.includeEmpty.Value = value;
            }
        }

        /// <summary>
        /// Identifies this filter kind among the filter types.
        /// </summary>
        [ApiVersion("2.0")]
        public override TypeIdentifier TypeId
        {
            get { return FilterTypeIdentifiers.RangeFilter; }
        }

        /// <summary>
        /// Lists the scales the slider may use. Log10 comes first, and only for non-date,
        /// non-string columns whose numeric range is strictly positive and non-degenerate. For
        /// example, a real column of 1..1000 gives [Log10, Linear], while 0..1000 gives only
        /// [Linear].
        /// </summary>
        [ApiVersion("2.0")]
        public ReadOnlyCollection<VisualScale> ValidVisualScales
        {
            get
            {
                DataColumnValues dataColumnValues = this.DataColumnValues;
                Range columnNumericRange = dataColumnValues.FindNumericRange();

                var visualScales = new List<VisualScale>();

                // With no numeric range the list is empty, so the VisualScale setter rejects any
                // scale other than the current one.
                if (!columnNumericRange.IsValidRange)
                {
                    // Without a numeric range, we can not decide which VisualScales that are valid
                    return new ReadOnlyCollection<VisualScale>(visualScales);
                }

                // Choose log10 if it works, it's a matter of taste/usability ;)
                bool log10Possible = dataColumnValues.DataType != DataType.Date
                                     && dataColumnValues.DataType != DataType.DateTime
                                     && dataColumnValues.DataType != DataType.String
                                     && columnNumericRange.Low > 0
                                     && columnNumericRange.High > columnNumericRange.Low;

                // Add valid visualScales
                if (log10Possible)
                {
                    visualScales.Add(Filters.VisualScale.Log10);
                }

                // Linear is always valid once the column has a numeric range.
                visualScales.Add(Filters.VisualScale.Linear);

                return new ReadOnlyCollection<VisualScale>(visualScales);
            }
        }

        /// <summary>
        /// The getter returns the clamped, cast range. The setter stores the raw range inside one
        /// transaction: a full range is kept unchanged, and any other range is type-checked,
        /// clamped to the column min/max, and snapped to endpoints. For example, with column values
        /// 5..90, setting (0, 90) clamps the low to 5, and both ends then snap to Endpoint.Low and
        /// Endpoint.High.
        /// </summary>
        [ApiVersion("2.0")]
        public ValueRange ValueDataRange
        {
            get
            {
                return this.computedValueDataRange.Value;
            }

            set
            {
                this.Transactions.ExecuteTransaction(delegate
                    {
                        // A full range skips clamping and snapping, and is stored exactly as
                        // given.
                        if (value.IsFullRange)
                        {
                            this.valueDataRange.Value = value;
                            return;
                        }

                        // The order matters: EnsureSameDataType turns a range with mismatched
                        // types into the full range first, so LimitToColumnRange only compares
                        // values of the column's type.
                        this.valueDataRange.Value =
                            this.SnapToSymbolic(this.LimitToColumnRange(this.EnsureSameDataType(value)), true, true);
                    });
            }
        }

        /// <summary>
        /// The getter returns the raw range limited to the data range. The setter only type-checks
        /// and snaps ends equal to the column min or max to endpoint symbols; clamping to the data
        /// range happens later, when ComputedValueRangeCompute_ runs.
        /// </summary>
        [ApiVersion("2.0")]
        public ValueRange ValueRange
        {
            get
            {
                return this.computedValueRange.Value;
            }

            set
            {
                // Both ends are snapped, so a value equal to the current min becomes Endpoint.Low
                // and then keeps following the column if its min changes.
                ValueRange limitedRange = this.SnapValueRange(this.EnsureSameDataType(value), true, true);
                SetValueRange(this, limitedRange);
            }
        }

        /// <summary>
        /// Returns the full range when either concrete end has a runtime type other than the
        /// column's representation type; endpoint symbols always pass. For example, a range of
        /// (1.5, Endpoint.High) on an integer column becomes the full range. Without a column the
        /// range is returned unchanged.
        /// </summary>
        private ValueRange EnsureSameDataType(ValueRange range)
        {
            DataColumn target = DataColumnReference;
            if (target != null)
            {
                Type columnDotNetType = target.DataType.RepresentationType;
                // The && operators bind tighter than ||, so each side of the || tests one end on
                // its own.
                if (!(range.Low is ValueRange.Endpoint) && columnDotNetType != range.Low.GetType()
                    || !(range.High is ValueRange.Endpoint) && columnDotNetType != range.High.GetType())
                {
                    return ValueRange.FullValueRange;
                }
            }
            return range;
        }

        /// <summary>
        /// The setter validates the enum, ignores an unchanged value, and throws
        /// ArgumentOutOfRangeException for a scale that ValidVisualScales does not list for the
        /// current data.
        /// </summary>
        [ApiVersion("2.0")]
        public VisualScale VisualScale
        {
            get
            {
                return this.visualScale.Value;
            }

            set
            {
                Robustness.ValidateEnum("value", typeof(VisualScale), value);
                if (value == this.visualScale.Value)
                {
                    return;
                }

                if (!this.ValidVisualScales.Contains(value))
                {
                    throw new ArgumentOutOfRangeException("value", "The given scale is not valid for this filter.");
                }

                this.visualScale.Value = value;
            }
        }

        /// <summary>
        /// Passes !UsesDistinctKeys to GetHasInvalidRows, so empty values are checked against
        /// whichever of min/max or distinct keys the filter uses.
        /// </summary>
        public override bool HasEmptyValues
        {
            get { return this.DataColumnValues.GetHasInvalidRows(!this.UsesDistinctKeys); }
        }

        /// <summary>
        /// Returns the cached selection from ComputeFilteredRows.
        /// </summary>
        internal override Selection FilterSelection
        {
            get
            {
                return this.filteredRows.Value;
            }
        }

        /// <summary>
        /// The getter formats the limited data range; endpoint symbols are shown as the column min
        /// and max. The setter parses the text as a range that collapses onto the low end when the
        /// ends are reversed, and it can throw FormatException or ArgumentException.
        /// </summary>
        internal FormattedRange FormattedDataRange
        {
            get
            {
                return new FormattedRange(this.Format(this.ValueDataRange.Low), this.Format(this.ValueDataRange.High));
            }

            set
            {
                this.ValueDataRange = CreateValueRangeFromFormattedRange(value.Low, value.High, false);
            }
        }

        /// <summary>
        /// Formats the limited value range for display. A column of Undefined type gives a pair of
        /// nulls.
        /// </summary>
        internal FormattedRange FormattedRange
        {
            get
            {
                // The range is read first, and it is not used when the data type is Undefined.
                ValueRange range = this.ValueRange;
                if (this.DataColumnValues.DataType == DataType.Undefined)
                {
                    return new FormattedRange(null, null);
                }

                return new FormattedRange(this.Format(range.Low), this.Format(range.High));
            }
        }

        /// <summary>
        /// True for types whose numeric form is whole-numbered (string keys as indexes, booleans,
        /// integers, long integers and dates as ticks). Numeric ranges for these types are rounded
        /// to whole values.
        /// </summary>
        internal bool HasDiscreteData
        {
            get
            {
                DataColumn target = DataColumnReference;
                if (target == null)
                {
                    return false;
                }

                DataType dataType = target.Values.DataType;
                return dataType == DataType.String 
                       || dataType == DataType.Boolean 
                       || dataType == DataType.Integer 
                       || dataType == DataType.LongInteger
                       || dataType == DataType.Date;
            }
        }

        /// <summary>
        /// For external columns, distinct keys are used when their min/max is based on distinct
        /// values or the column holds strings; for other columns, the discrete types decide. This
        /// chooses the view whose error CreateFilterSettings reports and the argument passed to
        /// GetHasInvalidRows.
        /// </summary>
        private bool UsesDistinctKeys
        {
            get
            {
                DataColumn target = DataColumnReference; 
                if (target == null)
                {
                    return false;
                }

                DataColumnValues values = target.Values;
                DataType dataType = values.DataType;
                
                if (values.IsExternal)
                {
                    return values.IsMinAndMaxBasedOnDistinctValues || dataType == DataType.String;
                }

                return HasDiscreteData;
            }
        }

        /// <summary>
        /// Compares the raw stored ranges, not the limited ones, so a range that only looks full
        /// after clamping still counts as modified.
        /// </summary>
        internal override bool ModifiedSymbols
        {
            get
            {
                return !this.valueDataRange.Value.Equals(ValueRange.FullValueRange)
                       || !this.valueRange.Value.Equals(ValueRange.FullValueRange) || !this.IncludeEmpty;
            }
        }

        /// <summary>
        /// Normalizes the min/max of the remaining rows, which the client uses to shade the part of
        /// the slider that still has data.
        /// </summary>
        internal Range NormalizedFilteredRange
        {
            get
            {
                Range numericRange = this.NumericFilteredRange;
                return this.NormalizeRange(numericRange);
            }
        }

        /// <summary>
        /// Applies the scale transform and then the normalizer to each end, and clamps the result
        /// to 0..1. An invalid range, a missing normalizer or an infinite result gives the default
        /// Range.
        /// </summary>
        private Range NormalizeRange(Range range)
        {
            if (range.IsValidRange)
            {
                return this.SafeNormalize(this.Transformer.Transform(range.Low), this.Transformer.Transform(range.High));
            }

            return default(Range);
        }

        /// <summary>
        /// With a linear scale, both ranges full and a valid min/max, the getter returns (0, 1)
        /// without converting anything. Otherwise the numeric range is transformed and normalized.
        /// For example, with a normalizer built on 0..200 that maps those ends to 0 and 1, the
        /// numeric range 50..150 gives (0.25, 0.75).
        /// </summary>
        internal Range NormalizedRange
        {
            get
            {
                if (this.DataColumnReference == null)
                {
                    return default(Range);
                }

                if (this.VisualScale == VisualScale.Linear
                    && this.ValueRange.IsFullRange && this.ValueDataRange.IsFullRange)
                {
                    // The shortcut needs a valid min/max; without one the general path below runs
                    // and can give the default Range.
                    MinAndMax minMax = this.GetMinMax();
                    if (minMax.IsValid)
                    {
                        return new Range(0, 1);
                    }
                }

                Range normalizedRange = this.NumericRange;
                if (normalizedRange.IsValidRange)
                {
                    normalizedRange = this.SafeNormalize(this.Transformer.Transform(this.NumericRange.Low), this.Transformer.Transform(this.NumericRange.High));
                }
                else
                {
                    normalizedRange = default(Range);
                }

                return normalizedRange;
            }

            // Reverses the normalization: normalizer inverse, then scale inverse, then conversion
            // to column values. Without a normalizer the default Range is converted, which yields
            // the full range when min/max is invalid and an empty range otherwise.
            set
            {
                Range numericRange = this.Normalizer == null
                             ? default(Range)
                             : new Range(
                                 this.Transformer.InverseTransform(this.Normalizer.InverseTransform(value.Low)),
                                 this.Transformer.InverseTransform(this.Normalizer.InverseTransform(value.High)));

                ValueRange newValueRange = this.NumericRangeToValueRange(numericRange);
                // On a linear scale, a position near 0 or 1 becomes the matching endpoint symbol,
                // so a slider dragged to the edge keeps following the column's min or max.
                if (newValueRange.IsValidRange && this.Transformer is IdentityTransformer)
                {
                    object low = FloatingPoint.AlmostEqual(value.Low, 0)
                                     ? ValueRange.Endpoint.Low
                                     : newValueRange.Low;
                    object high = FloatingPoint.AlmostEqual(value.High, 1)
                                      ? ValueRange.Endpoint.High
                                      : newValueRange.High;
                    newValueRange = new ValueRange(low, high);
                }

                // Goes through the public setter, so the result is type-checked and snapped again.
                this.ValueRange = newValueRange;
            }
        }

        /// <summary>
        /// The getter returns the combined data range from the runtime pair. The setter converts a
        /// numeric range back to column values and stores it as the data range.
        /// </summary>
        internal Range NumericDataRange
        {
            get
            {
                return this.numericDataRangeAndNormalizer.Value.First;
            }

            set
            {
                this.ValueDataRange = this.NumericRangeToValueRange(value);
            }
        }

        /// <summary>
        /// Converts the min/max of the remaining rows to doubles; it is invalid when that query
        /// found no values.
        /// </summary>
        internal Range NumericFilteredRange
        {
            get
            {
                return this.ValueRangeToNumericRange(this.filteredValueRange.Value);
            }
        }

        /// <summary>
        /// The setter converts a numeric range to a value range, with discrete rounding, clamping
        /// and endpoint snapping, and then assigns ValueRange.
        /// </summary>
        internal Range NumericRange
        {
            get
            {
                return this.numericRange.Value;
            }

            set
            {
                this.ValueRange = this.NumericRangeToValueRange(value);
            }
        }

        /// <summary>
        /// SampleColumn uses this to decide whether the first and last samples can be the exact
        /// column min and max.
        /// </summary>
        private bool ModifiedDataRange
        {
            get
            {
                return this.ValueDataRange != ValueRange.FullValueRange;
            }
        }

        /// <summary>
        /// Null whenever the combined data range is invalid, and SafeNormalize returns the default
        /// Range in that case.
        /// </summary>
        private Transformer Normalizer
        {
            get
            {
                return this.numericDataRangeAndNormalizer.Value.Second;
            }
        }

        /// <summary>
        /// Maps the scale to its transform; any scale other than Log10 uses the identity transform.
        /// </summary>
        private Transformer Transformer
        {
            get
            {
                switch (this.VisualScale)
                {
                    case VisualScale.Log10:
                        return Log10Transformer.SingletonInstance;
                    default:
                        return IdentityTransformer.SingletonInstance;
                }
            }
        }

        /// <summary>
        /// Runs in one transaction: empty values are included again, the data range is reset to
        /// full, and the value range is set to the data range read back afterwards, so the two
        /// ranges match.
        /// </summary>
        [ApiVersion("2.0")]
        public override void Reset()
        {
            this.Transactions.ExecuteTransaction(delegate
                {
                    this.IncludeEmpty = true;
                    this.ResetDataRange();
                    this.ValueRange = this.ValueDataRange;
                });
        }

        /// <summary>
        /// Clears the user data range; the full range is stored as is, without clamping.
        /// </summary>
        [ApiVersion("2.0")]
        public void ResetDataRange()
        {
            this.ValueDataRange = ValueRange.FullValueRange;
        }

        /// <summary>
        /// Moves both ends down by one step; see StepValueRange.
        /// </summary>
        [ApiVersion("2.0")]
        public void StepBodyDown()
        {
            this.StepValueRange(true, true, false);
        }

        /// <summary>
        /// Moves both ends up by one step.
        /// </summary>
        [ApiVersion("2.0")]
        public void StepBodyUp()
        {
            this.StepValueRange(true, true, true);
        }

        /// <summary>
        /// Moves only the high end down.
        /// </summary>
        [ApiVersion("2.0")]
        public void StepHighLimitDown()
        {
            this.StepValueRange(false, true, false);
        }

        /// <summary>
        /// Moves only the high end up.
        /// </summary>
        [ApiVersion("2.0")]
        public void StepHighLimitUp()
        {
            this.StepValueRange(false, true, true);
        }

        /// <summary>
        /// Moves only the low end down.
        /// </summary>
        [ApiVersion("2.0")]
        public void StepLowLimitDown()
        {
            this.StepValueRange(true, false, false);
        }

        /// <summary>
        /// Moves only the low end up.
        /// </summary>
        [ApiVersion("2.0")]
        public void StepLowLimitUp()
        {
            this.StepValueRange(true, false, true);
        }

        /// <summary>
        /// Builds a text of the form name, range word, then low, less-or-equal, name,
        /// less-or-equal, high. The text about empty values is added only when the column has empty
        /// values, and it says whether they are included.
        /// </summary>
        [ApiVersion("2.0")]
        public override string ToString()
        {
            return
                this.Context.GetAncestor<Filter>().Name + Properties.Resources.RangeToString + "(" +
                this.FormattedRange.Low + Properties.Resources.RangeFilterToStringLessThanOrEqualTo
                + this.Context.GetAncestor<Filter>().Name + Properties.Resources.RangeFilterToStringLessThanOrEqualTo
                + this.FormattedRange.High + ") "
                + (this.HasEmptyValues
                       ? this.IncludeEmpty ? Properties.Resources.IncludingEmptyValues : Properties.Resources.NotIncludingEmptyValues
                       : string.Empty);
        }

        /// <summary>
        /// Narrows the value range to the min/max of the rows still left after filtering. Nothing
        /// changes when that range cannot be turned into a valid numeric range, for example when no
        /// rows remain.
        /// </summary>
        [ApiVersion("2.0")]
        public void TrimSelection()
        {
            if (this.NumericFilteredRange.IsValidRange)
            {
                this.NumericRange = this.NumericFilteredRange;
            }
        }

        /// <summary>
        /// Streaming subscriptions for this filter need the column's min and max.
        /// </summary>
        internal override Func<DataColumnValues, StreamingSubscriptionHandle> GetSubscriptionDelegate()
        {
            return dcv => dcv.SubscribeToMinAndMax();
        }

        /// <summary>
        /// Subscribes this filter to streaming row data only while filteredRowsDependsOnRowValues
        /// is set, meaning both ends hold the same endpoint symbol. The property trigger makes the
        /// handle re-evaluate the list when the reference changes.
        /// </summary>
        internal override StreamingSubscriptionHandle SubscribeToStreamingDataForFiltering()
        {
            return new DynamicStreamingSubscriptionHandle<RangeFilter, RangeFilter>(this
                ,rf => rf.filteredRowsDependsOnRowValues.Value != null ? new[] { rf } : new RangeFilter[0]
                , rf => rf.SubscribeToStreamingData()
                , Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.FilteredRowsDependsOnRowValues)
                );
        }

        /// <summary>
        /// Returns 52 when the column has empty values and 34 otherwise. The height trigger is the
        /// min/max and distinct-keys trigger, so the height is re-evaluated when those change.
        /// </summary>
        internal override int GetClientHeightCore()
        {
            return this.HasEmptyValues ? 52 : 34;
        }

        internal override Trigger GetClientHeightTriggerCore()
        {
            return this.GetMinMaxAndDistinctKeysTrigger();
        }

        /// <summary>
        /// Returns null when the column values offer no min/max materializer. Otherwise the action
        /// materializes the min/max of the snapshot's column, not this node's, and logs whether the
        /// result is valid.
        /// </summary>
        internal override System.Action<FilterBase> GetColumnValuesMaterializer()
        {
            var materializer = this.DataColumnValues.GetMinMaxMaterializer();
            if (materializer == null)
            {
                return null;
            }

            return delegate(FilterBase snapshot)
                       {
                           var dataColumn = ((RangeFilter)snapshot).DataColumnReference;
                           if (dataColumn != null)
                           {
                               var minMax = materializer(dataColumn.Values);
                               Log.InfoFormat("Materialized min and max view for column '{0}', IsValid: {1}.",
                                              dataColumn.Name, minMax.IsValid);
                           }
                       };
        }

        /// <summary>
        /// Yields the base targets first, then maps changes onto derived names:
        /// NumericFilteredRange or VisualScale raise NormalizedFilteredRange, NumericRange or
        /// VisualScale raise NormalizedRange, and column Properties raise HasDiscreteData. These
        /// derived names have no runtime property of their own, so their events come only from
        /// here.
        /// </summary>
        internal override IEnumerable<KeyValuePair<DocumentNode, PropertyName>> GetEventTargets(
            DocumentNode changedNode,
            PropertyName propertyName)
        {
            IEnumerable<KeyValuePair<DocumentNode, PropertyName>> baseResults = base.GetEventTargets(
                changedNode,
                propertyName);
            foreach (KeyValuePair<DocumentNode, PropertyName> baseResult in baseResults)
            {
                yield return baseResult;
            }

            if (propertyName == PropertyNames.NumericFilteredRange || propertyName == PropertyNames.VisualScale)
            {
                yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.NormalizedFilteredRange);
            }

            if (propertyName == PropertyNames.NumericRange || propertyName == PropertyNames.VisualScale)
            {
                yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.NormalizedRange);
            }

            if (propertyName == DataColumn.PropertyNames.Properties)
            {
                yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.HasDiscreteData);
            }
        }

        /// <summary>
        /// The description text shows the formatted range, which depends on min/max or distinct
        /// keys.
        /// </summary>
        internal override Trigger GetAdditionalDescriptionTrigger()
        {
            return GetMinMaxAndDistinctKeysTrigger();
        }

        internal override string GetFilteringDescription()
        {
            return this.ToString();
        }

        /// <summary>
        /// The client view is refreshed on changes to the value range, the old column, empty-value
        /// inclusion, scale, the remaining-rows range, the data range, and the column's min/max or
        /// distinct keys.
        /// </summary>
        internal override Trigger GetUpdateTrigger()
        {
            Trigger rangeTrigger = Trigger.CreatePropertyTrigger(
                this,
                PropertyNames.ValueRange,
                PropertyNames.OldDataColumn,
                PropertyNames.IncludeEmpty,
                PropertyNames.VisualScale);
            Trigger filteredRangeTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.NumericFilteredRange);
            Trigger dataRangeTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.ValueDataRange);
            Trigger rowsTrigger = this.GetMinMaxAndDistinctKeysTrigger();
            return Trigger.CreateCompositeTrigger(
                rangeTrigger,
                filteredRangeTrigger,
                dataRangeTrigger,
                rowsTrigger);
        }

        /// <summary>
        /// Calls the base class first, then appends a script call that creates the slider for this
        /// id with the current settings and the render token.
        /// </summary>
        internal override void Initialize(
            StringBuilder scriptBuilder, string id, RenderPurpose renderPurpose, long token)
        {
            base.Initialize(scriptBuilder, id, renderPurpose, token);

            JsonBundle settings = this.CreateFilterSettings();
            settings["token"] = token;

            scriptBuilder.AppendFormat("Elteno.Filters.RangeSlider.create('{0}',{1});", id, settings.ToJson());
        }

        /// <summary>
        /// Resolves the three derived names that GetEventTargets raises, so a client can subscribe
        /// to them by name; other names go to the base class.
        /// </summary>
        [ProtectedAttribute]
        internal override PropertyName LookupPropertyNameCore(string name)
        {
            if (name == PropertyNames.NormalizedFilteredRange.Internals.Name)
            {
                return PropertyNames.NormalizedFilteredRange;
            }

            if (name == PropertyNames.NormalizedRange.Internals.Name)
            {
                return PropertyNames.NormalizedRange;
            }

            if (name == PropertyNames.HasDiscreteData.Internals.Name)
            {
                return PropertyNames.HasDiscreteData;
            }

            return base.LookupPropertyNameCore(name);
        }

        /// <summary>
        /// Parses a client request and returns an action that runs later against the live node.
        /// Drag, FormattedRange, IncludeEmptyValues and KeyDown are handled here. A FormattedRange
        /// request that cannot be parsed, and any other method, falls through to the base
        /// implementation.
        /// </summary>
        internal override Action CreateModifyAction(string arguments, FilterViewContext viewContext)
        {
            JsonBundle bundle = JsonBundle.Deserialize(arguments);

            var method = bundle.GetString("method");

            // Used when the user is dragging a slider.
            if ("Drag".Equals(method, StringComparison.Ordinal))
            {
                // Drag sends sample indexes, not values. The sample array is taken from the view
                // context cache for this node, and only when none is cached is it rebuilt from
                // maxItems.
                JsonBundle eventData = bundle.GetBundle("args");

                object[] sampleValues;
                if (!viewContext.TryGetValue(this.DocumentNodeId, out sampleValues))
                {
                    sampleValues = CreateSampleValuesArray(eventData.GetInt("maxItems", 0));
                }

                // Both ends default to the raw stored values, so an index outside the sample array
                // leaves that end unchanged.
                object low = this.valueRange.Value.Low;
                object high = this.valueRange.Value.High;

                // An index of -1 means this handle was not dragged. Index 0 whose sample is the
                // data range low becomes Endpoint.Low, so the handle keeps following the minimum.
                int lowIndex = eventData.GetInt("low", 0);
                if (lowIndex >= 0 && lowIndex < sampleValues.Length)
                {
                    low = lowIndex == 0 && sampleValues[lowIndex] == this.ValueDataRange.Low
                              ? ValueRange.Endpoint.Low
                              : sampleValues[lowIndex];
                }

                // The last sample, when it is the data range high, becomes Endpoint.High; any
                // other index uses the sampled value itself.
                int highIndex = eventData.GetInt("high", 0);
                if (highIndex >= 0 && highIndex < sampleValues.Length)
                {
                    high = highIndex == sampleValues.Length - 1 && sampleValues[highIndex] == this.ValueDataRange.High
                               ? ValueRange.Endpoint.High
                               : sampleValues[highIndex];
                }

                // When collapsed is set, the action collapses the live range onto the end of the
                // handle that was not dragged.
                bool isCollapsed = eventData.GetBool("collapsed", false);
                // Only the ends that were actually dragged are snapped to endpoint symbols.
                ValueRange limitedRange = this.SnapValueRange(new ValueRange(low, high), lowIndex >= 0, highIndex >= 0);
                return this.CreateAction<RangeFilter>(
                    delegate(RangeFilter liveNode)
                        {
                            // The live node's current ends are read inside the action, because
                            // they may differ from this node's ends. For example, with a live
                            // range of (10, 40), collapsed, and a low index of -1, the new range
                            // is (10, 10).
                            object snappedLow = liveNode.valueRange.Value.Low;
                            object snappedHigh = liveNode.valueRange.Value.High;
                            if (isCollapsed)
                            {
                                if (lowIndex == -1)
                                {
                                    snappedHigh = snappedLow;
                                }
                                if (highIndex == -1)
                                {
                                    snappedLow = snappedHigh;
                                }
                            }

                            var newLimitedRange = new ValueRange(
                                (lowIndex > -1 && !isCollapsed) ? limitedRange.Low : snappedLow,
                                (highIndex > -1 && !isCollapsed) ? limitedRange.High : snappedHigh);
                            // Writes through SetValueRange, because the range has already been
                            // snapped and must not be checked again.
                            SetValueRange(liveNode, newLimitedRange);
                        });
            }

            // Typed text limits. The values are parsed here, before the action is created, so a
            // parse failure falls through to the checks below and on to the base class.
            if ("FormattedRange".Equals(method, StringComparison.Ordinal))
            {
                var eventData = bundle.GetBundle("args");
                try
                {
                    var low = eventData.GetString("low", null);
                    var high = eventData.GetString("high", null);
                    // keepHighIfWrapped is false, so reversed input collapses onto the low end.
                    var limitedRange = CreateValueRangeFromFormattedRange(low, high, false);
                    return this.CreateAction<RangeFilter>(
                        liveNode => liveNode.ValueRange = limitedRange);
                }
                catch (FormatException)
                {
                    // new proposed range could not be parsed
                }
                catch (ArgumentException)
                {
                    // new proposed range could not be parsed
                }
            }

            // The boolean argument is read when the action runs; a missing value turns empty-value
            // inclusion off.
            if ("IncludeEmptyValues".Equals(method, StringComparison.Ordinal))
            {
                return this.CreateAction<RangeFilter>(
                    delegate(RangeFilter liveNode) { liveNode.IncludeEmpty = bundle.GetBool("args", false); });
            }

            // Key code and modifier flags are replayed on the live node by
            // HandleKeyboardNavigation.
            if ("KeyDown".Equals(method, StringComparison.Ordinal))
            {
                var keyArguments = bundle.GetBundle("args");
                return this.CreateAction<RangeFilter>(
                    delegate(RangeFilter liveNode)
                        {
                            liveNode.HandleKeyboardNavigation(
                                (KeyboardKeys)keyArguments.GetInt("keyCode", 0),
                                keyArguments.GetBool("shiftKey", false),
                                keyArguments.GetBool("ctrlKey", false),
                                keyArguments.GetBool("altKey", false));
                        });
            }

            return base.CreateModifyAction(arguments, viewContext);
        }

        /// <summary>
        /// Counts the change and writes the raw stored field directly, without type checking or
        /// snapping. UpdateTriggerHack then reacts to the ValueRangeImpl change.
        /// </summary>
        private static void SetValueRange(RangeFilter filter, ValueRange limitedRange)
        {
            CorePerformanceCounters.Filter.IncrementRangeFilterChangeCount();
            filter.valueRange.Value = limitedRange;
        }

        /// <summary>
        /// Returns this filter only for a column whose min and max come from distinct values;
        /// otherwise it returns null.
        /// </summary>
        private RangeFilter DependsOnDistinctKeys(DataColumn dataColumn)
        {
            if (dataColumn == null || !dataColumn.Values.IsMinAndMaxBasedOnDistinctValues)
            {
                return null;
            }

            return this;
        }

        /// <summary>
        /// Returns this filter only for a column whose min and max do not come from distinct
        /// values, so DependsOnDistinctKeys and this method never both return non-null.
        /// </summary>
        private RangeFilter DependsOnMinMax(DataColumn dataColumn)
        {
            if (dataColumn != null && !dataColumn.Values.IsMinAndMaxBasedOnDistinctValues)
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Runs without a view whenever ValueRangeImpl changes, and keeps the row-values cross
        /// reference matching IsSameAndEndpoint. That switches the filtered-rows trigger and
        /// streaming subscription on only for ranges whose query embeds the column min or max.
        /// </summary>
        private void UpdateTriggerHack(DocumentNode changedNode, PropertyName propertyName)
        {
            if (IsSameAndEndpoint(this.valueRange.Value))
            {
                this.filteredRowsDependsOnRowValues.Value = this;
            }
            else
            {
                this.filteredRowsDependsOnRowValues.Value = null;
            }
        }

        /// <summary>
        /// True for (Endpoint.Low, Endpoint.Low) or (Endpoint.High, Endpoint.High). For (Low, Low),
        /// for example, ComputeFilteredRows emits only "column &lt;= min", which depends on the
        /// current row values.
        /// </summary>
        private static bool IsSameAndEndpoint(ValueRange range)
        {
            return range.Low.Equals(range.High) && range.Low is ValueRange.Endpoint;
        }

        /// <summary>
        /// Full and invalid ranges are returned unchanged; for any other range, only the requested
        /// ends are snapped to endpoint symbols.
        /// </summary>
        private ValueRange SnapValueRange(ValueRange value, bool snapLow, bool snapHigh)
        {
            if (value.IsFullRange || !value.IsValidRange)
            {
                return value;
            }

            return this.SnapToSymbolic(value, snapLow, snapHigh);
        }

        /// <summary>
        /// With Alt or Shift, Left and Right move the whole range and Up and Down do nothing. With
        /// Ctrl alone nothing happens. With no modifier, Left and Right move the low end and Up and
        /// Down move the high end.
        /// </summary>
        private void HandleKeyboardNavigation(KeyboardKeys key, bool shiftIsPressed, bool ctrlIsPressed, bool altIsPressed)
        {
            if (altIsPressed | shiftIsPressed)
            {
                switch (key)
                {
                    case KeyboardKeys.Left:
                        this.StepBodyDown();
                        break;
                    case KeyboardKeys.Right:
                        this.StepBodyUp();
                        break;
                }
            }
            else if (!ctrlIsPressed)
            {
                switch (key)
                {
                    case KeyboardKeys.Left:
                        this.StepLowLimitDown();
                        break;
                    case KeyboardKeys.Right:
                        this.StepLowLimitUp();
                        break;
                    case KeyboardKeys.Up:
                        this.StepHighLimitUp();
                        break;
                    case KeyboardKeys.Down:
                        this.StepHighLimitDown();
                        break;
                }
            }
        }

        /// <summary>
        /// Turns doubles into column-typed values. Reals, single reals and currency clamp to the
        /// data range, dates round to whole days, and ends equal to the column min or max become
        /// endpoint symbols. An invalid input range gives the full range when min/max is invalid,
        /// and an empty ValueRange otherwise.
        /// </summary>
        internal ValueRange NumericRangeToValueRange(Range range)
        {
            ValueRange valueRange;

            DataColumnValues dataColumnValues = this.DataColumnValues;
            DataType columnDataType = dataColumnValues.DataType;

            // The current range's numeric form shows which end moved, which decides how discrete
            // values are rounded below.
            var oldSymbolRange = this.ValueRangeToNumericRange(ValueRange);
            var dataRange = this.numericDataRangeAndNormalizer.Value.First;

            // For discrete data, only a moved end is rounded, and a moved body keeps its rounded
            // span. For example, with an old range of (2, 5), an input of (2, 4.4) becomes (2, 4),
            // and (2.6, 5.6) has span 3, so it becomes (3, 6).
            if (this.HasDiscreteData && range.IsValidRange && oldSymbolRange.IsValidRange)
            {
                var oldRange = oldSymbolRange;
                if (range.Low.Equals(oldRange.Low))
                {
                    range = new Range(range.Low, Math.Round(range.High));
                }
                else if (range.High.Equals(oldRange.High))
                {
                    range = new Range(Math.Round(range.Low), range.High);
                }
                else
                {
                    double span = range.High - range.Low;
                    double newLow = Math.Round(range.Low);
                    double newHigh = Math.Round(newLow + span);
                    range = new Range(newLow, newHigh);
                }
            }

            if (range.IsValidRange)
            {
                // For strings the numbers are distinct-key indexes, cast to int. A reversed pair
                // gives the high key at both ends.
                if (columnDataType == DataType.String)
                {
                    var lowIndex = range.Low;
                    object low = dataColumnValues.DistinctKeys2.GetKey((int)lowIndex);

                    var highIndex = range.High;
                    object high = dataColumnValues.DistinctKeys2.GetKey((int)highIndex);

                    if (range.Low > range.High)
                    {
                        valueRange = new ValueRange(high, high);
                    }
                    else
                    {
                        valueRange = new ValueRange(low, high);
                    }
                }
                else if (columnDataType == DataType.Real)
                {
                    // An end at or beyond a data range limit takes the data range end itself,
                    // which may be an endpoint symbol. For example, with data 0..100, an input of
                    // (-5, 50) becomes (ValueDataRange.Low, 50.0).
                    object low;
                    if (FloatingPoint.LessOrEqual(range.Low, dataRange.Low))
                    {
                        low = this.ValueDataRange.Low;
                    }
                    else if (FloatingPoint.GreaterOrEqual(range.Low, dataRange.High))
                    {
                        low = this.ValueDataRange.High;
                    }
                    else
                    {
                        low = range.Low;
                    }

                    object high;
                    if (FloatingPoint.GreaterOrEqual(range.High, dataRange.High))
                    {
                        high = this.ValueDataRange.High;
                    }
                    else if (FloatingPoint.LessOrEqual(range.High, dataRange.Low))
                    {
                        high = this.ValueDataRange.Low;
                    }
                    else
                    {
                        high = range.High;
                    }

                    valueRange = new ValueRange(low, high);
                }
                else if (columnDataType == DataType.SingleReal)
                {
                    // The same clamping as for reals, with values stored as float so their type
                    // matches the column.
                    object low;
                    if (FloatingPoint.LessOrEqual(range.Low, dataRange.Low))
                    {
                        low = this.ValueDataRange.Low;
                    }
                    else if (FloatingPoint.GreaterOrEqual(range.Low, dataRange.High))
                    {
                        low = this.ValueDataRange.High;
                    }
                    else
                    {
                        low = (float)range.Low;
                    }

                    object high;
                    if (FloatingPoint.GreaterOrEqual(range.High, dataRange.High))
                    {
                        high = this.ValueDataRange.High;
                    }
                    else if (FloatingPoint.LessOrEqual(range.High, dataRange.Low))
                    {
                        high = this.ValueDataRange.Low;
                    }
                    else
                    {
                        high = (float)range.High;
                    }

                    valueRange = new ValueRange(low, high);
                }
                else if (columnDataType == DataType.Integer)
                {
                    // The int cast truncates toward zero; discrete rounding above has already run
                    // when the current range was valid.
                    valueRange = new ValueRange((int)range.Low, (int)range.High);
                }
                else if (columnDataType == DataType.LongInteger)
                {
                    // The long cast also truncates toward zero.
                    valueRange = new ValueRange((long)range.Low, (long)range.High);
                }
                else if (columnDataType == DataType.Boolean)
                {
                    // The conversion results are used even when TryConvertFromNumeric fails,
                    // because its return value is not checked.
                    object low, high;
                    DataType.TryConvertFromNumeric(range.Low, out low, DataType.Boolean);
                    DataType.TryConvertFromNumeric(range.High, out high, DataType.Boolean);
                    valueRange = new ValueRange(low, high);
                }
                else if (columnDataType == DataType.Date)
                {
                    // Doubles are tick counts. The low rounds to the nearest midnight with noon
                    // rounding up, and the high with noon rounding down, so a low at 14:00 moves
                    // to the next day and a high at exactly 12:00 stays on its day.
                    var low = new DateTime((long)range.Low);
                    var high = new DateTime((long)range.High);

                    if (low.TimeOfDay.TotalDays < 0.5)
                    {
                        low = low.Date;
                    }
                    else
                    {
                        low = low.Date.AddDays(1);
                    }

                    if (high.TimeOfDay.TotalDays > 0.5)
                    {
                        high = high.Date.AddDays(1);
                    }
                    else
                    {
                        high = high.Date;
                    }

                    valueRange = new ValueRange(low, high);
                }
                else if (columnDataType == DataType.Time || columnDataType == DataType.DateTime)
                {
                    // Time and DateTime keep the exact tick values, with no rounding.
                    valueRange = new ValueRange(new DateTime((long)range.Low), new DateTime((long)range.High));
                }
                else if (columnDataType == DataType.TimeSpan)
                {
                    // TimeSpan ends are also built from ticks.
                    valueRange = new ValueRange(new TimeSpan((long)range.Low), new TimeSpan((long)range.High));
                }
                else if (columnDataType == DataType.Currency)
                {
                    // The same clamping as for reals, with values converted to decimal.
                    object low;
                    if (FloatingPoint.LessOrEqual(range.Low, dataRange.Low))
                    {
                        low = this.ValueDataRange.Low;
                    }
                    else if (FloatingPoint.GreaterOrEqual(range.Low, dataRange.High))
                    {
                        low = this.ValueDataRange.High;
                    }
                    else
                    {
                        low = Convert.ToDecimal(range.Low);
                    }
                    object high;
                    if (FloatingPoint.GreaterOrEqual(range.High, dataRange.High))
                    {
                        high = this.ValueDataRange.High;
                    }
                    else if (FloatingPoint.LessOrEqual(range.High, dataRange.Low))
                    {
                        high = this.ValueDataRange.Low;
                    }
                    else
                    {
                        high = Convert.ToDecimal(range.High);
                    }
                    valueRange = new ValueRange(low, high);
                }
                else
                {
                    // Other data types get an empty ValueRange.
                    valueRange = new ValueRange();
                }
            }
            else if (!this.GetMinMax().IsValid)
            {
                // Without a valid min/max there is nothing to bound the range, so the filter
                // passes everything.
                valueRange = ValueRange.FullValueRange;
            }
            else
            {
                // With a valid min/max but no valid numeric input, the result is an empty range.
                valueRange = new ValueRange();
            }

            // Check if the limits are at the extremes of the filer, and replace them with endpoints.
            if (range.IsValidRange)
            {
                // Equals compares boxed values, so a converted end becomes a symbol only when its
                // type and value match the column min or max.
                MinAndMax minMax = this.GetMinMax();
                if (valueRange.Low.Equals(minMax.Min))
                {
                    valueRange = new ValueRange(ValueRange.Endpoint.Low, valueRange.High);
                }
                if (valueRange.High.Equals(minMax.Max))
                {
                    valueRange = new ValueRange(valueRange.Low, ValueRange.Endpoint.High);
                }
            }

            return valueRange;
        }

        /// <summary>
        /// Without a snapshot this returns the live NormalizedFilteredRange. With one, the
        /// remaining-rows range is taken from this node, but it is converted and normalized on the
        /// snapshot node. The result stays InvalidRange if the read does not run.
        /// </summary>
        private Range ComputeNormalizedFilteredRange(Snapshot<FilterBase> snapshot, Action<bool> invalidCallback)
        {
            if (snapshot == null)
            {
                return this.NormalizedFilteredRange;
            }

            var filteredRange = this.filteredValueRange.Value;
            var normalizedRange = Range.InvalidRange;

            snapshot.Read(
                fb =>
                    {
                        normalizedRange = ((RangeFilter)fb).NormalizeRange(((RangeFilter)fb).ValueRangeToNumericRange(filteredRange));
                    },
                invalidCallback);

            return normalizedRange;
        }

        /// <summary>
        /// Reads of GetNormalizedFilteredRange are cancelled on dimming changes; other requests,
        /// including unparsable ones, use the base strategy.
        /// </summary>
        internal override FilterBase.ReadCancellationStrategy GetReadCancellationStrategy(string arguments)
        {
            JsonBundle bundle;
            string method;
            if (JsonBundle.TryDeserialize(arguments, out bundle)
                && bundle.TryGet("method", out method)
                && "GetNormalizedFilteredRange".Equals(method, StringComparison.Ordinal))
            {
                return FilterBase.ReadCancellationStrategy.CancelOnDimmingChange;
            }

            return base.GetReadCancellationStrategy(arguments);
        }

        /// <summary>
        /// After the base handling, Pre5.0 documents get CompatibilityCallback and PRE_STREAMING_31
        /// documents get FixDataTypes as configure callbacks.
        /// </summary>
        internal override void ResolveCompatibility(
            CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            string version = (string)compatibilityItems.Get(this, "Version");
            if ("Pre5.0".Equals(version))
            {
                compatibilityCallbacks.AddCompatibilityConfigureCallback(this, CompatibilityCallback);
            }

            if (compatibilityItems.Get(this, "PRE_STREAMING_31") != null)
            {
                compatibilityCallbacks.AddCompatibilityConfigureCallback(this, FixDataTypes);
            }
        }

        /// <summary>
        /// For documents in the older storage format, it sets the cross references again and runs
        /// both stored ranges through their public setters, so that type checking, clamping and
        /// snapping are applied to the loaded values.
        /// </summary>
        private static void FixDataTypes(CompatibilityItemCollection arg1, DocumentNode node)
        {
            var filter = node as RangeFilter;
            if (!filter.IsFrozen && filter.InternalNodeState != Framework.DocumentModel.InternalNodeState.Reconfiguring)
            {
                if (filter.DataColumnReference != null)
                {
                    // Sets the min/max and distinct-key references that the older-format
                    // constructor left null.
                    filter.HandleDatatypeChangeImpl(); // Just force update
                    filter.ValueRange = filter.valueRange.Value; // Force update
                    filter.ValueDataRange = filter.valueDataRange.Value; // And more updates
                }
            }
        }

        /// <summary>
        /// The keepHighIfWrapped flag decides whether reversed input collapses onto the high end or
        /// the low end.
        /// </summary>
        internal void SetFormattedRange(string low, string high, bool keepHighIfWrapped)
        {
            this.ValueRange = CreateValueRangeFromFormattedRange(low, high, keepHighIfWrapped);
        }

        /// <summary>
        /// Calls the base class first, then appends a script call that updates the slider with
        /// fresh settings, the token, the streaming flag and the client generation.
        /// </summary>
        internal override void Update(
            StringBuilder scriptBuilder,
            string id,
            UrlGenerator urlGenerator,
            int clientGeneration,
            long token,
            bool isStreaming)
        {
            base.Update(scriptBuilder, id, urlGenerator, clientGeneration, token, isStreaming);

            JsonBundle settings = this.CreateFilterSettings();
            settings["token"] = token;
            settings["isStreaming"] = isStreaming;

            scriptBuilder.AppendFormat("Elteno.Filters.RangeSlider.update('{0}',{1},{2});", id, settings.ToJson(), clientGeneration);
        }

        /// <summary>
        /// A full range on a string column maps to 0..count-1, for example 0..2 for three distinct
        /// keys, and to InvalidRange when there are no keys. Otherwise endpoint symbols resolve to
        /// min/max, and values convert to doubles (strings to key indexes). Discrete results are
        /// rounded.
        /// </summary>
        internal Range ValueRangeToNumericRange(ValueRange range)
        {
            if (range.IsFullRange && this.DataColumnReference.DataType == DataType.String)
            {
                var count = this.DataColumnValues.DistinctKeys2?.Count;
                if (count == null || count == 0)
                {
                    return Range.InvalidRange;
                }

                return new Range(0, count.Value - 1);
            }

            // An endpoint symbol resolves to null when min/max is not available, and the range is
            // then invalid.
            var columnLow = this.GetColumnValue(range.Low);
            var columnHigh = this.GetColumnValue(range.High);
            if (columnLow == null || columnHigh == null)
            {
                return Range.InvalidRange;
            }

            bool lowFailed, highFailed;
            double low = this.SafeColumnValueToColumnNumericValue(columnLow, out lowFailed);
            double high = this.SafeColumnValueToColumnNumericValue(columnHigh, out highFailed);

            // A string not among the distinct keys, or a value that cannot be converted to a
            // number, makes the range invalid.
            if (lowFailed || highFailed)
            {
                return Range.InvalidRange;
            }

            Range result = new Range(low, high);
            if (this.HasDiscreteData)
            {
                return new Range(Math.Round(result.Low), Math.Round(result.High));
            }

            return result;
        }

        /// <summary>
        /// Writes in the layout that the deserialization constructor reads for the target version.
        /// Below 36.0 the ranges go under their old public names and the cross references are not
        /// written.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            if (context.GetPersistingVersion().IsGreaterThanOrEqual(36, 0))
            {
                this.SerializeProperty(info, context, this.valueRange);
                this.SerializeProperty(info, context, this.valueDataRange);
                this.SerializeProperty(info, context, this.filteredRowsDependsOnRowValues);
                this.SerializeProperty(info, context, this.filterDependsOnMinAndMax);
                this.SerializeProperty(info, context, this.filterDependsOnDistinctKeys);
            }
            else
            {
                SerializeProperty(info, context, this.valueRange, PropertyNames.ValueRange.Internals.Name);
                SerializeProperty(info, context, this.valueDataRange, PropertyNames.ValueDataRange.Internals.Name);
            }

            this.SerializeProperty(info, context, this.includeEmpty);
            this.SerializeProperty(info, context, this.visualScale);
        }

        /// <summary>
        /// Adds two handlers that run without a view: one for data type changes of the referenced
        /// column, and one for changes to the raw value range.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            // The mutable trigger follows DataColumnReference, so a switch to another column, or a
            // type change in the current one, both reach HandleDatatypeChange.
            eventManager.AddEventHandler(
                InternalEventExecutionMode.ExecuteWithoutView,
                this.HandleDatatypeChange,
                Trigger.CreateMutablePropertyTrigger<DataColumn>(this, PropertyNames.DataColumnReference, DataColumn.PropertyNames.DataType));
            // Keeps the row-values cross reference in step with the stored value range.
            eventManager.AddEventHandler(
                InternalEventExecutionMode.ExecuteWithoutView,
                this.UpdateTriggerHack,
                Trigger.CreatePropertyTrigger(this, PropertyNames.ValueRangeImpl));
        }

        private void HandleDatatypeChange(DocumentNode node, PropertyName propertyName)
        {
            this.HandleDatatypeChangeImpl();
        }

        /// <summary>
        /// Chooses min/max or distinct keys as the basis again after the column or its type
        /// changes.
        /// </summary>
        private void HandleDatatypeChangeImpl()
        {
            this.filterDependsOnMinAndMax.Value = this.DependsOnMinMax(this.DataColumnReference);
            this.filterDependsOnDistinctKeys.Value = this.DependsOnDistinctKeys(this.DataColumnReference);
        }

        /// <summary>
        /// Does nothing without a column. For string columns, ends that are no longer distinct keys
        /// are dropped and reversed ends are swapped by key index, the data range first so that
        /// value range ends can fall back to it. The value range is then assigned to itself to
        /// re-snap it, and Log10 falls back to Linear when it is no longer valid.
        /// </summary>
        protected override void OnConfigure()
        {
            if (this.DataColumnReference == null)
            {
                return;
            }

            DataColumnValues dataColumnValues = this.DataColumnValues;

            if (dataColumnValues.DataType == DataType.String)
            {
                DistinctKeys distinctKeys = dataColumnValues.DistinctKeys2;

                // The current limited ends are read before any assignment, because assigning the
                // data range changes the computed value range.
                object tmpLow = this.ValueDataRange.Low;
                object tmpHigh = this.ValueDataRange.High;
                object tmpLowValueRange = this.ValueRange.Low;
                object tmpHighValueRange = this.ValueRange.High;
                // A data range end missing from the keys becomes the matching endpoint symbol.
                if (!(tmpLow is ValueRange.Endpoint) && !distinctKeys.Contains(tmpLow))
                {
                    tmpLow = ValueRange.Endpoint.Low;
                }
                if (!(tmpHigh is ValueRange.Endpoint) && !distinctKeys.Contains(tmpHigh))
                {
                    tmpHigh = ValueRange.Endpoint.High;
                }
                // Only concrete ends are compared by key index, because symbols have no index.
                if (!(tmpLow is ValueRange.Endpoint) && !(tmpHigh is ValueRange.Endpoint)
                    && distinctKeys.IndexOf(tmpLow) > distinctKeys.IndexOf(tmpHigh))
                {
                    object swapTemp = tmpLow;
                    tmpLow = tmpHigh;
                    tmpHigh = swapTemp;
                }

                this.ValueDataRange = new ValueRange(tmpLow, tmpHigh);

                // A value range end missing from the keys falls back to the new data range end.
                if (!(tmpLowValueRange is ValueRange.Endpoint) && !distinctKeys.Contains(tmpLowValueRange))
                {
                    tmpLowValueRange = this.ValueDataRange.Low;
                }
                if (!(tmpHighValueRange is ValueRange.Endpoint) && !distinctKeys.Contains(tmpHighValueRange))
                {
                    tmpHighValueRange = this.ValueDataRange.High;
                }

                if (!(tmpLowValueRange is ValueRange.Endpoint) && !(tmpHighValueRange is ValueRange.Endpoint)
                    && distinctKeys.IndexOf(tmpLowValueRange) > distinctKeys.IndexOf(tmpHighValueRange))
                {
                    object swapTemp = tmpLowValueRange;
                    tmpLowValueRange = tmpHighValueRange;
                    tmpHighValueRange = swapTemp;
                }

                this.ValueRange = new ValueRange(tmpLowValueRange, tmpHighValueRange);
            }

            // Trigger snapping of value range.
            this.ValueRange = this.ValueRange;

            // For example, when the data now includes zero or negative values, Log10 is no longer
            // listed, so the scale goes back to Linear.
            if (this.VisualScale == VisualScale.Log10 && !this.ValidVisualScales.Contains(VisualScale.Log10))
            {
                this.VisualScale = VisualScale.Linear;
            }

            // The base configuration runs last, after this filter's ranges and scale are settled.
            base.OnConfigure();
        }

        /// <summary>
        /// A full range with empty values included gives a full selection. Otherwise one of three
        /// paths builds the selection: invalid range, distinct-key list, or comparison query. The
        /// empty-value rule is then applied to the result.
        /// </summary>
        private static Selection ComputeFilteredRows(DocumentNode node)
        {
            var filter = (RangeFilter)node;
            if (filter.ValueRange.IsFullRange && filter.IncludeEmpty)
            {
                return Selection.CreateFull();
            }

            DataColumnValues dcv = filter.DataColumnValues;
            DataTable dataTable = dcv.Context.GetAncestor<DataTable>();
            var currentRange = filter.ValueRange;
            DataColumn targetColumn = filter.DataColumnReference;
            QualifiedName columnName = targetColumn.QualifiedName;
            
            Selection tmpSelection;
            // An invalid range does not filter on values, but the empty-value rule below still
            // applies.
            if (!currentRange.IsValidRange)
            {
                tmpSelection = Selection.CreateFull();
            }
            else if (dcv.IsMinAndMaxBasedOnDistinctValues)
            {
                var numericRange = filter.NumericRange;
                // The list names the keys on the shorter side: when the range covers more than
                // half the keys, the keys outside it are listed with NOT IN. For example, with 10
                // keys and the range 2..8, the span plus one is 7, which is more than 5, so the
                // list is negated.
                bool negate = numericRange.Span + 1 > dcv.DistinctKeys2.Count / 2.0;
                StringBuilder sb = new StringBuilder();
                string sep = string.Empty;
                // A key is kept when whether the range contains its index differs from negate.
                // That gives the contained keys for IN and the other keys for NOT IN.
                foreach (object key in dcv.DistinctKeys2.GetKeys().Where((key, index) => !(negate == numericRange.Contains(index))))
                {
                    sb.Append(sep);
                    sep = ", ";
                    var visitor = new FormatConstantVisitor(key);
                    sb.Append(dcv.DataType.Accept(visitor));
                }

                // An empty list means nothing is excluded when negated, so all rows pass; when not
                // negated, nothing is included, so no rows pass.
                if (sb.Length > 0)
                {
                    var query = new StringBuilder();
                    query.Append(dataTable.GetKeyExpression(columnName));
                    query.Append(negate ? " NOT IN (" : " IN (");
                    query.Append(sb);                          
                    query.Append(")");
                    tmpSelection = Selection.CreateFromQuery(query.ToString(), dataTable);
                }
                else if (negate)
                {
                    tmpSelection = Selection.CreateFull();
                }
                else
                {
                    tmpSelection = Selection.CreateEmpty();
                }
            }
            else
            {
                //
                // The following hack is not working for External planless, since it needs an initial min/max
                // value to come out as the same on both ends
                //
                if (IsSameAndEndpoint(filter.ValueRange))
                {
                    // A range with the same endpoint symbol at both ends needs the min/max. While
                    // that is still pending, the result is an invalid no-data-yet selection,
                    // returned before empty values are handled.
                    if (filter.GetMinMax().Error is NoResultYetViewHandleError)
                    {
                        return Selection.CreateInvalid(SelectionValidity.NoDataYet, Selection.CreateEmpty());
                    }
                }

                // Each end that is not at its own open endpoint adds one comparison, and the two
                // are joined with AND. For example, (10, Endpoint.High) becomes "column >= 10".
                StringBuilder sb = new StringBuilder();
                string sep = string.Empty;

                // Only Endpoint.Low at the low end is skipped. Endpoint.High at the low end
                // resolves to the max through GetColumnValue.
                if (!((currentRange.Low is ValueRange.Endpoint)
                      && (ValueRange.Endpoint)currentRange.Low == ValueRange.Endpoint.Low))
                {
                    sep = " AND ";
                    var columnRangeLow = filter.GetColumnValue(currentRange.Low);
                    // An end that cannot be resolved, such as a symbol without a min/max, makes
                    // the condition FALSE.
                    if (columnRangeLow == null)
                    {
                        sb.Append("FALSE");
                    }
                    else
                    {
                        sb.AppendIdentifier(columnName);
                        sb.Append(" >= ");
                        var visitor = new FormatConstantVisitor(columnRangeLow);
                        sb.Append(dcv.DataType.Accept(visitor));
                    }
                }

                if (!((currentRange.High is ValueRange.Endpoint)
                      && (ValueRange.Endpoint)currentRange.High == ValueRange.Endpoint.High))
                {
                    sb.Append(sep);
                    var columnRangeHigh = filter.GetColumnValue(currentRange.High);
                    if (columnRangeHigh == null)
                    {
                        sb.Append("FALSE");
                    }
                    else
                    {
                        sb.AppendIdentifier(columnName);
                        sb.Append(" <= ");
                        var visitor = new FormatConstantVisitor(columnRangeHigh);
                        sb.Append(dcv.DataType.Accept(visitor));
                    }
                }

                // No condition means both ends are open, so all rows pass.
                if (sb.Length == 0)
                {
                    tmpSelection = Selection.CreateFull();
                }
                else
                {
                    tmpSelection = Selection.CreateFromQuery(sb.ToString(), dataTable);
                }
            }

            // Included empty values are added with OR; excluded ones are removed with AND
            // not-null, because a value comparison by itself does not decide null rows.
            if (filter.IncludeEmpty)
            {
                tmpSelection = tmpSelection.Or(Selection.CreateIsNull(targetColumn));
            }
            else
            {
                tmpSelection = tmpSelection.And(Selection.CreateIsNotNull(targetColumn));
            }

            return tmpSelection;
        }

        private static ValueRange ComputeFilteredValueRange(DocumentNode node)
        {
            // Returns the full range when there is no filter collection, when showing
            // filtered-by-others is off for the table, or when min/max comes from distinct values.
            var filter = (RangeFilter)node;

            DataTable dataTable = filter.DataTable;
            FilterCollection otherFilters = filter.FilterCollection;
            if (otherFilters == null || !ShowFilterByOthers(dataTable) || filter.DataColumnValues.IsMinAndMaxBasedOnDistinctValues)
            {
                return ValueRange.FullValueRange;
            }

            // Combines the rows the other filters keep with this filter's own selection; a full
            // combination needs no query.
            Selection selectionByOthers = otherFilters.FilteredByOthers[filter.Context.GetAncestor<Filter>().Name];
            Selection combinedSelection = selectionByOthers.And(filter.FilterSelection);
            if (combinedSelection.IsFull())
            {
                return ValueRange.FullValueRange;
            }

            using (DisposableCollection disposables = new DisposableCollection())
            {
                // The disposables collection owns the resources that building the WHERE clause
                // creates and releases them when the block ends.
                string whereClause = combinedSelection.GetWhereQuery(dataTable, disposables);

                string columnName = dataTable.GetKeyExpression(filter.DataColumnReference.QualifiedName);
                // Builds one query that returns the Min and the Max of the column over the
                // combined selection.
                StringBuilder query = new StringBuilder();
                query.Append("SELECT ");
                query.Append("Min(");
                query.Append(columnName);
                query.Append(") as Min");
                query.Append(",");
                query.Append("Max(");
                query.Append(columnName);
                query.Append(") as Max");
                query.Append(" FROM ");
                query.Append(dataTable.NameEscapedForExpression);
                query.Append(" WHERE ");
                query.Append(whereClause);

                // External results are unwrapped, and values without a valid value become null.
                var enumerable =
                    !filter.DataColumnValues.IsExternal
                        ? QueryExecutionUtilities.CalculateSingleRowMultipleColumns(query.ToString(), dataTable)
                        : ExternalQueryExecutionUtilities.CalculateSingleRowMultipleColumns(
                            query.ToString(), dataTable, "Filtered by others RangeFilter")
                        .Select(dv => dv.HasValidValue ? dv.ValidValue : null);

                // No result, a result without exactly two columns, or a null min or max (for
                // example when no rows match) gives an empty ValueRange.
                if (enumerable == null)
                {
                    return default(ValueRange);
                }
                var minmax = enumerable.ToList();
                if (minmax.Count != 2 || minmax[0] == null || minmax[1] == null)
                {
                    return default(ValueRange);
                }
                return new ValueRange(minmax[0], minmax[1]);
            }
        }

        private static ImmutablePair<Range, NormTransformer> ComputeNumericDataRange(
            DocumentNode node)
        {
            // The normalizer is built from the transformed ends of the combined data range, so on
            // Log10 it works in log space.
            RangeFilter filter = (RangeFilter)node;

            Range combinedDataRange = filter.GetCurrentCombinedDataRange();

            NormTransformer normalizer;
            if (combinedDataRange.IsValidRange)
            {
                var transformer = filter.Transformer;
                normalizer = new NormTransformer(transformer.Transform(combinedDataRange.Low), transformer.Transform(combinedDataRange.High));
            }
            else
            {
                normalizer = null;
            }

            return new ImmutablePair<Range, NormTransformer>(combinedDataRange, normalizer);
        }

        /// <summary>
        /// Starts from the data range in numeric form. An end that is an endpoint symbol widens to
        /// the value range when that goes further. For example, with a data range of (Endpoint.Low,
        /// Endpoint.High) over 0..100 and a numeric range of (-10, 50), the result is (-10, 100).
        /// </summary>
        private Range GetCurrentCombinedDataRange()
        {
            var range = this.ValueDataRange;

            var dataRange = this.ValueRangeToNumericRange(range);
            if (dataRange.IsValidRange)
            {
                var low = range.Low is ValueRange.Endpoint
                           && ((ValueRange.Endpoint)range.Low) == ValueRange.Endpoint.Low
                           && this.NumericRange.Low < dataRange.Low
                       ? this.NumericRange.Low
                       : dataRange.Low;
                var high = range.High is ValueRange.Endpoint
                           && ((ValueRange.Endpoint)range.High) == ValueRange.Endpoint.High
                           && dataRange.High < this.NumericRange.High
                       ? this.NumericRange.High
                       : dataRange.High;
                return new Range(low, high);
            }

            return dataRange;
        }

        /// <summary>
        /// Reads the limited ValueRange, so endpoint symbols resolve to the current min/max.
        /// </summary>
        private static Range ComputeNumericRange(DocumentNode node)
        {
            RangeFilter filter = (RangeFilter)node;

            return filter.ValueRangeToNumericRange(filter.ValueRange);
        }

        /// <summary>
        /// Writes the ends as invariant-culture numbers; an invalid range gives an empty bundle.
        /// </summary>
        private static JsonBundle CreateRangeSettings(Range range)
        {
            var settings = new JsonBundle();
            if (range.IsValidRange)
            {
                settings["low"] = range.Low.ToString(CultureInfo.InvariantCulture);
                settings["high"] = range.High.ToString(CultureInfo.InvariantCulture);
            }

            return settings;
        }

        /// <summary>
        /// Writes formatted strings as they are; an invalid pair gives an empty bundle.
        /// </summary>
        private static JsonBundle CreateRangeSettings(FormattedRange range)
        {
            var settings = new JsonBundle();
            if (range.IsValidRange)
            {
                settings["low"] = range.Low;
                settings["high"] = range.High;
            }

            return settings;
        }

        /// <summary>
        /// Each half follows one cross reference into the column. Since at most one reference is
        /// set, only min/max plus row values, or only distinct keys plus row values, are watched.
        /// </summary>
        private Trigger GetMinMaxAndDistinctKeysTrigger()
        {
            ReferenceTriggerDeclarer<RangeFilter> columnMinAndMaxRowValuesTrigger = filter => Trigger.CreateMutablePropertyTrigger<DataColumn>(filter, ColumnFilter.PropertyNames.DataColumnReference, DataColumn.PropertyNames.MinAndMax2, DataColumn.PropertyNames.RowValues);
            ReferenceTriggerDeclarer<RangeFilter> columnDistinctKeysRowValuesTrigger = filter => Trigger.CreateMutablePropertyTrigger<DataColumn>(filter, ColumnFilter.PropertyNames.DataColumnReference, DataColumn.PropertyNames.DistinctKeys2, DataColumn.PropertyNames.RowValues);

            return Trigger.CreateCompositeTrigger(
                Trigger.CreateMutablePropertyTrigger(this, PrivatePropertyNames.FilterDependsOnMinAndMax, columnMinAndMaxRowValuesTrigger), 
                Trigger.CreateMutablePropertyTrigger(this, PrivatePropertyNames.FilterDependsOnDistinctKeys, columnDistinctKeysRowValuesTrigger));
        }

        /// <summary>
        /// The cross-reference part adds min/max or distinct-key dependencies only while both ends
        /// hold the same endpoint symbol.
        /// </summary>
        private static Trigger GetFilteredRowsTrigger(DocumentNode node)
        {
            RangeFilter filter = (RangeFilter)node;

            // Depends on cross reference to prevent circular triggers when using values.
            Trigger crossReferenceTrigger = Trigger.CreateMutablePropertyTrigger<RangeFilter>(
                filter,
                PrivatePropertyNames.FilteredRowsDependsOnRowValues,
                nestedFilter => nestedFilter.GetMinMaxAndDistinctKeysTrigger());

            // The table name is part of the key expression in the query, so renaming the table
            // rebuilds the selection.
            Trigger TableNameTrigger(DataColumn dc)
            {
                return Trigger.CreatePropertyTrigger(dc.Context.GetAncestor<DataTable>(), DataTable.PropertyNames.Name);
            }

            // Listens to the raw stored ranges, not the computed ones.
            Trigger rangeOrDataRange = Trigger.CreatePropertyTrigger(node, PropertyNames.ValueRangeImpl, PropertyNames.ValueDataRangeImpl);

            return Trigger.CreateCompositeTrigger(
                Trigger.CreateMutablePropertyTrigger<DataColumn>(filter, PropertyNames.DataColumnReference, TableNameTrigger),
                crossReferenceTrigger,
                rangeOrDataRange,
                Trigger.CreatePropertyTrigger(filter, PropertyNames.OldDataColumn, PropertyNames.IncludeEmpty));
        }

        /// <summary>
        /// Watches the column's min/max or distinct keys, the limited data range, the numeric value
        /// range and the scale.
        /// </summary>
        private static Trigger GetNumericDataRangeTrigger(DocumentNode node)
        {
            Trigger crossReferenceTrigger = ((RangeFilter)node).GetMinMaxAndDistinctKeysTrigger();
            Trigger annotationTrigger = Trigger.CreatePropertyTrigger(
                node,
                PropertyNames.ValueDataRange,
                PropertyNames.NumericRange,
                PropertyNames.VisualScale);

            return Trigger.CreateCompositeTrigger(crossReferenceTrigger, annotationTrigger);
        }

        /// <summary>
        /// Watches the filter collection's selections, the old column and the column's row values,
        /// so the remaining-rows range tracks both filtering and data changes.
        /// </summary>
        private static Trigger GetNumericFilteredRangeTrigger(DocumentNode node)
        {
            RangeFilter filter = (RangeFilter)node;
            Trigger columnTrigger = Trigger.CreateMutablePropertyTrigger<DataColumn>(
                filter,
                PropertyNames.DataColumnReference,
                DataColumn.PropertyNames.RowValues);

            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(
                    filter.FilterCollection,
                    FilterCollection.PropertyNames.FilteredRows,
                    FilterCollection.PropertyNames.FilteredByOthers),
                Trigger.CreatePropertyTrigger(filter, PropertyNames.OldDataColumn),
                columnTrigger);
        }

        /// <summary>
        /// Watches the limited ValueRange plus the column's min/max or distinct keys.
        /// </summary>
        private static Trigger GetNumericRangeTrigger(DocumentNode node)
        {
            return Trigger.CreateCompositeTrigger(
                ((RangeFilter)node).GetMinMaxAndDistinctKeysTrigger(),
                Trigger.CreatePropertyTrigger(node, PropertyNames.ValueRange));
        }
        
        /// <summary>
        /// The limited value range reacts to the raw range, the old column and the limited data
        /// range.
        /// </summary>
        private static Trigger ComputedValueRangeTrigger_(DocumentNode node)
        {
            var c = Trigger.CreatePropertyTrigger(node, PropertyNames.OldDataColumn);
            var v = Trigger.CreatePropertyTrigger(node, PropertyNames.ValueRangeImpl, PropertyNames.ValueDataRange);
            return Trigger.CreateCompositeTrigger(c, v);
        }
        
        /// <summary>
        /// Without a column the result is the full range. A full range is limited to the data
        /// range, a range with matching types is limited when valid and otherwise returned as is,
        /// and mismatched types give the full range.
        /// </summary>
        private static ValueRange ComputedValueRangeCompute_(DocumentNode node)
        {
            var filter = (RangeFilter)node;
            var column = filter.DataColumnReference;

            if (column == null)
            {
                return ValueRange.FullValueRange;
            }

            var value = filter.valueRange.Value;
            if (value.IsFullRange)
            {
                // Even a full range is clamped, so a narrowed data range narrows what ValueRange
                // returns.
                return filter.LimitToDataRange(value);
            }
            
            var type = column.DataType.RepresentationType;
            // Do the types match
            if ((value.Low is ValueRange.Endpoint || type == value.Low.GetType() ) 
                && (value.High is ValueRange.Endpoint || type == value.High.GetType()))
            {
                if (value.IsValidRange)
                {
                    return filter.LimitToDataRange(value);
                }

                return value;
            }
            
            return ValueRange.FullValueRange;
        }
        
        /// <summary>
        /// Besides the raw data range and the old column, it watches min/max or distinct keys,
        /// because clamping uses them.
        /// </summary>
        private static Trigger ComputedValueDataRangeTrigger_(DocumentNode node)
        {
            var d = ((RangeFilter)node).GetMinMaxAndDistinctKeysTrigger();
            var c = Trigger.CreatePropertyTrigger(node, PropertyNames.OldDataColumn);
            var v = Trigger.CreatePropertyTrigger(node, PropertyNames.ValueDataRangeImpl);
            return Trigger.CreateCompositeTrigger(d, c, v);
        }
        
        /// <summary>
        /// Invalid and full ranges give the full range. Otherwise the raw range is clamped to the
        /// column and snapped again, since min/max may have moved since it was set. Concrete ends
        /// are then cast to the column's data type through the shared session services.
        /// </summary>
        private static ValueRange ComputedValueDataRangeCompute_(DocumentNode node)
        {
            var filter = (RangeFilter)node;
            var column = filter.DataColumnReference;

            if (column == null)
            {
                return ValueRange.FullValueRange;
            }

            var dataRange = filter.valueDataRange.Value;
            if (!dataRange.IsValidRange || dataRange.IsFullRange)
            {
                return ValueRange.FullValueRange;
            }

            // Clamping comes before snapping so that a value clamped to the min or max becomes an
            // endpoint symbol.
            var limitedRange = filter.SnapToSymbolic(filter.LimitToColumnRange(dataRange), true, true);

            // Cast constant to data type.
            var cxxSession = filter.Context.GetService<CxxSession>();
            var globalMethodRegistry = filter.Context.GetService<GlobalMethodRegistry>();
            var propertyRegistry = filter.Context.GetService<IDataPropertyRegistry>();

            object valueDataRangeLow;
            if (limitedRange.Low is ValueRange.Endpoint)
            {
                valueDataRangeLow = ValueRange.Endpoint.Low;
            }
            else
            {
                valueDataRangeLow = CxxQueryExecutorUtilities.CastConstant(
                    cxxSession,
                    globalMethodRegistry,
                    propertyRegistry,
                    limitedRange.Low,
                    column.DataType);
            }

            object valueDataRangeHigh;
            if (limitedRange.High is ValueRange.Endpoint)
            {
                valueDataRangeHigh = ValueRange.Endpoint.High;
            }
            else
            {
                valueDataRangeHigh = CxxQueryExecutorUtilities.CastConstant(
                    cxxSession,
                    globalMethodRegistry,
                    propertyRegistry,
                    limitedRange.High,
                    column.DataType);
            }

            return new ValueRange(valueDataRangeLow, valueDataRangeHigh);
        }

        /// <summary>
        /// Produces slider positions over the given range. In-memory columns with no rows give
        /// none, and one row gives its value. Numeric and time types are spaced evenly in
        /// transformed space, booleans give false and/or true, and other types take evenly spaced
        /// distinct keys.
        /// </summary>
        private IEnumerable<object> SampleColumn(DataColumn column, Range valueRange, Transformer transformer, int maxItems)
        {
            var columnFormatter = column.Properties.Formatter;
            var dataType = column.Properties.DataType;

            // The row count shortcuts are skipped for external columns.
            if (!column.Values.IsExternal)
            {
                if (column.RowValues.Count < 1)
                {
                    yield break;
                }

                if (column.RowValues.Count == 1)
                {
                    yield return column.RowValues.GetValue_POOR_PERFORMANCE(0).ValidValue;
                    yield break;
                }
            }

            // Positions are spread evenly between the transformed ends and mapped back through the
            // inverse transform, so on Log10 they are spaced evenly by orders of magnitude.
            if (dataType.IsNumeric || dataType.IsTime || dataType == DataType.TimeSpan)
            {
                var converter = dataType.Converter;
                var realFormatter = DataType.Real.Formatter;

                var max = transformer.Transform(valueRange.High);
                var min = transformer.Transform(valueRange.Low);

                int numItems = maxItems;
                // Integer ranges narrower than maxItems get one sample per whole value. For
                // example, 3..10 with 100 items gives span 7, so there are 8 samples: 3, 4, ...
                // 10.
                if (dataType == DataType.Integer)
                {
                    var span = Math.Abs(max - min);
                    if (1 < span && span < maxItems)
                    {
                        numItems = (int)span + 1;
                    }
                }

                // The initial value is never compared, because firstDate forces the first date to
                // be yielded.
                DateTime prevDate = DateTime.Now;
                bool firstDate = true;
                for (int i = 0; i < numItems; i++)
                {
                    double posScalar = (double)(i) / ((double)(numItems - 1));
                    var val = transformer.InverseTransform(posScalar * max + (1.0 - posScalar) * min);
                    // When the data range is unmodified, the first and last samples are the exact
                    // min and max, so the drag handler can map them back to endpoint symbols.
                    if (i == 0 && !ModifiedDataRange)
                    {
                        yield return this.GetColumnValue(ValueRange.Endpoint.Low);
                    }
                    else if (i == (numItems - 1) && !ModifiedDataRange)
                    {
                        yield return this.GetColumnValue(ValueRange.Endpoint.High);
                    }
                    else if (dataType == DataType.Real)
                    {
                        yield return val;
                    }
                    else if (dataType == DataType.Integer)
                    {
                        yield return (int)Math.Round(val);
                    }
                    else if (dataType == DataType.Date)
                    {
                        // Dates are truncated to the day, and repeated days are skipped, so fewer
                        // than numItems samples can result.
                        DateTime date = new DateTime((long) val).Date;
                        if (date != prevDate || firstDate)
                        {
                            prevDate = date;
                            firstDate = false;

                            yield return date;
                        }
                    }
                    else
                    {
                        // Other numeric and time types are converted from the real value through
                        // the column formatter.
                        yield return converter.ConvertValue(val, realFormatter, columnFormatter);
                    }
                }
            }
            else if (dataType == DataType.Boolean)
            {
                // Booleans are numbered 0 for false; a range of 0..1 yields both false and true.
                if (valueRange.Low == 0 || valueRange.High == 0)
                {
                    yield return false;
                }

                if (valueRange.Low != 0 || valueRange.High != 0)
                {
                    yield return true;
                }
            }
            else
            {
                // For keyed types the range ends are key indexes.
                foreach (object k in column.Values.DistinctKeys2.GetEquiDistSampledValues(valueRange.Low, valueRange.High, maxItems))
                {
                    yield return k;
                }
            }
        }

        /// <summary>
        /// Builds the client settings. A string column in a continuously streaming table gets only
        /// an error. Otherwise the bundle holds date picker data, the empty-value flags, the data
        /// range state, the normalized and formatted ranges, and either an awaiting-update flag or
        /// an error from the min/max or distinct-keys view.
        /// </summary>
        private JsonBundle CreateFilterSettings()
        {
            DataType dataType = this.DataColumnReference.DataType;
            JsonBundle settings = new JsonBundle();

            if (dataType.Equals(DataType.String) && this.DataTable.IsContinuousStreaming)
            {
                settings["Error"] =
                    FilterError.CreateStreamingNotSupportedJsonBundle(Properties.Resources.RangeFilter_StreamingStringsNotSupported);
                return settings;
            }

            bool isDateTime = dataType == DataType.Date || dataType == DataType.DateTime;
            settings["ShowDatePicker"] = isDateTime;
            if (isDateTime)
            {
                // Date and DateTime columns send their format string, which assumes their
                // formatter is a DateTimeFormatter.
                DateTimeFormatter formatter = ((DateTimeFormatter)this.DataColumnReference.Properties.Formatter);
                settings["DateFormatString"] = formatter.FormatString;
            }

            settings["HasEmptyValues"] = this.HasEmptyValues;
            settings["IncludeEmpty"] = this.IncludeEmpty;
            settings["ModifiedDataRange"] = this.ModifiedDataRange;
            settings["IsValidRange"] = this.ValueRangeToNumericRange(this.ValueDataRange).IsValidRange;

            settings["NormalizedRange"] = CreateRangeSettings(this.NormalizedRange);
            settings["FormattedRange"] = CreateRangeSettings(this.FormattedRange);

            // The error comes from the same view that UsesDistinctKeys selects for the rest of the
            // filter.
            ViewHandleError error = this.UsesDistinctKeys
                                           ? this.DataColumnValues.DistinctKeys2?.Error
                                           : this.DataColumnValues.MinAndMax2.Error;
            
            // A pending result marks the slider as awaiting a streaming update instead of
            // reporting an error.
            if (error is NoResultYetViewHandleError)
            {
                settings["IsAwaitingStreamingUpdate"] = true;
            }
            else if (error != null)
            {
                settings["Error"] = FilterError.CreateJsonBundle(error);
            }

            return settings;
        }

        /// <summary>
        /// Chooses the transform the same way as the Transformer property, and samples the combined
        /// data range. An invalid range gives an empty array, so every drag index falls outside it
        /// and leaves the range unchanged.
        /// </summary>
        private object[] CreateSampleValuesArray(int maxItems)
        {
            Transformer transformer;
            switch (this.VisualScale)
            {
                case VisualScale.Log10:
                    transformer = Log10Transformer.SingletonInstance;
                    break;
                case VisualScale.Linear:
                    transformer = IdentityTransformer.SingletonInstance;
                    break;
                default:
                    transformer = IdentityTransformer.SingletonInstance;
                    break;
            }

            Range normalizedRange = this.GetCurrentCombinedDataRange();
            if (normalizedRange.IsValidRange)
            {
                return this.SampleColumn(this.DataColumnReference, normalizedRange, transformer, maxItems).ToArray();
            }

            return new object[0];
        }

        /// <summary>
        /// Turns typed text into a value range. It can throw ArgumentOutOfRangeException for
        /// unknown string keys, and FormatException or ArgumentException from parsing.
        /// </summary>
        private ValueRange CreateValueRangeFromFormattedRange(string low, string high, bool keepHighIfWrapped)
        {
            DataColumnValues dataColumnValues = this.DataColumnValues;
            object newLow;
            object newHigh;
            var dataFormatter = dataColumnValues.Formatter;

            if (dataColumnValues.SupportsDistinctValues && dataColumnValues.DataType == DataType.String)
            {
                // String ends match against distinct keys: the low takes the first match and the
                // high the last, so both ends cover every matching key.
                newLow = dataColumnValues.DistinctKeys2.GetFirstMatch(low);
                if (newLow == null)
                {
                    throw new ArgumentOutOfRangeException(low);
                }

                newHigh = dataColumnValues.DistinctKeys2.GetLastMatch(high);
                if (newHigh == null)
                {
                    throw new ArgumentOutOfRangeException(high);
                }
            }
            else
            {
                // Parsed values that equal the formatted min or max are replaced by the exact min
                // or max. For example, a min of 3.14159 shown as "3.14" is restored when "3.14" is
                // typed, so it can snap to an endpoint later.
                newLow = dataFormatter.Parse(low);
                newHigh = dataFormatter.Parse(high);
                
                var minmax = dataColumnValues.MinAndMax2;
                if (minmax.Min != null && newLow.Equals(dataFormatter.Parse(dataFormatter.Format(minmax.Min))))
                {
                    newLow = minmax.Min;
                }
                if (minmax.Max != null && newHigh.Equals(dataFormatter.Parse(dataFormatter.Format(minmax.Max))))
                {
                    newHigh = minmax.Max;
                }
            }

            // Reversed ends are detected by key index for strings and by the column comparer
            // otherwise, before any end is replaced by a symbol.
            bool lowHighAgainstEachOther = false;
            if (dataColumnValues.SupportsDistinctValues && dataColumnValues.DataType == DataType.String)
            {
                if (dataColumnValues.DistinctKeys2.IndexOf(newLow) > dataColumnValues.DistinctKeys2.IndexOf(newHigh))
                {
                    lowHighAgainstEachOther = true;
                }
            }
            else if (dataColumnValues.Comparer.Compare(newLow, newHigh) > 0)
            {
                lowHighAgainstEachOther = true;
            }

            // An end whose text did not change keeps the current stored end, which may be an
            // endpoint symbol, instead of being replaced by a concrete value.
            if (newLow.Equals(dataFormatter.Parse(this.FormattedRange.Low)))
            {
                newLow = this.ValueRange.Low;
            }

            if (newHigh.Equals(dataFormatter.Parse(this.FormattedRange.High)))
            {
                newHigh = this.ValueRange.High;
            }

            // Reversed ends collapse onto one value: the high end when keepHighIfWrapped is set,
            // the low end otherwise.
            if (lowHighAgainstEachOther)
            {
                if (keepHighIfWrapped)
                {
                    newLow = newHigh;
                }
                else
                {
                    newHigh = newLow;
                }
            }

            // On a log scale, a low end that is zero or below is replaced by the Low endpoint
            // symbol.
            if (this.VisualScale == VisualScale.Log10)
            {
                Range range = this.ValueRangeToNumericRange(new ValueRange(newLow, newHigh));

                newLow = range.Low <= 0 ? ValueRange.Endpoint.Low : newLow;
                newHigh = range.High <= 0 ? ValueRange.Endpoint.Low : newHigh;
            }

            return new ValueRange(newLow, newHigh);
        }

        /// <summary>
        /// Endpoint symbols resolve to min/max first. When min/max comes from distinct values, the
        /// resolved key is mapped to its value before formatting, and an unresolved value is
        /// formatted as invalid.
        /// </summary>
        private string Format(object symbolicValue)
        {
            IDataFormatter formatter = this.DataColumnValues.Formatter;

            var columnValue = this.GetColumnValue(symbolicValue);
            if (columnValue != null)
            {
                if (this.DataColumnValues.IsMinAndMaxBasedOnDistinctValues)
                {
                    columnValue = this.DataColumnValues.GetValueForKey(columnValue);
                }
                
                return formatter.Format(columnValue);
            }

            return formatter.FormatInvalid(null);
        }

        /// <summary>
        /// Returns null for an endpoint value other than Low or High, and whatever min/max holds
        /// otherwise.
        /// </summary>
        private object GetColumnEndPointValue(ValueRange.Endpoint endPoint)
        {
            MinAndMax minMax = this.GetMinMax();
            switch (endPoint)
            {
                case ValueRange.Endpoint.Low:
                    return minMax.Min;
                case ValueRange.Endpoint.High:
                    return minMax.Max;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Concrete values pass through unchanged; only endpoint symbols are resolved.
        /// </summary>
        private object GetColumnValue(object symbolicValue)
        {
            if (symbolicValue is ValueRange.Endpoint)
            {
                return this.GetColumnEndPointValue((ValueRange.Endpoint)symbolicValue);
            }
            return symbolicValue;
        }

        /// <summary>
        /// Null or wrongly typed values are Invalid, and endpoint symbols count as inside. Strings
        /// are inside when the keys contain them or there are no keys. Other values are compared
        /// with min/max, and everything is inside when min/max is invalid.
        /// </summary>
        private ValueLocation GetValueLocation(object o)
        {
            DataColumnValues values = this.DataColumnValues;

            // ReSharper disable MergeSequentialChecks
            if (o == null)
            {
                return ValueLocation.Invalid;
            }
            else if (o is ValueRange.Endpoint)
            {
                return ValueLocation.InsideRange;
            }
            else if (values.DataType.RepresentationType != o.GetType())
            {
                return ValueLocation.Invalid;
            }
            else if (values.DataType == DataType.String)
            {
                // A string not among the keys falls through to Invalid.
                DistinctKeys keys = DataColumnValues.DistinctKeys2;
                if (keys?.Contains(o) ?? true)
                {
                    return ValueLocation.InsideRange;
                }
            }
            else
            {
                // Below the min gives BelowRange, above the max gives AboveRange, and anything
                // else gives InsideRange.
                var minmax = this.GetMinMax();
                if (!minmax.IsValid)
                {
                    return ValueLocation.InsideRange;
                }
                else if (values.Comparer.Compare(o, minmax.Min) < 0)
                {
                    return ValueLocation.BelowRange;
                }
                else if (values.Comparer.Compare(o, minmax.Max) > 0)
                {
                    return ValueLocation.AboveRange;
                }
                else if (values.Comparer.Compare(o, minmax.Max) <= 0)
                {
                    return ValueLocation.InsideRange;
                }
            }
            // ReSharper restore MergeSequentialChecks

            return ValueLocation.Invalid;
        }

        /// <summary>
        /// Reads the min/max view when that cross reference is set; otherwise it derives min/max
        /// from the distinct keys, or returns an all-null pair when there are none.
        /// </summary>
        private MinAndMax GetMinMax()
        {
            return this.filterDependsOnMinAndMax.Value != null
                       ? this.DataColumnValues.MinAndMax2
                       : this.DataColumnValues.DistinctKeys2?.FindMinAndMax() ?? new MinAndMax(null, null);
        }

        /// <summary>
        /// Creates the six runtime properties from the static computers and triggers. The
        /// remaining-rows range uses the NumericFilteredRange name. The relays raise ValueRange and
        /// ValueDataRange whenever the triggers of their computed values fire.
        /// </summary>
        private void InitRuntimeProperties(
            out RuntimeProperty<Selection> filteredRowsRtp,
            out RuntimeProperty<Range> numericRangeRtp,
            out RuntimeProperty<ImmutablePair<Range, NormTransformer>> numericDataRangeAndTransformer,
            out RuntimeProperty<ValueRange> filteredValueRangeRtp,
            out RuntimeProperty<ValueRange> computedValueRangeRtp,
            out RuntimeProperty<ValueRange> computedValueDataRangeRtp)
        {
            this.CreateRuntimeProperty(FilterBase.PropertyNames.FilteredRows, out filteredRowsRtp, FilteredRowsTrigger, FilteredRowsCompute);
            this.CreateRuntimeProperty(PropertyNames.NumericRange, out numericRangeRtp, NumericRangeTrigger, NumericRangeCompute);
            this.CreateRuntimeProperty(PropertyNames.NumericDataRange, out numericDataRangeAndTransformer, NumericDataRangeTrigger, NumericDataRangeCompute);
            this.CreateRuntimeProperty(PropertyNames.NumericFilteredRange, out filteredValueRangeRtp, NumericFilteredRangeTrigger, FilteredValueRangeCompute);
            this.CreateRuntimeProperty(PropertyNames.ComputedValueRange, out computedValueRangeRtp, ComputedValueRangeTrigger, ComputedValueRangeCompute);
            this.CreateRuntimeProperty(PropertyNames.ComputedValueDataRange, out computedValueDataRangeRtp, ComputedValueDataRangeTrigger, ComputedValueDataRangeCompute);
            this.CreateEventRelay(PropertyNames.ValueRange, ComputedValueRangeTrigger);
            this.CreateEventRelay(PropertyNames.ValueDataRange, ComputedValueDataRangeTrigger);
        }

        /// <summary>
        /// Raises the low end to at least the min and lowers the high end to at most the max
        /// through the symbolic bounds; with an invalid min/max the range is returned unchanged.
        /// </summary>
        private ValueRange LimitToColumnRange(ValueRange range)
        {
            MinAndMax minMax = this.GetMinMax();
            object low = minMax.IsValid ? this.SymbolicLeastUpperBound(range.Low, minMax.Min) : range.Low;
            object high = minMax.IsValid ? this.SymbolicGreatestLowerBound(range.High, minMax.Max) : range.High;
            return new ValueRange(low, high);
        }

        /// <summary>
        /// First keeps each end from crossing the opposite data limit, then clamps it to its own
        /// limit. For example, with data (20, 80) inside a column of 0..100, the value range (90,
        /// 95) becomes (80, 95) and then (80, 80).
        /// </summary>
        private ValueRange LimitToDataRange(ValueRange range)
        {
            object highDataLimit = this.ValueDataRange.High;
            object lowDataLimit = this.ValueDataRange.Low;
            // Ends that are Invalid are not pulled toward the opposite limit; the second step
            // still replaces them with the data limit.
            object valueLow = this.GetValueLocation(range.Low) != ValueLocation.Invalid
                                  ? this.SymbolicGreatestLowerBound(range.Low, highDataLimit)
                                  : range.Low;
            object valueHigh = this.GetValueLocation(range.High) != ValueLocation.Invalid
                                   ? this.SymbolicLeastUpperBound(range.High, lowDataLimit)
                                   : range.High;

            object low = this.SymbolicLeastUpperBound(valueLow, lowDataLimit);
            object high = this.SymbolicGreatestLowerBound(valueHigh, highDataLimit);
            return new ValueRange(low, high);
        }

        /// <summary>
        /// Compares with the column comparer; when the values are equal, the first argument is
        /// returned.
        /// </summary>
        private object Max(object o1, object o2)
        {
            if (this.DataColumnValues.Comparer.Compare(o1, o2) < 0)
            {
                return o2;
            }

            return o1;
        }

        /// <summary>
        /// Compares with the column comparer; when the values are equal, the first argument is
        /// returned.
        /// </summary>
        private object Min(object o1, object o2)
        {
            if (this.DataColumnValues.Comparer.Compare(o1, o2) > 0)
            {
                return o2;
            }

            return o1;
        }

        /// <summary>
        /// A string becomes its distinct-key index. Any other value goes through numeric
        /// conversion. A failure sets isInValid and returns 0, which callers must not use.
        /// </summary>
        private double SafeColumnValueToColumnNumericValue(object value, out bool isInValid)
        {
            isInValid = false;
            double tmpValue = 0;
            DataColumnValues values = this.DataColumnValues;
            if (values.DataType == DataType.String)
            {
                var index = values.DistinctKeys2.IndexOf(value);
                if (index >= 0)
                {
                    tmpValue = index;
                }
                else
                {
                    isInValid = true;
                }
            }
            else
            {
                isInValid = !DataType.TryConvertToNumeric(value, out tmpValue);
            }

            return tmpValue;
        }

        /// <summary>
        /// Returns the default Range without a normalizer or on an infinite result. Otherwise it
        /// clamps each end into 0..1; for example, a normalized -0.2 becomes 0.
        /// </summary>
        private Range SafeNormalize(double low, double high)
        {
            if (this.Normalizer == null)
            {
                return default(Range);
            }

            double newLow = this.Normalizer.Transform(low);
            double newHigh = this.Normalizer.Transform(high);

            if (double.IsInfinity(newLow) || double.IsInfinity(newHigh))
            {
                return default(Range);
            }

            newLow = Math.Max(0, newLow);
            newLow = Math.Min(1, newLow);
            newHigh = Math.Max(0, newHigh);
            newHigh = Math.Min(1, newHigh);
            return new Range(newLow, newHigh);
        }

        /// <summary>
        /// Replaces only the requested ends that equal min or max. Equals compares boxed values, so
        /// the types must match for the replacement.
        /// </summary>
        private ValueRange SnapToSymbolic(ValueRange range, bool snapLow, bool snapHigh)
        {
            object newLow = range.Low;
            object newHigh = range.High;

            MinAndMax minMax = this.GetMinMax();

            if (snapLow && range.Low.Equals(minMax.Min))
            {
                newLow = ValueRange.Endpoint.Low;
            }

            if (snapHigh && range.High.Equals(minMax.Max))
            {
                newHigh = ValueRange.Endpoint.High;
            }

            return new ValueRange(newLow, newHigh);
        }

        /// <summary>
        /// Moves a key index by step. When GetKey gives null for the new index, the end and index
        /// stay where they were, so stepping stops at the first and last keys.
        /// </summary>
        private void StepDistinctValue(object value, int step, out int newIndex, out object newValue)
        {
            DataColumnValues dataColumnValues = this.DataColumnValues;
            object columnValue = this.GetColumnValue(value);
            int index = dataColumnValues.DistinctKeys2.IndexOf(columnValue);
            newIndex = index + step;
            newValue = dataColumnValues.DistinctKeys2.GetKey(newIndex);
            if (newValue == null)
            {
                newIndex = index;
                newValue = columnValue;
            }
        }

        /// <summary>
        /// External distinct keys step by one key, other external columns step by 1% of the data
        /// span, and in-memory columns step to the next or previous distinct value. In every case,
        /// crossed ends collapse onto the end that moved last in the step direction.
        /// </summary>
        private void StepValueRange(bool stepLow, bool stepHigh, bool stepUp)
        {
            if (this.DataColumnValues.IsExternal)
            {
                if (this.UsesDistinctKeys)
                {
                    //Special check for external distinct key
                    int step = stepUp ? 1 : -1;
                    // The variable named newHigh receives the new low end, and newLow receives the
                    // new high end, as the final ValueRange(newHigh, newLow) shows.
                    object currentColumnLow = this.ValueRange.Low;
                    object newHigh = currentColumnLow;
                    // An end that is not stepped keeps the extreme index, 0 or Count-1, so the
                    // crossing check compares against the first or last key.
                    int newLowIndex = 0;
                    if (stepLow)
                    {
                        this.StepDistinctValue(currentColumnLow, step, out newLowIndex, out newHigh);
                    }

                    object currentColumnHigh = this.ValueRange.High;
                    object newLow = currentColumnHigh;
                    int newHighIndex = this.DataColumnValues.DistinctKeys2.Count - 1;
                    if (stepHigh)
                    {
                        this.StepDistinctValue(currentColumnHigh, step, out newHighIndex, out newLow);
                    }

                    if (newLowIndex > newHighIndex)
                    {
                        if (stepUp)
                        {
                            newHigh = newLow;
                        }
                        else
                        {
                            newLow = newHigh;
                        }
                    }

                    this.ValueRange = new ValueRange(newHigh, newLow);
                }
                else
                {
                    Range columnRange = this.NumericRange;
                    Range columnDataRange = this.ValueRangeToNumericRange(this.ValueDataRange);

                    // For example, a data span of 250 gives 2.5, and on discrete data Math.Round
                    // uses banker's rounding, so the step is 2; it is never less than 1.
                    double step = columnDataRange.Span / 100;
                    if (this.HasDiscreteData)
                    {
                        step = Math.Round(Math.Max(1, step));
                    }

                    double scaledStep = step * (stepUp ? +1 : -1);
                    double currentLow = columnRange.Low;
                    double newLow = currentLow;
                    if (stepLow)
                    {
                        // The stepped ends are clamped to the numeric data range.
                        newLow = Math.Max(currentLow + scaledStep, columnDataRange.Low);
                    }

                    double currentHigh = columnRange.High;
                    double newHigh = currentHigh;
                    if (stepHigh)
                    {
                        newHigh = Math.Min(currentHigh + scaledStep, columnDataRange.High);
                    }

                    if (stepLow && stepHigh)
                    {
                        // A body step stops when either end has reached its limit, so the range
                        // keeps its width instead of shrinking.
                        if (FloatingPoint.AlmostEqual(newLow, currentLow) || FloatingPoint.AlmostEqual(newHigh, currentHigh))
                        {
                            return; // No range
                        }
                    }

                    if (newLow > newHigh)
                    {
                        if (stepUp)
                        {
                            newLow = newHigh;
                        }
                        else
                        {
                            newHigh = newLow;
                        }
                    }

                    // The numeric result is converted back with clamping and snapping. When only
                    // one end moved, the other keeps its raw stored value, so an endpoint symbol
                    // on that end is kept.
                    ValueRange newValueRange = this.NumericRangeToValueRange(new Range(newLow, newHigh));
                    ValueRange oldValueRange = this.valueRange.Value;
                    if (stepLow && !stepHigh)
                    {
                        newValueRange = new ValueRange(newValueRange.Low, oldValueRange.High);
                    }
                    else if (!stepLow && stepHigh)
                    {
                        newValueRange = new ValueRange(oldValueRange.Low, newValueRange.High);
                    }

                    this.ValueRange = newValueRange;
                }
            }
            else
            {
                DataColumnValues dataColumnValues = this.DataColumnValues;
                IComparer comparer = dataColumnValues.Comparer;
                // Endpoint symbols resolve to concrete min/max values, so stepping from them uses
                // the actual data.
                object currentLow = this.GetColumnValue(this.ValueRange.Low);
                object currentHigh = this.GetColumnValue(this.ValueRange.High);

                object newLow = currentLow;
                if (stepLow)
                {
                    // ExcludeExactMatch makes each step reach the next or previous distinct value,
                    // not the current one.
                    newLow = stepUp
                                 ? dataColumnValues.DistinctKeys2.FindNextValue(
                                     currentLow, CxxDataColumn.SearchMode.ExcludeExactMatch)
                                 : dataColumnValues.DistinctKeys2.FindPreviousValue(
                                     currentLow, CxxDataColumn.SearchMode.ExcludeExactMatch);
                }

                object newHigh = currentHigh;
                if (stepHigh)
                {
                    newHigh = stepUp
                                  ? dataColumnValues.DistinctKeys2.FindNextValue(
                                      currentHigh, CxxDataColumn.SearchMode.ExcludeExactMatch)
                                  : dataColumnValues.DistinctKeys2.FindPreviousValue(
                                      currentHigh, CxxDataColumn.SearchMode.ExcludeExactMatch);
                }

                if (stepLow && stepHigh)
                {
                    // A body step stops if either end cannot move further.
                    if (comparer.Compare(newLow, currentLow) == 0 || comparer.Compare(newHigh, currentHigh) == 0)
                    {
                        return;
                    }
                }

                if (comparer.Compare(newLow, newHigh) > 0)
                {
                    if (stepUp)
                    {
                        newLow = newHigh;
                    }
                    else
                    {
                        newHigh = newLow;
                    }
                }

                this.ValueRange = new ValueRange(newLow, newHigh);
            }
        }

        /// <summary>
        /// Returns the lower of two values, where either can be an endpoint symbol. Invalid values
        /// give way to the valid one, or Endpoint.High when both are invalid. Endpoint.High loses
        /// unless the other value lies above the range. A Low symbol wins unless a value lies below
        /// the range. For example, (Endpoint.High, 50) with 50 inside the range gives 50.
        /// </summary>
        private object SymbolicGreatestLowerBound(object o1, object o2)
        {
            // evaluate INVALID when lacking of info
            ValueLocation l1 = this.GetValueLocation(o1);
            ValueLocation l2 = this.GetValueLocation(o2);

            if (l1 == ValueLocation.Invalid)
            {
                if (l2 != ValueLocation.Invalid)
                {
                    return o2;
                }

                return ValueRange.Endpoint.High;
            }
            if (l2 == ValueLocation.Invalid)
            {
                return o1;
            }

            // evaluate o1, o2 against Endpoint.HIGH
            if (o2.Equals(ValueRange.Endpoint.High))
            {
                return o1;
            }
            if (o1.Equals(ValueRange.Endpoint.High))
            {
                if (l2 == ValueLocation.AboveRange)
                {
                    return o1;
                }

                return o2;
            }

            // evaluate o1, o2 against Endpoint.LOW
            if (o1.Equals(ValueRange.Endpoint.Low) || o2.Equals(ValueRange.Endpoint.Low))
            {
                if (l1 == ValueLocation.BelowRange)
                {
                    return o1;
                }
                if (l2 == ValueLocation.BelowRange)
                {
                    return o2;
                }

                return ValueRange.Endpoint.Low;
            }

            // evaluate with min/max of o1, o2
            return this.Min(o1, o2);
        }

        /// <summary>
        /// Returns the higher of two values, mirroring the greatest lower bound. Invalid values
        /// give way to the valid one, or Endpoint.Low when both are invalid. Endpoint.Low loses
        /// unless the other value lies below the range. A High symbol wins unless a value lies
        /// above the range. For example, (Endpoint.Low, 5) with 5 inside gives 5.
        /// </summary>
        private object SymbolicLeastUpperBound(object o1, object o2)
        {
            // evaluate INVALID when lacking of info
            ValueLocation l1 = this.GetValueLocation(o1);
            ValueLocation l2 = this.GetValueLocation(o2);

            if (l1 == ValueLocation.Invalid)
            {
                if (l2 != ValueLocation.Invalid)
                {
                    return o2;
                }

                return ValueRange.Endpoint.Low;
            }
            if (l2 == ValueLocation.Invalid)
            {
                return o1;
            }

            // evaluate o1, o2 against Endpoint.LOW
            if (o2.Equals(ValueRange.Endpoint.Low))
            {
                return o1;
            }
            if (o1.Equals(ValueRange.Endpoint.Low))
            {
                if (l2 == ValueLocation.BelowRange)
                {
                    return o1;
                }

                return o2;
            }

            // evaluate o1, o2 against Endpoint.HIGH
            if (o1.Equals(ValueRange.Endpoint.High) || o2.Equals(ValueRange.Endpoint.High))
            {
                if (l1 == ValueLocation.AboveRange)
                {
                    return o1;
                }

                if (l2 == ValueLocation.AboveRange)
                {
                    return o2;
                }

                return ValueRange.Endpoint.High;
            }

            // evaluate with min/max of o1, o2
            return this.Max(o1, o2);
        }

        /// <summary>
        /// Location of a value.
        /// </summary>
        private enum ValueLocation
        {
            /// <summary>
            /// This value is below the range.
            /// </summary>
            BelowRange,

            /// <summary>
            /// This value is inside the range.
            /// </summary>
            InsideRange,

            /// <summary>
            /// This value is above the range.
            /// </summary>
            AboveRange,

            /// <summary>
            /// Invalid input value.
            /// </summary>
            Invalid
        }
    }
}
