namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using Elteno.Dxp.Data.Formats.Stdf;
    using Elteno.Dxp.Data.Formats.Stdf.Private;

    /// <summary>
    /// Builds a <see cref="SbdfColumnSlice"/> from its values and, optionally, the flags of the
    /// invalid and of the replaced values.
    /// </summary>
    public sealed class SbdfColumnSliceBuilder
    {
        private readonly SbdfValueArray values;

        /// <summary>
        /// Starts a column slice holding <paramref name="values"/>.
        /// </summary>
        public SbdfColumnSliceBuilder(SbdfValueArray values)
        {
            Robustness.ValidateNotNull("values", values);
            this.values = values;
        }

        /// <summary>
        /// Gets or sets the bool flags of the invalid values; null when every value is valid.
        /// </summary>
        public SbdfValueArray InvalidValues { get; set; }

        /// <summary>
        /// Gets or sets the bool flags of the replaced values; null when no value was replaced.
        /// </summary>
        public SbdfValueArray ReplacedValues { get; set; }

        /// <summary>
        /// Builds the column slice; the flag arrays must be bool arrays as long as the values.
        /// </summary>
        public SbdfColumnSlice Build()
        {
            ValidateFlags("InvalidValues", InvalidValues);
            ValidateFlags("ReplacedValues", ReplacedValues);
            return new SbdfColumnSlice(this.values, InvalidValues, ReplacedValues);
        }

        private void ValidateFlags(string name, SbdfValueArray flags)
        {
            if (flags == null)
            {
                return;
            }

            if (!flags.ValueType.Equals(StdfValueType.Bool) || flags.Count != this.values.Count)
            {
                throw Robustness.ArgumentException("{0} must hold one bool value for each of the {1} values.", name, this.values.Count);
            }
        }
    }
}
