/*
 * Turns a column search syntax tree into one expression string per hierarchy level, so each
 * returned list has columnNames.Count entries. Name and comparison leaves choose the levels to
 * search and emit case-insensitive regex match calls. Binary operations pair their children's
 * lists index by index. A Not node re-runs its child with the negated flag flipped. Negation is
 * pushed down to the leaves, where matches become NOT (... OR ...) and And and Or are swapped.
 */
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Search.SyntaxTree;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// A visitor that generates hierarchy search expressions for handling multiple hierarchy levels.
    ///For all levels it returns a list of search expressions (one expression for each level).
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class GenerateHierarchySearchExpressionVisitor : IColumnSearchVisitor<List<string>>
    {
        private readonly bool includeNullValuesInFilter;
        /// <summary>
        /// Indexed by level, in parallel with keyColumnNames and columnNames. These names are
        /// matched against a comparison's property text.
        /// </summary>
        private readonly List<string> levelNames;
        private readonly List<QualifiedName> columnNames;
        private readonly List<QualifiedName> keyColumnNames;
        private readonly bool searchAllLevels;
        /// <summary>
        /// Read only when searchAllLevels is false.
        /// </summary>
        private readonly int searchLevel;
        private readonly bool negated;

        public GenerateHierarchySearchExpressionVisitor(bool includeNullValuesInFilter, List<string> levelNames,
                                                        List<QualifiedName> keyColumnNames,
                                                        List<QualifiedName> columnNames, bool negated,
                                                        bool searchAllLevels, int searchLevel)
        {
            this.includeNullValuesInFilter = includeNullValuesInFilter;
            this.levelNames = levelNames;
            this.keyColumnNames = keyColumnNames;
            this.columnNames = columnNames;
            this.searchAllLevels = searchAllLevels;
            this.searchLevel = searchLevel;
            this.negated = negated;
        }

        #region IColumnSearchVisitor<List<string>> Members

        /// <summary>
        /// Both child lists have one entry per level, so entry i of each is combined into entry i
        /// of the result.
        /// </summary>
        public List<string> Visit(ColumnSearchBinaryOperation binaryOperator)
        {
            List<string> first = binaryOperator.First.Accept(this);
            List<string> second = binaryOperator.Second.Accept(this);

            // Combine the output from the two subexpressions in order to create expressions for all hierarchy levels
            var output = new List<string>();
// ReSharper disable LoopCanBeConvertedToQuery
            for (int i = 0; i < first.Count; i++)
            {
                // Under negation the children are already negated, so And becomes Or and Or
                // becomes And, because not (a and b) equals (not a) or (not b).
                if (binaryOperator.Operator.Equals(ColumnSearchBinaryOperationType.And))
                {
                    if (!negated)
                    {
                        output.Add("_InternalSearchCombineAnd(" + first[i] + ", " + second[i] + ")");
                    }
                    else
                    {
                        output.Add("_InternalSearchCombineOr(" + first[i] + ", " + second[i] + ")");
                    }
                }
                else
                {
                    if (!negated)
                    {
                        output.Add("_InternalSearchCombineOr(" + first[i] + ", " + second[i] + ")");
                    }
                    else
                    {
                        output.Add("_InternalSearchCombineAnd(" + first[i] + ", " + second[i] + ")");
                    }
                }
            }
// ReSharper restore LoopCanBeConvertedToQuery
            return output;
        }

        public List<string> Visit(ColumnSearchComparisonOperator comparisonOperator)
        {
            // Only ExactMatch and Contains with a valid regex produce matches. Anything else becomes
            // the constant false, which is "1" under negation.
            if (comparisonOperator.IsValidRegex && (comparisonOperator.Operator.Equals(ColumnSearchComparisonOperatorType.ExactMatch) ||
                                                  comparisonOperator.Operator.Equals(ColumnSearchComparisonOperatorType.Contains)))
            {
                var searchLevelMask = new List<bool>();
// ReSharper disable LoopCanBeConvertedToQuery
                for (int i = 0; i < this.columnNames.Count; i++)
// ReSharper restore LoopCanBeConvertedToQuery
                {
                    // A level is included when its name starts with the property text, ignoring
                    // case. For example, a property "reg" selects a level named "Region", and
                    // empty property text selects every level.
                    searchLevelMask.Add(this.levelNames[i].StartsWith(comparisonOperator.PropertyLowerInvariant,
                                                                      System.StringComparison.CurrentCultureIgnoreCase));
                }
                return this.GenerateSearchExpressions(comparisonOperator.RegexString, searchLevelMask);
            }
            else
            {
                return GenerateSearchExpressionsForFalse();
            }
        }

        public List<string> Visit(ColumnSearchName name)
        {
            if (name.IsValidRegex)
            {
                var searchLevelMask = new List<bool>();
// ReSharper disable LoopCanBeConvertedToQuery
                for (int i = 0; i < this.columnNames.Count; i++)
// ReSharper restore LoopCanBeConvertedToQuery
                {
                    // For example, with three levels, searchLevel 1 and searchAllLevels false, the
                    // mask is false, true, false.
                    searchLevelMask.Add(this.searchAllLevels || this.searchLevel == i);
                }
                return this.GenerateSearchExpressions(name.RegexString, searchLevelMask);
            }
            else
            {
                return GenerateSearchExpressionsForFalse();
            }
        }

        public List<string> Visit(ColumnSearchNotExpression notExpression)
        {
            // Identical to this visitor except that the negated flag is flipped, so a double Not
            // returns to the original polarity.
            var notNotExpressionVisitor = new GenerateHierarchySearchExpressionVisitor(includeNullValuesInFilter,
                                                                                       this.levelNames,
                                                                                       this.keyColumnNames,
                                                                                       this.columnNames, !this.negated,
                                                                                       this.searchAllLevels,
                                                                                       this.searchLevel);
            return notExpression.Expression.Accept(notNotExpressionVisitor);
        }

        /// <summary> Not supported operation in this case, used only for eg for the whole text column search
        /// expression to optimize performance. </summary>
        public List<string> Visit(ColumnSearchOptimizedOrExpression optimizedOrExpression)
        {
            throw new System.InvalidOperationException( "Path search not supported for optimized search expressions" );
        }

        #endregion

        private string CreateMatchFunctionCall(QualifiedName qualifiedKeyColumnName, QualifiedName qualifiedColumnName,
                                               string regexString)
        {
            // When nulls are excluded, a row whose key column equals '' yields false before the
            // regex runs, and the value goes through _InternalFormatValidOnly. Otherwise
            // _InternalFormat is used directly. Column names and the regex are escaped before
            // being spliced into the expression.
            if (!this.includeNullValuesInFilter)
            {
                return "If(" + ExpressionUtilities.EscapeQualifiedName(qualifiedKeyColumnName) + " = '', false, RxTestCI(_InternalFormatValidOnly#Cache#(" +
                       ExpressionUtilities.EscapeQualifiedName(qualifiedColumnName) + "), " + ExpressionUtilities.EscapeStringLiteral(regexString) + "))";
            }
            else
            {
                return "RxTestCI(_InternalFormat#Cache#(" +
                       ExpressionUtilities.EscapeQualifiedName(qualifiedColumnName) + "), " + ExpressionUtilities.EscapeStringLiteral(regexString) + ")";
            }
        }

        private List<string> GenerateSearchExpressionsForFalse()
        {
            var output = new List<string>();
// ReSharper disable LoopCanBeConvertedToQuery
            for (int i = 0; i < this.columnNames.Count; i++)
// ReSharper restore LoopCanBeConvertedToQuery
            {
                // Constant false for each level is "0", or "1" once negated.
                output.Add(this.negated ? "1" : "0");
            }
            return output;
        }

        /// <summary>
        /// The builder is never reset between levels, so entry i covers every included level from 0
        /// up to i. For example, with mask true, false, true and no negation, the output is
        /// "Integer(m0)", "Integer(m0)", and "Integer(m0) + Integer(m2)". Negated, it is "NOT
        /// (m0)", "NOT (m0)", and "NOT (m0 OR m2)". If no level up to i is included, entry i is
        /// "0", or "1" when negated.
        /// </summary>
        private List<string> GenerateSearchExpressions(string regexString, List<bool> includeLevel)
        {
            var output = new List<string>();
            var stringBuilder = new StringBuilder();
            if (this.negated)
            {
                string joinString = string.Empty;
                for (int i = 0; i < this.columnNames.Count; i++)
                {
                    if (includeLevel[i])
                    {
                        stringBuilder.Append(joinString);
                        joinString = " OR ";
                        stringBuilder.Append(this.CreateMatchFunctionCall(this.keyColumnNames[i], this.columnNames[i], regexString));
                    }
                    if (stringBuilder.Length == 0)
                    {
                        output.Add("1");
                    }
                    else
                    {
                        output.Add("NOT (" + stringBuilder + ")");
                    }
                }
            }
            else
            {
                string joinString = string.Empty;
                for (int i = 0; i < this.columnNames.Count; i++)
                {
                    if (includeLevel[i])
                    {
                        stringBuilder.Append(joinString);
                        joinString = " + ";
                        // Each match becomes 0 or 1, so the positive expression counts the
                        // matching levels up to this one.
                        stringBuilder.Append("Integer(" + this.CreateMatchFunctionCall(this.keyColumnNames[i], this.columnNames[i], regexString) + ")");
                    }
                    if (stringBuilder.Length == 0)
                    {
                        output.Add("0");
                    }
                    else
                    {
                        output.Add(stringBuilder.ToString());
                    }
                }
            }
            return output;
        }
    }
}
