using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed 
{
	/// <summary>
	/// This visitor makes minor corrections to expressions that do not look quite as they would if they would be pretty printed. This normally means, removing the need for parenthesis in the resulting pretty printout.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PrettyPrintRewriteVisitor : ParsedCreator
	{
		/// <summary>
		/// Gets a new ParsedCreator.
		/// </summary>
		/// <returns></returns>
		public override ParsedCreator GetNewCreator() {
			return new PrettyPrintRewriteVisitor();
		}

		/// <summary>
		/// Replaces the old item, if needed.
		/// </summary>
		/// <param name="old"></param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedBinaryOperator old) {
			// Rewrites "a + -5" as "a - 5" and "a - -5" as "a + 5". The right side then needs no
			// parentheses when printed, and the value is unchanged.
			if (IsPlusOrMinus(old)) {
				ParsedSelectItem rhs = NegateConstant(old.RightHandSide);
				if (rhs != null) {
					// The alias is kept. The last argument is passed as null, so any other state
					// on the old node is not copied over.
					return new ParsedBinaryOperator(GetNewOperator(old.OperatorSymbol), old.LeftHandSide, rhs, old.Alias, null);
				}
			}
			// A right side that is not a negative numeric constant leaves the node as it is, and
			// this includes non-negative constants.
			return old;
		}

		/// <summary>
		/// If symbol is a plus, returns minus and vice versa.
		/// </summary>
		/// <param name="oldOperator"></param>
		/// <returns>New operator.</returns>
		private static string GetNewOperator(string oldOperator) {
			if (oldOperator == "+") {
				return "-";
			} else if (oldOperator == "-") {
				return "+";
			} else {
				// This is reached only if a caller passes a symbol other than "+" or "-". Replace
				// checks IsPlusOrMinus first.
				throw new System.InvalidOperationException("Invalid operator.");
			}
		}

		/// <summary>
		/// Make the constant negative, if positive and vice versa.
		/// </summary>
		/// <param name="argument">A constant</param>
		/// <returns>A new constant if modification was necessary, otherwise null.</returns>
		private static ParsedSelectItem NegateConstant(ParsedSelectItem argument) {
			// Only int, double, decimal and float constants are handled. Every other constant type
			// falls through to null, so nothing is rewritten.
			ParsedConstant<int> intConstant = argument as ParsedConstant<int>;
			if (intConstant != null) {
				if (intConstant.Value < 0) {
					// Negating int.MinValue overflows in unchecked context and gives int.MinValue
					// again.
					return ParsedSelectItem.Constant(-intConstant.Value, intConstant.DataType, argument.Alias);
				} else {
					return null;
				}
			} else {
				ParsedConstant<double> doubleConstant = argument as ParsedConstant<double>;
				if (doubleConstant != null) {
					if (doubleConstant.Value < 0) {
						return ParsedSelectItem.Constant(-doubleConstant.Value, doubleConstant.DataType, argument.Alias);
					} else {
						return null;
					}
				} else {
					ParsedConstant<decimal> decimalConstant = argument as ParsedConstant<decimal>;
					if (decimalConstant != null) {
						if (decimalConstant.Value < 0M) {
							return ParsedSelectItem.Constant(-decimalConstant.Value, decimalConstant.DataType, argument.Alias);
						} else {
							return null;
						}
					} else {
						ParsedConstant<float> floatConstant = argument as ParsedConstant<float>;
						if (floatConstant != null) {
							if (floatConstant.Value < 0) {
								return ParsedSelectItem.Constant(-floatConstant.Value, floatConstant.DataType, argument.Alias);
							} else {
								return null;
							}
						}
					}
				}
			}
			// Returning null means "no rewrite", not a failure.
			return null;
		}

		private static bool IsPlusOrMinus(ParsedBinaryOperator bo) {
			return bo.OperatorSymbol == "+" || bo.OperatorSymbol == "-";
		}
	}
}
