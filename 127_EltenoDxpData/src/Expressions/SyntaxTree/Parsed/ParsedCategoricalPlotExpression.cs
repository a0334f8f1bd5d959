/*
 * Represents a bracketed categorical plot expression, written as levels inside "<" and ">" and
 * joined by NEST or CROSS. The parser-facing constructor combines a per-level optional nesting
 * mode into one mode for the whole node, and pads the separator list so that each level has one
 * separator before it. The second constructor checks that alignment, and printing relies on it to
 * place line breaks and keywords between levels. The static helpers create empty or layout-free
 * instances that have no separators.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Text;


namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, DoNotUseOutsideAssembly, NotPersisted]
	internal sealed class ParsedCategoricalPlotExpression : ParsedPlotExpression
	{
		private readonly ParsedExpressionList<ParsedSelectItem> hierarchyStatement;
		private readonly PlotExpressionNestingMode nestingMode;
		private readonly ASTLayoutInformation ltLayout;
		private readonly ASTLayoutInformation gtLayout;

		/// <summary>
		/// The parser gives one separator fewer than there are levels; the loop below then checks
		/// that all levels agree on a single nesting mode.
		/// </summary>
		public ParsedCategoricalPlotExpression(antlr.collections.AST ltToken, ParsedExpressionList<(NestingMode? nestingMode, ParsedSelectItem expression)> hierarchyStatement, antlr.collections.AST gtToken)
		{
			ltLayout = ASTLayoutInformation.Create(ltToken);
			gtLayout = ASTLayoutInformation.Create(gtToken);

			ParsedExpressionListBuilder<ParsedSelectItem> levelsBuilder = new ParsedExpressionListBuilder<ParsedSelectItem>();
			// Adding an empty leading separator lines the separators up with the levels. For
			// example, 3 levels and 2 separators become 3 and 3, which the printer needs because
			// it skips the first separator.
			if (hierarchyStatement.Count > 0 && (hierarchyStatement.Separators.Count + 1) == hierarchyStatement.Count)
			{
				levelsBuilder.AddSeparator(new ASTLayoutInformation(line: 1, column: 1, text: string.Empty));
			}
			levelsBuilder.AddSeparators(hierarchyStatement.Separators);
			NestingMode? expressionNestingMode = null;
			// The first non-null mode is adopted, and later levels without a mode are accepted.
			// For example, Cross, none, Nest throws on the third level, because Nest differs from
			// the adopted Cross.
			foreach((NestingMode? nestingMode, ParsedSelectItem expression) in hierarchyStatement)
			{
				if (expressionNestingMode is null)
					expressionNestingMode = nestingMode;
				else if (nestingMode.HasValue)
				{
					if(expressionNestingMode != nestingMode)
					{
						throw new ExpressionParseException("The nestingmode must be identical between all levels");
					}
				}
				levelsBuilder.Add(expression);
			}
			this.hierarchyStatement = levelsBuilder.Build();

			
			// If no level states a mode, Nested is used. Only Nested and Cross map to plot modes;
			// Dot and Derived are parse errors.
			switch (expressionNestingMode ?? Elteno.Dxp.Data.NestingMode.Nested)
			{
				case Elteno.Dxp.Data.NestingMode.Nested:
					this.nestingMode = PlotExpressionNestingMode.Nest;
					break;
				case Elteno.Dxp.Data.NestingMode.Cross:
					this.nestingMode = PlotExpressionNestingMode.Cross;
					break;
				case Elteno.Dxp.Data.NestingMode.Dot:
					throw new ExpressionParseException("Dot is not an expected nestingmode in plot expressions");
				case Elteno.Dxp.Data.NestingMode.Derived:
					throw new ExpressionParseException("Derived is not an expected nestingmode in plot expressions");
				default:
					throw new EnumNotImplementedException<NestingMode>(expressionNestingMode ?? Elteno.Dxp.Data.NestingMode.Nested);
			}
		}

		public ParsedCategoricalPlotExpression(ASTLayoutInformation ltLayout, PlotExpressionNestingMode nestingMode, ParsedExpressionList<ParsedSelectItem> levels, ASTLayoutInformation gtLayout)
		{
			// Either no separators at all, or exactly one per level, with the first standing
			// before the first level.
			Robustness.Validate(levels.Separators.Count == 0 || levels.Separators.Count == levels.Count, "The number of separators must match the number of levels");
			this.ltLayout = ltLayout;
			this.nestingMode = nestingMode;
			this.hierarchyStatement = levels;
			this.gtLayout = gtLayout;
		}

		/// <inheritdoc />
		public override int Height
		{
			// The node sits one level above its deepest level expression.
			get { return 1 + ParsedSqlAst.MaxHeight(hierarchyStatement); }
		}

		public ParsedExpressionList<ParsedSelectItem> HierarchyStatement
		{
			get { return hierarchyStatement; }
		}

		public PlotExpressionNestingMode NestingMode
		{
			get { return nestingMode; }
		}

		public ASTLayoutInformation LeftBracketLayout
		{
			get { return ltLayout; }
		}

		public ASTLayoutInformation RightBracketLayout
		{
			get { return gtLayout; }
		}

		/// <summary>
		/// Sometimes produced when user has left a category unfinished - eg: 'nest&lt;'
		/// </summary>
		public static ParsedCategoricalPlotExpression Empty(antlr.collections.AST neToken)
		{
			var token = ASTLayoutInformation.Create(neToken)?.WithText("<");
			var token2 = new ASTLayoutInformation(token.Line, token.Column + 1, ">");
			return Empty(token, token2);
		}

		public static ParsedCategoricalPlotExpression Empty(antlr.collections.AST ltToken, antlr.collections.AST gtToken)
		{
			return Empty(ASTLayoutInformation.Create(ltToken), ASTLayoutInformation.Create(gtToken));
		}

		public static ParsedCategoricalPlotExpression Empty(ASTLayoutInformation ltLayout, ASTLayoutInformation gtLayout)
		{
			return new ParsedCategoricalPlotExpression(ltLayout, PlotExpressionNestingMode.Nest, ParsedExpressionList<ParsedSelectItem>.Empty, gtLayout);
		}

		/// <summary>
		/// With no separators and null bracket layouts, printing falls back to single spaces
		/// between levels.
		/// </summary>
		public static ParsedCategoricalPlotExpression WithoutLayout(PlotExpressionNestingMode nestingMode, ImmutableList<ParsedSelectItem> levels)
		{
			return new ParsedCategoricalPlotExpression(null, nestingMode, new ParsedExpressionList<ParsedSelectItem>(levels, ImmutableList<ASTLayoutInformation>.Empty), null);
		}

		public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			bool first = true;

			context.AddNewLines(ltLayout, resultStringBuilder);
			resultStringBuilder.Append('<');

			// A single level with the Cross mode skips the first-level branch, so the keyword is
			// still printed, giving "<CROSS a>". A single Nest level prints as "<a>".
			if (hierarchyStatement.Count == 1 && nestingMode != PlotExpressionNestingMode.Nest)
				first = false;

			using (IEnumerator<ASTLayoutInformation> seps = hierarchyStatement.Separators.GetEnumerator())
			{
				foreach (ParsedSelectItem level in hierarchyStatement)
				{
					// Advancing past the first separator keeps each later separator aligned with
					// the level that follows it.
					if (first)
					{
						first = false;
						seps.MoveNext();
					}
					else
					{
						// When no separator remains, or it adds no line breaks, a space is used
						// instead, but only between several levels. For example, two levels
						// without layout print "<a NEST b>".
						if (!seps.MoveNext() || !context.AddNewLines(seps.Current, resultStringBuilder))
						{
							if (hierarchyStatement.Count > 1)
							{
								resultStringBuilder.Append(' ');
							}
						}
						// A mode other than Cross or Nest cannot be printed and throws.
						switch (nestingMode)
						{
							case PlotExpressionNestingMode.Cross:
								resultStringBuilder.Append("CROSS");
								resultStringBuilder.Append(' ');
								break;
							case PlotExpressionNestingMode.Nest:
								resultStringBuilder.Append("NEST");
								resultStringBuilder.Append(' ');
								break;
							default:
								throw new EnumNotImplementedException<PlotExpressionNestingMode>(nestingMode);
						}
					}
					level.PrettyPrint(context, resultStringBuilder);
				}
			}

			context.AddNewLines(gtLayout, resultStringBuilder);
			resultStringBuilder.Append('>');
		}

		//// ParsedSqlAst implementation ////
		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}

		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
