/*
 * Converts between relative-time expression text and RelativeTime values using a case-insensitive
 * table of function names and its reverse. Parse runs the column expression parser and accepts two
 * shapes. A single call such as today() is rebuilt as canonical text through Create. The form
 * now() - days(3) keeps the caller's text, with type DaysBeforeNow and amount 3. Anything else,
 * including invalid text or text with comments or preprocessor entities, becomes Custom with the
 * original text.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Provides common facility for parsing and formatting of "relative times", somewhat similar to the formats
	/// provided in <see cref="DateTimeVisualValue"/> and <see cref="DateTimeStringFormat"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class InDbRelativeTimeCapabilities : RelativeTimeCapabilities
	{
		/// <summary>
		/// Retrieves the mapping from function name to relative time type.
		/// </summary>
		private static IReadOnlyDictionary<string, RelativeTimeType> GetFunctionNameToTypeMapping()
		{
			// Keys match ignoring case, so NOW() parses to Now and is written back as now().
			// Values must stay distinct, because ToDictionary throws on a duplicate key when the
			// reverse map is built.
			return new Dictionary<string, RelativeTimeType>(System.StringComparer.OrdinalIgnoreCase)
			{
				{ "now", RelativeTimeType.Now },
				{ "yesterday", RelativeTimeType.Yesterday },
				{ "today", RelativeTimeType.Today },
				{ "this_month", RelativeTimeType.ThisMonth },
				{ "seconds", RelativeTimeType.SecondsBeforeNow },
				{ "minutes", RelativeTimeType.MinutesBeforeNow },
				{ "hours", RelativeTimeType.HoursBeforeNow },
				{ "days", RelativeTimeType.DaysBeforeNow },
			};
		}

		private static readonly IReadOnlyDictionary<string, RelativeTimeType> functionNameToType = GetFunctionNameToTypeMapping();

		/// <summary>
		/// Static initializers run in text order, so this must stay below functionNameToType;
		/// placed above it, ToDictionary would run on null.
		/// </summary>
		private static readonly IReadOnlyDictionary<RelativeTimeType, string> typeToFunctionName
			= functionNameToType.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

		/// <inheritdoc />
		public override RelativeTime Parse(string expression)
		{
			var parsedExpression = ColumnExpressionParsed.Create(expression, PreprocessorContext.Empty);
			if (!parsedExpression.IsValid || parsedExpression.IsPreprocessorEntitiesUsed || parsedExpression.Comments.Count > 0)
			{
				return new RelativeTime(expression, RelativeTimeType.Custom, null);
			}
			RelativeTimeType type;
			if (TryGetSimpleRelativeTimeType(parsedExpression.SyntaxTree, out type))
			{
				// Rebuilding through Create normalises the text, so TODAY() comes back as today().
				return Create(type, null);
			}
			int amountBeforeNow;
			if (TryGetOffsetFromNow(parsedExpression.SyntaxTree, out amountBeforeNow, out type))
			{
				// Unlike the simple case, the caller's text is kept here, including its spacing
				// and case.
				return new RelativeTime(expression, type, amountBeforeNow);
			}
			return new RelativeTime(expression, RelativeTimeType.Custom, null);
		}

		/// <inheritdoc />
		public override RelativeTime Create(RelativeTimeType type, int? amountBeforeNow)
		{
			Robustness.Validate(type != RelativeTimeType.Custom, "Cannot format 'Custom'.");
			string functionName = GetFunctionName(type);
			// For example, DaysBeforeNow with amount 7 gives "now() - days(7)", while Today with
			// any amount gives "today()" and drops the amount.
			if (type.RequiresAmountBeforeNow)
			{
				Robustness.Validate(amountBeforeNow.HasValue, "An amount before 'now' is required for '{0}'.".Printf(type));
				string nowFunctionName = GetFunctionName(RelativeTimeType.Now);
				return new RelativeTime("{0}() - {1}({2})".Printf(nowFunctionName, functionName, amountBeforeNow), type, amountBeforeNow);
			}
			return new RelativeTime("{0}()".Printf(functionName), type, null);
		}

		private static string GetFunctionName(RelativeTimeType type)
		{
			string result;
			Robustness.Validate(typeToFunctionName.TryGetValue(type, out result), "Missing relative time type: '{0}'.".Printf(type.RelativeTimeTypeId));
			return result;
		}
		private static bool TryGetOffsetFromNow(ParsedSelectItem node, out int amount, out RelativeTimeType type)
		{
			amount = 0;
			type = null;
			var operatorNode = node as ParsedBinaryOperator;
			// Only a binary minus with a bare now() call on its left qualifies, so now() + days(1)
			// and days(1) - now() are both rejected.
			if (operatorNode != null && operatorNode.OperatorSymbol == "-" && IsNowFunctionCall(operatorNode.LeftHandSide))
			{
				var callNode = operatorNode.RightHandSide as ParsedFunctionCall;
				if (callNode != null && callNode.Arguments.Count == 1)
				{
					var intNode = callNode.Arguments[0] as ParsedConstant<int>;
					// Only an int literal counts, and values above MaxAmountBeforeNow are refused,
					// which makes Parse fall back to Custom.
					if (intNode != null && intNode.Value <= MaxAmountBeforeNow)
					{
						amount = intNode.Value;
						if (functionNameToType.TryGetValue(callNode.FunctionName, out type))
						{
							// A known name whose type needs no amount, as in now() - today(2),
							// still fails.
							return type.RequiresAmountBeforeNow;
						}
					}
				}
			}
			return false;
		}

		private static bool IsNowFunctionCall(ParsedSelectItem node)
		{
			RelativeTimeType type;
			return TryGetSimpleRelativeTimeType(node, out type) && type == RelativeTimeType.Now;
		}

		private static bool TryGetSimpleRelativeTimeType(ParsedSelectItem node, out RelativeTimeType type)
		{
			var functionNode = node as ParsedFunctionCall;
			// Matches on the function name alone and refuses names whose type needs an amount,
			// such as days, so those names only count inside the offset form.
			if (functionNode != null && functionNameToType.TryGetValue(functionNode.FunctionName, out type))
			{
				return !type.RequiresAmountBeforeNow;
			}
			type = null;
			return false;
		}
	}
}
