using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	[DoNotUseOutsideAssembly]
	internal static class LinearRegression
	{
		/// <summary>
		/// Calculate the y value that corresponds to the provided x value for the provided linear regression.
		/// <br />
		/// The value of 'Rscore' doesn't impact the y value calculation but only the fit to the dataset.
		/// </summary>
		/// <param name="a">Intercept on the Y axis.</param>
		/// <param name="b">Slope of the linear regression.</param>
		/// <param name="x">X value.</param>
		public static double CalculateFx(double a, double b, double x)
		{
			return a + b * x;
		}

		/// <summary>
		/// Do linear regression on xlist[] and yList[]
		/// </summary>
		/// <param name="x">array of x value</param>
		/// <param name="y">array of y value</param>
		/// <param name="a">Intercept on the Y axis.</param>
		/// <param name="b">Slope of the linear regression.</param>
		/// <param name="r">Coefficient of determination.</param>
		/// <returns>True if the linear regression could be fit. If false, a, b & r are 0.</returns>
		public static bool Fit(IList<double> x, IList<double> y, out double a, out double b, out double r)
		{
			if (x.Count != y.Count)
			{
				a = 0;
				b = 0;
				r = 0;
				return false;
			}
			else
			{
				return Fit(x, y, x.Count, out a, out b, out r);
			}
		}

		/// <summary>
		/// Do linear regression on xlist[] and yList[]
		/// </summary>
		/// <param name="x">array of x value</param>
		/// <param name="y">array of y value</param>
		/// <param name="count">Length of x and y array</param>
		/// <param name="a">Intercept on the Y axis.</param>
		/// <param name="b">Slope of the linear regression.</param>
		/// <param name="r">Coefficient of determination.</param>
		/// <returns>True if the linear regression could be fit. If false, a, b & r are 0.</returns>
		public static bool Fit(IList<double> x, IList<double> y, int count, out double a, out double b, out double r)
		{
			a = 0.0;
			b = 0.0;
			r = 0.0;

			// At least two points are needed to define a line.
			if (count < 2)
			{
				return false;
			}

			double sumx = 0.0; // sum of x     
			double sumy = 0.0; // sum of y     
			double sxx = 0.0; // sum for x^2   
			double syy = 0.0; // sum for y^2   
			double sxy = 0.0; // sum for x*y   

			int n = count;

			for (int i = 0; i < n; i++)
			{
				// accumulate sums    
				sumx += x[i];
				sumy += y[i];
			}

			double dn = n;
			double xbar = sumx / dn;
			double ybar = sumy / dn;

			// correct the sums for offset     
			for (int i = 0; i < n; i++)
			{
				double xt = x[i] - xbar;
				double yt = y[i] - ybar;
				sxx += xt * xt;
				syy += yt * yt;
				sxy += xt * yt;
				// This sum of (x - xbar) * y equals sxy, because the (x - xbar) terms sum to zero.
				b += xt * y[i];
			}

			// Vertical data (all x values nearly equal) has no finite slope. The slope is reported
			// as +infinity and a holds the common x position, not a y intercept, so CalculateFx
			// cannot be used on this result.
			if (FloatingPoint.AlmostEqual(sxx, 0.0))
			{
				b = double.PositiveInfinity;
				a = xbar;
				r = 1.0;
			}
			else
			{
				// final calculations     
				b = b / sxx;
				// This is ybar - b * xbar. For x {0,1,2} and y {1,3,5}: sxx = 2, b = 4/2 = 2, a =
				// (9 - 3*2)/3 = 1.
				a = (sumy - sumx * b) / dn;

				// A negligible syy or sxx counts as a perfect fit. This covers horizontal
				// data, where syy = 0 and would otherwise cause a division by zero below.
				if (FloatingPoint.AlmostEqual(1.0 + syy, 1.0) || FloatingPoint.AlmostEqual(1.0 + sxx, 1.0))
				{
					r = 1.0;
				}
				else
				{
					// This equals sxy^2 / (sxx * syy), which is R squared, in the range 0..1.
					r = b * b * sxx / syy;
				}
			}
			return true;
		}
	}
}
