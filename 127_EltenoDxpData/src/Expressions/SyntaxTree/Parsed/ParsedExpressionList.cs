/*
 * Immutable list of parsed expressions paired with the layouts of the separators between them, so
 * printers can restore source line breaks around each separator. The two lists are held
 * independently and are not checked against each other. Consumers pair separators with gaps by
 * position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable]
	[NotPersisted]
	internal class ParsedExpressionList<T> : IEnumerable<T>, IEnumerable
	{
		/// <summary>
		/// Shared instance with no expressions and no separators.
		/// </summary>
		public static readonly ParsedExpressionList<T> Empty = new ParsedExpressionList<T>(ImmutableList<T>.Empty, ImmutableList<ASTLayoutInformation>.Empty);

		private readonly ImmutableList<T> expressions;

		private readonly ImmutableList<ASTLayoutInformation> separators;

		public int Count => expressions.Count;

		public T this[int index] => expressions[index];

		public ImmutableList<T> Expressions => expressions;

		public ImmutableList<ASTLayoutInformation> Separators => separators;

		public ParsedExpressionList(ImmutableList<T> expressions, ImmutableList<ASTLayoutInformation> separators)
		{
			this.expressions = expressions;
			this.separators = separators;
		}

		/// <summary>
		/// A single expression has no gaps, so the list gets no separators.
		/// </summary>
		public static ParsedExpressionList<T> Unit(T expression)
		{
			return new ParsedExpressionList<T>(new ImmutableList<T>(new T[] { expression }), ImmutableList<ASTLayoutInformation>.Empty);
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
