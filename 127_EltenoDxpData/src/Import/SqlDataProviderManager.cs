/*
 * Serves SQL Server metadata through System.Data.SqlClient. Columns come from the connection's
 * Columns schema collection, primary keys from an INFORMATION_SCHEMA query, and GetViews returns
 * null. Type support is decided by parsing the type name as a SqlDbType and excluding a fixed
 * list.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import;
using DataTable = System.Data.DataTable;

internal sealed class SqlDataProviderManager : DataProviderManager
{
    private static readonly SqlDbType[] UnsupportedSqlDbTypes = new SqlDbType[5]
    {
        SqlDbType.Image,
        SqlDbType.Timestamp,
        SqlDbType.Udt,
        SqlDbType.Variant,
        SqlDbType.Xml
    };

    public SqlDataProviderManager(string providerName, System.Data.Common.DbConnection connection)
        : base(providerName, connection)
    {
    }

    public override DataTable GetViews()
    {
        return null;
    }

    public override DataTable GetColumns(string tableCatalog, string tableSchema, string tableOrViewName)
    {
        // The restrictions are catalog, schema and table name in that order; a null entry leaves
        // that restriction unset.
        return Connection.GetSchema(SqlClientMetaDataCollectionNames.Columns, new string[3] { tableCatalog, tableSchema, tableOrViewName });
    }

    public override string[] GetPrimaryKeys(string tableName)
    {
        using SqlCommand sqlCommand = ((SqlConnection)Connection).CreateCommand();
        // The table name is bound as the @table parameter, and only TABLE_NAME is filtered, not
        // the schema.
        sqlCommand.CommandText = "select COLUMN_NAME from INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc inner join INFORMATION_SCHEMA.KEY_COLUMN_USAGE kcu on kcu.CONSTRAINT_SCHEMA = tc.CONSTRAINT_SCHEMA and kcu.CONSTRAINT_NAME = tc.CONSTRAINT_NAME where tc.CONSTRAINT_TYPE = 'PRIMARY KEY' and tc.TABLE_NAME=@table";
        sqlCommand.CommandType = CommandType.Text;
        sqlCommand.Parameters.AddWithValue("@table", tableName);
        using SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
        return (from row in sqlDataReader.Cast<IDataRecord>()
            select (string)row["COLUMN_NAME"]).ToArray();
    }

    public override bool IsSupportedType(object dataType)
    {
        Robustness.ValidateArgumentNotNull("dataType", dataType);
        // Names that don't parse as a SqlDbType, with case ignored, are unsupported. For example,
        // "nvarchar" parses to NVarChar and is supported, while "xml" parses to Xml but is in the
        // excluded list.
        return Enum.TryParse<SqlDbType>(dataType.ToString(), ignoreCase: true, out var result) && UnsupportedSqlDbTypes.All((SqlDbType unsupported) => result != unsupported);
    }
}
