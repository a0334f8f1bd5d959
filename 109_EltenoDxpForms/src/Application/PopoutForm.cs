using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// A borderless window that pops out below a point or a rectangle on the screen (drop-downs,
	/// expression and text area editors). It closes when it loses focus or on Escape unless a
	/// subclass says otherwise, and a subclass can refuse to close.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PopoutForm : Form
	{
		private readonly Form ownerForm;
		private Rectangle target;

		/// <summary>
		/// Creates a pop-out with no owner (for the designer).
		/// </summary>
		protected PopoutForm() : this(null)
		{
		}

		/// <summary>
		/// Creates a pop-out owned by the given form.
		/// </summary>
		protected PopoutForm(Form owner)
		{
			ownerForm = owner;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			KeyPreview = true;
		}

		/// <summary>
		/// The help keyword of the pop-out's content, or null when it has none.
		/// </summary>
		protected virtual string HelpKeyword => null;

		/// <summary>
		/// Shows the pop-out with its top left corner at the screen point.
		/// </summary>
		public void ShowAt(Point location)
		{
			ShowAt(new Rectangle(location, Size.Empty));
		}

		/// <summary>
		/// Shows the pop-out just below the screen rectangle (above it when there is no room
		/// below).
		/// </summary>
		public void ShowAt(Rectangle bounds)
		{
			target = bounds;
			if (Owner == null && ownerForm != null && !ownerForm.IsDisposed)
			{
				Owner = ownerForm;
			}
			PositionOnScreen();
			Show();
			Activate();
		}

		/// <summary>
		/// Places the pop-out below the target given to ShowAt, inside the working area of the
		/// screen holding the target.
		/// </summary>
		protected virtual void PositionOnScreen()
		{
			Rectangle workingArea = Screen.FromRectangle(target).WorkingArea;
			int x = Math.Max(workingArea.Left, Math.Min(target.Left, workingArea.Right - Width));
			int y = target.Bottom;
			if (y + Height > workingArea.Bottom && target.Top - Height >= workingArea.Top)
			{
				y = target.Top - Height;
			}
			Location = new Point(x, Math.Max(workingArea.Top, y));
		}

		/// <summary>
		/// Whether the pop-out closes when it loses focus. True unless overridden.
		/// </summary>
		protected virtual bool CloseOnDeactivate()
		{
			return true;
		}

		/// <summary>
		/// Called when Escape is pressed; the pop-out closes when this returns true (the default).
		/// </summary>
		protected virtual bool OnEscapeClose()
		{
			return true;
		}

		/// <summary>
		/// Called before the pop-out closes; returning false keeps it open. True unless overridden.
		/// </summary>
		protected virtual bool OnPopoutClosing()
		{
			return true;
		}

		/// <inheritdoc />
		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			if (Visible && !IsDisposed && CloseOnDeactivate())
			{
				Close();
			}
		}

		/// <inheritdoc />
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == Keys.Escape)
			{
				if (OnEscapeClose())
				{
					Close();
				}
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		/// <inheritdoc />
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (!e.Cancel && !OnPopoutClosing())
			{
				e.Cancel = true;
			}
		}
	}
}
