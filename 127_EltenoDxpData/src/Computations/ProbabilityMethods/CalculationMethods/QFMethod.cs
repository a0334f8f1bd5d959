/*
 * Computes the inverse F value for each row from three real arguments: x and two
 * degrees-of-freedom parameters. Each row builds its own FDistribution from arguments 1 and 2, and
 * its CalculateInversePValue writes the row's result. The method is registered as "FInv", and that
 * name is also its query operator name.
 */
using System;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.ProbabilityMethods.CalculationMethods
{
    /// <summary>
    /// The Q version of FINV.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class QFMethod : RowMethod<Double>
    {
        public QFMethod()
                : base("FInv", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.Real, DataType.Real))
        {
        }

        /// <summary>
        /// Argument positions fix the roles: index 1 is the first degrees of freedom and index 2
        /// the second. Exchanging them gives a different distribution.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<Double> value)
        {
            DataValue<double> x = (DataValue<double>)arguments[0];
            DataValue<double> degreesOfFreedom1 = (DataValue<double>)arguments[1];
            DataValue<double> degreesOfFreedom2 = (DataValue<double>)arguments[2];

            FDistribution fDist = new FDistribution(degreesOfFreedom1.ValidValue, degreesOfFreedom2.ValidValue);
            fDist.CalculateInversePValue(x, value);
        }
        #region IPulicMethod Members

        public override string Description
        {
            get
            {
                return Resources.FInvMethod_Description;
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
                return Resources.FInvMethod_DisplayName;
            }
        }

        #endregion

        /// <summary>
        /// One three-real signature exists, so no suffix is needed.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name; }
        }
    }
}
