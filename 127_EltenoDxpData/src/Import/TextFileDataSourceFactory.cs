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
    /// Represents the <see cref="DataSource"/> factory for file based text source.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class TextFileDataSourceFactory : FileDataSourceFactory<TextFileDataSource> {

        /// <summary>
        /// Initializes a new instance of the  <see cref="TextFileDataSourceFactory" /> class.
        /// </summary>
        public TextFileDataSourceFactory()
            : base(DataSourceTypeIdentifiers.TextFileDataSource, LicensedFeatures.OpenFileData) {
        }

        internal override IList<SupportedFileExtension> SupportedFileExtensions {
            get {
                List<SupportedFileExtension> list = new List<SupportedFileExtension>();
                list.Add(new SupportedFileExtension(Properties.Resources.FileTypeDescription_CSV, "csv"));
                list.Add(new SupportedFileExtension(Properties.Resources.FileTypeDescription_Text, "txt"));
                return list;
            }
        }

        /// <summary>
        /// Text matching needs the stream overload, so this one must never be called.
        /// </summary>
        protected override int GetFileFormatMatchCore(string fileName) {
            throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
        }

        /// <summary>
        /// Returns the file match for <see cref="TextFileDataSource"/> for the given input filename and a Stream.
        /// </summary>
        /// <param name="fileName">The filename</param>
        /// <param name="read">A function opening a stream on the input source</param>
        /// <returns>match if the filename contains .csv, .log, .tsv or .txt extension.</returns>
        internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read) {
            // Extension alone decides the score; the stream is never opened. A .csv gets 90, above
            // the 50 for .txt, .log and .tsv, so it wins over weaker claims.
            Robustness.ValidateArgumentNotNullOrEmptyString("fileName", fileName);
            if (fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase)) {
                return 90;
            }
            if (fileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase)) {
                return 50;
            }
            if (fileName.EndsWith(".log", StringComparison.OrdinalIgnoreCase)) {
                return 50;
            }
            if (fileName.EndsWith(".tsv", StringComparison.OrdinalIgnoreCase)) {
                return 50;
            }
            // A file with any other extension scores 0 and is not claimed.
            return 0;
        }

        internal override DataSource Create() {
            return new TextFileDataSource();
        }

        internal override FileDataSource Create(IFileHandle fileHandle) {
            return new TextFileDataSource(fileHandle);
        }

        /// <summary>
        /// Web clients can use this factory because the source reads from a stream, not a local
        /// path.
        /// </summary>
        internal override bool CanCreateDataSourceInWebClient() {
            return true; // Should be supported in Web Clients since we read from stream
        }
    }
}
