namespace Elteno.Dxp.Internal.Utilities
{
    /// <summary>
    /// The licensed product that the installation is, named by ProductConstants.
    /// </summary>
    internal enum InstalledLicensedProductEnum
    {
        EltenoAnalytics,
        EltenoDataScience
    }
}
