/*
 * Fits a Gaussian peak A·e^(−((x−E)/G)²) by Marquardt least squares. Unlike the other models it
 * allows constant parameters: the Set…ConstantState methods fix a parameter and its value,
 * DoInitialEstimate estimates only the free ones from moments of the data, and CurveFitModel then
 * refines them through the Gaussian delegate. Parameter order E, G, A matches indices 1, 2, 3 in
 * the solver's one-based arrays.
 */
using Elteno.Dxp.Data.Computations.Internals.NR;
using Elteno.Dxp.Data.Properties;
using System;
using System.Globalization;

namespace Elteno.Dxp.Data.Computations.CurveFit {
    internal class GaussianCurveFitModel : CurveFitModel {
        public const string VariablePosition = "E";
        public const string VariableWidth = "G";
        public const string VariableAmplitude = "A";

        private readonly CurveFitVariable[] curveFitVariables;

        public GaussianCurveFitModel() {
            curveFitVariables = new CurveFitVariable[] {
                new CurveFitVariable( VariablePosition, Resources.GaussianVariableEDescription),
                new CurveFitVariable( VariableWidth, Resources.GaussianVariableGDescription),
                new CurveFitVariable( VariableAmplitude, Resources.GaussianVariableADescription)
            };
        }
        internal override NR.mrqcofFUNCS MarquardtCoefficientsFunctions {
            get { return Gaussian; }
        }

        internal override CurveFitVariable[] CurveFitVariables {
            get { return this.curveFitVariables; }
        }

        internal override string Expression {
            get {
                // Resulting formula with variables given at http://en.wikipedia.org/wiki/Gaussian_function
                return String.Format(CultureInfo.InvariantCulture, "{2} * Exp( -(((x - {0})/{1})^2) )",
                                     VariablePosition, VariableWidth, VariableAmplitude);
            }
        }

        /// <summary>
        /// Call before fitting; a constant parameter keeps this value because DoInitialEstimate
        /// skips it, and GetNIncluded then counts one fewer free parameter.
        /// </summary>
        internal void SetPositionConstantState(bool isConstant, double value) {
            curveFitVariables[0].IsConstant = isConstant;
            curveFitVariables[0].InitialValue = value;
        }
        internal void SetWidthConstantState(bool isConstant, double value) {
            curveFitVariables[1].IsConstant = isConstant;
            curveFitVariables[1].InitialValue = value;
        }
        internal void SetAmplitudeConstantState(bool isConstant, double value) {
            curveFitVariables[2].IsConstant = isConstant;
            curveFitVariables[2].InitialValue = value;
        }

        internal override bool DoInitialEstimate(double[] xvalues, double[] yvalues, int count) {
            double w1 = 0;
            double w2 = 0;
            for (int i = 1; i <= count; i++) {
                w1 += Math.Abs(yvalues[i]) * xvalues[i];
                w2 += Math.Abs(yvalues[i]);
            }
            // Position is the mean of x weighted by |y|; e.g. x = 1, 2, 3 with y = 1, 2, 1 gives
            // (1 + 4 + 3) / 4 = 2.
            double position = w1 / w2;

            double w0 = 0;
            for (int i = 1; i <= count; i++) {
                w0 += Math.Abs(yvalues[i]) * (xvalues[i] - position) * (xvalues[i] - position);
            }
            // This is the |y|-weighted variance σ² about that position, not yet the G of the
            // formula.
            double width = w0 / w2;

            //Non-normalized height:
            double sum = 0;
            double xmin = double.MaxValue;
            double xmax = double.MinValue;
            for (int i = 1; i <= count; i++) {
                sum += yvalues[i];
                if (xvalues[i] > xmax) {
                    xmax = xvalues[i];
                }

                if (xvalues[i] < xmin) {
                    xmin = xvalues[i];
                }
            }

            // The sum of y times the x range serves as the area under the peak for the amplitude
            // estimate.
            double area = sum * (xmax - xmin);

            //Set start parameters:
            if (!curveFitVariables[0].IsConstant) {
                this.curveFitVariables[0].InitialValue = position;
            }

            if (!curveFitVariables[1].IsConstant) {
                // e^(−(u/G)²) equals e^(−u²/2σ²) when G = √(2σ²), which turns the variance into G.
                this.curveFitVariables[1].InitialValue = Math.Sqrt(2 * width);
            }

            if (!curveFitVariables[2].IsConstant) {
                // A peak of area S and variance σ² has height S/√(2πσ²), which seeds the
                // amplitude.
                this.curveFitVariables[2].InitialValue = area / Math.Sqrt(2 * Math.PI * width);
            }
            return true;
        }

        /// <summary>
        /// a[1], a[2], a[3] are E, G, A; with u = x − E, dyda gets ∂y/∂E = 2u/G²·y, ∂y/∂G =
        /// 2u²/G³·y and ∂y/∂A = e^(−(u/G)²).
        /// </summary>
        private static void Gaussian(double x, double[] a, out double yestimate, double[] dyda, int ma) {
            double u = x - (double)a[1];
            yestimate = (double)a[3] * Math.Exp(-u / (double)a[2] * u / (double)a[2]);
            dyda[1] = 2d * u / ((double)a[2] * (double)a[2]) * yestimate;
            dyda[2] = 2d * u * u / ((double)a[2] * (double)a[2] * (double)a[2]) * yestimate;
            dyda[3] = Math.Exp(-u / (double)a[2] * u / (double)a[2]);
        }
    }
}
