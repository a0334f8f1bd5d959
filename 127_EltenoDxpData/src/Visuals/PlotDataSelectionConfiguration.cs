/*
 * Describes one named data selection for a plot: filtering selections, detail markings with their
 * combination method, a complement flag and two where-clause strings. The public constructor wraps
 * each selection node in a DocumentNodeHandle, and the Filterings and DetailMarkings getters
 * unwrap them again into fresh lists. WithoutComments produces a copy whose two clauses have been
 * parsed and printed back. GetSelectionRows narrows a row set to the rows whose __Subset__ column
 * value matches the configuration's Name.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals
{
    internal class PlotDataSelectionConfiguration
    {
        private readonly List<DocumentNodeHandle<DataSelection>> filterings;
        private readonly List<DocumentNodeHandle<DataMarkingSelection>> detailMarkings;
        private readonly DataSelectionCombinationMethod markingCombinationMethod;
        private readonly bool showComplement;

        private readonly string displayName;
        private readonly bool isDefault;

        private readonly bool interactive;

        private readonly string whereClauseExpression;
        private readonly string ambientWhereClauseExpression;

        /// <summary>
        /// Select is lazy here, but the private constructor calls ToList at once, so every node is
        /// wrapped while the object is built and later changes to the caller's sequences are not
        /// seen.
        /// </summary>
        public PlotDataSelectionConfiguration(IEnumerable<DataSelection> filterings,
            IEnumerable<DataMarkingSelection> detailMarkings, DataSelectionCombinationMethod markingCombinationMethod,
            bool showComplement, string displayName, string whereClauseExpression, string ambientWhereClause,
            bool interactive, bool isDefault = false)
            : this(filterings.Select(f => new DocumentNodeHandle<DataSelection>(f)),
                detailMarkings.Select(m => new DocumentNodeHandle<DataMarkingSelection>(m)), markingCombinationMethod,
                showComplement, displayName, whereClauseExpression, ambientWhereClause, interactive, isDefault)
        {
        }

        /// <summary>
        /// WithoutComments also calls this constructor to pass the existing handle lists straight
        /// through, and ToList gives each instance its own list objects.
        /// </summary>
        private PlotDataSelectionConfiguration(IEnumerable<DocumentNodeHandle<DataSelection>> filterings,
            IEnumerable<DocumentNodeHandle<DataMarkingSelection>> detailMarkings,
            DataSelectionCombinationMethod markingCombinationMethod, bool showComplement, string displayName,
            string whereClauseExpression, string ambientWhereClause, bool interactive, bool isDefault)
        {
            this.displayName = displayName;
            this.filterings = filterings.ToList();
            this.detailMarkings = detailMarkings.ToList();
            this.markingCombinationMethod = markingCombinationMethod;
            this.showComplement = showComplement;
            this.whereClauseExpression = whereClauseExpression;
            this.ambientWhereClauseExpression = ambientWhereClause;
            this.isDefault = isDefault;
            this.interactive = interactive;
        }

        public bool ShowComplement
        {
            get { return this.showComplement; }
        }

        public bool Interactive
        {
            get { return this.interactive; }
        }

        public string Name
        {
            get { return this.displayName; }
        }

        /// <summary>
        /// Runs the display name through EscapeStringLiteral so it can be embedded as a string
        /// literal in expression text.
        /// </summary>
        public string NameEscapedForExpression
        {
            get { return ExpressionUtilities.EscapeStringLiteral(this.displayName); }
        }

        public string WhereClauseExpression
        {
            get { return this.whereClauseExpression; }
        }

        public string AmbientWhereClauseExpression
        {
            get { return this.ambientWhereClauseExpression; }
        }

        /// <summary>
        /// Builds a new list from the handles' nodes on every call, so adding to or removing from
        /// the returned list leaves this configuration unchanged.
        /// </summary>
        public IList<DataSelection> Filterings
        {
            get
            {
                List<DataSelection> copy = new List<DataSelection>();
                foreach (var handle in this.filterings)
                {
                    copy.Add(handle.Node);
                }

                return copy;
            }
        }

        public IList<DataMarkingSelection> DetailMarkings
        {
            get
            {
                List<DataMarkingSelection> copy = new List<DataMarkingSelection>();
                foreach (var handle in this.detailMarkings)
                {
                    copy.Add(handle.Node);
                }

                return copy;
            }
        }

        public DataSelectionCombinationMethod MarkingCombinationMethod
        {
            get { return this.markingCombinationMethod; }
        }

        public bool IsDefault
        {
            get { return this.isDefault; }
        }

        /// <summary>
        /// Returns a new configuration with the same selections and flags. Only the two clause
        /// strings change, and a null clause stays null.
        /// </summary>
        public PlotDataSelectionConfiguration WithoutComments()
        {
            return new PlotDataSelectionConfiguration(this.filterings, this.detailMarkings, this.markingCombinationMethod, this.showComplement, this.displayName,
                                                      RemoveComments(this.whereClauseExpression),
                                                      RemoveComments(this.ambientWhereClauseExpression), this.interactive, this.isDefault);
        }

        /// <summary>
        /// Comments are removed by parsing the expression with an empty preprocessor context and
        /// printing the parsed form back with PrettyPrint, not by editing the text. An expression
        /// that does not parse raises the ExceptionHelper.InvalidOperation exception instead of
        /// being returned as is, so WithoutComments fails for any configuration that holds an
        /// invalid clause.
        /// </summary>
        private static string RemoveComments(string expression)
        {
            if (expression == null)
            {
                return null;
            }
            
            var expressionParsed = ColumnExpressionParsed.Create(expression, PreprocessorContext.Empty);
            if (!expressionParsed.IsValid)
            {
                throw ExceptionHelper.InvalidOperation("Expressions must be valid to strip the comments");
            }

            return expressionParsed.PrettyPrint(null);
        }
        
        /// <summary>
        /// With no view, or with a view that lacks the __Subset__ column, the input rows are
        /// returned unchanged. Otherwise a cursor limited to rows, and through WhereColumnIs to
        /// Name in the subset column, collects each matching view row index. For example, rows
        /// {0,1,2,3} with subset values A, B, A, C and Name A give {0,2}.
        /// </summary>
        public IndexSet GetSelectionRows(DataView2 view, IndexSet rows)
        {
            if (view == null)
            {
                return rows;
            }
            // The builder is sized to the view's full row count because the collected values are
            // view row indices, not positions within rows.
            var builder = new IndexSetBuilder(view.GetRowCount());
            IDataColumn subsetColumn;
            if (!view.TryGetColumn("__Subset__", out subsetColumn))
            {
                return rows;
            }

            DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(view);
            cursorBuilder.Where(rows);
            cursorBuilder.WhereColumnIs(subsetColumn, Name);
            // The row index is obtained before Build and read after each MoveNext, which gives the
            // view row index at the cursor's current position.
            var rowIndex = cursorBuilder.CreateRowIndex();
            using (var cursor = cursorBuilder.Build())
            {
                while (cursor.MoveNext())
                {
                    builder.AddIndex(rowIndex.CurrentValue);
                }
            }
            return builder.Build();
        }
    }
}
