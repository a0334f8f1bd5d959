/*
 * Represents an AND of conditions that all constrain one hierarchy and combines it with the other
 * sub-cube expression kinds through double dispatch, with the untyped And/Or forwarding to the
 * right operand's typed overload. With a partner on the same hierarchy, it distributes the
 * operation over its operands and applies absorption and complement shortcuts. A partner on
 * another single hierarchy forms a simple multi-hierarchy AND. Wider partners are handled by
 * padding both sides with TRUE through InjectTrue before they are joined into a multi-hierarchy
 * AND or OR.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	/// <summary>This expression represents a "and" between n ("n>1") "single hierarchy" operands.</summary>
	internal class SubCubeSingleHierarchyAndExpression : SubCubeCompositeExpression<SubCubeExpression>
	{
		/// <summary>
		/// Both operands must be on the same hierarchy; the result takes left's type.
		/// </summary>
		internal SubCubeSingleHierarchyAndExpression(SubCubeExpression left, SubCubeExpression right) : this(new SubCubeExpressionType(left.Type), new List<SubCubeExpression>(2) { left, right })
		{
			if(!left.Type.IsSameTypeAs(right.Type))
			{
				throw new ArgumentException("SubCubeSingleHierarchyAndExpression(SubCubeExpression, SubCubeExpression) ctor: " + "Operands don't have the same type.");
			}
		}

		internal SubCubeSingleHierarchyAndExpression(SubCubeExpressionType type, IEnumerable<SubCubeExpression> operands) : base(new SubCubeExpressionType(type), operands)
		{
		}

		public override void Accept(SubCubeExpressionVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <devdoc>
		/// Creates a simple multi hierarchy AND with this expression as the first
		/// operand and a TRUE operand for each hierarchy of resultType that is
		/// missing from this expression's type.
		/// </devdoc>
		internal override SubCubeExpression InjectTrue(SubCubeExpressionType resultType)
		{
			List<SubCubeExpression> op = new List<SubCubeExpression>
			{
				this
			};
			foreach(HierarchyDefinition missing in resultType.Except(Type))
			{
				op.Add(new SubCubeTrueExpression(missing));
			}

			// This whole conjunction stays a single operand of the result and is not flattened
			// into it.
			return SubCubeSimpleMultiHierarchyAndExpression.Create(resultType, op);
		}

		internal override bool IsFalse()
		{
			return false;
		}

		internal override bool IsTrue()
		{
			return false;
		}

		// AND
		internal override SubCubeExpression And(SubCubeExpression right)
		{
			// Re-dispatches on right's runtime type, so right's overload taking this class does
			// the work.
			return right.And(this);
		}

		// OR
		internal override SubCubeExpression Or(SubCubeExpression right)
		{
			return right.Or(this);
		}

		internal override SubCubeExpression Not()
		{
			return new SubCubeNotExpression(this);
		}

		internal override SubCubeExpression And(SubCubeGroundSingleHierarchyAndExpression right)
		{
			return Type.IsSameTypeAs(right.Type) ? AndSingleHierarchyExpression(right) : SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
		}

		internal override SubCubeExpression And(SubCubeSingleHierarchyAndExpression right)
		{
			// Same hierarchy: an equal conjunction gives this (X AND X = X), otherwise right is
			// ANDed into each operand; different hierarchies form a simple multi-hierarchy AND.
			return Type.IsSameTypeAs(right.Type) ? CompareExpressionTo(right) != 0 ? AndSingleHierarchyExpression(right) : this : SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
		}

		internal override SubCubeExpression And(SubCubeSimpleMultiHierarchyAndExpression right)
		{
			return right.And(this);
		}

		internal override SubCubeExpression And(SubCubeMultiHierarchyAndExpression right)
		{
			return right.And(this);
		}

		/// <summary>
		/// Distributes this over a same-hierarchy OR. An equal operand triggers absorption, nested
		/// OR results are flattened into the list, a TRUE term returns TRUE and FALSE terms are
		/// dropped.
		/// </summary>
		internal override SubCubeExpression And(SubCubeSingleHierarchyOrExpression right)
		{
			if(!Type.IsSameTypeAs(right.Type))
			{
				return SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
			}

			List<SubCubeExpression> op = new List<SubCubeExpression>();
			foreach(SubCubeExpression rightOp in right.Operands)
			{
				if(CompareTo(rightOp) == 0)
				{
					return this;
				}

				SubCubeExpression newExp = And(rightOp);
				if(newExp is SubCubeSingleHierarchyOrExpression newOr)
				{
					op.AddRange(newOr.Operands);
				}
				else
				{
					if(newExp.IsTrue())
					{
						return newExp;
					}

					if(!newExp.IsFalse())
					{
						op.Add(newExp);
					}
				}
			}

			// No surviving term means every branch was FALSE, giving FALSE on this hierarchy.
			return op.Count == 0 ? new SubCubeFalseExpression(Type.First()) : new SubCubeSingleHierarchyOrExpression(new SubCubeExpressionType(Type), op);
		}

		internal override SubCubeExpression And(SubCubeMultiHierarchyOrExpression right)
		{
			return right.AndSingleHierarchyExpression(this);
		}

		internal override SubCubeExpression And(SubCubeNotExpression right)
		{
			if(Type.IsSameTypeAs(right.Type))
			{
				// NOT of an expression equal to this gives FALSE on this hierarchy.
				return CompareTo(right.Operand) == 0 ? new SubCubeFalseExpression(Type.First()) : (SubCubeExpression)new SubCubeSingleHierarchyAndExpression(this, right);
			}

			// Another single hierarchy sits beside this in a simple multi-hierarchy AND; a wider
			// NOT needs both sides padded to the combined type.
			if(right.Type.IsSingleHierarchy)
			{
				return SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
			}

			SubCubeExpressionType resultType = Type.ExtendedBy(right.Type);
			List<SubCubeExpression> op = new List<SubCubeExpression>(SubCubeCommons.InjectTrueInOperands(resultType, this))
			{
				right.InjectTrue(resultType)
			};
			return SubCubeMultiHierarchyAndExpression.Create(resultType, op);
		}

		internal override SubCubeExpression And(SubCubeTrueExpression right)
		{
			// An equal type returns this; a TRUE on another single hierarchy joins a simple
			// multi-hierarchy AND; a wider TRUE pads this with TRUE operands.
			return Type.CompareTo(right.Type) == 0 ? this : right.Type.IsSingleHierarchy ? SubCubeSimpleMultiHierarchyAndExpression.Create(this, right) : InjectTrue(Type.ExtendedBy(right.Type));
		}

		internal override SubCubeExpression And(SubCubeFalseExpression right)
		{
			return right;
		}

		// OR
		internal override SubCubeExpression Or(SubCubeGroundSingleHierarchyAndExpression right)
		{
			// Absorption: (A AND B) OR A is A, so a right that equals one operand is returned as
			// the result.
			if(Type.IsSameTypeAs(right.Type))
			{
				foreach(SubCubeExpression exp in Operands)
				{
					if(exp.CompareTo(right) == 0)
					{
						return right;
					}
				}
			}

			// On the same hierarchy the OR is distributed over the operands; across hierarchies
			// both sides are padded and ORed.
			return Type.IsSameTypeAs(right.Type) ? OrSingleHierarchyExpression(right) : OrTheExpression(right);
		}

		internal override SubCubeExpression Or(SubCubeSingleHierarchyAndExpression right)
		{
			if(!Type.IsSameTypeAs(right.Type))
			{
				return OrTheExpression(right);
			}

			if(CompareExpressionTo(right) == 0)
			{
				return this;
			}

			// When FindOperandSubset reports a subset relation, its out value is the result and no
			// distribution is done.
			if(SubCubeCommons.FindOperandSubset(this, right, out SubCubeSingleHierarchyAndExpression subSet))
			{
				return subSet;
			}

			return OrSingleHierarchyExpression(right);
		}

		internal override SubCubeExpression Or(SubCubeSimpleMultiHierarchyAndExpression right)
		{
			return right.Or(this);
		}

		internal override SubCubeExpression Or(SubCubeMultiHierarchyAndExpression right)
		{
			return right.Or(this);
		}

		internal override SubCubeExpression Or(SubCubeSingleHierarchyOrExpression right)
		{
			return right.Or(this);
		}

		internal override SubCubeExpression Or(SubCubeMultiHierarchyOrExpression right)
		{
			return right.Or(this);
		}

		internal override SubCubeExpression Or(SubCubeNotExpression right)
		{
			// On the same hierarchy, X OR NOT X is TRUE; a NOT equal to one operand absorbs this;
			// otherwise both form an OR on this hierarchy.
			if(Type.IsSameTypeAs(right.Type))
			{
				if(CompareTo(right.Operand) == 0)
				{
					return new SubCubeTrueExpression(Type.First());
				}

				foreach(SubCubeExpression op in Operands)
				{
					if(right.CompareTo(op) == 0)
					{
						return right;
					}
				}

				return new SubCubeSingleHierarchyOrExpression(this, right);
			}

			return OrTheExpression(right);
		}

		internal override SubCubeExpression Or(SubCubeTrueExpression right)
		{
			return right;
		}

		internal override SubCubeExpression Or(SubCubeFalseExpression right)
		{
			return this;
		}

		// COMPARE
		protected override int CompareExpressionTo(SubCubeExpression right)
		{
			int lfCompare = LexicalCompareTypeWith(right);
			return (lfCompare != 0) ? lfCompare : CompareOperands((SubCubeSingleHierarchyAndExpression)right);
		}

		// AUXILIARIES
		private SubCubeExpression AndSingleHierarchyExpression(SubCubeExpression right)
		{
			// ANDs right into each operand: TRUE results drop out as neutral, and a FALSE result
			// makes the whole conjunction FALSE. Example: (A AND B) AND C gives (A AND C) AND (B
			// AND C).
			List<SubCubeExpression> op = new List<SubCubeExpression>(Operands.Count);
			foreach(SubCubeExpression lfOp in Operands)
			{
				SubCubeExpression andExp = lfOp.And(right);
				if(andExp.IsFalse())
				{
					return andExp;
				}

				if(!andExp.IsTrue())
				{
					op.Add(andExp);
				}
			}

			// Every term was TRUE, so the result is TRUE on right's hierarchy, which both callers
			// reach only when it equals this hierarchy.
			return op.Count == 0 ? new SubCubeTrueExpression(right.Type.First()) : new SubCubeSingleHierarchyAndExpression(new SubCubeExpressionType(Type), op);
		}

		private SubCubeExpression OrSingleHierarchyExpression(SubCubeExpression right)
		{
			// Distributes OR over the conjunction: (A AND B) OR C becomes (A OR C) AND (B OR C);
			// TRUE terms drop out and a FALSE term is returned at once.
			List<SubCubeExpression> op = new List<SubCubeExpression>();
			foreach(SubCubeExpression lfOp in Operands)
			{
				SubCubeExpression orExp = lfOp.Or(right);
				if(orExp.IsFalse())
				{
					return orExp;
				}

				if(!orExp.IsTrue())
				{
					op.Add(orExp);
				}
			}

			// All operands gave TRUE, so a TRUE on right's hierarchy is returned.
			return op.Count == 0 ? new SubCubeTrueExpression(right.Type.First()) : (SubCubeExpression)new SubCubeSingleHierarchyAndExpression(new SubCubeExpressionType(Type), op);
		}

		/// <remarks>Extends both operands, creating a true operand where the
		/// respective operand doesn't have a contition and ORs the
		/// extenders.</remarks>
		private SubCubeMultiHierarchyOrExpression OrTheExpression(SubCubeExpression right)
		{
			// Both sides are padded to the union of their hierarchies, so the multi-hierarchy OR
			// receives operands of one type.
			SubCubeExpressionType resultType = Type.ExtendedBy(right.Type);
			SubCubeExpression left = InjectTrue(resultType);
			SubCubeExpression rightx = right.InjectTrue(resultType);
			return SubCubeMultiHierarchyOrExpression.Create(resultType, left, rightx);
		}
	}
}
