/*
 * Collects the pieces of a hierarchy cursor. Node cursors, one per level, are created from a row
 * cursor builder and registered. Build then creates the row cursor and row index cursor, wraps
 * them with the index cursors in a CxxHierarchyCursor, and binds every registered node cursor to
 * it. Node cursors must therefore be created before Build; one created afterwards has no hierarchy
 * cursor and throws on every read.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cursors
{
    internal class CxxHierarchyCursorBuilder : IHierarchyCursorBuilder
    {
        /// <summary>
        /// Holds every node cursor made by this builder; each is bound to the hierarchy cursor on
        /// Build.
        /// </summary>
        private readonly List<CxxHierarchyNodeCursorBase> cursors;
        private readonly ExpressionCursor<int>[] indexCursors;
        private readonly List<CxxDataColumn> keyColumns;
        private readonly DataRowCursorBuilder rowCursorBuilder;
        private readonly List<CxxDataColumn> valueColumns;
        private readonly List<CxxDataColumn> labelColumns;

        public CxxHierarchyCursorBuilder(List<CxxDataColumn> valueColumns, List<CxxDataColumn> labelColumns, List<CxxDataColumn> keyColumns, DataRowCursorBuilder rowCursorBuilder, ExpressionCursor<int>[] indexCursors)
        {
            this.valueColumns = valueColumns;
            this.labelColumns = labelColumns;
            this.keyColumns = keyColumns;
            this.rowCursorBuilder = rowCursorBuilder;
            this.indexCursors = indexCursors;
            cursors = new List<CxxHierarchyNodeCursorBase>();
        }

        IHierarchyCursor IHierarchyCursorBuilder.Build()
        {
            return Build();
        }

        public CxxHierarchyCursor Build()
        {
            var rowIndexCursor = rowCursorBuilder.CreateRowIndex();
            var hierarchyCursor = new CxxHierarchyCursor(rowCursorBuilder.Build(), rowIndexCursor, indexCursors);
            // Each registered node cursor is pointed at the new hierarchy cursor, so calling Build
            // again rebinds them all to the newer one.
            foreach (var cursor in cursors)
            {
                cursor.Init(hierarchyCursor);
            }

            return hierarchyCursor;
        }

        IHierarchyNodeCursor<string> IHierarchyCursorBuilder.CreateFormatted()
        {
            return CreateFormatted();
        }

        public CxxHierarchyNodeCursor<string> CreateFormatted()
        {
            var levelCursors = new IDataRowCompatibleCursor<string>[valueColumns.Count];
            for (int i = 0; i < valueColumns.Count; i++)
            {
                // Uses the level's label column when one is set and its value column otherwise.
                // labelColumns therefore needs at least as many entries as valueColumns.
                levelCursors[i] = rowCursorBuilder.CreateLazyFormatted(labelColumns[i] ?? valueColumns[i], true, true);
            }

            var cursor = new CxxHierarchyNodeCursor<string>(levelCursors);
            cursors.Add(cursor);
            return cursor;
        }

        public CxxHierarchyNodeCursor<T> Create<T>(IList<string> expressions, List<ColumnOrigin> origins)
        {
            // Requires one expression per level. origins is indexed the same way, so it needs at
            // least that many entries too.
            Robustness.Validate(expressions.Count == valueColumns.Count, "The expression list must have one epxression for each level in the hierarchy");
            var levelCursors = new IDataRowCompatibleCursor<T>[expressions.Count];
            for (int i = 0; i < expressions.Count; i++)
            {
                levelCursors[i] = rowCursorBuilder.Create<T>(ColumnExpressionParsed.Create(expressions[i], PreprocessorContext.Empty), origins[i]);
            }

            var cursor = new CxxHierarchyNodeCursor<T>(levelCursors);
            cursors.Add(cursor);
            return cursor;
        }

        IHierarchyNodeCursorBase IHierarchyCursorBuilder.CreateKeys()
        {
            return CreateKeys();
        }

        public CxxHierarchyNodeCursorBase CreateKeys()
        {
            return Create(keyColumns);
        }

        public CxxHierarchyNodeCursorBase CreateValues()
        {
            return Create(valueColumns);
        }

        /// <summary>
        /// Passes the row index set unchanged to the row cursor builder.
        /// </summary>
        public void Where(IndexSet rowIndices)
        {
            rowCursorBuilder.Where(rowIndices);
        }

        #region Private implementation
        /// <summary>
        /// Builds an untyped lazy cursor for each column, one per level, and registers it in the
        /// same way as the typed variants.
        /// </summary>
        private CxxHierarchyNodeCursorBase Create(List<CxxDataColumn> columns)
        {
            var levelCursors = new IDataRowCompatibleCursor[columns.Count];
            for (int i = 0; i < columns.Count; i++)
            {
                levelCursors[i] = rowCursorBuilder.CreateLazy(columns[i]);
            }

            var cursor = new UntypedCxxHierarchyNodeCursor(levelCursors);
            cursors.Add(cursor);
            return cursor;
        }
        #endregion
    }
}
