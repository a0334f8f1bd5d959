/*
 * Defines the immutable syntax-tree nodes for parsed SQL-style queries: a shared base class, the
 * SELECT statement, ORDER BY sort keys, tuple IN comparisons and simple CASE expressions, plus a
 * builder that creates CASE nodes from parser output. Every node reports its subtree Height,
 * prints itself back to query text through a shared PrettyPrintContext, and dispatches to visitors
 * by calling the overload for its own concrete type. SELECT statements come from static factories
 * and are extended by fluent From/Where/GroupBy/OrderBy calls that each return a new statement, so
 * existing trees are never modified. Each new statement re-runs the constructor's ORDER BY check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed {

    /// <summary>
    /// Base of all parsed nodes; subclasses supply height, text output and visitor dispatch, and
    /// the helpers here build on those three members.
    /// </summary>
    [NotPersisted]
    [Serializable]
    abstract class ParsedSqlAst
    {
        /// <summary>
        /// Depth of the subtree rooted at this node: a sort specification reports 1, and composite
        /// nodes report 1 plus the tallest child.
        /// </summary>
        public abstract int Height { get; }

        public abstract void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder);

        /// <summary>
        /// Each subclass implements these as visitor.Visit(this), so the compiler picks the Visit
        /// overload for the concrete node type.
        /// </summary>
        protected abstract void AcceptCore(IParsedSqlAstVisitor visitor);
        protected abstract T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor);

        /// <summary>
        /// Public entry point for double dispatch; it only forwards to the subclass's AcceptCore.
        /// </summary>
        public void Accept(IParsedSqlAstVisitor visitor)
        {
            AcceptCore(visitor);
        }

        public T Accept<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return AcceptCore(visitor);
        }

        /// <summary>
        /// Uses the default context, so the output matches ToString.
        /// </summary>
        public string PrettyPrint()
        {
            return PrettyPrint(PrettyPrintContext.Default);
        }

        /// <summary>
        /// Collects the recursive output of the abstract overload into one fresh buffer.
        /// </summary>
        public string PrettyPrint(PrettyPrintContext context)
        {
            var sb = new StringBuilder();
            PrettyPrint(context, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Same printing, but with the auto-formatting context, so the result gets line breaks and
        /// indentation.
        /// </summary>
        [UsedImplicitly]
        public string PrettyPrintWithIndentation()
        {
            return PrettyPrint(PrettyPrintContext.DefaultWithAutoFormat);
        }  

        /// <summary>
        /// Sealed so that every node's ToString is its default pretty-printed text; sort-key
        /// matching in the select statement depends on this.
        /// </summary>
        public sealed override string ToString()
        {
            var sb = new StringBuilder();
            PrettyPrint(PrettyPrintContext.Default, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Keeps the user's spelling of a keyword only when it differs from the default in letter
        /// case alone; any other text falls back to the default. Example: layout "CASE" with
        /// default "case" returns "CASE", while layout "when" returns "case".
        /// </summary>
        protected static string GetKeyword(ASTLayoutInformation layoutInformation, string defaultValue)
        {
            if (layoutInformation == null || layoutInformation.Text == null)
            {
                return defaultValue;
            }
            return layoutInformation.Text.Equals(defaultValue, StringComparison.OrdinalIgnoreCase) ? layoutInformation.Text : defaultValue;
        }

        /// <summary>
        /// Tallest height among the nodes, skipping null entries; an empty or all-null sequence
        /// gives 0.
        /// </summary>
        protected static int MaxHeight<T>(IEnumerable<T> nodes) where T : ParsedSqlAst
        {
            return nodes.Aggregate(0, (h, n) => n != null ? Math.Max(h, n.Height) : h);
        }
    }

    /// <summary>
    /// Whole SELECT query: the select clause is required, and the FROM, WHERE, GROUP BY and ORDER
    /// BY clauses may each be null.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    sealed class ParsedSelectStatement : ParsedSqlAst
    {
        private readonly ParsedSelectClause sc;
        private readonly ParsedFromClause fc;
        private readonly ParsedWhereClause wc;
        private readonly ParsedGroupByClause gbc;
        private readonly ParsedOrderByClause obc;

        /// <summary>
        /// Only the select clause is validated for null; a null FROM clause is allowed and is what
        /// the static factories produce.
        /// </summary>
        public ParsedSelectStatement(ParsedSelectClause selectClause, ParsedFromClause fromClause, ParsedWhereClause whereClause = null,
                                     ParsedGroupByClause groupByClause = null, ParsedOrderByClause orderByClause = null)
        {
            Robustness.ValidateArgumentNotNull("selectClause", selectClause);

            sc = selectClause;
            fc = fromClause;
            wc = whereClause;
            gbc = groupByClause;
            obc = orderByClause;
            // Each ORDER BY key must name an implicit alias of a select column, compared
            // case-insensitively by its printed text; otherwise a parse exception with a user
            // message is thrown.
            if (obc != null)
            {
                Set<string> names = new Set<string>(StringComparer.OrdinalIgnoreCase);
                foreach (ParsedSelectItem item in SelectClause.Columns)
                {
                    // Columns with no implicit alias add nothing to the set, so they cannot be
                    // sort targets.
                    if (!string.IsNullOrEmpty(item.ImplicitAlias))
                    {
                        names.Add(item.ImplicitAlias);
                    }
                }
                foreach (ParsedSortSpecification spec in OrderByClause.SortSpecifications)
                {
                    if (!names.Contains(spec.SortKey.ToString()))
                    {
                        throw ExceptionHelper.SetUserMessage(new ExpressionParseException("Found references in orderby to things that are not in the select clause."),
                                                             Resources.Expression_OrderByReferencesNotFound, spec.SortKey);
                    }
                    // Adding a key already in the set has no effect, so the same key may appear
                    // more than once in ORDER BY.
                    names.Add(spec.SortKey.ToString());
                }
            }
        }

        /// <summary>
        /// Example: a select clause of height 3 and a WHERE clause of height 4 give 1 + 4 = 5;
        /// absent clauses are not counted.
        /// </summary>
        public override int Height
        {
            get
            {
                return 1 + MaxHeight(GetAllNodes());
            }
        }

        public ParsedOrderByClause OrderByClause
        {
            get
            {
                return obc;
            }
        }

        public ParsedSelectClause SelectClause
        {
            get { return sc; }
        }

        public ParsedFromClause FromClause
        {
            get { return fc; }
        }

        public ParsedWhereClause WhereClause
        {
            get { return wc; }
        }

        public ParsedGroupByClause GroupByClause
        {
            get { return gbc; }
        }

        /// <summary>
        /// Exposes the select clause's TOP value; null means no TOP.
        /// </summary>
        public int? TopClause { get { return SelectClause.TopClause; } }

        /// <summary>
        /// These factories all wrap the items in a new select clause with no other clauses; they
        /// differ only in the three boolean flags passed to the ParsedSelectClause constructor.
        /// </summary>
        public static ParsedSelectStatement Select(params ParsedSelectItem[] selectItems)
        {
            return Select(new ImmutableList<ParsedSelectItem>(selectItems));
        }

        public static ParsedSelectStatement Select(ImmutableList<ParsedSelectItem> selectItems)
        {
            return Select(selectItems, false);
        }

        public static ParsedSelectStatement SelectNotAggregated(params ParsedSelectItem[] selectItems)
        {
            return SelectNotAggregated(new ImmutableList<ParsedSelectItem>(selectItems));
        }

        public static ParsedSelectStatement SelectNotAggregated(ImmutableList<ParsedSelectItem> selectItems)
        {
            // Flags here are false, true, false; SelectCachedNotAggregated passes true, true,
            // false, and Select passes false, false and the distinct value.
            return new ParsedSelectStatement(new ParsedSelectClause(selectItems, false, true, false, null), null, null, null, null);
        }

        public static ParsedSelectStatement SelectCachedNotAggregated(params ParsedSelectItem[] selectItems)
        {
            return new ParsedSelectStatement(new ParsedSelectClause(new ImmutableList<ParsedSelectItem>(selectItems), true, true, false, null), null, null, null, null);
        }

        public static ParsedSelectStatement Select(ImmutableList<ParsedSelectItem> selectItems, bool distinct)
        {
            return new ParsedSelectStatement(new ParsedSelectClause(selectItems, false, false, distinct, null), null, null, null, null);
        }

        /// <summary>
        /// Without an alias the view object gets a null alias rather than an empty one.
        /// </summary>
        public ParsedSelectStatement From(string tableName)
        {
            return From(new ParsedViewObject(tableName, null));
        }

        public ParsedSelectStatement From(string tableName, string alias)
        {
            return From(new ParsedViewObject(tableName, new ParsedAlias(alias)));
        }

        /// <summary>
        /// Wraps this statement as a named table source for the FROM clause of another query.
        /// </summary>
        public ParsedSubQuery AsSubQuery(string alias)
        {
            return new ParsedSubQuery(this, new ParsedAlias(alias));
        }

        /// <summary>
        /// Wraps this statement with no alias and no layout, for use where a single value is
        /// expected.
        /// </summary>
        public ParsedScalarSubQuery AsScalarSubQuery()
        {
            return new ParsedScalarSubQuery(this, null, null);
        }

        public ParsedSelectStatement From(ParsedTableDefinition fromClause)
        {
            // A single table definition becomes a FROM clause with an empty unpivot list.
            return From(new ParsedFromClause(fromClause, ImmutableList<ParsedUnpivotExpression>.Empty));
        }

        /// <summary>
        /// Like every fluent method here, this returns a new statement and leaves the current one
        /// unchanged; setting a clause that is already present is an InvalidOperation.
        /// </summary>
        public ParsedSelectStatement From(ParsedFromClause fromClause)
        {
            if (FromClause != null)
            {
                throw ExceptionHelper.InvalidOperation("Already existing fromclause. Use a replace method instead.");
            }
            return new ParsedSelectStatement(SelectClause, fromClause, WhereClause, GroupByClause, OrderByClause);
        }

        public ParsedSelectStatement Where(ParsedSelectItem whereQuery)
        {
            if (WhereClause != null)
            {
                throw ExceptionHelper.InvalidOperation("Already existing whereclause. Use a replace method instead.");
            }
            return new ParsedSelectStatement(SelectClause, FromClause, new ParsedWhereClause(whereQuery), GroupByClause, OrderByClause);
        }

        public ParsedSelectStatement GroupBy(ParsedSelectItem groupByExpression)
        {
            if (GroupByClause != null)
            {
                throw ExceptionHelper.InvalidOperation("Already existing groupbyclause. Use a method that takes multiple expressions instead.");
            }
            // Accepts only one grouping expression and fails if any GROUP BY clause already
            // exists.
            return new ParsedSelectStatement(SelectClause, FromClause, WhereClause, new ParsedGroupByClause(new ImmutableList<ParsedSelectItem>(new[] { groupByExpression })), OrderByClause);
        }

        public ParsedSelectStatement OrderBy(QualifiedName name, SortOrder sortOrder)
        {
            return OrderBy(new ParsedSortSpecification(name, sortOrder));
        }

        public ParsedSelectStatement OrderBy(params ParsedSortSpecification[] sortOrders)
        {
            return OrderBy(new List<ParsedSortSpecification>(sortOrders));
        }

        /// <summary>
        /// Copies the list into the new clause's constructor; the new statement's constructor then
        /// re-checks every key against the select aliases.
        /// </summary>
        public ParsedSelectStatement OrderBy(IList<ParsedSortSpecification> sortOrders)
        {
            if (OrderByClause != null)
            {
                throw ExceptionHelper.InvalidOperation("Already existing orderbyclause. Use a replace method instead.");
            }
            // An empty list produces no ORDER BY clause at all rather than an empty clause.
            return new ParsedSelectStatement(SelectClause, FromClause, WhereClause, GroupByClause, sortOrders.Count > 0 ? new ParsedOrderByClause(sortOrders) : null);
        }

        /// <summary>
        /// Structural equality across all five clauses; the null checks treat two absent clauses as
        /// equal and an absent clause as unequal to a present one.
        /// </summary>
        public override bool Equals(object obj)
        {
            ParsedSelectStatement otherParsedSelectStatement = obj as ParsedSelectStatement;
            if (otherParsedSelectStatement == null)
            {
                return false;
            }
            if (otherParsedSelectStatement.fc == null && fc != null)
            {
                return false;
            }
            if (otherParsedSelectStatement.fc != null && !otherParsedSelectStatement.fc.Equals(fc))
            {
                return false;
            }
            if (otherParsedSelectStatement.wc == null && wc != null)
            {
                return false;
            }
            if (otherParsedSelectStatement.wc != null && !otherParsedSelectStatement.wc.Equals(wc))
            {
                return false;
            }
            if (otherParsedSelectStatement.gbc == null && gbc != null)
            {
                return false;
            }
            if (otherParsedSelectStatement.gbc != null && !otherParsedSelectStatement.gbc.Equals(gbc))
            {
                return false;
            }
            // The static object.Equals covers both null cases for ORDER BY in one call.
            if (!Equals(otherParsedSelectStatement.OrderByClause, OrderByClause))
            {
                return false;
            }
            return otherParsedSelectStatement.sc.Equals(sc);
        }


        /// <summary>
        /// Combines the hashes of the present clauses as result*37 + hash, starting from 23; for
        /// example, a lone select clause with hash 5 gives 23*37 + 5 = 856. Absent clauses are
        /// skipped, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 23;
            result = (result * 37) + sc.GetHashCode();
            if (fc != null)
            {
                result = (result * 37) + fc.GetHashCode();
            }
            if (wc != null)
            {
                result = (result * 37) + wc.GetHashCode();
            }
            if (gbc != null)
            {
                result = (result * 37) + gbc.GetHashCode();
            }
            if (obc != null)
            {
                result = (result * 37) + obc.GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// Clauses print in SQL order, each preceded by a new line (or a space) from the context,
        /// so the output reads SELECT, FROM, WHERE, GROUP BY, ORDER BY.
        /// </summary>
        public override void PrettyPrint(PrettyPrintContext context, StringBuilder sb)
        {
            sc.PrettyPrint(context, sb);

            if (fc != null)
            {
                context.NewLineAndIndent(sb, " ");
                fc.PrettyPrint(context, sb);
            }
            if (wc != null)
            {
                context.NewLineAndIndent(sb, " ");
                wc.PrettyPrint(context, sb);
            }
            if (gbc != null)
            {
                context.NewLineAndIndent(sb, " ");
                gbc.PrettyPrint(context, sb);
            }
            if (obc != null)
            {
                context.NewLineAndIndent(sb, " ");
                obc.PrettyPrint(context, sb);
            }
        }

        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Yields the present clauses lazily for Height; null clauses are skipped.
        /// </summary>
        private IEnumerable<ParsedSqlAst> GetAllNodes()
        {
            if (sc != null)
            {
                yield return sc;
            }
            if (fc != null)
            {
                yield return fc;
            }
            if (wc != null)
            {
                yield return wc;
            }
            if (gbc != null)
            {
                yield return gbc;
            }
            if (obc != null)
            {
                yield return obc;
            }
        }
    }

    /// <summary>
    /// One ORDER BY key with its direction; it is a leaf in the tree.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    sealed class ParsedSortSpecification : ParsedSqlAst
    {
        private readonly QualifiedName sortKey;
        private readonly SortOrder sortOrder;

        public ParsedSortSpecification(QualifiedName sortKey, SortOrder sortOrder)
        {
            this.sortKey = sortKey;
            this.sortOrder = sortOrder;
        }

        public override int Height
        {
            get
            {
                return 1;
            }
        }

        public SortOrder SortOrder
        {
            get { return sortOrder; }
        }

        public QualifiedName SortKey
        {
            get { return sortKey; }
        }

        /// <summary>
        /// Always writes the direction explicitly, even ASC, so printed text never relies on a
        /// default sort order.
        /// </summary>
        public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            resultStringBuilder.Append(SortKey.ToString());
            switch (SortOrder)
            {
                case SortOrder.Ascending:
                    resultStringBuilder.Append(' ');
                    resultStringBuilder.Append("ASC"); // the default sortorder
                    break;
                case SortOrder.Descending:
                    resultStringBuilder.Append(' ');
                    resultStringBuilder.Append("DESC");
                    break;
                // Any SortOrder value other than the two handled is rejected, so new enum members
                // fail loudly here.
                default:
                    throw new EnumNotImplementedException<SortOrder>(SortOrder);
            }
        }

        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }

    /// <summary>
    /// Tuple membership test such as (a, b) IN (SELECT x, y ...), optionally negated; the right
    /// side is a full select statement.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    sealed class ParsedSelectTupleComparison : ParsedSelectItem
    {
        private readonly bool isNot;
        private readonly ImmutableList<ParsedSelectItem> lhs;
        private readonly ParsedSelectStatement rhs;

        /// <summary>
        /// The base constructor receives the height before the column-count check runs, so a null
        /// lhs or rhs fails inside CalcHeight first.
        /// </summary>
        public ParsedSelectTupleComparison(ImmutableList<ParsedSelectItem> lhs, ParsedSelectStatement rhs, bool isNot, ParsedAlias alias, ASTLayoutInformation layout)
            : base(alias, layout, CalcHeight(lhs,rhs))
        {
            // Example: a two-item left tuple compared with a select of three columns fails; 2
            // against 2 passes.
            if (lhs.Count != rhs.SelectClause.Columns.Count)
            {
                throw new ExpressionParseException("Number of tuples have to match in tuple in comparison");
            }
            this.isNot = isNot;
            this.lhs = lhs;
            this.rhs = rhs;
        }

        /// <example>(1,2,3) in (2,3,4)</example>
        /// <returns>the &quot;in&quot; part of the expression; e.g (2,3,4)</returns>
        public ParsedSelectStatement Rhs
        {
            get { return rhs; }
        }

        /// <example>(1,2,3) in (2,3,4)</example>
        /// <returns>the expression to compare in the list; e.g (1,2,3)</returns>
        public ImmutableList<ParsedSelectItem> Lhs
        {
            get { return lhs; }
        }

        /// <example>x not in (2,3,4)</example>
        /// <returns>true if this is a &quot;not in&quot; comparison</returns>
        public bool IsNot
        {
            get { return isNot; }
        }

        /// <summary>
        /// Reports false, while ParsedSimpleCase reports true.
        /// </summary>
        public override bool Composite
        {
            get { return false; }
        }

        public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Compares the flag, the left items pairwise in order and the right statement; alias and
        /// layout do not take part, so (a, b) and (b, a) differ but the same tuple under different
        /// aliases is equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ParsedSelectTupleComparison other = obj as ParsedSelectTupleComparison;
            if (other == null)
            {
                return false;
            }
            if (lhs.Count != other.lhs.Count)
            {
                return false;
            }
            if (isNot != other.isNot)
            {
                return false;
            }
            for (int i = 0; i < lhs.Count; i++)
            {
                if (!lhs[i].Equals(other.lhs[i]))
                {
                    return false;
                }
            }
            return rhs.Equals(other.rhs);
        }

        /// <summary>
        /// Same 23/37 scheme as the select statement; the order of left items changes the hash,
        /// which keeps it consistent with the order-sensitive Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 23;
            result = (result * 37) + isNot.GetHashCode();
            result = (result * 37) + rhs.GetHashCode();

            foreach (ParsedSelectItem item in lhs)
            {
                result = (result * 37) + item.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Prints the left tuple in braces, not parentheses, for example {a, b} not in (SELECT
        /// ...), with items separated by ", ".
        /// </summary>
        protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            resultStringBuilder.Append('{');

            // The delimiter starts empty and becomes ", " after the first item, so no separator
            // precedes the first element.
            string delimiter = string.Empty;

            foreach (ParsedSelectItem selectItem in lhs)
            {
                resultStringBuilder.Append(delimiter);
                delimiter = ", ";
                selectItem.PrettyPrint(context, resultStringBuilder);
            }

            resultStringBuilder.Append('}');

            if (IsNot)
            {
                resultStringBuilder.Append(' ');
                resultStringBuilder.Append("not");
            }
            resultStringBuilder.Append(' ');
            resultStringBuilder.Append("in");
            resultStringBuilder.Append(" (");
            rhs.PrettyPrint(context, resultStringBuilder);
            resultStringBuilder.Append(')');
        }

        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// One more than the taller of the deepest left item and the right statement; an empty left
        /// list contributes 0.
        /// </summary>
        private static int CalcHeight(IEnumerable<ParsedSelectItem> lhs, ParsedSelectStatement rhs)
        {
            return 1 + Math.Max(lhs.Aggregate(0, (h, node) => Math.Max(h, node.Height)), rhs.Height);
        }
    }

    /// <summary>
    /// Simple CASE form, CASE expr WHEN ... THEN ... ELSE ... END, where each WHEN value is
    /// compared with one shared expression.
    /// </summary>
    [Serializable]
    [NotPersisted]
    sealed class ParsedSimpleCase : ParsedSelectItem
    {
        private readonly ImmutableList<ParsedWhenClause> whenClauses;
        private readonly ParsedSelectItem expression;
        private readonly ParsedSelectItem elseClause;
        private readonly ASTLayoutInformation elseLayout;
        private readonly ASTLayoutInformation endLayout;

        /// <summary>
        /// Expression and WHEN list are required; ELSE is optional, and the ELSE and END layouts
        /// keep the user's keyword text and line breaks for printing.
        /// </summary>
        public ParsedSimpleCase(ParsedSelectItem expression, ImmutableList<ParsedWhenClause> whenClauses, ParsedSelectItem elseClause, ParsedAlias alias, ASTLayoutInformation ast, ASTLayoutInformation elseLayout, ASTLayoutInformation endLayout)
            : base(alias, ast, CalcHeight(expression, whenClauses, elseClause))
        {
            Robustness.ValidateArgumentNotNull("expression", expression);
            Robustness.ValidateArgumentNotNull("whenClauses", whenClauses);
            this.expression = expression;
            this.whenClauses = whenClauses;
            this.elseClause = elseClause;
            this.elseLayout = elseLayout;
            this.endLayout = endLayout;
        }

        /// <returns>The expression result used for comparing condition of every when clause.</returns>
        public ParsedSelectItem Expression
        {
            get
            {
                return expression;
            }
        }

        /// <returns>The when clauses, if any, in the order they was written in the query.</returns>
        public ImmutableList<ParsedWhenClause> WhenClauses
        {
            get
            {
                return whenClauses;
            }
        }

        /// <returns>The else clause, if any.</returns>
        public ParsedSelectItem ElseClause
        {
            get
            {
                return elseClause;
            }
        }

        public ASTLayoutInformation ElseLayout
        {
            get { return elseLayout; }
        }

        public ASTLayoutInformation EndLayout
        {
            get { return endLayout; }
        }

        public override bool Composite
        {
            get
            {
                return true;
            }
        }

        public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Equality covers the expression, the ELSE branch and the WHEN clauses in order; alias and
        /// all layout information are ignored, so differently formatted text with the same
        /// structure compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ParsedSimpleCase otherParsedSimpleCase = obj as ParsedSimpleCase;
            if (otherParsedSimpleCase == null)
            {
                return false;
            }
            if (otherParsedSimpleCase.elseClause == null && elseClause != null)
            {
                return false;
            }
            if (otherParsedSimpleCase.elseClause != null && !otherParsedSimpleCase.elseClause.Equals(elseClause))
            {
                return false;
            }
            if (otherParsedSimpleCase.whenClauses.Count != whenClauses.Count)
            {
                return false;
            }
            for (int i = 0; i < whenClauses.Count; i++)
            {
                if (!otherParsedSimpleCase.whenClauses[i].Equals(whenClauses[i]))
                {
                    return false;
                }
            }
            return otherParsedSimpleCase.expression.Equals(expression);
        }

        /// <summary>
        /// ELSE contributes only when present, and the WHEN clauses are folded in order, consistent
        /// with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 23;
            result = (result * 37) + expression.GetHashCode();
            if (elseClause != null)
            {
                result = (result * 37) + elseClause.GetHashCode();
            }
            for (int i = 0; i < whenClauses.Count; i++)
            {
                result = (result * 37) + whenClauses[i].GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// Applies the node's own leading line breaks, then prints CASE and the expression on one
        /// line before the indented branches.
        /// </summary>
        protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder sb)
        {
            AddLineBreaks(context,sb); 
            sb.Append(GetKeyword(LayoutInformation, "case"));
            sb.Append(' ');

            expression.PrettyPrint(context, sb);

            // WHEN and ELSE lines print one level deeper; the matching decrease comes just before
            // END so that END lines up with CASE.
            context.IncreaseIndent();
            foreach (ParsedWhenClause when in WhenClauses)
            {
                sb.Append(' ');
                context.NewLineAndIndent(sb);
                when.PrettyPrint(context, sb);
            }

            // When AddNewLines returns false for the ELSE layout, a space is appended before the
            // new line and indent are applied.
            if (ElseClause != null)
            {
                if (!context.AddNewLines(ElseLayout, sb))
                {
                    sb.Append(' ');
                }
                context.NewLineAndIndent(sb);
                sb.Append(GetKeyword(elseLayout, "else"));
                sb.Append(' ');
                ElseClause.PrettyPrint(context, sb);
            }

            // Same rule for END: a space is appended only when the END layout added no line
            // breaks.
            if (!context.AddNewLines(EndLayout, sb))
            {
                sb.Append(' ');
            }
            context.DecreaseIndent();
            context.NewLineAndIndent(sb);

            sb.Append(GetKeyword(endLayout, "end"));
        }

        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Example: expression height 2, WHEN clauses of heights 3 and 5, and an ELSE of height 4
        /// give 1 + max(2, 5, 4) = 6; with no WHEN clauses the aggregate starts from 0.
        /// </summary>
        private static int CalcHeight(ParsedSelectItem expression, IEnumerable<ParsedWhenClause> whenClauses, ParsedSelectItem elseClause)
        {
            int maxH = whenClauses.Aggregate(0, (h, node) => Math.Max(h, node.Height));
            int focusH = Math.Max(expression.Height, maxH);
            if (elseClause != null)
            {
                focusH = Math.Max(focusH, elseClause.Height);
            }
            return 1 + focusH;
        }
    }

    /// <summary>
    /// Holds the parts of a simple CASE collected by the parser until the alias is known, then
    /// creates the immutable node.
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal sealed class ParsedSimpleCaseBuilder : ParsedSelectItemBuilder
    {
        private readonly ParsedSelectItem expression;
        private readonly ImmutableList<ParsedWhenClause> whenClauses;
        private readonly ParsedSelectItem elseClause;
        private readonly ASTLayoutInformation elseLayout;
        private readonly ASTLayoutInformation endLayout;

        /// <summary>
        /// The raw parser nodes for ELSE, END and the CASE keyword are converted to layout
        /// information; the base class receives the CASE node.
        /// </summary>
        public ParsedSimpleCaseBuilder(ParsedSelectItem expression, ImmutableList<ParsedWhenClause> whenClauses, ParsedSelectItem elseClause, antlr.collections.AST elseLayout, antlr.collections.AST endLayout, antlr.collections.AST ast)
            : base(ast)
        {
            this.expression = expression;
            this.whenClauses = whenClauses;
            this.elseClause = elseClause;
            this.elseLayout = ASTLayoutInformation.Create(elseLayout);
            this.endLayout = ASTLayoutInformation.Create(endLayout);
        }

        /// <summary>
        /// Alias and Layout come from the base builder; the ParsedSimpleCase constructor checks
        /// expression and WHEN clauses for null, not this builder.
        /// </summary>
        public override ParsedSelectItem Build()
        {
            return new ParsedSimpleCase(expression, whenClauses, elseClause, Alias, Layout, elseLayout, endLayout);
        }
    }
}
