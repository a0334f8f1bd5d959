/*
 * Holds the shared Obsolete message for enum members that only the System.Drawing backend
 * supports.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Enums
{
    [DoNotUseOutsideAssembly]
    internal static class ObsoleteEnumValue
    {
        public const string Message = "Do not use. Only supported by the System.Drawing backend. Skia backend will throw!";
    }
}
