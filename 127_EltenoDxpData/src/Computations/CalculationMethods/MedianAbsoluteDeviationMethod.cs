/*
 * Computes the median absolute deviation of the valid values in a row. The values are copied into
 * a buffer and sorted to find their median, then replaced in place by their distances from it.
 * Those distances are sorted again so that their median becomes the result. No valid value gives
 * null, and a single one gives 0.
 */
using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// A method implementing the median absolute deviation method.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class MedianAbsoluteDeviationMethod : RowMethod<double>, IPublicMethod
    {
        public MedianAbsoluteDeviationMethod() :
            base("MedianAbsoluteDeviation", "Elteno", MethodProperties.RemoveNullValues,
                new ImmutableList<CalculationType>( DataType.Real.CalculationType,
                                                 DataType.Real.CalculationType,
                                                 DataType.Real.MultipleArgumentsCalculationType )) { }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this method.
        /// </summary>
        public override string Description
        { get { return Elteno.Dxp.Data.Properties.Resources.MedianAbsoluteDeviationAggregation_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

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
        { get { return Elteno.Dxp.Data.Properties.Resources.MedianAbsoluteDeviationAggregation_DisplayName; } }

        #endregion IDataMethod Members

        DataMethodCategory IPublicMethod.MethodCategory
        {
            get { return this.MethodCategory; }
        }

        string IPublicMethod.Name
        {
            get { return "MedianAbsoluteDeviation"; }
        }

        #region ICalculationMethod Members

        internal override string QueryOperatorName
        {
            get { return Name + "$row"; }
        }

        #endregion

        #region ICalculationMethod Members

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            // Valid values are packed to the front of this buffer, and only indices below
            // nonNullCount are read afterwards.
            ChunkedArray<double> nonNullValues = new ChunkedArray<double>(0, arguments.Length);
            int nonNullCount = 0;
            //Extract non null values to a new array
            for (int i = 0; i < arguments.Length; i++)
            {
                DataValue<double> x = (DataValue<double>) arguments[i];
                if (x.HasValidValue)
                {
                    nonNullValues[nonNullCount] = x.ValidValue;
                    nonNullCount++;
                }
            }

            if(nonNullCount == 0)
            {
                result.SetNullValue(); 
                return;
            }
            // One value lies at distance 0 from itself, so its deviation is returned directly.
            if(nonNullCount == 1)
            {
                result.ValidValue = 0;
                return;
            }

            //Early termination in this case will prevent exception
            Sorter.Sort(nonNullValues, 0, nonNullCount, null, SorterPolicy.Speed);
            // The same index n serves both medians because the count does not change: an odd count
            // reads index n, and an even count averages n and n+1, e.g. four values give n = 1 and
            // average indices 1 and 2.
            int n = (nonNullCount - 1) / 2;
            double median = nonNullCount % 2 != 0 ? nonNullValues[n] : (nonNullValues[n] + nonNullValues[n + 1]) / 2;
            for(int i = 0; i < nonNullCount; i++)
            {
                // Overwrites each value with its distance from the median, since the original
                // values are not needed any more.
                nonNullValues[i] = Math.Abs(nonNullValues[i] - median);
            }
            // Distances are not in order after the transform, so they are sorted again; for 1, 2,
            // 4, 7 the median is 3, the distances 2, 1, 1, 4 sort to 1, 1, 2, 4, and the result is
            // (1 + 2) / 2 = 1.5.
            Sorter.Sort(nonNullValues, 0, nonNullCount, null, SorterPolicy.Speed);
            if(nonNullCount % 2 != 0)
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
