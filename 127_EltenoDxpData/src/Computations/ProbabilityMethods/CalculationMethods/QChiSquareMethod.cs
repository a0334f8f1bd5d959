/*
 * Computes the inverse chi-square value for each row from two real arguments: x and the degrees of
 * freedom. Each row builds its own Chi2Distribution from the second argument, and its
 * CalculateInversePValue writes the row's result. The method is registered as "ChiInv", and that
 * name is also its query operator name.
 */
using System;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.ProbabilityMethods.CalculationMethods
{
    /// <summary>
    /// The Q version of CHIINV.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class QChiSquareMethod : RowMethod<Double>
    {
        public QChiSquareMethod()
                : base("ChiInv", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.Real))
        {
        }

        /// <summary>
        /// The same construction as the chi-square distribution method, but through the inverse
        /// call. The degrees of freedom come from index 1 and are read fresh for every row.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<Double> value)
        {
            DataValue<double> x = (DataValue<double>)arguments[0];
            Chi2Distribution chi2Dist = new Chi2Distribution(((DataValue<double>)arguments[1]).ValidValue);
            chi2Dist.CalculateInversePValue(x, value);
        }

        #region IPulicMethod Members

        public override string Description
        {
            get
            {
                return Resources.ChiInvMethod_Description;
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
                return Resources.ChiInvMethod_DisplayName;
            }
        }

        #endregion

        /// <summary>
        /// Only one signature is registered, so the bare name identifies it.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name; }
        }
    }
}
