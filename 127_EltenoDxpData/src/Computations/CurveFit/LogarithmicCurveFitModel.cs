/*
 * Fits y = a + b·ln(x). The initial estimate takes ln of every x, fits a straight line with a
 * LinearCurveFitModel, and copies its intercept and slope to a and b. CurveFitModel then refines
 * them through the Logartihmic delegate.
 */
using Elteno.Dxp.Data.Computations.Internals.NR;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Computations.CurveFit {
    internal sealed class LogarithmicCurveFitModel : CurveFitModel {
        public const string VariableNameA = "a";
        public const string VariableNameB = "b";
        private readonly CurveFitVariable[] curveFitVariables;

        public LogarithmicCurveFitModel() {
            curveFitVariables = new CurveFitVariable[] {
                new CurveFitVariable(VariableNameA),
                new CurveFitVariable(VariableNameB)
            };
        }

        internal override CurveFitVariable[] CurveFitVariables {
            get {
                return this.curveFitVariables;
            }
        }
        internal override NR.mrqcofFUNCS MarquardtCoefficientsFunctions {
            get {
                return Logartihmic;
            }
        }

        internal override string Expression {
            get {
                return this.curveFitVariables[0].Name + " + " + this.curveFitVariables[1].Name + "*Ln(x)";
            }
        }

        internal override bool DoInitialEstimate(double[] xValues, double[] yValues, int count) {
            // Any constant parameter is rejected with an error, which stops the fit.
            if (!AddErrorIfNotFittingAllParameters()) {
                return false;
            }
            using (var logXValues = new DoubleArrayFromPool(count + 1, false)) {
                var xValuesLn = logXValues.Array;
                //all x-values must be positive, otherwise the logarithm generates NaNs.
                for (int i = 1; i <= count; i++) {
                    // Zero or negative x has no real logarithm, so the first such x ends the
                    // estimate with an error; e.g. x = 0 fails before any log is taken.
                    if (xValues[i] <= 0) {
                        AddError(new CurveFitError(Resources.CurveFitErrorValuesMustBePostive));
                        return false;
                    }
                    xValuesLn[i] = System.Math.Log(xValues[i]);
                }

                // Create a new list
                var linearRegress = new LinearCurveFitModel();
                linearRegress.DoInitialEstimate(xValuesLn, yValues, count);

                CurveFitVariables[0].InitialValue = linearRegress.CurveFitVariables[0].InitialValue;
                // With ln x as the line's x, the intercept is a and the slope is b directly; e.g.
                // y = 1, 2, 3 at x = e, e², e³ gives a = 0 and b = 1.
                CurveFitVariables[1].InitialValue = linearRegress.CurveFitVariables[1].InitialValue;
                return true;
            }
        }

        /// <summary>
        /// The derivatives are 1 for a and ln x for b; an x ≤ 0 here would give non-finite
        /// estimates and derivatives.
        /// </summary>
        private static void Logartihmic(double x, double[] a, out double yEstimate, double[] dyda, int ma) {
            double lnX = System.Math.Log(x);
            yEstimate = a[1] + a[2] * lnX;
            dyda[1] = 1;
            dyda[2] = lnX;
        }
    }
}
