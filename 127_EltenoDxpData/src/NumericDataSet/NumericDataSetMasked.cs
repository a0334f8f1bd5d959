namespace Elteno.Dxp.Data.NumericDataSet
{
    using System.Collections.Generic;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// Represents a wrapper for a <see cref="NumericDataSet"/> that provides a row mask.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class NumericDataSetMasked
    {
        /// <summary>
        /// Every GetRows call enumerates the source again, which re-runs its queries.
        /// </summary>
        private readonly NumericDataSet sourceMatrix;
        /// <summary>
        /// Null until GetRows has been enumerated to the end; it is only assigned after the last
        /// row.
        /// </summary>
        private IndexSet mask;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericDataSetMasked"/> class.
        /// </summary>
        /// <param name="sourceMatrix">The source matrix.</param>
        public NumericDataSetMasked(NumericDataSet sourceMatrix)
        {
            this.sourceMatrix = sourceMatrix;
        }

        /// <summary>
        /// Gets the number of columns in this data matrix.
        /// </summary>
        /// <value>The number of columns in this data matrix.</value>
        public int ColumnCount
        {
            get { return sourceMatrix.ColumnCount; }
        }

        /// <summary>
        /// Gets the mask that corresponds to the valid rows in this <see cref="NumericDataSetMasked"/>.
        /// </summary>
        /// <value>The mask.</value>
        public IndexSet Mask
        {
            get { return mask; }
        }

        /// <summary>
        /// Gets the rows in this data matrix.
        /// </summary>
        /// <returns>The rows.</returns>
        public IEnumerable<double[]> GetRows()
        {
            // Counts all source rows, including those left out, so the mask is indexed by source
            // row.
            int rowCount = 0;
            bool hasInvalid = false;
            foreach (double?[] rowValues in sourceMatrix.GetValues())
            {
                bool valid = true;
                double[] values = new double[rowValues.Length];
                int i = 0;
                foreach (double? v in rowValues)
                {
                    if (v == null)
                    {
                        valid = false;
                        // Any null makes the whole row invalid and it is not yielded.
                        break;
                    }

                    values[i] = (double)v;
                    i++;
                }

                if (valid)
                    yield return values;
                else
                    hasInvalid = true;

                rowCount++;
            }

            // Starts with every row set and then removes the invalid ones.
            mask = new IndexSet(rowCount, true);
            if (hasInvalid)
            {
                int i = 0;
                // Enumerates the source a second time to find invalid rows; this relies on both
                // passes yielding the same rows in the same order.
                foreach (double?[] rowValues in sourceMatrix.GetValues())
                {
                    bool valid = true;
                    foreach (double? v in rowValues)
                        if (v == null)
                        {
                            valid = false;
                            break;
                        }
                    
                    if (!valid)
                        mask.RemoveIndex(i);

                    i++;
                }
            }
        }
    }
}
