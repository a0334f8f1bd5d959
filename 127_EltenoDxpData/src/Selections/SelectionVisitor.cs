using System.Collections.Generic;

namespace Elteno.Dxp.Data.Selections
{
	/// <summary>
	/// Represents a selection visitor that will visit all children of a specified selection.
	/// </summary>
	abstract class SelectionVisitor
	{
		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(IndexSetSelection selection)
		{
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(CombineSelection selection)
		{
			VisitChildren(selection.Children);
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(EmptySelection selection)
		{
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(IntersectSelection selection)
		{
			VisitChildren(selection.Children);
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(NotSelection selection)
		{
			VisitChildren(selection.Child);
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(SelectionWithIndexSet selection)
		{
			// Only the intersected selection is visited. The index set part is not a selection and
			// is not walked.
			VisitChildren(selection.IntersectedSelection);
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(SubtractSelection selection)
		{
			// Both operands are visited in order, first then second.
			VisitChildren(selection.First, selection.Second);
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(WhereSelection selection)
		{
			// Where selections have no structural children. Only their named selections are
			// visited, and the clause text itself is not.
			foreach (var selectionPair in selection.NamedSelections)
			{
				selectionPair.Value.Accept(this);
			}
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(XorSelection selection)
		{
			VisitChildren(selection.First, selection.Second);
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(FullSelection selection)
		{
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(GhostSelection selection)
		{
			VisitChildren(selection.Child);
		}

		/// <summary>
		/// Visits the specified selection.
		/// </summary>
		/// <param name="selection">The selection statement to visit.</param>
		public virtual void Visit(InvalidSelection selection)
		{
			// An invalid selection is traversed through its fallback, so visitors see the
			// selection that would be used in its place.
			VisitChildren(selection.FallbackSelection);
		}

		private void VisitChildren(IEnumerable<Selection> children)
		{
			foreach (Selection child in children)
			{
				child.Accept(this);
			}
		}

		private void VisitChildren(params Selection[] children)
		{
			foreach (Selection child in children)
			{
				child.Accept(this);
			}
		}
	}
}
