using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// Button that shows a context menu when clicked.
	/// </summary>
	[DataAccessApi]
	[ToolboxItem(true)]
	[Description("Button that shows a context menu when clicked.")]
	public sealed class MenuButton : Button
	{
		ContextMenuStrip menu;
		MenuState menuState;

		/// <summary>
		/// Creates a new instance of the <see cref="MenuButton"/> class.
		/// </summary>
		public MenuButton()
		{
			// The drop-down arrow is fixed. Image is hidden from the designer and never
			// serialized, so this default always applies.
			Image = Resources.ArrowDown;
			ImageAlign = ContentAlignment.MiddleRight;
		}

		/// <summary>
		/// Gets or sets the Context menu to be opened.
		/// </summary>
		[DefaultValue(null)]
		public ContextMenuStrip Menu
		{
			get { return menu;}
			set
			{
				if (value != menu)
				{
					if(menu != null)
					{
						menu.Closed -= OnMenuClosed;
					}

					menu = value;
					if(menu != null)
					{
						menu.Closed += OnMenuClosed;
					}
				}
			}
		}

		/// <summary>
		/// Not used. Always shows default value.
		/// </summary>
		[Browsable(false)]
		public new Image Image
		{
			get { return base.Image; }
			set { base.Image = value; }
		}

		/// <summary>
		/// Not used. Always shows default value.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(typeof(ContentAlignment), "MiddleRight")]
		public new ContentAlignment ImageAlign
		{
			get { return base.ImageAlign; }
			set { base.ImageAlign = value; }
		}

		/// <summary>
		/// Used to prevent Image from being serialized.
		/// </summary>
		public new bool ShouldSerializeImage()
		{
			return false;
		}

		/// <inheritdoc />
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);

			// A click on the button while the menu is open closes the menu. OnMouseDown then
			// changes the state to ClosedByCurrentClick, which keeps this click from reopening the
			// menu.
			if (menuState == MenuState.Closed)
			{
				// Shows the menu just under the button's bottom-left corner.
				menu.Show(this, new Point(1, Height - 1));
				menuState = MenuState.Open;
			}
		}

		/// <inheritdoc />
		protected override void OnMouseDown(MouseEventArgs mevent)
		{
			base.OnMouseDown(mevent);

			if (menuState == MenuState.Open)
			{
				menuState = MenuState.ClosedByCurrentClick;
			}
		}

		/// <inheritdoc />
		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			base.OnMouseUp(mevent);

			// The click has finished, so the next click may open the menu again.
			if (menuState == MenuState.ClosedByCurrentClick)
			{
				menuState = MenuState.Closed;
			}
		}

		void OnMenuClosed(object sender, ToolStripDropDownClosedEventArgs toolStripDropDownClosedEventArgs)
		{
			// The state change is deferred until the pending mouse messages have been handled.
			// OnMouseDown must still see Open when the menu closes because of a click on this
			// button.
			BeginInvoke(new Action(() =>
			{
				if (menuState == MenuState.Open)
				{
					menuState = MenuState.Closed;
				}
			}));
		}

		enum MenuState
		{
			Closed,
			Open,
			ClosedByCurrentClick,
		}
	}
}
