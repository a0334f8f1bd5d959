using System.Collections.Generic;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal.Utilities;
using IO = System.IO;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// This class is the main component to use for opening supported file types.
    /// </summary>
    internal class UserLevelPersistenceManager
    {
        private readonly PersistenceManager persistenceManager;
        private readonly LicenseManager licenseManager;

        public UserLevelPersistenceManager(PersistenceManager persistenceManager, LicenseManager licenseManager)
        {
            this.persistenceManager = persistenceManager;
            this.licenseManager = licenseManager;
        }

        /// <summary>
        /// Gets the underlying global <see cref="PersistenceManager"/> instance.
        /// </summary>
        public PersistenceManager GlobalPersistenceManager => persistenceManager;

        /// <summary>
        /// Determines if the extension of the specified file is supported or not.
        /// </summary>
        public bool CanOpen(string fileName, DocumentTypes supportedDocumentTypes) => persistenceManager.InternalCanOpen(fileName, licenseManager, supportedDocumentTypes);

        /// <summary>
        /// Opens the specified file.
        /// </summary>
        public IDocumentFile Open(string fileName) => persistenceManager.InternalOpen(new LocalFileHandle(fileName), licenseManager);

        public IDocumentFile Open(IFileHandle fileHandle) => persistenceManager.InternalOpen(fileHandle, licenseManager);

        /// <summary>
        /// Tries to opens the specified file.
        /// </summary>
        public bool TryOpen(IFileHandle fileHandle, out IDocumentFile documentFile) => persistenceManager.InternalTryOpen(fileHandle, licenseManager, out documentFile);

        /// <summary>
        /// Returns an array with all supported extensions.
        /// </summary>
        public SupportedFileExtension[] GetSupportedExtensions(DocumentTypes documentType) => persistenceManager.InternalGetSupportedExtensions(documentType, licenseManager);

        /// <summary>
        /// Gets a list of the distinct file extensions supported for the given document types.
        /// </summary>
        /// <returns>The supported file extensions, each listed once, in the order they were found.</returns>
        public List<string> GetFileExtensionFilter(DocumentTypes types)
        {
            // The dictionary is used only as a set for fast duplicate checks; its values are never
            // read.
            var knownExtensionsDict = new Dictionary<string, int>();
            var knownExtensionsList = new List<string>();

            // The list keeps the first-seen order, so extensions follow the order of the supported
            // types and each one appears once, even when several file types share it. For example,
            // types with {a, b} and {b, c} give a, b, c.
            foreach (var fileExtension in GetSupportedExtensions(types))
            {
                foreach (var ext in fileExtension.GetExtensions())
                {
                    if (!knownExtensionsDict.ContainsKey(ext))
                    {
                        knownExtensionsDict.Add(ext, 0);
                        knownExtensionsList.Add(ext);
                    }
                }
            }
            return knownExtensionsList;
        }
    }
}
