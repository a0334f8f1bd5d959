/*
 * Drives a DSN connection dialog: listing data sources, holding the selection and credentials, and
 * tracking one State from configuration through connecting to success or failure. Subclasses
 * decide which drivers and sources are valid and which credentials a source needs, and the enable
 * flags and error text are derived from that. Callers run InitConnect and then Connect. On success
 * Connect stores the DBMS, the credential flags and the sanitized connection string on the
 * builder. Changing the selection or a credential returns the model to Configuration.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal abstract class DsnViewModel : DataAdapterViewModel
    {
        /// <summary>
        /// Busy, Connected, ErrorMessage and ErrorDetails are all read from the current value of
        /// this state.
        /// </summary>
        internal enum State
        {
            Configuration,
            ReadyToConnect,
            Connecting,
            ConnectionFailed,
            ConnectionSuccessful
        }

        private readonly ConnectionStringSanitizer connectionStringSanitizer;
        private OdbcDataSource selectedDataSource;
        private string lastError;
        private string lastErrorDetails;

        protected DsnViewModel(
            [NotNull] IDataAdapterExecutionContext executionContext,
            [NotNull] ConnectionStringSanitizer connectionStringSanitizer,
            [NotNull] CredentialsViewModel credentialSettings,
            [NotNull] OdbcAdapterBuilder builder,
            [NotNull] string adapterDisplayName)
            : base(executionContext, credentialSettings, builder)
        {
            this.connectionStringSanitizer = connectionStringSanitizer;
            AdapterDisplayName = adapterDisplayName;
            SystemContext = executionContext.RequireService<GlobalSystemContext>();
        }

        internal string Title => string.Format(CultureInfo.CurrentCulture, Resources.ConnectionDialogTitleFormatString, AdapterDisplayName);

        internal string AdapterDisplayName { get; }

        internal bool Connected => ModelState == State.ConnectionSuccessful;

        /// <summary>
        /// Re-read from the system context on each access and filtered by the subclass's
        /// ValidDriver check.
        /// </summary>
        internal IReadOnlyList<OdbcDataSource> DataSources => ReadAllDataSources().Where(ValidDriver).ToList();

        internal SystemContext SystemContext { get; }

        internal OdbcDataSource SelectedDataSource
        {
            get { return selectedDataSource; }

            set
            {
                // Any assignment, even of the same source, returns to Configuration, so an earlier
                // success or failure stops showing.
                ModelState = State.Configuration;
                if (ReferenceEquals(selectedDataSource, value))
                {
                    return;
                }

                // Credentials are prefilled from the source's stored UID and PWD, or cleared for a
                // null selection. These setters also reset the state.
                Username = value == null ? string.Empty : ExtractUserId(value);
                Password = value == null ? string.Empty : ExtractPassword(value);

                // Database credentials are switched on only when the source needs a user name or a
                // password.
                CredentialSettings.UseDatabaseCredentials = value != null && (RequiresPassword(value) || RequiresUserName(value));

                selectedDataSource = value;
            }
        }

        internal bool Busy => ModelState == State.Connecting;

        internal bool EnablePasswordField => !Busy && SelectedDataSource != null && RequiresPassword(SelectedDataSource);

        internal bool EnableUsernameField => !Busy && SelectedDataSource != null && RequiresUserName(SelectedDataSource);

        /// <summary>
        /// Connect is offered only when idle, with a valid selected source and every credential it
        /// requires filled in.
        /// </summary>
        internal bool EnableConnect => !Busy && SelectedDataSource != null && ValidSource(SelectedDataSource) && CanConnect(SelectedDataSource, CredentialSettings);

        internal bool EnableDsnTable => !Busy;

        internal string Username
        {
            get { return CredentialSettings.UserId; }
            set
            {
                ModelState = State.Configuration;
                CredentialSettings.UserId = value;
            }
        }

        internal string Password
        {
            get { return CredentialSettings.Password; }
            set
            {
                ModelState = State.Configuration;
                CredentialSettings.Password = value;
            }
        }

        internal string ErrorMessage
        {
            get
            {
                // While connecting no message is shown. After a failure the stored error is shown.
                // Otherwise a message appears only when a selected source fails ValidSource.
                switch (ModelState)
                {
                    case State.Connecting:
                        return null;

                    case State.ConnectionFailed:
                        return lastError;

                    default:
                        return SelectedDataSource == null || ValidSource(SelectedDataSource) ? null : Resources.ErrorMessageUnsupportedConfiguration;
                }
            }
        }

        internal virtual string ErrorDetails
        {
            get
            {
                if (ModelState == State.ConnectionFailed)
                {
                    return lastErrorDetails;
                }

                return null;
            }
        }

        internal DataAdapterTypeIdentifier TypeIdentifier => Builder.TypeIdentifier;

        private State ModelState { get; set; }

        private OdbcAdapterBuilder Builder => DataAdapterBuilder as OdbcAdapterBuilder;

        internal abstract bool ValidSource(OdbcDataSource dataSource);

        internal abstract bool ValidDriver(OdbcDataSource dataSource);

        internal abstract bool RequiresPassword(OdbcDataSource dataSource);

        internal abstract bool RequiresUserName(OdbcDataSource dataSource);

        internal virtual string ExtractUserId(OdbcDataSource dataSource)
        {
            // A missing UID gives an empty string rather than null.
            return dataSource["UID"] ?? string.Empty;
        }

        internal virtual string ExtractPassword(OdbcDataSource dataSource)
        {
            return dataSource["PWD"] ?? string.Empty;
        }

        internal virtual bool CanConnect(OdbcDataSource dataSource, CredentialsViewModel credentials)
        {
            // Each credential is checked only when the source requires it, e.g. a source needing
            // only a password connects with an empty user name.
            return (!RequiresPassword(dataSource) || !string.IsNullOrEmpty(credentials.Password)) &&
                (!RequiresUserName(dataSource) || !string.IsNullOrEmpty(credentials.UserId));
        }

        internal virtual OdbcConnectionStringBuilder BuildConnectionString(OdbcDataSource dataSource, CredentialsViewModel credentials)
        {
            // The connection string names the DSN and adds PWD and UID only when the source
            // requires them.
            var connectionStringBuilder = new OdbcConnectionStringBuilder
            {
                Dsn = dataSource.Name
            };

            if (RequiresPassword(dataSource))
            {
                connectionStringBuilder["PWD"] = credentials.Password;
            }

            if (RequiresUserName(dataSource))
            {
                connectionStringBuilder["UID"] = credentials.UserId;
            }

            return connectionStringBuilder;
        }

        internal void SetError(string error, string errorDetails)
        {
            lastError = error;
            lastErrorDetails = errorDetails;
        }

        internal void ClearError()
        {
            lastError = null;
            lastErrorDetails = null;
        }

        /// <summary>
        /// Call before Connect: this marks the model busy and clears the previous error, so no
        /// message shows while the attempt runs.
        /// </summary>
        internal void InitConnect()
        {
            ModelState = State.Connecting;
            ClearError();
        }

        internal void Connect()
        {
            // The state is set to failed first, so an early return after an open error, or an
            // exception further down, leaves the model failed rather than busy.
            ModelState = State.ConnectionFailed;
            var error = ConnectionProvider().OpenConnection(out ConnectionBase connection);

            // A using statement accepts a null connection, and it disposes an opened one after the
            // builder has been filled.
            using (connection)
            {
                if (error != null)
                {
                    SetError(error.GetShortDisplayMessage(), error.GetErrorDetails());
                    return;
                }

                // The builder receives these values only after the connection opened without
                // error.
                Builder.Dbms = InfoProviderOverloads.GetContext(connection.InfoProvider).Dbms;
                Builder.ConnectionStringCredentialsArguments = ConnectionStringCredentialsArguments();
                Builder.ConnectionString = ConnectionString();
                ModelState = State.ConnectionSuccessful;
            }
        }

        protected ConnectionProvider ConnectionProvider()
        {
            // Each call builds a new provider from the current selection and credentials, so
            // SelectedDataSource must be set.
            var arguments = ConnectionStringCredentialsArguments();
            var connectionString = ConnectionString();
            return new ConnectionProvider(SystemContext.OdbcEnvironment, connectionString, arguments, new AdapterCredentialsValue(CredentialSettings.UserId, CredentialSettings.Password));
        }

        private IReadOnlyList<OdbcDataSource> ReadAllDataSources()
        {
            return SystemContext.ListAvailableDataSources();
        }

        private SanitizedConnectionString ConnectionString()
        {
            // The sanitizer delegate processes the selected source's raw connection string before
            // it is used.
            return connectionStringSanitizer(SelectedDataSource.ConnectionString);
        }

        private ConnectionStringCredentialsArguments ConnectionStringCredentialsArguments()
        {
            // Flags combine: a source needing both credentials gives Password | UserId, and a
            // source needing neither gives None.
            var argument = global::Elteno.Dxp.Data.Adapters.Odbc.ConnectionStringCredentialsArguments.None;
            if (RequiresPassword(SelectedDataSource))
            {
                argument |= global::Elteno.Dxp.Data.Adapters.Odbc.ConnectionStringCredentialsArguments.Password;
            }

            if (RequiresUserName(SelectedDataSource))
            {
                argument |= global::Elteno.Dxp.Data.Adapters.Odbc.ConnectionStringCredentialsArguments.UserId;
            }

            return argument;
        }
    }
}
