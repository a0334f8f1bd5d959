namespace Elteno.Dxp.Data.NumericDataSet.Computations.ReplaceEmpty
{
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal static class Interpolation
    {
        /// <summary>
        /// Returns null where the result is NaN or infinite.
        /// </summary>
        internal delegate double? InterpolationFunction(double x);

        internal static InterpolationFunction InterpolateLinear(double x1, double y1, double x2, double y2)
        {
            return delegate(double x)
            {
                double ret;
                // With x1 equal to x2 the slope would divide by zero; this returns y1 only when
                // both points are the same point and x is on it.
                if (x1 == x2 && x == x1 && y1 == y2) // We need this clause to deal with near vertical lines.
                    ret = y1;
                else
                {
                    // For a vertical segment with different y values the slope is infinite, so the
                    // result is NaN or infinite and becomes null.
                    double slope = (y2 - y1) / (x2 - x1);
                    double offset = y2 - slope * x2;
                    ret = offset + slope * x;
                }

                // Robust code that protects against Internal error: (-1) Simple expression error: NullArgumentException (code 3) in Function Exp.
                if (double.IsNaN(ret) || double.IsInfinity(ret))
                    return null;
                return ret;
            };
        }
    }
}
