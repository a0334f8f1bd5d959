/*
 * Rewrites the OVER part of function calls so it refers to temporary hierarchies. A call whose
 * single OVER expression is itself a function call is treated as a navigation expression: a nested
 * instance with insideNavigationMethod set walks it and turns each column into its temporary
 * hierarchy. A call with several OVER expressions has their column and hierarchy names combined
 * into one key, and when that key is found the whole list is replaced by one temporary hierarchy.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Replaces the OVER clause arguments with their composite hierarchy replacement.
    /// </summary> 
    [DoNotUseOutsideAssembly]
    internal class ReplaceOverExpressionArgumentsVisitor : ParsedCreator
    {
        /// <summary>
        /// Maps the names of a multi-item OVER list, in their order, to the temporary hierarchy
        /// that stands for them.
        /// </summary>
        private readonly Dictionary<ValueEqualityList<QualifiedName>, QualifiedName> combinedHierarchyToTempHierarchy;
        /// <summary>
        /// Used only inside navigation expressions, to map each column to its temporary hierarchy.
        /// </summary>
        private readonly Dictionary<QualifiedName, QualifiedName> columnToTempHierarchy;

        /// <summary>
        /// Set only on the nested instance created for a navigation expression; GetNewCreator
        /// copies it so child creators stay in the same mode.
        /// </summary>
        private bool insideNavigationMethod = false;

        /// <summary>
        /// Constructor for ReplaceOverExpressionArgumentsVisitor.
        /// </summary>
        public ReplaceOverExpressionArgumentsVisitor(Dictionary<ValueEqualityList<QualifiedName>, QualifiedName> combinedHierarchyToTempHierarchy, Dictionary<QualifiedName, QualifiedName> columnToTempHierarchy)
        {
            this.combinedHierarchyToTempHierarchy = combinedHierarchyToTempHierarchy;
            this.columnToTempHierarchy = columnToTempHierarchy;
        }

        public override ParsedCreator GetNewCreator()
        {
            return new ReplaceOverExpressionArgumentsVisitor(this.combinedHierarchyToTempHierarchy, this.columnToTempHierarchy) { insideNavigationMethod = insideNavigationMethod };
        }

        protected override ParsedSqlAst Replace(ParsedColumnObject col)
        {
            if (insideNavigationMethod)
            {
                // Every column reached in this mode must have an entry, because the dictionary
                // indexer throws for a missing key.
                QualifiedName tempHierarchyName = columnToTempHierarchy[col.QualifiedColumnName];
                return new ParsedHierarchyObject("Hierarchy", tempHierarchyName);
            }
            return col;
        }

        protected override ParsedSqlAst Replace(ParsedFunctionCall old)
        {
            // The nested walk covers only the single OVER expression, whose result replaces it;
            // the call's arguments stay as they were.
            if (HasNavigationExpression(old))
            {
                ReplaceOverExpressionArgumentsVisitor rep = new ReplaceOverExpressionArgumentsVisitor(combinedHierarchyToTempHierarchy, columnToTempHierarchy);
                rep.insideNavigationMethod = true;
                old.OverExpressions[0].Accept(rep);

                return new ParsedFunctionCall(old.Namespace, old.FunctionName, old.LeftParenLayout, old.DistinctLayout, old.Arguments, old.RightParenLayout, new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { (ParsedSelectItem)rep.Result }), old.OverLayout, old.Alias, old.LayoutInformation, old.Cache, old.DisableOverOptimizations);
            }

            if (HasGroupByOverExpression(old))
            {
                // Collects names in OVER order, and items that are neither columns nor hierarchies
                // are left out of the key. Example: OVER (T.A, T.B) gives the key [T.A, T.B].
                ValueEqualityList<QualifiedName> key = new ValueEqualityList<QualifiedName>();
                foreach (ParsedSelectItem dependency in old.OverExpressions)
                {
                    if (dependency is ParsedColumnObject)
                    {
                        ParsedColumnObject column = dependency as ParsedColumnObject;
                        key.Add(column.QualifiedColumnName);
                    }
                    else if (dependency is ParsedHierarchyObject)
                    {
                        ParsedHierarchyObject hierarchy = dependency as ParsedHierarchyObject;
                        key.Add(hierarchy.Name);
                    }
                }

                // Without a matching entry the call is returned unchanged.
                if (combinedHierarchyToTempHierarchy.TryGetValue(key, out QualifiedName tempHierarchyName))
                {
                    ParsedHierarchyObject tempHierarchy = new ParsedHierarchyObject("Hierarchy", tempHierarchyName);
                    return new ParsedFunctionCall(old.Namespace, old.FunctionName, old.LeftParenLayout, old.DistinctLayout, old.Arguments, old.RightParenLayout, new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { tempHierarchy }), old.OverLayout, old.Alias, old.LayoutInformation, old.Cache, old.DisableOverOptimizations);
                }
            }

            return old;
        }

        private static bool HasNavigationExpression(ParsedFunctionCall functionCall)
        {
            // Exactly one OVER expression that is a function call counts as navigation.
            return functionCall.OverExpressions.Count == 1 && functionCall.OverExpressions[0] is ParsedFunctionCall;
        }

        private static bool HasGroupByOverExpression(ParsedFunctionCall functionCall)
        {
            // Needs two or more OVER expressions; a single plain column or hierarchy matches
            // neither check and is left alone.
            return functionCall.OverExpressions.Count > 1;
        }
    }
}
