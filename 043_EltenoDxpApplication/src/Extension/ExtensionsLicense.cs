using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Features that use extensions.
    /// </summary>
    [DoNotUseOutsideAssembly]
    sealed class ExtensionsLicense
        : CustomLicense
    {
        /// <summary>
        /// Licensed functions that describe functionality that uses extensions.
        /// </summary>
        new public sealed class Functions
            : CustomLicense.Functions
        {
            /// <summary>
            /// A license limiting access to extensions.
            /// </summary>
            public static readonly LicensedFunction AccessToExtensionsRelay = AccessToExtensions;

            /// <summary>
            /// A license limiting access to authoring scripts.
            /// </summary>
            public static readonly LicensedFunction AuthorScriptsRelay = AuthorScripts;

            /// <summary>
            /// A license limiting access to the development of visualization mods.
            /// </summary>
            public static readonly LicensedFunction ModsDevelopmentRelay = ModsDevelopment;

            /// <summary>
            /// A license limiting access to local files for visualization mods.
            /// </summary>
            public static readonly LicensedFunction ModsLocalFileRelay = ModsLocalFile;

            /// <summary>
            /// A license limiting access to reading visualization mods from the library.
            /// </summary>
            public static readonly LicensedFunction ModsOpenFromLibraryRelay = ModsOpenFromLibrary;

            /// <summary>
            /// A license limiting access to writing visualization mods to the library.
            /// </summary>
            public static readonly LicensedFunction ModsSaveToLibraryRelay = ModsSaveToLibrary;

            /// <summary>
            /// A license limiting access to trusting mods.
            /// </summary>
            public static readonly LicensedFunction ModsUseTrustRelay = ModsUseTrust;

            /// <summary>
            /// A license limiting access to trusting external actions.
            /// </summary>
            public static readonly LicensedFunction ExternalActionUseTrustRelay = ExternalActionUseTrust;
        }
    }
}
