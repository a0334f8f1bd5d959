/*
 * Computes an F distribution value for each row from three real arguments: the value x and the two
 * degrees-of-freedom parameters. Each row builds its own FDistribution from the second and third
 * arguments, and its CalculatePValue writes the row's result. The method is registered as "FDist",
 * and that name is also its query operator name.
 */
using System;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.ProbabilityMethods.CalculationMethods
{
    /// <summary>
    /// The P version of FDIST.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class PFMethod : RowMethod<Double>
    {
        public PFMethod()
                : base("FDist", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.Real, DataType.Real))
        {
        }

        /// <summary>
        /// Argument order matters: index 1 is the first degrees of freedom and index 2 the second.
        /// Swapping them changes the distribution. Nothing is cached between rows.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<Double> value)
        {
            DataValue<double> x = (DataValue<double>)arguments[0];
            DataValue<double> degreesOfFreedom1 = (DataValue<double>)arguments[1];
            DataValue<double> degreesOfFreedom2 = (DataValue<double>)arguments[2];

            FDistribution chi2Dist = new FDistribution(degreesOfFreedom1.ValidValue, degreesOfFreedom2.ValidValue);
            chi2Dist.CalculatePValue(x, value);
        }
        #region IPulicMethod Members

        public override string Description
        {
            get
            {
                return Resources.FDistMethod_Description;
            }
        }

        public override string Section
        {
            get { return Sections.StatisticalFunctions; }
        }

        public override string DisplayName
        {
            get
            {
                return Resources.FDistMethod_DisplayName;
            }
        }

        #endregion

        /// <summary>
        /// Only the three-real signature exists, so the bare name needs no arity suffix.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name; }
        }
    }
}
