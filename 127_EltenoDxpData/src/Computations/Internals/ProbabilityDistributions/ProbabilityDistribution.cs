/*
 * Holds a distribution's domain and the shared p-value machinery: a derived class supplies
 * CalculatePValueFunction, and CalculatePValue wraps it with validity, NaN and domain-edge
 * handling. The p-value is taken to fall from 1 at the domain's left end to 0 at its right end,
 * which the edge cases and the bisection both rely on. Inversion first asks the derived class for
 * a bracket through TryLookupLeftAndRight, and otherwise finds one by doubling. The DataValue
 * overloads turn failures into null results.
 */
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions
{
	/// <summary>
	/// Domain of the distribution
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class Domain
	{
		private double left;
		private double right;

		
		public Domain(double left, double right)
		{
			this.left = left;
			this.right = right;
		}

		public double Left
		{
			get { return left; }
		}

		public double Right
		{
			get { return right; }
		}
	}

	internal abstract class ProbabilityDistribution
	{
		private readonly Domain domain;
		/// <summary>
		/// Decided by the derived constructor from its parameters; when false, both calculations
		/// return NaN.
		/// </summary>
		private readonly bool valid;

		protected ProbabilityDistribution(Domain domain, bool valid)
		{
			this.domain = domain;
			this.valid = valid;
		}

		public bool IsValid
		{
			get { return valid; }
		}

		/// <summary>
		/// A null input, a PValueFunctionException or an ArgumentException all leave the result
		/// null instead of throwing.
		/// </summary>
		public void CalculatePValue(DataValue<double> x, DataValue<double> result)
		{
			if (x.IsNullValue)
			{
				result.SetNullValue();
			}
			else
			{
				try
				{
					result.ValidValue = CalculatePValue(x.ValidValue);
				}
				catch (Elteno.Dxp.Data.Exceptions.PValueFunctionException)
				{
					result.SetNullValue();
				}
				catch (System.ArgumentException)
				{
					result.SetNullValue();
				}
			}
		}

		public void CalculateInversePValue(DataValue<double> x, DataValue<double> result)
		{
			if (x.IsNullValue)
			{
				result.SetNullValue();
			}
			else
			{
				try
				{
					result.ValidValue = CalculateInversePValue(x.ValidValue);
				}
				catch (Elteno.Dxp.Data.Exceptions.PValueFunctionException)
				{
					result.SetNullValue();
				}
				catch (System.ArgumentException)
				{
					result.SetNullValue();
				}
			}
		}

		public double CalculatePValue(double x)
		{
			if (!IsValid)
			{
				return double.NaN;
			}

			// The derived function is tried on the raw x first, even outside the domain. The NaN
			// and domain-edge checks below apply only if it throws PValueFunctionException.
			var pValue = TryCalculatePValueFunction(x);
			if (pValue.HasValue)
			{
				return ValidatePValue(pValue.Value);
			}

			// Checked before the domain comparisons because every comparison with NaN is false, so
			// NaN would otherwise reach the derived function.
			if (double.IsNaN(x))
			{
				return double.NaN;
			}
			if (x <= Domain.Left)
			{
				return 1;
			}

			if (x >= Domain.Right)
			{
				return 0;
			}

			// This call is not wrapped, so a second failure propagates to the caller.
			return CalculatePValueFunction(x);
		}

		internal virtual double CalculateInversePValue(double pValue)
		{
			if (!IsValid)
			{
				return double.NaN;
			}

			// A p-value of 0 maps to the right end and 1 to the left end, matching the edge values
			// CalculatePValue returns.
			if (pValue == 0)
			{
				return Domain.Right;
			}
			else if (pValue == 1)
			{
				return Domain.Left;
			}
			else if (pValue < 0 || pValue > 1)
			{
				return double.NaN;
			}

			double left;
			double right;
			// Without a lookup, right starts at double.Epsilon and doubles until its p-value is at
			// most pValue; left is then half of right.
			if (!TryLookupLeftAndRight(pValue, out right, out left))
			{
				// Didn't succeed to lookup left and right, we need to find first which one is right and left

				right = double.Epsilon;
				while (!double.IsPositiveInfinity(right))
				{

					if (CalculatePValue(right) <= pValue)
					{
						break;
					}

					right = right * 2;
				}
				if (double.IsPositiveInfinity(right))
				{
					return right;
				}

				left = right / 2;
				// Left is 0 only when the first probe at double.Epsilon already satisfied pValue,
				// since Epsilon/2 rounds to 0. The search then walks left from -Epsilon, doubling,
				// until the p-value reaches pValue.
				if (left == 0)
				{
					/* We are to slow, lets start with left and then search for right */
					left = -double.Epsilon;
					while (!double.IsNegativeInfinity (left))
					{
						if (CalculatePValue(left) >= pValue)
						{
							break;
						}

						left = left * 2;
					}
				}
			}

			/* Allow to return infinity*/
			if (double.IsPositiveInfinity (right))
			{
				return right;
			} 
			
			if (double.IsNegativeInfinity(left))
			{
				return left;
			}

			// Halving each bound before adding keeps large finite bounds from overflowing to
			// infinity.
			var middle = left / 2 + right / 2;
			var maxIterations = 10000;
			var noIterations = 0;
			var bestRight = 2.0;
			var bestLeft = -1.0;

			// Stops when the midpoint lands on a bound, meaning no double lies between them, or
			// after 10000 iterations.
			for (; middle != right && middle != left && (++noIterations) <= maxIterations;)
			{
				var pValueMiddle = CalculatePValue(middle);
				if (pValueMiddle == pValue)
				{
					return middle;
				}
				else if (pValueMiddle > pValue)
				{
					left = middle;
					bestRight = pValueMiddle;
				}
				else
				{
					right = middle;
					bestLeft = pValueMiddle;
				}

				if (bestRight == bestLeft)
				{
					return middle;
				}

				var newMiddle = left / 2 + right / 2;
				if (newMiddle == middle)
				{
					return middle;
				}

				middle = newMiddle;
			}

			return middle;
		}

		/// <summary>
		/// Look up left and right boundary for the corresponding p-value, or NaN and NaN if no interval is set.
		/// </summary>
		/// <param name="pValue">P-value to search for</param>
		/// <param name="left">Left boundary set to NaN if not found</param>
		/// <param name="right">Right boundary, NaN if not found</param>
		[Elteno.Dxp.Internal.ProtectedAttribute]
		protected internal virtual bool TryLookupLeftAndRight(double pValue, out double right, out double left)
		{
			left = double.NaN;
			right = double.NaN;
			return false;
		}

		/// <summary>
		/// Inverse-transform sampling: NextDouble gives values in [0, 1), and each is mapped
		/// through CalculateInversePValue, so a draw of exactly 0 yields Domain.Right. Values are
		/// produced lazily.
		/// </summary>
		internal virtual System.Collections.Generic.IEnumerable<double> GenerateRandomNumbers(int count, System.Random randomGenerator)
		{
			Robustness.ValidateArgumentNotNull("randomGenerator", randomGenerator);
			for (var ii = 0; ii < count; ii++)
			{
				var pValue = randomGenerator.NextDouble();
				yield return CalculateInversePValue(pValue);				
			}
		}

		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		internal Domain Domain
		{
			get { return domain; }
		}

		private static double ValidatePValue(double pVal)
		{
			if (double.IsNaN(pVal))
			{
				return double.NaN;
			}
			if (pVal < 0)
			{
				throw new PValueFunctionException("Resulting p-value is less than zero.");
			}
			if (pVal > 1)
			{
				throw new PValueFunctionException("Resulting p-value is larger than one.");
			}

			return pVal;
		}

		private double? TryCalculatePValueFunction(double x)
		{
			try
			{
				return CalculatePValueFunction(x);
			}
			catch (PValueFunctionException)
			{
				return null;
			}
		}

		internal double? TryCalculatePValue(double x)
		{
			try
			{
				return CalculatePValue(x);
			}
			catch (PValueFunctionException)
			{
				return null;
			}
		}

		protected abstract double CalculatePValueFunction(double x);

		[Elteno.Dxp.Internal.ProtectedAttribute]
		internal bool TryLookupLeftAndRightForPositiveDomain(double pValue, out double right, out double left)
		{
			// Only for domains starting at 0 or above. Right starts at -ln(p), for example about
			// 3.0 for p = 0.05, and doubles to 6.0, 12.0 and so on until its p-value is at most
			// pValue. An infinite bound returns false so the base doubling search runs instead.
			left = Domain.Left;
			if (left < 0)
			{
				left = double.NaN;
				right = double.NaN;
				return false;
			}
			right = -System.Math.Log(pValue);
			if (double.IsPositiveInfinity(right))
			{
				return false;
			}

			if (right == left)
			{
				return true;
			}

			while (CalculatePValue(right) > pValue && right < double.PositiveInfinity)
			{
				right *= 2;
			}

			if (double.IsPositiveInfinity(right))
			{
				return false;
			}

			return true;
		}
	}
}
