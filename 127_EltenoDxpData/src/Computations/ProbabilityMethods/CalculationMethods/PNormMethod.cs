/*
 * Computes a normal distribution value for each row from one, two or three real arguments: x, then
 * an optional mean, then an optional standard deviation. AddMethods registers one instance per
 * argument count. Every instance shares the name "NormDist", and its query operator name carries
 * the count as a suffix. Each row builds a NormalDistribution from the mean and standard
 * deviation, falling back to defaults where they are missing, and its CalculatePValue writes the
 * row's result.
 */
using System;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.ProbabilityMethods.CalculationMethods
{
    /// <summary>
    /// The P version of NORMDIST.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class PNormMethod : RowMethod<Double>
    {
        /// <summary>
        /// The arity this instance was registered for. It feeds only the query operator name; the
        /// row calculation reads arguments.Length instead.
        /// </summary>
        private readonly int numArguments;

        public PNormMethod(int numArguments)
				: base("NormDist", "Elteno", MethodProperties.RemoveNullValues, SpecifyArgumentTypes(numArguments))
        {
            this.numArguments = numArguments;
        }

        /// <summary>
        /// Produces one Real calculation type per argument. For example, 3 gives [Real, Real,
        /// Real].
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(int numArguments)
        {
            var argumentTypeBuilder = new ImmutableListBuilder<CalculationType>();
            for (int i = 0; i < numArguments; i++)
            {
                argumentTypeBuilder.Add(DataType.Real.CalculationType);
            }
            return argumentTypeBuilder.Build();
        }

		/// <summary>
		/// Adds all calculation methods to a list of methods.
		/// </summary>
		/// <param name="dataMethods">The methods to add to.</param>
		public static void AddMethods(System.Collections.Generic.List<DataMethod> dataMethods)
        {
            // Three overloads of the same name, so a call with 1, 2 or 3 arguments each finds a
            // matching signature.
            dataMethods.Add(new PNormMethod(1));
            dataMethods.Add(new PNormMethod(2));
            dataMethods.Add(new PNormMethod(3));
        }

        /// <summary>
        /// Calculates the value for the result.
        /// </summary>
        /// <param name="arguments">One row of argument values.</param>
        /// <param name="result">The result value.</param>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            DataValue<double> x = (DataValue<double>)arguments[0];
            DataValue<double> mean = null;
            if (arguments.Length > 1)
            {
                mean = (DataValue<double>)arguments[1];
            }
            DataValue<double> stdDev = null;
            if (arguments.Length > 2)
            {
                stdDev = (DataValue<double>)arguments[2];
            }

            // A missing mean defaults to 0 and a missing standard deviation to 1. For example,
            // NormDist(x) with one argument uses NormalDistribution(0, 1), and NormDist(x, 5) uses
            // NormalDistribution(5, 1).
            double meanValid = mean == null ? 0 : mean.ValidValue;
            double stdDevValid = stdDev == null ? 1 : stdDev.ValidValue;

            NormalDistribution normalDist =
                new NormalDistribution(meanValid, stdDevValid);
            normalDist.CalculatePValue(x, result);
        }

        #region IPulicMethod Members

        public override string Description
        {
            get
            {
                return Resources.NormDistMethod_Description;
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
                return Resources.NormDistMethod_DisplayName;
            }
        }

        #endregion

        /// <summary>
        /// Keeps the overloads apart, so the two-argument form becomes "NormDist$2".
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name + "$" + numArguments; }
        }
    }
}
