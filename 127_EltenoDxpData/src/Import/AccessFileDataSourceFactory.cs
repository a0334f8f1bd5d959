/*
 * Registers Access database files as a data source type: it lists the extensions that can be
 * opened, scores how well a given file matches, and creates AccessFileDataSource instances. What
 * it offers depends on whether the ACE OLE DB provider is registered in either registry view.
 * Without ACE only .mdb and .mde are listed and scored, and with it .accdb and .accde are added.
 * The static provider checks here are also what AccessDataSourceSettings and AccessFileDataSource
 * use to choose a provider and a process bitness.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using System.Collections.Generic;
using System.Data.OleDb;
using Elteno.Dxp.Framework.DocumentModel;
using System.IO;
using Microsoft.Win32;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Represents a factory that creates access file data sources.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class AccessFileDataSourceFactory : FileDataSourceFactory<AccessFileDataSource>
    {
        // OLE DB provider used by this data source
        private const string ProviderNameJet = "Microsoft.Jet.OLEDB.4.0";
        private const string ProviderNameAce = "Microsoft.ACE.OLEDB.12.0";

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessFileDataSourceFactory"/> class.
        /// </summary>
        public AccessFileDataSourceFactory()
            : base(DataSourceTypeIdentifiers.AccessFileDataSource, LicensedFeatures.OpenFileData)
        {
        }

        /// <summary>
        /// Builds a new list on each read, with one entry whose extensions depend on the ACE check
        /// made at that moment.
        /// </summary>
        internal override IList<SupportedFileExtension> SupportedFileExtensions
        {
            get
            {
                List<SupportedFileExtension> result = new List<SupportedFileExtension>();

                if (!IsAceDriverInstalled())
                {
                    result.Add(new SupportedFileExtension(Properties.Resources.FileTypeDescription_Access,
                        "mdb", "mde"));
                }
                else
                {
                    result.Add(new SupportedFileExtension(Properties.Resources.FileTypeDescription_Access,
                        "mdb", "mde", "accdb", "accde"));
                }

                return result;
            }
        }

        /// <summary>
        /// Always throws; scoring needs the overload that can read the file header.
        /// </summary>
        protected override int GetFileFormatMatchCore(string fileName)
        {
            throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
        }

        /// <summary>
        /// Scores by extension and header. It returns 0 for an extension it does not handle,
        /// including .accdb or .accde without ACE. It returns 50 for a handled extension whose
        /// first 20 bytes differ from the expected header, and 90 when they all match. Example:
        /// report.accdb with ACE absent skips both branches and returns 0 without opening the file.
        /// </summary>
        internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read)
        {
            Robustness.ValidateArgumentNotNull("fileName", fileName);
            // check for .mdb first, as we would introduce a .mdb dependency early if we checked for .accdb first, with no match
            if (fileName.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase)
                || fileName.EndsWith(".mde", StringComparison.OrdinalIgnoreCase))
            {
                // The file is opened only once the extension is accepted, and the using block
                // disposes the stream on every return path.
                using (var stream = read())
                {
                    var buffer = new byte[20];
                    var jetDatabaseID = new byte[] { 0, 1, 0, 0, 83, 116, 97, 110, 100, 97, 114, 100, 32, 74, 101, 116, 32, 68, 66, 0 };
                    // A single Read may fill fewer than 20 bytes. Unfilled positions keep their
                    // initial zero and are compared as zeros.
                    stream.Read(buffer, 0, 20);
                    stream.Close();
                    // matches jet database?
                    bool matched = true;
                    if (buffer.Length == jetDatabaseID.Length)
                    {
                        for (int i = 0; i < 20; ++i)
                        {
                            if (buffer[i] != jetDatabaseID[i])
                            {
                                matched = false;
                                break;
                            }
                        }

                        if (matched)
                            return 90;
                    }
                    return 50;
                }
            }
            else if (IsAceDriverInstalled())
            {
                if (fileName.EndsWith(".accdb", StringComparison.OrdinalIgnoreCase)
                    || fileName.EndsWith(".accde", StringComparison.OrdinalIgnoreCase))
                {
                    using (var stream = read())
                    {
                        var buffer = new byte[20];
                        var aceDatabaseID = new byte[] { 0, 1, 0, 0, 83, 116, 97, 110, 100, 97, 114, 100, 32, 65, 67, 69, 32, 68, 66, 0 };
                        stream.Read(buffer, 0, 20);
                        stream.Close();
                        // matches ace database?
                        var matched = true;
                        if (buffer.Length == aceDatabaseID.Length)
                        {
                            for (int i = 0; i < 20; ++i)
                            {
                                if (buffer[i] != aceDatabaseID[i])
                                {
                                    matched = false;
                                    break;
                                }
                            }
                            if (matched)
                                return 90;
                        }
                        return 50;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns an empty source whose settings stay null until a prompt sequence, CopySettings
        /// or deserialization fills them.
        /// </summary>
        internal override DataSource Create()
        {
            return new AccessFileDataSource();
        }

        internal override FileDataSource Create(IFileHandle fileHandle)
        {
            // The file handle goes through CreateFromTempFile, and the lambda ignores its argument
            // and returns a new, empty source.
            return CreateFromTempFile(fileHandle, _ => new AccessFileDataSource());
        }

        /// <summary>
        /// Asks whether the Jet provider is registered as a COM server in the given registry view.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static bool IsJetDriverInstalled(RegistryView view)
        {
            return ComUtilities.ServerInstalled(ProviderNameJet, view);
        }

        /// <summary>
        /// Checks the default view first and the 32-bit view only if the first check fails.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static bool IsAceDriverInstalled()
        {
            return IsAceDriverInstalled(RegistryView.Default) || IsAceDriverInstalled(RegistryView.Registry32);
        }

        /// <summary>
        /// Asks whether the ACE provider is registered as a COM server in the given registry view.
        /// It is called with both views by GetOutOfProcessExecutionInfo to choose a bitness.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static bool IsAceDriverInstalled(RegistryView view)
        {
            return ComUtilities.ServerInstalled(ProviderNameAce, view);
        }
    }
}
