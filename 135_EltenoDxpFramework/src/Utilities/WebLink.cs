using Elteno.Dxp.Shared;
namespace Elteno.Dxp.Framework.Utilities
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;
    using log4net;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Preferences;
    using Elteno.Dxp.Internal;
    using Properties = Elteno.Dxp.Framework.Properties.Resources;

    /// <summary>
    /// Contains methods and constants for handling hyperlinks.
    /// </summary>
    internal static class WebLink
    {
        #region Uri schemes

        /// <summary>
        /// The "melbeno" link scheme.
        /// </summary>
        public const string UriSchemeMelbeNo = "melbeno";

        /// <summary>
        /// The "elteno" link scheme.
        /// </summary>
        public const string UriSchemeElteno = "elteno";
        #endregion

        /// <summary>
        /// Encodes a provided string using the same rules which apply to URL encoding, with some alterations for
        /// usage as a parameter of an URL instead of the whole url. "/" and " " are kept instead of "%2F" and "%20".
        /// </summary>
        /// <param name="parameter">Parameter to encode.</param>
        public static string EncodeUrlParameter(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                return parameter;
            }

            // The data-escaped form is partly reversed, so "a b/c" becomes "a b/c" instead of
            // "a%20b%2Fc".
            return EncodeUrl(parameter).ReplaceOrdinal("%2F", "/").ReplaceOrdinal("%20", " ");
        }

        /// <summary>
        /// Encodes a provided string using the same rules which apply to URL encoding. For avoiding browser compatibility issues, use <see cref="EncodeUrlParameter"/> to encode your parameters and then use this method to encode the whole url
        /// </summary>
        /// <param name="url">URL to encode.</param>
        public static string EncodeUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            return Uri.EscapeDataString(url);
        }

        /// <summary>
        /// Converts the URL representation in the given string back to its normal form.
        /// </summary>
        /// <param name="url">URL to decode</param>
        public static string DecodeUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            return Uri.UnescapeDataString(url);
        }

        /// <summary>
        /// Open web link. Uses the os default associated application.
        /// </summary>
        /// <param name="address">Address.</param>
        public static void Open(string address)
        {
            // An invalid or unparsable address is dropped without any log entry.
            if (Validate(address))
            {
                Open(new Uri(address));
            }
        }

        /// <summary>
        /// Opens provided URI. Uses the os default associated application.
        /// </summary>
        /// <param name="uri">URI to open</param>
        public static void Open(Uri uri)
        {
            Open(uri, AnalysisServices.GetService<IImmutablePreferences>());
        }

        /// <summary>
        /// Opens provided URI. Uses the os default associated application.
        /// </summary>
        /// <param name="uri">URI to open</param>
        /// <param name="preferences">preferences to use for file opening</param>
        public static void Open(Uri uri, IImmutablePreferences preferences)
        {
            // Opening requires the target to exist, unlike Validate's default of false.
            if (Validate(uri, preferences, out var validationFailedReason, true))
            {
                string fileName;
                if (uri.Scheme == Uri.UriSchemeFile)
                {
                    fileName = uri.LocalPath;
                    // Null characters are removed before the path is handed to the shell. The
                    // warning logs the path after removal.
                    if (fileName.ContainsOrdinal("\0"))
                    {
                        fileName = fileName.ReplaceOrdinal(new string('\0', 1), string.Empty);
                        Log.WarnFormat(CultureInfo.InvariantCulture, "Attempt to open file '{0}' with a null character in the path.", new object[] { fileName });
                    }
                }
                else if (uri.Scheme == Uri.UriSchemeMailto || uri.Scheme == UriSchemeMelbeNo || uri.Scheme == UriSchemeElteno)
                {
                    // These schemes are passed as the original text so that their custom encoding
                    // is not rewritten by Uri normalization.
                    fileName = uri.OriginalString;
                }
                else
                {
                    fileName = uri.AbsoluteUri;
                }

                try
                {
                    // With the "open" verb, the OS-associated handler decides what runs, which is
                    // why the scheme and extension checks come first. Only Win32Exception is
                    // caught.
                    Process.Start(new ProcessStartInfo(fileName) { Verb = "open" });
                }
                catch (Win32Exception ex)
                {
                    Log.Error("Failed to open '" + fileName + "'", ex);
                }
            }
            else
            {
                Log.Info("Tried to open invalid uri. Reason: " + validationFailedReason.Printf("uri", uri));
            }
        }

        /// <summary>
        /// Validates an address.
        /// </summary>
        /// <param name="address">Address.</param>
        /// <returns><c>true</c> if address is valid.</returns>
        public static bool Validate(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            try
            {
                return Validate(new Uri(address));
            }
            catch (UriFormatException)
            {
                // Silently swallow for now.
            }

            return false;
        }

        /// <summary>
        /// Validates a URI.
        /// </summary>
        /// <param name="uri">URI to validate.</param>
        /// <returns><c>true</c> if URI is valid.</returns>
        public static bool Validate(Uri uri)
        {
            return Validate(uri, out _);
        }

        /// <summary>
        /// Validates a URI using <see cref="SessionOverrides.ImmutablePreferences"/> as preferences.
        /// </summary>
        /// <param name="uri">URI to validate.</param>
        /// <param name="reasonForNotValid">Contains the reason why URI is not valid.</param>
        /// <returns><c>true</c> if URI is valid.</returns>
        public static bool Validate(Uri uri, out string reasonForNotValid)
        {
            // When there are no current overrides, preferences is null, so only built-in schemes
            // and .html/.htm files pass.
            return WebLink.Validate(uri, SessionOverrides.CurrentOverrides?.ImmutablePreferences, out reasonForNotValid, false);
        }

        /// <summary>
        /// Validates a URI.
        /// </summary>
        /// <param name="uri">URI to validate.</param>
        /// <param name="preferences">Preferences</param>
        /// <returns><c>true</c> if URI is valid.</returns>
        public static bool Validate(Uri uri, IImmutablePreferences preferences)
        {
            return Validate(uri, preferences, out _);
        }

        /// <summary>
        /// Validates a URI using the provided preferences.
        /// </summary>
        /// <param name="uri">URI to validate.</param>
        /// <param name="preferences">Preferences</param>
        /// <param name="reasonForNotValid">Contains the reason why URI is not valid.</param>
        /// <param name="blockNonExistingFile">If true it checks that the provided file or directory allready exists.</param>
        /// <returns><c>true</c> if URI is valid.</returns>
        public static bool Validate(Uri uri, IImmutablePreferences preferences, out string reasonForNotValid, bool blockNonExistingFile = false)
        {
            reasonForNotValid = string.Empty;
            if (!uri.IsAbsoluteUri)
            {
                reasonForNotValid = Properties.WebLinkValidation_UriNotAbsolute;
                return false;
            }

            // Scheme comparison here is ordinal and case-sensitive; Uri lowercases its scheme, so
            // this matches.
            if (uri.Scheme == Uri.UriSchemeHttp ||
                uri.Scheme == Uri.UriSchemeHttps
                || uri.Scheme == Uri.UriSchemeMailto
                || uri.Scheme == UriSchemeMelbeNo
                || uri.Scheme == UriSchemeElteno)
            {
                return true;
            }

            if (uri.Scheme == Uri.UriSchemeFile)
            {
                var fileExtension = string.Empty;
                try
                {
                    // The extension is taken from the last URI segment, so a trailing slash gives
                    // an empty extension, which no built-in entry matches.
                    fileExtension = Path.GetExtension(uri.Segments[uri.Segments.Length - 1]);
                }
                catch (ArgumentException)
                {
                    // if uri.Segments[uri.Segments.Length - 1] contains chars that are illegal on some os then
                    // Path.GetExtension will raise an exception.
                }
                var isSymLink = false;
                var doesFileOrFolderExist = false;
                try
                {
                    var fileName = uri.LocalPath.ReplaceOrdinal(new string('\0', 1), string.Empty);
                    var fileInfo = new FileInfo(fileName);
                    // FileInfo.Exists and File.Exists are both false for a directory, which is
                    // then checked separately below.
                    if (fileInfo.Exists && File.Exists(fileName))
                    {
                        doesFileOrFolderExist = true;
                        if (fileInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
                        {
                            // A reparse point replaces the real extension, so a link to an .html
                            // file matches only if ".symlink" is itself listed as allowed.
                            fileExtension = ".symlink";
                            isSymLink = true;
                        }
                    }
                    else if (Directory.Exists(fileName))
                    {
                        doesFileOrFolderExist = true;
                    }
                }
                catch (Exception ex) when (ex is SecurityException || ex is ArgumentException || ex is UnauthorizedAccessException || ex is PathTooLongException || ex is NotSupportedException)
                {
                    // Inspecting paths such as "C:\Pagefile.Sys" may trigger SecurityException, ArgumentException
                    // or UnauthorizedAccessException.
                    Log.InfoFormat("The file Uri '{0}' is not valid: {1}", uri, ex.Message);
                }

                // This check runs before the extension checks, so with blocking on, a missing file
                // fails even when its extension is allowed.
                if (blockNonExistingFile && !doesFileOrFolderExist)
                {
                    reasonForNotValid = Properties.WebLinkValidation_FileDoesNotExist;
                    return false;
                }

                foreach (var allowedFileExtension in AllowedFileExtensions)
                {
                    if (string.Equals(fileExtension, allowedFileExtension, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }

                if (preferences != null && preferences.AllowAdditionalFileExtensions)
                {
                    var allowedFileExtensions = preferences.AdditionalFileExtensions;
                    // When additional extensions are allowed but the list is null or empty, every
                    // extension passes.
                    if (allowedFileExtensions == null || allowedFileExtensions.Count == 0)
                    {
                        return true;
                    }

                    foreach (var allowedFileExtension in allowedFileExtensions)
                    {
                        if (string.Equals(fileExtension, allowedFileExtension, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }

                Log.InfoFormat("Preferences does not specify that '{0}' is an allowed file extension.", fileExtension);

                reasonForNotValid = isSymLink ? Properties.WebLinkValidation_SymlinkNotAllowed : Properties.WebLinkValidation_FileExtensionNotAllowed;
                return false;
            }

            if (preferences != null)
            {
                if (preferences.AllowAdditionalUriSchemes)
                {
                    var allowedUriSchemes = preferences.AdditionalUriSchemes;
                    // In the same way, an empty or null scheme list with the flag set accepts any
                    // scheme.
                    if (allowedUriSchemes == null || allowedUriSchemes.Count == 0)
                    {
                        return true;
                    }

                    foreach (var allowedUriScheme in allowedUriSchemes)
                    {
                        if (uri.Scheme.Equals(allowedUriScheme, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }

                Log.InfoFormat("Preferences does not specify that '{0}' is an allowed uri scheme.", uri.Scheme);
            }

            reasonForNotValid = Properties.WebLinkValidation_UriSchemaNotAllowed;

            return false;
        }

        private static readonly string[] AllowedFileExtensions = { ".html", ".htm" };
        private static readonly ILog Log = LogManager.GetLogger(typeof(WebLink));
    }
}
