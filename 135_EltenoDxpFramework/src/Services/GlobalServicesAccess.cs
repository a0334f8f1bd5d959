/*
 * Holds the single global service registry in a static field that must be set during setup before
 * any read.
 */
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Services
{
    internal static class GlobalServicesAccess
    {
        private static GlobalServiceRegistry globalServices = null;
        internal static GlobalServiceRegistry GlobalServiceProvider
        {
            get
            {
                // Reading before the setter has run, or after null was assigned, throws instead of
                // returning null.
                if (globalServices == null)
                    throw new ApplicationSetupException("Trying to access the global services before setup is finished.");

                return globalServices;
            }
            set
            {
                globalServices = value;
            }
        }
    }
}
