using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// Represents a drop target with support for drag-and-drop.
	/// </summary>
	internal interface IHierarchicalDropTarget
	{
		/// <summary>
		/// Checks if a drop presented by the drag event arguments is supported.
		/// </summary>
		/// <param name="e">drag-and-drop event arguments
		/// </param>
		/// <returns>
		/// <c>true</c> if the drop is supported; otherwise <c>false</c>
		/// </returns>
		bool AcceptsDrop(DragEventArgs e);

		/// <summary>
		/// Performs a drop presented by the drag event arguments.
		/// </summary>
		/// <param name="e">drag-and-drop event arguments</param>
		void PerformDrop(DragEventArgs e);

		/// <summary>
		/// Handles the case when a drag-and-drop with this drop target as potential target left its control area.
		/// </summary>
		/// <param name="c">control we are currently hovering.</param>
		/// <param name="e">event arguments</param>
		void DragLeave(Control c, EventArgs e);
	}
}
