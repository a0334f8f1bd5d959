/*
 * Works out which library item types the add-data flow may offer. It collects the known types that
 * the current destination's document capabilities or the license checks rule out, then filters the
 * controller's supported types against that set. A new immutable set is built on each call.
 */
using System.Collections.Generic;
using static Elteno.Dxp.Application.Extension.CustomLicense;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Library = Elteno.Dxp.Framework.Library;

namespace Elteno.Dxp.Web {
    /// <summary>
    /// Extension methods for the <see cref="AddDataEngine"/>. These methods are intended only for internal use.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class AddDataEngineExtensions {
        /// <summary>
        /// Gets the currently supported <see cref="Library.InternalLibraryItemType"/>s for the currently
        /// active <see cref="CurrentAddDataInfo"/>.
        /// </summary>
        /// <param name="addDataEngine"> The target addDataEngine.</param>
        /// <returns>The supported <see cref="Library.InternalLibraryItemType"/>s.</returns>
        public static ImmutableSet<Library.InternalLibraryItemType> GetSupportedLibraryItemTypes(this AddDataEngine addDataEngine)
        {
            LicenseManager licenseManager = addDataEngine.Context.LicenseManager;
            HashSet<InternalLibraryItemType.KnownType> unsupportedTypes = new HashSet<InternalLibraryItemType.KnownType>();
            // The capabilities depend on the current destination, so a destination lacking the
            // Data document type blocks data tables even when the license allows opening from the
            // library.
            var destinationCapabilities = AddDataCapabilities.GetSupportedDocumentTypes(addDataEngine.CurrentAddDataInfo.DataDestination);

            if (!destinationCapabilities.HasFlag(Framework.Persistence.DocumentTypes.Data)
                || !LicensedFeatures.OpenFromLibrary.IsEnabled(licenseManager)) {
                unsupportedTypes.Add(InternalLibraryItemType.KnownType.DataTable);
            }

            // Mod source documents are excluded for the Information destination whatever the
            // license says.
            if (!licenseManager.IsEnabled(Functions.ModsOpenFromLibrary)
                || addDataEngine.CurrentAddDataInfo.DataDestination.Equals(DataDestination.Information)) {
                unsupportedTypes.Add(InternalLibraryItemType.KnownType.ModSourceDocument);
            }

            // This is read once and reused; each check below needs both the add-data license and
            // its own feature, so without that license all five types from here on are dropped.
            bool hasAddDataLicense = addDataEngine.HasAddDataLicense;
            if (!hasAddDataLicense || !LicensedFeatures.ExecuteDataFunctions.IsEnabled(licenseManager)) {
                unsupportedTypes.Add(InternalLibraryItemType.KnownType.DataFunction);
            }

            if (!hasAddDataLicense || !LicensedFeatures.OpenLibraryData.IsEnabled(licenseManager)) {
                unsupportedTypes.Add(InternalLibraryItemType.KnownType.DataFunctionTable);
            }

            // One feature governs both connection kinds, so they are always kept or dropped
            // together.
            if (!hasAddDataLicense || !LicensedFeatures.OpenLibraryDataConnection.IsEnabled(licenseManager)) {
                unsupportedTypes.Add(InternalLibraryItemType.KnownType.DataConnection);
                unsupportedTypes.Add(InternalLibraryItemType.KnownType.DataConnectionTable);
            }

            if (!hasAddDataLicense || !LicensedFeatures.OpenInformationLinks.IsEnabled(licenseManager)) {
                unsupportedTypes.Add(InternalLibraryItemType.KnownType.InformationModel);
            }

            ImmutableSetBuilder<Library.InternalLibraryItemType> builder = new ImmutableSetBuilder<Library.InternalLibraryItemType>();
            // Membership follows the controller's list, and unsupportedTypes only removes entries,
            // so a type not covered by any check above passes straight through.
            foreach (InternalLibraryItemType.KnownType type in addDataEngine.Context.AddDataController.SupportedLibraryTypes) {
                if (!unsupportedTypes.Contains(type)) {
                    builder.Add(InternalLibraryItemType.Get(type));
                }
            }

            return builder.Build();
        }
    }
}
