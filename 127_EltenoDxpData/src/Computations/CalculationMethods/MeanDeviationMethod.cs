/*
 * Computes the mean absolute deviation of the valid values in a row. One pass sums and counts them
 * to get the mean, a second pass sums each value's distance from that mean, and that total is
 * divided by the same count. A row with no valid value gives null.
 */
using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations.Internals;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// A method implementing the mean deviation aggregation method.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class MeanDeviationMethod : RowMethod<double>, IPublicMethod
    {
        /// <summary>
        /// Declares the arguments as two Real calculation types followed by Real's
        /// multiple-arguments type, under the name "MeanDeviation".
        /// </summary>
        public MeanDeviationMethod() :
            base("MeanDeviation", "Elteno", MethodProperties.RemoveNullValues,
                new ImmutableList<CalculationType>(DataType.Real.CalculationType,
                                                   DataType.Real.CalculationType,
                                                   DataType.Real.MultipleArgumentsCalculationType))
        {
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            try
            {
                // Only values with HasValidValue are counted, so the divisor is the number of
                // valid values, not arguments.Length; for 2, null, 4 the mean is 3, not 2.
                int nonNull = 0;
                double meanValue = 0;
                for (int i = 0; i < arguments.Length; i++)
                {
                    DataValue<double> x = (DataValue<double>) arguments[i];
                    if (x.HasValidValue)
                    {
                        meanValue += x.ValidValue;
                        nonNull++;
                    }
                }
                // With no valid value the mean would be 0/0, so the result is set to null instead.
                if(nonNull == 0)
                {
                    result.SetNullValue();
                }
                else
                {
                    double mean = meanValue / nonNull;
                    // The accumulator is reused for the absolute deviations; for 2, 4, 9 the mean
                    // is 5, the distances 3, 1 and 4 sum to 8, and the result is 8/3 ≈ 2.667.
                    meanValue = 0;
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        DataValue<double> x = (DataValue<double>) arguments[i];
                        if (x.HasValidValue)
                        {
                            meanValue += Math.Abs(mean - x.ValidValue);
                        }
                    }
                    result.ValidValue = meanValue / nonNull;
                }
        }
        catch (OverflowException)
        {
            result.SetNullValue();
        }
        }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this method.
        /// </summary>
        public override string Description
            { get { return Elteno.Dxp.Data.Properties.Resources.MeanDeviationAggregation_Description; } }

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
            { get { return Elteno.Dxp.Data.Properties.Resources.MeanDeviationAggregation_DisplayName; } }

        #endregion IDataMethod Members

        DataMethodCategory IPublicMethod.MethodCategory
        {
            get { return this.MethodCategory; }
        }

        /// <summary>
        /// Reports the same fixed name that the constructor passes to the base.
        /// </summary>
        string IPublicMethod.Name
        {
            get { return "MeanDeviation"; }
        }

        #region ICalculationMethod Members

        /// <summary>
        /// Query operator name here is "MeanDeviation$row".
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name + "$row"; }
        }

        #endregion

    }
}
