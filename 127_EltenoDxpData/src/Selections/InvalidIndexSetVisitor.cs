namespace Elteno.Dxp.Data.Selections
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Used to detect if the supplied <see cref="IndexSetSelection"/> is invalid because of missmatching rowcount to datatable.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class InvalidIndexSetVisitor : SelectionVisitor
	{
		private readonly DataTable dataTable;
		private bool isInvalid;

		/// <summary>
		/// Creates an <see cref="InvalidIndexSetVisitor"/> instance verifying that a selection is built in accordance with the supplied data table.
		/// </summary>
		/// <param name="dataTable">A <see cref="DataTable"/> to use to verify that any selection supplied to instance is built in accordance to.</param>
		public InvalidIndexSetVisitor(DataTable dataTable)
		{
			this.dataTable = dataTable;
		}

		internal bool IsInvalid
		{
			get { return this.isInvalid; }
		}

		/// <summary>
		/// Visits an <see cref="IndexSetSelection"/>-
		/// </summary>
		/// <param name="selection">Selection to visit.</param>
		public override void Visit(IndexSetSelection selection)
		{
			base.Visit(selection);
			// Any index set whose size differs from the table's row count marks the whole visited
			// tree as invalid. The flag is never reset, so use a new visitor for each check.
			if (selection.InternalIndexSet.Capacity != this.dataTable.RowCount)
			{
				this.isInvalid = true;
			}
		}
	}
}
