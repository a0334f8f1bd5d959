using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks.Tasks.Implementation
{
    /// <summary>
    /// Wrapper class that defines the source of the transformation. All public properties must be sortable.
    /// </summary>
    [EltenoInternal]
    public sealed class DataSourceTransformationSource : IComparable<DataSourceTransformationSource>
    {
        /// <summary>
        /// Default constructor, sets up an empty source.
        /// </summary>
        public DataSourceTransformationSource()
        {
        }

        /// <summary>
        /// Constructor, initializes the path.
        /// </summary>
        /// <param name="path"> path to the data source. </param>
        internal DataSourceTransformationSource(string? path)
        {
            Path = path;
        }

        /// <summary>
        /// Gets or sets the path of the source data source. This is used to identify the data source.
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// Used for sorting.
        /// </summary>
        /// <param name="other">Other factor to compare to. </param>
        /// <returns>-1, 0, 1 for less than, equal, greater than. </returns>
        public int CompareTo(DataSourceTransformationSource? other)
        {
            // A non-null instance sorts after null, so null comes first in ascending order.
            if (other == null)
            {
                return 1;
            }

            // Ordinal, case-insensitive comparison: "C:\Data" and "c:\data" count as the same data
            // source.
            return string.Compare(Path, other.Path, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Used for sorting.
        /// </summary>
        /// <param name="obj">Other factor to compare to. </param>
        /// <returns>True or False</returns>
        public override bool Equals(object? obj)
        {
            var dataSourceTransformationSource = obj as DataSourceTransformationSource;
            if (dataSourceTransformationSource == null)
            {
                return false;
            }

            // Equality uses the same case-insensitive rule as CompareTo, so that equal means
            // CompareTo returns 0.
            return string.Equals(Path, dataSourceTransformationSource.Path, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator ==(DataSourceTransformationSource? left, DataSourceTransformationSource? right)
        {
            // Two nulls are equal; a null and a non-null value are never equal.
            if (left is null || right is null)
            {
                // Because of this null handling, "<" treats null as smaller than any instance, and
                // ">" never holds when the left side is null.
                return left is null && right is null;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator !=(DataSourceTransformationSource? left, DataSourceTransformationSource? right) => !(left == right);

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator <(DataSourceTransformationSource? left, DataSourceTransformationSource? right) => !(left == right) && (null == left || (left.CompareTo(right) < 0));

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator >(DataSourceTransformationSource? left, DataSourceTransformationSource? right) => !(left == right) && (null != left && (left.CompareTo(right) > 0));

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator <=(DataSourceTransformationSource? left, DataSourceTransformationSource? right) => left < right || left == right;

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator >=(DataSourceTransformationSource? left, DataSourceTransformationSource? right) => left > right || left == right;

        /// <summary>
        /// Returns the hash code of the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Hash the path as Equals compares it, ignoring case, so that equal sources share a hash code.
            return Path == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Path);
        }

        /// <summary>
        /// Assign the values.
        /// </summary>
        internal void Assign(DataSourceTransformationSource rhs)
        {
            // Only Path is copied, since Path is the only state this type holds.
            Path = rhs.Path;
        }
    }
}
