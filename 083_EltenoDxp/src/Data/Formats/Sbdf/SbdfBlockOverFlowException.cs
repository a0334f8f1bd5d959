namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using System;

    /// <summary>
    /// Thrown when the values of a column slice take more bytes than a block may hold; carries how
    /// many values fit, so that the writer can retry with smaller slices.
    /// </summary>
    [Serializable]
    public class SbdfBlockOverFlowException : Exception
    {
        /// <summary>
        /// Creates the exception for a block of which the first <paramref name="countThatFit"/> values fit.
        /// </summary>
        public SbdfBlockOverFlowException(int countThatFit)
            : base(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The values of a column slice do not fit in one block; {0} values fit.", countThatFit))
        {
            CountThatFit = countThatFit;
        }

        /// <summary>
        /// Gets the number of values that fit in the block.
        /// </summary>
        public int CountThatFit { get; }
    }
}
