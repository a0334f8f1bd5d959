using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals.NR;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Computations.CurveFit {
	/// <summary>
	/// Base for curve models fitted by Marquardt's method. All data, parameter and matrix arrays
	/// are one based: index 0 is unused, so a model with n variables uses parameter slots 1..n.
	/// </summary>
	internal abstract class CurveFitModel {
		private const int maxIterations = 250;
		private List<CurveFitError> errors = new List<CurveFitError>();

		private double[][] covarianceMatrix;
		private double[][] curvatureMatrix;
		private bool reachedMaxIterations;
		private bool solved;

		/// <summary>
		/// A negative value means not yet computed; RSquared keeps -1 until a solved fit stores it.
		/// </summary>
		private double rSquare = -1.0D;
		private double chiSquare = -1.0D;

		/// <summary>
		/// Stays -1 unless a solved fit computes it.
		/// </summary>
		private double sumOfSquaredError = -1.0D;
		private double sumOfSquaresTotal = -1.0D;

		private int degreesOfFreedom;
		private double[] regressionParameters;
		private int? limitIterations;

        /// <summary>
        /// Gets or sets the number of iterations that will be used in calculating the fit.
        /// </summary>
        /// <remarks>If this value is not set the max number of iterations defaults to <see cref="maxIterations"/>.</remarks>
        [DoNotUseOutsideAssembly, Protected]
        protected int? LimitIterations {
			get { return limitIterations; }
			set { limitIterations = value; }
		}

		/// <summary>
		/// Gets the SumOfSquaresTotal.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal double SumOfSquaresTotal {
			get { return sumOfSquaresTotal; }
			set { sumOfSquaresTotal = value; }
		}

		/// <summary>
		/// Gets the SumOfSquaredError.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal double SumOfSquaredError {
			get { return sumOfSquaredError; }
		}

		/// <summary>
		/// Gets if Marquardt's method of fitting could not find an exact fit within the maximum number of iterations.
		/// An approximate result may be present.
		/// </summary>
		internal bool ReachedMaxIterations {
			get { return reachedMaxIterations; }
		}

		/// <summary>
		/// Gets if the fitting has succeeded.
		/// </summary>
		internal bool Solved {
			get { return solved; }
			private set { solved = value; }
		}

		/// <summary>
		/// Gets the R squared value.
		/// </summary>
		internal double RSquared {
			get { return rSquare; }
			private set { rSquare = value; }
		}

		/// <summary>
		/// Gets if there were any errors in the calculations.
		/// </summary>
		public bool HasErrors {
			get { return errors.Count != 0; }
		}

		internal virtual void DoFinalAdjustment(double[] xValues, double[] yValues, int count) { }

		/// <summary>
		/// Makes an initial estimate from the provided data.
		/// </summary>
		/// <param name="data">The data to be fitted.</param>
		/// <returns>True if the estimate was successful.</returns>
		[DoNotUseOutsideAssembly]
		internal virtual bool DoInitialEstimate(CurveFitData data) {
			return true;
		}

		[DoNotUseOutsideAssembly]
		internal virtual void DoFinalAdjustment(CurveFitData data) { }

		protected void ClearRegressionParameters() {
			this.regressionParameters = null;
		}

		/// <summary>
		/// Counts the rows where both x and y are valid, then copies those pairs into pooled arrays
		/// from index 1. The caller owns both arrays and must dispose them. For 3 valid rows, each
		/// array has length 4 and data sits at 1..3.
		/// </summary>
		private static int GetArrays(ICurveFitData curveFitData, out DoubleArrayFromPool xArray, out DoubleArrayFromPool yArray) {
			int count = 0;

			DataValueCursor<double> xCursor = curveFitData.CreateXCursor();
			DataValueCursor<double> yCursor = curveFitData.CreateYCursor();
			using (IEnumerator<DataRow> enumerator = curveFitData.GetRows(new DataValueCursor[] { xCursor, yCursor }).GetEnumerator()) {
#pragma warning disable 197
				// The first pass only counts, so the arrays can be sized before the second pass
				// fills them.
				while (enumerator.MoveNext()) {
					if (xCursor.CurrentDataValue.HasValidValue && yCursor.CurrentDataValue.HasValidValue) {
						count++;
					}
				}
#pragma warning restore 197

				// one based
				int length = count + 1;

				xArray = new DoubleArrayFromPool(length);
				yArray = new DoubleArrayFromPool(length);

				// Reset of enumerator required before reading the rows again.
				enumerator.Reset();

				// to catch out of bound array exceptions
				xArray.Array[0] = double.NaN;
				// Slot 0 is set to NaN so any stray read of it poisons the result instead of
				// passing for real data.
				yArray.Array[0] = double.NaN;

				// 1 based
				int i = 1;
#pragma warning disable 197
				while (enumerator.MoveNext()) {
					if (xCursor.CurrentDataValue.HasValidValue && yCursor.CurrentDataValue.HasValidValue) {
						xArray.Array[i] = xCursor.CurrentValue;
						yArray.Array[i] = yCursor.CurrentValue;
						i++;
					}
				}
#pragma warning restore 197

				// Reset of enumerator required after reading the rows.
				enumerator.Reset();
			}
			return count;
		}

		/// <summary>
		/// Fits the curve with the provided x and y-values.
		/// </summary>
		/// <param name="curveFitData">The x and y-values to be fitted.</param>
		/// <returns>True if the fit was successful. False if the fit was not successful and errors should be checked.</returns>
		internal bool Fit(ICurveFitData curveFitData) {
			try {
				this.errors = new List<CurveFitError>();

				DoubleArrayFromPool xArray;
				DoubleArrayFromPool yArray;
				int count = GetArrays(curveFitData, out xArray, out yArray);
				try {
					double[] x = xArray.Array;
					double[] y = yArray.Array;

					// NOTE! We need to check this before checking number of unique X values!
					if (count == 1 || count < GetNIncluded()) {
						AddError(new CurveFitError(Resources.CurveFitErrorTooFewDatapoints));
						return false;
					}

					int actualUniqueCountX;
					// Only reports identical x when every x is the same. A limit of 0 or 1 returns
					// false on the first value, so that case goes unreported here.
					if (HasLessThanNUniqueX(x, 1, count, GetNIncluded(), out actualUniqueCountX) &&
							actualUniqueCountX == 1) {
						AddError(new CurveFitError(Resources.CurveFitErrorXValuesSame));
						return false;
					}

					// The data-based estimate runs before the array-based one. A model may
					// overwrite initial values in both, and the later call wins.
					using (var curveFitDataCopy = new CurveFitData(curveFitData)) {
						if (!DoInitialEstimate(curveFitDataCopy)) {
							return false;
						}

						if (!DoInitialEstimate(x, y, count)) {
							return false;
						}
						Robustness.Validate(!HasErrors, "The curve fit had errors.");


						if (!Solve(x, y, count)) {
							return false;
						}
						Robustness.Validate(!HasErrors, "The curve fit had errors.");

						DoFinalAdjustment(x, y, count);

						DoFinalAdjustment(curveFitDataCopy);
					}
				}
				finally {
					if (xArray != null) {
						xArray.Dispose();
					}
					if (yArray != null) {
						yArray.Dispose();
					}
				}
			}
			catch (Exceptions.InternalCalculationException e) {
				AddError(new CurveFitError(Resources.CurveFitErrorCouldNotCalculate));
				if (log.IsDebugEnabled) {
					log.Debug("Ignoring exception caused by internal calculations", e);
				}
			}
			catch (InvalidOperationException e) {
				AddError(new CurveFitError(Resources.CurveFitErrorCouldNotCalculate));
				log.Error("Ignoring exception caused by invalid operation", e);
			}

			// A fit counts as solved only if the solver said so and no error was added.
			Solved = Solved && !HasErrors;
			return Solved;
		}

		/// <summary>
		/// Adds an error to the list of errors.
		/// </summary>
		/// <param name="error">The CurveFit error to be added</param>
		protected void AddError(CurveFitError error) {
			this.errors.Add(error);
		}

		/// <summary>
		/// Gets all errors encountered.
		/// </summary>
		/// <returns>A collection of type CurveFitError.</returns>
		public ICollection<CurveFitError> GetErrors() {
			return errors;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal bool AddErrorIfNotFittingAllParameters() {
			if (HasConstantParameters()) {
				AddError(new CurveFitError(Resources.CurveFitErrorConstantParametersDisallowedForModel));
				return false;
			}
			return true;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal bool AddErrorIfAllEqual(double[] values, int count) {
			Robustness.ValidateArgumentNotNegative("count - 2", count - 2);
			//Add an error if all y are equal as this model doesn't support that.
			double firstY = values[1];
			for (long i = 2; i <= count; i++) {
				if (firstY != values[i])
					return true;
			}

			AddError(new CurveFitError(Resources.CurveFitErrorYValuesSame));
			return false;
		}

		private bool HasConstantParameters() {
			foreach (var variable in CurveFitVariables) {
				if (variable.IsConstant) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Computed once and cached; a value set earlier through SumOfSquaresTotal is used as is.
		/// Example: y = 1, 2, 3 gives mean 2 and total 2.
		/// </summary>
		private double GetSumOfSquaresTotal(double[] y, int count) {
			//If no value has been set, calculate the SumOfSquaresTotal
			if (this.SumOfSquaresTotal < 0) {
				//Calculate the average y-value and its squared diff for this.SumOfSquaresTotal
				double sumY = 0;
				for (int i = 1; i <= count; i++) {
					sumY += y[i];
				}

				double sumOfSquaresTotal = 0;
				double averageY = sumY / count;

				for (int i = 1; i <= count; i++) {
					sumOfSquaresTotal += (y[i] - averageY) * (y[i] - averageY);
				}
				this.SumOfSquaresTotal = sumOfSquaresTotal;
			}
			return this.SumOfSquaresTotal;
		}

		/// <summary>
		/// Finds the regression parameters.
		/// </summary>
		/// <param name="x">The x-values.</param>
		/// <param name="y">The y-values.</param>
		/// <param name="count">The number of values.</param>
		/// <returns>True if the fit was successful. False if the fit was not successful and errors should be checked.</returns>
		[DoNotUseOutsideAssemblyAttribute]
		internal bool Solve(double[] x, double[] y, int count) {
			// Every point gets the same sigma, the root mean square deviation from the mean over
			// the degrees of freedom. Equal weights leave the fitted parameters unchanged. When
			// that sigma would be zero or undefined, 1 is used.
			degreesOfFreedom = count - GetNIncluded();
			// Vanilla (fully equal weights) = all weigths appear with 1 / weight = 1
			// where an actual weight could be Ed^2 for ad hoc or xError^2 / yError^2 for weighted

			var sumOfSquaresTotal = this.GetSumOfSquaresTotal(y, count);

			using (var sigmaArray = new DoubleArrayFromPool(count + 1, false)) {
				var sigma = sigmaArray.Array;

				double paramWeight;
				if (degreesOfFreedom == 0 || sumOfSquaresTotal == 0D) {
					paramWeight = 1.0D;
				}
				else {
					paramWeight = Math.Sqrt(sumOfSquaresTotal / degreesOfFreedom);
				}

				for (int i = 1; i <= count; i++) {
					sigma[i] = paramWeight;
				}

				// Always returns true; failures show up as errors or as Solved being false.
				Robustness.Validate(SolveWithWeights(x, y, sigma, count) || HasErrors,
					"The curve fit failed and had no errors.");

				return true;
			}
		}

		/// <summary>
		/// Finds the regression parameters.
		/// </summary>
		/// <param name="x">The x-values.</param>
		/// <param name="y">The y-values.</param>
		/// <param name="sigmas">The weights calculated for the various different points. These are not 1/sqrt(w) but 1/w.</param>
		/// <param name="count">The number of values.</param>
		/// <returns>True if the fit was successful. False if the fit was not successful and errors should be checked.</returns>
		[DoNotUseOutsideAssemblyAttribute]
		internal bool SolveWithWeights(double[] x, double[] y, double[] sigmas, int count) {
			// Parameters, covariance and curvature matrices are cached per instance, so a second
			// call starts from the previous results.
			degreesOfFreedom = count - GetNIncluded();
			var sumOfSquaresTotal = this.GetSumOfSquaresTotal(y, count);
			var mrqcof = this.MarquardtCoefficientsFunctions;
			var parameterCount = this.CurveFitVariables.Length;
			var isIncluded = this.GetIsIncluded();
			var covariances = this.GetCovariances();
			var curvatures = this.GetCurvatures();
			var a = this.GetRegressionParameters();
			double al = -1;
			double am = -1;
			var mrqminMem = new NR.MrqMinMemory();

			// Start the solving
			reachedMaxIterations = false;
			// The first call initialises the solver state: al becomes chi-square and am the
			// damping factor, starting from negative values.
			NR.mrqmin(x, y, sigmas, count, a, isIncluded, parameterCount, covariances, curvatures, ref al, mrqcof, ref am, ref mrqminMem);

			// Check if we have a solution
			bool foundExactSolution = false;
			int iterationsUsed = 0;
			for (int iterations = 0; iterations < maxIterations; iterations++) {
				double oldAl = al;
				// A chi-square of exactly zero means the curve passes through every point.
				if (al == 0.0) {
					// Indicates exact solution.
					foundExactSolution = true;
					break;
				}
				else {
					double oldAm = am;

					NR.mrqmin(x, y, sigmas, count, a, isIncluded, parameterCount, covariances, curvatures, ref al, mrqcof, ref am, ref mrqminMem);
					if (LimitIterations.HasValue) {
						// If we are past the max number of iterations, quit.
						if (iterations >= LimitIterations.Value) {
							foundExactSolution = true;
							break;
						}
					}

					Robustness.Validate(0.0 != oldAl, "Division by 0.0 should not happen.");

					// Check for convergence
					if (1.0 + (double)am == (double)am && 1.0 + (double)oldAm == (double)oldAm) {
						foundExactSolution = true;
						break;
					}
					// Stops when neither chi-square nor damping rose and chi-square improved by
					// less than 1e-10 relative.
					if (am <= oldAm && al <= oldAl && (((oldAl - al) / oldAl) < 1E-10)) {
						foundExactSolution = true;
						break;
					}
				}
				iterationsUsed++;
			}

			// No need to not do this, finishes the loss minimization and ensures
			// that covariance and curvature matrixes gets calculated.
			// If it already has converged it does almost nothing.
			am = 0;
			// Setting am to 0 is what makes this call compute the covariance and curvature
			// matrices.
			NR.mrqmin(x, y, sigmas, count, a, isIncluded, parameterCount, covariances, curvatures, ref al, mrqcof, ref am, ref mrqminMem);

			// Check if the used parameters contains NaN or Infinity
			for (int i = 1; i <= parameterCount; i++) {
				if (double.IsNaN(a[i]) || double.IsInfinity(a[i])) {
					AddError(new CurveFitError(Resources.CurveFitErrorCouldNotCalculate));
					return false;
				}
			}

			// Reaching the iteration cap still counts as solved, with an approximate result.
			reachedMaxIterations = maxIterations == iterationsUsed;
			Solved = foundExactSolution || this.ReachedMaxIterations;

			//Store the results:
			chiSquare = al;
			for (int i = 1; i <= parameterCount; i++) {
				CurveFitVariables[i - 1].Value = a[i];
				if (degreesOfFreedom != 0) {
					// Left at its old value when there are no degrees of freedom.
					CurveFitVariables[i - 1].StdDev = Math.Sqrt(chiSquare * covarianceMatrix[i][i] / degreesOfFreedom);
				}
			}

			//Store parameters used to calculate R Squared:
			if (Solved) {
				double errorSquares = 0;
				for (int i = 1; i <= count; i++) {
					var dyda = new double[parameterCount + 1];
					double yEstimate;
					mrqcof(x[i], a, out yEstimate, dyda, parameterCount);
					errorSquares += (y[i] - yEstimate) * (y[i] - yEstimate);
				}

				sumOfSquaredError = errorSquares;

				double rSquared;
				if (sumOfSquaresTotal == 0.0) {
					rSquared = 1.0;
				}
				else {
					// Clamped at 0, so a fit worse than the mean reports 0 instead of a negative
					// value. With no variation in y the score is 1.
					rSquared = Math.Max(0, 1 - (errorSquares / sumOfSquaresTotal));
				}

				// Store the values.
				this.RSquared = rSquared;
				this.chiSquare = al;
			}

			return true;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal int GetNIncluded() {
			int nincs = 0;
			foreach (var variable in this.CurveFitVariables) {
				nincs += variable.IsConstant ? 0 : 1;
			}
			return nincs;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal double[] GetRegressionParameters() {
			// Filled from initial values only once; ClearRegressionParameters forces a refill. An
			// unset initial value starts at 0.
			if (regressionParameters == null) {
				regressionParameters = new double[this.CurveFitVariables.Length + 1];
				for (int i = 1; i <= this.CurveFitVariables.Length; i++) {
					var iv = this.CurveFitVariables[i - 1].InitialValue;
					this.regressionParameters[i] = iv != null ? (double)iv : 0;
				}
			}
			return this.regressionParameters;
		}

		private double[][] GetCurvatures() {
			if (this.curvatureMatrix == null) {
				this.curvatureMatrix = CreateSymmetric2DNRArray(this.CurveFitVariables.Length);
			}
			return this.curvatureMatrix;
		}

		private double[][] GetCovariances() {
			if (this.covarianceMatrix == null) {
				this.covarianceMatrix = CreateSymmetric2DNRArray(this.CurveFitVariables.Length);
			}
			return this.covarianceMatrix;
		}

		/// <summary>
		/// Row 0 stays null; rows and columns 1..count are used.
		/// </summary>
		private static double[][] CreateSymmetric2DNRArray(int count) {
			var arr = new double[count + 1][];
			for (int i = 1; i <= count; i++) {
				arr[i] = new double[count + 1];
			}
			return arr;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal int[] GetIsIncluded() {
			var isIncluded = new int[CurveFitVariables.Length + 1];
			int j = 1;
			foreach (var variable in this.CurveFitVariables) {
				isIncluded[j] = variable.IsConstant ? 0 : 1;
				j++;
			}
			return isIncluded;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal static bool HasMixedSigns(double[] valuesOneBased, int count, out bool hasNegatives) {
			hasNegatives = false;
			bool hasPositives = false;
			for (int i = 1; i <= count; i++) {
				int sign = Math.Sign(valuesOneBased[i]);
				if (sign == 0) {
					return true;
				}
				else if (sign < 0) {
					hasNegatives = true;
				}
				else {
					hasPositives = true;
				}

				if (hasPositives && hasNegatives) return true;
			}
			return false;
		}

		abstract internal bool DoInitialEstimate(double[] xValues, double[] yValues, int count);
		abstract internal string Expression { get; }
		abstract internal NR.mrqcofFUNCS MarquardtCoefficientsFunctions { get; }
		abstract internal CurveFitVariable[] CurveFitVariables { get; }

		//returns false as soon as N unique values are found instead of actually
		//counting how many unique values there are.
		private static bool HasLessThanNUniqueX(double[] xValues, int indexOfFirstValue, int count, int uniqueXCountLimit, out int actualUniqueXCount) {
			using (Timing.BeginBlock("CurveFitDataHelper.HasLessThanNUniqueX")) {
				var values = new HashSet<double>();
				for (int i = indexOfFirstValue; i < indexOfFirstValue + count; i++) {
					values.Add(xValues[i]);
					if (values.Count >= uniqueXCountLimit) {
						actualUniqueXCount = -1;
						return false;
					}
				}
				actualUniqueXCount = values.Count;
			}

			return true;
		}

		static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(CurveFitModel));
	}
}
