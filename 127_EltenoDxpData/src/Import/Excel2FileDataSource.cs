/*
 * Imports one worksheet of an Excel workbook as a data source, with all reading rules held in an
 * Excel2DataSourceSettings object. Connecting in process builds a connection whose query executor
 * creates an Excel2DataRowReader from the current settings. GetPromptModels is the lazily
 * enumerated list of prompt models: it creates or refreshes the settings, may request a password
 * or worksheet prompt, and writes the answers back into the settings. Out of process,
 * ExecuteQueryOutOfProcess builds column metadata from the reader and streams rows into an SBDF
 * table writer. The settings travel under the serialization key "Settings"; Clone gives the copy
 * its own settings object, while CopySettings shares the same instance.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.IO;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Handles the excel2007 import using the <see cref="Excel2DataSourceSettings"/> object.
    /// </summary>
    [Serializable]
    [PersistenceVersion(3, 0)]
#pragma warning disable CS0618 // Type or member is obsolete
    internal sealed class Excel2FileDataSource : FileDataSource
#pragma warning restore CS0618 // Type or member is obsolete
    {
        /// <summary>
        /// Null until a constructor or the Settings setter provides it; otherwise GetPromptModels
        /// creates it on the first connect.
        /// </summary>
        private Excel2DataSourceSettings settings;

        /// <summary>
        /// For DXP internal use only.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Excel2FileDataSource()
        {
        }


        /// <summary>
        /// Initializes a new instance of the Excel2FileDataSource class that uses all the settings specified in the settings
        /// object.
        /// </summary>
        public Excel2FileDataSource(string filePath) : base(filePath)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Excel2FileDataSource class that uses all the settings specified in the settings
        /// object.
        /// </summary>
        #pragma warning disable CS0618 // Type or member is obsolete
        public Excel2FileDataSource(Excel2DataSourceSettings settings)
        #pragma warning restore CS0618 // Type or member is obsolete
        {
            if (settings == null)
            {
                throw new ArgumentNullException(@"settings");
            }

            // The data source path is taken from the settings, so the two start out equal;
            // GetPromptModels later compares settings.FilePath with FilePathInternal to decide
            // whether the settings still fit the file.
            this.settings = settings;
            this.FilePath = settings.FilePath;
        }

        #pragma warning disable CS0618 // Type or member is obsolete
        /// <summary>
        /// Leaves settings null, so GetPromptModels builds them from heuristics on the first
        /// connect.
        /// </summary>
        public Excel2FileDataSource(Stream stream) : base(stream)
        #pragma warning restore CS0618 // Type or member is obsolete
        {     
        }

        /// <summary>
        /// Overridden to enable the user to display a nicer text on the data source in the DataManager.
        /// </summary>
        public override string DocumentTitle
        {
            get
            {
                // A stream origin has no file name to show, so the title is empty.
                if (this.DataOriginIsStream)
                {
                    return string.Empty;
                }

                // Path.GetFileNameWithoutExtension returns null for a null path, so the ?? falls
                // back to FilePath when no uploaded name was given.
                string fileName = Path.GetFileNameWithoutExtension(UploadedFileName) ??
                                  Path.GetFileNameWithoutExtension(FilePath);

                // For example, file "Sales.xlsx" with worksheet "Q1" gives "Sales - Q1"; without
                // settings only "Sales" is shown.
                return this.settings == null ? fileName : Localization.Format("{0} - {1}", fileName, this.settings.WorksheetName);
            }
        }

        /// <summary>
        /// Transfers the column properties, ensuring properties needed for proper linking are preserved.
        /// </summary>
        public static void TransferColumnProperties(DataColumnProperties oldProperties, StdfColumnMetadata newProperties)
        {
            // Only the "ExcelDataSource.ColumnIndex" property is copied. Its stored value is
            // unboxed with an int cast, so it must be a boxed int, and a null value is skipped.
            if(oldProperties.HasPropertyValue("ExcelDataSource.ColumnIndex")) 
            {
                var propertyValue = oldProperties.GetProperty("ExcelDataSource.ColumnIndex");          
                if (propertyValue != null)
                {
                    newProperties.AddProperty("ExcelDataSource.ColumnIndex", (int)propertyValue);
                }
            }
        }

        /// <summary>
        /// Reads this.Settings at call time, so prompt answers applied before the query runs are
        /// used. The service provider is not used.
        /// </summary>
        private DataRowReader CreateReader(IServiceProvider serviceProvider)
        {
            return new Excel2DataRowReader(this.Settings, this.LoadReport, this.CreateOrigin(), false);
        }

        internal override DataSourceConnection ConnectCore(IServiceProvider serviceProvider,
            DataSourcePromptMode promptMode,
            DataLoadSettings loadSettings)
        {
            // GetPromptModels is an iterator, so none of its settings work runs until the
            // connection enumerates the prompt models.
            return DataSourceConnection.CreateConnection2(this, new QueryExecutor2(CreateReader),
                serviceProvider, GetPromptModels<object>(loadSettings.PromptService, loadSettings.PromptUserService, promptMode, false));
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider,
            DataSourcePromptMode promptMode)
        {
            // Only the overload that takes DataLoadSettings can connect, because the prompt
            // services come from those load settings.
            throw new InvalidOperationException("The overload with loadsettings should always be called instead");
        }

        internal override DataSourceOutOfProcessConnection ConnectOutOfProcess(IServiceProvider serviceProvider,
            DataSourcePromptMode promptMode)
        {
            // No PromptService is passed here. With isOutOfProcess true, the check in
            // GetPromptModels short-circuits before promptService.IsPromptingAllowed, so the null
            // is never dereferenced.
            return DataSourceOutOfProcessConnection.CreateCallbackConnection(this.ExecuteQueryOutOfProcess,
                GetPromptModels<SerializablePromptRequest>(null, serviceProvider.GetService<IPromptUserService>(), promptMode, true));
        }

        internal override void CopySettings(DataSource dataSource)
        {
            base.CopySettings(dataSource);
            Excel2FileDataSource data = (Excel2FileDataSource)dataSource;

            // The settings reference is shared, not cloned, so changes made through either data
            // source are seen by both.
            this.settings = data.settings;
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            string displayName;
            if (this.IsDataFromClipboard)
            {
                // The clipboard name is the Clipboard resource, plus the worksheet name in
                // parentheses when one is set.
                displayName = Resources.Clipboard;
                if (Settings != null && !string.IsNullOrEmpty(Settings.WorksheetName))
                {
                    displayName += " (" + Resources.Excel_WorksheetName + " - " + this.settings.WorksheetName + ")";
                }
                return DataSourceNode.Create("Clipboard.svg", displayName);
            }

            if (this.DataOriginIsStream)
            {
                displayName = Resources.DataTableHistory_DataFromStream;
            }
            else
            {
                // The uploaded name is preferred, falling back to FilePath when it yields null, in
                // the same way as DocumentTitle.
                string fileName = PathUtilities.GetDisplayFileName(UploadedFileName) ??
                                  PathUtilities.GetDisplayFileName(FilePath);

                displayName = this.settings == null
                    ? fileName
                    : Localization.Format("{0} - {1}", fileName, this.settings.WorksheetName);
            }
            return DataSourceNode.TodoFileDataSource(displayName);
        }

        /// <summary>
        /// Reads at most maxRows rows in a child process and writes them as one SBDF table whose
        /// schema is built first from the reader's columns.
        /// </summary>
        private void ExecuteQueryOutOfProcess(QueryResultWriter wr, int maxRows)
        {
            using (var reader = new Excel2DataRowReader(this.Settings, true, (Action<string, string>)null, this.CreateOrigin(), true) )
            {
                StdfTableMetadataBuilder builder = new StdfTableMetadataBuilder();
                foreach (var column in reader.Columns)
                {                    

                    StdfColumnMetadata metaData =
                        new StdfColumnMetadata(column.Name,
                            SbdfDataWriter.MapValueType(column.DataType));

                    // Keeps the column index property on the outgoing metadata so that linking
                    // back to the Excel column still works.
                    TransferColumnProperties(column.Properties, metaData);

                    builder.AddColumn(metaData);
                }

                using (var outputWriter = wr.AcquireSbdfTableWriter(builder.Build()))
                {
                    // Holds the first error message reported for each column in the current row
                    // and is cleared after every row.
                    var rowErrors = new System.Collections.Generic.Dictionary<string, string>();
                    // Only the first error per column is kept; later reports for the same column
                    // in the same row are dropped.
                    reader.ErrorReporter = (colName, error) =>
                    {
                        if (!rowErrors.ContainsKey(colName))
                        {
                            rowErrors.Add(colName, error);
                        }
                    };
                    int rowsHandled = 0;
                    // The row limit is checked before MoveNext, so no extra row is read once
                    // maxRows is reached, and maxRows of 0 writes no rows.
                    while (rowsHandled < maxRows && reader.MoveNext())
                    {
                        foreach (var column in reader.Columns)
                        {
                            // A valid cell writes its value. An invalid cell writes an error value
                            // carrying the reported message if there is one, or else a plain
                            // invalid value.
                            if (column.Cursor.IsCurrentValueValid)
                            {
                                outputWriter.AddValue(column.Cursor.CurrentDataValue.ValidValue);
                            }
                            else
                            {
                                string error;
                                if (rowErrors.TryGetValue(column.Name, out error))
                                {
                                    outputWriter.AddValue(StdfValueType.Int.ErrorValue(error));
                                }
                                else
                                {
                                    outputWriter.AddValue(StdfValueType.Int.InvalidValue);
                                }
                            }
                        }
                        ++rowsHandled;
                        // Cleared so that an error reported in one row is not attached to the same
                        // column in the next row.
                        rowErrors.Clear();
                    }
                }
            }
        }

        internal override DataSourceOutOfProcessExecutionInfo GetOutOfProcessExecutionInfo(
            IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            // Returning null means the source cannot run in a child process when the subprocess
            // service is unavailable.
            if (!serviceProvider.GetService<SubprocessService>().Available)
            {
                return null;
            }
            // The two prompt model wrapper types that may be sent across the process boundary.
            var promptModelTypes = new System.Collections.Generic.List<Type>() { typeof(RichExcel2PromptModelWrapper), typeof(BasicExcel2PromptModelWrapper) };
            return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.SameBitnessAsHostProcess, promptModelTypes);
        }

        internal override void ApplyPromptModel(ICallbackEnabledPromptModel promptModel)
        {
            // The model must be an Excel2PromptModelWrapper, and settings must already exist; the
            // inner model's values replace the current settings.
            this.settings.ApplyPromptModel(((Excel2PromptModelWrapper)promptModel).Excel2PromptModel);
        }

        internal override bool PassWordRequired
        {
            // Reports that a password is needed only when the settings hold a non-empty password.
            get { return this.settings != null && !string.IsNullOrEmpty(this.settings.Password); }
        }

        /// <summary>
        /// Prepares the settings for reading in three cases: no settings yet, a changed file path,
        /// or an unloaded workbook. It yields any password prompts raised while the workbook opens,
        /// and then may yield one settings prompt whose answer it applies.
        /// </summary>
        private System.Collections.Generic.IEnumerable<T> GetPromptModels<T>(PromptService promptService, IPromptUserService promptUserService, DataSourcePromptMode promptMode, bool isOutOfProcess)
        {
            // Set only when fresh settings were built; under RequiredOnly it is the only case that
            // shows the settings prompt.
            bool settingsChanged = false;

            // First connect: the worksheet name is null, so the heuristics open the workbook, pick
            // the first worksheet and detect the header and type rows.
            if (this.settings == null)
            {
                this.settings = new Excel2DataSourceSettings(this.FilePathInternal, null, this.UploadedFileName);
                foreach(var item in this.settings.ApplyHeuristics<T>(this.CreateOrigin(), isOutOfProcess))
                {
                    // With PromptMode None, any prompt request, such as a workbook password, stops
                    // the import instead of being yielded.
                    if (promptMode == DataSourcePromptMode.None)
                    {
                        throw new ImportException("Failed to prompt");
                    }
                    yield return item;
                }
                settingsChanged = true;
            }
            else if (!this.settings.FilePath.Equals(this.FilePathInternal, StringComparison.CurrentCulture))
            {
                // Same file name in another directory: the user's settings are kept and only the
                // path is updated before the workbook references are refreshed.
                if (Path.GetFileName(this.FilePathInternal).Equals(Path.GetFileName(this.settings.FilePath), StringComparison.CurrentCulture))
                {
                    // Same file name, only changed path
                    // We do this in case a temporary file is copied before reaching the server
                    this.settings.FilePath = this.FilePathInternal;
                    foreach (var pm in this.settings.UpdateExcelReferences<T>(isOutOfProcess))
                    {
                        if (promptMode == DataSourcePromptMode.None)
                        {
                            throw new ImportException("Failed to prompt");
                        }
                        yield return pm;
                    }

                }
                else
                {
                    // A different file makes the old settings meaningless, so they are rebuilt
                    // from heuristics without an uploaded file name.
                    this.settings = new Excel2DataSourceSettings(this.FilePathInternal, null, null);
                    foreach (var item in this.settings.ApplyHeuristics<T>(this.CreateOrigin(), isOutOfProcess))
                    {
                        if (promptMode == DataSourcePromptMode.None)
                        {
                            throw new ImportException("Failed to prompt");
                        }
                        yield return item;
                    }

                    settingsChanged = true;
                }
            }
            else if (!this.settings.IsWorkbookLoaded)
            {
                // Same path but no open workbook, as after deserialization, where the Syncfusion
                // state is not serialized: the workbook is reopened, which may prompt for a
                // password.
                foreach (var item in this.settings.UpdateExcelReferences<T>(isOutOfProcess))
                {
                    if (promptMode == DataSourcePromptMode.None)
                    {
                        throw new ImportException("Failed to prompt");
                    }
                    yield return item;
                }
            }

            // A prompt is shown under All when prompting is allowed (out of process always counts
            // as allowed), or under RequiredOnly only when the settings were just built. For
            // example, RequiredOnly with reused settings on the same path shows nothing.
            if ((promptMode == DataSourcePromptMode.All && (isOutOfProcess || promptService.IsPromptingAllowed)) ||
                ((promptMode == DataSourcePromptMode.RequiredOnly) &&
                 settingsChanged))
            {
                // A null wrapper means no prompt is shown and the settings stay as they are.
                Excel2PromptModelWrapper promptModelWrapper = Excel2PromptModelWrapper.Create(promptUserService, this.settings);
                if (promptModelWrapper != null)
                {
                    if (promptMode == DataSourcePromptMode.All && !settingsChanged)
                    {
                        // Only when reused settings are prompted under All is the workbook and
                        // engine released before the prompt; freshly built settings keep theirs
                        // loaded.
                        this.settings.UnloadWorkbook();
                    }

                    if (isOutOfProcess)
                    {
                        // Out of process, the consumer fills pr.PromptModel before resuming the
                        // iterator, so the answer is read from the request after the yield.
                        var pr = new SerializablePromptRequest(promptModelWrapper, null);
                        yield return (T)(object)pr;
                        // Because this follows the yield, the answers take effect only when the
                        // consumer resumes enumeration.
                        this.settings.ApplyPromptModel(((Excel2PromptModelWrapper)pr.PromptModel).Excel2PromptModel);
                    }
                    else
                    {
                        yield return (T)(object)promptModelWrapper;
                        this.settings.ApplyPromptModel(promptModelWrapper.Excel2PromptModel);
                    }
                }
            }
        }

        internal override DataSource Clone()
        {
            #pragma warning disable CS0618 // Type or member is obsolete
            var clone = (Excel2FileDataSource)base.Clone();
            #pragma warning restore CS0618 // Type or member is obsolete
            if (this.settings != null)
            {
                // Gives the clone its own settings lists and dictionaries, while the open workbook
                // is shared through its reference count.
                clone.settings = this.settings.Clone();
            }

            return clone;
        }

        #pragma warning disable CS0618 // Type or member is obsolete
        private Excel2FileDataSource(SerializationInfo info, StreamingContext context) : base(info, context)
        #pragma warning restore CS0618 // Type or member is obsolete
        {
            // Restores the saved settings. No open workbook comes back, and the password is
            // restored only when the context is not Persistence.
            this.settings = (Excel2DataSourceSettings)info.GetValue("Settings", typeof(Excel2DataSourceSettings));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Settings", this.settings, typeof(Excel2DataSourceSettings));
        }

        /// <summary>
        /// Gets or sets the settings that is to be used when the import is performed.
        /// </summary>
        /// <remarks>
        /// An important setting is the name of the file, the <see cref="Excel2DataSourceSettings.FilePath"/> property.
        /// This property should be specified before <see cref="FileDataSource.HandleNewFile"/> is called.
        /// </remarks>
        public Excel2DataSourceSettings Settings
        {
            get { return this.settings; }
            set { this.settings = value; }
        }

        /// <summary>
        /// Overloaded to return the a Excel2007-specific hard-coded string that will be used as the reader's
        /// <see cref="AbstractDataSource.SourceDescription"/>.
        /// </summary>
        internal override string FileTypeDescription { get { return Resources.FileTypeDescription_Excel; } }

        /// <summary>
        /// Adds information to a data table history.
        /// </summary>
        /// <param name="builder"> Information will be added to this data table history builder. </param>
        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
            base.GenerateDataHistoryCore(builder);
            // The worksheet name is added to the history only when it is known.
            if (this.settings != null && this.settings.WorksheetName != null)
            {
                builder.AddDetail(Resources.Excel_WorksheetName, this.settings.WorksheetName);
            }
        }

        /// <summary>
        /// Returns whether this data source supports web prompting
        /// </summary>
        protected override bool SupportsWebPromptingCore()
        {
            return true;
        }
    }
}
