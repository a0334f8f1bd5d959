using Elteno.Dxp.Framework.License;
// ReSharper disable once CheckNamespace

namespace Elteno.Dxp.Framework.Licenses
{
    /// <summary>
    /// Provides access to the DraraNorLdm license and platform APIs.
    /// </summary>
    internal class DraraNorLdmLicense : Connectors
    {
        /// <summary>
        /// Constructs a license instance with the correct ID and name.
        /// </summary>
        public DraraNorLdmLicense()
        {
        }

        /// <summary>
        /// Provides access to the DraraNorLdm license functions.
        /// </summary>
        public sealed new class Functions : Connectors.Functions
        {
            ///<summary>
            /// License function for the DraraNor LDM connector.
            ///</summary>
            public static readonly LicensedFunction DraraNorLdmConnector = CreateLicensedFunction("draraNorLdmConnector",
                Properties.Resources.DraraNorLdmLicenseName);
        }
    }
}
