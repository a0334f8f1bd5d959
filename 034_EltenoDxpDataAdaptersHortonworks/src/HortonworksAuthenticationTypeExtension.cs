/*
 * Maps each HortonworksAuthenticationType member to its display text from the adapter's localized
 * resources. Any unmapped value raises an exception rather than returning empty text.
 */
using System;
using Elteno.Dxp.Data.Adapters.Hortonworks.Properties;
using EltenoResources = Elteno.Dxp.Data.Adapters.Hortonworks.Properties.Resources;

namespace Elteno.Dxp.Data.Adapters.Hortonworks
{
    /// <summary>
    /// Custom attributes for HortonworksAuthenticationType
    /// </summary>
    internal static class HortonworksAuthenticationTypeExtension
    {

        public static string ToLocalizedString(this HortonworksAuthenticationType me)
        {
            switch (me)
            {
                case HortonworksAuthenticationType.NoAuthentication:
                    return EltenoResources.NoAuthentication;

                case HortonworksAuthenticationType.Kerberos:
                    return EltenoResources.KerberosAuthentication;

                case HortonworksAuthenticationType.UserName:
                    return EltenoResources.UserNameAuthentication;

                case HortonworksAuthenticationType.UserNamePassword:
                    return EltenoResources.UsernamePasswordAuthentication;

                case HortonworksAuthenticationType.AzureHdInsight:
                    return EltenoResources.AzureHDInsightAuthentication;

                default:
                    // Values outside the five handled members, such as an integer cast to the
                    // enum, land here. Any new enum member therefore needs its own case.
                    throw new InvalidOperationException("Invalid enum value: " + me);
            }
        }
    }
}
