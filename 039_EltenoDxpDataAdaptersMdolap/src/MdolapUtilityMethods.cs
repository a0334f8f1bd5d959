using System.Globalization;
using System.Runtime.InteropServices;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
    internal static class MdolapUtilityMethods
    {
        /// <summary>
        /// Transforms a natural identifier to an MDX safe equivalent by escaping the closing square bracket and adding square brackets to it.
        /// </summary>
        /// <param name="naturalName">The natural name to transform.</param>
        /// <returns>An MDX safe identifier equivalent of the argument.</returns>
        public static string MakeMdxSafeName(this string naturalName)
        {
            // Only the closing bracket is doubled, so "Sales]2" becomes "[Sales]]2]".
            return string.Format(CultureInfo.InvariantCulture, "[{0}]", Strings.ReplaceOrdinal(naturalName, "]", "]]"));
        }

        /// <summary>
        /// Releases a COM object by calling System.Runtime.InteropServices.Marshal.ReleaseComObject if ReleaseObject is supported in the runtime.
        /// </summary>
        /// <param name="comObject">The com object.</param>
        public static void ReleaseComObject(object comObject)
        {
            // If ReleaseObject is supported in the runtime, try releasing this com object
            if (DotNetRuntime.IsWindows)
                Marshal.ReleaseComObject(comObject);
        }        
    }
}
