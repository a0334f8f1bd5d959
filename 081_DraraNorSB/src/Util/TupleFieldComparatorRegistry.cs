using System.Collections.Generic;

namespace DraraNor.SB.Util
{
    /// <summary>
    /// Makes the comparators that identify a row by its key fields.
    /// </summary>
    public static class TupleFieldComparatorRegistry
    {
        /// <summary>
        /// One comparator for each key field, in the order the fields are given.
        /// </summary>
        public static IDictionary<Schema.Field, TupleFieldComparator> createComparators(IList<Schema.Field> keyFields)
        {
            IDictionary<Schema.Field, TupleFieldComparator> comparators = new Dictionary<Schema.Field, TupleFieldComparator>();
            foreach (Schema.Field f in keyFields)
            {
                comparators[f] = new TupleFieldComparator();
            }
            return comparators;
        }
    }
}
