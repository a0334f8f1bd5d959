/*
 * Provides one shared base-10 logarithmic transformer: Transform takes the base-10 logarithm, and
 * InverseTransform raises ten to that power to undo it.
 */
using System;

namespace Elteno.Dxp.Application.Filters
{
    [Serializable]
    class Log10Transformer : Transformer
    {
        private Log10Transformer() { }
        internal static readonly Log10Transformer SingletonInstance = new Log10Transformer();

        public double Transform(double x)
        {
            return Math.Log10(x);
        }

        public double InverseTransform(double x)
        {
            return Math.Pow(10, x);
        }
    }
}
