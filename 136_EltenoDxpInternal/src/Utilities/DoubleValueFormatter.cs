/*
 * Formats with zero, one or two decimals in the UI culture: 12.34 gives "12", 3.456 gives "3.5",
 * and anything below 1, negatives included, gets two decimals.
 */
namespace Elteno.Dxp.Internal.Utilities
{
    internal static class DoubleValueFormatter
    {
        public static string Format(double x)
        {
            var nf = Localization.CurrentUICulture.NumberFormat;

            if (x >= 10)
            {
                return x.ToString("f0", nf);
            }

            if (x >= 1)
            {
                return x.ToString("f1", nf);
            }

            return x.ToString("f2", nf);
        }
	}
}
