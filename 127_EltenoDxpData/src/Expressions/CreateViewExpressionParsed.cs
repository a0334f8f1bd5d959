using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Data.Expressions
{
    /// <summary>
    /// A parsed but not yet type-checked create view expression.
    ///
    /// Call <see cref="CreateTypecheckedExpression(QualifiedTypeCheckContext, string)"/> to perform type checking of this expression.
    /// </summary>
    internal sealed class CreateViewExpressionParsed : ParsedExpression<ParsedCreateViewExpression, TypeCheckedCreateViewExpression, CreateViewExpressionTypeChecked>
    {
        /// <summary>
        /// Defaults to no preprocessor variables.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal CreateViewExpressionParsed(ParsedCreateViewExpression parsedAst)
            : this(parsedAst, UsedPreprocessorVariables.None)
        {
        }

        [DoNotUseOutsideAssembly]
        internal CreateViewExpressionParsed(ParsedCreateViewExpression parsedAst, UsedPreprocessorVariables preprocessorVariables)
            : base(parsedAst, parsedAst.ToString, preprocessorVariables, null)
        {
        }

        /// <summary>
        /// Gets the name of the view created by this expression.
        /// </summary>
        public string ViewName => SyntaxTree.ViewName;

        /// <summary>
        /// Creates a parsed expression from a string.
        /// </summary>
        public static CreateViewExpressionParsed Create(string expression)
        {
            return ExpressionParser.ParseCreateViewExpression(expression);
        }

        /// <summary>
        /// The parsed syntax tree for this create view expression.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal new ParsedCreateViewExpression SyntaxTree
        {
            get
            {
                return base.SyntaxTree;
            }
        }

        /// <summary>
        /// Creates a parsed create view expression from a view name and a query expression.
        /// </summary>
        public static CreateViewExpressionParsed Create(string viewName, QueryExpressionParsed query)
        {
            // Only the query's syntax tree is checked for null. A null query throws a
            // NullReferenceException before this check runs.
            Robustness.ValidateArgumentNotNull("query.SyntaxTree", query.SyntaxTree);

            var ast = new ParsedCreateViewExpression(viewName, query.SyntaxTree);
            // The preprocessor variables come from the query, so they survive the wrapping.
            return new CreateViewExpressionParsed(ast, query.UsedPreprocessorVariables);
        }

        /// <summary>
        /// Type checks this create view expression.
        /// </summary>
        /// <param name="typecheckContext">The context for the type check.</param>
        /// <param name="mainTableName">A string with the alias for the main table</param>
        /// <param name="gapFillingEnabled">Indicates wether to enable gap filling or not</param>
        public CreateViewExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName, bool gapFillingEnabled)
        {
            // Default settings decide whether a column expression may span several tables when the
            // scope is built.
            Settings settings = Settings.Default;
            TableScope tableScope = TableScope.FromTypeCheckContext(typecheckContext, settings.AllowMultipleTablesInColumnExpression);
            return CreateTypecheckedExpression(typecheckContext, tableScope, mainTableName, gapFillingEnabled, settings);
        }
        /// <summary>
        /// Type checks this create view expression.
        /// </summary>
        /// <param name="typecheckContext">The context for the type check.</param>
        /// <param name="mainTableName">A string with the alias for the main table</param>
        public CreateViewExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName)
        {
            // Gap filling is off by default.
            return this.CreateTypecheckedExpression(typecheckContext, mainTableName, false);
        }

        /// <summary>
        /// Pretty print the syntax tree.
        /// </summary>
        public string PrettyPrint()
        {
            return this.SyntaxTree.PrettyPrint();
        }

        /// <summary>
        /// Returns the query of this create view expression as a query expression.
        /// </summary>
        public QueryExpressionParsed AsQueryExpression()
        {
            return new QueryExpressionParsed(this.SyntaxTree.Query, this.UsedPreprocessorVariables);
        }

        /// <summary>
        /// This ignores the generator passed in. The result regenerates its
        /// string from the tree and keeps the preprocessor variables passed in.
        /// </summary>
        protected override ParsedExpression<ParsedCreateViewExpression, TypeCheckedCreateViewExpression, CreateViewExpressionTypeChecked> Create(ParsedCreateViewExpression ast, Func<String> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
        {
            return new CreateViewExpressionParsed(ast, usedPreprocessorVariables);
        }

        protected override CreateViewExpressionTypeChecked Create(TypeCheckedCreateViewExpression typeCheckedAst, Func<String> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
        {
            return new CreateViewExpressionTypeChecked(typeCheckedAst, originalExpressionGenerator, usedPreprocessorVariables);
        }
    }
}
