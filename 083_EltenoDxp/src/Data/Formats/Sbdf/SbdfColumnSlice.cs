namespace Elteno.Dxp.Data.Formats.Sbdf
{
    /// <summary>
    /// The values of one column in one slice, with the flags of the values that are invalid and
    /// of those that were replaced. Built by <see cref="SbdfColumnSliceBuilder"/>.
    /// </summary>
    public sealed class SbdfColumnSlice
    {
        internal SbdfColumnSlice(SbdfValueArray values, SbdfValueArray invalidValues, SbdfValueArray replacedValues)
        {
            Values = values;
            InvalidValues = invalidValues;
            ReplacedValues = replacedValues;
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        public SbdfValueArray Values { get; }

        /// <summary>
        /// Gets the flags of the invalid values, or null when every value is valid.
        /// </summary>
        public SbdfValueArray InvalidValues { get; }

        /// <summary>
        /// Gets the flags of the replaced values, or null when no value was replaced.
        /// </summary>
        public SbdfValueArray ReplacedValues { get; }

        /// <summary>
        /// Gets the number of values (rows) in the slice.
        /// </summary>
        public int RowCount => Values.Count;
    }
}
