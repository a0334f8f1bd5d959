/*
 * Imports a table from an Access database file over OLE DB, either in process through a row reader
 * or out of process by streaming query results into an SBDF table writer. Both connect paths first
 * check that a usable provider is installed. They then run the lazy prompt sequence in
 * GeneratePromptModels2, which opens the connection, asks for a password while opening fails with
 * the recognised error code, and asks for the SQL statement when none is stored. The finished
 * settings are written to the settings field, and the reader and query callbacks later take the
 * connection string and SQL from there. The settings are carried through cloning, CopySettings and
 * serialization under the "Settings" key.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using System.Data.OleDb;
using Elteno.Dxp.Framework.DocumentModel;
using System.IO;
using Microsoft.Win32;
using System.Data;
using System.Data.Common;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.ImmutableCollections;
using System.Diagnostics;
using log4net;
using Elteno.Dxp.Framework.Services;
using System.Linq;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Represents a Microsoft Access data source.
    /// </summary>
    [Serializable]
    [PersistenceVersion(1, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class AccessFileDataSource : FileDataSource
    {
        /// <summary>
        /// Null until a prompt sequence completes, deserialization or CopySettings fills it.
        /// Settings, CreateReader and ExecuteQuery read through it without a null check, so it must
        /// be set before they run.
        /// </summary>
        AccessDataSourceSettings settings;

        private static readonly ILog log = LogManager.GetLogger(typeof(AccessFileDataSource));

        [DoNotUseOutsideAssembly]
        internal AccessFileDataSource()
            : base()
        {
        }

        internal override string FileTypeDescription
        {
            get { return Properties.Resources.FileTypeDescription_Access; }
        }

        /// <summary>
        /// True only when settings exist and hold a non-empty password; a null settings object
        /// counts as no password.
        /// </summary>
        internal override bool PassWordRequired
        {
            get
            {
                return settings != null ? !string.IsNullOrEmpty(settings.Password) : false;
            }
        }

        public override bool IsLinkable
        {
            get { return base.IsLinkable; }
        }

        /// <summary>
        /// After the base clone, the password is copied onto the clone's settings explicitly
        /// whenever this instance has settings.
        /// </summary>
        internal override DataSource Clone()
        {
            AccessFileDataSource clone = (AccessFileDataSource)base.Clone();
            if (settings != null)
            {
                clone.settings.Password = settings.Password;
            }
            return clone;
        }

        // OLE DB provider used by this data source
        private const string ProviderNameJet = "Microsoft.Jet.OLEDB.4.0";
        private const string ProviderNameAce = "Microsoft.ACE.OLEDB.12.0";

        /// <summary>
        /// Picks the bitness for out-of-process execution: the host's own registry view is tried
        /// before the 32-bit view, and ACE is tried before Jet. Null means no out-of-process
        /// execution, either because the subprocess service is unavailable or because no provider
        /// applies. Example: a .accdb file with ACE registered only in the 32-bit view returns
        /// Only32Bit. The same file with no ACE at all returns null, because Jet is considered only
        /// for .mdb names.
        /// </summary>
        internal override DataSourceOutOfProcessExecutionInfo GetOutOfProcessExecutionInfo(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            var subprocessService = serviceProvider.GetService<SubprocessService>();
            if (!subprocessService.Available)
                return null;

            if (AccessFileDataSourceFactory.IsAceDriverInstalled(RegistryView.Default))
                return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.SameBitnessAsHostProcess);
            if (AccessFileDataSourceFactory.IsAceDriverInstalled(RegistryView.Registry32))
                return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.Only32Bit);

            // Only check for the Jet driver if the file extension is mdb, in other cases it won't be used for sure, so calling IsJetDriverInstalled would be unnecessary.
            // This is an important optimization, calling IsJetDriverInstalled may be expensive as we end up in an Activator.CreateInstance call.
            if (FileName.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase))
            {
                if (AccessFileDataSourceFactory.IsJetDriverInstalled(RegistryView.Default))
                    return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.SameBitnessAsHostProcess);
                if (AccessFileDataSourceFactory.IsJetDriverInstalled(RegistryView.Registry32))
                    return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.Only32Bit);
            }

            return null;
        }

        /// <summary>
        /// Uses the display name when GetDisplayName returns a string, and falls back to the stored
        /// data source name otherwise.
        /// </summary>
        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            return DataSourceNode.TodoFileDataSource(this.GetDisplayName() is string n ? n : this.Settings.DataSourceName);
        }

        /// <summary>
        /// The provider check runs before any prompt or connection. The prompt sequence is handed
        /// over unenumerated, so it runs lazily inside the connection, and CreateReader later reads
        /// the settings that sequence stored.
        /// </summary>
        internal override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, DataLoadSettings loadSettings)
        {
            ValidateDriver();
            // Prompting needs both a prompt mode other than None and a prompt service that allows
            // prompting; otherwise GeneratePromptModels2 throws when it reaches a prompt.
            bool showPrompt = promptMode != DataSourcePromptMode.None && loadSettings.PromptService.IsPromptingAllowed;
            return DataSourceConnection.CreateConnection2(this, new QueryExecutor2(CreateReader), serviceProvider, GeneratePromptModels(showPrompt));
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            throw new InvalidOperationException("The overload with loadsettings should always be called instead");
        }

        /// <summary>
        /// Unlike the in-process path, this does not consult a prompt service. It passes
        /// ExecuteQuery as the data callback and yields whole serializable requests, so the
        /// provider callback travels with the SQL prompt.
        /// </summary>
        internal override DataSourceOutOfProcessConnection ConnectOutOfProcess(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            ValidateDriver();
            bool showPrompt = promptMode != DataSourcePromptMode.None;
            return DataSourceOutOfProcessConnection.CreateCallbackConnection(ExecuteQuery, GenerateSerializablePromptModels(showPrompt));
        }

        /// <summary>
        /// The settings reference is shared, not copied. Changes made through either source's
        /// settings object, such as the FilePath assignment in GeneratePromptModels2, are seen by
        /// both until one of them replaces its field.
        /// </summary>
        internal override void CopySettings(DataSource dataSource)
        {
            base.CopySettings(dataSource);
            if (dataSource is AccessFileDataSource other)
            {
                settings = other.settings;
            }
        }

        /// <summary>
        /// Opens a reader over the stored connection string and SQL, derives the column metadata
        /// from it, acquires an SBDF table writer for that metadata and copies the rows. Both the
        /// reader and the writer are disposed when done.
        /// </summary>
        private void ExecuteQuery(QueryResultWriter writer, int numRows)
        {
            using (var reader = new DatabaseExtendedReader("System.Data.OleDb", Settings.ConnectionString, Settings.SqlStatement))
            {
                // The metadata has to exist before the table writer can be acquired, because the
                // writer is created from it.
                var metadata = DataSourceOutOfProcessConnection.CreateMetadata(reader, null);
                using (var sbdfTableWriter = writer.AcquireSbdfTableWriter(metadata))
                {
                    DataSourceOutOfProcessConnection.CopyData(reader, metadata, sbdfTableWriter);
                }
            }
        }

        /// <summary>
        /// ACE registered in the default view accepts any extension. Otherwise a .mdb file needs
        /// Jet and a .accdb file needs ACE, while other extensions such as .mde pass without a
        /// check. Example: a .accdb file on a machine with only Jet gets past the first check and
        /// throws at the second, naming the ACE provider.
        /// </summary>
        private void ValidateDriver()
        {
            if (AccessFileDataSourceFactory.IsAceDriverInstalled(RegistryView.Default))
                return;

            if (!AccessFileDataSourceFactory.IsJetDriverInstalled(RegistryView.Default) && FileName.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase))
            {
                var ex = new ImportException($"Required Access OLE DB provider '{ProviderNameJet}' not installed.");
                ex.SetUserMessage(Localization.Format(Properties.Resources.Import_OleDbProviderNotFound, ProviderNameJet,
                    Properties.Resources.Import_OleDb_DatabaseTypeAccess), true);
                throw ex;
            }
            if (!AccessFileDataSourceFactory.IsAceDriverInstalled(RegistryView.Default) && FileName.EndsWith(".accdb", StringComparison.OrdinalIgnoreCase))
            {
                var ex = new ImportException($"Required Access OLE DB provider '{ProviderNameAce}' not installed.");
                ex.SetUserMessage(Localization.Format(Properties.Resources.Import_OleDbProviderNotFound, ProviderNameAce,
                    Properties.Resources.Import_OleDb_DatabaseTypeAccess), true);
                throw ex;
            }
        }

        /// <summary>
        /// Adapts GeneratePromptModels2 for the in-process connection by yielding only each
        /// request's PromptModel. DbExceptions raised while the inner iterator is stepped are
        /// rethrown as ImportException with the provider message. The yield sits outside the try
        /// because C# does not allow yield return inside a try block that has a catch clause.
        /// </summary>
        private IEnumerable<object> GeneratePromptModels(bool allowShowUI)
        {
            IEnumerator<SerializablePromptRequest> promptModelEnumerator;
            try
            {
                // Creating the enumerator of an iterator runs none of its body, so opening the
                // connection and prompting happen on the first MoveNext below.
                promptModelEnumerator = GeneratePromptModels2(allowShowUI).GetEnumerator();
            }
            catch (DbException ex)
            {
                throw new ImportException($"Unable to import Access database. Message returned: '{ex.Message}'.", ex);
            }

            // People seem to forget this using statement due to the enumerator not being implicitly disposable.
            using (promptModelEnumerator)
            {
                // Ends when MoveNext returns false; the using block then disposes the inner
                // enumerator, which also runs any pending cleanup in the iterator.
                while (true)
                {
                    SerializablePromptRequest current;
                    try
                    {
                        if (!promptModelEnumerator.MoveNext())
                            break;
                        current = promptModelEnumerator.Current;
                    }
                    catch (DbException ex)
                    {
                        throw new ImportException($"Unable to import Access database. Message returned: '{ex.Message}'.", ex);
                    }

                    yield return current.PromptModel;
                }
            }
        }

        /// <summary>
        /// Same stepping and exception translation as GeneratePromptModels, but it yields the whole
        /// request so that the out-of-process caller also receives the provider callback attached
        /// to the SQL prompt.
        /// </summary>
        private IEnumerable<SerializablePromptRequest> GenerateSerializablePromptModels(bool allowShowUI)
        {
            IEnumerator<SerializablePromptRequest> promptModelEnumerator;
            try
            {
                promptModelEnumerator = GeneratePromptModels2(allowShowUI).GetEnumerator();
            }
            catch (DbException ex)
            {
                throw new ImportException($"Unable to import Access database. Message returned: '{ex.Message}'.", ex);
            }

            // People seem to forget this using statement due to the enumerator not being implicitly disposable.
            using (promptModelEnumerator)
            {
                while (true)
                {
                    SerializablePromptRequest current;
                    try
                    {
                        if (!promptModelEnumerator.MoveNext())
                            break;
                        current = promptModelEnumerator.Current;
                    }
                    catch (DbException ex)
                    {
                        throw new ImportException($"Unable to import Access database. Message returned: '{ex.Message}'.", ex);
                    }

                    yield return current;
                }
            }
        }

        /// <summary>
        /// Works on a copy of the stored settings, so SQL, name and password in this.settings
        /// change only when the sequence reaches one of the assignments to this.settings. Only
        /// FilePath is updated in place beforehand. Each yield suspends until the consumer asks for
        /// the next item. After resuming, the model read back from the request supplies the
        /// password or SQL.
        /// </summary>
        private IEnumerable<SerializablePromptRequest> GeneratePromptModels2(bool allowShowUI)
        {
            AccessDataSourceSettings initialSettings;
            if (settings == null)
            {
                // With no stored settings the SQL is empty, so after connecting the sequence
                // always goes on to the SQL prompt.
                initialSettings = new AccessDataSourceSettings(FilePathInternal, string.Empty, string.Empty);
            }
            else
            {
                // Keeps the stored path in line with the file this source currently points to
                // before the connection string is built.
                settings.FilePath = FilePathInternal;
                initialSettings = new AccessDataSourceSettings(settings.FilePath, settings.SqlStatement, settings.DataSourceName);
                initialSettings.Password = settings.Password;
            }

            var dbConnection = new OleDbConnection(initialSettings.ConnectionString);

            // Keep trying to open the connection, prompting for a password when allowed.
            bool retry = true;
            // Repeats until opening succeeds. Each failure that TryOpenConnection reports as false
            // yields one credentials prompt, and other errors propagate out of the loop. There is
            // no attempt limit, so a wrong password simply prompts again.
            while (retry)
            {
                if (TryOpenConnection(dbConnection))
                {
                    retry = false;
                }
                else
                {
                    if (allowShowUI)
                    {
                        string dataSourceName = Path.GetFileNameWithoutExtension(FilePathInternal);
                        var dlg = new DataSourceCredentials(dataSourceName, false, null);
                        var prr = new SerializablePromptRequest(dlg, null);
                        yield return prr;
                        // The model is read back from the request after resuming, so whatever
                        // credentials model the consumer left there supplies the new password.
                        dlg = (DataSourceCredentials)prr.PromptModel;

                        initialSettings.Password = dlg.Password;
                        // The failed connection is closed and replaced by one built from the
                        // updated connection string for the next attempt.
                        dbConnection.Close();
                        dbConnection = new OleDbConnection(initialSettings.ConnectionString);
                    }
                    else
                    {
                        throw new InvalidOperationException("User prompt needed but prompt mode or application mode disallow displaying dialogs.");
                    }
                }
            }

            // With a query already given, the prompt is skipped, the settings are stored and
            // the connection is closed.
            if (!string.IsNullOrEmpty(initialSettings.SqlStatement))
            {
                // A stored query means no SQL prompt. The settings are stored as a new object that
                // keeps the password that opened the connection.
                this.settings = new AccessDataSourceSettings(initialSettings.FilePath, initialSettings.SqlStatement, initialSettings.DataSourceName);
                settings.Password = initialSettings.Password;
                dbConnection.Close();
                yield break;
            }

            // The SQL prompt gets a provider manager over the open connection, so it can browse
            // tables and columns. It is seeded with any stored name and SQL.
            if (allowShowUI && dbConnection.State == ConnectionState.Open)
            {
                IDataProviderManager idpm = DataProviderManager.Create("System.Data.OleDb", dbConnection);
                DatabaseSqlStatement model = new DatabaseSqlStatement(idpm);
                model.SqlStatement = initialSettings.SqlStatement;
                model.DataSourceName = initialSettings.DataSourceName;
                // The callback lets a prompt running elsewhere reach this provider manager through
                // InvokeOnProvider.
                var prr = new SerializablePromptRequest(model, p => InvokeOnProvider(idpm, p));
                yield return prr;
                model = (DatabaseSqlStatement)prr.PromptModel;
                // The result combines the path, the SQL and name from the prompt, and the password
                // that opened the connection.
                this.settings = new AccessDataSourceSettings(initialSettings.FilePath,
                                                             model.SqlStatement, model.DataSourceName);
                settings.Password = initialSettings.Password;
                dbConnection.Close();
            }
            else if (!allowShowUI)
            {
                throw new InvalidOperationException("User prompt needed but prompt mode or application mode disallow displaying dialogs.");
            }

            if (dbConnection.State == ConnectionState.Open)
                dbConnection.Close();
        }

        /// <summary>
        /// Handles a call sent as an object array whose first element is the member name, followed
        /// by that member's arguments. Example: { "GetColumns", schema, table, name } must have
        /// exactly four elements, and { "QuoteIdentifier", "x" } exactly two. A non-array, an empty
        /// array, an unknown name or a wrong count throws InvalidOperation.
        /// </summary>
        private static object InvokeOnProvider(IDataProviderManager providerManager, object arg)
        {
            // Dispatch calls from serializable database prompt to the current provider
            if (!(arg is object[] args && args.Length > 0))
                throw ExceptionHelper.InvalidOperation("Invalid invocation argument {0}", arg);
            // String arguments below are converted with 'as', so a non-string element reaches the
            // provider manager as null instead of failing here.
            switch (args[0] as string)
            {
                case nameof(IDataProviderManager.IsOleDbProvider):
                    return providerManager.IsOleDbProvider;
                case nameof(IDataProviderManager.SchemaSeparator):
                    return providerManager.SchemaSeparator;
                case nameof(IDataProviderManager.GetSchemas):
                    return providerManager.GetSchemas();
                case nameof(IDataProviderManager.GetTables):
                    return providerManager.GetTables();
                case nameof(IDataProviderManager.GetLinkedTables):
                    return providerManager.GetLinkedTables();
                case nameof(IDataProviderManager.GetViews):
                    return providerManager.GetViews();
                case nameof(IDataProviderManager.GetColumns):
                    if (args.Length != 4)
                        throw ExceptionHelper.InvalidOperation("Invalid invocation argument {0}", arg);
                    string schema = args[1] as string;
                    string table = args[2] as string;
                    string name = args[3] as string;
                    return providerManager.GetColumns(schema, table, name);
                case nameof(IDataProviderManager.GetPrimaryKeys):
                    if (args.Length != 2)
                        throw ExceptionHelper.InvalidOperation("Invalid invocation argument {0}", arg);
                    string t = args[1] as string;
                    return providerManager.GetPrimaryKeys(t);
                case nameof(IDataProviderManager.QuoteIdentifier):
                    if (args.Length != 2)
                        throw ExceptionHelper.InvalidOperation("Invalid invocation argument {0}", arg);
                    string s = args[1] as string;
                    return providerManager.QuoteIdentifier(s);
                case nameof(IDataProviderManager.IsSupportedType):
                    if (args.Length != 2)
                        throw ExceptionHelper.InvalidOperation("Invalid invocation argument {0}", arg);
                    return providerManager.IsSupportedType(args[1]);

                default:
                    throw ExceptionHelper.InvalidOperation("Invalid invocation argument {0}", arg);
            }
        }

        /// <summary>
        /// Returns false only for the single OLE DB error code checked below, which
        /// GeneratePromptModels2 treats as the cue to prompt for credentials. Any other
        /// OleDbException is rethrown with its original stack.
        /// </summary>
        private static bool TryOpenConnection(OleDbConnection dbConnection)
        {
            try
            {
                dbConnection.Open();
            }
            catch (OleDbException ex)
            {
                // was this just caused by not supplying a password?
                if (log.IsDebugEnabled)
                    log.Debug(Localization.FormatInvariant("Failed to open connection, ErrorCode={0}", ex.ErrorCode), ex);
                if (ex.ErrorCode == -2147217843)
                    return false;
                throw;
            }

            return true;
        }

        /// <summary>
        /// Each call opens a new reader over the stored connection string and SQL, wrapped with a
        /// fresh partial load report and this source's origin.
        /// </summary>
        private DataRowReader CreateReader(IServiceProvider serviceProvider)
        {
            return new IDataReaderWrapper(new DatabaseExtendedReader("System.Data.OleDb",
                Settings.ConnectionString, Settings.SqlStatement), new PartialDataLoadReport(), this.CreateOrigin());
        }

        /// <summary>
        /// Private ctor for serialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private AccessFileDataSource(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Read under the same key GetObjectData writes. When this comes from persistence, the
            // settings' own constructor leaves the password null.
            this.settings = (AccessDataSourceSettings)info.GetValue("Settings", typeof(AccessDataSourceSettings));
        }

        /// <summary>
        /// Prefers the data source name chosen in the SQL prompt; without settings or with an empty
        /// name, the base title is used.
        /// </summary>
        public override string DocumentTitle
        {
            get
            {
                return settings != null && !string.IsNullOrEmpty(settings.DataSourceName) ?
                                       settings.DataSourceName : base.DocumentTitle;
            }
        }

        [DoNotUseOutsideAssembly]
        internal override bool NeedsSingleThreadedAccess()
        {
            return true;
        }
        /// <summary>
        /// May be null before a prompt sequence, CopySettings or deserialization has filled the
        /// field.
        /// </summary>
        internal AccessDataSourceSettings Settings
        {
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base state is written first, then the settings object, which applies its own rules
            // about writing the password.
            base.GetObjectData(info, context);
            info.AddValue("Settings", settings, typeof(AccessDataSourceSettings));
        }
    }
}
