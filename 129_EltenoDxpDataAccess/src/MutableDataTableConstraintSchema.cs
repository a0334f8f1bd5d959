/*
 * Mutable table constraint over a list of columns, which AsImmutable resolves by name against
 * immutable columns built earlier.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    [DataAccessApi]
    public sealed class MutableDataTableConstraintSchema
    {
        private readonly IList<MutableDataColumnSchema> columns;
        private string name;
        private DataTableConstraintType type;

        /// <summary>
        /// Internal constructor, so instances are created only by code inside this assembly.
        /// </summary>
        internal MutableDataTableConstraintSchema(string name, DataTableConstraintType type)
        {
            columns = new List<MutableDataColumnSchema>();
            this.name = name;
            this.type = type;
        }

        public string Name { get => name; set => name = value; }

        public DataTableConstraintType ConstraintType { get => type; set => type = value; }

        public IList<MutableDataColumnSchema> Columns
        {
            get { return this.columns; }
        }
        
        public DataTableConstraintSchema AsImmutable(IEnumerable<DataColumnSchema> immutableColumns)
        {
            // The join keeps the order of this constraint's columns. With columns A, B against
            // immutable B, A, C the result is A, B. Against only A there is one match, 1 != 2, and
            // null is returned. A name that matches two immutable columns also changes the count
            // and gives null.
            var matchingColumns = columns.Join(immutableColumns, c => c.Name, c => c.Name, (mutable, immutable) => immutable).ToList();
            
            if (matchingColumns.Count != columns.Count)
                return null;

            return new DataTableConstraintSchema(name, matchingColumns, type);
        }
    }
}
