using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// A combo box control showing a list of items identified by their <see cref="VirtualComboBoxItem.DisplayName"/>.
	/// The control does not have a textbox. It has a button, which when pressed, will show the
	/// items in a popout window.
	/// </summary>
	[DataAccessApi]
	[System.ComponentModel.ToolboxItem(false)]
	public sealed class VirtualComboBox : System.Windows.Forms.Control
	{
		private readonly Image arrowDown;
		private readonly Image arrowDownDisabled;
		private readonly ToolTipWithProvider toolTip;
		
		private VirtualComboBoxPopout popout;
		private VirtualComboBoxItemCollection items;
		private VirtualComboBoxItem selectedItem;
		private int selectedIndex;
		/// <summary>
		/// Set by mouse-down only when no popout is open, so a click made while the popout is open
		/// closes it instead of reopening it.
		/// </summary>
		private bool shouldOpenPopout;
		private bool isMouseOver;
		private bool isMouseDown;
		
		/// <summary>
		/// Event being raised when <see cref="SelectedIndex"/> changes.
		/// </summary>
		public event EventHandler SelectedItemChanged;

		/// <summary>
		/// Initializes a new instance of the VirtualComboBox class.
		/// </summary>
		public VirtualComboBox()
		{
			this.arrowDown = Properties.Resources.ArrowDown;
			// A 25%-opacity copy of the arrow is used when the control is disabled; Dispose frees
			// it along with the original.
			this.arrowDownDisabled = ImageUtility.MakeTransparent(this.arrowDown, 0.25f);
			this.toolTip = new ToolTipWithProvider();
			this.toolTip.Control = this;
			this.toolTip.ProvideToolTip += this.OnProvideToolTip;
			// -1 means nothing is selected, and selectedItem is then null.
			this.selectedIndex = -1;

			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		/// <summary>
		/// Gets or sets the selected item.
		/// </summary>
		public VirtualComboBoxItem SelectedItem
		{
			get { return this.selectedItem; }
			set
			{
				if (value == null)
				{
					this.SelectedIndex = -1;
				}
				else
				{
					var index = -1;
					for (var i = 0; i < this.Items.Count; i++)
					{
						// Items are matched by Name, not by reference, so an equal-named copy
						// selects the item already in the list.
						if (this.Items[i].Name == value.Name)
						{
							index = i;
							break;
						}
					}

					// A value whose Name is not in Items clears the selection to -1.
					this.SelectedIndex = index;
				}
			}
		}

		/// <summary>
		/// Gets or sets the selected index.
		/// When setting <see cref="SelectedIndex"/>,
		/// <see cref="SelectedItemChanged"/> event is raised.
		/// </summary>
		public int SelectedIndex
		{
			get { return this.selectedIndex; }
			set
			{
				if (this.selectedIndex != value)
				{
					this.selectedIndex = value;
					// The index is not checked; any value outside -1..Count-1 throws from the
					// indexer.
					this.selectedItem = value < 0 ? null : this.Items[value];
					if (this.SelectedItemChanged != null)
					{
						this.SelectedItemChanged(this, EventArgs.Empty);
					}
					this.Invalidate();
				}
			}
		}
		/// <summary>
		/// Always returns empty string.
		/// </summary>
		public override string Text
		{
			get { return string.Empty; }
			set { }
		}

		/// <summary>
		/// Gets or sets the collection of items.
		/// </summary>
		public VirtualComboBoxItemCollection Items
		{
			get { return this.items; }
			set
			{
				this.items = value;
				// Replacing the list always clears the selection and raises SelectedItemChanged if
				// an item was selected.
				this.SelectedIndex = -1;
			}
		}

		/// <summary>
		/// Overrides <see cref="Control.SetBoundsCore"/>. Sets the bounds of the control to
		/// the specified location and size. The height is always set to 21.
		/// </summary>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			// Whatever height is requested, the control stays 21 pixels high.
			base.SetBoundsCore(x, y, width, 21, specified);
		}

		/// <summary>
		/// Overrides <see cref="Control.OnPaint"/>.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			PushButtonState state;

			if (!this.Enabled)
			{
				state = PushButtonState.Disabled;
			}
			else if (this.popout != null || this.isMouseDown)
			{
				state = PushButtonState.Pressed;
			}
			else
			{
				state = this.isMouseOver ? PushButtonState.Hot : PushButtonState.Normal;
			}

			// One pixel larger than the control on every side, so the button's own border is
			// clipped off.
			var controlBounds = new Rectangle(-1, -1, this.Width + 2, this.Height + 2);
			var buttonText = this.selectedItem == null ? string.Empty : this.selectedItem.DisplayName;

			var arrowX = controlBounds.Right - SystemInformation.VerticalScrollBarWidth;
			var arrowY = (controlBounds.Height / 2) - (this.arrowDown.Height / 2);
			var arrowBounds = new Rectangle(arrowX, arrowY, this.arrowDown.Width, this.arrowDown.Height);

			var textX = controlBounds.X;
			var textY = controlBounds.Y;
			var textWidth = arrowBounds.X - controlBounds.X;
			var textHeight = controlBounds.Height;
			var textBounds = new Rectangle(textX, textY, textWidth, textHeight);

			ButtonRenderer.DrawButton(e.Graphics, controlBounds, this.Enabled ? this.arrowDown : this.arrowDownDisabled, arrowBounds, this.Focused && this.ShowFocusCues, state);
			TextRenderer.DrawText(e.Graphics, buttonText, this.Font, textBounds, this.Enabled ? this.ForeColor : SystemColors.GrayText, TextFormatFlags.LeftAndRightPadding | TextFormatFlags.VerticalCenter);
		}

		/// <summary>
		/// Overrides <see cref="Control.OnPreviewKeyDown"/>.
		/// </summary>
		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
		{
			base.OnPreviewKeyDown(e);

			var keyCode = e.KeyCode;
			if (keyCode == Keys.Down || keyCode == Keys.F4)
			{
				// Down and F4 are marked as input keys so that focus navigation does not take
				// them, and they open the popout at once.
				e.IsInputKey = true;
				this.shouldOpenPopout = true;
				this.OpenPopout();
			}
		}

		/// <summary>
		/// Overrides <see cref="Control.OnGotFocus(EventArgs)"/>.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			this.Invalidate();
		}

		/// <summary>
		/// Overrides <see cref="Control.OnLostFocus"/>.
		/// </summary>
		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			this.Invalidate();
		}

		/// <summary>
		/// Overrides <see cref="Control.OnMouseEnter"/>.
		/// </summary>
		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			this.isMouseOver = true;
			this.Invalidate();
		}

		/// <summary>
		/// Overrides <see cref="Control.OnMouseLeave"/>.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			this.isMouseOver = false;
			this.Invalidate();
		}

		/// <summary>
		/// Overrides <see cref="Control.OnMouseUp"/>.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left)
			{
				this.isMouseDown = false;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Overrides <see cref="Control.OnMouseClick"/>.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (e.Button == MouseButtons.Left)
			{
				this.OpenPopout();
			}
		}

		/// <summary>
		/// Overrides <see cref="Control.OnMouseDown"/>.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left)
			{
				// Records whether the following click should open the popout; OnMouseClick passes
				// it on through OpenPopout.
				this.shouldOpenPopout = this.popout == null;
				this.isMouseDown = true;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Overrides <see cref="Control.Dispose(bool)"/>.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.arrowDown.Dispose();
				this.arrowDownDisabled.Dispose();
				this.toolTip.Dispose();
			}

			base.Dispose(disposing);
		}

		private void OpenPopout()
		{
			if (this.Items != null && this.shouldOpenPopout)
			{
				this.Focus();

				var form = this.FindForm();
				this.popout = new VirtualComboBoxPopout(form, this.Items, this.SelectedIndex);
				this.popout.Closed += this.PopoutClosed;
				this.popout.Width = this.Width;
				var bounds = this.PointToScreen(new Point(0, this.Height));
				// Uses the screen that holds the form's top-left corner, not the control.
				var screen = Screen.FromPoint(form.Location);

				// make the popout open above
				if (bounds.Y + this.popout.Height > screen.WorkingArea.Height)
				{
					// Moved up by the popout height plus the control height, so the popout ends at
					// the control's top edge.
					bounds.Offset(0, -(this.popout.Height + this.Height));
				}

				this.popout.ShowAt(bounds);
				this.Invalidate();
			}
		}

		private void PopoutClosed(object sender, EventArgs e)
		{
			// The selection is read before the field is cleared; a null item means the popout
			// closed without a choice and the selection is left unchanged.
			var item = this.popout.SelectedItem;

			this.popout = null;
			this.isMouseDown = false;

			if (item != null)
			{
				this.Focus();
				this.SelectedItem = (VirtualComboBoxItem)item;
			}

			this.Invalidate();
		}

		private void OnProvideToolTip(object sender, ProvideToolTipEventArgs e)
		{
			if (this.selectedItem != null)
			{
				e.Tooltip = this.selectedItem.DisplayName;
			}
		}
	}

	/// <summary>
	/// Represents an item in the  <see cref="VirtualComboBoxItemCollection"/>.
	/// </summary>
	[DataAccessApi]
	public abstract class VirtualComboBoxItem : INamedObject, INamable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VirtualComboBoxItem"/> class.
		/// </summary>
		protected VirtualComboBoxItem()
		{
		}

		public abstract string DisplayName { get; }

		/// <summary>
		/// Falls back to <see cref="DisplayName"/>.
		/// </summary>
		public virtual string Name => this.DisplayName;

		/// <summary>
		/// Both interface names give back DisplayName even when Name is overridden.
		/// </summary>
		string INamedObject.Name => this.DisplayName;

		string INamable.Name => this.DisplayName;
	}

	/// <summary>
	/// Represents a collection of <see cref="VirtualComboBoxItem"/> objects.
	/// </summary>
	[DataAccessApi]
	public sealed class VirtualComboBoxItemCollection : IReadOnlyList<VirtualComboBoxItem>
	{
		private readonly List<VirtualComboBoxItem> list;

		/// <summary>
		/// Initializes a new instance of the <see cref="VirtualComboBoxItemCollection"/> class.
		/// </summary>
		public VirtualComboBoxItemCollection(IEnumerable<VirtualComboBoxItem> items)
		{
			// Copied once at construction; later changes to the source sequence are not seen.
			this.list = items.ToList();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VirtualComboBoxItemCollection"/> class.
		/// </summary>
		public VirtualComboBoxItemCollection()
			: this(Enumerable.Empty<VirtualComboBoxItem>())
		{
		}

		public int Count => this.list.Count;

		public VirtualComboBoxItem this[int index] => this.list[index];

		public int FindIndex(Predicate<VirtualComboBoxItem> predicate)
		{
			return this.list.FindIndex(predicate);
		}

		public IEnumerator<VirtualComboBoxItem> GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
