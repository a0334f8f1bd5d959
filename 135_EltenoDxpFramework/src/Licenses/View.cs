using Elteno.Dxp.Framework.License;
// ReSharper disable once CheckNamespace

// ReSharper disable once InconsistentNaming

namespace Elteno.Dxp.Framework.Licenses
{
    /// <summary>
    /// Provides access to the View license and platform APIs.
    /// </summary>
    internal class View : Framework.License.License
    {

        /// <summary>
        /// Unlike the other licenses, the id here is a const, so it cannot be reassigned. That
        /// means the constructor, InstanceId and every View function always carry the same value.
        /// The name is static readonly and is read from resources once, when the type is
        /// initialized.
        /// </summary>
        const string LicenseId = "Elteno.Dxp.View";
        /// <summary>
        /// The name of this license
        /// </summary>
        static readonly string LicenseName = Framework.Properties.Resources.LicenseNameView;

        /// <summary>
        /// Constructs a license instance with the correct ID and name.
        /// </summary>
        public View()
            : base(LicenseId, LicenseName, string.Empty)
        {
        }

        /// <summary>
        /// Gets a license id that identifies a product with the capabilities of a View license.
        /// </summary>
        public static string InstanceId
        {
            // This returns the same const the constructor passes to the base class, so a caller
            // comparing ids matches a constructed View license.
            get { return LicenseId; }
        }

        /// <summary>
        /// Provides access to the View license functions.
        /// </summary>
        public new class Functions : Framework.License.License.Functions
        {
            /// <summary>
            /// Every View function is created through this overload, so each one is owned by View.
            /// That includes OpenFile, whose resource names carry the Professional prefix.
            /// </summary>
            static LicensedFunction CreateLicensedFunction(string id, string name, string description)
            {
                // Reading LicenseName here forces View's static initialization first, so the
                // resource-based name is already set when each function is created.
                return CreateLicensedFunction(id, name, description, LicenseId, LicenseName);
            }

            /// <summary>
            /// License function for Open Web Player.
            /// </summary>
            // ReSharper disable once InconsistentNaming
            public static readonly LicensedFunction OpenWebPlayer = CreateLicensedFunction("openWebPlayer", Framework.Properties.Resources.LicenseFeatureNameOpenWebPlayer, Framework.Properties.Resources.LicenseFeatureNameOpenWebPlayerDescription);

            /// <summary>
            /// License function for Create multiple views.
            /// </summary>
            public static readonly LicensedFunction CreateMultipleViews = CreateLicensedFunction("createMultipleViews", Framework.Properties.Resources.LicenseFeatureNameCreateMultipleViews, Framework.Properties.Resources.LicenseFeatureNameCreateMultipleViewsDescription);

            /// <summary>
            /// License function for Open from Library.
            /// </summary>
            public static readonly LicensedFunction OpenFromLibrary = CreateLicensedFunction("openFromLibrary", Framework.Properties.Resources.LicenseFeatureNameOpenFromLibrary, Framework.Properties.Resources.LicenseFeatureNameOpenFromLibraryDescription);

            /// <summary>
            /// License function for Open Linked Data
            /// </summary>
            public static readonly LicensedFunction OpenLinkedData = CreateLicensedFunction("openLinkedData", Framework.Properties.Resources.LicenseFeatureNameOpenLinkedData, Framework.Properties.Resources.LicenseFeatureNameOpenLinkedDataDescription);

            /// <summary>
            /// License function for Open File.
            /// </summary>
            public static readonly LicensedFunction OpenFile = CreateLicensedFunction("openFile", Framework.Properties.Resources.LicenseFeatureNameProfessionalOpenFile, Framework.Properties.Resources.LicenseFeatureNameProfessionalOpenFileDescription);

        }
    }
}
