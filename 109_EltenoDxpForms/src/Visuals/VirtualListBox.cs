/*
 * Combines a list-drawing core control and a vertical scroll bar into one composite control, and
 * most properties and methods pass straight through to the core. The scroll bar and the core's
 * TopIndex follow each other in both directions. A scroll bar move sets TopIndex while the
 * updatingTopIndex flag is raised, and a TopIndex change is copied back to the scroll bar when it
 * is in range. Keyboard and focus events that reach the outer control or the scroll bar are sent
 * on to the core. Events from the core (item requests, selection, clicks, keys, mouse) are raised
 * again from this control. The scroll bar's range, visibility and page size are recomputed
 * whenever the core's item count or size changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using static Elteno.Dxp.Forms.Visuals.Filters.FilterControlContextMenu;


namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// VirtualListBox is a listbox-like control which, unlike traditional listbox, doesn't
	/// operate on data stored in the listbox but instead requires the client to
	/// specify the contents of each item whenever requested to do so. This allows
	/// great flexibility and performance improvements when the underlying data isn't
	/// already in list format and is costly to retrieve. This control supports, within
	/// a single selection mode, selecting indices that are not adjacent.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class VirtualListBox : System.Windows.Forms.UserControl
	{
		#region Public event handler declarations

		/// <summary>
		/// Like every event re-raised below, this passes on the sender it got from the core rather
		/// than this control, so handlers that check the sender see the core.
		/// </summary>
		public event VirtualListBoxProviderVirtualItem ProvideVirtualItem;
		public event VirtualListBoxSelectedIndicesChanged SelectedIndicesChanged;
		public event VirtualListBoxMultiSelectModeChanged MultiSelectModeChanged;
		public event VirtualListBoxKeyDown KeyDownEvent;
		public event VirtualListBoxKeyPress KeyPressEvent;
		public event VirtualListBoxMouseButtonPressed MouseButtonPressed;
		public event VirtualListBoxImageClicked LeftImageClicked;
		public event VirtualListBoxCheckBoxClicked CheckBoxClicked;

		#endregion

		#region Public properties
		
		public override bool AllowDrop
		{
			get
			{
				return virtualListBoxCore.AllowDrop;
			}

			set
			{
				virtualListBoxCore.AllowDrop = value;
			}
		}
        

		/// <summary>
		/// Unlike RightMargin, this margin is stored and applied by the core itself.
		/// </summary>
		[Browsable(true)]
		public int LeftMargin
		{
			get
			{
				return virtualListBoxCore.LeftMargin;
			}

			set
			{
				virtualListBoxCore.LeftMargin = value;
			}
		}


		/// <summary>
		/// Held only here and never passed to the core; VirtualListBoxLayout uses it as the gap
		/// between the scroll bar and the right edge, and the constructor sets it to 2.
		/// </summary>
		[Browsable(true)]
		public int RightMargin
		{
			get; set;
		}


		public bool MarkAtMouseMove
		{
			get
			{
				return virtualListBoxCore.MarkAtMouseMove;
			}

			set
			{
				virtualListBoxCore.MarkAtMouseMove = value;
			}
		}


		public bool MarkAtRightMouseButtonDown
		{
			get
			{
				return virtualListBoxCore.MarkAtRightMouseButtonDown;
			}

			set
			{
				virtualListBoxCore.MarkAtRightMouseButtonDown = value;
			}
		}


		public int VirtualListSize
		{
			get
			{
				return virtualListBoxCore.VirtualListSize;
			}

			set
			{
				virtualListBoxCore.VirtualListSize = value;
			}
		}


		/// <summary>
		/// Read-only because the row height is decided by the core.
		/// </summary>
		public int ItemHeight
		{
			get
			{
				return virtualListBoxCore.ItemHeight;
			}
		}


		/// <summary>
		/// Besides being passed to the core, this value gates VirtualListBoxCoreMouseWheel, so
		/// wheel turns over the core do not scroll while it is false; SendMouseWheel ignores it.
		/// </summary>
		public bool ScrollBarEnabled
		{
			get
			{
				return virtualListBoxCore.ScrollBarEnabled;
			}

			set
			{
				virtualListBoxCore.ScrollBarEnabled = value;
			}
		}

		
		public bool DrawTopLine
		{
			get
			{
				return virtualListBoxCore.DrawTopLine;
			}

			set
			{
				virtualListBoxCore.DrawTopLine = value;
			}
		}
        
        
		public bool DrawMarkingBorder
		{
			get
			{
				return virtualListBoxCore.DrawMarkingBorder;
			}

			set
			{
				virtualListBoxCore.DrawMarkingBorder = value;
			}
		}


		public bool DrawMarkingOnlyWhenFocused
		{
			get
			{
				return virtualListBoxCore.DrawMarkingOnlyWhenFocused;
			}

			set
			{
				virtualListBoxCore.DrawMarkingOnlyWhenFocused = value;
			}
		}


		public bool DrawMarkingOnTextOnly
		{
			get
			{
				return virtualListBoxCore.DrawMarkingOnTextOnly;
			}

			set
			{
				virtualListBoxCore.DrawMarkingOnTextOnly = value;
			}
		}


		public int TopMargin
		{
			get
			{
				return virtualListBoxCore.TopMargin;
			}
			set
			{
				virtualListBoxCore.TopMargin = value;
			}
		}


		public int BottomMargin
		{
			get
			{
				return virtualListBoxCore.BottomMargin;
			}
			set
			{
				virtualListBoxCore.BottomMargin = value;
			}
		}


		public bool MultiSelectMode
		{
			get
			{
				return virtualListBoxCore.MultiSelectMode;
			}
			set
			{
				virtualListBoxCore.MultiSelectMode = value;
			}
		}


		public bool AllowMultiSelection
		{
			get
			{
				return virtualListBoxCore.AllowMultiSelection;
			}
			set
			{
				virtualListBoxCore.AllowMultiSelection = value;
			}
		}


		public int TopIndex
		{
			get
			{
				return virtualListBoxCore.TopIndex;
			}
			set
			{
				virtualListBoxCore.TopIndex = value;
			}
		}


		/// <summary>
		/// The getter always returns the core's set, but the setter is silently ignored while
		/// AllowMultiSelection is false; to change the selection in that case use SelectedIndex.
		/// </summary>
		public IndexSet SelectedIndices
		{
			get
			{
				return virtualListBoxCore.SelectedIndices;
			}
			set
			{
				if (AllowMultiSelection)
				{
					virtualListBoxCore.SelectedIndices = value;
				}
			}
		}


		public int SelectedIndex
		{
			get
			{
				return virtualListBoxCore.SelectedIndex;
			}
			set
			{
				virtualListBoxCore.SelectedIndex = value;
			}
		}


		/// <summary>
		/// Control.Focused is true only for the control that itself holds focus, so the two child
		/// controls are checked as well.
		/// </summary>
		public bool IsFocused
		{
			get
			{
				return Focused ||  vScrollBar.Focused || virtualListBoxCore.Focused;
			}
		}

		#endregion
		
		#region Construction

		/// <summary>
		/// InitializeComponent has to run first because it creates the core and the scroll bar that
		/// every later line uses.
		/// </summary>
		public VirtualListBox ()
		{
			// This call is required by the Windows Forms Designer.
			InitializeComponent();

			AccessibleRole = System.Windows.Forms.AccessibleRole.ListItem;

			// Sizes the scroll bar for the empty list set up in InitializeComponent
			// (VirtualListSize 0 gives a Maximum of 0).
			UpdateScrollBarSize();
			
			vScrollBar.SmallChange = 3;

			// These handlers are attached only after the first sizing, so that sizing raises none
			// of them.
			vScrollBar.ValueChanged += VScrollBarValueChanged;
			vScrollBar.KeyDown += VScrollBarKeyDown;
			vScrollBar.KeyPress += VScrollBarKeyPress;
			vScrollBar.KeyUp += VScrollBarKeyUp;
			vScrollBar.GotFocus += VScrollBarGotFocus;
			vScrollBar.LostFocus += VScrollBarLostFocus;

			virtualListBoxCore.VirtualListSizeChanged += VirtualListBoxCoreVirtualListSizeChanged;
			virtualListBoxCore.TopIndexChanged += VirtualListBoxCoreTopIndexChanged;
			virtualListBoxCore.Resize += VirtualListBoxCoreResize;
			virtualListBoxCore.MouseWheel += VirtualListBoxCoreMouseWheel;
			virtualListBoxCore.ProvideVirtualItem += VirtualListBoxCoreProvideVirtualItem;
			virtualListBoxCore.SelectedIndicesChanged += VirtualListBoxCoreSelectedIndicesChanged;
			virtualListBoxCore.MultiSelectModeChanged += VirtualListBoxCoreMultiSelectModeChanged;
			virtualListBoxCore.KeyDownEvent += VirtualListBoxCoreKeyDown;
			virtualListBoxCore.MouseButtonPressed += VirtualListBoxCoreMouseButtonPressed;
			virtualListBoxCore.LeftImageClicked += VirtualListBoxCoreLeftImageClicked;
			virtualListBoxCore.CheckBoxClicked += VirtualListBoxCoreCheckBoxClicked;
			virtualListBoxCore.KeyPress += VirtualListBoxCoreKeyPress;

			// Keys sent to the outer control are handed to the core, which does all key handling.
			KeyDown += VirtualListBoxKeyDown;
            KeyUp += VirtualListBoxKeyUp;
			KeyPress += VirtualListBoxKeyPress;
			Layout += VirtualListBoxLayout;
			GotFocus += VirtualListBoxGotFocus;
			LostFocus += VirtualListBoxLostFocus;
            

			// Setup the proxy events
			virtualListBoxCore.MouseMove += VirtualListBoxCoreMouseMove;
			virtualListBoxCore.MouseUp += VirtualListBoxCoreMouseUp;
			virtualListBoxCore.MouseEnter += VirtualListBoxCoreMouseEnter;
			virtualListBoxCore.MouseDown += VirtualListBoxCoreMouseDown;
			virtualListBoxCore.MouseClick += VirtualListBoxCoreMouseClick;
			virtualListBoxCore.MouseHover += VirtualListBoxCoreMouseHover;
			virtualListBoxCore.MouseDoubleClick += VirtualListBoxCoreMouseDoubleClick;

			RightMargin = 2;
		}

		#endregion

		#region Public methods

		public void PressKeyDown ()
		{
			virtualListBoxCore.PressKeyDown();
		}
		
		
		public int GetIndexAtPosition (Point point)
		{
			return virtualListBoxCore.GetIndexAtPosition(point);
		}
		
		
		public int GetIndexAtCursor ()
		{
			return virtualListBoxCore.GetIndexAtCursor();
		}
		
		
		public void EnsureVisible (int index)
		{
			virtualListBoxCore.EnsureVisible(index);
		}
		

		/// <summary>
		/// With the designer's 17 pixel scroll bar this returns 17 while the bar is shown and 2
		/// while it is hidden.
		/// </summary>
		public int GetScrollBarOffset()
		{
			if (vScrollBar.Visible)
			{
				return vScrollBar.Width;
			}
			else
			{
				return 2;
			}
		}
        

		/// <summary>
		/// The core reports positions relative to itself, so its own Y location is added to get a
		/// position in this control's coordinates.
		/// </summary>
		public int GetYPositionForIndex (int index)
		{
			return virtualListBoxCore.Location.Y + virtualListBoxCore.GetYPositionForIndex(index);
		}


		public void SetColors (ControlColorSet colorSet)
		{
			virtualListBoxCore.SetColors(colorSet);
		}


		/// <summary>
		/// Lets another control send its wheel turns to this list. The scroll bar's ValueChanged
		/// then moves TopIndex; ScrollBarEnabled is not checked here.
		/// </summary>
		public void SendMouseWheel (object sender, System.Windows.Forms.MouseEventArgs e)
		{
			vScrollBar.OnMouseWheel(sender, e);
		}


		/// <summary>
		/// Sets the text on both this control and the core, because the mouse is usually over the
		/// core. A control whose text already matches is left alone; otherwise its text is cleared
		/// to empty before the new text is set.
		/// </summary>
		public void SetToolTip (System.Windows.Forms.ToolTip toolTip, string text)
		{
			if (toolTip.GetToolTip(this) != text)
			{
				toolTip.SetToolTip(this, string.Empty);
				toolTip.SetToolTip(this, text);
			}

			if (toolTip.GetToolTip(virtualListBoxCore) != text)
			{
				toolTip.SetToolTip(virtualListBoxCore, string.Empty);
				toolTip.SetToolTip(virtualListBoxCore, text);
			}
		}


		/// <summary>
		/// Only the core is invalidated; the scroll bar is not repainted.
		/// </summary>
		public void InvalidateItems ()
		{
			virtualListBoxCore.Invalidate();
		}

		#endregion

		#region AccessibilityObject related

		protected override System.Windows.Forms.AccessibleObject CreateAccessibilityInstance()
		{
			return new VirtualListBoxAccessibleObject(this);
		}

		/// <summary>
		/// Gives screen readers the focused item rather than the control as a whole, taking the
		/// name from the parent's accessibility object where possible.
		/// </summary>
		private class VirtualListBoxAccessibleObject : System.Windows.Forms.Control.ControlAccessibleObject
		{
			private readonly VirtualListBox ctrl;

			public VirtualListBoxAccessibleObject(VirtualListBox owner) : base(owner)
			{
				ctrl = owner;
			}
            
			/// <summary>
			/// Example: the parent is a VirtualListBoxBasedFilterAccessibleObject and the core's
			/// focused index is 3 of 10, so GetItemText(3) is returned. If the index is -1 or the
			/// parent is of any other type, the parent's Name is used; with no parent, base.Name is
			/// used.
			/// </summary>
			public override string Name
			{
				get
				{
					if (ctrl.Parent != null && ctrl.Parent.AccessibilityObject != null)
					{
						var vlbfao = ctrl.Parent.AccessibilityObject as VirtualListBoxBasedFilterAccessibleObject;
						if (vlbfao != null)
						{
							int focusedIndex = ctrl.virtualListBoxCore.GetFocusedItemIndex();
							if (focusedIndex >= 0 && focusedIndex < ctrl.VirtualListSize)
							{
								return vlbfao.GetItemText(focusedIndex);
							}
						}
						return ctrl.Parent.AccessibilityObject.Name;
					}
					return base.Name;
				}
			}
            
			/// <summary>
			/// Unlike Name, this does not require the parent to be a filter object; any parent with
			/// an accessibility object is enough, as long as the focused index lies inside the
			/// list.
			/// </summary>
			public override System.Windows.Forms.AccessibleStates State
			{
				get
				{
					if (ctrl.Parent != null && ctrl.Parent.AccessibilityObject != null)
					{
						int focusedIndex = ctrl.virtualListBoxCore.GetFocusedItemIndex();
						if (focusedIndex >= 0 && focusedIndex < ctrl.VirtualListSize)
						{
							// The IndexSet indexer tests whether the focused index is selected,
							// which gives Selected or else only Selectable.
							if (!ctrl.SelectedIndices[focusedIndex])
								return System.Windows.Forms.AccessibleStates.Selectable;
							return System.Windows.Forms.AccessibleStates.Selected;
						}
					}
					return base.State;
				}
			}
		}

		#endregion

		#region Private event-handling methods

		/// <summary>
		/// The scroll bar is anchored to nothing, so it is placed here by hand. Example: Width 200,
		/// bar width 17 and RightMargin 2 give X = 181; Height 100 gives height 96, and the height
		/// is capped at 16383.
		/// </summary>
		private void VirtualListBoxLayout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			vScrollBar.Location = new Point(Width - vScrollBar.Width - RightMargin, 2);
			vScrollBar.Height = Math.Min(16383, Height - 4);
		}


		/// <summary>
		/// If no handler is attached, the core's event is dropped; the same pattern repeats in the
		/// other forwarders.
		/// </summary>
		private void VirtualListBoxCoreMouseButtonPressed(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (MouseButtonPressed != null)
			{
				MouseButtonPressed(sender, e);
			}
		}

		private void VirtualListBoxCoreLeftImageClicked(object sender, VirtualListBoxItemEventArgs e)
		{
			if (LeftImageClicked != null)
			{
				LeftImageClicked(sender, e);
			}
		}


		private void VirtualListBoxCoreCheckBoxClicked(object sender, VirtualListBoxItemEventArgs e)
		{
			if (CheckBoxClicked != null)
			{
				CheckBoxClicked(sender, e);
			}
		}


		private void VirtualListBoxCoreKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (KeyDownEvent != null)
			{
				KeyDownEvent(sender, e);
			}
		}

		/// <summary>
		/// Focus leaving the outer control, or leaving or reaching the scroll bar, is reported to
		/// the core, so the core's marking is drawn correctly under DrawMarkingOnlyWhenFocused.
		/// </summary>
		private void VirtualListBoxLostFocus (object sender, EventArgs e)
		{
			virtualListBoxCore.PropagateFocusChanged();
		}


		private void VScrollBarLostFocus (object sender, EventArgs e)
		{
			virtualListBoxCore.PropagateFocusChanged();
		}
		

		/// <summary>
		/// Focus is handed straight to the core before the change is reported, so keyboard input
		/// goes to the core instead of the scroll bar.
		/// </summary>
		private void VScrollBarGotFocus (object sender, EventArgs e)
		{
			virtualListBoxCore.Focus();
			virtualListBoxCore.PropagateFocusChanged();
		}
        

		/// <summary>
		/// Keys pressed while the scroll bar has focus are given to the core, just like keys sent
		/// to the outer control.
		/// </summary>
		private void VScrollBarKeyUp (object sender, System.Windows.Forms.KeyEventArgs e)
		{
			virtualListBoxCore.PropagateOnKeyUp(e);
		}

		
		private void VScrollBarKeyPress (object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			virtualListBoxCore.PropagateOnKeyPress(e);
		}

		
		private void VScrollBarKeyDown (object sender, System.Windows.Forms.KeyEventArgs e)
		{
			virtualListBoxCore.PropagateOnKeyDown(e);
		}
        

		private void VirtualListBoxKeyPress (object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			virtualListBoxCore.PropagateOnKeyPress(e);
		}


		private void VirtualListBoxCoreKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (KeyPressEvent != null)
			{
				KeyPressEvent(sender, e);
			}
		}


		private void VirtualListBoxKeyUp (object sender, System.Windows.Forms.KeyEventArgs e)
		{
			virtualListBoxCore.PropagateOnKeyUp(e);
		}


		private void VirtualListBoxKeyDown (object sender, System.Windows.Forms.KeyEventArgs e)
		{
			virtualListBoxCore.PropagateOnKeyDown(e);
		}


		/// <summary>
		/// Wheel turns over the core are applied to the scroll bar, and its ValueChanged then sets
		/// TopIndex.
		/// </summary>
		private void VirtualListBoxCoreMouseWheel (object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (ScrollBarEnabled)
			{
				vScrollBar.OnMouseWheel(sender, e);
			}
		}


		private void VirtualListBoxCoreTopIndexChanged (object sender, EventArgs e)
		{
			// When updatingTopIndex is set, this change came from VScrollBarValueChanged and is
			// not written back. Example: size 50, TopIndex 10 and Maximum 49 set Value to 10,
			// while a TopIndex of -1 or 50 is ignored.
			if (!updatingTopIndex && virtualListBoxCore.TopIndex >= 0 && virtualListBoxCore.TopIndex < virtualListBoxCore.VirtualListSize)
			{
				var rangeCheck = virtualListBoxCore.TopIndex;
				if (rangeCheck >= vScrollBar.Minimum && rangeCheck <= vScrollBar.Maximum)
				{
					vScrollBar.Value = virtualListBoxCore.TopIndex;
				}
			}
		}


		/// <summary>
		/// The scroll range depends on the item count, so it is recomputed each time the count
		/// changes.
		/// </summary>
		private void VirtualListBoxCoreVirtualListSizeChanged (object sender, EventArgs e)
		{
			UpdateScrollBarSize();
		}


		private void VirtualListBoxCoreMultiSelectModeChanged (object sender, EventArgs e)
		{
			if (MultiSelectModeChanged != null)
			{
				MultiSelectModeChanged(sender, EventArgs.Empty);
			}
		}


		private void VirtualListBoxCoreProvideVirtualItem (object sender, VirtualListBoxProviderVirtualItemEventArgs e)
		{
			if (ProvideVirtualItem != null)
			{
				ProvideVirtualItem(sender, e);
			}
		}


		private void VirtualListBoxCoreSelectedIndicesChanged (object sender, VirtualListBoxSelectedIndicesChangedEventArgs e)
		{
			if (SelectedIndicesChanged != null)
			{
				SelectedIndicesChanged(sender, e);
			}
		}


		/// <summary>
		/// Focus is always passed on to the core, even if the core looks focused already, as the
		/// existing note explains.
		/// </summary>
		private void VirtualListBoxGotFocus(object sender, EventArgs e)
		{
			virtualListBoxCore.PropagateFocusChanged();

			// Don't check if the control is already visible, since it might be that a multiple
			// selection control deselected the other controls when we reached them via ctrl+tab
			virtualListBoxCore.Focus();
		}


		/// <summary>
		/// A new size changes how many rows fit, which affects whether the bar is shown and how big
		/// its page is.
		/// </summary>
		private void VirtualListBoxCoreResize(object sender, EventArgs e)
		{
			UpdateScrollBarSize();
		}


		/// <summary>
		/// The flag stops VirtualListBoxCoreTopIndexChanged from writing the value back during the
		/// assignment. A negative Value is clamped to 0, and Value 12 gives TopIndex 12.
		/// </summary>
		private void VScrollBarValueChanged (object sender, EventArgs e)
		{
			updatingTopIndex = true;
			virtualListBoxCore.TopIndex = vScrollBar.Value > 0 ? vScrollBar.Value : 0;
			updatingTopIndex = false;
		}

		
		/// <summary>
		/// Example: 100 items with 20 visible rows give a range of 0 to 99 and a LargeChange of 20.
		/// With 0 items, max is -1 and is clamped to 0.
		/// </summary>
		private void UpdateScrollBarSize ()
		{
			vScrollBar.Minimum = 0;
			var max = virtualListBoxCore.VirtualListSize - 1;
			vScrollBar.Maximum = max < 0 ? 0 : max;

			// The bar is shown only when the core cannot fit every item. While it is shown, the
			// core is told the bar's width so it can leave room for it.
			var hasScrollBar = !virtualListBoxCore.CanShowAllItems;
			
			vScrollBar.Visible = hasScrollBar;
			if (hasScrollBar)
			{
				virtualListBoxCore.ScrollBarOffset = vScrollBar.Width;
			}
			else
			{
				// When every item fits there is nothing to scroll, so the list is moved back to
				// its first item and the core gets its full width.
				virtualListBoxCore.TopIndex = 0;
				virtualListBoxCore.ScrollBarOffset = 0;
			}
			
			vScrollBar.LargeChange = virtualListBoxCore.VisibleRows;

			vScrollBar.Invalidate();
		}

		/// <summary>
		/// sendingEvent blocks nesting: while one forwarded mouse event is being dispatched, any
		/// other core mouse event that arrives is dropped. The event args, including core-relative
		/// coordinates, are passed on unchanged.
		/// </summary>
		private void VirtualListBoxCoreMouseHover(object sender, EventArgs e)
		{
			if (!sendingEvent)
			{
				sendingEvent = true;
				OnMouseHover(e);
				sendingEvent = false;
			}
		}
		private void VirtualListBoxCoreMouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!sendingEvent)
			{
				sendingEvent = true;
				OnMouseClick(e);
				sendingEvent = false;
			}
		}
		private void VirtualListBoxCoreMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!sendingEvent)
			{
				sendingEvent = true;
				OnMouseDoubleClick(e);
				sendingEvent = false;

			}
		}
		private void VirtualListBoxCoreMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!sendingEvent)
			{
				sendingEvent = true;
				OnMouseDown(e);
				sendingEvent = false;

			}
		}
		private void VirtualListBoxCoreMouseEnter(object sender, EventArgs e)
		{
			if (!sendingEvent)
			{
				sendingEvent = true;
				OnMouseEnter(e);
				sendingEvent = false;
			}
		}
		private void VirtualListBoxCoreMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!sendingEvent)
			{
				sendingEvent = true;
				OnMouseUp(e);
				sendingEvent = false;
			}
		}
		private void VirtualListBoxCoreMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!sendingEvent)
			{
				sendingEvent = true;
				OnMouseMove(e);
				sendingEvent = false;
			}

		}

		#endregion

		#region Auto-generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components is disposed only if it was ever created; the child controls are disposed
			// through base.Dispose as members of Controls.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.vScrollBar = new VirtualListBoxScrollBar();
			this.virtualListBoxCore = new VirtualListBoxCore();
			this.SuspendLayout();
			// 
			// vScrollBar
			// 
			this.vScrollBar.Anchor = (System.Windows.Forms.AnchorStyles.None);
			this.vScrollBar.Location = new System.Drawing.Point(175, 2);
			this.vScrollBar.Name = "vScrollBar";
			this.vScrollBar.Size = new System.Drawing.Size(17, 180);
			this.vScrollBar.TabIndex = 1;
			// 
			// VirtualListBoxCore
			// 
			this.virtualListBoxCore.Dock = System.Windows.Forms.DockStyle.Fill;
			this.virtualListBoxCore.Location = new System.Drawing.Point(0, 0);
			this.virtualListBoxCore.Name = "virtualListBoxCore1";
			this.virtualListBoxCore.Size = new System.Drawing.Size(150, 150);
			this.virtualListBoxCore.TabIndex = 0;
			this.virtualListBoxCore.TopIndex = 0;
			this.virtualListBoxCore.VirtualListSize = 0;
			// 
			// VirtualListBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.vScrollBar);
			this.Controls.Add(this.virtualListBoxCore);
			this.Name = "VirtualListBox";
			this.ResumeLayout(false);

		}

		#endregion

		#region Private variables

		/// <summary>
		/// Set only during VScrollBarValueChanged, so the core's TopIndexChanged handler can tell a
		/// scroll-bar-driven change from any other.
		/// </summary>
		private bool updatingTopIndex;
		/// <summary>
		/// Shared by all the mouse forwarders, so at most one forwarded mouse event is being
		/// dispatched at any time.
		/// </summary>
		private bool sendingEvent;

		#endregion

		#region Private data

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Docked to fill the whole control; it draws the items and holds the index, selection and
		/// item-count state that the properties pass through to.
		/// </summary>
		private VirtualListBoxCore virtualListBoxCore;
		/// <summary>
		/// Added to Controls before the core, so it sits in front of the filled core; its position
		/// and height come only from VirtualListBoxLayout.
		/// </summary>
		private VirtualListBoxScrollBar vScrollBar;

		#endregion
	}
}
