using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Manages the Microsoft Open Database Connectivity (ODBC) data provider.
    /// </summary>
    internal sealed class OdbcDataProviderManager : DataProviderManager
    {
        /// <summary>
        /// List of unsupported ODBC types.
        /// </summary>
        static readonly OdbcType[] UnsupportedOdbcTypes = new[]
        {
            OdbcType.Image,
            OdbcType.Timestamp,
        };

        /// <summary>
        /// Initializes a new instance of the OdbcDataProviderManager class.
        /// </summary>
        /// <param name="providerName">The ADO.NET data provider name or the COM ProgID.</param>
        /// <param name="connection">The database connection.</param>
        public OdbcDataProviderManager(string providerName, DbConnection connection)
            : base(providerName, connection)
        { }

        /// <inheritdoc />
        public override string QuoteIdentifier(string identifier)
        {
            // The cast throws InvalidCastException if the factory yields a builder of another
            // type. A null builder leaves the identifier unquoted.
            var odbcCommandBuilder = (OdbcCommandBuilder)ProviderFactory.CreateCommandBuilder();

            if (odbcCommandBuilder == null)
            {
                return identifier;
            }

            return odbcCommandBuilder.QuoteIdentifier(identifier, (OdbcConnection)this.Connection);
        }

        /// <inheritdoc />
        public override bool IsSupportedType(object dataType)
        {
            Robustness.ValidateArgumentNotNull("dataType", dataType);

            // dataType must be a boxed short. Unboxing a boxed int or a boxed OdbcType throws
            // InvalidCastException before the enum conversion.
            OdbcType odbcType = (OdbcType)(short)dataType;
            // Any type not listed, including values outside the enum, counts as supported.
            return UnsupportedOdbcTypes.All(unsupported => odbcType != unsupported);
        }
    }
}
