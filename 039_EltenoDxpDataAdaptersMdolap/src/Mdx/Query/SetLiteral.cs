using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Instance of the set constructor expression, e.g. {[A], [B]}
	/// </summary>
	/// <seealso cref="Expression" />
	internal class SetLiteral : Expression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SetLiteral"/> class.
		/// </summary>
		public SetLiteral()
		{
			// Starts empty so visitors and comparisons can iterate Elements without a null check.
			Elements = new List<Expression>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SetLiteral"/> class.
		/// </summary>
		/// <param name="elements">The elements of the set constructor element. The elements are instances of class <see cref="Expression"/>.</param>
		public SetLiteral(IList<Expression> elements)
		{
			// A null list becomes an empty one; a non-null list is kept by reference, so later
			// changes by the caller show up in this node.
			Elements = !ReferenceEquals(elements, null) ? elements : new List<Expression>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SetLiteral"/> class.
		/// </summary>
		public SetLiteral(IEnumerable<Expression> elements)
		{
			// Copies the sequence into a new list, so the caller's source is not shared; a null
			// sequence throws.
			Elements = new List<Expression>(elements);
		}

		/// <summary>
		/// Gets the elements.
		/// </summary>
		public IList<Expression> Elements { get; private set; }

		protected override void AcceptCore(QueryVisitor visitor) { visitor.Visit(this); }

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			// Nodes of different types are ordered by type first; the cast below is only reached
			// when both are SetLiterals.
			var node = LexicalCompareTypeWith(right);
			if (node != 0) { return node; }

			return StructuralCompareTo((SetLiteral)right);
		}

		private int StructuralCompareTo(SetLiteral right)
		{
			// Element order matters here, so {[A], [B]} and {[B], [A]} need not compare equal.
			return MdxCommons.StructuralCompareTo(Elements, right.Elements);
		}
	}
}
