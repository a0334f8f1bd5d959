using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Licenses
{
    /// <summary>
    /// Institutionalizes knowledge about which conceptual capabilities in Elteno relate to which licensed functions for the 
    /// Active Spaces feature.
    /// </summary>
    [EltenoInternal]
    public static class ActiveSpacesLicense
    {
        /// <summary>
        /// Functions related to ActiveSpaces.
        /// </summary>
        public static global::Elteno.Dxp.Framework.License.LicensedFunction ActiveSpaces => Professional.Functions.ActiveSpaces;
    }
}
