/*
 * An abstract WinForms strip of drop-down buttons, laid out in a row or a column, that accepts
 * drag-and-drop, shows drop feedback and opens per-button menus. Subclasses supply the buttons
 * through RebuildButtons and AddButton, build the menus, and decide what a drop does. Changing
 * Vertical or Centered only sets a rebuild flag; the rebuild and layout happen on the next paint
 * or preferred-size query. Buttons live in a DropDownButtonHost, which also gets the tray's focus,
 * key and mouse input first. Each button's Tag holds an int index that is used in hit tests,
 * highlights and menu calls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// TrayControl
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class TrayControl : UserControl, IHierarchicalDropTarget
	{
		/// <summary>
		/// Value dropIndex may hold besides a button's Tag; DrawDropHighlight then draws at the
		/// last button instead of looking one up.
		/// </summary>
		public const int MultipleColumnsMarker = -2;

		private bool showBorder;
		private bool rebuildNeeded;
		private bool vertical, centered;
		private ExternalEventManager eventManager;
		private ButtonColorScheme buttonColorScheme;

		/// <summary>
		/// Gap in pixels between neighbouring buttons in both layouts, and also the thickness of
		/// the insert bar drawn while dragging.
		/// </summary>
		private int spacing = 3;

		protected ContextMenuStrip contextMenu;
		protected DropDownButtonHost host;

		/// <summary>
		/// Tag value for the add button. The hit tests skip tags of -1, and button_ShowDropMenu
		/// maps any negative tag to the last item position.
		/// </summary>
		protected const int addButtonTag = -1;
		protected const string addButtonText = "+";

		protected DropAction dropAction;
		/// <summary>
		/// Tag value of the button under the current drop target, or -1 for no highlight. It is
		/// read by DrawDropHighlight and handed to PerformDropCore.
		/// </summary>
		protected int dropIndex = -1;

		private Color dropHighlightColor = Color.FromArgb(51, 51, 51);
		private Color borderColor = Color.FromArgb(51, 51, 51);

		/// <summary>
		/// Chosen in the constructor; it picks which colour scheme SetButtonColor creates on its
		/// first call.
		/// </summary>
		private bool controlStyle;

		/// <summary>
		/// Result of a drag hit test. Here index is the hit button's Tag value, not its position in
		/// host.Items; -1 means no button was hit.
		/// </summary>
		protected class DragHitTestResult
		{
			public int index = -1;
			public DragDropHighlightStatus status;

			public DragHitTestResult(int index, DragDropHighlightStatus status)
			{
				this.index = index;
				this.status = status;
			}
		}

		public Color BorderColor
		{
			get { return borderColor; }
			set
			{
				borderColor = value;
				Invalidate();
			}
		}

		public bool ShowBorder
		{
			get { return showBorder; }
			set
			{
				showBorder = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The setter only marks a rebuild and does not invalidate, so the new orientation appears
		/// on the next OnPaint or GetPreferredSize, both of which call HandleRebuild.
		/// </summary>
		public bool Vertical
		{
			get { return vertical; }
			set
			{
				vertical = value;
				rebuildNeeded = true;
			}
		}

		public bool Centered
		{
			get { return centered; }
			set
			{
				centered = value;
				rebuildNeeded = true;
			}
		}

		/// <summary>
		/// The drag overrides are sealed so all drag traffic goes through DragDropHelper;
		/// subclasses change drop behaviour through AcceptsDropCore and PerformDropCore.
		/// </summary>
		protected override sealed void OnDragOver(DragEventArgs dragEvent)
		{
			DragDropHelper.DispatchDragOver(this, dragEvent);
		}

		protected override sealed void OnDragLeave(EventArgs e)
		{
			// The highlight is cleared before dispatching so a drag that leaves the tray does not
			// leave a stale marker painted.
			ClearDropHighlight();
			DragDropHelper.DispatchDragLeave(this, e);
			base.OnDragLeave(e);
		}

		protected override sealed void OnDragDrop(DragEventArgs drgevent)
		{
			DragDropHelper.DispatchDragDrop(this, drgevent);
		}

		public bool AcceptsDrop(DragEventArgs dragEvent)
		{
			return AcceptsDropCore(dragEvent);
		}

		public void PerformDrop(DragEventArgs dragEvent)
		{
			// The index is copied first because ClearDropHighlight resets the field to -1; without
			// the copy PerformDropCore would always receive -1.
			int dropIndex = this.dropIndex;
			ClearDropHighlight();
			PerformDropCore(dragEvent, dropIndex);
			// The base call comes after the subclass has handled the drop, so DragDrop listeners
			// see the finished change.
			base.OnDragDrop(dragEvent);
		}

		/// <summary>
		/// Left empty on purpose; leave handling is done in OnDragLeave, which clears the highlight
		/// itself.
		/// </summary>
		void IHierarchicalDropTarget.DragLeave(Control c, EventArgs e)
		{
		}

		protected enum DragDropHighlightStatus
		{
			Before,
			OnBefore,
			OnAfter,
			After,
			/// <summary>The centre of a button, checked by trays whose hit test has a centre zone.</summary>
			OnCenter
		}

		protected DragHitTestResult DragHitTest(Point point)
		{
			if (Vertical)
			{
				return DragHitTestVertically(point);
			}
			return DragHitTestHorizontally(point);
		}

		/// <summary>
		/// Buttons are stacked from the bottom up, so item 0 is lowest, and the scan moves up the
		/// tray. For a button with Top 50 and Height 30 (debug = 10): Y = 75 is above 70, giving
		/// Before; Y = 66 is above 65, giving OnBefore; Y = 62 gives OnAfter; Y = 55 gives After. A
		/// point at or above Y = 50 goes on to the next, higher button.
		/// </summary>
		private DragHitTestResult DragHitTestVertically(Point point)
		{
			var result = new DragHitTestResult(-1, DragDropHighlightStatus.Before);
			if (host.Items.Count == 0)
			{
				return result;
			}

			int debug = 10;

			for (int ix = 0; ix < host.Items.Count; ix++)
			{
				var button = host.Items[ix];
				int realIndex = -1;
				if (button.Tag != null)
				{
					realIndex = (int) button.Tag;
				}
				// Buttons with no tag or tag -1, such as the add button, cannot be drop targets
				// and are skipped.
				if (realIndex == -1)
				{
					continue;
				}

			    if (point.Y > (button.Bounds.Bottom - debug))
			    {
					return new DragHitTestResult(realIndex, DragDropHighlightStatus.Before);
			    }
			    if (point.Y > (button.Bounds.Top + debug))
			    {
			        if (point.Y > ((button.Bounds.Top + (button.Bounds.Height / 2))))
			        {
			            return new DragHitTestResult(realIndex, DragDropHighlightStatus.OnBefore);
			        }
			        return new DragHitTestResult(realIndex, DragDropHighlightStatus.OnAfter);
			    }
			    if (point.Y > button.Bounds.Top)
			    {
			        return new DragHitTestResult(realIndex, DragDropHighlightStatus.After);
			    }
			}
		    // No button matched. With more than one item the result is position Count - 2 with
		    // After; for example, 4 items give index 2. Otherwise it is index 0 with Before.
		    if (host.Items.Count > 1)
			{
				return new DragHitTestResult(host.Items.Count - 2, DragDropHighlightStatus.After);
			}
			return new DragHitTestResult(0, DragDropHighlightStatus.Before);
		}

		/// <summary>
		/// Same zones as the vertical test, but along X from the left. For Left 10 and Width 60
		/// (debug = 10): X = 15 gives Before, X = 30 gives OnBefore (the midpoint is 40), X = 50
		/// gives OnAfter, and X = 65 gives After. X at or past 70 goes on to the next button.
		/// </summary>
		private DragHitTestResult DragHitTestHorizontally(Point point)
		{
			var result = new DragHitTestResult(-1, DragDropHighlightStatus.Before);
			if (host.Items.Count == 0)
			{
				return result;
			}

			int debug = 10;

			for (int ix = 0; ix < host.Items.Count; ix++)
			{
				var button = host.Items[ix];
				int realIndex = -1;
				if (button.Tag != null)
				{
					realIndex = (int) button.Tag;
				}
				if (realIndex == -1)
				{
					continue;
				}

			    if (point.X < (button.Bounds.Left + debug))
			    {
					return new DragHitTestResult(realIndex, DragDropHighlightStatus.Before);
			    }
			    if (point.X < (button.Bounds.Right - debug))
			    {
			        if (point.X < ((button.Bounds.Left + (button.Bounds.Width / 2))))
			        {
			            return new DragHitTestResult(realIndex, DragDropHighlightStatus.OnBefore);
			        }
			        return new DragHitTestResult(realIndex, DragDropHighlightStatus.OnAfter);
			    }
			    if (point.X < button.Bounds.Right)
			    {
			        return new DragHitTestResult(realIndex, DragDropHighlightStatus.After);
			    }
			}
		    if (host.Items.Count > 1)
			{
				return new DragHitTestResult(host.Items.Count - 2, DragDropHighlightStatus.After);
			}
			return new DragHitTestResult(0, DragDropHighlightStatus.Before);
		}

		protected abstract bool AcceptsDropCore(DragEventArgs dragEvent);

		protected abstract void PerformDropCore(DragEventArgs dragEvent, int dropIndex);

		protected void ClearDropHighlight()
		{
			dropIndex = -1;
			Invalidate();
		}

		/// <summary>
		/// HandleRebuild runs first so the size reflects any pending orientation or content change.
		/// Item sizes are summed along the main axis and the largest is taken across it, then
		/// Padding is added; spacing is not counted. Vertical example: items 40x20 and 60x25 with
		/// Padding 2 give 64x49.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize)
		{
			HandleRebuild();

			// With no buttons the current size is kept rather than shrinking to zero. This check
			// comes before the Visible check.
			if (host.Items.Count == 0)
			{
				return Size;
			}
			if (!Visible)
			{
				return Size.Empty;
			}

			Size preferredSize = Size.Empty;

			if (Vertical)
			{
				for (int ix = 0; ix < host.Items.Count; ix++)
				{
					Size itemSize = host.Items[ix].GetPreferredSize(proposedSize);

					preferredSize.Height += itemSize.Height;
					preferredSize.Width = Math.Max(itemSize.Width, preferredSize.Width);
				}

				preferredSize.Width = preferredSize.Width + this.Padding.Horizontal;
				preferredSize.Height = preferredSize.Height + this.Padding.Vertical;

				return preferredSize;
			}
			for (int ix = 0; ix < host.Items.Count; ix++)
			{
				Size itemSize = host.Items[ix].GetPreferredSize(proposedSize);

				preferredSize.Height = Math.Max(itemSize.Height, preferredSize.Height);
				preferredSize.Width += itemSize.Width;
			}

			preferredSize.Width = preferredSize.Width + this.Padding.Horizontal;
			preferredSize.Height = preferredSize.Height + this.Padding.Vertical;

			return preferredSize;
		}

		/// <summary>
		/// Buttons are repositioned on every resize because both layouts measure against
		/// ClientRectangle.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			LayoutButtons();
			base.OnSizeChanged(e);
		}

		protected ExternalEventManager EventManager
		{
			get { return eventManager; }
		}

		protected void UpdateAll()
		{
			UpdateAll(true);
		}

		/// <summary>
		/// Rebuilds, lays out and repaints every time, whatever rebuildNeeded says, and leaves that
		/// flag as it is.
		/// </summary>
		protected void UpdateAll(bool setToolTip)
		{
			using (Timing.BeginBlock("TrayControl.UpdateAll"))
			{
				RebuildButtons(setToolTip);
				LayoutButtons();
				Invalidate();
			}
		}

		/// <summary>
		/// Returns true only when a pending rebuild was carried out. It clears rebuildNeeded so
		/// later paints skip the work until Vertical or Centered changes again.
		/// </summary>
		private bool HandleRebuild()
		{
			if (!rebuildNeeded)
			{
			    return false;
			}
			using(Timing.BeginBlock("TrayControl.HandleRebuild"))
			{
			    RebuildButtons(true);
			    LayoutButtons();
			    rebuildNeeded = false;
                return true;
			}
		}

		protected void AddButton(DropDownButton button, EventHandler buttonBeginDragHandler)
		{
			// The default overload wires in this class's own drop-menu and context-menu handlers.
			AddButton(button, new EventHandler(button_ShowDropMenu), new EventHandler(button_ShowContextMenu), buttonBeginDragHandler);
		}

		protected void AddButton(DropDownButton button, EventHandler dropMenuHandler, EventHandler contextMenuHandler, EventHandler buttonBeginDragHandler)
		{
			button.ShowDropMenu += dropMenuHandler;
			button.ShowContextMenu += contextMenuHandler;
			button.TooltipChanged += button_TooltipChanged;
			// The full text is kept in UntruncatedText before the shown text is newline-escaped
			// and limited to 50 characters.
			button.UntruncatedText = button.Text;
            button.Text = TextHelper.LimitLength(TextHelper.EscapeNewlines(button.Text), 50);

			// A drag handler is attached only to draggable buttons, and only when a handler was
			// supplied.
			if (button.Draggable && buttonBeginDragHandler != null)
			{
				button.BeginDrag += buttonBeginDragHandler;
			}

			host.AddItem(button);
		}

		private ButtonColorScheme CreateColorScheme()
		{
			if (controlStyle)
			{
				return new ControlStyleButtonColorScheme();
			}
			return new VisualizationHostedButtonColorScheme();
		}

		/// <summary>
		/// The scheme is created on first use and cached. Valid buttons get the Normal and
		/// Highlight colours; invalid ones get Error and ErrorHighlight for the same two states.
		/// </summary>
		protected void SetButtonColor(DropDownButton button, bool valid)
		{
			if (buttonColorScheme == null)
			{
				buttonColorScheme = CreateColorScheme();
			}

			if (valid)
			{
				button.SetColors(DropDownButton.ButtonState.Normal,
				                 buttonColorScheme.Normal.Background,
				                 buttonColorScheme.Normal.BackgroundLight,
				                 buttonColorScheme.Normal.Foreground,
				                 buttonColorScheme.Normal.Separator);
				
				button.SetColors(DropDownButton.ButtonState.Highlighted,
				                 buttonColorScheme.Highlight.Background,
				                 buttonColorScheme.Highlight.BackgroundLight,
				                 buttonColorScheme.Highlight.Foreground,
				                 buttonColorScheme.Highlight.Separator);
			}
			else
			{
				button.SetColors(DropDownButton.ButtonState.Normal,
								 buttonColorScheme.Error.Background,
								 buttonColorScheme.Error.BackgroundLight,
								 buttonColorScheme.Error.Foreground,
								 buttonColorScheme.Error.Separator);
                
				button.SetColors(DropDownButton.ButtonState.Highlighted,
								 buttonColorScheme.ErrorHighlight.Background,
								 buttonColorScheme.ErrorHighlight.BackgroundLight,
								 buttonColorScheme.ErrorHighlight.Foreground,
								 buttonColorScheme.ErrorHighlight.Separator);
			}
		}

		protected void LayoutButtons()
		{
			if (host.Items.Count < 1)
			{
				return;
			}

			if (Vertical)
			{
				LayoutButtonsVertically();
			}
			else
			{
				LayoutButtonsHorizontally();
			}
		}

		/// <summary>
		/// Stacks buttons upward from the bottom inner edge, each at its preferred size, then
		/// centres them or shrinks them. Example: client height 100, Padding 2, two 30-pixel
		/// buttons, spacing 3. y starts at 98, the first button spans 68–98 and y becomes 65, the
		/// second spans 35–65 and y becomes 32. That leaves extraSpace = 30, which includes the
		/// trailing spacing.
		/// </summary>
		private void LayoutButtonsVertically()
		{
			int left = ClientRectangle.Left + Padding.Left;
			int y = ClientRectangle.Bottom - Padding.Bottom;

			foreach (var button in host.Items)
			{
				Size itemSize = button.GetPreferredSize(ClientRectangle.Size);
				button.Bounds = new Rectangle(new Point(left, y - itemSize.Height), itemSize);
				y -= itemSize.Height + spacing;
			}

			int extraSpace = y - Padding.Top;

			if (centered && extraSpace > 0)
			{
				//center
				foreach (var button in host.Items)
				{
					Rectangle r = button.Bounds;
					// With Centered set, every button moves up by half the spare space; in the
					// example above that is 15 pixels.
					r.Offset(0, -extraSpace/2);
					button.Bounds = r;
				}
			}

			if (extraSpace < 0)
			{
				//cannot fit all buttons - shrink
				int[] strechableSpace = new int[host.Items.Count];
				for (int ix = 0; ix < host.Items.Count; ix++)
				{
					// Each button can give up its height above 20 pixels. These amounts, with the
					// overflow, go to ButtonShrinkAlgorithm, and the per-button reductions it
					// returns are applied below.
					strechableSpace[ix] = host.Items[ix].Bounds.Height - 20;
				}

				var shrinkage = ButtonShrinkAlgorithm.ShrinkLayout(strechableSpace, -extraSpace);
				// The stack is rebuilt from the bottom so the reduced heights keep the buttons
				// spaced without gaps or overlap.
				y = ClientRectangle.Bottom - Padding.Bottom;
				for (int ix = 0; ix < host.Items.Count; ix++)
				{
					Rectangle bounds = host.Items[ix].Bounds;
					bounds.Height -= shrinkage[ix];
					bounds.Y = y - bounds.Height;
					y -= bounds.Height + spacing;

					host.Items[ix].Bounds = bounds;
				}
			}
		}

		/// <summary>
		/// Places buttons left to right from a fixed 4-pixel start, not Padding.Left. Example:
		/// width 200, Padding 2, buttons 50 and 60 wide, spacing 3. x goes 4 to 57 to 120, so
		/// extraSpace = 200 - 2 - 120 = 78 and centring shifts each button right by 39.
		/// </summary>
		private void LayoutButtonsHorizontally()
		{
			int margin = 4;
			int x = margin;

			foreach (var button in host.Items)
			{
				Size itemSize = button.GetPreferredSize(ClientRectangle.Size);
				button.Bounds = new Rectangle(new Point(x, Padding.Top), itemSize);
				x += itemSize.Width + spacing;
			}

			int extraSpace = ClientRectangle.Right - Padding.Right - x;

			if (centered && extraSpace > 0)
			{
				// center
				foreach (var button in host.Items)
				{
					Rectangle r = button.Bounds;
					r.Offset(extraSpace / 2, 0);
					button.Bounds = r;
				}
			}

			if (extraSpace < 0)
			{
				//cannot fit all buttons - shrink
				int[] strechableSpace = new int[host.Items.Count];
				for (int ix = 0; ix < host.Items.Count; ix++)
				{
					// As in the vertical layout, only width above 20 pixels per button is offered
					// for shrinking.
					strechableSpace[ix] = host.Items[ix].Bounds.Width -20;
				}
				var shrinkage = ButtonShrinkAlgorithm.ShrinkLayout(strechableSpace, -extraSpace);
				for (int ix = 0; ix < host.Items.Count; ix++)
				{
					Rectangle bounds = host.Items[ix].Bounds;
					bounds.Width -= shrinkage[ix];
					// Here margin serves as the running x position while the narrowed buttons are
					// placed again from the left.
					bounds.X = margin;
					margin += bounds.Width + spacing;
					host.Items[ix].Bounds = bounds;
				}
			}
		}

		/// <summary>
		/// Maps a Tag value to the button's position in host.Items, or -1 when no button carries
		/// that tag.
		/// </summary>
		private int ButtonIndexFromCollectionIndex(int index)
		{
			for (int ix = 0; ix < host.Items.Count; ix++)
			{
				if ((int) host.Items[ix].Tag == index)
				{
					return ix;
				}
			}
			return -1;
		}

		protected static void ClearContextMenu(ContextMenuStrip contextMenu)
		{
			ContextMenuUtilities.DisposeMenuContents(contextMenu);
		}

		/// <summary>
		/// The old items are disposed before the menu is rebuilt. The menu is shown at the cursor
		/// only if BuildContextMenu added something, so an empty menu never pops up. OnMouseUp
		/// passes -1 for a click on the tray background.
		/// </summary>
		protected void ShowContextMenu(int index)
		{
			if (contextMenu.Enabled)
			{
				ClearContextMenu(contextMenu);
				contextMenu.SuspendLayout();

				BuildContextMenu(contextMenu, index);

				contextMenu.ResumeLayout();
				if (contextMenu.Items.Count > 0)
				{
					contextMenu.Show(MousePosition);
				}
			}
		}

		protected virtual void DoCommand(Executor executor)
		{
		}

		private void button_ShowDropMenu(object sender, EventArgs e)
		{
			var button = (DropDownButton) sender;
			if (!(button.Tag is int))
			{
				return;
			}
			var index = (int) button.Tag;
			// A negative tag, such as the add button's -1, is turned into the last position; with
			// 5 items that gives 4.
			if (index < 0)
			{
				index = host.Items.Count - 1;
			}
			OnShowDropMenu(button, index);
		}

		protected virtual void OnShowDropMenu(DropDownButton button, int index)
		{
			if (!contextMenu.Enabled)
			{
				return;
			}

			ClearContextMenu(contextMenu);
			contextMenu.SuspendLayout();

			BuildDropDownMenu(contextMenu, index);

			contextMenu.ResumeLayout();

		    // A vertical tray opens the menu to the right of the button; a horizontal one opens it
		    // below the button's left edge.
		    if (Vertical)
		    {
				contextMenu.Show(this, new Point(button.Bounds.Right, button.Bounds.Top), ToolStripDropDownDirection.Right);
		    }
		    else
		    {
		        contextMenu.Show(this, new Point(button.Bounds.Left, button.Bounds.Bottom), ToolStripDropDownDirection.BelowRight);
		    }

			OnContextMenuShown(contextMenu);
		}

		protected virtual void OnContextMenuShown(ContextMenuStrip contextMenuStrip)
		{
		}

		private void button_ShowContextMenu(object sender, EventArgs e)
		{
			var button = (DropDownButton) sender;
			var index = (int) button.Tag;

			ShowContextMenu(index);
		}

		private void button_TooltipChanged(object sender, EventArgs e)
		{
			var tooltip = (sender as DropDownButton).Tooltip;
			// Long tooltips are cut to 500 characters plus an ellipsis. The tooltip is set on the
			// tray control, not on the button.
			if (tooltip.Length > 500)
			{
				tooltip = tooltip.Substring(0, 500) + "...";
			}
			toolTip.SetToolTip(this, tooltip);
		}
		
		protected abstract void RebuildButtons(bool setTooltip);

		protected abstract void BuildContextMenu(ContextMenuStrip contextMenu, int index);

		protected abstract void BuildDropDownMenu(ContextMenuStrip contextMenu, int buttonIndex);

		protected override void OnGotFocus(EventArgs e)
		{
			host.GotFocus();
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			host.LostFocus();
			base.OnLostFocus(e);
		}

		/// <summary>
		/// In the key and mouse overrides the host sees input first, and a true result means it
		/// consumed it, so the base handling is skipped.
		/// </summary>
		protected override bool ProcessTabKey(bool forward)
		{
			if (host.ProcessTabKey(forward))
			{
				return true;
			}
			return base.ProcessTabKey(forward);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (host.ProcessCmdKey(keyData))
			{
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (host != null && host.OnKeyDown(e))
			{
				return;
			}
			base.OnKeyDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (host.OnMouseMove(e))
			{
				return;
			}

			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			host.OnMouseLeave();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// The tray takes focus before the host handles the click, so keyboard input after a
			// click reaches the host.
			Select();			
			if (host.OnMouseDown(e))
			{
				return;
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (host.OnMouseUp(e))
			{
				return;
			}
			// A right-click the host did not consume opens the tray-wide context menu with index
			// -1.
			if (e.Button == MouseButtons.Right)
			{
				ShowContextMenu(-1);
				return;
			}
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
		    if (!this.CanPaintDocumentModel())
		    {
		        return;
		    }

		    e.Graphics.ConfigureTextRenderingHint();
			// A pending rebuild is applied before drawing, so changes to Vertical or Centered show
			// on this paint.
			HandleRebuild();

			e.Graphics.Clear(BackColor);

			if (showBorder)
			{
				// Width and height are reduced by one because DrawRectangle draws the right and
				// bottom edges one pixel beyond the given size.
				Rectangle p = ClientRectangle;
				p.Height -= 1;
				p.Width -= 1;
				using (Pen pen = new Pen(borderColor))
				{
					e.Graphics.DrawRectangle(pen, p);
				}
			}

			// The highlight is drawn before the buttons, so buttons paint over it and only the
			// parts outside them show.
			DrawDropHighlight(e.Graphics);
			host.Paint(e.Graphics);

			if (!Enabled)
			{
				// A disabled tray is washed over with BackColor at alpha 127. When there is a
				// border, the area is inset by one pixel so the border stays solid.
				Rectangle p = e.ClipRectangle;

				if (showBorder)
				{
					p.X += 1;
					p.Y += 1;
					p.Width -= 2;
					p.Height -= 2;
				}

				using (SolidBrush brush = new SolidBrush(Color.FromArgb(127, BackColor)))
				{
					e.Graphics.FillRectangle(brush, p);
				}
			}
		}

		private void DrawDropHighlight(Graphics g)
		{
			// Nothing is drawn for negative indexes other than MultipleColumnsMarker, which
			// includes the cleared value -1.
			if (dropIndex < 0 && dropIndex != MultipleColumnsMarker)
			{
				return;
			}

			int buttonIndex = ButtonIndexFromCollectionIndex(dropIndex);
			if (buttonIndex >= 0)
			{
                // Merge draws a filled box around the target button and Insert draws a bar; any
                // other drop action draws nothing for a found button.
                if (dropAction == DropAction.Merge)
				{
					DrawDropHighlight(g, buttonIndex, DragDropHighlightStatus.OnAfter);
					return;
				}
                if (dropAction == DropAction.Insert)
					{
						DrawDropHighlight(g, buttonIndex, DragDropHighlightStatus.Before);
						return;
					}
                
				return;
			}

			// We have a marker for multiple rows in this location, indicating that a new row will be add at the end of the
			// drop zone.
			if ((int) host.Items[host.Items.Count - 1].Tag < 0)
			{
				DrawDropHighlight(g, host.Items.Count - 1, DragDropHighlightStatus.Before);
			}
			else
			{
				DrawDropHighlight(g, host.Items.Count - 1, DragDropHighlightStatus.After);
			}
		}

		private void DrawDropHighlight(Graphics g, int buttonIndex, DragDropHighlightStatus status)
		{
			Rectangle rect = host.Items[buttonIndex].Bounds;
			// The On statuses draw a rounded box grown by 2 pixels on each side; Before and After
			// draw a bar as thick as spacing.
			if (status == DragDropHighlightStatus.OnAfter || status == DragDropHighlightStatus.OnBefore)
            {
				rect.Inflate(2, 2);
				using (SolidBrush brush = new SolidBrush(dropHighlightColor))
                {
					FillRoundRectangle(g, brush, dropHighlightColor, rect, 2);
                }
            }
            else
            {
				//draw insert bar
			    if (Vertical)
			    {
			        // In the bottom-up vertical stack, Before is the lower side, so the bar sits
			        // just below the button; After places it above.
			        if (status == DragDropHighlightStatus.Before)
			        {
			            DrawInsertBar(g, new Rectangle(rect.Left, rect.Bottom, rect.Width, spacing));
			        }
			        else
			        {
                        DrawInsertBar(g, new Rectangle(rect.Left, rect.Top - this.Margin.Top, rect.Width, spacing));
			        }
			    }
			    else
			    {
			        if (status == DragDropHighlightStatus.Before)
			        {
                        DrawInsertBar(g, new Rectangle(rect.Left - this.Margin.Left + 1, rect.Top, spacing, rect.Height));
			        }
			        else
			        {
                        DrawInsertBar(g, new Rectangle(rect.Right + 1, rect.Top, spacing, rect.Height));
			        }
			    }
            }
		}

		private void DrawInsertBar(Graphics g, Rectangle rectangle)
		{
			using (Brush b = new SolidBrush(dropHighlightColor))
			{
				g.FillRectangle(b, rectangle);
			}
		}

		/// <summary>
		/// The diameter is clamped to the rectangle's smaller side; a 40x20 rectangle with radius 2
		/// gets diameter 4. A diameter of zero or less gives a path of two horizontal lines, closed
		/// into a plain rectangle.
		/// </summary>
		private static System.Drawing.Drawing2D.GraphicsPath CreateRoundRectangle(RectangleF rect, int cornerRadius)
		{
			// Make sure corner radius isn't larger than the image.
			float dia = Math.Min(Math.Min(rect.Width, rect.Height), cornerRadius * 2);

			// Create a GraphicsPath object and add lines and arcs to it.
			var path = new System.Drawing.Drawing2D.GraphicsPath();
            if (dia <= 0)
            {
				path.AddLine(rect.Left, rect.Top, rect.Right, rect.Top);
				path.AddLine(rect.Right, rect.Bottom, rect.Left, rect.Bottom);
            }
            else
            {
				path.AddArc(rect.Left, rect.Top, dia, dia, 180, 90);
				path.AddArc(rect.Right - dia, rect.Top, dia, dia, 270, 90);
				path.AddArc(rect.Right - dia, rect.Bottom - dia, dia, dia, 0, 90);
				path.AddArc(rect.Left, rect.Bottom - dia, dia, dia, 90, 90);
            }
			path.CloseFigure();
			return path;
		}
		
		private static void FillRoundRectangle(Graphics g, Brush brush, Color outlineColor, RectangleF rectangle, int cornerRadius)
		{
			// The path is one pixel smaller in each direction so the outline stays inside the
			// given rectangle.
			using (var pen = new Pen(outlineColor))
			using (var path = CreateRoundRectangle(new RectangleF(rectangle.X, rectangle.Y, rectangle.Width-1, rectangle.Height-1), cornerRadius))
			{
				g.FillPath(brush, path);
				g.DrawPath(pen, path);
			}
		}

		#region Nested type: ButtonColors

		/// <summary>
		/// Immutable set of the four colours SetButtonColor passes to DropDownButton.SetColors for
		/// one button state.
		/// </summary>
		protected class ButtonColors
		{
			private readonly Color backgroundLight;
			private readonly Color background;
			private readonly Color foreground;
			private readonly Color separator;

			public Color Background
			{
				get { return background; }
			}

			public Color BackgroundLight
			{
				get { return backgroundLight; }
			}

			public Color Foreground
			{
				get { return foreground; }
			}

			public Color Separator
			{
				get { return separator; }
			}

			public ButtonColors(Color background, Color backgroundLight, Color foreground, Color separator)
			{
				this.background = background;
				this.backgroundLight = backgroundLight;
				this.foreground = foreground;
				this.separator = separator;
			}
		}

		#endregion

		#region Nested type: ButtonColorScheme

		private abstract class ButtonColorScheme
		{
			public abstract ButtonColors Normal { get; }
			public abstract ButtonColors Highlight { get; }
			public abstract ButtonColors Error { get; }
			public abstract ButtonColors ErrorHighlight { get; }
		}

		#endregion

		#region Nested type: ControlStyleButtonColorScheme

		private class ControlStyleButtonColorScheme : ButtonColorScheme
		{
			/// <summary>
			/// Each getter builds a new ButtonColors object. In this scheme Error and
			/// ErrorHighlight return the same values, so invalid buttons do not change colour on
			/// hover.
			/// </summary>
			public override ButtonColors Normal
			{
				get { return new ButtonColors(Color.FromArgb(220,220,220), Color.FromArgb(220,220,220), GlobalColors.DefaultTextColor.ToColor(), Color.FromArgb(220,220,220)); }
			}

			public override ButtonColors Highlight
			{
				get { return new ButtonColors(Color.FromArgb(192,192,192), Color.FromArgb(192,192,192), GlobalColors.DefaultTextColor.ToColor(), Color.FromArgb(192,192,192)); }
			}

			public override ButtonColors Error
			{
				get { return new ButtonColors(Color.FromArgb(180, 000, 000), Color.FromArgb(180, 000, 000), Color.FromArgb(255, 255, 255), Color.FromArgb(180, 000, 000)); }
			}

			public override ButtonColors ErrorHighlight
			{
				get { return new ButtonColors(Color.FromArgb(180, 000, 000), Color.FromArgb(180, 000, 000), Color.FromArgb(255, 255, 255), Color.FromArgb(180, 000, 000)); }
			}
		}

		#endregion

		#region Nested type: VisualizationHostedButtonColorScheme

		private class VisualizationHostedButtonColorScheme : ButtonColorScheme
		{
			public override ButtonColors Normal
			{
				get { return new ButtonColors(Color.FromArgb(243, 243, 243), Color.FromArgb(243,243,243), GlobalColors.DefaultTextColor.ToColor(),Color.FromArgb(204,204,204)); }
			}

			public override ButtonColors Highlight
			{
				get { return new ButtonColors(Color.FromArgb(223, 223, 223), Color.FromArgb(223,223,223),GlobalColors.DefaultTextColor.ToColor(),Color.FromArgb(102,102,102)); }
			}

			public override ButtonColors Error
			{
				get { return new ButtonColors(Color.FromArgb(240, 080, 080), Color.FromArgb(240,80,80), Color.FromArgb(255,255,255), Color.FromArgb(240,80,80)); }
			}

			public override ButtonColors ErrorHighlight
			{
				// Unlike Error, this uses a white separator.
				get { return new ButtonColors(Color.FromArgb(240, 080, 080), Color.FromArgb(240,80,80), Color.FromArgb(255,255,255), Color.FromArgb(255,255,255)); }
			}
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private IContainer components;
		private ToolTip toolTip;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// TrayControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "TrayControl";
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// The rebuild flag starts set so the first paint or size query builds the buttons. The
		/// defaults are horizontal and centred, with 2-pixel padding.
		/// </summary>
		protected TrayControl(bool controlStyle)
		{
			DoubleBuffered = true;
			BorderStyle = BorderStyle.None;
			SetStyle(ControlStyles.ResizeRedraw, true);
			Font = new Font("Arial", 8.25F, FontStyle.Bold);
			AllowDrop = true;
			AutoSize = true;
			Padding = new Padding(2,2,2,2);

			host = new DropDownButtonHost(this);
			rebuildNeeded = true;
			vertical = false;
			centered = true;
			this.controlStyle = controlStyle;

			// Runs after host and the flags are set; components is then checked so the context
			// menu and event manager always have a container to register in.
			InitializeComponent();

			if (components == null)
			{
				components = new Container();
			}

			// Both the context menu and the event manager are owned by components, so Dispose
			// releases them together with the tooltip.
			contextMenu = new ContextMenuStrip(components);
			contextMenu.AutoSize = true;

			eventManager = new ExternalEventManager(components);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
					components = null;
				}
				if (host != null)
				{
					// The host's items are cleared and the reference dropped after components are
					// disposed.
					host.ClearItems();
					host = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
