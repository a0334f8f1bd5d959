/*
 * Holds static lookup tables for the type checker, each built once when the class is initialized,
 * plus an immutable Settings object whose four flags are fixed at construction and only read
 * afterwards.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	internal sealed partial class TypeCheck : IParsedSqlAstVisitor
	{
		/// <summary>
		/// Each action receives both the running TypeCheck instance and the call, so a check here
		/// can use the checker's own state.
		/// </summary>
		private static readonly Dictionary<string, Action<TypeCheck, ParsedFunctionCall>> specialTypeCheckers = CreateSpecialTypeCheckers();

		/// <summary>
		/// Unlike specialTypeCheckers, these actions receive only the call and not the checker
		/// instance.
		/// </summary>
		private static readonly Dictionary<string, Action<ParsedFunctionCall>> additionalMethodTypeChecking = CreateAdditionalMethodTypeChecking();
		
		private static readonly IList<DataType> orderedCasts = GetOrderedCasts();

		public sealed class Settings
		{
			/// <summary>
			/// Default turns on only type checking over expressions; multiple tables in a column
			/// expression are disallowed, and the last flag is passed explicitly as false.
			/// </summary>
			public static Settings Default = new Settings(true, false, false, false);

			readonly bool typeCheckOverExpressions;
			readonly bool allowMultipleTablesInColumnExpression;
			readonly bool allArgumentsInColumnExpressionsReferencingMultipleTablesMustBeAggregating;
			readonly bool doNotOutputMainTableNameInUserMessages;

			/// <summary>
			/// The last flag is optional and defaults to false, so a three-argument call leaves
			/// main table names in user messages.
			/// </summary>
			public Settings(bool typeCheckOverExpressions, bool allowMultipleTablesInColumnExpression, bool allArgumentsInExpressionsReferencingMultipleTablesMustBeAggregating, bool doNotOutputMainTableNameInUserMessages = false)
			{
				this.typeCheckOverExpressions = typeCheckOverExpressions;
				this.allowMultipleTablesInColumnExpression = allowMultipleTablesInColumnExpression;
				this.allArgumentsInColumnExpressionsReferencingMultipleTablesMustBeAggregating = allArgumentsInExpressionsReferencingMultipleTablesMustBeAggregating;
				this.doNotOutputMainTableNameInUserMessages = doNotOutputMainTableNameInUserMessages;
			}

			public bool TypeCheckOverExpressions
			{
				get { return this.typeCheckOverExpressions; }
			}

			public bool AllowMultipleTablesInColumnExpression
			{
				get { return this.allowMultipleTablesInColumnExpression; }
			}

			public bool AllArgumentsInColumnExpressionReferencingMultipleTablesMustBeAggregating
			{
				get { return this.allArgumentsInColumnExpressionsReferencingMultipleTablesMustBeAggregating; }
			}

			public bool DoNotOutputMainTableNameInUserMessages
			{
				get { return this.doNotOutputMainTableNameInUserMessages; }
			}
		}
	}
}
