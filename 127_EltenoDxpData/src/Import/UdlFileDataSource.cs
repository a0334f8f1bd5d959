/*
 * Connects to a database described by a Universal Data Link file through OLE DB. ConnectCore
 * builds a working copy of the settings and opens a connection in a loop that asks for credentials
 * after authentication failures. It then either reuses a stored SQL statement or asks the user for
 * one through a dialog that is given the open connection. Only after that succeeds is the settings
 * field replaced with a copy carrying the final user, password, statement and name. Each data load
 * then runs that statement through a fresh DatabaseExtendedReader built from the connection
 * string.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using log4net;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Import {
    /// <summary>
    /// Represents a Universal Data Link (UDL) file.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class UdlFileDataSource : FileDataSource {

        /// <summary>
        /// The logger of this class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UdlFileDataSource));

        /// <summary>
        /// Null until a successful connect, the Settings setter or deserialization; while it is
        /// null, ConnectCore starts from the file path with an empty statement and name.
        /// </summary>
        private UdlDataSourceSettings settings;

        /// <summary>
        /// Initializes a new instance of the UdlFileDataSource class.
        /// </summary>
        public UdlFileDataSource() {
        }

        /// <summary>
        /// Initializes a new instance of the UdlFileDataSource class with a
        /// specified file path.
        /// </summary>
        /// <param name="filePath">A file path.</param>
        public UdlFileDataSource(string filePath)
            : base(filePath) {
        }

        /// <summary>
        /// When settings exist, User and Password are assigned onto the clone's settings object
        /// after the base clone.
        /// </summary>
        internal override DataSource Clone() {
            UdlFileDataSource cloned = (UdlFileDataSource) base.Clone();
            if (null != settings) {
                cloned.settings.User = this.settings.User;
                cloned.settings.Password = this.settings.Password;
            }
            return cloned;
        }

        internal override string FileTypeDescription {
            get {
                return Properties.Resources.FileTypeDescription_UniversalDataLink;
            }
        }

        /// <summary>
        /// True when the settings name the System.Data.OleDb provider, which asks callers for
        /// single-threaded access.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override bool NeedsSingleThreadedAccess() {
            return this.Settings.Provider.Equals("System.Data.OleDb");
        }

        /// <summary>
        /// A non-empty data source name from the settings, such as one chosen in the SQL statement
        /// dialog, replaces the base title.
        /// </summary>
        public override string DocumentTitle {
            get {
                if (settings == null || string.IsNullOrEmpty(settings.DataSourceName)) {
                    return base.DocumentTitle;
                }
                return settings.DataSourceName;
            }
        }

        /// <summary>
        /// True only when settings exist and hold a non-empty password.
        /// </summary>
        internal override bool PassWordRequired {
            get {
                return settings != null && !string.IsNullOrEmpty(settings.Password);
            }
        }

        internal override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, DataLoadSettings loadSettings) {
            var retry = true;
            var canPrompt = true;

            // canPrompt depends on the prompt service alone; the promptMode argument is not
            // consulted in this method.
            if (!loadSettings.PromptService.IsPromptingAllowed) {
                canPrompt = false;
            }

            // Works on a copy, so a cancelled or failed connect leaves the stored settings
            // untouched.
            UdlDataSourceSettings dataSourceSettings = null;

            if (settings == null) {
                dataSourceSettings = new UdlDataSourceSettings(FilePathInternal, string.Empty, string.Empty);
            } else {
                dataSourceSettings = new UdlDataSourceSettings(this.settings.FilePath, this.settings.SqlStatement, this.settings.DataSourceName);
                dataSourceSettings.User = this.settings.User;
                dataSourceSettings.Password = this.settings.Password;
            }

            OleDbConnection dbConnection = null;
            try {
                // The connection string is built from the file path plus any User and Password, so
                // a credential change needs a new connection object, as created after the prompt
                // below.
                dbConnection = new OleDbConnection(dataSourceSettings.ConnectionString);
                retry = true;
                var mssqlx64 = false;
                // Loops until Open succeeds; each failure either prompts for credentials and
                // retries or leaves the loop through an exception.
                while (retry) {
                    try {
                        ProgressService.CurrentProgress.ExecuteSubtask(Properties.Resources.Database_OpeningConnection,
                            () => {
                                dbConnection.Open();
                                retry = false;
                            });
                    } catch (OleDbException e) {
                        if (log.IsDebugEnabled) {
                            log.Debug(Localization.FormatInvariant("Failed to open connection, ErrorCode={0}", e.ErrorCode), e);
                        }
                        // Retries on an authentication failure, or on error code 0x80004005 the
                        // first time it is seen. After that, mssqlx64 blocks a second retry for
                        // that code unless the provider also reports it as an authentication
                        // failure.
                        if (DatabaseDataSource.AuthenticationFailed(dataSourceSettings.Provider, e) ||
                            (!mssqlx64 && e.ErrorCode == unchecked((int)0x80004005))) {
                            if (e.ErrorCode == unchecked((int)0x80004005)) { // workaround for microsoft issue for SQLServer x64 connect
                                mssqlx64 = true;
                            }
                            /* For authentification failure we are asking for the username and password */
                            if (canPrompt) {
                                // The credentials dialog is titled from the file name without its
                                // extension and is pre-filled with the current user.
                                var credentials = new DataSourceCredentials(Path.GetFileNameWithoutExtension(this.FilePathInternal), true, dataSourceSettings.User);
                                if (loadSettings.PromptService.Prompt(credentials) != PromptResult.Ok) {
                                    throw new PromptCanceledException();
                                }

                                // Empty answers keep the previous user or password instead of
                                // clearing them.
                                if (!string.IsNullOrEmpty(credentials.UserName)) {
                                    dataSourceSettings.User = credentials.UserName;
                                }
                                if (!string.IsNullOrEmpty(credentials.Password)) {
                                    dataSourceSettings.Password = credentials.Password;
                                }

                                dbConnection.Close();
                                dbConnection = new OleDbConnection(dataSourceSettings.ConnectionString);

                            } else {
                                // This and the other InvalidOperationException thrown inside the
                                // outer try block are caught below and rethrown as an
                                // ImportException.
                                throw new InvalidOperationException("User prompt needed but prompt mode or application mode disallow displaying dialogs.");
                            }
                        } else
                            throw;
                    }
                }

                // With a statement already stored, the settings are replaced by a copy of the
                // working settings and the connection is handed over without asking anything.
                if (!string.IsNullOrEmpty(dataSourceSettings.SqlStatement)) {
                    this.settings = new UdlDataSourceSettings(dataSourceSettings.FilePath, dataSourceSettings.SqlStatement, dataSourceSettings.DataSourceName);
                    this.settings.User = dataSourceSettings.User;
                    this.settings.Password = dataSourceSettings.Password;

                    return DataSourceConnection.CreateConnection2(
                        this, this.CreateReader, serviceProvider);
                } else {
                    // The statement dialog needs both permission to prompt and an open connection,
                    // which it uses through a provider wrapper.
                    if (canPrompt && dbConnection.State == ConnectionState.Open) {
                        DatabaseSqlStatement dlg = new DatabaseSqlStatement(DataProviderManager.Create(dataSourceSettings.Provider, dbConnection));
                        dlg.SqlStatement = dataSourceSettings.SqlStatement;
                        dlg.DataSourceName = dataSourceSettings.DataSourceName;

                        if (PromptResult.Ok != loadSettings.PromptService.Prompt(dlg))
                            throw new PromptCanceledException();

                        // The stored settings take the statement and name from the dialog but the
                        // credentials from the working copy.
                        this.settings = new UdlDataSourceSettings(dataSourceSettings.FilePath, dlg.SqlStatement, dlg.DataSourceName);
                        this.settings.User = dataSourceSettings.User;
                        this.settings.Password = dataSourceSettings.Password;
                        dbConnection.Close();
                        return DataSourceConnection.CreateConnection2(
                            this, this.CreateReader, serviceProvider);
                    } else {
                        // If prompting is allowed but the connection is not open, this branch
                        // throws nothing and control reaches the ImportException at the end.
                        if (!canPrompt) {
                            throw new InvalidOperationException("User prompt needed but prompt mode or "
                            + "application mode disallow displaying dialogs.");
                        }
                    }
                }
            } catch (DbException ex) {
                // Database, argument and invalid-operation errors are all turned into an
                // ImportException carrying the original message.
                throw new ImportException(Localization.FormatInvariant("Unable to import via OLE DB. Message returned: '{0}'.", ex.Message));
            } catch (ArgumentException ex) {
                throw new ImportException(Localization.FormatInvariant("Unable to import via OLE DB. Message returned: '{0}'.", ex.Message));
            } catch (InvalidOperationException ex) {
                throw new ImportException(Localization.FormatInvariant("Unable to import via OLE DB. Message returned: '{0}'.", ex.Message));
            } finally {
                // Closes the connection used for connecting and the dialog on every path; the
                // loads themselves open their own connection from the connection string.
                if (dbConnection != null && dbConnection.State == ConnectionState.Open) {
                    dbConnection.Close();
                }
            }
            // Reached only when no statement is stored, prompting is allowed and the connection
            // ended up not open.
            throw new ImportException("Connection failed");
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode() {
            return DataSourceNode.TodoFileDataSource(this.GetDisplayName());
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode) {
            throw new InvalidOperationException("The overload with loadsettings should always be called instead");
        }

        /// <summary>
        /// Each call builds a new reader from the stored connection string and statement, so it
        /// depends on a connect having set the settings field.
        /// </summary>
        private DataRowReader CreateReader(IServiceProvider serviceProvider) {
            var streamReader = new DatabaseExtendedReader("System.Data.OleDb", this.Settings.ConnectionString, this.Settings.SqlStatement);
            return new IDataReaderWrapper(streamReader, new PartialDataLoadReport(), this.CreateOrigin());
        }

        /// <summary>
        /// Gets or sets the settings of this data source.
        /// </summary>
        public UdlDataSourceSettings Settings {
            get { return settings; }
            set { this.settings = value; }
        }

        /// <summary>
        /// Reads the settings back under the same "Settings" key that GetObjectData writes with the
        /// declared settings type.
        /// </summary>
        private UdlFileDataSource(SerializationInfo info, StreamingContext context) : base(info, context) {
            this.settings = (UdlDataSourceSettings)info.GetValue("Settings", typeof(UdlDataSourceSettings));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("Settings", this.settings, typeof(UdlDataSourceSettings));
        }
    }
}
