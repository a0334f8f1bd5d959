using System.Collections.Generic;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations.Internals;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Shared base for the row-wise Max and Min methods. It accepts the input type's calculation
    /// type twice plus its multiple-argument form, so the methods take any number of same-typed
    /// arguments in a row.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class MaxMinBase : NcfeMethodBase
    {
        protected MaxMinBase(string name, DataType inputType)
            : base(
                name, inputType, new ImmutableList<CalculationType>(inputType.CalculationType,
                                                                inputType.CalculationType,
                                                                inputType.MultipleArgumentsCalculationType)) { }

        #region ICalculationMethod Members

        /// <summary>
        /// Tells the engine that results depend on each column's "Comparer" property. A new list is
        /// built on every call, so callers may change it freely.
        /// </summary>
        internal override IList<string> ColumnPropertiesUsed
        {
            get { return new List<string> {"Comparer"}; }
        }

        #endregion

        #region ICalculationMethod Members

        /// <summary>
        /// Marks the method as row-based: it is evaluated across the arguments of a single row, not
        /// down a column.
        /// </summary>
        public override bool RowBased
        {
            get { return true; }
        }

        #endregion

        #region ICalculationMethod Members

        /// <summary>
        /// The "$row" suffix tells these query operators apart from the column-aggregating Max and
        /// Min that share the same name.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name + "$row"; }
        }

        #endregion
    }

    /// <summary>
    /// A method implementing the "max" aggregation method.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class MaxMethod : MaxMinBase, IPublicMethod
    {
        #region Construction

        /// <summary>
        /// The constructor is private, so instances come only from AddMethods, one per data type.
        /// </summary>
        private MaxMethod(DataType inputType)
            : base("Max", inputType)
        {
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Creates aggregation methods that work on any one-dimensional data type.
        /// Such methods work on both regular columns and multi-dimensional arrays.
        /// </summary>
        /// <param name="dataMethods">A container to which the methods are added.</param>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            // Registers one Max overload for every available data type. A new data type gets a Max
            // automatically.
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                dataMethods.Add(new MaxMethod(dataType));
            }
        }

        #endregion

        #region IMethod Members

        /// <summary>
        /// Gets the full description of this mehtod.
        /// </summary>
        public string Description
            { get { return Elteno.Dxp.Data.Properties.Resources.MaxAggregation_Description; } }

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public string Section
            { get { return Sections.StatisticalFunctions; } }

        #endregion IMethod Members

        #region IDataMethod Members

        /// <summary>
        /// Gets the name used in the user interface to present this method.
        /// </summary>
        public string DisplayName
            { get { return Elteno.Dxp.Data.Properties.Resources.MaxAggregation_DisplayName; } }
 
        #endregion IDataMethod Members

    }

    /// <summary>
    /// A method implementing the "min" aggregation method.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class MinMethod : MaxMinBase, IPublicMethod
    {
        #region Construction

        /// <summary>
        /// Private for the same reason as MaxMethod: AddMethods is the only way to create an
        /// instance.
        /// </summary>
        private MinMethod(DataType inputType)
            : base("Min", inputType)
        {
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Creates aggregation methods that work on any one-dimensional data type.
        /// Such methods work on both regular columns and multi-dimensional arrays.
        /// </summary>
        /// <param name="dataMethods">A container to which the methods are added.</param>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            // Registers one Min overload for every available data type.
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                dataMethods.Add(new MinMethod(dataType));
            }
        }

        #endregion

        #region IMethod Members

        /// <summary>
        /// Gets the full description of this mehtod.
        /// </summary>
        public string Description
            { get { return Elteno.Dxp.Data.Properties.Resources.MinAggregation_Description; } }

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public string Section
            { get { return Sections.StatisticalFunctions; } }

        #endregion IMethod Members

        #region IDataMethod Members

        /// <summary>
        /// Gets the name used in the user interface to present this method.
        /// </summary>
        public string DisplayName
            { get { return Elteno.Dxp.Data.Properties.Resources.MinAggregation_DisplayName; } }
 
        #endregion IDataMethod Members

    }
}
