/*
 * Connects a delimited or fixed-width text source in two stages. First it parses the stream to
 * work out or confirm the reader settings, optionally showing them to the user. Then it gives the
 * platform two factories that each open a fresh stream and build a new TextDataReader from the
 * stored settings. The settings field is the only state that survives connection and
 * serialization; the reader field holds a parser only during the initial parse and prompt, and
 * ConnectCore clears it in its finally block. Callers must use the ConnectCore overload that takes
 * load settings.
 */
using System;
using System.IO;
using System.Linq;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Represents a data source that reads from a text file.
    /// The text file may have either a delimited or fixed width format.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    public sealed class TextFileDataSource : FileDataSource {
        /// <summary>
        /// Null until it is set by a constructor, the Settings setter, deserialization or the first
        /// parse in ConnectCore; while it is null, ConnectCore detects settings from the stream.
        /// </summary>
        private TextDataReaderSettings settings;

        /// <summary>
        /// Excluded from serialization; holds a parser only between construction or the first parse
        /// and the end of ConnectCore.
        /// </summary>
        [NonSerialized]
        private TextDataReader reader;

        /// <summary>
        /// Initializes a new instance of the TextFileDataSource class.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal TextFileDataSource()
            : base() {
        }

        /// <summary>
        /// Initializes a new instance of the TextFileDataSource class with a
        /// specified file path.
        /// </summary>
        /// <param name="filePath">A file path.</param>
        /// <param name="settings">A set of settings describing how to read the text file.</param>
        [ApiVersion("2.0")]
        public TextFileDataSource(string filePath, TextDataReaderSettings settings)
            : base(filePath) {
            this.settings = settings;
        }

        /// <summary>
        /// Initializes a new instance of the TextFileDataSource class with the specified stream.
        /// </summary>
        /// <param name="stream">An input stream for the new data source.</param>
        [ApiVersion("2.0")]
        public TextFileDataSource(Stream stream)
            : base(stream) {
        }

        /// <summary>
        /// Initializes a new instance of the TextFileDataSource class with the specified stream and settings.
        /// </summary>
        /// <param name="stream">An input stream for the new data source.</param>
        /// <param name="settings">Settings for the stream, will not be modified.</param>
        [ApiVersion("2.0")]
        public TextFileDataSource(Stream stream, TextDataReaderSettings settings)
            : base(stream) {
            this.settings = settings;
        }

        /// <summary>
        /// Reuses an already-built reader so that ConnectCore can skip the initial parse; the
        /// settings are taken from that reader.
        /// </summary>
        internal TextFileDataSource(Stream stream, TextDataReader reader)
            : base(stream) {
            Robustness.ValidateArgumentNotNull("reader", reader);
            this.settings = reader.Settings;
            this.reader = reader;
        }

        internal TextFileDataSource(IFileHandle fileHandle)
            : base(fileHandle) {
        }

        internal override string FileTypeDescription {
            get {
                // Case-insensitive suffix test: "sales.csv" gives the CSV description, while
                // "sales.tsv" or "notes.txt" fall through to the generic text description.
                if (FileName.EndsWith(".CSV", StringComparison.OrdinalIgnoreCase)) {
                    return Properties.Resources.FileTypeDescription_CSV;
                }
                return Properties.Resources.FileTypeDescription_Text;
            }
        }

        internal override bool PassWordRequired {
            get {
                return false;
            }
        }

        internal override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, DataLoadSettings loadSettings) {

            // The parse-and-prompt step runs only when a prompt mode other than None is requested
            // or no settings exist yet; with None and known settings, the connection is created
            // straight from the stored settings.
            if (promptMode != DataSourcePromptMode.None || null == settings) {

                Stream inputStream = OpenStream();
                try {
                    // A reader passed to the internal constructor is reused here; otherwise one is
                    // built inside a progress subtask.
                    if (null == reader) {

                        ProgressService.CurrentProgress.ExecuteSubtask(Properties.Resources.Import_Text_ProgressInitialParsing,
                            () => {
                                if (null != settings) {
                                    reader = new TextDataReader(inputStream, settings, true);
                                } else {
                                    // Without settings, the reader is built with the constructor
                                    // that takes none, and its resulting Settings are stored so
                                    // that later readers make the same choices.
                                    reader = new TextDataReader(inputStream, true);
                                    settings = reader.Settings;
                                }
                            });
                    }

                    // Prompting needs both a prompt user service that can handle
                    // TextDataSourceUIHelper and IsPromptingAllowed; if either is missing, the
                    // parsed settings are kept without asking.
                    bool canPrompt = (loadSettings.PromptUserService != null) && loadSettings.PromptUserService.CanPrompt(typeof(TextDataSourceUIHelper));

                    if (IsPromptingAllowed && canPrompt) {

                        // All always prompts; RequiredOnly prompts only when the parser reports
                        // columns whose type it could not settle.
                        if (promptMode == DataSourcePromptMode.All ||
                            promptMode == DataSourcePromptMode.RequiredOnly && reader.HasUndefinedTypes) {
                            TextDataSourceUIHelper promptobject = new TextDataSourceUIHelper(inputStream, reader);
                            if (loadSettings.PromptService.Prompt(promptobject) != PromptResult.Ok) {
                                throw new PromptCanceledException();
                            }
                            // Settings are read back from the reader after the prompt, so whatever
                            // the reader holds once the helper returns Ok becomes the stored
                            // settings.
                            this.settings = reader.Settings;
                        }
                    }

                } finally {

                    // The reader is closed and cleared even on cancellation or error, so a reader
                    // given to the internal constructor serves only the first connect.
                    if (reader != null) {
                        reader.Close();
                        reader = null;
                    }
                    if (inputStream != null) {
                        inputStream.Close();
                    }

                }
            }
            // Both factories open a new stream on each call and pass false where the parse step
            // passed true, so each load reads the file from the start with the stored Settings.
            return DataSourceConnection.CreateLegacyConnection(
                this, CreateDataReader, CreateDataRowReader, serviceProvider);
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode) {
            throw new InvalidOperationException("The overload with loadsettings should always be called instead");
        }

        private DataReader CreateDataReader(IServiceProvider serviceProvider) {
            TextDataReader streamReader = new TextDataReader(OpenStream(), Settings, false);
            return DataReader.CreateReader(streamReader, streamReader.GetDataColumnProperties());
        }

        private DataRowReader CreateDataRowReader(IServiceProvider serviceProvider) {
            TextDataReader streamReader = new TextDataReader(OpenStream(), Settings, false);
            return DataRowReader.CreateReader(streamReader, streamReader.GetDataColumnProperties(), new ResultProperties(), this.LoadReport, this.CreateOrigin());
        }

        /// <summary>
        /// The reader field is assigned to the clone explicitly after the base clone.
        /// </summary>
        internal override DataSource Clone() {
            TextFileDataSource cloned = (TextFileDataSource) base.Clone();
            cloned.reader = reader;
            return cloned;
        }

        /// <summary>
        /// Clipboard data takes precedence over the file name. Otherwise .csv and .txt (any case)
        /// get the text-file icon, .log gets the log-file icon, and any other name gets a generic
        /// node.
        /// </summary>
        internal override DataSourceNode GetDataOverviewDataSourceNode() {
            if (this.IsDataFromClipboard) {
                return DataSourceNode.Create("Clipboard.svg", Properties.Resources.Clipboard);
            }
            string displayName = this.GetDisplayName();
            string fileName = this.FileName;
            if (fileName.EndsWith(@".CSV", StringComparison.OrdinalIgnoreCase)) {
                return DataSourceNode.Create("TextFile.svg", displayName);
            } else if (fileName.EndsWith(@".TXT", StringComparison.OrdinalIgnoreCase)) {
                return DataSourceNode.Create("TextFile.svg", displayName);
            } else if (fileName.EndsWith(@".LOG", StringComparison.OrdinalIgnoreCase)) {
                return DataSourceNode.Create("LogFile.svg", displayName);
            } else {
                return DataSourceNode.TodoFileDataSource(displayName);
            }
        }

        /// <summary>
        /// Gets or sets the settings of this data source.
        /// </summary>
        [ApiVersion("2.0")]
        public TextDataReaderSettings Settings {
            [ApiVersion("2.0")]
            get { return settings; }
            [ApiVersion("2.0")]
            set { this.settings = value; }
        }

        /// <summary>
        /// Reads back only the "Settings" entry written by GetObjectData; the reader stays null
        /// until the next connect.
        /// </summary>
        private TextFileDataSource(SerializationInfo info, StreamingContext context) : base(info, context) {
            this.settings = (TextDataReaderSettings)info.GetValue("Settings", typeof(TextDataReaderSettings));
        }

        [ApiVersion("2.0")]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("Settings", this.settings);
        }
    }
}
