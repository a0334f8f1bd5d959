/*
 * Button with a down-arrow image that, when clicked, shows its context menu just below itself.
 * Before the menu shows, it raises DropDownOpening so handlers can fill or cancel it.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	[DoNotUseOutsideAssembly]
	internal sealed class DropDownButton : Button
	{
		readonly ContextMenuStrip contextMenuStrip;
		readonly IContainer components = new Container();

		public DropDownButton()
		{
			Image = Resources.ArrowDown;
			ImageAlign = System.Drawing.ContentAlignment.MiddleRight;

			// The menu is also set as ContextMenuStrip, so a right-click could open it; Opening
			// cancels any showing not started by Click, and Closing clears this flag.
			bool openedViaClick = false;

			contextMenuStrip = new ContextMenuStrip(components);
			contextMenuStrip.Opening += (sender, args) =>
			{
				if (openedViaClick)
				{				
					CancelEventHandler h = DropDownOpening;
					if ( h != null ) h(sender, args);
				}
				else
				{
					args.Cancel = true;
				}
			};
			contextMenuStrip.Closing += (sender, args) =>
			{
				openedViaClick = false;
			};
			Click += (sender, args) =>
			{
				openedViaClick = true;
				contextMenuStrip.Show(this, new System.Drawing.Point(0, Height), ToolStripDropDownDirection.BelowRight);
			};
			ContextMenuStrip = contextMenuStrip;
		}

		[Browsable(true)]
		public event CancelEventHandler DropDownOpening;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
