/*
 * Keeps two separate key-value maps, one for tables and one for columns, which callers read and
 * fill directly through the properties.
 */
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Expressions
{
    internal sealed class NameMapperDictionaries<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> tables;
        private readonly Dictionary<TKey, TValue> columns;

        public NameMapperDictionaries()
        {
            tables = new Dictionary<TKey, TValue>();
            columns = new Dictionary<TKey, TValue>();
        }

        public NameMapperDictionaries(NameMapperDictionaries<TKey, TValue> dictionaries)
        {
            // Copies the entries into new dictionaries, so adding or removing keys on the copy
            // leaves the source untouched; reference-type values themselves stay shared.
            tables = new Dictionary<TKey, TValue>(dictionaries.tables);
            columns = new Dictionary<TKey, TValue>(dictionaries.columns);
        }

        public Dictionary<TKey, TValue> Tables
        {
            get { return tables; }
        }

        public Dictionary<TKey, TValue> Columns
        {
            get { return columns; }
        }
    }
}
