/*
 * Turns search strings into an IColumnSearchExpression with the column search lexer, parser and
 * tree parser, and matches the result against dictionaries of property values. The cases cover
 * AND, OR, NOT, grouping, the ":", "::", "<" and ">" operators, wildcards, quoted text, numeric
 * comparison, missing properties and parser errors. PrintVisitor renders a parsed tree as text so
 * its shape can be compared.
 */
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Internal.Search.Parser;
using Elteno.Dxp.Internal.Search.SyntaxTree;
using Xunit;

namespace Elteno.Dxp.Internal.Tests
{
	public class ColumnSearchTests
	{
		/// <summary>
		/// Parses a search string as Elteno.Dxp.Data's ExpressionParser does: lexer, parser, tree parser.
		/// </summary>
		private static IColumnSearchExpression Parse(string search)
		{
			var lexer = new ColumnSearchLexer(new StringReader(search));
			var parser = new ColumnSearchParser(lexer);
			// The order is fixed: startExpr builds the AST, getAST reads it afterwards, and the
			// tree parser's startExpr turns it into the expression.
			parser.startExpr();
			return new ColumnSearchTreeParser().startExpr(parser.getAST());
		}

		private static bool TryGet(Dictionary<string, object> item, string name, out object value)
		{
			// Names are lower-cased before lookup because the item dictionaries use lower-case
			// keys.
			return item.TryGetValue(name.ToLowerInvariant(), out value);
		}

		private static bool Matches(string search, Dictionary<string, object> item)
		{
			// Each call parses afresh and matches through the TryGet delegate, so a property
			// absent from the item reaches the matcher as a failed lookup.
			return Parse(search).Match(item, TryGet);
		}

		[Fact]
		public void SearchStringSelectsMatchingItems()
		{
			var sales = new Dictionary<string, object> { { "name", "Sales Amount" }, { "size", 12 }, { "type", "Real" } };
			var region = new Dictionary<string, object> { { "name", "Region" }, { "size", 3 }, { "type", "String" } };

			Assert.True(Matches("sal", sales));
			Assert.False(Matches("sal", region));
			Assert.True(Matches("type:real AND size:>10", sales));
			Assert.False(Matches("type:real AND size:>10", region));
			Assert.True(Matches("reg OR amount", region));
			Assert.True(Matches("NOT sal", region));
			Assert.True(Matches("(type:string OR size:<5) AND NOT sal", region));
		}

		[Fact]
		public void ComparisonOperatorsAndWildcards()
		{
			var item = new Dictionary<string, object> { { "name", "Total Sales" }, { "size", 12 }, { "type", "Real" } };

			// ":" finds a word start, "::" the whole value, "*" stands for any text.
			Assert.True(Matches("type:re", item));
			Assert.False(Matches("type::re", item));
			Assert.True(Matches("type::real", item));
			Assert.True(Matches("*les", item));
			// "ales" fails because matching starts at a word, while "*les" allows any leading
			// text.
			Assert.False(Matches("ales", item));
			Assert.True(Matches("\"total sales\"", item));
			// Numbers compare as numbers; a missing property never matches.
			Assert.True(Matches("size:12", item));
			Assert.False(Matches("size:123", item));
			Assert.True(Matches("size:<12", item));
			Assert.False(Matches("size:>13", item));
			Assert.False(Matches("color:red", item));
		}

		[Fact]
		public void VisitorSeesTheParsedTree()
		{
			var tree = Parse("a OR type::x AND NOT b");

			// AND binds tighter than OR, so the string parses as OR(a, AND(...)), and "::" prints
			// as ExactMatch.
			Assert.Equal("OR(a, AND(type ExactMatch x, NOT(b)))", tree.Accept(new PrintVisitor()));
		}

		[Fact]
		public void InvalidSearchStringIsRejectedByTheParser()
		{
			// An unclosed bracket or a dangling operator makes parsing throw an ANTLRException
			// subtype.
			Assert.ThrowsAny<antlr.ANTLRException>(() => Parse("(a OR"));
			Assert.ThrowsAny<antlr.ANTLRException>(() => Parse("a AND"));
		}

		/// <summary>
		/// Renders each node kind as text. The expected tree in VisitorSeesTheParsedTree contains
		/// no IN, so its OR is not turned into an optimized OR there.
		/// </summary>
		private sealed class PrintVisitor : IColumnSearchVisitor<string>
		{
			public string Visit(ColumnSearchBinaryOperation binaryOperator)
			{
				// Upper-cases the operator name, so an Or operator prints as "OR", and renders
				// both operands recursively.
				return binaryOperator.Operator.ToString().ToUpperInvariant() + "(" + binaryOperator.First.Accept(this) + ", " + binaryOperator.Second.Accept(this) + ")";
			}

			public string Visit(ColumnSearchComparisonOperator comparisonOperator)
			{
				return comparisonOperator.Property + " " + comparisonOperator.Operator + " " + comparisonOperator.Value;
			}

			public string Visit(ColumnSearchName name)
			{
				return name.Name;
			}

			public string Visit(ColumnSearchNotExpression notExpression)
			{
				return "NOT(" + notExpression.Expression.Accept(this) + ")";
			}

			public string Visit(ColumnSearchOptimizedOrExpression optimizedOrExpression)
			{
				return "IN(" + string.Join(",", optimizedOrExpression.PropertyValues) + ")";
			}
		}
	}
}
