using System;

namespace Composite.Data.CompositeClient;

/// <summary>
/// Maps a column's CompositeDbType to the CLR type the data reader returns for it and to the
/// type name it reports.
/// </summary>
internal static class CompositeDbTypeHelper
{
    public static Type GetCSharpType(CompositeDbType type)
    {
        switch (type)
        {
            case CompositeDbType.BIT:
            case CompositeDbType.BOOLEAN:
                return typeof(bool);
            case CompositeDbType.TINYINT:
                return typeof(byte);
            case CompositeDbType.SMALLINT:
                return typeof(short);
            case CompositeDbType.INTEGER:
                return typeof(int);
            case CompositeDbType.BIGINT:
                return typeof(long);
            case CompositeDbType.REAL:
                return typeof(float);
            case CompositeDbType.FLOAT:
            case CompositeDbType.DOUBLE:
                return typeof(double);
            case CompositeDbType.NUMERIC:
            case CompositeDbType.DECIMAL:
                return typeof(decimal);
            case CompositeDbType.DATE:
            case CompositeDbType.TIME:
            case CompositeDbType.TIMESTAMP:
                return typeof(DateTime);
            case CompositeDbType.BINARY:
            case CompositeDbType.VARBINARY:
            case CompositeDbType.LONGVARBINARY:
            case CompositeDbType.BLOB:
                return typeof(byte[]);
            case CompositeDbType.NULL:
                return typeof(DBNull);
            case CompositeDbType.OTHER:
                return typeof(object);
            default:
                return typeof(string);
        }
    }

    /// <summary>
    /// The SQL name of the type, e.g. "VARCHAR"; a code outside the enum gives its number.
    /// </summary>
    public static string GetTypeName(CompositeDbType type)
    {
        return type.ToString();
    }
}
