/*
 * Computes a chi-square distribution value for each row from two real arguments: the value x and
 * the degrees of freedom. Each row gets its own Chi2Distribution built from the second argument,
 * and its CalculatePValue writes the row's result. The method is registered as "ChiDist", and that
 * name is also its query operator name.
 */
using System;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.ProbabilityMethods.CalculationMethods
{
    /// <summary>
    /// The P version of CHIDIST.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class PChiSquareMethod : RowMethod<Double>
    {
        public PChiSquareMethod()
                : base("ChiDist", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.Real))
        {
        }

        /// <summary>
        /// The distribution is rebuilt on every call from the second argument's ValidValue, so rows
        /// with different degrees of freedom share no state. x is passed on as a whole DataValue
        /// rather than a double.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<Double> value)
        {
            DataValue<double> x = (DataValue<double>)arguments[0];
            Chi2Distribution chi2Dist = new Chi2Distribution(((DataValue<double>)arguments[1]).ValidValue);
            chi2Dist.CalculatePValue(x, value);
        }
        #region IPulicMethod Members

        public override string Description
        {
            get
            {
                return Resources.ChiDistMethod_Description;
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
                return Resources.ChiDistMethod_DisplayName;
            }
        }

        #endregion

        /// <summary>
        /// The plain name is enough because only one argument signature, two reals, is ever
        /// constructed.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name; }
        }
    }
}
