/*
 * Shows the wait cursor on a control for the lifetime of a using block and restores the cursor it
 * replaced when disposed.
 */
using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Automation.JobBuilder
{
	internal partial class JobBuilderForm
	{
		private class WaitCursor : IDisposable
		{
			private readonly Control parent;
            private readonly Cursor oldCursor;
			public WaitCursor(Control parent)
			{
				this.parent = parent;
				this.oldCursor = this.parent.Cursor;
				this.parent.Cursor = Cursors.WaitCursor;
			}

			public void Dispose()
			{
				this.parent.Cursor = this.oldCursor;
			}
		}
	}
}
