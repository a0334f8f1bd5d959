/*
 * Wraps a parsed hierarchy statement (a name, a nesting type, an ordered list of levels and a base
 * hierarchy) and derives new hierarchies from it. Name qualification, unpivot marker replacement,
 * level removal and pruning each rebuild or copy the syntax tree and wrap the result in a fresh
 * instance rather than changing this one. AsPlotExpression maps the nesting type onto a plot
 * nesting mode to build a categorical plot expression from the same levels. The two protected
 * Create overrides supply the parsed and typechecked wrapper types that the generic base class
 * works with.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions
{
    [Serializable]
    [NotPersisted]
	internal sealed class HierarchyExpressionParsed : ParsedExpression<ParsedHierarchyStatement, TypecheckedHierarchyStatement, HierarchyExpressionTypeChecked>
	{
		/// <summary>
		/// Passes statement.ToString as the text generator, so the expression text is produced from
		/// the tree when asked for, and there is no parse exception.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal HierarchyExpressionParsed(ParsedHierarchyStatement statement) : base(statement, statement.ToString, null)
		{
		}

	    /// <summary>
	    /// Represents a failed parse: there is no syntax tree, only the text generator and the
	    /// exception.
	    /// </summary>
	    [DoNotUseOutsideAssemblyAttribute]
		internal HierarchyExpressionParsed(Func<string> originalExpressionGenerator, ExpressionParseException parseException)
            : base(originalExpressionGenerator, null, parseException)
		{ }

        [DoNotUseOutsideAssemblyAttribute]
        internal HierarchyExpressionParsed(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        

		public string Alias { get => SyntaxTree.Name; }
		public string Expression { get => SyntaxTree.ToString(); }


	    /// <summary>
        /// Gets a list of the expressions that make up levels in this hierarchy
        /// </summary>
		public IList<ColumnExpressionParsed> LevelExpressions
		{
			get
			{
                // A new list is built on each read, so changing it does not alter this hierarchy.
                var levels = new List<ColumnExpressionParsed>();

				foreach (var item in SyntaxTree.Levels)
				{
					levels.Add(new ColumnExpressionParsed(item));
				}
				return levels;
			}
		}

        [DoNotUseOutsideAssemblyAttribute]
        internal new ParsedHierarchyStatement SyntaxTree { get => base.SyntaxTree; }

        internal NestingMode HierarchyType { get => SyntaxTree.Type; }


        public ImmutableList<AxisExpressionParsed> GetLevelsAsAxisExpressions()
        {
            // Dot hierarchies are read as cross here, so only a Derived hierarchy makes this
            // throw.
            return this.AsPlotExpression(convertDotToCross: true).AxisExpressions;
        }

        public PlotExpressionParsed AsPlotExpression(bool convertDotToCross)
        {
            // Only Dot can go either way. With convertDotToCross false, Dot throws, and Derived
            // always throws. Any enum value not listed also throws.
            var nestingMode = HierarchyType switch
            {
                NestingMode.Nested => PlotExpressionNestingMode.Nest,
                NestingMode.Cross => PlotExpressionNestingMode.Cross,
                NestingMode.Dot when convertDotToCross => PlotExpressionNestingMode.Cross,
                NestingMode.Dot => throw new InvalidOperationException(Localization.FormatInvariant("Cannot convert hierarchy to plot expression as it has nestingmode dot: {0}", SyntaxTree.PrettyPrint())),
                NestingMode.Derived => throw new InvalidOperationException(Localization.FormatInvariant("Cannot convert hierarchy to plot expression as it has nestingmode derived: {0}", SyntaxTree.PrettyPrint())),
                _ => throw new EnumNotImplementedException<NestingMode>(HierarchyType),
            };
            var newAst = ParsedCategoricalPlotExpression.WithoutLayout(nestingMode, this.SyntaxTree.Levels);
            // Keeps this expression's used preprocessor variables. The new tree's PrettyPrint
            // becomes the text of the plot expression.
            return new PlotExpressionParsed(newAst, newAst.PrettyPrint, UsedPreprocessorVariables);

        }

        public static HierarchyExpressionParsed Create(string expression)
        {
            return ExpressionParser.ParseHierarchyExpression(expression);
        }

        public override string ToString()
        {
            return SyntaxTree.ToString();
        }

		public HierarchyExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName)
		{
            // The default settings decide whether the table scope may span more than one table.
            var settings = Visitors.Parsed.TypeCheck.Settings.Default;
            var tableScope = TableScope.FromTypeCheckContext(typecheckContext, settings.AllowMultipleTablesInColumnExpression);
            return this.CreateTypecheckedExpression(typecheckContext, tableScope, mainTableName, false, settings);
        }


        internal string PrettyPrint(NameMapper mapper)
        {   
            var visitor = new MapNamesVisitor(mapper);
            SyntaxTree.Accept(visitor);
            // Returns the visitor's rebuilt result as text rather than as a new expression.
            return visitor.Result.ToString();
        }


        internal HierarchyExpressionParsed QualifyNames(string tableName)
        {
            var visitor = new QualifyNamesVisitor(tableName);
            this.SyntaxTree.Accept(visitor);
            // The cast relies on the visitor returning a hierarchy statement when the walk starts
            // at a hierarchy root.
            return new HierarchyExpressionParsed((ParsedHierarchyStatement)visitor.Result);
        }


        /// <summary>
        /// Replaces the $Unpivot[.,Values] marker with a suitable marker for the specified data table
        /// </summary>
        internal HierarchyExpressionParsed ReplaceUnpivotMarkers(string tableName)
        {
            var visitor = new UnpivotMarkerReplacer(tableName);
            this.SyntaxTree.Accept(visitor);
            return new HierarchyExpressionParsed((ParsedHierarchyStatement)visitor.Result);
        }


        internal HierarchyExpressionParsed RemoveLevels(Predicate<ColumnExpressionParsed> remove)
        {
            // Kept levels stay in their original order. Name, type and base hierarchy are copied
            // unchanged. For example, levels A, B, C with a predicate matching B give A, C, and a
            // predicate matching every level gives a hierarchy with no levels.
            var builder = new ImmutableListBuilder<ParsedSelectItem>(Array.Empty<ParsedSelectItem>());
            foreach (var level in LevelExpressions)
            {
                if (!remove(level))
                {
                    builder.Add(level.SyntaxTree);
                }
            }
            return new HierarchyExpressionParsed(new ParsedHierarchyStatement(SyntaxTree.Name, SyntaxTree.Type, builder.Build(), SyntaxTree.BaseHierarchy));
        }


        internal HierarchyExpressionParsed PruneHierarchy(int levelsToInclude)
        {
            // The syntax tree does the pruning; this method only wraps the result.
            return new HierarchyExpressionParsed(SyntaxTree.PruneHierarchy(levelsToInclude));
        }



        protected override ParsedExpression<ParsedHierarchyStatement, TypecheckedHierarchyStatement, HierarchyExpressionTypeChecked> Create(ParsedHierarchyStatement ast, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
		{
			// The generator and preprocessor variables are not used; the new instance regenerates
			// its text from the tree.
			return new HierarchyExpressionParsed(ast);
		}

        protected override HierarchyExpressionTypeChecked Create(TypecheckedHierarchyStatement typeCheckedAst, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
		{
			// Unlike the parsed overload, this one keeps the text generator and the used
			// preprocessor variables.
			return new HierarchyExpressionTypeChecked(typeCheckedAst, originalExpressionGenerator, usedPreprocessorVariables);
		}
	}
}
