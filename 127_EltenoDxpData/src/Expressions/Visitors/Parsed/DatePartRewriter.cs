/*
 * Rewrites DatePart calls in a parsed tree into calls of a per-level date function. When the level
 * argument is a string constant, the level is chosen now; otherwise the choice is left to an If
 * expression evaluated at run time. Calls that are not DatePart, or that have the wrong shape,
 * come back unchanged.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class DatePartRewriter : ParsedCreator
	{
		/// <summary>
		/// Returns a fresh rewriter rather than this instance; the class holds no fields.
		/// </summary>
		public override ParsedCreator GetNewCreator()
		{
			return new DatePartRewriter();
		}

		/// <summary>
		/// Rewrites DatePart( level, k ) calls to a call of the function for that level, e.g. Year( k )
		/// </summary>
		protected override ParsedSqlAst Replace( ParsedFunctionCall functionCall )
		{
			if ( !functionCall.FunctionName.Equals( "DatePart", StringComparison.OrdinalIgnoreCase ) )
				return functionCall;

			if ( functionCall.Arguments.Count != 2 || !functionCall.OverExpressions.IsEmpty )
				return functionCall; //We should throw here. But the typechecker does that instead.

			// A null in either position makes the whole result null and keeps the call's alias, so
			// DatePart(null, [D]) becomes a null constant.
			if ( functionCall.Arguments[0] is ParsedNullConstant || functionCall.Arguments[1] is ParsedNullConstant )
				return new ParsedNullConstant( functionCall.Alias, null );

			var lhsAsString = functionCall.Arguments[0] as ParsedConstant<string>;
			if (lhsAsString != null )
			{
				TimeHierarchyLevel level;
				// A level string that is not recognised also yields null rather than an error.
				if (!TimeHierarchyLevelParser.TryParse(lhsAsString.Value, out level))
					return new ParsedNullConstant( functionCall.Alias, null );

				return ParsedSelectItem.FunctionCall(DataTableCapabilites.TimeHierarchyLevelToMethodName(level), new ImmutableList<ParsedSelectItem>( new[] { functionCall.Arguments[1] } ), functionCall.Alias);
			}

			// For a non-constant level, builds If(cond1, call1, cond2, call2, ..., null), with one
			// condition/call pair per TimeHierarchyLevel in enum order and null as the final else
			// value. Only the outer If carries the alias.
			var listBuilder = new ImmutableListBuilder<ParsedSelectItem>();
			foreach (TimeHierarchyLevel level in Enum.GetValues( typeof( TimeHierarchyLevel ) ))
			{
				var ifInputList = new ImmutableListBuilder<ParsedSelectItem>();
				foreach (string levelName in TimeHierarchyLevelParser.LevelToNames[level])
				{
					ifInputList.Add(ParsedSelectItem.Constant( levelName, DataType.String ));
				}
				// Each condition tests whether the lowercased first value of the level argument is
				// among the names listed for that level.
				var inComparison = new ParsedInComparison(ParsedSelectItem.Lower(ParsedSelectItem.FirstAgg(functionCall.Arguments[0])), ifInputList.Build(), false, null, null, null);
				listBuilder.Add( inComparison );
				var functionCallTrue = ParsedSelectItem.FunctionCall(DataTableCapabilites.TimeHierarchyLevelToMethodName(level), new ImmutableList<ParsedSelectItem>( new[] { functionCall.Arguments[1] } ));
				listBuilder.Add( functionCallTrue );
			}
			listBuilder.Add( ParsedSelectItem.Null );
			return ParsedSelectItem.FunctionCall( "If", listBuilder.Build(), functionCall.Alias );
		}
	}
}
