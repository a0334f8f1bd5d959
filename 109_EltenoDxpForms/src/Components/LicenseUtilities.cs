using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// LicenseUtilities
    /// </summary>
    /// <exclude/>
    [DoNotUseOutsideAssembly]
    internal static class LicenseUtilities
    {
        /// <summary>
        /// Returns whether advanced visualization is available under the license.
        /// </summary>
        internal static bool IsAdvancedVisualizationPropertiesAvailable(LicenseManager licenseManager)
        {
            // Each check is read from the license manager on every call, and nothing is cached
            // here.
            return licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties);
        }

        /// <summary>
        /// Returns whether the CopyData command is available
        /// </summary>
        internal static bool IsCopyAvailable(LicenseManager licenseManager)
        {
            // Copying counts as data export for licensing.
            return licenseManager.IsEnabled(LicensedFeatures.ExportData);
        }

        /// <summary>
        /// Returns whether the CloseTool command is available for the given view.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static bool IsClosePanelAvailable(VisualContent visualContent, LicenseManager licenseManager)
        {
            // The license check belongs to the visual's factory, so each visual type decides for
            // itself whether its panel can be closed.
            return visualContent.GetFactory().IsLicensed(licenseManager);
        }
    }
}
