using System;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.ColumnHeuristics
{
    /// <summary>
    /// Base class for category matcher heuristics.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class CategoryMatcherHeuristicBuilder
    {
        /// <summary>
        /// Constructor for category matcher heuristic builder.
        /// </summary>
        protected CategoryMatcherHeuristicBuilder()
        {
        }
    }

    /// <summary>
    /// Builder for category matcher heuristic.
    /// </summary>
    /// <typeparam name="T">The data type to match values.</typeparam>
    [DoNotUseOutsideAssembly]
    sealed class CategoryMatcherHeuristicBuilder<T> : CategoryMatcherHeuristicBuilder
    {
        readonly T[] values;
        readonly ColumnOrigin valuesOrigin;
        /// <summary>
        /// Properties are immutable, so the updater has to return the new properties instead of
        /// changing its argument.
        /// </summary>
        readonly Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties> propertiesUpdater;
        /// <summary>
        /// Checked against the column properties to decide whether this heuristic applies before
        /// the updater is used.
        /// </summary>
        readonly Predicate<ImmutableDataColumnProperties> isApplicable;

        const string ShouldMatchDataTypeMessage = "Type should match datatype";

        /// <summary>
        /// Constructor for category matcher heuristic builder.
        /// </summary>
        /// <param name="matchDataType">The matching data type.</param>
        /// <param name="values">The values to match.</param>
        /// <param name="propertiesUpdater">The properties updater.</param>
        /// <param name="isApplicable">The predicate deciding whether the heuristic applies to the column properties.</param>
        /// <param name="valuesOrigin">The orgin of the values.</param>
        public CategoryMatcherHeuristicBuilder(DataType matchDataType, T[] values, Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties> propertiesUpdater, Predicate<ImmutableDataColumnProperties> isApplicable, ColumnOrigin valuesOrigin)
        {
            // The element type T has to equal the representation type of the data type, so a later
            // cast of Values to that type holds; a mismatch fails here at construction rather than
            // at match time.
            Robustness.Validate(matchDataType.RepresentationType == typeof(T), ShouldMatchDataTypeMessage);
            // The array is stored as given, without a copy, so later writes by the caller to it
            // change what Values returns.
            this.values = values;
            this.propertiesUpdater = propertiesUpdater;
            this.isApplicable = isApplicable;
            this.valuesOrigin = valuesOrigin;
        }
        
        /// <summary>
        /// The values to match.
        /// </summary>
        public T[] Values
        {
            // The stored array itself is returned, so callers should not write into it.
            get { return values; }
        }

        /// <summary>
        /// The properties updater.
        /// </summary>
        public Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties> PropertiesUpdater
        {
            get
            {
                return propertiesUpdater;
            }
        }

        /// <summary>
        /// Predicate deciding whether the heuristic applies to the column properties.
        /// </summary>
        public Predicate<ImmutableDataColumnProperties> IsApplicable
        {
            get
            {
                return isApplicable;
            }
        }

        /// <summary>
        /// The orgin of the values.
        /// </summary>
        public ColumnOrigin ValuesOrigin
        {
            get
            {
                return valuesOrigin;
            }
        }
    }
}
