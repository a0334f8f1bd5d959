/*
 * Computes a Student t distribution value for each row from two real arguments: x and the degrees
 * of freedom. Each row builds its own TDistribution from the second argument, and its
 * CalculatePValue writes the row's result. The method is registered as "TDist", and that name is
 * also its query operator name.
 */
using System;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.ProbabilityMethods.CalculationMethods
{
    /// <summary>
    /// The P version of TDIST.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class PTMethod : RowMethod<Double>
    {
        public PTMethod()
                : base("TDist", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.Real))
        {
        }

        /// <summary>
        /// The distribution is created fresh for each row from the second argument's ValidValue. x
        /// is passed on as a DataValue, not unwrapped.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<Double> value)
        {
            DataValue<double> x = (DataValue<double>)arguments[0];
            TDistribution normalDist = new TDistribution(((DataValue<double>)arguments[1]).ValidValue);

            normalDist.CalculatePValue(x, value);
        }
        #region IPulicMethod Members

        public override string Description
        {
            get
            {
                return Resources.TDistMethod_Description;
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
                return Resources.TDistMethod_DisplayName;
            }
        }

        #endregion

        /// <summary>
        /// A single two-real signature exists, so no arity suffix is added.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name; }
        }
    }
}
