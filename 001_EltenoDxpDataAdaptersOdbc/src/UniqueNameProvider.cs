/*
 * Joins an optional catalog, an optional schema and a table name into one string, escaping
 * underscores differently in each part.
 */
using System.Text;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal abstract class UniqueNameProvider
    {
        public static UniqueNameProvider UnderscoreSeparated { get; } = new UnderscoreEscapeNameProvider();

        public abstract string UniqueTableName(string tableCatalog, string schemaName, string tableName);

        private class UnderscoreEscapeNameProvider : UniqueNameProvider
        {
            public override string UniqueTableName(string tableCatalog, string schemaName, string tableName)
            {
                var sb = new StringBuilder();
                // Each underscore becomes "_" plus a digit marking its part, and the separators
                // use other digits, so every underscore in the result is followed by a digit
                // giving its role; catalog "a_b", schema "s" and table "t" give "a_1b_2s_4t".
                if (tableCatalog != null)
                {
                    sb.Append(Strings.ReplaceOrdinal(tableCatalog, "_", "_1"));
                    sb.Append("_2");
                }
                if (schemaName != null)
                {
                    sb.Append(Strings.ReplaceOrdinal(schemaName, "_", "_3"));
                    sb.Append("_4");
                }
                sb.Append(Strings.ReplaceOrdinal(tableName, "_", ("_" + "5")));

                return sb.ToString();
            }
        }
    }
}
