/*
 * Supplies evenly spaced decimal values from Min to Max in steps of Interval, offered as formatted
 * name-value choices for the data property of the enclosing PropertyControl. Min, Max, Interval
 * and ShowLabels are persisted undoable properties. The Values list is a runtime property that is
 * not serialized; it is recomputed whenever Min, Max or Interval changes, and an invalid range
 * yields an empty list. Each value is converted from a currency-formatted decimal into the data
 * property's type when listed or selected. Listing and selecting therefore need a PropertyControl
 * ancestor that has a data property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
    /// <summary>
    /// Provides a range of evenly spaced numerical values.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6)]
    internal sealed class NumericalRangeValueProvider : ValueProvider
    {
        /// <summary>
        /// Caps the number of steps that IsValidRange allows, so the list holds at most 1001
        /// entries. For example, 0 to 1000 in steps of 1 yields 0 through 999 from the loop, plus
        /// 1000 appended.
        /// </summary>
        public const int ValuesLimit = 1000;

        /// <summary>
        /// Names for the four persisted settings and for the computed Values runtime property, used
        /// only inside this provider.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Interval = CreatePropertyName("Interval");
            public static readonly PropertyName Max = CreatePropertyName("Max");
            public static readonly PropertyName Min = CreatePropertyName("Min");
            public static readonly PropertyName ShowLabels = CreatePropertyName("ShowLabels");
            public static readonly PropertyName Values = CreatePropertyName("Values");
        }

        // Properties
        private readonly UndoableProperty<decimal> interval = null;
        private readonly UndoableProperty<decimal> max = null;
        private readonly UndoableProperty<decimal> min = null;
        private readonly UndoableProperty<bool> showLabels = null;

        // Runtime properties
        private readonly RuntimeProperty<ImmutableList<decimal>> values = null;

        /// <summary>
        /// Static delegates shared by all instances. The computer builds the list for a given node,
        /// and the declarer names the properties whose change invalidates that list.
        /// </summary>
        static readonly StatelessPropertyComputer<ImmutableList<decimal>> ValuesListCompute = new StatelessPropertyComputer<ImmutableList<decimal>>(ComputeValuesList);
        static readonly StatelessDependencyDeclarer ValuesListTrigger = GetValuesListTrigger;

        /// <summary>
        /// /// Initializes a new instance of the <see cref="NumericalRangeValueProvider"/> class.
        /// </summary>
        public NumericalRangeValueProvider()
        {
            // The defaults Min 1, Max 10 and Interval 1 give the ten values 1 through 10.
            CreateProperty(PrivatePropertyNames.Min, out this.min, 1M);
            CreateProperty(PrivatePropertyNames.Max, out this.max, 10M);
            CreateProperty(PrivatePropertyNames.Interval, out this.interval, 1M);
            CreateProperty(PrivatePropertyNames.ShowLabels, out this.showLabels, true);
            // Values is not serialized, so both constructors rebuild it as a runtime property
            // after the persisted properties exist.
            InitRuntimeProperties(out this.values);
        }

        /// <summary>
        /// /// Initializes a new instance of the <see cref="NumericalRangeValueProvider"/> class.
        /// </summary>
        public NumericalRangeValueProvider(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.Min, out this.min);
            DeserializeProperty(info, context, PrivatePropertyNames.Max, out this.max);
            DeserializeProperty(info, context, PrivatePropertyNames.Interval, out this.interval);
            DeserializeProperty(info, context, PrivatePropertyNames.ShowLabels, out this.showLabels);
            InitRuntimeProperties(out this.values);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, this.min);
            SerializeProperty(info, context, this.max);
            SerializeProperty(info, context, this.interval);
            SerializeProperty(info, context, this.showLabels);
        }

        protected override Trigger GetTriggerCore()
        {
            // Listeners are notified through the Values runtime property, which itself changes
            // whenever Min, Max or Interval changes.
            return Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.Values);
        }

        /// <summary>
        /// Steps up from Min while the value is below Max, then appends Max, so the list ends at
        /// Max even when the span is not a multiple of Interval. For example, Min 1, Max 10 and
        /// Interval 4 give 1, 5, 9, 10.
        /// </summary>
        private static ImmutableList<decimal> ComputeValuesList(DocumentNode node)
        {
            NumericalRangeValueProvider numericalRangeValueProvider = (NumericalRangeValueProvider)node;
            ImmutableListBuilder<decimal> valuesListBuilder = new ImmutableListBuilder<decimal>();
            if (IsValidRange(numericalRangeValueProvider.Min, numericalRangeValueProvider.Max, numericalRangeValueProvider.Interval))
            {
                for (decimal i = numericalRangeValueProvider.Min; i < numericalRangeValueProvider.Max; i += numericalRangeValueProvider.Interval)
                {
                    valuesListBuilder.Add(i);
                }

                valuesListBuilder.Add(numericalRangeValueProvider.Max);
            }
            return valuesListBuilder.Build();
        }

        private static Trigger GetValuesListTrigger(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(
                node,
                PrivatePropertyNames.Min,
                PrivatePropertyNames.Max,
                PrivatePropertyNames.Interval);
        }

        /// <summary>
        /// Reads the decimal at the given index as Currency through its invariant formatter and
        /// converts it into the data property's type using that type's invariant formatter. The
        /// index must lie within ValuesList.
        /// </summary>
        private object ConvertValueAtIndex(int index)
        {
            return this.DataProperty.DataType.Converter.ConvertValue(this.ValuesList[index], DataType.Currency.InvariantFormatter, this.DataProperty.DataType.InvariantFormatter);
        }

        /// <summary>
        /// Gets the DataProperty.
        /// </summary>
        public DataProperty DataProperty
        {
            get
            {
                // Uses the nearest PropertyControl ancestor. Returns null when that control has no
                // managed data property.
                ManagedDataProperty columnNameProvider = Context.GetAncestor<PropertyControl>().DataProperty;
                return columnNameProvider != null ? columnNameProvider.Metadata : null;
            }
        }

        /// <summary>
        /// Gets or sets the Interval.
        /// </summary>
        public decimal Interval
        {
            get { return this.interval.Value; }
            set { this.interval.Value = value; }
        }

        public override bool IsRange
        {
            get
            {
                // Reports a range exactly when labels are shown; ShowLabels is the only input.
                return this.ShowLabels;
            }
        }

        /// <summary>
        /// Gets or sets the Max.
        /// </summary>
        public decimal Max
        {
            get { return this.max.Value; }
            set { this.max.Value = value; }
        }

        /// <summary>
        /// Gets or sets the Min.
        /// </summary>
        public decimal Min
        {
            get { return this.min.Value; }
            set { this.min.Value = value; }
        }

        /// <summary>
        /// Gets or sets the ShowLabels.
        /// </summary>
        public bool ShowLabels
        {
            get { return this.showLabels.Value; }
            set { this.showLabels.Value = value; }
        }

        /// <summary>
        /// Yields one pair per value lazily, with the formatted text as the display name and the
        /// converted value itself. The formatter is read when enumeration starts, and ValuesList is
        /// re-read on each step.
        /// </summary>
        public override IEnumerable<NameValuePair> Values
        {
            get
            {
                IDataFormatter formatter = this.DataProperty.DataType.Formatter;

                for (int i = 0; i < this.ValuesList.Count; i++)
                {
                    object value = this.ConvertValueAtIndex(i);
                    yield return new NameValuePair(formatter.Format(value), value);
                }
            }
        }

        private IList<decimal> ValuesList
        {
            get
            {
                return this.values.Value;
            }
        }

        /// <summary>
        /// Checks in order that min does not exceed max and that interval does not exceed the span,
        /// which also rejects min equal to max for any positive interval. It then requires a
        /// positive interval and a span divided by interval of at most ValuesLimit. For example, 0
        /// to 5 in steps of 0.001 gives 5000 steps and fails, while 0 to 10 in steps of 1 gives 10
        /// and passes.
        /// </summary>
        public static bool IsValidRange(decimal min, decimal max, decimal interval)
        {
            if (min > max)
            {
                return false;
            }

            if (interval > max - min)
            {
                return false;
            }

            if (interval <= 0.0M || (max - min) / interval > ValuesLimit)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts only the first index and then leaves the loop, so the result holds at most one
        /// value; an empty sequence gives an empty list.
        /// </summary>
        public override List<object> GetSelectedValues(IEnumerable<int> selectedIndices)
        {
            List<object> selectedValues = new List<object>();
            foreach (int index in selectedIndices)
            {
                selectedValues.Add(this.ConvertValueAtIndex(index));
                break; // now you can only get a single value.
            }
            return selectedValues;
        }

        public override bool SupportsDataType(DataType dataType)
        {
            // Any numeric data type is accepted.
            return dataType.IsNumeric;
        }

        private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<decimal>> valuesRtp)
        {
            // Registers Values so that ComputeValuesList fills it and the Min, Max and Interval
            // trigger invalidates it.
            CreateRuntimeProperty(PrivatePropertyNames.Values, out valuesRtp, ValuesListTrigger, ValuesListCompute);
        }
    }
}
