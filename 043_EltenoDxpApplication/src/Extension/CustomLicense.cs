using System;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Base class for custom licenses. Extensions may use and/or extend License if necessary. Otherwise
    /// any license is valid to use the components from the API.
    /// </summary>
    [ApiExtendable]
    [ApiVersion("2.0")]
    public abstract class CustomLicense : Framework.License.License
    {
        /// <summary>
        /// Set of license functions for extensions. Defines the public license functions on the license component.
        /// </summary>
        [ApiExtendable]
        [ApiVersion("2.0")]
        public new abstract class Functions: Framework.License.License.Functions
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            [ApiVersion("2.0")]
            protected Functions()
            {
            }

            /// <summary>
            /// Factory method for creating licensed functions. Convenience method that uses the extensions "Extended features"
            /// license definition.
            /// </summary>
            /// <param name="id">The unique ID for this license function. No other license function may have the same ID.</param>
            /// <param name="name">The name of the feature, typically a few words. This shows up in for example a licensing dialog box.</param>
            /// <param name="description">Description of the feature, typically one sentence or two.</param>
            /// <returns>A new licensed function, which hopefully is cached by the caller.</returns>
            [ApiVersion("2.0")]
            protected static LicensedFunction CreateLicensedFunction(string id, string name, string description)
            {
                // This ties every extension function to the extensions license id and name, so
                // subclasses cannot attach functions to another license through this overload.
                return CreateLicensedFunction(id, name, description, LicenseId, licenseName);
            }

            /// <summary>
            /// License to use extended features.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly LicensedFunction AccessToExtensions = CreateLicensedFunction("access_to_extensions", Resources.LicenseFeatureNameExtensions, string.Empty);

            /// <summary>
            /// License to author data function scripts to extend the application.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly LicensedFunction AuthorScripts = CreateLicensedFunction("author_script", Resources.LicenseFeatureNameAuthorScripts, Resources.LicenseFeatureDescriptionAuthorScripts);

            /// <summary>
            /// License to create mods based on mod content
            /// </summary>
            [ApiVersion("11.0.0")]
            public static readonly LicensedFunction ModsDevelopment = CreateLicensedFunction("mods_development", Resources.LicenseFeatureNameModsDevelopment, Resources.LicenseFeatureDescriptionModsDevelopment);

            /// <summary>
            /// License to use mod content that can be distributed outside of the Elteno Installation. Either over a network location or on local machines.
            /// </summary>
            [ApiVersion("11.0.0")]
            public static readonly LicensedFunction ModsLocalFile = CreateLicensedFunction("mods_local_file", Resources.LicenseFeatureNameModsLocalFile, Resources.LicenseFeatureDescriptionModsLocalFile);

            /// <summary>
            /// A license to load mod content from Elteno Library. Mod content can be stored in Elteno Library.
            /// </summary>
            [ApiVersion("11.0.0")]
            public static readonly LicensedFunction ModsOpenFromLibrary = CreateLicensedFunction("mods_open_library", Resources.LicenseFeatureNameModsOpenFromLibrary, Resources.LicenseFeatureDescriptionModsOpenFromLibrary);

            /// <summary>
            /// A license to save mod content to Elteno Library. Mod content can be stored in Elteno Library.
            /// </summary>
            [ApiVersion("11.0.0")]
            public static readonly LicensedFunction ModsSaveToLibrary = CreateLicensedFunction("mods_save_library", Resources.LicenseFeatureNameModsSaveToLibrary, Resources.LicenseFeatureDescriptionModsSaveToLibrary);

            /// <summary>
            /// A license to turn off the security check for mod content from both local files and Elteno Library. This license will imply <see cref="ModsLocalFile"/> and <see cref="ModsOpenFromLibrary"/>.
            /// </summary>
            [ApiVersion("11.0.0")]
            public static readonly LicensedFunction ModsUseTrust = CreateLicensedFunction("mods_use_trust", Resources.LicenseFeatureNameModsUseTrust, Resources.LicenseFeatureDescriptionModsUseTrust);

            /// <summary>
            /// A license to turn off the security check for external actions from both data function scripts and local files and Elteno Library.
            /// </summary>
            [ApiVersion("12.0.0")]
            public static readonly LicensedFunction ExternalActionUseTrust = CreateLicensedFunction("external_actions_use_trust", Resources.LicenseFeatureNameExternalActionUseTrust,Resources.LicenseFeatureDescriptionExternalActionUseTrust);
        }

        /// <summary>
        /// A const is compiled into its uses, so it is available while the Functions static fields
        /// are still being initialized.
        /// </summary>
        private const string LicenseId = "Elteno.Dxp.Extensions";
        /// <summary>
        /// Loaded from resources once, when CustomLicense is first initialized.
        /// </summary>
        private static readonly string licenseName = Resources.LicenseNameExtensions;

        /// <summary>
        /// Constructor.
        /// </summary>
        [ApiVersion("2.0")]
        protected CustomLicense() : base(LicenseId, licenseName, string.Empty)
        {
        }

        /// <summary>
        /// Compares two arbitrary license functions. Both functions must be non-null.
        /// </summary>
        /// <param name="lf1">Non-null.</param>
        /// <param name="lf2">Non-null.</param>
        /// <returns>Negative if <paramref name="lf1"/> is considered "before" lf2 (is "stronger than"), zero if the functions are considered equal, positive if <paramref name="lf1"/> is after lf2 (is "weaker than").</returns>
        public sealed override int Compare(LicensedFunction lf1, LicensedFunction lf2)
        {
            // Null arguments are rejected here, before Equals is called on lf1.
            Robustness.ValidateArgumentNotNull(nameof(lf1), lf1);
            Robustness.ValidateArgumentNotNull(nameof(lf2), lf2);

            // AccessToExtensions always sorts before every other function. For example,
            // Compare(AccessToExtensions, AuthorScripts) returns -1, and the reverse returns 1.
            if (lf1.Equals(Functions.AccessToExtensions) && !lf2.Equals(Functions.AccessToExtensions))
            {
                return -1;
            }
            if (!lf1.Equals(Functions.AccessToExtensions) && lf2.Equals(Functions.AccessToExtensions))
            {
                return 1;
            }
            // Ordinal comparison of the name joined with the id. Two functions whose names and ids
            // split the same text differently, such as "ab"+"c" and "a"+"bc", compare as equal
            // (0).
            return string.CompareOrdinal(lf1.Name + lf1.Id, lf2.Name + lf2.Id);
        }
    }
}
