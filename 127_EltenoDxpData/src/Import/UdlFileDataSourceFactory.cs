/*
 * Registers the Universal Data Link file type and decides whether a file is one by checking its
 * extension and then its first line. Matching needs the stream-based overload, because the
 * overload that takes only a file name throws. Data sources are created empty or, from a file
 * handle, through a temporary file whose path is passed to the UdlFileDataSource constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import {

    /// <summary>
    /// Represents the <see cref="DataSource"/> factory for Udl files.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class UdlFileDataSourceFactory : FileDataSourceFactory<UdlFileDataSource> {

        /// <summary>
        /// Initializes a new instance of the <see cref="UdlFileDataSourceFactory" /> class.
        /// </summary>
        public UdlFileDataSourceFactory()
            : base(DataSourceTypeIdentifiers.UdlFileDataSource, LicensedFeatures.OpenFileData) {
        }

        internal override IList<SupportedFileExtension> SupportedFileExtensions {
            get {
                return new List<SupportedFileExtension> {
                    new SupportedFileExtension(Properties.Resources.FileTypeDescription_UniversalDataLink, "udl")
                };
            }
        }

        protected override int GetFileFormatMatchCore(string fileName) {
            throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
        }

        /// <summary>
        /// Scores 90 only for a .udl name (any case) whose first line is "[oledb]", ignoring case;
        /// an empty file reads a null line and, like any other name, scores 0.
        /// </summary>
        internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read) {
            Robustness.ValidateArgumentNotNull("fileName", fileName);

            if (fileName.EndsWith(".udl", StringComparison.OrdinalIgnoreCase)) {
                // The stream is opened only for .udl names and is disposed together with its
                // reader; the StreamReader detects the encoding from a byte order mark before the
                // first line is read.
                using (Stream stream = read()) {
                    using (var reader = new StreamReader(stream, true)) {
                        var readLine = reader.ReadLine();
                        if (readLine != null && readLine.Equals("[oledb]", StringComparison.OrdinalIgnoreCase)) {
                            return 90;
                        }
                    }
                }
            }
            return 0;
        }

        internal override DataSource Create() {
            return new UdlFileDataSource();
        }

        internal override FileDataSource Create(IFileHandle fileHandle) {
            // The data source is built from a file path rather than from the handle, so the
            // handle's contents go through a temporary file first.
            return FileDataSourceFactory.CreateFromTempFile(fileHandle, (filePath) => new UdlFileDataSource(filePath));
        }
    }
}
