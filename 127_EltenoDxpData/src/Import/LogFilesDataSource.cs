using System;
using System.IO;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Represents a file containing DXP log output.
    /// </summary>
    [Serializable]
    [PersistenceVersion(5, 0)]
    [DoNotUseOutsideAssembly]
    internal class LogFilesDataSource : FileDataSource 
    {
        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        public LogFilesDataSource()
        { }


        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="stream">A stream.</param>
        public LogFilesDataSource(Stream stream) : base(stream, Array.Empty<Stream>()) { }


        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="filePath">The path of the file to open.</param>
        public LogFilesDataSource(string filePath) : base(filePath, Array.Empty<string>()) { }


        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="fileHandle">A handle to the file to open.</param>
        public LogFilesDataSource(IFileHandle fileHandle) : base(fileHandle) { }


        /// <summary>
        /// Log files are plain local files, so connecting never asks for a password.
        /// </summary>
        internal override bool PassWordRequired { get { return false; } }


        /// <summary>
        /// promptMode is not used because this source needs no credentials or options. Rows are
        /// read lazily through CreateReader when the query runs.
        /// </summary>
        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            return DataSourceConnection.CreateConnection2(this, new QueryExecutor2(CreateReader), serviceProvider);
        }

        internal override string FileTypeDescription
        {
	        get { return Resources.FileTypeDescription_LogFiles; }
        }


        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            // Pasted log text has no file behind it, so the overview shows a clipboard node
            // instead of a file name.
            if (IsDataFromClipboard)
            {
                return DataSourceNode.Create("Clipboard.svg", Resources.Clipboard);
            }
            return DataSourceNode.Create("LogFile.svg", GetDisplayName());
        }


        private DataRowReader CreateReader(IServiceProvider serviceProvider)
        {
            // A new stream is opened for every reader, so each query run starts at the beginning
            // of the file. The empty string is passed to the reader as given.
            return new LogFileDataRowReader(OpenStream(), string.Empty, CreateOrigin());
        }

        #region Serialization


        /// <summary>
        /// The constructor needed to deserialize a serialized data source.
        /// </summary>
        /// <param name="info">The object containing the serialized information.</param>
        /// <param name="context">The streaming context.</param>
        private LogFilesDataSource(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }


        /// <summary>
        /// Adds no state of its own. The override only passes through to the base so the serialized
        /// form stays the same as FileDataSource's.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }


        #endregion
    }
}
