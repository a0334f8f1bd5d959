using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

#pragma warning disable CS0618 // Type or member is obsolete
namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Represents the settings of an Excel 2010+ file data source/reader.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The Excel2DataSourceSettings class is used to specify settings for a <see cref="Excel2FileDataSource"/>.
    /// It is used by the <see cref="Excel2FileDataSource"/> class to read Excel 2010+ (.xlsx) and
    /// Excel 2013+ files (.xlsm and .xlsb), and convert the data into a table with columns.
    /// </para>
    /// <para>
    /// This data source reads data from one worksheet in the Excel-file, specified with the <see cref="WorksheetName"/> property.
    /// </para>
    /// <para>
    /// The settings used when reading a column such as type or name can be provided by the user or automatically set by the execution
    /// of <see cref="ApplyHeuristics(DataOrigin, bool)"/>. The heuristics tries to find sane values for these settings with the help
    /// of <see cref="DataColumnDetector"/> and default name conventions.
    /// </para>
    /// </remarks>
    [Serializable]
    [PersistenceVersion(3, 0)]
    internal sealed class Excel2DataSourceSettings : ISerializable, IDisposable
    {
        /// <summary>
        /// Serialized with the document; GetObjectData and the serialization constructor must stay
        /// in step with every serialized field here.
        /// </summary>
        private string filePath;
        [NonSerialized]
        private readonly string uploadedFileName;
        private bool ignoreEmptyRows = true;
        private List<int> excludedColumnIndices = new List<int>();
        private List<int> excludedRowIndexes = new List<int>();
        private Dictionary<int, string> userDefinedColumnNames = new Dictionary<int, string>();
        private Dictionary<int, DataType> userDefinedColumnDataTypes = new Dictionary<int, DataType>();
        private string workSheetName;
        private int typeRowIndex = -1;
        private List<int> nameRows = new List<int>();
        /// <summary>
        /// Kept out of the persisted document: GetObjectData writes it only when the streaming
        /// context is not Persistence.
        /// </summary>
        [NonSerialized]
        private string password;
        /// <summary>
        /// Rebuilt from the workbook when missing; UpdateExcelReferences refills it when it is null
        /// or empty after deserialization.
        /// </summary>
        [NonSerialized]
        private List<string> worksheetNames = new List<string>();
        [NonSerialized]
        private SyncfusionState syncfusionState;
        [NonSerialized]
        private bool hasTypeRow;
        [NonSerialized]
        private bool includeColumnIndexProperty;

        [DoNotUseOutsideAssembly]
        internal Excel2DataSourceSettings(string filePath, string worksheetName, string uploadedFileName = null)
        {
            this.filePath = filePath;
            this.workSheetName = worksheetName;
            this.uploadedFileName = uploadedFileName;
        }

        /// <summary>
        /// Used as the prompt title when asking for a password; the uploaded name wins so a
        /// temporary copy's name is not shown.
        /// </summary>
        private string LocalFileName => Path.GetFileNameWithoutExtension(this.uploadedFileName ?? this.FilePath);

        /// <summary>
        /// Gets or sets whether or not to include the column index property when reading the data.
        /// </summary>
        /// <remarks>
        /// This property is normally false and should be used together with <see cref="FileDataSource.AllowClipboardHyperExternalSource"/>.
        /// </remarks>
        public bool IncludeColumnIndexProperty
        {
            get => this.includeColumnIndexProperty;
            set => this.includeColumnIndexProperty = value;
        }

        /// <summary>
        /// Gets or sets the path to the file, currently readonly.
        /// </summary>
        public string FilePath
        {
            get => this.filePath;
            internal set => this.filePath = value;
        }

        /// <summary>
        /// Gets or sets excluded or user defined type row index.
        /// </summary>
        public int TypeRowIndex
        {
            get => this.typeRowIndex;
            set => this.typeRowIndex = value;
        }

        /// <summary>
        /// Gets or sets if empty rows should be ignored.
        /// </summary>
        public bool IgnoreEmptyRows
        {
            get => this.ignoreEmptyRows;
            set => this.ignoreEmptyRows = value;
        }

        /// <summary>
        /// Gets indices to rows excluded from the data.
        /// </summary>
        public List<int> ExcludedRowIndexes
        {
            get => this.excludedRowIndexes;
            set => this.excludedRowIndexes = value;
        }

        /// <summary>
        /// Gets indices to columns excluded from the data.
        /// </summary>
        public List<int> ExcludedColumnIndices
        {
            get => this.excludedColumnIndices;
            set => this.excludedColumnIndices = value;
        }

        /// <summary>
        /// Gets the index of rows that should be read as a column names. Rows not included in the collection (default) is ignored.
        /// If more than one value is specified in collection, all the named rows will be concatenated as a combined column name.
        /// </summary>
        public List<int> NameRows
        {
            get => this.nameRows;
            set => this.nameRows = value;
        }

        /// <summary>
        /// Gets user defined column names.
        /// </summary>
        /// <remarks>
        /// Dictionary over column indices in raw form and user defined names.
        /// </remarks>
        public Dictionary<int, string> UserDefinedColumnNames
        {
            get => this.userDefinedColumnNames;
            internal set => this.userDefinedColumnNames = value;
        }

        /// <summary>
        /// Gets user defined column datatypes.
        /// </summary>
        /// <remarks>
        /// Dictionary over column indices in raw form and user defined types.
        /// </remarks>
        public Dictionary<int, DataType> UserDefinedColumnDataTypes
        {
            get => this.userDefinedColumnDataTypes;
            set => this.userDefinedColumnDataTypes = value;
        }

        /// <summary>
        /// Gets or sets the name of the worksheet to read.
        /// </summary>
        public string WorksheetName
        {
            get => this.workSheetName;
            set => this.workSheetName = value;
        }

        /// <summary>
        /// Gets or sets the <see cref="Password"/> for the workbook if it is password protected.
        /// </summary>
        public string Password
        {
            get => this.password;
            set => this.password = value;
        }

        internal List<string> WorksheetNames => this.worksheetNames;

        /// <summary>
        /// Gets <see langword="true" /> if  the typerow is set.
        /// </summary>
        public bool HasTypeRow => this.hasTypeRow;

        /// <summary>
        /// Throws NullReferenceException when no workbook is loaded; check IsWorkbookLoaded first.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal IWorkbook Workbook => this.syncfusionState.Workbook;

        [DoNotUseOutsideAssembly]
        internal bool IsWorkbookLoaded => this.syncfusionState != null;

        /// <summary>
        /// Applies the data types, excluded row indexes, and other settings from the relevant properties on a
        /// <see cref="Excel2PromptModel"/>.
        /// </summary>
        /// <param name="promptModel"> The prompt model. </param>
        public void ApplyPromptModel(Excel2PromptModel promptModel)
        {
            // Replace copies into the existing collections, so any reference already handed out by
            // a getter sees the new values.
            this.excludedColumnIndices.Replace(promptModel.ExcludedColumnIndices);
            this.excludedRowIndexes.Replace(promptModel.ExcludedRowIndexes);
            this.workSheetName = promptModel.WorksheetName;
            this.ignoreEmptyRows = promptModel.IgnoreEmptyRows;
            this.userDefinedColumnNames.Replace(promptModel.UserDefinedColumnNames);
            this.userDefinedColumnDataTypes.Replace(promptModel.UserDefinedColumnDataTypes);
            // Keeps the worksheet list from the dialog so heuristics do not need to reopen the
            // workbook to list sheets.
            this.worksheetNames.Replace(promptModel.WorksheetNames);
            this.nameRows.Replace(promptModel.NameRows);
            // -1 means no type row; any other value comes from the dialog as a 0-based row.
            if (promptModel.TypeRowIndex != -1)
            {
                // Typerow represented as 1-based, but internally we need to use 0-based index.
                this.typeRowIndex = promptModel.TypeRowIndex + 1;
                // Excluding the type row keeps its type names from being read as a data row.
                this.excludedRowIndexes.Add(promptModel.TypeRowIndex); // Excluded row index is 0-based!
            }
            else
            {
                this.typeRowIndex = -1;
            }
            this.hasTypeRow = promptModel.HasTypeRow;
            this.password = promptModel.Password;
            this.includeColumnIndexProperty = promptModel.IncludeColumnIndexProperty;
        }

        /// <summary>
        /// Applies the data type, excluded row and column indexes, and name settings based on heuristics.
        /// </summary>
        /// <param name="dataOrigin"> The data origin which will be initialized on <see cref="Excel2DataRowReader"/>. </param>
        /// <param name="outOfProcess"> <see langword="true" /> if reading occures in a child process; otherwise, <see langword="false" />. </param>
        public IEnumerable<TPromptModel> ApplyHeuristics<TPromptModel>(DataOrigin dataOrigin, bool outOfProcess = false)
        {
            using (Timing.BeginBlock(@"Excel2DataSourceSettings.ApplyHeuristics"))
            {
                // Earlier user choices are discarded so only the detected header and type rows
                // apply to a new file or sheet.
                this.nameRows = new List<int>();
                this.userDefinedColumnDataTypes = new Dictionary<int, DataType>();
                this.userDefinedColumnNames = new Dictionary<int, string>();

                // Opening may yield password prompts; the caller must answer each prompt before
                // enumeration continues.
                if (this.syncfusionState == null)
                {
                    foreach (var promptModel in this.OpenWorkbook<TPromptModel>(outOfProcess))
                    {
                        yield return promptModel;
                    }
                }

                // Falls back to the first sheet when none is named or the saved name is not in
                // this workbook; an empty workbook leaves the name null.
                if (string.IsNullOrEmpty(this.workSheetName) || this.syncfusionState.Workbook.Worksheets[this.workSheetName] == null)
                {
                    this.worksheetNames.Replace(Excel2Helper.GetWorksheetNames(this.syncfusionState.Workbook));
                    this.workSheetName = this.worksheetNames is { Count: >0 } ? this.worksheetNames[0] : null;
                }

                // Building the reader runs header detection, which sets HeaderInfo for the type
                // row.
                var reader = new Excel2DataRowReader(this, false, new PartialDataLoadReport(), dataOrigin, outOfProcess);
                this.hasTypeRow = reader.HeaderInfo.HasTypeRow;
                this.typeRowIndex = reader.HeaderInfo.TypeRow;

                // So a new workbook will be opened if needed when the preview table is read
                reader.Close();
            }
        }

        /// <summary>
        /// Creates a clone of this object.
        /// </summary>
        /// <returns> A new <see cref="Excel2DataSourceSettings"/> object that has all the same settings as this object. </returns>
        public Excel2DataSourceSettings Clone()
        {
            var clone = new Excel2DataSourceSettings(this.filePath, this.workSheetName, this.uploadedFileName)
            {
                ignoreEmptyRows = this.ignoreEmptyRows,
                typeRowIndex = this.typeRowIndex,
                excludedRowIndexes = new List<int>(this.excludedRowIndexes),
                excludedColumnIndices = new List<int>(this.excludedColumnIndices),
                userDefinedColumnDataTypes =
                    new Dictionary<int, DataType>(this.userDefinedColumnDataTypes),
                userDefinedColumnNames = new Dictionary<int, string>(this.userDefinedColumnNames),
                nameRows = new List<int>(this.nameRows),
                password = this.password,
                worksheetNames = new List<string>(this.worksheetNames),
                hasTypeRow = this.hasTypeRow,
                includeColumnIndexProperty = this.includeColumnIndexProperty
            };

            if (this.syncfusionState != null)
            {
                clone.syncfusionState = this.syncfusionState.Clone();
            }

            return clone;
        }

        /// <summary>
        /// Updates the excel references when the reader is serialized, since serialization of Syncfusion library is not possible in out of process mode and in vice-versa.
        /// </summary>
        public IEnumerable<TPromptModel> UpdateExcelReferences<TPromptModel>(bool isOutOfProcess)
        {
            if (syncfusionState == null)
            {
                foreach (var item in this.OpenWorkbook<TPromptModel>(isOutOfProcess))
                {
                    yield return item;
                }
                // The list is cleared after a fresh open so it is rebuilt from this workbook
                // instead of keeping stale deserialized names.
                this.worksheetNames = null;
            }
            if (worksheetNames == null || this.worksheetNames.Count == 0)
            {
                // Needs a loaded workbook; the branch above ensures one unless it was already
                // present.
                this.worksheetNames = new List<string>(Excel2Helper.GetWorksheetNames(syncfusionState.Workbook));
            }
            if (string.IsNullOrEmpty(this.workSheetName) && this.worksheetNames.Count > 0)
            {
                this.workSheetName = this.worksheetNames[0];
            }
        }

        [DoNotUseOutsideAssembly]
        internal IEnumerable<TPromptModel> OpenWorkbook<TPromptModel>(bool isOutOfProcess)
        {
            using (Timing.BeginBlock(@"Excel2DataRowReader.OpenWorkbook"))
            {
                bool passwordRequired = false;

                // Loops once per wrong or missing password; each pass uses a fresh ExcelEngine
                // because the failed one is discarded.
                do
                {
                    // This reader is designed for single-use usage only.
                    syncfusionState?.Dispose();
                    var excelEngine = new ExcelEngine();

                    var application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2007;

                    // The Syncfusion library will report (via these events) if an incorrect/missing password
                    // has been specified during parsing.
                    PasswordRequiredEventHandler onPasswordRequiredHandler = (sender, args) =>
                    {
                        // A stored password is supplied without prompting; without one, the flag
                        // makes the loop ask the user.
                        if (!string.IsNullOrEmpty(this.Password))
                        {
                            args.NewPassword = this.Password;
                        }
                        else
                        {
                            passwordRequired = true;
                        }
                    };

                    PasswordRequiredEventHandler onWrongPasswordHandler = (sender, args) =>
                    {
                        passwordRequired = true;
                        // Aborts the open; the ArgumentException handler below treats it as a
                        // password retry rather than an unsupported file.
                        throw ExceptionHelper.Argument("Wrong password");
                    };

                    application.OnPasswordRequired += onPasswordRequiredHandler;
                    application.OnWrongPassword += onWrongPasswordHandler;

                    try
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_Excel_OpeningWorkbook);

                        using (var stream = FileDataSource.OpenFileStream(this.FilePath, false))
                        {
                            var workbook = application.Workbooks.Open(stream, ExcelOpenType.Automatic);
                            // Cleared once the open succeeds, in case the password-required
                            // handler set it while the password was being supplied.
                            passwordRequired = false;
                            this.syncfusionState = new SyncfusionState(excelEngine, workbook);
                        }
                    }
                    catch (FormatException exception)
                    {
                        var importException = new ImportException(exception.Message, exception);
                        importException.SetUserMessage(Resources.Excel_UnsupportedExcelWorkbookVersion);
                        throw importException;
                    }
                    catch (ArgumentException exception)
                    {
                        // ArgumentException without a pending password request means the file
                        // could not be parsed.
                        if (!passwordRequired)
                        {
                            var importException = new ImportException(exception.Message, exception);
                            importException.SetUserMessage(Resources.Excel_UnsupportedExcelWorkbookVersion);
                            throw importException;
                        }
                    }
                    catch (IOException exception)
                    {
                        throw new ImportException(exception.Message, exception);
                    }
                    catch (UnauthorizedAccessException exception)
                    {
                        throw new ImportException(exception.Message, exception);
                    }
                    catch (ApplicationException exception)
                    {
                        throw new ImportException(exception.Message, exception);
                    }
                    catch (NotSupportedException exception)
                    {
                        // Only legacy .xls files with strong encryption get the dedicated user
                        // message; any other NotSupportedException is wrapped as is.
                        if (this.FilePath.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) &&
                            exception.Message.ContainsOrdinal("Strong encryption algorithms are not supported"))
                        {
                            throw new ImportException(exception.Message, exception).SetUserMessage(Resources.Excel_UnsupportedEncryptedWorkbook);
                        }

                        throw new ImportException(exception.Message, exception);
                    }
                    finally
                    {
                        // The handlers capture this object and the local flag, so they are
                        // detached even when the open fails.
                        application.OnPasswordRequired -= onPasswordRequiredHandler;
                        application.OnWrongPassword -= onWrongPasswordHandler;
                    }

                    if (passwordRequired)
                    {
                        DataSourceCredentials userInfo = new DataSourceCredentials(this.LocalFileName, false, null);

                        // Out of process, the prompt is wrapped in a serializable request and its
                        // answered model is read back from that request.
                        if (isOutOfProcess)
                        {
                            var pr = new SerializablePromptRequest(userInfo, null);
                            yield return (TPromptModel)(object)pr;
                            userInfo = (DataSourceCredentials)pr.PromptModel;
                        }
                        else
                        {
                            yield return (TPromptModel)(object)userInfo;
                        }

                        // The entered password is kept for the next pass, where the
                        // password-required handler supplies it.
                        this.Password = userInfo.Password;
                    }
                } while (passwordRequired);
            }
        }

        /// <summary>
        /// Password and IncludeColumnIndexProperty are read only outside Persistence contexts,
        /// matching what GetObjectData writes.
        /// </summary>
        private Excel2DataSourceSettings(SerializationInfo info, StreamingContext context)
        {
            this.filePath = info.GetString("FilePath");
            this.ignoreEmptyRows = info.GetBoolean("IgnoreEmptyRows");
            this.excludedRowIndexes =
                (List<int>)info.GetValue("ExcludedRowIndexes", typeof(List<int>));
            this.excludedColumnIndices =
                (List<int>)info.GetValue("ExcludedColumnIndices", typeof(List<int>));
            this.userDefinedColumnNames =
                (Dictionary<int, string>)info.GetValue("UserDefinedColumnNames",
                    typeof(Dictionary<int, string>));
            this.userDefinedColumnDataTypes =
                (Dictionary<int, DataType>)info.GetValue("UserDefinedColumnDataTypes",
                    typeof(Dictionary<int, DataType>));
            this.workSheetName = info.GetString("WorkSheetName");
            this.typeRowIndex = info.GetInt32("TypeRowIndex");
            this.nameRows = (List<int>)info.GetValue("NameRows", typeof(List<int>));

            if (context.State != StreamingContextStates.Persistence)
            {
                this.password = info.GetString("Password");
                this.includeColumnIndexProperty = info.GetBoolean("IncludeColumnIndexProperty");
            }
        }

        /// <summary>
        /// Gets object data.
        /// </summary>
        /// <param name="info"> Serialization information. </param>
        /// <param name="context"> Streaming context. </param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FilePath", this.filePath);
            info.AddValue("IgnoreEmptyRows", this.ignoreEmptyRows);
            info.AddValue("ExcludedRowIndexes", this.excludedRowIndexes, typeof(List<int>));
            info.AddValue("ExcludedColumnIndices", this.excludedColumnIndices, typeof(List<int>));
            info.AddValue("UserDefinedColumnNames", this.userDefinedColumnNames,
                typeof(Dictionary<int, string>));
            info.AddValue("UserDefinedColumnDataTypes", this.userDefinedColumnDataTypes,
                typeof(Dictionary<int, DataType>));
            info.AddValue("WorkSheetName", this.workSheetName);
            info.AddValue("TypeRowIndex", this.typeRowIndex);
            // Written without an explicit type, unlike the other collections; reading it back
            // still expects List<int>.
            info.AddValue("NameRows", this.nameRows);

            if (context.State != StreamingContextStates.Persistence)
            {
                info.AddValue("Password", this.password);
                info.AddValue("IncludeColumnIndexProperty", this.includeColumnIndexProperty);
            }
        }

        public void UnloadWorkbook()
        {
            if (this.syncfusionState != null)
            {
                this.syncfusionState.Dispose();
                this.syncfusionState = null;
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="Excel2DataSourceSettings"/>.
        /// </summary>
        public void Dispose()
        {
            UnloadWorkbook();
        }

        /// <summary>
        /// Reference-counted owner of the engine and workbook; the last Dispose closes both.
        /// </summary>
        private sealed class SyncfusionState : IDisposable
        {
            private ExcelEngine excelEngine;
            private IWorkbook workbook;
            private int referenceCount;

            public SyncfusionState(ExcelEngine excelEngine, IWorkbook workbook)
            {
                this.excelEngine = excelEngine;
                this.workbook = workbook;
                this.referenceCount = 1;
            }

            public IWorkbook Workbook => this.workbook;

            public SyncfusionState Clone()
            {
                // Clones share this instance instead of reopening the file; each clone must be
                // disposed once.
                Interlocked.Increment(ref this.referenceCount);
                return this;
            }

            public void Dispose()
            {
                // Only the release that brings the count to zero closes the workbook and disposes
                // the engine.
                if (Interlocked.Decrement(ref this.referenceCount) != 0)
                {
                    return;
                }

                this.workbook.Close();
                this.workbook = null;
                this.excelEngine.Dispose();
                this.excelEngine = null;
            }
        }
    }
}
