using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// A method implementing the "median" aggregation method.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class MedianMethod : RowMethod<double>, IPublicMethod
    {
        #region Construction

        /// <summary>
        /// Unlike the other statistical methods here, this one uses MethodProperties.None. Nulls
        /// are filtered by hand below instead.
        /// </summary>
        public MedianMethod() :
            base("Median", "Elteno", MethodProperties.None,
                new ImmutableList<CalculationType>( DataType.Real.CalculationType , DataType.Real.CalculationType,
                                                 DataType.Real.MultipleArgumentsCalculationType ))
        {
        }

        #endregion Construction
        #region IMethod Members

        /// <summary>
        /// Gets the full description of this method.
        /// </summary>
        public override string Description
        { get { return Properties.Resources.MedianAggregation_Description; } }

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section
        { get { return Sections.StatisticalFunctions; } }

        #endregion IMethod Members

        #region IDataMethod Members

        /// <summary>
        /// Gets the name used in the user interface to present this method.
        /// </summary>
        public override string DisplayName
        { get { return Properties.Resources.MedianAggregation_DisplayName; } }

        #endregion IDataMethod Members

        DataMethodCategory IPublicMethod.MethodCategory
        {
            get { return this.MethodCategory; }
        }

        string IPublicMethod.Name
        {
            get { return "Median"; }
        }

        #region ICalculationMethod Members

        internal override string QueryOperatorName
        {
            get { return Name + "$row"; }
        }

        #endregion

        #region ICalculationMethod Members

        /// <summary>
        /// Returns the median of the non-null arguments. An even count gives the mean of the two
        /// middle values, so 1, 3, 4 and 10 give 3.5.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            // Only the first nonNullCount slots are used. Sorting is limited to that range, so
            // unused slots do not change the order.
            ChunkedArray<double> nonNullValues = new ChunkedArray<double>(0, arguments.Length);
            int nonNullCount = 0;
            //Extract non null values to a new array
            for (int i = 0; i < arguments.Length; i++)
            {
                DataValue<double> x = (DataValue<double>)arguments[i];
                if (x.HasValidValue)
                {
                    nonNullValues[nonNullCount] = x.ValidValue;
                    nonNullCount++;
                }
            }

            // With every argument null, the result is null.
            if (nonNullCount == 0)
            {
                result.SetNullValue();
                return;
            }
            // A single value is its own median.
            if (nonNullCount == 1)
            {
                result.ValidValue = nonNullValues[0];
                return;
            }

            //Early termination in this case will prevent exception
            Sorter.Sort(nonNullValues, 0, nonNullCount, null, SorterPolicy.Speed);
            // n is the lower middle index. With an even count, n + 1 is the upper middle index and
            // is always within the filled range.
            int n = (nonNullCount - 1) / 2;
            if (nonNullCount % 2 != 0)
            {
                result.ValidValue = nonNullValues[n];
            }
            else
            {
                result.ValidValue = (nonNullValues[n] + nonNullValues[n+1]) / 2;
            }
        }

        #endregion
    }
}
