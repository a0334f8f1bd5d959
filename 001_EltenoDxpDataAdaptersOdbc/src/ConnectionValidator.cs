/*
 * Checks that an ODBC connection reports support for the features the adapter depends on. At the
 * first missing one it throws an exception that wraps an unknown external error with a matching
 * resource message. If all checks pass it returns without a value.
 */
using log4net;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;
using ExceptionHelper = Elteno.Dxp.Data.Adapters.Internals.ExceptionHelper;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Validates a connection.
    /// </summary>
    internal class ConnectionValidator
    {
        /// <summary>
        /// Validates the capabilities of the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        internal static void ValidateCapabilities(ConnectionBase connection)
        {
            // A null connection is rejected before any driver call is made.
            Robustness.ValidateArgumentNotNull("connection", connection);

            if (!connection.SupportsGetInfo())
            {
                throw ExceptionHelper.Exception(DataAdapterMethodError.CreateUnknownExternalError(Resources.Function_SQLGetInfo_is_not_supported));
            }

            var capabilitiesBuilder = new CapabilitiesBuilder();

            capabilitiesBuilder.ReadCapabilities(connection);

            // Column alias support is only queried on a Connection200. Any other connection type
            // gives null through the ?. operator, and an undefined answer defaults to false. Both
            // cases fail the != true test and throw.
            if ((connection as Connection200)?.SupportsColumnAlias().ValueOrDefault(false) != true)
            {
                throw ExceptionHelper.Exception(DataAdapterMethodError.CreateUnknownExternalError(Resources.Function_ColumnAlias_is_not_supported));
            }

            // Type info support is checked before catalog table support, so a driver lacking both
            // reports the type info failure.
            if (!connection.SupportsGetTypeInfo())
            {
                throw ExceptionHelper.Exception(DataAdapterMethodError.CreateUnknownExternalError(Resources.Function_SQLTypeInfo_is_not_supported));
            }

            if (!connection.SupportsCatalogTables())
            {
                throw ExceptionHelper.Exception(DataAdapterMethodError.CreateUnknownExternalError(Resources.Function_SQLTypeInfo_is_not_supported));
            }

            Optional<CorrelationNameSupport> correlationNameSupport = connection.SupportsCorrelationName();
            if (correlationNameSupport.IsDefined)
            {
                switch (correlationNameSupport.Value)
                {
                    case CorrelationNameSupport.Unsupported:
                        break;
                    case CorrelationNameSupport.NoTables:
                        break;
                    case CorrelationNameSupport.Supported:
                        break;
                }
            }
        }
    }
}
