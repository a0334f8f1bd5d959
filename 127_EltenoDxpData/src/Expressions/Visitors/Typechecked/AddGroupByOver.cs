using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Exceptions;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
	/// <summary>
	/// Adds the given columns as OVER expressions to the aggregations.
	/// </summary>
	[Internal.DoNotUseOutsideAssembly]
	internal class AddGroupByOver : TypecheckedCreator
	{
		/// <summary>
		/// Columns to add as OVER expressions to each aggregation; the same list is used for every
		/// aggregation that is rewritten.
		/// </summary>
		readonly ImmutableList<TypecheckedColumnExpression> columns;

		/// <summary>
		/// Constructs a new instance of the AddGroupByOver class.
		/// </summary>
		public AddGroupByOver(IEnumerable<TypecheckedColumnObject> columns, UsedPreprocessorVariables usedPreprocessorVariables)
			: this(new ImmutableList<TypecheckedColumnExpression>(columns), CreatePreprocessorPropertiesColumnOrigin(usedPreprocessorVariables))
		{
		}

		AddGroupByOver(ImmutableList<TypecheckedColumnExpression> columns, ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
			: base(preprocessorOrigin)
		{
			this.columns = columns;
		}

		/// <summary>
		/// Gets a new AddGroupByOver creator object,
		/// based on this one but with a different CxxMetaDataId.
		/// </summary>
		/// <returns>The new creator.</returns>
		public override TypecheckedCreator GetNewCreator()
		{
			return new AddGroupByOver(columns, PreprocessorOrigin);
		}

		/// <summary>
		/// Processes over expressions and indicates whether <see cref="TypecheckedSqlAstVisitor{T}.Visit(TypecheckedFunctionCall)"/> should process the child items of the over expressions.
		/// </summary>
		protected override bool ProcessOverExpressions(TypecheckedFunctionCall fc)
		{
			// Returning false stops the visitor from descending into existing OVER lists; such
			// lists cause an exception in Replace anyway.
			return false;
		}

		/// <summary>
		/// Replaces all function calls.
		/// </summary>
		/// <param name="old"></param>
		protected override TypecheckedSqlAst Replace(TypecheckedFunctionCall old)
		{
			// Only aggregation methods get the group-by columns; every other call is handled by
			// the base replacement.
			if (!old.ImplementationMethod.IsIAggregationMethod)
			{
				return base.Replace(old);
			}
			else
			{
				// An existing OVER clause would clash with the added columns, so it is rejected
				// instead of being merged.
				if (old.OverExpressions.Count > 0)
				{
					throw new ExpressionException("OVER expressions are not supported for Color calculations.");
				}

				ImmutableListBuilder<ParsedSelectItem> overParsed = new ImmutableListBuilder<ParsedSelectItem>();
				foreach (TypecheckedColumnExpression columnExp in columns)
				{
					overParsed.Add(columnExp.Parsed);
				}

				// Copies the parsed call with only the OVER list replaced, so the layout, alias
				// and other options stay the same.
				ParsedFunctionCall parsed = new ParsedFunctionCall(old.Parsed.Namespace,
					old.Parsed.FunctionName,
					old.Parsed.LeftParenLayout,
					old.Parsed.DistinctLayout,
					old.Parsed.Arguments,
					old.Parsed.RightParenLayout,
					overParsed.Build(),
					old.Parsed.OverLayout,
					old.Parsed.Alias,
					old.Parsed.LayoutInformation,
					old.Parsed.Cache,
					old.Parsed.DisableOverOptimizations);

				// The type-checked OVER list is the same columns whose parsed forms were used
				// above, so both trees agree.
				return new TypecheckedFunctionCall(parsed,
					old.Arguments,
					columns,
					old.Alias,
					old.ImplementationMethod,
					old.ReturnType,
					old.IsAggregating,
					old.IsAggregatingOrConstant,
					old.Properties,
					old.MetaDataId,
					PreprocessorOrigin);
			}
		}
	}
}
