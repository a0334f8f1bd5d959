/*
 * Builds an ETL step that removes, replaces and adds columns through expressions and can filter
 * rows with a where clause. The three column collections and the where clause are the only state
 * of its own. They are copied by Clone, written and read through the versioned serialization pair,
 * and read by the loading view and the row reader that it creates for an input. The where clause
 * is parsed, checked and re-printed when it is set, so the stored text is always a normalized,
 * valid expression. GetRowMapping, DoesAddRowsOriginColumnSurvive and
 * MayHaveDifferentOutputEvenIfInputIsIdentical scan these collections to answer planning
 * questions, giving the cautious answer when they cannot tell.
 */
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    ///  Transformation using native SQL expressions where a table name of '%' means the current table.
    /// </summary>
    [Serializable]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(37, 0)]
    [PersistenceCompatibilityFieldAdded(37, 0, nameof(WhereClause), typeof(string))]
    public sealed class ExpressionTransformation : DataTransformation
    {
        /// <summary>
        /// Created once and never reassigned; ColumnRemovals hands out this same instance, so
        /// callers edit it in place.
        /// </summary>
        private readonly ColumnRemovalCollection removed;
        private readonly ColumnReplacementCollection replaced;
        private readonly ColumnAdditionCollection added;
        /// <summary>
        /// Never null: it is empty from the constructor and from streams older than version 37, and
        /// the setter rejects null.
        /// </summary>
        private string whereClause;

        /// <summary>
        /// Constructs an expression transformation object that can be used to specify extensions for an ETL service transformation.
        /// </summary>
        [ApiVersion("2.1.0")]
        public ExpressionTransformation()
        {
            removed = new ColumnRemovalCollection();
            replaced = new ColumnReplacementCollection();
            added = new ColumnAdditionCollection();
            whereClause = string.Empty;
        }

        /// <summary>
        /// A constant representing the current column name for use in ColumnNameExpression.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static string ColumnNameSymbol => "[%C]";

        /// <summary>
        /// Used only by Clone; the copy gets its own collection objects, each constructed from the
        /// source's collection.
        /// </summary>
        private ExpressionTransformation(ExpressionTransformation other)
            : base(other)
        {
            removed = new ColumnRemovalCollection(other.removed);
            replaced = new ColumnReplacementCollection(other.replaced);
            added = new ColumnAdditionCollection(other.added);
            // Strings are immutable, so sharing the reference with the source is enough.
            whereClause = other.whereClause;
        }

        /// <summary>
        /// Gets the column removals.
        ///
        /// Column removals removes columns on a pattern
        /// </summary>
        [ApiVersion("2.1.0")]
        public ColumnRemovalCollection ColumnRemovals => removed;

        /// <summary>
        /// Gets the column replacements.
        ///
        /// Column replacements replaces columns on a pattern
        /// </summary>
        [ApiVersion("2.1.0")]
        public ColumnReplacementCollection ColumnReplacements => replaced;

        /// <summary>
        /// Gets the column additions.
        ///
        /// Column additions adds new columns
        /// </summary>
        [ApiVersion("2.1.0")]
        public ColumnAdditionCollection ColumnAdditions => added;

        /// <summary>
        /// Where clause that either filters the columns returned from the below function or it filters and rows returned from the resulting the data table ''this'' transformation results in.
        /// </summary>
        /// <returns>An object containing the expression that represents the chosen filter</returns>
        [ApiVersion("10.1.0")]
        public string WhereClause
        {
            get { return whereClause; }

            [ApiVersion("10.1.0")]
            set
            {
                // Null is rejected before parsing, so the field can never become null through this
                // setter.
                Robustness.ValidateArgumentNotNull("value", value);
                try
                {
                    // The stored value is the pretty-printed parse result with comments kept, so
                    // the getter may return text formatted differently from what was assigned.
                    whereClause = ValidateWhereClauseExpression(value).PrettyPrint(PrettyPrintContext.DefaultWithComments);
                }
                catch (Data.Exceptions.ExpressionException e)
                {
                    // Only expression errors are turned into ArgumentException, with the original
                    // as the inner exception; other exceptions pass through unchanged.
                    throw new ArgumentException("Invalid expression", e);
                }
            }
        }

        /// <summary>
        /// This transformation never asks the user anything, so no prompt model is produced.
        /// </summary>
        internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, LoadingView input, CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
        {
            promptRequest = null;
            return false;
        }

        internal override bool HasUiEditableSettings(ConnectivityService connectivityService)
        {
            return false;
        }

        internal override TransformationLoadingView CreateLoadingView(LoadingView input, SnapshotSafeImportContext importContext)
        {
            // Every dependency is taken from the import context; the lambda casts the stored
            // transformation back to this type for the view.
            return new ExpressionTransformationLoadingView(input, this, importContext.GetService<CxxSession>(), importContext.GetService<GlobalMethodRegistry>(), importContext.GetService<IDataPropertyRegistry>(), null, (t) => (ExpressionTransformation)t, importContext.GetService<IPendingViewRequestsTrackerService>());
        }

        /// <summary>
        /// Answers SameRow unless some addition or non-empty replacement expression, once
        /// type-checked against the input view, uses more than row methods. In that case
        /// DifferentRow is returned at the first such expression. Input metadata is fetched only
        /// when there is at least one expression to check.
        /// </summary>
        internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry)
        {
            List<string> expressions = new List<string>();
            foreach (var column in ColumnAdditions)
            {
                expressions.Add(column.Expression);
            }

            foreach (var column in ColumnReplacements)
            {
                // A replacement with an empty expression adds nothing to check; additions are
                // always checked.
                if (!string.IsNullOrEmpty(column.Expression))
                {
                    expressions.Add(column.Expression);
                }
            }

            if (expressions.Count > 0)
            {
                // Blocks on the metadata request; it is made once and shared by every expression
                // below.
                CxxCreateViewResult inputMetadata = input.GetMetadata(currentSubTree).Result.View;
                QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(inputMetadata, propertyRegistry, globalMethodRegistry, session);
                foreach (string expression in expressions)
                {
                    // Parsed with an empty preprocessor context, so any preprocessor entity makes
                    // the expression unusable here.
                    ColumnExpressionParsed orgExpression = ColumnExpressionParsed.Create(expression, PreprocessorContext.Empty);

                    // this should've been checked earlier, in the loading view constructor here
                    if (!orgExpression.IsValid || orgExpression.IsPreprocessorEntitiesUsed)
                    {
                        throw ExceptionHelper.Argument("Not a valid expression: " + expression);
                    }

                    // Column names are qualified with the input view name so the type check below
                    // resolves them against inputMetadata.
                    var qualifiedExpr = orgExpression.QualifyNames(inputMetadata.ViewName);

                    try
                    {
                        // Type errors are swallowed, so an expression that fails the check does
                        // not force DifferentRow.
                        bool isRowExpression = qualifiedExpr.CreateTypecheckedExpression(context, inputMetadata.ViewName).ContainsOnlyRowMethods();
                        if (!isRowExpression)
                            return InputRowMapTo.DifferentRow;
                    }
                    catch (Data.Exceptions.ExpressionTypeException)
                    {
                        // ignored, this will be thrown later anyway by the real load
                    }
                }
            }

            return InputRowMapTo.SameRow;
        }

        /// <summary>
        /// Used by the WhereClause setter. It parses the text, rethrows the parse error if the text
        /// is invalid, and then rejects preprocessor entities, an alias, plot-only parts and
        /// table-qualified column names, each with its own user message. The parsed expression is
        /// returned so the caller can pretty-print it.
        /// </summary>
        internal static ColumnExpressionParsed ValidateWhereClauseExpression(string expression)
        {
            var parsedExpr = ColumnExpressionParsed.Create(expression, PreprocessorContext.Empty);
            if (!parsedExpr.IsValid)
                throw parsedExpr.ParseException;

            if (parsedExpr.IsPreprocessorEntitiesUsed)
                throw new Data.Exceptions.ExpressionException($"Filter expressions cannot use preprocessor entities").SetUserMessage(Resources.PreprocessorSyntaxIsNotSupported);

            if (parsedExpr.Alias != null)
                throw new Data.Exceptions.ExpressionException($"Filter expressions cannot have an alias").SetUserMessage(Resources.ExpressionAliasNotAllowed);

            parsedExpr.ValidateNoPlotExpressionParts();

            foreach (var qname in parsedExpr.GetQualifiedColumnNames(true))
            {
                // A single column name that carries a table name rejects the whole filter.
                if (qname.HasTableName)
                    throw new Data.Exceptions.ExpressionException("Filter expressions cannot have qualified column names").SetUserMessage(Resources.Expression_QualifiedColumnNamesNotAllowed);
            }

            return parsedExpr;
        }

        /// <summary>
        /// Copies this ExpressionTransformation.
        /// </summary>
        /// <returns>A copy of this ExpressionTransformation.</returns>
        internal override DataTransformation Clone()
        {
            // The copy is made through the private copy constructor.
            return new ExpressionTransformation(this);
        }

        /// <summary>
        /// Gives false when any removal or replacement could touch the origin column. That holds
        /// when the column selection is an expression, since its matches are not known here. It
        /// also holds when the selection lists a String signature whose name equals the origin
        /// column ignoring case. For example, origin "Source" and a removal of String "source"
        /// gives false, while an Integer "source" does not. Additions are not checked.
        /// </summary>
        internal override bool DoesAddRowsOriginColumnSurvive(string inputOriginColumn)
        {
            foreach (var removal in ColumnRemovals)
            {
                if (!string.IsNullOrEmpty(removal.ColumnSelection.Expression))
                    return false;

                foreach (var sig in removal.ColumnSelection.DataColumnSignatures)
                {
                    if (sig.DataType == DataType.String && sig.Name.Equals(inputOriginColumn, StringComparison.OrdinalIgnoreCase))
                        return false;
                }
            }

            foreach (var replacement in ColumnReplacements)
            {
                if (!string.IsNullOrEmpty(replacement.ColumnSelection.Expression))
                    return false;

                foreach (var sig in replacement.ColumnSelection.DataColumnSignatures)
                {
                    if (sig.DataType == DataType.String && sig.Name.Equals(inputOriginColumn, StringComparison.OrdinalIgnoreCase))
                        return false;
                }
            }

            // note - not bothering with testing something like:
            // SELECT QUARTER([%C]) AS [%C] "%"
            // since column is integer so not originating from origin column

            return true;
        }

        /// <summary>
        /// Gives true if any replacement or addition, in either its value or its column name
        /// expression, or the where clause, refers to the current time. Removals are not checked.
        /// </summary>
        internal override bool MayHaveDifferentOutputEvenIfInputIsIdentical()
        {
            foreach (var replacement in ColumnReplacements)
            {
                // note - not the most thoughtful approach. CURRENTTIME is parsed into a SqlChunk, and those
                // never implement equality throughout the PreprocessorEntity Parts....
                if (Data.Expressions.ExpressionUtilities.ContainsCurrentTime(replacement.Expression) ||
                    Data.Expressions.ExpressionUtilities.ContainsCurrentTime(replacement.ColumnNameExpression))
                    return true;
            }

            foreach (var addition in ColumnAdditions)
            {
                // same as above, CURRENTTIME is parsed into a SqlChunk, and those
                // never implement equality throughout the PreprocessorEntity Parts....
                if (Data.Expressions.ExpressionUtilities.ContainsCurrentTime(addition.Expression) ||
                    Data.Expressions.ExpressionUtilities.ContainsCurrentTime(addition.ColumnNameExpression))
                    return true;
            }

            // checking the where clause is less useful, related columns would still
            // newly appear on reads triggered of invalidation, but that could also be
            // because existing data filtered out by the where clause, might get read after etl runs.
            // But Now and (Date.Year[Now]==0) might suddenly get different results
            if (Data.Expressions.ExpressionUtilities.ContainsCurrentTime(WhereClause))
                return true;

            return false;
        }

        /// <summary>
        /// Deserialization constructor; the keys must match those written by GetObjectData.
        /// </summary>
        private ExpressionTransformation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            removed = (ColumnRemovalCollection)info.GetValue("Removed", typeof(ColumnRemovalCollection));
            replaced = (ColumnReplacementCollection)info.GetValue("Replaced", typeof(ColumnReplacementCollection));
            added = (ColumnAdditionCollection)info.GetValue("Added", typeof(ColumnAdditionCollection));

            PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(ExpressionTransformation));
            // Streams older than version 37 hold no where clause, so it starts empty instead of
            // being read.
            whereClause = persistedVersion.IsLessThan(37, 0) ? string.Empty : info.GetString(nameof(WhereClause));
        }

        /// <summary>
        /// Serializes the ExpressionTransformation using Elteno.Dxp.Framework.Persistence.
        /// </summary>
        /// <param name="info">The serialization info object.</param>
        /// <param name="context">The streaming context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, then the three collections under fixed keys.
            base.GetObjectData(info, context);
            info.AddValue("Removed", removed, typeof(ColumnRemovalCollection));
            info.AddValue("Replaced", replaced, typeof(ColumnReplacementCollection));
            info.AddValue("Added", added, typeof(ColumnAdditionCollection));

            PersistenceVersionAttribute persistingVersion = context.GetPersistingVersion();
            // When writing an older persistence version the where clause is left out, so it is
            // lost when that stream is read back.
            if (persistingVersion.IsGreaterThanOrEqual(37, 0))
            {
                info.AddValue(nameof(WhereClause), whereClause);
            }
        }

        protected override DataTransformationConnection ConnectCore(Import.ImportContext importContext, DataRowReader input)
        {
            // The reader is built lazily by the factory delegate; the property registry is
            // resolved only when the connection is created.
            return DataTransformationConnection.CreateConnection(() =>
            {
                var propertyRegistry = importContext.GetServiceInternal<IDataPropertyRegistry>();
                return new ExpressionTransformationReader(input, propertyRegistry, this, importContext, LoadReport, null);
            });
        }

        /// <summary>
        /// Writes the history in a fixed order: added columns, replaced columns, removed columns,
        /// then the where clause. An empty addition or replacement list is shown as None instead of
        /// an empty group.
        /// </summary>
        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
            if (ColumnAdditions.Count == 0)
            {
                builder.AddDetail(Resources.DataTableHistory_AddedColumns, Resources.None);
            }
            else
            {
                DataHistoryBuilder addedColumns = builder.AddDetailGroup(Resources.DataTableHistory_AddedColumns);
                foreach (ColumnAddition columnAddition in ColumnAdditions)
                {
                    DataHistoryBuilder itemBuilder = addedColumns.AddUnnamedItem();
                    // When there is no column name expression, the value expression is shown in
                    // its place.
                    itemBuilder.AddDetail(Resources.DataTableHistory_ColumnNameExpression, columnAddition.ColumnNameExpression ?? columnAddition.Expression);
                    itemBuilder.AddDetail(Resources.DataTableHistory_ColumnExpression, columnAddition.Expression);
                }
            }

            if (ColumnReplacements.Count == 0)
            {
                builder.AddDetail(Resources.DataTableHistory_ReplacedColumns, Resources.None);
            }
            else
            {
                DataHistoryBuilder replacedColumns = builder.AddDetailGroup(Resources.DataTableHistory_ReplacedColumns);
                foreach (ColumnReplacement columnReplacement in ColumnReplacements)
                {
                    DataHistoryBuilder itemBuilder = replacedColumns.AddUnnamedItem();
                    itemBuilder.AddDetail(Resources.DataTableHistory_ColumnNameExpression, columnReplacement.ColumnNameExpression ?? columnReplacement.Expression);

                    // A replacement selected by signatures lists the column names; one selected by
                    // an expression shows that expression instead.
                    if (string.IsNullOrEmpty(columnReplacement.ColumnSelection.Expression))
                    {
                        itemBuilder.AddNames(Resources.DataTableHistory_ReplacedColumns, columnReplacement.ColumnSelection.DataColumnSignatures);
                    }
                    else
                    {
                        itemBuilder.AddDetail(Resources.DataTableHistory_ReplaceColumnsExpressions, columnReplacement.ColumnSelection.Expression);
                    }

                    itemBuilder.AddDetail(Resources.DataTableHistory_ColumnExpression, columnReplacement.Expression);
                }
            }

            List<DataColumnSignature> addSigRemovedColumns = new List<DataColumnSignature>();
            Framework.ImmutableCollections.ImmutableListBuilder<string> removedColumnExpressions = new Framework.ImmutableCollections.ImmutableListBuilder<string>();
            // Removals are split into two lists: those selected by signatures and those selected
            // by an expression.
            foreach (ColumnRemoval columnsRemoved in ColumnRemovals)
            {
                if (string.IsNullOrEmpty(columnsRemoved.ColumnSelection.Expression))
                {
                    addSigRemovedColumns.AddRange(columnsRemoved.ColumnSelection.DataColumnSignatures);
                }
                else
                {
                    removedColumnExpressions.Add(columnsRemoved.ColumnSelection.Expression);
                }
            }
            // Both removal details are added even when their lists are empty.
            builder.AddNames(Resources.DataTableHistory_ExcludedColumns, addSigRemovedColumns);
            builder.AddDetail(Resources.DataTableHistory_RemoveColumnsExpressions, removedColumnExpressions.Build());

            // An empty where clause is shown as None.
            builder.AddDetail(Resources.DataTableHistory_ExpressionTransformationWhereClause, !string.IsNullOrEmpty(WhereClause) ? WhereClause : Resources.None);
        }
    }
}
