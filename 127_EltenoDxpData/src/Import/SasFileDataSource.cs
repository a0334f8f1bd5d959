using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.Win32;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Import
{
    [Serializable]
    [PersistenceVersion(1, 0)]
    internal sealed partial class SasFileDataSource : FileDataSource
    {
        /// <summary>
        /// This is the settings used to tell the <see cref="SasFileDataSource"/>
        /// about the file and some details about how to read the data.
        /// </summary>
        private SasFileDataSourceSettings settings;

        /// <summary>
        /// Constructor used by serialization
        /// </summary>
        internal SasFileDataSource()
        {
            // This is alright
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SasFileDataSource"/> class with the specified file path.
        /// </summary>
        /// <param name="filePath">The path and name of the datasource file.</param>
        public SasFileDataSource(string filePath)
            : this(new SasFileDataSourceSettings(filePath))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SasFileDataSource"/> class with the specified settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public SasFileDataSource(SasFileDataSourceSettings settings)
        {
            // The settings object is kept by reference, not copied, so later changes made through
            // Settings or the prompt are seen by this data source.
            Robustness.ValidateArgumentNotNull("settings", settings);
            this.settings = settings;
            // FilePath is taken from the settings after their constructor has lowered the
            // extension, so the base path and the settings path start out equal.
            FilePath = settings.FilePath;
        }

        /// <summary>
        /// Chooses how to run the import in a helper process. It returns null when no subprocess
        /// service is available or no provider registration is found in either registry view.
        /// </summary>
        internal override DataSourceOutOfProcessExecutionInfo GetOutOfProcessExecutionInfo(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            var ss = serviceProvider.GetService<SubprocessService>();
            if (!ss.Available)
                return null;

            // A provider registered in the default view can run in a helper with the same bitness
            // as the host. Otherwise a provider found only in the 32-bit view needs a 32-bit
            // helper.
            if (IsDriverInstalled(RegistryView.Default))
                return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.SameBitnessAsHostProcess);

            if (IsDriverInstalled(RegistryView.Registry32))
                return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.Only32Bit);

            return null;
        }

        internal override DataSourceOutOfProcessConnection ConnectOutOfProcess(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            // Init runs before the connection is built, so the settings path follows
            // FilePathInternal and an unreadable file fails here.
            Init();

            // Only a full prompt mode sends the column prompt across the process boundary. Other
            // modes read with the stored settings.
            if (promptMode == DataSourcePromptMode.All)
                return DataSourceOutOfProcessConnection.CreateCallbackConnection(ExecuteQuery, GetSerializablePromptModels());

            return DataSourceOutOfProcessConnection.CreateCallbackConnection(ExecuteQuery, null);
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            return DataSourceNode.TodoFileDataSource(GetDisplayName());
        }

        /// <summary>
        /// Callback run by the helper process. It streams every row of the file into an SBDF table
        /// writer.
        /// </summary>
        void ExecuteQuery(QueryResultWriter writer, int maxRows)
        {
            // Any value below Int32.MaxValue is treated as a row limit, which this reader cannot
            // honour, so the call is rejected instead of loading more rows than were asked for.
            if (maxRows < Int32.MaxValue)
                throw ExceptionHelper.InvalidOperation("The sas datasource does not support limiting number of rows.");

            using (var reader = new SasFileDataReader(settings))
            {
                var metadata = DataSourceOutOfProcessConnection.CreateMetadata(reader, null);
                using (var tableWriter = writer.AcquireSbdfTableWriter(metadata))
                {
                    DataSourceOutOfProcessConnection.CopyData(reader, metadata, tableWriter);
                }
            }
        }

        /// <summary>
        /// Performs the core SAS data source connection.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="promptMode">The prompt mode.</param>
        /// <param name="loadSettings">Loadsettings used when loading data.</param>
        /// <returns>A data source connection.</returns>
        internal override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, DataLoadSettings loadSettings)
        {
            // In a 64-bit application, this test will prevent any attempt
            // to access a 32-bit SAS driver:
            ValidateDriver();

            // Runs after the driver check, so a missing driver is reported before the file is
            // touched.
            Init();

            // Prompt models are passed only when the prompt service allows prompting and the mode
            // asks for it. Both must hold, or the plain connection is used.
            if (loadSettings.PromptService.IsPromptingAllowed && promptMode == DataSourcePromptMode.All)
            {
                return DataSourceConnection.CreateConnection2(this, CreateReader, serviceProvider, GetPromptModels());
            }
            return DataSourceConnection.CreateConnection2(this, CreateReader, serviceProvider);
        }

        /// <summary>
        /// Always throws. Connections must go through the overload that takes load settings,
        /// because it reads the prompt service from them.
        /// </summary>
        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            //This function should never be called. ConnectCore(IServiceProvider, DataSourcePromptMode, DataLoadSettings) 
            // should be called instead.
            throw new InvalidOperationException("The overload with loadsettings should always be called instead");
        }

        /// <summary>
        /// Brings settings in line with FilePathInternal and checks that the file can be opened for
        /// reading.
        /// </summary>
        private void Init()
        {
            // Recreate settings-objekt if it is not already there.
            if (settings == null)
            {
                // Happens after the parameterless constructor, or when Settings was set to null.
                settings = new SasFileDataSourceSettings(this.FilePathInternal);
            }
            // Set the filename to the actual file used.
            else if (!settings.FilePath.Equals(this.FilePathInternal, StringComparison.CurrentCulture))
            {
                // The path can change after the settings were made, for example after a saved
                // analysis is relinked. The settings path feeds the connection string and table
                // name.
                settings.FilePath = this.FilePathInternal;
            }
            try
            {
                // Opened and closed at once only to find access problems early. An access-denied
                // error gets a localized message holding the path and is then rethrown.
                File.OpenRead(this.FilePathInternal).Close();
            }
            catch (UnauthorizedAccessException ex)
            {
                ExceptionHelper.SetUserMessage(ex, Localization.Format(Properties.Resources.AccessDenied, this.FilePathInternal), true);
                throw;
            }
        }

        /// <summary>
        /// Iterator, so the reader is opened only when the sequence is enumerated. It yields
        /// exactly one model.
        /// </summary>
        private IEnumerable<object> GetPromptModels()
        {
            IList<SasFileDataColumn> actualColumns;

            // Open a reader to get the (actual) columns with current (preselected) source column name encoding.
            using (var reader = new SasFileDataReader(settings))
                // The actual columns with current encoding.
                actualColumns = reader.ActualColumns;

            var model = new SasFilePromptModel(settings, actualColumns);

            yield return model;
        }

        /// <summary>
        /// Iterator with a side effect: the code after yield runs when the caller asks for the next
        /// item, after the prompt request has been answered. It then adopts the settings returned
        /// through the request's model.
        /// </summary>
        private IEnumerable<SerializablePromptRequest> GetSerializablePromptModels()
        {
            foreach (var model in GetPromptModels())
            {
                var promptRequest = new SerializablePromptRequest(model, null);
                yield return promptRequest;

                // Replaces the whole settings object, so earlier references to the old settings do
                // not see the user's choices.
                settings = ((SasFilePromptModel)promptRequest.PromptModel).Settings;
            }
        }

        /// <summary>
        /// Uses the Settings property, so a reader made after the prompt sees the settings chosen
        /// there.
        /// </summary>
        private DataRowReader CreateReader(IServiceProvider serviceProvider)
        {
            return new IDataReaderWrapper(new SasFileDataReader(this.Settings), new PartialDataLoadReport(), CreateOrigin());
        }

        public override bool IsLinkable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the name of the file type handled by this data source.
        /// </summary>
        /// <value>The name of the file type.</value>
        /// <remarks>
        /// The value is inserted in several user interface texts.
        /// </remarks>
        internal override string FileTypeDescription
        {
            get { return Properties.Resources.FileTypeDescription_SASDataFiles; }
        }

        internal override bool PassWordRequired
        {
            get
            {
                return this.settings != null && !string.IsNullOrEmpty(this.settings.Password);
            }
        }

        /// <summary>
        /// This data source requires access on same thread for connect, read etc.
        /// </summary>
        /// <returns>True if access has to be on same thread for concurrent read.</returns>
        [DoNotUseOutsideAssembly]
        internal override bool NeedsSingleThreadedAccess()
        {
            // Always true. Connect and read for this data source stay on one thread.
            return true;
        }

        /// <summary>
        /// Copies the settings from the data source object (which can made by another factory), to this SAS factory data source object.
        /// </summary>
        /// <param name="dataSource">The data source object, typically an ADO connection) holding the settings.</param>
        internal override void CopySettings(DataSource dataSource)
        {
            base.CopySettings(dataSource);

            var asSasFileDataSource = dataSource as SasFileDataSource;
            if (asSasFileDataSource != null)
            {
                // The settings object is shared by reference with the source data source, not
                // cloned.
                this.settings = asSasFileDataSource.settings;
            }
        }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public SasFileDataSourceSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SasFileDataSource"/> class using the data from the serialization stream.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        private SasFileDataSource(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            :
            base(info, context)
        {
            // The key "Settings" must match the one written in GetObjectData.
            this.settings = (SasFileDataSourceSettings)info.GetValue("Settings", typeof(SasFileDataSourceSettings));
        }

        /// <summary>
        /// Populates a serialization info with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Settings", this.settings, typeof(SasFileDataSourceSettings));
        }

        private static bool IsDriverInstalled(RegistryView view)
        {
            // Uses the same provider name as SasFileDataSourceSettings.ProviderName. Both must
            // change together.
            bool result = ComUtilities.ServerInstalled("sas.LocalProvider", view);

            return result;
        }

        /// <summary>
        /// Checks only the default registry view. A provider registered only in the 32-bit view
        /// fails here in a 64-bit process, though the helper process path can still use it.
        /// </summary>
        private static void ValidateDriver()
        {
            if (IsDriverInstalled(RegistryView.Default))
                return;

            var e = new ImportException("The required SAS OLE DB driver is not installed.");
            ExceptionHelper.SetUserMessage(e, Properties.Resources.Import_SAS_OleDbDriverNotInstalled, true);
            throw e;
        }
    }

    /// <summary>
    /// This factory class is needed to create and support file data sources in Elteno,
    /// in what file formats it supports and in what priority.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SasFileDataSourceFactory : FileDataSourceFactory<SasFileDataSource>
    {
        /// <summary>
        /// Matched against the end of the file name without the dot. Settings also maps ".sd2", but
        /// this factory does not claim that extension.
        /// </summary>
        private static readonly string[] Suffixes = new[] { "sas7bdat" };
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SasFileDataSourceFactory"/> class.
        /// </summary>
        public SasFileDataSourceFactory()
            : base(DataSourceTypeIdentifiers.SasFileDataSource,
                LicensedFeatures.OpenFileData)
        {
        }

        internal override IList<SupportedFileExtension> SupportedFileExtensions
        {
            get
            {
                return new List<SupportedFileExtension>
                {
                    new SupportedFileExtension(Properties.Resources.FileTypeDescription_SASDataFiles, Suffixes)
                };
            }
        }

        internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read)
        {
            Robustness.ValidateArgumentNotNull("fileName", fileName);

            foreach (string extension in Suffixes)
            {
                // Case-insensitive suffix test, so "DATA.SAS7BDAT" scores 90 and any other name
                // scores 0.
                if (fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    return 90;
            }

            return 0;
        }

        /// <summary>
        /// Always throws. Callers must use the overload that also takes a stream opener.
        /// </summary>
        protected override int GetFileFormatMatchCore(string fileName)
        {
            throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
        }

        internal override DataSource Create()
        {
            return new SasFileDataSource();
        }

        internal override FileDataSource Create(IFileHandle fileHandle)
        {
            // Builds the data source from a temporary file made from the handle, not from the
            // handle's own location.
            return CreateFromTempFile(fileHandle, filePath => new SasFileDataSource(filePath));
        }
    }
}
