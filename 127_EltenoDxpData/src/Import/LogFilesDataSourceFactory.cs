using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Factory that creates LogFilesDataSource objects.
    /// </summary>
    // Not yet ready to make this one public.
    [DoNotUseOutsideAssembly]
    internal sealed class LogFilesDataSourceFactory : FileDataSourceFactory<LogFilesDataSource>
    {
        /// <summary>
        /// Initializes a new instance of the LogFilesDataSourceFactory class.
        /// </summary>
        public LogFilesDataSourceFactory()
            : base(DataSourceTypeIdentifiers.LogFilesDataSource, LicensedFeatures.OpenFileData)
        { }

        /// <inheritdoc />
        internal override IList<SupportedFileExtension> SupportedFileExtensions
        {
            get
            {
                return new List<SupportedFileExtension>(new[] { new SupportedFileExtension(Resources.FileTypeDescription_LogFiles, "log") });
            }
        }

        /// <inheritdoc />
        protected override int GetFileFormatMatchCore(string fileName)
        {
            // Only the overload that also receives a stream can judge the file, because the first
            // line has to be read.
            throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
        }

        /// <inheritdoc />
        [System.Diagnostics.DebuggerNonUserCode]
        internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read)
        {
            //Users could have leftover log files rotated and named as example_001.log, example_002.log etc. 
            //With the GetFileFormatMatchCore check for extension only - we would allow the user to import such files.
            //To see if they are actually log files (these files would have content such as "org.apache.log4j.FileAppender - Max Backup Index = 10,", which should fail)
            //we then check if the file will give a regex match.
            string cleaned = fileName;
            // Trailing digits and dots are stripped so that rotated names such as "app.log.3" or
            // "app.log.10" are tested as "app.log". The length check keeps at least one character.
            while (cleaned.Length > 1 && (char.IsDigit(cleaned[cleaned.Length - 1]) || cleaned[cleaned.Length - 1] == '.'))
            {
                cleaned = cleaned.Substring(0, cleaned.Length - 1);
            }

            if (cleaned.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
            {
                string firstLine;
                // The stream is opened only for names ending in ".log", and disposing the reader
                // closes it.
                using (StreamReader reader = new StreamReader(read()))
                {
                    firstLine = reader.ReadLine(); 
                }
                // The first line must give exactly one match to score 90. Any other count scores
                // 0, the same as a wrong extension.
                if (LogFileDataRowReader.Match(firstLine).Count == 1)
                {
                    return 90;
                }
                else
                {
                    return 0;
                }
            }

            return 0;
        }

        /// <inheritdoc />
        internal override bool CanCreateDataSourceInWebClient()
        {
            return true;
        }

        /// <inheritdoc />
        internal override DataSource Create()
        {
            return new LogFilesDataSource();
        }

        /// <inheritdoc />
        internal override FileDataSource Create(IFileHandle fileHandle)
        {
            return new LogFilesDataSource(fileHandle);
        }
    }
}
