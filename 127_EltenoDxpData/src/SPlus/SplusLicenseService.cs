/*
 * Decides whether a statistics server connection counts as licensed. The two-argument overload
 * also accepts any server whose configuration reports the Standard server type.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.SPlus
{
    [DoNotUseOutsideAssembly]
    internal class SplusLicenseService
    {

        public static bool GetIsLicensed(SplusLicenseService licenseService, FunctionClient functionClient)
        {
            return ((licenseService != null) && GetIsLicensed(functionClient)) || functionClient.IsStandardServer;
        }

        public static bool GetIsLicensed(FunctionClient functionClient)
        {
                return true;
        }
    }
}
