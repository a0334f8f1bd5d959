/*
 * Mutable counterpart of ParsedExpressionList used while parsing. Expressions and separator
 * layouts are appended to two separate builders, and Build turns both into an immutable list.
 * Callers must add separators in source order, because their count and order are never checked
 * against the expressions.
 */
using System.Collections;
using System.Collections.Generic;
using antlr.collections;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	internal class ParsedExpressionListBuilder<T> : IEnumerable<T>, IEnumerable
	{
		private readonly ImmutableListBuilder<T> expressions = new ImmutableListBuilder<T>(new T[0]);

		private readonly ImmutableListBuilder<ASTLayoutInformation> separators = new ImmutableListBuilder<ASTLayoutInformation>(new ASTLayoutInformation[0]);

		public int Count => expressions.Count;

		public T this[int index]
		{
			get
			{
				return expressions[index];
			}
			set
			{
				// Replaces the expression at index and leaves separators unaffected.
				expressions[index] = value;
			}
		}

		public ParsedExpressionListBuilder()
		{
		}

		public ParsedExpressionListBuilder(IEnumerable<T> items)
		{
			AddRange(items);
		}

		public void Add(T item)
		{
			expressions.Add(item);
		}

		public void AddRange(IEnumerable<T> items)
		{
			// Adds the items one by one through Add; no separators are recorded.
			items.ForEach(Add);
		}

		public void AddSeparator(AST astNode)
		{
			AddSeparator(ASTLayoutInformation.Create(astNode));
		}

		public void AddSeparator(ASTLayoutInformation token)
		{
			separators.Add(token);
		}

		public void AddSeparators(IEnumerable<ASTLayoutInformation> tokens)
		{
			separators.AddRange(tokens);
		}

		public ParsedExpressionList<T> Build()
		{
			return new ParsedExpressionList<T>(expressions.Build(), separators.Build());
		}

		public IEnumerator<T> GetEnumerator()
		{
			return expressions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
