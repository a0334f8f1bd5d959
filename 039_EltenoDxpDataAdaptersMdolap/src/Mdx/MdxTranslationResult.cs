using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx {
    /// <summary>
    /// Represents an MDX query and metadata about the result of its execution
    /// </summary>
    internal sealed class MdxTranslationResult {
        public MdxTranslationResult(string mdxQuery, IEnumerable<SelectedColumn> selectedColumns, bool emptyResult) {
            MdxQuery = mdxQuery;
            // The columns are copied into a new list, so later changes to the source sequence are
            // not seen here.
            SelectedColumns = new List<SelectedColumn>(selectedColumns);
            EmptyResult = emptyResult;
        }

        /// <summary>
        /// The translated MDX query
        /// </summary>
        public string MdxQuery {
            get; 
        }

        /// <summary>
        /// Columns selected after MDX execution
        /// </summary>
        public IList<SelectedColumn> SelectedColumns { 
            get; 
        }

        /// <summary>
        /// Whether executing the query will yield no rows
        /// </summary>
        public bool EmptyResult {
            get; 
        }

        /// <summary>
        /// Whether executing the select-expressions will yield a single row (i.e. no columns are categorical)
        /// </summary>
        public bool ConstantResult {
            get {
                // Evaluated on every read. With no columns, All returns true, so an empty column
                // list counts as constant.
                return SelectedColumns.All(col => col.ConstantValue != null);
            }
        }
    }
}
