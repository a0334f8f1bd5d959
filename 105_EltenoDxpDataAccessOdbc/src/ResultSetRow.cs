/*
 * Base class that gives result rows parsers to turn positional DataRow cells into strings and
 * numbers, using the invariant culture.
 */
namespace Elteno.Dxp.Data.Access.Odbc
{
    using System.Globalization;

    public class ResultSetRow
    {
        protected static short ReadAsShort(object resultCell)
        {
            // A null cell throws, and DBNull, whose text is empty, fails to parse.
            return short.Parse(resultCell.ToString(), CultureInfo.InvariantCulture);
        }

        protected static short? ReadAsNullableShort(object resultCell)
        {
            // Null, DBNull and whitespace cells become null instead of throwing.
            return string.IsNullOrWhiteSpace(resultCell?.ToString()) ? null : (short?)short.Parse(resultCell.ToString(), CultureInfo.InvariantCulture);
        }

        protected static string ReadAsString(object resultCell)
        {
            return resultCell.ToString();
        }

        protected static int ReadAsInteger(object resultCell)
        {
            return int.Parse(resultCell.ToString(), CultureInfo.InvariantCulture);
        }

        protected static int? ReadAsNullableInteger(object resultCell)
        {
            return resultCell == null || string.IsNullOrWhiteSpace(resultCell.ToString()) ? null : (int?)ReadAsInteger(resultCell);
        }

        protected static bool ReadAsBool(object resultCell)
        {
            // True only for 1; 0 or any other short is false.
            return ReadAsShort(resultCell) == 1;
        }
    }
}
