/*
 * Infers the data type of an operator or function call in a query expression tree and stores it on
 * this node and, where needed, on its operands. TrySolve dispatches on Name. IN lists, IN
 * subqueries, COALESCE, BETWEEN and the IS / IS NULL tests each have their own handler, and any
 * other name is resolved against the signatures that the arbiter returns for it. Each path solves
 * untyped operands first, passing down a hint type when one is known, and then fixes this node's
 * type. For the predicates that type is the arbiter's default boolean, converted to the caller's
 * suggested type when one is given. Solved types are written back into ResultType and
 * ExplicitCastDataType, so operands that already carry a ResultType are mostly left as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	[DoNotUseOutsideAssembly]
	internal class OperatorNode : TypeExpressionNode
	{
		/// <summary>
		/// These are the names TrySolve switches on. CASE has no branch there, so a node with that
		/// name goes through the default signature lookup like any other name.
		/// </summary>
		internal const string CaseOperatorType = "CASE";
		internal const string RowValueOperatorType = "(,,,)";
		internal const string InOperatorType = "IN";
		internal const string InQueryOperatorType = "###INQUERY";
		internal const string CoalesceType = "###COALESCE";
		internal const string BetweenType = "BETWEEN";
		internal const string LikeType = "LIKE";
		internal const string IsNotNullType = "IS NOT NULL";
		internal const string IsNullType = "IS NULL";
		internal const string IsType = "IS";
		internal const string IsNotType = "IS NOT";
		internal const string NotType = "NOT";
		internal const string UnaryMinusType = "-";

		public OperatorNode(string operatorName, TypeExpressionNode operandNode) : this(operatorName, new List<TypeExpressionNode> {operandNode})
		{
		}

		public OperatorNode(string operatorName, TypeExpressionNode leftNode, TypeExpressionNode rightNode) : this(operatorName, new List<TypeExpressionNode> {leftNode, rightNode})
		{
		}

		/// <summary>
		/// The operand list is kept as given, in order. The handlers index it by position, so
		/// BETWEEN expects three operands, and IS, IS NOT and IN-subquery expect two.
		/// </summary>
		public OperatorNode(string operatorName, IList<TypeExpressionNode> operands)
		{
			Name = operatorName;
			Operands = operands;
		}

		public string Name { get; private set; }
		public IList<TypeExpressionNode> Operands { get; private set; }

		/// <summary>
		/// Returns false when no type can be found. On most failure paths this node's ResultType
		/// and ExplicitCastDataType are reset to null. On success both out values are also written
		/// into this node's own properties.
		/// </summary>
		internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			string operatorName = Name;
			switch (operatorName)
			{
				case RowValueOperatorType:
					throw new NotImplementedException();
				case InOperatorType:
					return HandleInValues(suggestedType, typeArbiter, out resultType, out explicitCastDataType);
				case InQueryOperatorType:
					return HandleInQuery(Operands[0], Operands[1], suggestedType, typeArbiter, out resultType, out explicitCastDataType);
				case CoalesceType:
					return HandleCoalesce(suggestedType, typeArbiter, out resultType, out explicitCastDataType);
				case BetweenType:
					return HandleBetween(Operands[0], Operands[1], Operands[2], suggestedType, typeArbiter, out resultType, out explicitCastDataType);
				case LikeType:
					throw new NotImplementedException();
				case IsNotNullType:
				case IsNullType:
					return HandleNullTests(Operands[0], suggestedType, typeArbiter, out resultType, out explicitCastDataType);
				case IsType:
				case IsNotType:
					return HandleIsTests(Operands[0], Operands[1], suggestedType, typeArbiter, out resultType, out explicitCastDataType);
				default:
					// Generic operators and functions. First, every operand without a type is
					// solved with no hint. An operand that still cannot be typed contributes a
					// null entry to argumentTypes and stays untyped, so it can be solved later
					// against a chosen parameter type.
					List<ExternalTypeInfo> argumentTypes = new List<ExternalTypeInfo>(Operands.Count);
					foreach (TypeExpressionNode operand in Operands)
					{
						if (operand.ResultType == null)
						{
							ExternalTypeInfo operandSolvedResultType;
							string operandExplicitCastDataType;
							if (operand.TrySolve(null, typeArbiter, out operandSolvedResultType, out operandExplicitCastDataType))
							{
								operand.ResultType = operandSolvedResultType;
								operand.ExplicitCastDataType = operandExplicitCastDataType;
							}
						}

						argumentTypes.Add(operand.ResultType);
					}

					IList<FunctionType> functionTypes;
					// Without any registered signature for the name, the node cannot be typed.
					if (!typeArbiter.TryGetFunction(Name, out functionTypes))
					{
						resultType = ResultType = null;
						explicitCastDataType = ExplicitCastDataType = null;
						return false;
					}

					// First pass: a signature whose argument types are identical to the collected
					// ones wins outright, and its return type is used without touching the
					// operands.
					FunctionType signature = new FunctionType(argumentTypes, suggestedType);
					foreach (FunctionType functionType in functionTypes)
					{
						if (functionType.HasSameArgumentTypesAs(signature))
						{
							resultType = ResultType = functionType.ReturnType;
							explicitCastDataType = ExplicitCastDataType = null;
							return true;
						}
					}

					// Second pass: each signature of the right arity is scored by its argument
					// positions. A position scores as an exact match, as a subtype coercion, or as
					// an implicit conversion (TryConvert succeeds with no cast data type). A
					// conversion that needs an explicit cast scores nothing but keeps the
					// candidate feasible. A failed conversion rules the candidate out.
					FunctionType bestMatch = null;

					int numberOfExactMatches = 0;
					int numberOfCoercions = 0;
					int numberOfImplicitCasts = 0;
					foreach (FunctionType functionType in functionTypes)
					{
						IEnumerator<ExternalTypeInfo> argumentTypesEnumerator = argumentTypes.GetEnumerator();
						IEnumerator<ExternalTypeInfo> parameterTypesEnumerator = functionType.ParameterTypes.GetEnumerator();

						int exactMatches = 0;
						int candidateNumberOfCoercions = 0;
						int candidateNumberOfImplicitCasts = 0;

						bool foundMatch = functionType.ParameterTypes.Count() == argumentTypes.Count;
						// A signature whose parameter count differs from the argument count is not
						// a match.
						while (foundMatch && argumentTypesEnumerator.MoveNext() && parameterTypesEnumerator.MoveNext())
						{
							// An untyped argument scores nothing; it is solved later against the
							// chosen parameter type.
							if (argumentTypesEnumerator.Current == null)
								continue;
							if (argumentTypesEnumerator.Current.StructuralCompareTo(parameterTypesEnumerator.Current) == 0)
							{
								++exactMatches;
							}
							else if (typeArbiter.IsSubtype(argumentTypesEnumerator.Current, parameterTypesEnumerator.Current))
							{
								++candidateNumberOfCoercions;
							}
							else
							{
								ExternalTypeInfo externalTypeInfo;
								string dataType;
								if (typeArbiter.TryConvert(argumentTypesEnumerator.Current, parameterTypesEnumerator.Current, out externalTypeInfo, out dataType))
								{
									if (string.IsNullOrEmpty(dataType))
										++candidateNumberOfImplicitCasts;
								}
								else
								{
									foundMatch = false;
									break;
								}
							}
						}

						if (foundMatch)
						{
							// The best values start at zero, so the first feasible candidate with
							// any exact match or coercion is taken. A later candidate replaces it
							// only when its exact matches plus coercions are greater.
							int degreeOfMatching = (numberOfExactMatches + numberOfCoercions) - (exactMatches + candidateNumberOfCoercions);
							// Example with arguments (int, null) and candidates f(int, int) and
							// g(long, int), where int is a subtype of long. f scores 1 exact and
							// replaces the initial zero. g scores 1 coercion, giving a degree of
							// (1+0)-(0+1)=0 with no more implicit casts, so f stays best. A
							// candidate scoring only implicit casts wins only while the best sum
							// is still zero.
							if (degreeOfMatching < 0 || (degreeOfMatching == 0 && candidateNumberOfImplicitCasts > numberOfImplicitCasts))
							{
								bestMatch = functionType;
								numberOfExactMatches = exactMatches;
								numberOfCoercions = candidateNumberOfCoercions;
								numberOfImplicitCasts = candidateNumberOfImplicitCasts;
							}
						}
					}

					// For the chosen signature, each operand whose type is missing or differs from
					// its parameter type is solved again with that parameter type as the hint. If
					// any of these fails, the whole node fails.
					if (bestMatch != null)
					{
						IEnumerator<ExternalTypeInfo> parameterTypes = bestMatch.ParameterTypes.GetEnumerator();
						IEnumerator<TypeExpressionNode> typeNodes = Operands.GetEnumerator();

						while (parameterTypes.MoveNext() && typeNodes.MoveNext())
						{
							TypeExpressionNode typeNode = typeNodes.Current;

							if (typeNode.ResultType == null || typeNode.ResultType.StructuralCompareTo(parameterTypes.Current) != 0)
							{
								ExternalTypeInfo solvedResultType;
								string solvedExplicitCastDataType;
								if (typeNode.TrySolve(parameterTypes.Current, typeArbiter, out solvedResultType, out solvedExplicitCastDataType))
								{
									typeNode.ResultType = solvedResultType;
									typeNode.ExplicitCastDataType = solvedExplicitCastDataType;
								}
								else
								{
									resultType = ResultType = null;
									explicitCastDataType = ExplicitCastDataType = null;
									return false;
								}
							}
						}

						resultType = ResultType = bestMatch.ReturnType;
						explicitCastDataType = ExplicitCastDataType = null;
						return true;
					}

					// Fallback when no candidate scored. The loop returns on its first pass, so
					// only the first registered signature is tried: its operands are solved
					// against its parameters, and its return type is taken on success.
					foreach (FunctionType functionType in functionTypes)
					{
						IEnumerator<ExternalTypeInfo> parameterTypes = functionType.ParameterTypes.GetEnumerator();
						IEnumerator<TypeExpressionNode> typeNodes = Operands.GetEnumerator();

						while (parameterTypes.MoveNext() && typeNodes.MoveNext())
						{
							TypeExpressionNode typeNode = typeNodes.Current;

							if (typeNode.ResultType == null || typeNode.ResultType.StructuralCompareTo(parameterTypes.Current) != 0)
							{
								ExternalTypeInfo solvedResultType;
								string solvedExplicitCastDataType;
								if (typeNode.TrySolve(parameterTypes.Current, typeArbiter, out solvedResultType, out solvedExplicitCastDataType))
								{
									typeNode.ResultType = solvedResultType;
									typeNode.ExplicitCastDataType = solvedExplicitCastDataType;
								}
								else
								{
									resultType = ResultType = null;
									explicitCastDataType = ExplicitCastDataType = null;
									return false;
								}
							}
						}

						resultType = ResultType = functionType.ReturnType;
						explicitCastDataType = ExplicitCastDataType = null;
						return true;
					}

					// Reached only when the arbiter returned an empty signature list.
					resultType = ResultType = null;
					explicitCastDataType = ExplicitCastDataType = null;
					return false;
			}
		}

		/// <summary>
		/// The cast to OperatorNode assumes that a zero lexical comparison means right is also an
		/// OperatorNode.
		/// </summary>
		internal override int CompareTo(TypeExpressionNode right)
		{
			int comparison = LexicalCompareTypeWith(right);
			if (comparison != 0)
				return comparison;
			else
				return CompareTo((OperatorNode)right);
		}

		/// <summary>
		/// Walks the operands from last to first. The first operand met that ends up with a type
		/// becomes the dominating type, and it is used as the hint for the untyped operands before
		/// it; before that, the hint is suggestedType. For COALESCE(a, b, 0), the literal 0 is
		/// typed first and its type guides b and a. That type is also the result, together with its
		/// cast data type. Operands that were already typed are not re-solved, even when their
		/// types differ.
		/// </summary>
		private bool HandleCoalesce(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			ExternalTypeInfo dominatingArgumentType = null;
			string dominatingDataType = null;

			foreach (TypeExpressionNode node in Operands.Reverse())
			{
				if (node.ResultType == null)
				{
					if (!node.TrySolve(dominatingArgumentType ?? suggestedType, typeArbiter, out resultType, out explicitCastDataType))
					{
						ResultType = resultType = null;
						ExplicitCastDataType = explicitCastDataType = null;
						return false;
					}

					node.ResultType = resultType;
					node.ExplicitCastDataType = explicitCastDataType;
				}

				if (dominatingArgumentType != null) continue;

				dominatingArgumentType = node.ResultType;
				dominatingDataType = node.ExplicitCastDataType;
			}
			ResultType = resultType = dominatingArgumentType;
			ExplicitCastDataType = explicitCastDataType = dominatingDataType;
			return true;
		}

		/// <summary>
		/// With no suggestion, operands are solved left to right. The first typed operand supplies
		/// the hint for the untyped ones after it, so in x IN (?, ?) the type of x flows into both
		/// placeholders. The node itself is typed as the default boolean.
		/// </summary>
		private bool HandleInValues(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			if (suggestedType == null)
			{
				ExternalTypeInfo expectedType = null;
				foreach (TypeExpressionNode node in Operands)
				{
					if (node.ResultType == null)
					{
						if (!node.TrySolve(expectedType, typeArbiter, out resultType, out explicitCastDataType))
						{
							resultType = ResultType = null;
							explicitCastDataType = ExplicitCastDataType = null;
							return false;
						}

						node.ResultType = resultType;
						node.ExplicitCastDataType = explicitCastDataType;
					}
					if (expectedType == null)
						expectedType = node.ResultType;
				}
				ResultType = resultType = typeArbiter.ProvideDefaultTypeFor(DataValueType.Bool);
				explicitCastDataType = ExplicitCastDataType = null;
				return true;
			}

			// When a suggestion exists, the operands are not visited. Only the boolean result is
			// converted to the suggested type.
			ExternalTypeInfo suggestedResultType = typeArbiter.ProvideDefaultTypeFor(DataValueType.Bool);
			ExternalTypeInfo convertedResultType;
			string convertedExplicitCastDataType;
			if (typeArbiter.TryConvert(suggestedResultType, suggestedType, out convertedResultType, out convertedExplicitCastDataType))
			{
				ResultType = resultType = convertedResultType;
				ExplicitCastDataType = explicitCastDataType = convertedExplicitCastDataType;
				return true;
			}

			resultType = ResultType = null;
			explicitCastDataType = ExplicitCastDataType = null;
			return false;
		}

		/// <summary>
		/// Without a suggestion, the left expression is typed on its own. The right side, the
		/// subquery, is re-solved with the left type as the hint whenever its own type is missing
		/// or structurally different. This lets the subquery's first column adapt to the tested
		/// value.
		/// </summary>
		private bool HandleInQuery(TypeExpressionNode left, TypeExpressionNode right, ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			if (suggestedType == null)
			{
				if (left.ResultType == null)
				{
					if (!left.TrySolve(null, typeArbiter, out resultType, out explicitCastDataType))
					{
						ResultType = null;
						ExplicitCastDataType = null;
						return false;
					}
					left.ResultType = resultType;
					left.ExplicitCastDataType = explicitCastDataType;
				}

				if (right.ResultType == null || right.ResultType.StructuralCompareTo(left.ResultType) != 0)
				{
					if (!right.TrySolve(left.ResultType, typeArbiter, out resultType, out explicitCastDataType))
					{
						ResultType = null;
						ExplicitCastDataType = null;
						return false;
					}
					right.ResultType = resultType;
					right.ExplicitCastDataType = explicitCastDataType;
				}
				ResultType = resultType = typeArbiter.ProvideDefaultTypeFor(DataValueType.Bool);
				explicitCastDataType = ExplicitCastDataType = null;
				return true;
			}

			ExternalTypeInfo suggestedResultType = typeArbiter.ProvideDefaultTypeFor(DataValueType.Bool);

			ExternalTypeInfo convertedResultType;
			string convertedExplicitCastDataType;
			if (typeArbiter.TryConvert(suggestedResultType, suggestedType, out convertedResultType, out convertedExplicitCastDataType))
			{
				ResultType = resultType = convertedResultType;
				ExplicitCastDataType = explicitCastDataType = convertedExplicitCastDataType;
				return true;
			}

			resultType = ResultType = null;
			explicitCastDataType = ExplicitCastDataType = null;
			return false;
		}

		/// <summary>
		/// The order matters: the tested expression is typed first with no hint, and its type then
		/// serves as the hint for untyped lower and upper bounds. Bounds that already have a type
		/// are kept as they are. The result is the boolean type, converted to suggestedType when
		/// one is given.
		/// </summary>
		private bool HandleBetween(TypeExpressionNode expression, TypeExpressionNode lowerBound, TypeExpressionNode upperBound, ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			if (expression.ResultType == null)
			{
				if (!expression.TrySolve(null, typeArbiter, out resultType, out explicitCastDataType))
				{
					ResultType = null;
					ExplicitCastDataType = null;
					return false;
				}
				expression.ResultType = resultType;
				expression.ExplicitCastDataType = explicitCastDataType;
			}

			if (lowerBound.ResultType == null)
			{
				if (!lowerBound.TrySolve(expression.ResultType, typeArbiter, out resultType, out explicitCastDataType))
				{
					ResultType = null;
					ExplicitCastDataType = null;
					return false;
				}
				lowerBound.ResultType = resultType;
				lowerBound.ExplicitCastDataType = explicitCastDataType;
			}

			if (upperBound.ResultType == null)
			{
				if (!upperBound.TrySolve(expression.ResultType, typeArbiter, out resultType, out explicitCastDataType))
				{
					ResultType = null;
					ExplicitCastDataType = null;
					return false;
				}
				upperBound.ResultType = resultType;
				upperBound.ExplicitCastDataType = explicitCastDataType;
			}

			ExternalTypeInfo suggestedResultType = typeArbiter.ProvideDefaultTypeFor(DataValueType.Bool);

			if (suggestedType == null)
			{
				ResultType = resultType = suggestedResultType;
				explicitCastDataType = ExplicitCastDataType = null;
				return true;
			}

			ExternalTypeInfo convertedResultType;
			string convertedExplicitCastDataType;
			if (typeArbiter.TryConvert(suggestedResultType, suggestedType, out convertedResultType, out convertedExplicitCastDataType))
			{
				ResultType = resultType = convertedResultType;
				ExplicitCastDataType = explicitCastDataType = convertedExplicitCastDataType;
				return true;
			}

			resultType = ResultType = null;
			explicitCastDataType = ExplicitCastDataType = null;
			return false;
		}

		/// <summary>
		/// When there is no suggestion, or the operand is still untyped, the operand is solved with
		/// no hint. This runs even if it was typed before, and the result is plain boolean.
		/// Otherwise the operand is left alone and the boolean is only converted to the suggestion.
		/// </summary>
		private bool HandleNullTests(TypeExpressionNode operand, ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			if (suggestedType == null || operand.ResultType == null)
			{
				if (!operand.TrySolve(null, typeArbiter, out resultType, out explicitCastDataType))
				{
					ResultType = null;
					ExplicitCastDataType = null;
					return false;
				}
				operand.ResultType = resultType;
				operand.ExplicitCastDataType = explicitCastDataType;

				ResultType = resultType = typeArbiter.ProvideDefaultTypeFor(DataValueType.Bool);
				ExplicitCastDataType = explicitCastDataType = null;
				return true;
			}

			ExternalTypeInfo suggestedResultType = typeArbiter.ProvideDefaultTypeFor(DataValueType.Bool);

			ExternalTypeInfo convertedResultType;
			string convertedExplicitCastDataType;
			if (typeArbiter.TryConvert(suggestedResultType, suggestedType, out convertedResultType, out convertedExplicitCastDataType))
			{
				ResultType = resultType = convertedResultType;
				ExplicitCastDataType = explicitCastDataType = convertedExplicitCastDataType;
				return true;
			}

			resultType = ResultType = null;
			explicitCastDataType = ExplicitCastDataType = null;
			return false;
		}

		/// <summary>
		/// Both sides of IS / IS NOT are solved independently with no hint, so neither side's type
		/// influences the other.
		/// </summary>
		private bool HandleIsTests(TypeExpressionNode left, TypeExpressionNode right, ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			if (left.ResultType == null)
			{
				if (!left.TrySolve(null, typeArbiter, out resultType, out explicitCastDataType))
				{
					ResultType = null;
					ExplicitCastDataType = null;
					return false;
				}
				left.ResultType = resultType;
				left.ExplicitCastDataType = explicitCastDataType;
			}

			if (right.ResultType == null)
			{
				if (!right.TrySolve(null, typeArbiter, out resultType, out explicitCastDataType))
				{
					ResultType = null;
					ExplicitCastDataType = null;
					return false;
				}
				right.ResultType = resultType;
				right.ExplicitCastDataType = explicitCastDataType;
			}

			ExternalTypeInfo suggestedResultType = typeArbiter.ProvideDefaultTypeFor(DataValueType.Bool);

			if (suggestedType == null)
			{
				ResultType = resultType = suggestedResultType;
				explicitCastDataType = ExplicitCastDataType = null;
				return true;
			}

			ExternalTypeInfo convertedResultType;
			string convertedExplicitCastDataType;
			if (typeArbiter.TryConvert(suggestedResultType, suggestedType, out convertedResultType, out convertedExplicitCastDataType))
			{
				ResultType = resultType = convertedResultType;
				ExplicitCastDataType = explicitCastDataType = convertedExplicitCastDataType;
				return true;
			}

			resultType = ResultType = null;
			explicitCastDataType = ExplicitCastDataType = null;
			return false;
		}

		/// <summary>
		/// Orders by operand count first, then by the first operand pair that compares unequal. Two
		/// nodes with equal operand lists compare as 0.
		/// </summary>
		private int CompareTo(OperatorNode right)
		{
			int comparison = Operands.Count - right.Operands.Count;
			if (comparison != 0)
				return comparison;

			IEnumerator<TypeExpressionNode> parameterTypes = Operands.GetEnumerator();
			IEnumerator<TypeExpressionNode> typeNodes = right.Operands.GetEnumerator();
			while (parameterTypes.MoveNext() && typeNodes.MoveNext())
			{
				comparison = parameterTypes.Current.CompareTo(typeNodes.Current);
				if (comparison != 0)
					return comparison;
			}
			return 0;
		}
	}
}
