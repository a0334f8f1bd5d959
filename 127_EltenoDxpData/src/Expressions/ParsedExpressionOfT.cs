using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions
{
    [Serializable]
    [NotPersisted]
    internal abstract class ParsedExpression<TAst, TTypeCheckedAst, TTypeChecked> : ParsedExpression
        where TAst : ParsedSqlAst
        where TTypeCheckedAst : TypecheckedSqlAst
        where TTypeChecked : TypecheckedExpression<TTypeCheckedAst>
    {
        #region Private constants

        /// <summary>
        /// Marker column name used for free (non-grouped) columns in over expressions.
        /// </summary>
        private const string FreeColumnMarker = "_OVER_78ee8baa-57d8-41da-b996-485f02c1bc74";

        #endregion

        #region Abstract "template" methods

        /// <summary>
        /// Creates a new instance of the concrete class with the specified restult. The 
        /// implementation should NOT do any other type of work except for instantiation.
        /// </summary>
        /// <param name="typeCheckedAst"></param>
        /// <param name="originalExpressionGenerator"></param>
        /// <param name="usedPreprocessorVariables"></param>
        protected abstract ParsedExpression<TAst, TTypeCheckedAst, TTypeChecked> Create(TAst typeCheckedAst, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables);

        /// <summary>
        /// Creates a new instance of the concrete class with the specified restult. The 
        /// implementation should NOT do any other type of work except for instantiation.
        /// </summary>
        protected abstract TTypeChecked Create(TTypeCheckedAst typeCheckedAst, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables);

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for a parsed expression
        /// </summary>
        /// <param name="expression"> The abstract syntax tree for the expression</param>
        /// <param name="originalExpressionGenerator"></param>
        /// <param name="usedPreprocessorVariables"></param>
        /// <param name="comments"></param>
        protected ParsedExpression(TAst expression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables, IEnumerable<ASTLayoutInformation> comments = null)
            : this(expression, originalExpressionGenerator, usedPreprocessorVariables, null, comments)
        {
            Robustness.ValidateArgumentNotNull("expression", expression);
        }
		
		/// <summary>
        /// Constructor for a parsed expression
        /// </summary>
        /// <param name="originalExpressionGenerator"></param>
        /// <param name="usedPreprocessorVariables"></param>
        /// <param name="parseException"> The parse exception if the expression failed to parse (might be null)</param>
        protected ParsedExpression(Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables, ExpressionParseException parseException)
            : this(default(TAst), originalExpressionGenerator, usedPreprocessorVariables, parseException, null)
        {
            Robustness.ValidateArgumentNotNull("parseException", parseException);
        }

        /// <summary>
        /// Special constructor used in serialization
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        protected ParsedExpression(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region Private constructor

		/// <summary>
        /// Constructor for a parsed expression
        /// </summary>
        /// <param name="expression"> The abstract syntax tree for the expression</param>
        /// <param name="originalExpressionGenerator"></param>
        /// <param name="usedPreprocessorVariables"></param>
        /// <param name="parseException"> The parse exception if the expression failed to parse (might be null)</param>
        /// <param name="comments"></param>
        private ParsedExpression(TAst expression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables, ExpressionParseException parseException, IEnumerable<ASTLayoutInformation> comments)
            : base(expression, originalExpressionGenerator, usedPreprocessorVariables, parseException, comments)
        {
        }

        #endregion

        #region Public properties

        public HashSet<TableSelection> TableSelections
        {
            get
            {
                if (SyntaxTree == null)
                {
                    return new HashSet<TableSelection>();
                }
                var visitor = new SelectionFinder();
                SyntaxTree.Accept(visitor);
                return visitor.TableSelections;
            }
        }
        
        #endregion

        #region Protected properties

        /// <summary>
        /// Gets the abstract syntax tree built during parsing.
        /// </summary>
        protected new TAst SyntaxTree
        {
            get { return (TAst)base.SyntaxTree; }
        }
		#endregion

        #region Public things

        /// <summary>
        /// Typecheck this expression
        /// </summary>
        /// <param name="typecheckContext">The type check context to be used.</param>
        /// <param name="mainTableName">The main table name for this expression.</param>
        /// <returns></returns>
        public override TypeCheckedExpression CreateAbstractTypeCheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName)
        {

            TypeCheck.Settings settings = TypeCheck.Settings.Default;
            TableScope tableScope = TableScope.FromTypeCheckContext( typecheckContext, settings.AllowMultipleTablesInColumnExpression );

            TTypeChecked typeCheckedExpression = CreateTypecheckedExpression(typecheckContext, tableScope, mainTableName, false, settings);

            return typeCheckedExpression;
        }


        public T ReplaceSelection<T>(string selectionName, string tableName, ColumnExpressionParsed expression) where T : ParsedExpression<TAst, TTypeCheckedAst, TTypeChecked>
        {
            return ReplaceSelection<T>(selectionName, tableName, expression, true, true);
        }
        /// <summary>
        /// Replaces the first Selection("selectionName") method call in the expression
        /// with the specified expression and returns a new expression with the replaced part.
        /// </summary>
        /// <param name="selectionName">The name of the selection.</param>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="expression">The expression that should replace it.</param>
        /// <param name="insideWhereClauses">Indicates whether selections inside where should be repalced</param>
        /// <param name="outsideWhereClauses">Indicates whether selections outside where should be repalced</param>
        /// <typeparam name="T"></typeparam>
        /// <returns>A new expression with the selection replaced.</returns>
        public T ReplaceSelection<T>(string selectionName, string tableName, ColumnExpressionParsed expression, bool insideWhereClauses, bool outsideWhereClauses) where T: ParsedExpression<TAst, TTypeCheckedAst, TTypeChecked>
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("selectionName", selectionName);
            Robustness.ValidateArgumentNotNull("expression", expression);

            SelectionReplacer replacer = new SelectionReplacer(expression.SyntaxTree, selectionName, insideWhereClauses, outsideWhereClauses, tableName);
            SyntaxTree.Accept(replacer);

            return (T)Create((TAst)replacer.Result, () => replacer.Result.PrettyPrint(), UsedPreprocessorVariables);
        }

        #endregion

        protected TTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, TableScope tableScope, string mainTableName, bool gapFillingEnabled, TypeCheck.Settings settings)
        {
            if (!IsValid)
            {
                throw new ExpressionTypeException(ErrorMessage);
            }
            if (string.IsNullOrEmpty(mainTableName))
            {
                throw new ExpressionTypeException("No main table specified.");
            }

            var replacers = new List<ParsedCreator>();

            var finder = new AllTablesFinder(true, false);
            SyntaxTree.Accept(finder);

            var tableNameToColumnMapping = new Dictionary<string, HashSet<QualifiedName>>();
            foreach (var tableName in finder.Tables)
            {
                if (typecheckContext.ContainsTable(tableName) && typecheckContext.IsExternal(tableName))
                {
                    var findAllColumnsVisitor = new AllColumnsForTableFinder(tableName);
                    SyntaxTree.Accept(findAllColumnsVisitor);
                    tableNameToColumnMapping.Add(tableName, findAllColumnsVisitor.Columns);
                }
            }
            if (tableNameToColumnMapping.Count > 0)
            {
                replacers.Add(new ReplaceCalculatedColumnsWithSubQueryVisitor(tableNameToColumnMapping, typecheckContext));
            }

            var rewriteMethodArgumentsVisitor = new RewriteMethodArgumentsVisitor(typecheckContext);
            replacers.Add(rewriteMethodArgumentsVisitor);
            replacers.Add(new ReplaceSimpleCase());
            replacers.Add(new RewriteDeepExpressionsVisitor());
            var rewriteBinByDateTimeVisitor = new RewriteBinByDateTimeVisitor();
            var rewriteFiscalBinByDateTimeVisitor = new RewriteFiscalBinByDateTimeVisitor();

            if (!typecheckContext.ContainsTable(mainTableName) || !typecheckContext.IsExternal(mainTableName))
            {
                // WebPlayer breaks when binning date time on axis. 
                // All those date like values are rewritten to and interstate date for bin by 
                // when it is sent in as a slicing condition.
                replacers.Add(rewriteBinByDateTimeVisitor);
                replacers.Add(rewriteFiscalBinByDateTimeVisitor);
            }

            replacers.Add(new RewriteSearchedCase());
            replacers.Add(new DatePartRewriter());
            if (settings.TypeCheckOverExpressions && HasOverMethod)
            {
                RewriteForOverExpressions(replacers, typecheckContext, mainTableName, gapFillingEnabled);
            }

            TAst expressionToTypecheck = ParsedCreator.ApplyReplacers(SyntaxTree, replacers);

            // The "rewriter visitors" may set errors. If so, we need to throw them.
            HandlePossibleErrors(rewriteMethodArgumentsVisitor.Error, rewriteBinByDateTimeVisitor.Error, rewriteFiscalBinByDateTimeVisitor.Error);
            
            // Typecheck the expression
			var typecheckVisitor = new TypeCheck(typecheckContext, tableScope, settings, mainTableName, UsedPreprocessorVariables);
            expressionToTypecheck.Accept(typecheckVisitor);
            return Create((TTypeCheckedAst)typecheckVisitor.Result, InputStringGenerator, UsedPreprocessorVariables);
        }

        private static void HandlePossibleErrors(string rewriteMethodArgumentsError, string rewriteFiscalBinByDateTimeError, string rewriteBinByDateTimeError)
        {
            if (!string.IsNullOrEmpty(rewriteMethodArgumentsError))
            {
                ExpressionTypeException e = new ExpressionTypeException(rewriteMethodArgumentsError);
                ExceptionHelper.SetUserMessage(e, rewriteMethodArgumentsError, true);
                throw e;
            }
            if (!string.IsNullOrEmpty(rewriteFiscalBinByDateTimeError))
            {
                ExpressionTypeException e = new ExpressionTypeException(rewriteFiscalBinByDateTimeError);
                ExceptionHelper.SetUserMessage(e, rewriteFiscalBinByDateTimeError, true);
                throw e;
            }
            if (!string.IsNullOrEmpty(rewriteBinByDateTimeError))
            {
                ExpressionTypeException e = new ExpressionTypeException(rewriteBinByDateTimeError);
                ExceptionHelper.SetUserMessage(e, rewriteBinByDateTimeError, true);
                throw e;
            }
        }

        private static List<HierarchyInformation> SortHierarchiesTopologically(IEnumerable<HierarchyInformation> hierarchies, QualifiedTypeCheckContext context, string mainTableName)
        {
            // Create a dependency getter which is basically a function that, given a hierarchy, returns the hierarchies that it depends upon.
            var dependencyGetter = new TopologicalSort.DependencyGetter<HierarchyInformation>(hierarchy =>
            {
                var returnValue = new List<HierarchyInformation>();
                foreach (var axisValueSource in hierarchy.Expression.LevelExpressions)
                {
                    foreach (var name in axisValueSource.QualifyNames(mainTableName).DataTableHierarchyNames)
                    {
                        QualifiedTypeCheckContext.HierarchyEntry entry;
                        context.TryGetValidDataTableHierarchyEntry(name, out entry);
                        returnValue.Add(new HierarchyInformation(name, entry.TableName, entry.Expression));
                    }
                }
                return returnValue;
            });

            List<HierarchyInformation> sortedHierarchies;
            bool success = TopologicalSort.SortTopologically(hierarchies, dependencyGetter, out sortedHierarchies);
            if (!success)
            {
                // The for the over to work the parameters has to form a DAG.
                throw ExceptionHelper.InvalidOperation("A circular reference in the producers was found");
            }
            return sortedHierarchies;
        }

        private void RewriteForOverExpressions(List<ParsedCreator> creators, QualifiedTypeCheckContext typecheckContext, string mainTableName, bool gapFillingEnabled)
        {
            var finder = new AllOverExpressionsArgumentsFinder(true, typecheckContext, true);

            SyntaxTree.Accept(finder);

            bool nonGroupedExpressionExists = GetColumnNamesForTable(mainTableName).Contains(FreeColumnMarker);

            if (!finder.OnlySimpleGroupByOver && finder.HierarchyInformations.Count > 0)
            {
                if (gapFillingEnabled)
                {
                    HashSet<HierarchyInformation> nonSortedHierarchyInformationSet = finder.HierarchyInformations;
                    var hierarchyToColumnMapping = new Dictionary<QualifiedName, QualifiedName>();
                    foreach (var info in nonSortedHierarchyInformationSet)
                    {
                        string hierarchyColumn = (info.HierarchyNameInExpression.HasTableName ? "__OVER_HIERARCHY_" : "__OVER_AXIS_") + PlotDataModelNames.GetAxisIndexColumnName(info.HierarchyNameInExpression.Name);
                        hierarchyToColumnMapping.Add(info.HierarchyNameInExpression, new QualifiedName(hierarchyColumn, mainTableName));
                    }

                    creators.Add( new InsertAxisHierarchyMarkerVisitor( hierarchyToColumnMapping, true, false ) );
                    return;
                }
                else
                {
                    // Since the axis value sources may depend on each other we need to 
                    // sort the into a "Directed Acyclic Graph" to make sure they are sorted 
                    // in dependency order (from the inside out). This is since when we substitute the 
                    // selects over() queries into the expression we need to replace the references
                    // to those by replacing the references with a column reference, and if that
                    // column already contains another select over() expression where a reference
                    // has already been replaced we end up in trouble, this since references should
                    // only be added to the innermost query.

                    HashSet<HierarchyInformation> nonSortedHierarchyInformationSet = finder.HierarchyInformations;

                    var hierarchyReplacers = new List<ParsedCreator>();
                    hierarchyReplacers.Add(new ReplaceSimpleCase());
                    hierarchyReplacers.Add(new RewriteBinByDateTimeVisitor());
                    hierarchyReplacers.Add(new RewriteSearchedCase());

                    var hierarchyInformationWithRewrittenExpressions = new List<HierarchyInformation>();
                    foreach (var information in nonSortedHierarchyInformationSet)
                    {
                        var rewrittenExp = ParsedCreator.ApplyReplacers(information.Expression.SyntaxTree, hierarchyReplacers);
                        hierarchyInformationWithRewrittenExpressions.Add(new HierarchyInformation(information.HierarchyNameInExpression, information.HierarchyTableName, new HierarchyExpressionParsed(rewrittenExp)));
                    }

                    List<HierarchyInformation> sortedHierarchyInformation =
                        SortHierarchiesTopologically(hierarchyInformationWithRewrittenExpressions, typecheckContext, mainTableName);

                    // Check whether hierarchies in select_over are grouped on the different tables, and whether the 
                    // freecolumn constant is in use to figure out whether we need to keep track of the freevars.
                    var hierarchyToColumnMapping = new Dictionary<QualifiedName, QualifiedName>();
                    List<string> freeVarList = new List<string>();
                    List<HierarchyInformation> byTableList = new List<HierarchyInformation>();
                    Set<string> freeVarSet = new Set<string>();
                    Set<string> byTableSet = new Set<string>();
                    foreach (var info in sortedHierarchyInformation)
                    {
                        string hierarchyColumn = (info.HierarchyNameInExpression.HasTableName ? "__OVER_HIERARCHY_" : "__OVER_AXIS_") + PlotDataModelNames.GetAxisIndexColumnName(info.HierarchyNameInExpression.Name);
                        hierarchyToColumnMapping.Add(info.HierarchyNameInExpression, new QualifiedName(hierarchyColumn, mainTableName));
                        if (nonGroupedExpressionExists && !freeVarSet.Contains(hierarchyColumn))
                        {
                            freeVarList.Add(hierarchyColumn);
                            freeVarSet.Add(hierarchyColumn);
                        }
                        if (!byTableSet.Contains(info.HierarchyTableName))
                        {
                            byTableList.Add(info);
                            byTableSet.Add(info.HierarchyTableName);
                        }
                    }

                    var insertAxisHierarchyMarkerVisitor = new InsertAxisHierarchyMarkerVisitor(hierarchyToColumnMapping, false, false);

                    //rewrite over expressions
                    creators.Add(new RewriteOverExpressionsVisitor(byTableList, mainTableName, insertAxisHierarchyMarkerVisitor, FreeColumnMarker));

                    if (nonGroupedExpressionExists)
                    {
                        var dummy = new Dictionary<string, List<string>>();
                        dummy.Add(FreeColumnMarker, freeVarList);
                        creators.Add(new ReplaceFreeColumnMarkersVisitor(dummy));
                    }

                    //Replace the axis index-columns with the optimized hierarchy column
                    creators.Add(insertAxisHierarchyMarkerVisitor);
                    return;
                }
            }

            // Handle free constants that is local to this expressions, that is that is not used
            // in an over query and is grouped with any other expression
            if (nonGroupedExpressionExists)
            {
                var emptyDummy = new Dictionary<string, List<string>>();
                emptyDummy.Add(FreeColumnMarker, new List<string>());
                creators.Add(new ReplaceFreeColumnMarkersVisitor(emptyDummy, true));
            }
        }
    }
}
