/*
 * An OR node whose operands all lie on one hierarchy, used while simplifying subcube expressions.
 * The generic And and Or call right.And(this) or right.Or(this), so the overload for this concrete
 * type runs. Same-hierarchy cases apply boolean laws such as idempotence, absorption and X OR NOT
 * X. Cross-hierarchy cases widen both sides with InjectTrue to the union type and build a
 * multi-hierarchy AND or OR. NOT is pushed inward by De Morgan's law into a single-hierarchy AND.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", Justification="The name in the method name is correct.")]
	internal class SubCubeSingleHierarchyOrExpression : SubCubeCompositeExpression<SubCubeExpression>
	{
		/// <summary>
		/// The chained constructors run first, so this operand type check happens after the node is
		/// built; the node takes its type from the left operand.
		/// </summary>
		internal SubCubeSingleHierarchyOrExpression(SubCubeExpression left, SubCubeExpression right)
			: this(new SubCubeExpressionType(left.Type),
			       new List<SubCubeExpression>() { left, right })
		{
			if (!left.Type.IsSameTypeAs(right.Type))
			{
				throw new System.ArgumentException
					("SubCubeSingleHierarchyOrExpression(SubCubeExpression, SubCubeExpression) ctor: " +
					 "Operands don't have the same type.");
			}
		}

		internal SubCubeSingleHierarchyOrExpression(SubCubeExpressionType type, IEnumerable<SubCubeExpression> operands)
			: base(type, operands)
		{
			// Rejects any type for which IsSingleHierarchy is false.
			if (!type.IsSingleHierarchy)
			{
				throw new System.ArgumentException
					("SubCubeSingleHierarchyOrExpression(SubCubeExpressionType, IEnumerable<SubCubeExpression>) ctor: " +
					 "Not a single hierarchy type");
			}
		}

		public override void Accept(SubCubeExpressionVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Widens this node to resultType by ANDing it with a True for each hierarchy not yet
		/// covered; on hierarchy A with resultType {A, B} it builds AND(this, True(B)).
		/// </summary>
		internal override SubCubeExpression InjectTrue(SubCubeExpressionType resultType)
		{
			var result = new List<SubCubeExpression>();
			result.Add(this);

			IEnumerable<HierarchyDefinition> differenceType = resultType.Except(this.Type);
			foreach (HierarchyDefinition hierarchy in differenceType)
			{
				result.Add(new SubCubeTrueExpression(hierarchy));
			}

			return SubCubeSimpleMultiHierarchyAndExpression.Create(resultType, result);
		}

		/// <summary>
		/// Never reported as a constant, whatever its operands hold.
		/// </summary>
		internal override bool IsFalse()
		{
			return false;
		}

		internal override bool IsTrue()
		{
			return false;
		}

		/// <summary>
		/// Swapping sides lets the right node's own type pick the And overload that takes this OR.
		/// </summary>
		internal override SubCubeExpression And(SubCubeExpression right)
		{
			return right.And(this);
		}

		internal override SubCubeExpression Or(SubCubeExpression right)
		{
			return right.Or(this);
		}

		/// <summary>
		/// De Morgan: NOT(a OR b) becomes NOT a AND NOT b, keeping the same single-hierarchy type.
		/// </summary>
		internal override SubCubeExpression Not()
		{
			var notOperands = new List<SubCubeExpression>();
			foreach (SubCubeExpression operand in this.Operands)
			{
				notOperands.Add(operand.Not());
			}
			return new SubCubeSingleHierarchyAndExpression(this.Type, notOperands);
		}

		#region And

		internal override SubCubeExpression And(SubCubeGroundSingleHierarchyAndExpression right)
		{
			return right.And(this);
		}

		internal override SubCubeExpression And(SubCubeSingleHierarchyAndExpression right)
		{
			return right.And(this);
		}

		internal override SubCubeExpression And(SubCubeSimpleMultiHierarchyAndExpression right)
		{
			return right.And(this);
		}

		internal override SubCubeExpression And(SubCubeMultiHierarchyAndExpression right)
		{
			return right.And(this);
		}

		internal override SubCubeExpression And(SubCubeSingleHierarchyOrExpression right)
		{
			// On one hierarchy, identical ORs collapse to this and a subset found by
			// SubCubeCommons.FindOperandSubset replaces the pair; otherwise both become operands
			// of a single-hierarchy AND.
			if (this.Type.IsSameTypeAs(right.Type))
			{
				int comparisonResult = this.CompareExpressionTo(right);
				if (comparisonResult == 0)
				{
					return this;
				}

				SubCubeSingleHierarchyOrExpression operandSubset;
				if (SubCubeCommons.FindOperandSubset<SubCubeSingleHierarchyOrExpression>(this, right, out operandSubset))
				{
					return operandSubset;
				}

				return new SubCubeSingleHierarchyAndExpression(this, right);
			}

			// Different hierarchies are joined side by side in a simple multi-hierarchy AND.
			return SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
		}

		internal override SubCubeExpression And(SubCubeMultiHierarchyOrExpression right)
		{
			return right.AndSingleHierarchyExpression(this);
		}

		/// <summary>
		/// X AND NOT X returns false; a NOT equal to one of this OR's operands
		/// wins over the whole OR.
		/// </summary>
		internal override SubCubeExpression And(SubCubeNotExpression right)
		{
			if (this.Type.IsSameTypeAs(right.Type))
			{
				// X AND NOT X is false; the False is built as True on the first hierarchy, then
				// negated.
				int comparisonResult = this.CompareTo(right.Operand);
				if (comparisonResult == 0)
				{
					return new SubCubeTrueExpression(this.Type.First()).Not();
				}

				// Absorption: (p OR NOT q) AND NOT q is NOT q, so a NOT equal to any operand of
				// this OR is returned alone.
				foreach (SubCubeExpression notOperatorSubExpression in this.Operands)
				{
					if (right.CompareTo(notOperatorSubExpression) == 0)
					{
						return right;
					}
				}

				return new SubCubeSingleHierarchyAndExpression(this, right);
			}

			if (right.Type.IsSingleHierarchy)
			{
				return SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
			}
			else
			{
				// A multi-hierarchy NOT needs both sides widened to the union type first.
				return AndTheExpression(right);
			}
		}

		internal override SubCubeExpression And(SubCubeTrueExpression right)
		{
			// X AND True on the same hierarchy is X.
			if (this.Type.IsSameTypeAs(right.Type))
			{
				return this;
			}

			if (right.Type.IsSingleHierarchy)
			{
				return SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
			}
			else
			{
				// A wider True just widens this node with True on the missing hierarchies.
				return InjectTrue(Type.ExtendedBy(right.Type));
			}
		}

		internal override SubCubeExpression And(SubCubeFalseExpression right)
		{
			return right;
		}

		#endregion

		#region Or

		internal override SubCubeExpression Or(SubCubeGroundSingleHierarchyAndExpression right)
		{
			if (this.Type.IsSameTypeAs(right.Type))
			{
				return OrSameTypeExpression(right);
			}
			else
			{
				return OrTheExpression(right);
			}
		}

		internal override SubCubeExpression Or(SubCubeSingleHierarchyAndExpression right)
		{
			if (this.Type.IsSameTypeAs(right.Type))
			{
				// Absorption: X OR (X AND Y) is X, so if any AND operand equals this OR, this is
				// returned.
				foreach (SubCubeExpression rightOperator in right.Operands)
				{
					if (rightOperator.CompareTo(this) == 0)
					{
						return this;
					}
				}

				return OrSameTypeExpression(right);
			}
			else
			{
				return OrTheExpression(right);
			}
		}

		internal override SubCubeExpression Or(SubCubeSimpleMultiHierarchyAndExpression right)
		{
			return OrTheExpression(right);
		}

		internal override SubCubeExpression Or(SubCubeMultiHierarchyAndExpression right)
		{
			return OrTheExpression(right);
		}

		internal override SubCubeExpression Or(SubCubeSingleHierarchyOrExpression right)
		{
			var operands = new List<SubCubeExpression>();

			if (this.Type.IsSameTypeAs(right.Type))
			{
				// Flattens two same-hierarchy ORs into one; duplicates are kept, so (a OR b) OR (b
				// OR c) gives OR(a, b, b, c).
				operands.AddRange(this.Operands);
				operands.AddRange(right.Operands);
				return new SubCubeSingleHierarchyOrExpression(
					new SubCubeExpressionType(this.Type.First()), operands);
			}

			return OrTheExpression(right);
		}

		internal override SubCubeExpression Or(SubCubeMultiHierarchyOrExpression right)
		{
			// Both sides are widened to the union of their hierarchies; each operand of right is
			// widened separately and this node is appended last.
			SubCubeExpressionType resultType = this.Type.ExtendedBy(right.Type);
			var operands = new List<SubCubeExpression>();
			operands.AddRange
				(SubCubeCommons.InjectTrueInOperands<SubCubeExpression>(resultType, right));
			operands.Add(this.InjectTrue(resultType));
			return SubCubeMultiHierarchyOrExpression.Create(resultType, operands);
		}

		internal override SubCubeExpression Or(SubCubeNotExpression right)
		{
			if (this.Type.IsSameTypeAs(right.Type))
			{
				// X OR NOT X is true on this node's hierarchy.
				int comparisonResult = this.CompareTo(right.Operand);
				if (comparisonResult == 0)
				{
					return new SubCubeTrueExpression(this.Type.First());
				}

				return new SubCubeSingleHierarchyOrExpression(this, right);
			}
			else
			{
				return OrTheExpression(right);
			}
		}

		internal override SubCubeExpression Or(SubCubeFalseExpression right)
		{
			return this;
		}

		internal override SubCubeExpression Or(SubCubeTrueExpression right)
		{
			return right;
		}

		#endregion

		#region CompareTo

		protected override int CompareExpressionTo(SubCubeExpression right)
		{
			int lexicalResult = this.LexicalCompareTypeWith(right);
			if (lexicalResult != 0)
			{
				return lexicalResult;
			}

			// Same runtime type is guaranteed here, so ordering falls to the operand lists.
			return CompareOperands((SubCubeSingleHierarchyOrExpression)right);
		}

		#endregion

		private SubCubeExpression OrSameTypeExpression(SubCubeExpression right)
		{
			// A new list leaves this node's operands untouched; right becomes one more operand.
			var operands = new List<SubCubeExpression>(Operands);
			operands.Add(right);

			return new SubCubeSingleHierarchyOrExpression(new SubCubeExpressionType(Type), operands);
		}

		private SubCubeMultiHierarchyAndExpression AndTheExpression(SubCubeExpression right)
		{
			// Both sides must share the extended type before a multi-hierarchy AND is built from
			// them.
			SubCubeExpressionType resultType = Type.ExtendedBy(right.Type);
			SubCubeExpression left = this.InjectTrue(resultType);
			SubCubeExpression injectedRight = right.InjectTrue(resultType);

			return SubCubeMultiHierarchyAndExpression.Create(resultType, left, injectedRight);
		}

		private SubCubeMultiHierarchyOrExpression OrTheExpression(SubCubeExpression right)
		{
			// Same widening as AndTheExpression, joined by OR instead.
			SubCubeExpressionType resultType = Type.ExtendedBy(right.Type);
			SubCubeExpression left = this.InjectTrue(resultType);
			SubCubeExpression injectedRight = right.InjectTrue(resultType);

			return SubCubeMultiHierarchyOrExpression.Create(resultType, left, injectedRight);
		}
	}
}
