using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    /// <summary>
    /// Keeps a column distribution including a column permutation
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ColumnPermutation
    {
        private readonly List<DataColumn>[] categoricalPermutation;
        private readonly List<DataColumn>[] measurePermutation;

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="categoricalPermutation">Determines for each axis which categorical columns to use on it</param>
        /// <param name="measurePermutation">Determines for each axis which the numerical columns to use on it</param>
        public ColumnPermutation(List<DataColumn>[] categoricalPermutation, List<DataColumn>[] measurePermutation)
        {
            // The arrays are kept by reference, not copied, so changes a caller makes to them
            // later show up here and in Equals and GetHashCode.
            this.categoricalPermutation = categoricalPermutation;
            this.measurePermutation = measurePermutation;            
        }

        /// <summary>
        /// Gets the categorical permutation.
        /// </summary>
        public List<DataColumn>[] CategoricalPermutation
        {
            get { return categoricalPermutation; }
        }

        /// <summary>
        /// Gets the measure permutation.
        /// </summary>
        public List<DataColumn>[] MeasurePermutation
        {
            get { return measurePermutation; }
        }

        /// <summary>
        /// Determines if object is equal to the other.
        /// </summary>
        /// <param name="obj">Object to be compared to</param>
        /// <returns>True if equal, false if not</returns>
        public override bool Equals(object obj)
        {
            // Two permutations are equal only when every axis holds the very same column instances
            // in the same order; columns that merely look alike do not match.
            var other = obj as ColumnPermutation;
            if (other == null)
            {
                return false;
            }

            // The axis counts are checked first so the loops below never index past the end of the
            // other instance's arrays.
            if (categoricalPermutation.Length != other.categoricalPermutation.Length)
            {
                return false;
            }

            if (measurePermutation.Length != other.measurePermutation.Length)
            {
                return false;
            }

            for (int axis = 0; axis < categoricalPermutation.Length; axis++)
            {
                List<DataColumn> column = categoricalPermutation[axis];
                List<DataColumn> otherColumns = other.categoricalPermutation[axis];

                if (column.Count != otherColumns.Count)
                {
                    return false;
                }
                for (int i = 0; i < column.Count; ++i)
                {
                    if (!ReferenceEquals(column[i], otherColumns[i]))
                    {
                        return false;
                    }
                }
            }

            for (int axis = 0; axis < measurePermutation.Length; axis++)
            {
                List<DataColumn> column = measurePermutation[axis];
                List<DataColumn> otherColumns = other.measurePermutation[axis];

                if (column.Count != otherColumns.Count)
                {
                    return false;
                }
                for (int i = 0; i < column.Count; ++i)
                {
                    if (!ReferenceEquals(column[i], otherColumns[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the hash code of this object.
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            int result = 0;
            for (int axis = 0; axis < categoricalPermutation.Length; axis++)
            {
                List<DataColumn> column = categoricalPermutation[axis];
                for (int i = 0; i < column.Count; ++i)
                {
                    // Order matters: the same columns on swapped axes or in another order give a
                    // different hash, matching Equals, which compares position by position.
                    result = 23 * result + 137 * column[i].GetHashCode();
                }
            }
            for (int axis = 0; axis < measurePermutation.Length; axis++)
            {
                List<DataColumn> column = measurePermutation[axis];
                for (int i = 0; i < column.Count; ++i)
                {
                    result = 23 * result + 137 * column[i].GetHashCode();
                }
            }
            return result;
        }
    }
}
