/*
 * Event data that carries one library entry a user chose, exposed read-only through SelectedEntry.
 */
using System;

using Elteno.Dxp.Framework.Library;


namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
	internal class SelectedEntryEventArgs : EventArgs
	{

		private readonly LibraryEntry selectedEntry;

		internal SelectedEntryEventArgs(LibraryEntry selectedEntry)
		{
			this.selectedEntry = selectedEntry;
		}

		public LibraryEntry SelectedEntry => selectedEntry;
	}
}
