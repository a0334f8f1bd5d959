/*
 * Exposes a data row cursor's internal query state: its sort order, and the where builders keyed
 * by the result cursor they belong to.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Cursors
{
    [DoNotUseOutsideAssembly]
    internal interface IDataRowCursorInternals
    {
        IList<Pair<int, SortOrder>> OrderBy { get; }
        ImmutableDictionary<IDataRowCompatibleCursor, Pair<ParsedSelectItem, ParsedAlias>> WhereBuildersOnResult { get; }
        /// <summary>
        /// Besides the where expression, it hands back the referenced columns and their origins as
        /// out lists.
        /// </summary>
        ParsedSelectItem GetWhere(CxxSession session, CxxTableId tableId, out List<CxxColumnId> whereColumns, out List<ColumnOrigin> origins);
    }
}
