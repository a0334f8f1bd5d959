/*
 * The constant True over a set of hierarchies in the subcube expression algebra. Most And and Or
 * overloads hand the work back to the other operand's overload, so combining with True is decided
 * in the other node types; only True and False pairs are settled here. Not yields False over a
 * fresh copy of the type, and InjectTrue restates True over the wider type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", Justification="The name in the method name is correct.")]
	internal class SubCubeTrueExpression : SubCubeExpression
	{
		/// <summary>
		/// Single-hierarchy True; SubCubeSingleHierarchyOrExpression builds these to pad missing
		/// hierarchies.
		/// </summary>
		internal SubCubeTrueExpression(HierarchyDefinition hierarchy)
			: base(new SubCubeExpressionType(hierarchy))
		{
		}

		internal SubCubeTrueExpression(SubCubeExpressionType type)
			: base(type)
		{
		}

		public override void Accept(SubCubeExpressionVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal override SubCubeExpression InjectTrue(SubCubeExpressionType resultType)
		{
			return new SubCubeTrueExpression(resultType);
		}

		internal override bool IsFalse()
		{
			return false;
		}

		internal override bool IsTrue()
		{
			return true;
		}

		/// <summary>
		/// Double dispatch: the right node's own overload for True runs with the sides swapped.
		/// </summary>
		internal override SubCubeExpression And(SubCubeExpression right)
		{
			return right.And(this);
		}

		internal override SubCubeExpression Or(SubCubeExpression right)
		{
			return right.Or(this);
		}

		internal override SubCubeExpression Not()
		{
			return new SubCubeFalseExpression(new SubCubeExpressionType(Type));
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
			return right.And(this);
		}

		internal override SubCubeExpression And(SubCubeMultiHierarchyOrExpression right)
		{
			return right.And(this);
		}

		internal override SubCubeExpression And(SubCubeNotExpression right)
		{
			return right.And(this);
		}

		internal override SubCubeExpression And(SubCubeFalseExpression right)
		{
			// True AND False is False.
			return right;
		}

		internal override SubCubeExpression And(SubCubeTrueExpression right)
		{
			// Equal types keep this node; otherwise the result is True over both types, so True(A)
			// AND True(B) gives True over {A, B}.
			if (Type.CompareTo(right.Type) == 0)
			{
				return this;
			}

			return new SubCubeTrueExpression(Type.ExtendedBy(right.Type));
		}

		#endregion

		#region Or

		internal override SubCubeExpression Or(SubCubeGroundSingleHierarchyAndExpression right)
		{
			return right.Or(this);
		}

		internal override SubCubeExpression Or(SubCubeSingleHierarchyAndExpression right)
		{
			return right.Or(this);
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
			return right.Or(this);
		}

		internal override SubCubeExpression Or(SubCubeTrueExpression right)
		{
			// True OR True is True over the union of both types; unlike And, a new node is made
			// even when the types match.
			return new SubCubeTrueExpression(Type.ExtendedBy(right.Type));
		}

		internal override SubCubeExpression Or(SubCubeFalseExpression right)
		{
			// True OR False keeps this True.
			return this;
		}

		#endregion

		#region CompareTo

		protected override int CompareExpressionTo(SubCubeExpression right)
		{
			// Only the runtime type name is compared here, so two True nodes tie at this step
			// whatever hierarchies they cover.
			return LexicalCompareTypeWith(right);
		}

		#endregion
	}
}
