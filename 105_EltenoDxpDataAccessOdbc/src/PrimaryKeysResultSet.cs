/*
 * Holds primary-key rows read from a DataTable of catalog results, one PrimaryKeySet per row in
 * table order. Load appends, so calling it twice keeps the earlier rows, and enumeration walks the
 * collected list.
 */
namespace Elteno.Dxp.Data.Access.Odbc
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;

    internal class PrimaryKeysResultSet : IEnumerable<PrimaryKeysResultSet.PrimaryKeySet>
    {
        private readonly List<PrimaryKeySet> primaryKeys = new List<PrimaryKeySet>();

        public void Load(DataTable result)
        {
            foreach (DataRow row in result.Rows)
            {
                this.primaryKeys.Add(PrimaryKeySet.Read(row));
            }
        }

        public IEnumerator<PrimaryKeySet> GetEnumerator()
        {
            return this.primaryKeys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        internal class PrimaryKeySet : ResultSetRow
        {
            public PrimaryKeySet(string tableCatalog, string tableSchema, string tableName, string columnName, short keySequence, string primaryKeyName)
            {
                this.TableCatalog = tableCatalog;
                this.TableSchema = tableSchema;
                this.TableName = tableName;
                this.ColumnName = columnName;
                this.KeySequence = keySequence;
                this.PrimaryKeyName = primaryKeyName;
            }

            internal string TableCatalog { get; }

            internal string TableSchema { get; }

            internal string TableName { get; }

            internal string ColumnName { get; }

            internal short KeySequence { get; }

            /// <summary>
            /// Gets the name of the primary key. <br />
            /// Null if not applicable to the data source. If a data source supports primary key names, this column is the name of the primary key.
            /// </summary>
            [OdbcVersion("2.0")]
            internal string PrimaryKeyName { get; }

            /// <summary>
            /// Reads columns 1 to 6 by position; column 0 is not read. The key name in column 6 is
            /// read only when the row has more than six cells, otherwise it becomes an empty
            /// string. The sequence cell must parse as a short or the call throws.
            /// </summary>
            internal static PrimaryKeySet Read(DataRow r)
            {
                return new PrimaryKeySet(
                    ReadAsString(r[1]),
                    ReadAsString(r[2]),
                    ReadAsString(r[3]),
                    ReadAsString(r[4]),
                    ReadAsShort(r[5]),
                    r.ItemArray.Length > 6 ? ReadAsString(r[6]) : string.Empty);
            }
        }
    }
}
