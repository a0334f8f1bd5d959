using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
    /// Interface for immutable preferences.
	/// </summary>
	internal interface IImmutablePreferences
	{
        /// <summary>
        /// Whether some additional uri schemes should be whitelisted or not.
        /// </summary>
        bool AllowAdditionalUriSchemes { get; }

        /// <summary>
        /// List of additional uri schemes to whitelist.
        /// </summary>
        IList<string> AdditionalUriSchemes { get; }

        /// <summary>
        /// Whether a whitelist is in use or not.
        /// </summary>
        bool UseWhitelistForSecuritySensitiveUris { get; }

        /// <summary>
        /// Returns hash value calculated for current whitelist and uri schemes preferences. 
        /// Hash is null if whitelisting is disabled. Whitelist data persistency is preference specific.
        /// </summary>
        string WhiteListForSecuritySensitiveUrisHash { get; }

        /// <summary>
        /// Getter for whitelist information.
        /// </summary>
        IEnumerable<WhitelistedUriPattern> WhitelistForSecuritySensitiveUris { get; }

        /// <summary>
        /// Checks if a uri is whitelisted for security sensitive contexts.
        /// </summary>
        /// <param name="uri">Uri to check if it is allowed.</param>
        /// <param name="matches">If uri matches one or more Uri patterns in whitelist, the pattern that matches is set for parameter.</param>
        /// <returns>A value set to true if and only if the uri can be used in security sensitive context, otherwise false.</returns>
        bool IsAllowedInSecuritySensitiveContext(Uri uri, out IEnumerable<WhitelistUriMatch> matches);

        /// <summary>
        /// Indicate additional file extensions that can be accepted in security sensitive context. Default extensions which will
        /// always be allowed in security sensitive context where uri type is not known must still be listed in the preference.
        /// </summary>
        bool AllowAdditionalFileExtensions { get; }

        /// <summary>
        /// List of additional file extensions to allow in security sensitive context.
        /// </summary>
        IList<string> AdditionalFileExtensions { get; }

        /// <summary>
		/// Specifies if the Data Function trust check should be ignored or not. This is
		/// intended for verifications purposes only, as it will cripple the security
		/// of EltenoServer.
		/// </summary>
        bool IgnoreDataFunctionTrustCheck { get; }

        /// <summary>
        /// Indicates whether to use additional system types that should not allowed to be persisted.
        /// </summary>
        bool UseAdditionalSystemTypesNotAllowedToBePersisted { get; }

        /// <summary>
        /// Gets a list of additional system types that should not be allowed to be persisted.
        /// </summary>
        IList<string> AdditionalSystemTypesNotAllowedToBePersisted { get; }

        /// <summary>
        /// The contents of the page footer that will be displayed on each page during export.
        /// Can contain some special keywords that will be replaced, see the help topic on this subject
        /// for more information.
        /// </summary>
        string PageFooterForExports { get; }
    }
}
