/*
 * Small array helpers for converting numeric results and rewriting names.
 */
using System;

namespace Tibco.SplusServer.Api.Domain
{
    public static class DataConversionUtil
    {
        public static int[] ToIntArray(double[] doubleArray)
        {
            int[] intArray = new int[doubleArray.Length];
            for (int i = 0; i < intArray.Length; i++)
            {
                if (double.IsNaN(doubleArray[i]))
                {
                    // NaN has no int value, so int.MaxValue stands in for it; other values
                    // truncate toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
                    intArray[i] = int.MaxValue;
                }
                else
                {
                    intArray[i] = (int)doubleArray[i];
                }
            }
            return intArray;
        }

        /// <summary>
        /// Rewrites the array in place, e.g. "a_b" becomes "a.b"; a null array is ignored.
        /// </summary>
        public static void ConvertUnderscoreToDot(params String[] stringArray)
	    {
            if (stringArray != null)
            {
                for (int j = 0; j < stringArray.Length; j++)
                {
                    String element = stringArray[j];
                    stringArray[j] = element.Replace('_', '.');
                }
            }
	    }
    }
}
