using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Services;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// Remaps the ids of dependency library entries. It is used in case the same adunit/report is uploaded
    /// multiple times, then each instance needs to refer to separate dependency library entries.
    /// This requires support from the server (5.5.0.10)
    /// This object is single-thread only.
    /// </summary>
    internal class LibraryEntryRedirector
    {
        /// <summary>
        /// Redirections are logged at Info level, once per redirected id.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LibraryEntryRedirector));

        /// <summary>
        /// The minimum version of Elteno Server the upload-time dependency remapping feature requires.
        /// </summary>
        private static readonly Version MinumumServerVersion = new Version(29, 1, 0, 10);

        /// <summary>
        /// Maps original library entry ids to current ones; ids that are not in the map pass
        /// through unchanged.
        /// </summary>
        private readonly Dictionary<Guid, Guid> mapping;

        /// <summary>
        /// Creates a redirector with no mappings.
        /// </summary>
        public LibraryEntryRedirector()
        {
            mapping = new Dictionary<Guid, Guid>();
        }

        private LibraryEntryRedirector(Dictionary<Guid, Guid> mapping)
        {
            this.mapping = mapping;
        }

        /// <summary>
        /// Returns a remapper for a library entry about to be uploaded. It creates remappings for those dependencies
        /// that are already in use by other documents/uploaders/etc.
        /// </summary>
        public static LibraryEntryRedirector CreateForLibraryEntry(InternalLibraryManager internalLibraryManager, Guid libraryEntryId)
        {
            // If there is no connectivity service, there's no library, and no need for redirector.
            ConnectivityService connectivityService = internalLibraryManager.ConnectivityService;

            // No connection at all, no need for a redirector.
            if (connectivityService == null)
            {
                return new LibraryEntryRedirector();
            }

            // We're not connected to a server, redirection is not needed.
            ServerInformation server = connectivityService.Server;
            // A server older than MinumumServerVersion cannot remap ids, so an empty redirector is
            // used and every id stays as it is.
            if (server == null || server.TechnicalVersion.CompareTo(MinumumServerVersion) < 0)
            {
                return new LibraryEntryRedirector();
            }

            Dictionary<Guid, Guid> remapDependencies;
            try
            {
                // A LibraryException is treated as "no remapping" instead of failing the upload.
                remapDependencies = internalLibraryManager.ListRemappedDependencies(libraryEntryId);
            }
            catch (LibraryException)
            {
                // Stop-gap until we get a propper check for redirectablitity.
                return new LibraryEntryRedirector();
            }

            return new LibraryEntryRedirector(remapDependencies);
        }

        /// <summary>
        /// Returns a mapper that was saved in an adunit or report xml file. This restores remappings
        /// for library items already in use by other adunits or reports.
        /// </summary>
        public static LibraryEntryRedirector CreateFromXml(XmlDocument xmlDocument)
        {
            var remappings = new Dictionary<Guid, Guid>();

            foreach (XmlElement element in xmlDocument.SelectElements("dependencies/dependency"))
            {
                Guid originalLibraryEntryId = element.ReadElementGuid("original-item-id");
                Guid currentLibraryEntryId = element.ReadElementGuid("current-item-id");
                // If an original id appears more than once, the last dependency element wins.
                remappings[originalLibraryEntryId] = currentLibraryEntryId;
            }

            return new LibraryEntryRedirector(remappings);
        }

        /// <summary>
        /// Returns the redirector associated with the streaming context.
        /// May return a dummy object, never null.
        /// </summary>
        public static LibraryEntryRedirector GetRedirector(StreamingContext context)
        {
            // Outside a DeserializationContext, an empty redirector is returned, so callers never
            // get null.
            var deserializationContext = context.Context as DeserializationContext;
            if (deserializationContext == null)
            {
                return new LibraryEntryRedirector();
            }

            return deserializationContext.LibraryEntryRedirector;
        }

        /// <summary>
        /// Returns the redirected library entry id of a given library entry id.
        /// </summary>
        public bool TryRedirect(Guid originalLibraryEntryId, out Guid newLibraryEntryId)
        {
            if (mapping.TryGetValue(originalLibraryEntryId, out newLibraryEntryId))
            {
                Logger.InfoFormat("Redirected library entry {0} to {1}", originalLibraryEntryId, newLibraryEntryId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the redirected library entry id of a given library entry id.
        /// </summary>
        public Guid Redirect(Guid libraryEntryId)
        {
            Guid result;
            return TryRedirect(libraryEntryId, out result) ? result : libraryEntryId;
        }

        /// <summary>
        /// Returns the redirected library entry id of a given library entry id.
        /// </summary>
        public List<Guid> Redirect(List<Guid> libraryEntryIds)
        {
            var result = new List<Guid>();
            foreach (Guid libraryEntryId in libraryEntryIds)
            {
                result.Add(Redirect(libraryEntryId));
            }

            return result;
        }

        /// <summary>
        /// Returns the redirected library entry id of a given library entry id.
        /// </summary>
        public string Redirect(string libraryEntryId)
        {
            Guid actualGuid;
            Guid redirectedGuid;
            // Strings that do not parse as a Guid, or that have no mapping, are returned
            // unchanged. A redirected id comes back in the default "D" format, which may differ
            // from the input's format.
            if (Guid.TryParse(libraryEntryId, out actualGuid) && TryRedirect(actualGuid, out redirectedGuid))
            {
                return redirectedGuid.ToString();
            }

            return libraryEntryId;
        }

        /// <summary>
        /// Remaps any number of library entries ids that the string contains. Note that, while the
        /// dependency XML files in analyis app files and report files would contain the remapped entry
        /// ids, some applications may use Elteno's persistence APIs to save entry ids, for instance
        /// in properties of visualizations. This method is used when restoring entry ids from such
        /// properties.
        /// </summary>
        public string RedirectIdentifiersInText(string mayContainLibraryEntryIds)
        {
            // Every Guid-shaped substring is redirected on its own, and the rest of the text is
            // kept.
            return GuidConverter.GuidRegexNoStartEnd.Replace(mayContainLibraryEntryIds, m => Redirect(m.Value));
        }
    }
}
