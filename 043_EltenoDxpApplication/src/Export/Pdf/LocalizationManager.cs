/*
 * Turns PDF export setting enum values into display text. It builds a resource key from a fixed
 * prefix and the value's name, then reads that key from the application's resource table in the
 * current UI culture. Each public method does the same lookup for a different setting type. A key
 * with no resource gives an empty string rather than null.
 */
using System.Globalization;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Application.Export.Pdf.Settings;

namespace Elteno.Dxp.Application.Export.Pdf {
    /// <summary>
    /// Manages the localization of PDF export settings data.
    /// </summary>
    internal static class LocalizationManager {
        private const string PdfExportPrefix = "PdfExport";
        private const string ResourcePath = "Elteno.Dxp.Application.Properties.Resources";

        /// <summary>
        /// A new ResourceManager over this assembly's resources is created on each access rather
        /// than cached.
        /// </summary>
        private static System.Resources.ResourceManager GetResourceManager { get { return new System.Resources.ResourceManager(ResourcePath, Assembly.GetExecutingAssembly()); } }

        public static string GetLocalizedTextForExportScope(ExportScope exportScope) {
            // The key is the prefix joined to the enum member's name, so a member named A4 would
            // look up PdfExportA4; a missing key gives null, returned here as an empty string.
            return LookUpAndValidateResource(PdfExportPrefix + exportScope) ?? string.Empty;
        }

        public static string GetLocalizedTextForGraphicsMode(Settings.GraphicsMode graphicsMode) {
            return LookUpAndValidateResource(PdfExportPrefix + graphicsMode) ?? string.Empty;
        }

        public static string GetLocalizedTextForPageSize(PaperSize paperSize) {
            return LookUpAndValidateResource(PdfExportPrefix + paperSize) ?? string.Empty;
        }

        public static string GetLocalizedTextForPageOrientation(PageOrientation pageOrientation) {
            return LookUpAndValidateResource(PdfExportPrefix + pageOrientation) ?? string.Empty;
        }

        public static string GetLocalizedTextForHeaderFooterSectionType(Settings.HeaderFooterSectionType sectionType) {
            return LookUpAndValidateResource(PdfExportPrefix + sectionType) ?? string.Empty;
        }

        private static string LookUpAndValidateResource(string resourceString) {
            // The culture is read from the calling thread at call time, and ResourceManager falls
            // back to parent and neutral cultures when that culture has no entry.
            CultureInfo currentCultureInfo = Thread.CurrentThread.CurrentUICulture;
            return GetResourceManager.GetString(resourceString, currentCultureInfo);
        }
    }
}
