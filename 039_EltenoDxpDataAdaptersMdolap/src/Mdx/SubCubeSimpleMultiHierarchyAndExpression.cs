/*
 * Represents an AND of single-hierarchy conditions where each operand constrains a different
 * hierarchy. It combines with the other sub-cube expression kinds through double dispatch: the
 * untyped And/Or hand this to the right operand, whose typed overload picks the method here.
 * Results come from merging operand lists, from ANDing into the operand that shares a hierarchy,
 * or from padding both sides with TRUE via InjectTrue so they share one type before ORing.
 * OrSameType collapses an OR of two same-typed conjunctions into one conjunction when they differ
 * in a single position, and otherwise builds a multi-hierarchy OR.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	/// <summary>This expression represents a "and" between n "single hierarchy" operands // where n > 1.</summary>
	/// <remarks>It's called SimpleMultiHierarchy because each of the operands work // on different hierarchies and each hierarchy is used only once.</remarks>
	internal class SubCubeSimpleMultiHierarchyAndExpression : SubCubeCompositeExpression<SubCubeExpression>
	{
		/// <summary>
		/// The result type is the union of both operands' hierarchies; operands on the same
		/// hierarchy are rejected because a hierarchy may appear at most once.
		/// </summary>
		private SubCubeSimpleMultiHierarchyAndExpression(SubCubeExpression left, SubCubeExpression right)
			: base(left.Type.ExtendedBy(right.Type), left, right)
		{
			if(left.Type.IsSameTypeAs(right.Type))
			{
				throw new ArgumentException("SubCubeSimpleMultiHierarchyAndExpression(" + "SubCubeAtomicSingleHierarchyExpression, " + "SubCubeAtomicSingleHierarchyExpression): " + "Operands have the same type");
			}
		}

		/// <summary>
		/// Takes type and operands as given with no checks, so callers must pass operands
		/// consistent with type.
		/// </summary>
		private SubCubeSimpleMultiHierarchyAndExpression(SubCubeExpressionType type, IEnumerable<SubCubeExpression> operands)
			: base(type, operands)
		{
		}

		/// <summary>
		/// Rejects tuple (multi-hierarchy) operands and operands on the same hierarchy with
		/// ArgumentException before constructing.
		/// </summary>
		public static SubCubeSimpleMultiHierarchyAndExpression Create(SubCubeExpression left, SubCubeExpression right)
		{
			if(!left.Type.IsSingleHierarchy)
			{
				throw new ArgumentException("Create(SubCubeExpression, SubCubeExpression): left operand is a tuple");
			}

			if(!right.Type.IsSingleHierarchy)
			{
				throw new ArgumentException("Create(SubCubeExpression, SubCubeExpression): right operand is a tuple");
			}

			if(left.Type.IsSameTypeAs(right.Type))
			{
				throw new ArgumentException("Create(SubCubeExpression, SubCubeExpression): " + "Operands have the same type");
			}

			return new SubCubeSimpleMultiHierarchyAndExpression(left, right);
		}

		/// <devdoc>
		/// MultiAnd universal creator to be used by the optimizer.
		/// </devdoc>
		public static SubCubeSimpleMultiHierarchyAndExpression Create(SubCubeExpressionType type, IEnumerable<SubCubeExpression> operands)
		{
			return new SubCubeSimpleMultiHierarchyAndExpression(type, operands);
		}

		public override void Accept(SubCubeExpressionVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Walks both operand lists in step and keeps pairs that compare equal; the first differing
		/// pair is held back to be ORed, and a second difference returns null. Example: (A1 AND B1)
		/// with (A1 AND B2) yields A1 AND (B1 OR B2). Pairing by position assumes both sides have
		/// the same type.
		/// </summary>
		internal static SubCubeSimpleMultiHierarchyAndExpression SameTypeOrOptimization(SubCubeSimpleMultiHierarchyAndExpression left, SubCubeSimpleMultiHierarchyAndExpression right)
		{
			List<SubCubeExpression> newOperands = new List<SubCubeExpression>();
			IEnumerator<SubCubeExpression> leftEnumerator = left.Operands.GetEnumerator();
			IEnumerator<SubCubeExpression> rightEnumerator = right.Operands.GetEnumerator();
			SubCubeExpression orLeft = null;
			SubCubeExpression orRight = null;
			while(leftEnumerator.MoveNext() && rightEnumerator.MoveNext())
			{
				if(leftEnumerator.Current.CompareTo(rightEnumerator.Current) == 0)
				{
					newOperands.Add(leftEnumerator.Current);
				}
				else if(orLeft == null)
				{
					orLeft = leftEnumerator.Current;
					orRight = rightEnumerator.Current;
				}
				else
				{
					// More that one Or difference.
					return null;
				}
			}

			// With no difference the result repeats left's operands; otherwise the merged OR
			// operand is appended after the equal ones.
			if(orLeft != null)
			{
				newOperands.Add(orLeft.Or(orRight));
			}

			return new SubCubeSimpleMultiHierarchyAndExpression(new SubCubeExpressionType(left.Type), newOperands);
		}

		/// <devdoc>
		/// Extends the expression to resultType by adding a TRUE operand for each
		/// hierarchy of resultType that is missing from this expression's type.
		/// </devdoc>
		internal override SubCubeExpression InjectTrue(SubCubeExpressionType resultType)
		{
			// The operands are copied into a new list, so this expression is left unchanged; TRUE
			// operands for absent hierarchies go after the existing ones.
			List<SubCubeExpression> op = new List<SubCubeExpression>(Operands);
			foreach(HierarchyDefinition missing in resultType.Except(Type))
			{
				op.Add(new SubCubeTrueExpression(missing));
			}

			return new SubCubeSimpleMultiHierarchyAndExpression(resultType, op);
		}

		internal override bool IsFalse()
		{
			return false;
		}

		internal override bool IsTrue()
		{
			return false;
		}

		internal override SubCubeExpression Not()
		{
			return new SubCubeNotExpression(this);
		}

		// AND
		internal override SubCubeExpression And(SubCubeExpression right)
		{
			// Re-dispatches on right's runtime type, so right's overload taking this class does
			// the actual work.
			return right.And(this);
		}

		// OR
		internal override SubCubeExpression Or(SubCubeExpression right)
		{
			return right.Or(this);
		}

		/// <devdoc>
		/// This is slightly special since we know nothing about neither the specific
		/// hierarchies nor wether or not the operands are hierarchy partitioned.
		/// </devdoc>
		internal override SubCubeExpression And(SubCubeGroundSingleHierarchyAndExpression right)
		{
			return AndSingleHierarchyExpression(right);
		}

		internal override SubCubeExpression And(SubCubeSingleHierarchyAndExpression right)
		{
			return AndSingleHierarchyExpression(right);
		}

		/// <summary>
		/// Same type pairs operands by position and ANDs them; disjoint types concatenate both
		/// lists; overlapping types merge the lists by operand type. Any FALSE pair result is
		/// returned at once, since it makes the whole conjunction FALSE.
		/// </summary>
		internal override SubCubeExpression And(SubCubeSimpleMultiHierarchyAndExpression right)
		{
			List<SubCubeExpression> op = new List<SubCubeExpression>();
			if(Type.IsSameTypeAs(right.Type))
			{
				IEnumerator<SubCubeExpression> leftOp = Operands.GetEnumerator();
				IEnumerator<SubCubeExpression> rightOp = right.Operands.GetEnumerator();

				while(leftOp.MoveNext() && rightOp.MoveNext())
				{
					SubCubeExpression exp = leftOp.Current.And(rightOp.Current);
					if(exp.IsFalse())
					{
						return exp;
					}

					op.Add(exp);
				}
			}
			else if(Type.IsDisjoint(right.Type))
			{
				op.AddRange(Operands);
				op.AddRange(right.Operands);
			}
			else // merge; set up the iterators
			{
				// The merge expects both lists ordered by operand type. Example: left [A, C],
				// right [B, C] emits A, then B, then C AND C'.
				IEnumerator<SubCubeExpression> leftOp = Operands.GetEnumerator();
				IEnumerator<SubCubeExpression> rightOp = right.Operands.GetEnumerator();
				bool leftMoved = leftOp.MoveNext();
				bool rightMoved = rightOp.MoveNext();

				while(leftMoved && rightMoved)
				{
					if(leftOp.Current.Type.CompareTo(rightOp.Current.Type) < 0)
					{
						op.Add(leftOp.Current);
						leftMoved = leftOp.MoveNext();
						continue;
					}

					if(rightOp.Current.Type.CompareTo(leftOp.Current.Type) < 0)
					{
						op.Add(rightOp.Current);
						rightMoved = rightOp.MoveNext();
						continue;
					}

					while(leftMoved && rightMoved && (leftOp.Current.Type.CompareTo(rightOp.Current.Type) == 0))
					{
						SubCubeExpression newExp = leftOp.Current.And(rightOp.Current);
						if(newExp.IsFalse())
						{
							return newExp;
						}

						op.Add(newExp);

						leftMoved = leftOp.MoveNext();
						rightMoved = rightOp.MoveNext();
					}
				}

				// Copy rest of left/right operands.
				while(leftMoved)
				{
					op.Add(leftOp.Current);
					leftMoved = leftOp.MoveNext();
				}

				while(rightMoved)
				{
					op.Add(rightOp.Current);
					rightMoved = rightOp.MoveNext();
				}
			}

			return new SubCubeSimpleMultiHierarchyAndExpression(Type.ExtendedBy(right.Type), op);
		}

		internal override SubCubeExpression And(SubCubeMultiHierarchyAndExpression right)
		{
			return right.And(this);
		}

		internal override SubCubeExpression And(SubCubeSingleHierarchyOrExpression right)
		{
			return AndSingleHierarchyExpression(right);
		}

		/// <summary>
		/// Distributes this over the OR: this AND (X OR Y) becomes (this AND X) OR (this AND Y). If
		/// this equals an operand, absorption returns this; a TRUE term returns TRUE; FALSE terms
		/// are dropped.
		/// </summary>
		internal override SubCubeExpression And(SubCubeMultiHierarchyOrExpression right)
		{
			List<SubCubeExpression> op = new List<SubCubeExpression>(Operands.Count);
			foreach(SubCubeExpression rightOp in right.Operands)
			{
				if(CompareTo(rightOp) == 0)
				{
					return this;
				}

				SubCubeExpression exp = And(rightOp);
				if(exp.IsTrue())
				{
					return exp;
				}

				if(!exp.IsFalse())
				{
					op.Add(exp);
				}
			}

			SubCubeExpressionType resultType = Type.ExtendedBy(right.Type);
			// No kept term means every branch was FALSE; a single term needs no OR wrapper.
			switch(op.Count)
			{
				case 0:
					return new SubCubeFalseExpression(resultType);

				case 1:
					return op[0];

				default:
					return SubCubeMultiHierarchyOrExpression.Create(resultType, op);
			}
		}

		/// <summary>
		/// A single-hierarchy NOT is folded into its matching operand; a same-typed NOT is kept
		/// beside this in a multi-hierarchy AND; otherwise both sides are first padded with TRUE to
		/// the combined type.
		/// </summary>
		internal override SubCubeExpression And(SubCubeNotExpression right)
		{
			if(right.Type.IsSingleHierarchy)
			{
				return AndSingleHierarchyExpression(right);
			}

			SubCubeExpressionType resultType = Type.ExtendedBy(right.Type);
			if(Type.IsSameTypeAs(right.Type))
			{
				return SubCubeMultiHierarchyAndExpression.Create(new SubCubeExpressionType(Type), this, right);
			}

			SubCubeExpression lValue = InjectTrue(resultType);
			SubCubeExpression rValue = right.InjectTrue(resultType);
			return SubCubeMultiHierarchyAndExpression.Create(resultType, lValue, rValue);
		}

		internal override SubCubeExpression And(SubCubeFalseExpression right)
		{
			return right;
		}

		internal override SubCubeExpression And(SubCubeTrueExpression right)
		{
			// TRUE of the same type leaves this unchanged; otherwise only the hierarchies TRUE
			// adds are padded in.
			if(Type.IsSameTypeAs(right.Type))
			{
				return this;
			}

			return InjectTrue(Type.ExtendedBy(right.Type));
		}

		// OR
		internal override SubCubeExpression Or(SubCubeGroundSingleHierarchyAndExpression right)
		{
			return OrTheExpression(right);
		}

		internal override SubCubeExpression Or(SubCubeSingleHierarchyAndExpression right)
		{
			return OrTheExpression(right);
		}

		internal override SubCubeExpression Or(SubCubeSimpleMultiHierarchyAndExpression right)
		{
			// Same-typed conjunctions try the single-difference collapse; other types are padded
			// to a common type first.
			if(Type.IsSameTypeAs(right.Type))
			{
				return OrSameType(this, right);
			}

			return OrTheExpression(right);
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
			return Type.IsSameTypeAs(right.Type) ? SubCubeMultiHierarchyOrExpression.Create(new SubCubeExpressionType(Type), this, right) : OrTheExpression(right);
		}

		internal override SubCubeExpression Or(SubCubeFalseExpression right)
		{
			return this;
		}

		internal override SubCubeExpression Or(SubCubeTrueExpression right)
		{
			return right;
		}

		// COMPARE
		protected override int CompareExpressionTo(SubCubeExpression right)
		{
			// Orders by type first, then operand by operand; the cast expects right to be of this
			// class whenever the types compare equal.
			int lfCompare = LexicalCompareTypeWith(right);
			return (lfCompare != 0) ? lfCompare : CompareOperands((SubCubeSimpleMultiHierarchyAndExpression)right);
		}

		private static SubCubeExpression OrSameType(SubCubeSimpleMultiHierarchyAndExpression left, SubCubeSimpleMultiHierarchyAndExpression right)
		{
			SubCubeSimpleMultiHierarchyAndExpression res = SameTypeOrOptimization(left, right);
			return (res != null) ? res : SubCubeMultiHierarchyOrExpression.Create(new SubCubeExpressionType(left.Type), left, right);
		}

		// AUXILIARIES
		/// <devdoc>
		/// And optimized (not initiated with Type) AND of this and a single hierarchy
		/// expression.
		/// </devdoc>
		private SubCubeExpression AndSingleHierarchyExpression(SubCubeExpression right)
		{
			// ANDs right into the operand on its hierarchy and keeps the rest as they are.
			// Example: (A1 AND B1) AND B2 gives A1 AND (B1 AND B2), while (A1 AND B1) AND C1
			// appends C1. Any FALSE operand result is returned at once.
			if(!right.Type.IsSingleHierarchy)
			{
				throw new ArgumentException("SubCubeSimpleMultiHierarchyAndExpression" + ".AndSingleHierarchyExpression: Parameter is " + "not a single hierarchy. Degree=" + right.Type.Degree);
			}

			bool trueOp = true;
			List<SubCubeExpression> op = new List<SubCubeExpression>(Operands.Count);
			foreach(SubCubeExpression exp in Operands)
			{
				SubCubeExpression newExp = exp.Type.IsSameTypeAs(right.Type) ? exp.And(right) : exp;
				if(newExp.IsFalse())
				{
					return newExp;
				}

				if(trueOp && !newExp.IsTrue())
				{
					trueOp = false;
				}

				op.Add(newExp);
			}

			// When every resulting operand is TRUE and right is TRUE too, the whole conjunction
			// collapses to TRUE over the combined type.
			if(trueOp && right.IsTrue())
			{
				return new SubCubeTrueExpression(Type.ExtendedBy(right.Type));
			}

			// Right's hierarchy is not among this type's, so no operand absorbed it and it becomes
			// a new operand.
			if(!Type.Contains(right.Type.First()))
			{
				op.Add(right);
			}

			return new SubCubeSimpleMultiHierarchyAndExpression(Type.ExtendedBy(right.Type), op);
		}

		/// <remarks>Extends both operands, creating a true operand where the
		/// respective operand doesn't have a contition and calls OrSameType on the
		/// extenders.</remarks>
		private SubCubeExpression OrTheExpression(SubCubeExpression right)
		{
			SubCubeExpressionType resultType = Type.ExtendedBy(right.Type);
			SubCubeExpression left = InjectTrue(resultType);
			SubCubeExpression rightX = right.InjectTrue(resultType);
			// InjectTrue of this class returns this class, so the multi-hierarchy OR fallback is
			// taken only when right's padding produced another kind.
			return (left is SubCubeSimpleMultiHierarchyAndExpression leftX && rightX is SubCubeSimpleMultiHierarchyAndExpression rightY) ? OrSameType(leftX, rightY) : SubCubeMultiHierarchyOrExpression.Create(resultType, left, rightX);
		}
	}
}
