/*
 * Holds an immutable sequence of parsed column expressions together with the layout separators
 * that sit between them. A list comes either from parsing expression text in a document node's
 * preprocessor context, or from a plain list that gets default comma separators. Pretty printing
 * walks expressions and separators in step, writing each expression and then the next separator,
 * optionally renaming names through a visitor. Name qualification builds a new list and leaves
 * this one unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Expressions
{
	internal class ColumnExpressionList : IEnumerable<ColumnExpressionParsed>
	{
		private readonly ImmutableList<ColumnExpressionParsed> expressions;
		/// <summary>
		/// Separator i is written after expression i; any expression past the last separator is
		/// written with nothing after it.
		/// </summary>
		private readonly ImmutableList<ASTLayoutInformation> separators;

        internal ColumnExpressionList(IEnumerable<ColumnExpressionParsed> expressions, IEnumerable<ASTLayoutInformation> separators)
        {
            this.expressions = new ImmutableList<ColumnExpressionParsed>(expressions);
            this.separators = new ImmutableList<ASTLayoutInformation>(separators);
        }

		public int Count { get { return this.expressions.Count; } }

		public bool IsPreprocessorEntitiesUsed { get { return this.expressions.Any(e => e.IsPreprocessorEntitiesUsed); } }

		public ColumnExpressionParsed this[int index]
		{
			get
			{
				return this.expressions[index];
			}
		}

		public static readonly ColumnExpressionList Empty = new ColumnExpressionList(
			Array.Empty<ColumnExpressionParsed>(),
			Array.Empty<ASTLayoutInformation>());

		public static ColumnExpressionList FromList(IList<ColumnExpressionParsed> expressions)
		{
			// An empty input returns the shared Empty instance rather than a new list.
			if(expressions.Count == 0)
			{
				return Empty;
			}
			// One default separator per gap, so three expressions get two ", " separators and
			// print as "a, b, c" with no trailing comma.
			return new ColumnExpressionList(expressions, Enumerable.Repeat(
				new ASTLayoutInformation(0,0,", "),
				expressions.Count - 1));
		}

		public static ColumnExpressionList Create(string expression, DocumentNode nodeContext)
		{
            return ExpressionParser.ParseColumnExpressions(expression, PreprocessorContext.From(nodeContext));
		}

        public static ColumnExpressionList CreateWithEmptyAsNoExpressions(string expression, DocumentNode nodeContext)
        {
            // Null or empty text yields Empty without calling the parser.
            if (string.IsNullOrEmpty(expression))
            {
                return Empty;
            }
            return Create(expression, nodeContext);
        }

        public void PrettyPrint(StringBuilder parts, PrettyPrintContext context = null, NameMapper nameMapper = null)
        {
            // Without a name mapper the visitor is null, which makes the overload below print
            // expressions as parsed.
            var mapNamesVisitor = nameMapper != null ? new MapNamesVisitor(nameMapper) : null;
            PrettyPrint(parts, context, mapNamesVisitor);
        }

		public void PrettyPrint(StringBuilder parts, PrettyPrintContext context, ParsedCreator mapNamesVisitor)
		{
            context = context ?? PrettyPrintContext.Default;

			// The separator enumerator advances once per expression, so the final expression gets
			// a separator only if separators outnumber the gaps.
			using (var separatorIterator = separators.GetEnumerator())
			{
				foreach (var expression in expressions)
				{
		            if (mapNamesVisitor != null)
		            {
		                expression.PrettyPrint(mapNamesVisitor, context, parts);
		            }
		            else
		            {
						expression.PrettyPrint(context, parts);
		            }

                    if (separatorIterator.MoveNext()) {
						// Newlines recorded in the separator's layout are emitted before its text.
						context.AddNewLines(separatorIterator.Current, parts);
						parts.Append(separatorIterator.Current.Text);
					}
				}
			}
		}

        public string PrettyPrint(PrettyPrintContext context = null, NameMapper nameMapper = null)
        {
            var parts = new StringBuilder();

            PrettyPrint(parts, context, nameMapper);

            return parts.ToString();
        }

		public ColumnExpressionList QualifyNames(string tableName)
		{
			// Select yields one qualified expression per input, so the existing separators still
			// line up and are reused as they are.
			return new ColumnExpressionList(expressions.Select(e => e.QualifyNames(tableName)), separators);
		}

		public IEnumerator<ColumnExpressionParsed> GetEnumerator()
		{
			return expressions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
