/*
 * Opens connections to a Composite server from a fixed connection string, lists the databases a
 * user may pick, and turns the client's SQLException values into adapter error categories.
 * ConnectAndGetDatabaseNames hands a lambda to the inherited ExecuteMethod. On the
 * CompositeConnection it receives, the lambda checks the server version first and then loads the
 * "Databases" metadata table, throwing the DataAdapterMethodError of whichever step fails. The
 * only instance state is the connection string, set once in the constructor, so calls do not
 * depend on each other's order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Composite.Data.CompositeClient;
using Composite.Data.Common;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;
using A = Elteno.Dxp.Data.Adapters.Composite.Properties.Resources;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    /// <summary>
    /// This class manages a connection to the <see cref="CompositeDataAdapter"/>. 
    /// </summary>
    /// <remarks>
    /// To be thread safe this class must be immutable so all methods can be 
    /// called independently from each other.
    /// </remarks>
    internal sealed class CompositeConnectionHandler : TabularConnectionHandler<CompositeConnection, SQLException>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CompositeConnectionHandler));

        /// <summary>
        /// Only the major part is compared in CheckServerVersion, so any 6.x or later server passes
        /// and the minor part has no effect.
        /// </summary>
        private static readonly Version SupportedVersion = new Version("6.0");

        private static readonly string[] UnsupportedDatabaseTypes = { "CompositeWebService" };

        private readonly string connectionString;

        public CompositeConnectionHandler(string connectionString) => this.connectionString = connectionString;

        public DataAdapterMethodError ConnectAndGetDatabaseNames(out List<string> databases) => this.ExecuteMethod(new MethodContext(Logger, null, null, nameof(this.ConnectAndGetDatabaseNames)), (CompositeConnection connection) =>
        {
            DataAdapterMethodError connectionOpenError = CheckServerVersion(connection.ServerVersion);
            if (connectionOpenError != null)
            {
                throw connectionOpenError.Exception();
            }

            DataAdapterMethodError metadataLoadError = MetadataLoader.GetMetadata(connection, "Databases", out var metadata, Logger);
            if (metadataLoadError != null)
            {
                throw metadataLoadError.Exception();
            }

            // Rows are sorted by name, then a row is dropped if its type is in
            // UnsupportedDatabaseTypes, or if its owner is "system" and its name is not "users".
            // For example, a system-owned "users" database of a supported type stays, a
            // system-owned database with any other name goes, and a user-owned CompositeWebService
            // row goes.
            return metadata.Rows.Cast<DataRow>()
                .Select(row => new { row, name = (string)row["Database"] })
                .Select(p => new { p, owner = (string)p.row["Owner"] })
                .Select(p => new { p, type = (string)p.p.row["Type"] })
                .OrderBy(p => p.p.p.name)
                .Where(p => !UnsupportedDatabaseTypes.Contains(p.type) && (p.p.owner != "system" || p.p.p.name == "users"))
                .Select(p => new { name = p.p.p.name })
                .Select(db => db.name)
                .ToList();
        }, out databases);

        public override DataAdapterMethodError CreateMethodError(SQLException ex) => DataAdapterMethodError.CreateUnknownExternalError(ex.Message);

        public override DataAdapterMethodError CreateConnectionError(SQLException ex)
        {
            // Matches the first bracketed token in a message, brackets included, such as the codes
            // listed in the switch below.
            Regex errorCodePattern = new Regex(@"\[[^\]]+\]");

            Match errorCodeMatch = errorCodePattern.Match(ex.Message);
            string message = ex.Message;

            // When there is an inner exception, the message carries both texts, and the inner
            // exception's type and text decide the category first.
            if (ex.InnerException != null)
            {
                message = new StringBuilder()
                    .AppendLine(ex.Message)
                    .AppendLine()
                    .AppendLine("Caused by:")
                    .Append(ex.InnerException.Message)
                    .ToString();

                if (ex.InnerException is SocketException)
                {
                    return DataAdapterMethodError.CreateConnectionHostError(message);
                }

                if (ex.InnerException is System.IO.IOException)
                {
                    // An IOException whose message starts with "InitializeSecurityContext" counts
                    // as a login failure and one starting with "No such host" as a host failure;
                    // any other IOException falls through to code matching.
                    if (ex.InnerException.Message.StartsWith("InitializeSecurityContext", StringComparison.Ordinal))
                    {
                        return DataAdapterMethodError.CreateConnectionLoginError(message);
                    }

                    if (ex.InnerException.Message.StartsWith("No such host", StringComparison.Ordinal))
                    {
                        return DataAdapterMethodError.CreateConnectionHostError(message);
                    }
                }

                // The code is re-read from the inner message and replaces the outer match, so an
                // outer "[security-1900202]" with an inner message that has no brackets ends as an
                // unknown connection error.
                errorCodeMatch = errorCodePattern.Match(ex.InnerException.Message);
            }

            if (errorCodeMatch.Success)
            {
                // Codes are compared as whole bracketed strings; an unlisted code falls through to
                // the unknown error, and "[security-1900206]" alone gets a domain error with the
                // message attached as a labelled argument.
                switch (errorCodeMatch.Value)
                {
                    case "[security-1900206]":
                        List<LocalizedKeyValuePair> args = new List<LocalizedKeyValuePair>
                    {
                        new LocalizedKeyValuePair(A.AdapterExternalErrorLabel, message)
                    };
                        return DataAdapterMethodError.CreateKnownRuntimeError(A.AdapterConnectionDomainError, args);
                    case "[security-1900202]":
                    case "[security-1900203]":
                    case "[security-1900220]":
                        return DataAdapterMethodError.CreateConnectionLoginError(message);
                    case "[ADO.NET-1908504]":
                    case "[ADO.NET-1906507]":
                        return DataAdapterMethodError.CreateConnectionHostError(message);
                }
            }

            return DataAdapterMethodError.CreateConnectionUnknownError(message);
        }

        public override DataAdapterMethodError CreateQueryError(SQLException ex, string queryString)
        {
            // The timeout code may appear anywhere in the message; every other SQLException
            // becomes an unknown external query error carrying the query text.
            if (ex.Message.ContainsOrdinal("[ADO.NET-1900107]"))
            {
                return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, queryString);
            }

            return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
        }

        protected override CompositeConnection OpenConnectionCore()
        {
            CompositeConnection connection = null;
            // If the constructor or Open throws, the partly built connection is disposed and the
            // original exception is rethrown with its stack intact.
            try
            {
                connection = new CompositeConnection(this.connectionString);
                connection.Open();
                return connection;
            }
            catch
            {
                connection?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Returns null when the server is acceptable, or a version error otherwise. "6.1.2" parses
        /// to [6, 1, 2], and since 6 is not below 6, null comes back. "5.9" gives an
        /// unsupported-version error. A null string, or a part such as "x" in "6.x", leaves version
        /// null and gives an unknown-version error.
        /// </summary>
        private static DataAdapterMethodError CheckServerVersion(string? versionString)
        {
            int[]? version = null;
            if (versionString != null)
            {
                try
                {
                    version = versionString.Split('.')
                        .Select(x => int.Parse(x, CultureInfo.InvariantCulture))
                        .ToArray();
                }
                catch (FormatException)
                {
                    Logger.Warn(string.Format(CultureInfo.InvariantCulture, "Failed to get server version information"));
                }
            }

            if (version is null || version.Length < 1)
            {
                Logger.Warn(string.Format(CultureInfo.InvariantCulture, "Failed to get server version information '{0}'.", versionString ?? string.Empty));
                return DataAdapterMethodError.CreateConnectionVersionError(A.UnknownServerVersion);
            }

            if (version[0] < SupportedVersion.Major)
            {
                Logger.Info(string.Format(CultureInfo.InvariantCulture, "Trying to connect to unsupported server version: {0}", versionString));
                return DataAdapterMethodError.CreateConnectionVersionError(string.Format(CultureInfo.CurrentCulture, A.UnsupportedServerVersion, versionString, SupportedVersion));
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format(CultureInfo.InvariantCulture, "Connecting to Composite Information Server '{0}'.", versionString));
            }

            return null;
        }
    }
}
