/*
 * Writes embedded certificate contents to temporary files on demand and returns their paths,
 * reusing one file per embedded certificate. Reads and updates of the path map lock on the map,
 * while the file checks and writes run outside the lock. Dispose deletes the files the map points
 * to at that moment.
 */
using System;
using System.IO;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;
using log4net;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Certificate File Manager.
    /// </summary>
    internal class CertificateFileManager : ICertificateFileManager
    {
        #region Constants

        private const string TemporaryFilePrefix = "con-ecf-";

        private const string TemporaryFileExtension = ".cf";

        #endregion

        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(CertificateFileManager));

        private readonly Dictionary<EmbeddedCertificateFile, string> tempFileMappings = new Dictionary<EmbeddedCertificateFile, string>();

        #endregion

        #region Methods

        /// <summary>
        /// Dispose internal resources.
        /// </summary>
        public void Dispose()
        {
            List<string> values;
            // The paths are copied under the lock so that the disk deletions run without holding
            // it.
            lock (this.tempFileMappings)
            {
                values = new List<string>(this.tempFileMappings.Values);
            }

            foreach (string tempFile in values)
            {
                // Errors are swallowed per file, so a file that can't be deleted doesn't stop the
                // remaining files from being removed.
                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Get or create a certificate file for the provided embedded certificate file.
        /// </summary>
        /// <param name="embeddedCertificateFile">Certificate file contents.</param>
        /// <returns>Certificate File path.</returns>
        public string GetOrCreateCertificateFile(EmbeddedCertificateFile embeddedCertificateFile)
        {
            string tempFile;
            bool hasCertificateFileInCache;
            lock (this.tempFileMappings)
            {
                hasCertificateFileInCache = this.tempFileMappings.TryGetValue(embeddedCertificateFile, out tempFile);
            }

            // A cached path is reused only if its file still exists. If the file was removed, a
            // fresh file is written and its path replaces the old mapping below.
            if (hasCertificateFileInCache && File.Exists(tempFile))
            {
                return tempFile;
            }

            try
            {
                tempFile = InternalIOUtilities.CreateEmptyTempFile(TemporaryFilePrefix, TemporaryFileExtension);
                File.WriteAllBytes(tempFile, embeddedCertificateFile.Contents);
            }
            catch (Exception exception)
            {
                string message = "Unable to create temporary certificate file";
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(message, exception);
                }

                // Any failure while creating or writing the file is logged and rethrown as
                // InvalidOperationException carrying a user-facing message.
                throw new InvalidOperationException(message, exception).SetUserMessage(Elteno.Dxp.Data.Properties.Resources.CertificateFileExceptionUserMessage);
            }

            lock (this.tempFileMappings)
            {
                this.tempFileMappings[embeddedCertificateFile] = tempFile;
            }

            return tempFile;
        }

        #endregion
    }
}
