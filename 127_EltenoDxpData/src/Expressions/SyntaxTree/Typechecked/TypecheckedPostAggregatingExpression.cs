/*
 * Wraps a checked expression together with a list of post-aggregation expressions applied after
 * it. The last post-aggregation expression, or the wrapped expression when the list is empty,
 * supplies the return type, properties and column origin. The aggregation flags come from the
 * wrapped expression alone and are both true when it is null. As<T> answers for this node only
 * when asked for its exact type and otherwise defers to the wrapped expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedPostAggregatingExpression : TypecheckedColumnExpression
	{
		private readonly TypecheckedColumnExpression expression;
		private readonly ImmutableList<TypecheckedColumnExpression> postAggregationExpressions;

		/// <summary>
		/// At least one of expression and a non-empty postAggregationExpressions must be present,
		/// since the return type and properties are read from whichever is chosen; a fresh
		/// CxxMetaDataId is created for every instance.
		/// </summary>
		public TypecheckedPostAggregatingExpression(ParsedPostAggregatingExpression parsed, TypecheckedColumnExpression expression,
			ImmutableList<TypecheckedColumnExpression> postAggregationExpressions, TypecheckedAlias alias)
			: base(parsed, alias, GetReturnType(expression, postAggregationExpressions),
				expression == null || expression.IsAggregating, expression == null || expression.IsAggregatingOrConstant, GetProperties(expression, postAggregationExpressions), new CxxMetaDataId(),
				ColumnOrigin.Combine((postAggregationExpressions.Count == 0) ? expression : postAggregationExpressions.Last()))
		{
			this.expression = expression;
			this.postAggregationExpressions = postAggregationExpressions;
		}

		public TypecheckedColumnExpression Expression
		{
			get { return expression; }
		}

		public new ParsedPostAggregatingExpression Parsed
		{
			get { return (ParsedPostAggregatingExpression)base.Parsed; }
		}

		public ImmutableList<TypecheckedColumnExpression> PostAggregationExpressions
		{
			get { return postAggregationExpressions; }
		}

		/// <summary>
		/// Asking for this exact type returns this node; any other type, including a base type, is
		/// looked up on the wrapped expression, and a null wrapped expression yields default(T).
		/// </summary>
		public override T As<T>()
		{
			if (typeof(T) == typeof(TypecheckedPostAggregatingExpression))
			{
				return this as T;
			}

			if (expression == null)
			{
				return default(T);
			}

			return expression.As<T>();
		}

		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			return typecheckedSqlAstVisitor.Visit(this);
		}

		public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
		{
			typecheckedSqlAstVisitor.Visit(this);
		}

		/// <summary>
		/// With post-aggregation expressions [a, b], b's return type is used; with an empty list,
		/// LastOrDefault gives null and the wrapped expression's return type is used instead.
		/// </summary>
		private static CalculationType GetReturnType(TypecheckedColumnExpression expression,
			IEnumerable<TypecheckedColumnExpression> postAggregationExpressions)
		{
			var postAggregationExpression = postAggregationExpressions.LastOrDefault() ?? expression;
			return postAggregationExpression.ReturnType;
		}

		private static ImmutableDataColumnProperties GetProperties(TypecheckedColumnExpression expression, IEnumerable<TypecheckedColumnExpression> postAggregationExpressions)
		{
			var postAggregationExpression = postAggregationExpressions.LastOrDefault() ?? expression;
			return postAggregationExpression.Properties;
		}
	}
}
