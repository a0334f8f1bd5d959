using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Internal;
using DrawingRectangle = System.Drawing.Rectangle;

namespace Elteno.Dxp.Forms.Visuals
{

    [DoNotUseOutsideAssembly]
    internal sealed class VirtualListBoxCore : Control
    {
        #region Private fields

        private const int CheckBoxLeftMargin = 5;
        private const int RightImageLeftMargin = 2;

        private readonly int checkBoxWidth;
        private readonly int checkBoxHeight;
        private readonly ListBoxState state;
        private int scrollBarOffset;
        private ControlColorSet colors;
        private int topMargin;
        private int bottomMargin;
        private bool markAtRightMouseButtonDown;
        private int topIndex;
        private IContainer components;
        private bool markAtMouseMove = true;
        private int previous = -1;
        private int lastMouseIndex = -1;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualListBoxCore"/> class.
        /// </summary>
        public VirtualListBoxCore()
        {
            InitializeComponent();
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.UserPaint, true);
            this.colors = new ControlColorSet();
            this.topIndex = 0;
            this.scrollBarOffset = 0;
            this.LeftMargin = 2;
            this.topMargin = 2;
            this.DrawTopLine = false;
            this.ScrollBarEnabled = true;
            this.bottomMargin = 0;

            // The state keeps a reference back to this control for its events, selection flags and
            // scrolling.
            this.state = new ListBoxState(0, this);

            this.FontChanged += this.VirtualListBoxCoreFontChanged;
            this.MouseUp += this.VirtualListBoxCoreMouseUp;
            this.MouseDown += this.VirtualListBoxCoreMouseDown;
            this.MouseMove += this.VirtualListBoxCoreMouseMove;
            this.KeyDown += this.VirtualListBoxCoreKeyDown;
            this.KeyUp += this.VirtualListBoxCoreKeyUp;
            this.GotFocus += this.VirtualListBoxCoreGotFocus;
            this.LostFocus += this.VirtualListBoxCoreLostFocus;
            this.Leave += this.VirtualListBoxCoreLeave;
            this.CalculateItemHeight();
            this.SizeChanged += this.VirtualListBoxCoreSizeChanged;

            using (Graphics graphics = CreateGraphics())
            {
                // The check box size is measured once at construction; hit testing and drawing use
                // it as fixed values.
                Size glyphSize = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.CheckedNormal);
                this.checkBoxWidth = glyphSize.Width;
                this.checkBoxHeight = glyphSize.Height;
            }
        }

        #endregion

        #region Public Events
        /// <summary>
        /// Is raised when <see cref="VirtualListSize"/> is changed.
        /// </summary>
        public event VirtualListBoxListSizeChangedEventHandler VirtualListSizeChanged;

        /// <summary>
        /// Is raised when the value of <see cref="TopIndex"/> is changed.
        /// </summary>
        public event VirtualListBoxTopIndexChanged TopIndexChanged;

        /// <summary>
        /// Is raised when a virtual item is to be provided.
        /// </summary>
        public event VirtualListBoxProviderVirtualItem ProvideVirtualItem;

        /// <summary>
        /// Is raised when one or more indices has been selected.
        /// </summary>
        public event VirtualListBoxSelectedIndicesChanged SelectedIndicesChanged;

        /// <summary>
        /// Is raised when <see cref="MultiSelectMode"/> is changed.
        /// </summary>
        public event VirtualListBoxMultiSelectModeChanged MultiSelectModeChanged;

        /// <summary>
        /// Is raised when mouse button is pressed.
        /// </summary>
        public event VirtualListBoxMouseButtonPressed MouseButtonPressed;

        /// <summary>
        /// Is raised when a left image is clicked.
        /// </summary>
        public event VirtualListBoxImageClicked LeftImageClicked;

        /// <summary>
        /// Is raised when a check box is clicked.
        /// </summary>
        public event VirtualListBoxCheckBoxClicked CheckBoxClicked;

        public event VirtualListBoxKeyDown KeyDownEvent;

        #endregion

        #region Event methods

        private void VirtualListBoxCoreGotFocus(object sender, EventArgs e)
        {
            // Refresh modifier state first, so a Ctrl held from before the focus change makes its
            // snapshot now.
            this.UpdateControlKeysState();
            this.state.SetInitialCaretPosition();
            this.Invalidate();
        }

        private void VirtualListBoxCoreLostFocus(object sender, EventArgs e)
        {
            // Marking events held back during a drag or key sequence are sent on focus loss so
            // listeners never miss them.
            this.state.SendPendingEvents();
            this.Invalidate();
        }

        private void VirtualListBoxCoreLeave(object sender, EventArgs e)
        {
            this.state.SendPendingEvents();
        }

        private void VirtualListBoxCoreFontChanged(object sender, EventArgs e)
        {
            this.CalculateItemHeight();
            this.Invalidate();
        }
        /// <summary>
        /// Handle key down from parent control.
        /// </summary>
        public void PressKeyDown()
        {
            this.state.KeyDown();
            this.Invalidate();
        }
        #endregion

        #region Key, mouse etc handlers

        private void VirtualListBoxCoreKeyUp(object sender, KeyEventArgs e)
        {
            this.UpdateControlKeysState();
            this.state.SendPendingEvents();
        }

        private void VirtualListBoxCoreKeyDown(object sender, KeyEventArgs e)
        {
            this.UpdateControlKeysState();

            // An outside handler may take any key first; if it sets Handled, the built-in
            // navigation is skipped.
            if (this.KeyDownEvent != null)
            {
                this.KeyDownEvent(this, e);
                if (e.Handled)
                {
                    return;
                }
            }

            if (e.KeyCode == Keys.Down)
            {
                this.state.KeyDown();
                this.Invalidate();
                e.Handled = true;
                return;
            }

            if (e.KeyCode == Keys.Up)
            {
                this.state.KeyUp();
                this.Invalidate();
                e.Handled = true;
                return;
            }

            if (e.KeyCode == Keys.PageDown)
            {
                this.state.KeyPageDown();
                this.Invalidate();
                e.Handled = true;
                return;
            }

            if (e.KeyCode == Keys.PageUp)
            {
                this.state.KeyPageUp();
                this.Invalidate();
                e.Handled = true;
                return;
            }

            if (e.KeyCode == Keys.Space)
            {
                this.state.MarkAtCaretPosition();
                this.Invalidate();
                e.Handled = true;
                return;
            }

            if (e.KeyCode == Keys.Home)
            {
                this.state.KeyHome();
                this.Invalidate();
                e.Handled = true;
                return;
            }

            if (e.KeyCode == Keys.End)
            {
                this.state.KeyEnd();
                this.Invalidate();
                e.Handled = true;
                return;
            }

            // Shift+F8 toggles discontiguous mode, which makes selection behave as if Ctrl were
            // held.
            if (e.KeyCode == Keys.F8 && IsShiftDown)
            {
                this.state.DiscontiguousSelection = !this.state.DiscontiguousSelection;
                e.Handled = true;
            }
        }

        private void VirtualListBoxCoreMouseDown(object sender, MouseEventArgs e)
        {
            // get focus or current implementation will not produce correct events
            this.Focus();

            this.UpdateControlKeysState();

            // search for the index that was hit
            int index = this.GetIndexAtPosition(e.Location);

            if (index != -1)
            {
                // Only the left button can press an image or a check box; a press there returns
                // early, so the row is not selected and MouseButtonPressed is not raised.
                if ((e.Button & MouseButtons.Left) != 0)
                {
                    VirtualListBoxProviderVirtualItemEventArgs args = new VirtualListBoxProviderVirtualItemEventArgs(index);
                    if (this.ProvideVirtualItem != null)
                    {
                        this.ProvideVirtualItem(this, args);
                        // Same layout as DrawItem: image first, then the check box. The check box
                        // position depends on the image width, so the image test must run first.
                        DrawingRectangle totalBounds = new DrawingRectangle(LeftMargin, 2 + ItemHeight * (index - this.topIndex) + this.topMargin, Width - 4, ItemHeight - this.topMargin - this.bottomMargin);
                        int indentation = args.Indentation;
                        DrawingRectangle textBounds = new DrawingRectangle(totalBounds.X + 1 + indentation, totalBounds.Y, totalBounds.Width - indentation - 2 - this.scrollBarOffset, totalBounds.Height);
                        Image leftImage = args.LeftImage;
                        if (leftImage != null)
                        {
                            DrawingRectangle leftImageRect = new DrawingRectangle(textBounds.X, textBounds.Bottom - 1 - leftImage.Height, leftImage.Width, leftImage.Height);
                            textBounds.X = leftImageRect.Right;
                            textBounds.Width -= leftImageRect.Width;
                            if (leftImageRect.Contains(e.Location))
                            {
                                this.state.PressedImageIndex = index;
                                return;
                            }
                        }

                        if (args.HasCheckBox)
                        {
                            DrawingRectangle checkBoxRect = new DrawingRectangle(textBounds.X + CheckBoxLeftMargin, textBounds.Bottom - 1 - this.checkBoxHeight, this.checkBoxWidth, this.checkBoxHeight);
                            textBounds.X = checkBoxRect.Right;
                            textBounds.Width -= checkBoxRect.Width + CheckBoxLeftMargin;
                            if (checkBoxRect.Contains(e.Location))
                            {
                                this.state.PressedCheckBoxIndex = index;
                                this.Invalidate();
                                return;
                            }
                        }
                    }
                }

                if (this.CanBeSelected(index))
                {
                    // can the caret be set with this mouse button?
                    MouseButtons mask = this.markAtRightMouseButtonDown ? MouseButtons.Left | MouseButtons.Right : MouseButtons.Left;
                    if ((e.Button & mask) != 0)
                    {
                        // if we are multi selecting and not dragging, capture the mouse in case of drag selecting
                        bool captureMouse = this.AllowMultiSelection && !this.AllowDrag;
                        if (captureMouse)
                        {
                            this.Capture = true;
                        }

                        this.state.CaretPosition = index;
                        this.state.MarkAtCaretPosition();

                        // if not capturing mouse, flag marked event directly
                        if (!captureMouse)
                        {
                            this.state.SendPendingEvents();
                        }
                    }

                    this.Invalidate();
                }
            }

            if (this.MouseButtonPressed != null)
            {
                this.MouseButtonPressed(sender, e);
            }
        }

        /// <summary>
        /// Update check box state.
        /// </summary>
        /// <returns>True if state changed and control need to be invalidated.</returns>
        private bool UpdateMouseOverCheckBox(Point mouseLocation)
        {
            int indexUnderMouse = this.GetIndexAtPosition(mouseLocation);
            int mouseOverCheckBoxIndex = -1;
            if (indexUnderMouse != -1)
            {
                VirtualListBoxProviderVirtualItemEventArgs itemEventArgs = new VirtualListBoxProviderVirtualItemEventArgs(indexUnderMouse);
                if (this.ProvideVirtualItem != null)
                {
                    this.ProvideVirtualItem(this, itemEventArgs);
                    DrawingRectangle totalBounds = new DrawingRectangle(LeftMargin, 2 + ItemHeight * (indexUnderMouse - this.topIndex) + this.topMargin, Width - 4, ItemHeight - this.topMargin - this.bottomMargin);
                    int indentation = itemEventArgs.Indentation;
                    DrawingRectangle textBounds = new DrawingRectangle(totalBounds.X + 1 + indentation, totalBounds.Y, totalBounds.Width - indentation - 2 - this.scrollBarOffset, totalBounds.Height);

                    Image leftImage = itemEventArgs.LeftImage;
                    if (leftImage != null)
                    {
                        DrawingRectangle leftImageRect = new DrawingRectangle(textBounds.X, textBounds.Bottom - 1 - leftImage.Height, leftImage.Width, leftImage.Height);
                        textBounds.X = leftImageRect.Right;
                        textBounds.Width -= leftImageRect.Width;
                    }

                    if (itemEventArgs.HasCheckBox)
                    {
                        DrawingRectangle checkBoxRect = new DrawingRectangle(textBounds.X + CheckBoxLeftMargin, textBounds.Bottom - 1 - this.checkBoxHeight, this.checkBoxWidth, this.checkBoxHeight);
                        textBounds.X = checkBoxRect.Right;
                        textBounds.Width -= checkBoxRect.Width + CheckBoxLeftMargin;
                        if (checkBoxRect.Contains(mouseLocation))
                        {
                            mouseOverCheckBoxIndex = indexUnderMouse;
                        }
                    }
                }
            }

            if (this.state.MouseOverCheckBoxIndex != mouseOverCheckBoxIndex)
            {
                this.state.MouseOverCheckBoxIndex = mouseOverCheckBoxIndex;
                return true;
            }

            return false;
        }

        private void VirtualListBoxCoreMouseMove(object sender, MouseEventArgs e)
        {
            if (this.UpdateMouseOverCheckBox(e.Location))
            {
                this.Invalidate();
            }

            // if dragging to move ignore mouse move events since we will loose mouse down/up
            // event for drop
            if (this.AllowDrag)
            {
                return;
            }

            if (this.AllowMultiSelection)
            {
                // mouse move selection only when mouse has been captured by this control
                if (this.Capture)
                {
                    // e.Y is in client coordinates but is compared with Top, the position in the
                    // parent, so the boundary is shifted by the control's top offset.
                    if (e.Y > this.Top + this.Height || e.Y < this.Top)
                    {
                        // if above or below control then do automatic scrolling
                        if (this.previous != -1)
                        {
                            int distance = Math.Abs(e.Y - this.previous);

                            if (e.Y < this.Top)
                            {
                                distance = -distance;
                            }

                            // scroll control according to how far mouse is outside control
                            this.TopIndex += distance;
                            if (distance < 0)
                            {
                                // if scrolling up first top item is partially visible
                                this.state.MouseMoveMark(this.TopIndex, this.lastMouseIndex); // check if mark
                                this.lastMouseIndex = this.TopIndex;
                            }
                            else if (distance > 0)
                            {
                                // if scrolling down last item is partially visible
                                this.state.MouseMoveMark(this.TopIndex + this.VisibleRows - 1, this.lastMouseIndex); // check if mark
                                this.lastMouseIndex = this.TopIndex + this.VisibleRows - 1;
                            }
                        }

                        this.previous = e.Y;
                    }
                    else if ((e.Button & MouseButtons.Left) != 0)
                    {
                        int itemIndex = this.GetIndexAtPosition(e.Location);

                        // The cursor over the border or past the last row changes nothing.
                        if (itemIndex == -1)
                        {
                            return;
                        }

                        this.state.MouseMoveMark(itemIndex, this.lastMouseIndex);

                        this.lastMouseIndex = itemIndex;
                    }

                    this.Invalidate();
                }
            }
            else
            {
                // search for the index that was hit
                int index = this.GetIndexAtPosition(e.Location);

                // ignore mouse move if not valid index
                if (index == -1 || !this.CanBeSelected(index))
                {
                    return;
                }

                // With MarkAtMouseMove set, hovering in single-select mode moves the caret and
                // selects the row without any button.
                if (this.markAtMouseMove)
                {
                    this.state.CaretPosition = index;
                    this.state.MarkAtCaretPosition();
                }

                this.Invalidate();
            }
        }

        private void VirtualListBoxCoreMouseUp(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != 0)
            {
                // search for the index that was hit
                int index = this.GetIndexAtPosition(e.Location);
                if (index != -1)
                {
                    // A click counts only if press and release happen on the same row, and over
                    // the same image or check box.
                    if (this.state.PressedImageIndex == index || this.state.PressedCheckBoxIndex == index)
                    {
                        VirtualListBoxProviderVirtualItemEventArgs args = new VirtualListBoxProviderVirtualItemEventArgs(index);
                        if (this.ProvideVirtualItem != null)
                        {
                            this.ProvideVirtualItem(this, args);
                            DrawingRectangle totalBounds = new DrawingRectangle(LeftMargin, 2 + ItemHeight * (index - this.topIndex) + this.topMargin, Width - 4, ItemHeight - this.topMargin - this.bottomMargin);
                            int indentation = args.Indentation;
                            DrawingRectangle textBounds = new DrawingRectangle(totalBounds.X + 1 + indentation, totalBounds.Y, totalBounds.Width - indentation - 2 - this.scrollBarOffset, totalBounds.Height);

                            Image leftImage = args.LeftImage;
                            if (leftImage != null)
                            {
                                DrawingRectangle leftImageRect = new DrawingRectangle(textBounds.X, textBounds.Bottom - 1 - leftImage.Height, leftImage.Width, leftImage.Height);
                                textBounds.X = leftImageRect.Right;
                                textBounds.Width -= leftImageRect.Width;
                                if (this.state.PressedImageIndex == index && leftImageRect.Contains(e.Location))
                                {
                                    VirtualListBoxItemEventArgs clickEventArgs = new VirtualListBoxItemEventArgs(index);
                                    if (this.LeftImageClicked != null)
                                    {
                                        this.LeftImageClicked(sender, clickEventArgs);
                                    }
                                }
                            }

                            if (args.HasCheckBox)
                            {
                                DrawingRectangle checkBoxRect = new DrawingRectangle(textBounds.X + CheckBoxLeftMargin, textBounds.Bottom - 1 - this.checkBoxHeight, this.checkBoxWidth, this.checkBoxHeight);
                                textBounds.X = checkBoxRect.Right;
                                textBounds.Width -= checkBoxRect.Width + CheckBoxLeftMargin;
                                if (this.state.PressedCheckBoxIndex == index && checkBoxRect.Contains(e.Location))
                                {
                                    VirtualListBoxItemEventArgs clickEventArgs = new VirtualListBoxItemEventArgs(index);
                                    if (this.CheckBoxClicked != null)
                                    {
                                        this.CheckBoxClicked(sender, clickEventArgs);
                                    }
                                }
                            }
                        }
                    }
                }

                // Reading this before the reset below decides whether the pressed check box needs
                // repainting.
                bool invalidate = this.state.PressedCheckBoxIndex != -1;
                this.state.PressedImageIndex = -1;
                this.state.PressedCheckBoxIndex = -1;

                if (invalidate)
                {
                    this.Invalidate();
                }
            }


            if (this.AllowMultiSelection)
            {
                // always update control key since keydown events are not fired when mouse down on control but ctrl key pressed
                this.UpdateControlKeysState();

                if (IsControlDown)
                {
                    // Ctrl snapshot taken after a Ctrl click, so the next Ctrl+Shift range builds
                    // on the marking including this click.
                    this.state.StoreMarkedItems();
                }

                // check if left mouse button was released
                if ((e.Button & MouseButtons.Left) != 0)
                {
                    // release mouse capture
                    this.Capture = false;
                    this.lastMouseIndex = -1;
                    this.previous = -1;
                    this.Invalidate();

                    // flag marked event since control will then be mouse captured
                    this.state.SendPendingEvents();
                }
            }
        }

        private void VirtualListBoxCoreSizeChanged(object sender, EventArgs e)
        {
            // make sure that topindex gives a correct view when resizing
            if (this.VirtualListSize <= this.VisibleRows)
            {
                this.TopIndex = 0;
                this.Invalidate();
                return;
            }

            if (this.TopIndex + this.VisibleRows >= this.VirtualListSize)
            {
                this.TopIndex = this.VirtualListSize - this.VisibleRows;
                this.Invalidate();
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the top margin.
        /// </summary>
        /// <value>The top margin.</value>
        public int TopMargin
        {
            get { return this.topMargin; }
            set
            {
                this.topMargin = value;
                this.CalculateItemHeight();
            }
        }

        public int BottomMargin
        {
            get { return this.bottomMargin; }
            set
            {
                this.bottomMargin = value;
                this.CalculateItemHeight();
            }
        }

        /// <summary>
        /// Gets the height of a single item in the list.
        /// </summary>
        /// <value>The height of the item.</value>
        public int ItemHeight { get; private set; }

        /// <summary>
        /// Gets or sets if marking should be done when mouse is moved. If false
        /// marking will only be done when mouse button is pressed down.
        /// </summary>
        public bool MarkAtMouseMove
        {
            get { return this.markAtMouseMove; }
            set { this.markAtMouseMove = value; }
        }

        /// <summary>
        /// Gets or sets if marking should be done when right mouse button is pressed down.
        /// </summary>
        public bool MarkAtRightMouseButtonDown
        {
            get { return this.markAtRightMouseButtonDown; }
            set { this.markAtRightMouseButtonDown = value; }
        }

        /// <summary>
        /// Gets or sets the size of the virtual list.
        /// </summary>
        /// <value>The size of the virtual list.</value>
        public int VirtualListSize
        {
            get { return this.state.Size; }
            set
            {
                // Setting the same size does nothing, so the selection is kept.
                if (this.state.Size == value)
                {
                    return;
                }

                this.state.Size = value;
                // Reset drag-scroll tracking so indices from the old list are not used in
                // MouseMoveMark.
                this.previous = -1;
                this.lastMouseIndex = -1;
                this.CalculateItemHeight();
                // Applying the current value again clamps it to the new size.
                this.TopIndex = this.topIndex;
                this.OnVirtualListSizeChanged();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets if discontiguous multi select mode is used.
        /// </summary>
        public bool MultiSelectMode
        {
            get { return this.state.DiscontiguousSelection; }
            set { this.state.DiscontiguousSelection = value; }
        }

        /// <summary>
        /// Gets or sets if multi select is allowed, default false.
        /// </summary>
        public bool AllowMultiSelection { get; set; } = false;

        /// <summary>
        /// Gets or sets if the control allows dragging.
        /// </summary>
        public bool AllowDrag { get; set; } = false;

        /// <summary>
        /// Gets or sets the index of the top item in the view.
        /// </summary>
        /// <value>The top index.</value>
        public int TopIndex
        {
            get { return this.topIndex; }
            set
            {
                // Setting the current value does nothing while it is in range; past the end of a
                // shortened list it is clamped below.
                if (this.topIndex == value && value <= Math.Max(0, this.state.Size - this.VisibleRows))
                {
                    return;
                }

                this.topIndex = value;
                // Upper bound is size minus visible rows. Example: size 100 with 20 rows visible
                // allows at most 80. If the list is shorter than the view the bound goes negative
                // and the next check sets 0.
                if (this.topIndex >= this.state.Size - this.VisibleRows)
                {
                    this.topIndex = this.state.Size - this.VisibleRows;
                }

                if (this.topIndex < 0)
                {
                    this.topIndex = 0;
                }

                if (this.TopIndexChanged != null)
                {
                    this.TopIndexChanged(this, EventArgs.Empty);
                }

                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets the amount of visible rows in the list.
        /// </summary>
        public int VisibleRows
        {
            // The 2-pixel top inset is subtracted and the remainder rounded down, so a partial
            // bottom row is not counted. Example: height 202 with item height 20 gives 10.
            get { return (this.Height - 2) / this.ItemHeight; }
        }

        /// <summary>
        /// Gets a value indicating whether all items can be shown at the same time in the list.
        /// </summary>
        public bool CanShowAllItems
        {
            get { return this.VisibleRows >= this.state.Size; }
        }

        /// <summary>
        /// Gets and sets the selected indices (item that has marking focus).
        /// </summary>
        public IndexSet SelectedIndices
        {
            get { return this.state.MarkedItems.AsReadOnly(); }
            set
            {
                this.state.MarkedItems = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the index of the selected item (item that has marking focus).
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (this.state.MarkedItems.Count <= 0)
                {
                    return -1;
                }

                return this.state.MarkedItems.First;
            }

            set
            {
                // A value outside the list gives an empty selection but still moves the caret;
                // CaretPosition clamps it to -1..size-1.
                IndexSet tmp = new IndexSet(this.state.Size, false);
                if (value >= 0 && value < this.state.MarkedItems.Capacity)
                {
                    tmp[value] = true;
                }

                this.state.CaretPosition = value;
                this.state.MarkedItems = tmp;
                this.Invalidate();
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns the index of the item at the current cursor position or -1 if method fails.
        /// </summary>
        /// <returns>index at cursor</returns>
        public int GetIndexAtCursor()
        {
            return this.GetIndexAtPosition(this.PointToClient(Cursor.Position));
        }

        /// <summary>
        /// Returns the index of the item at the given point or -1 if method fails.
        /// </summary>
        /// <param name="point">The point to check, in client coordinates</param>
        /// <returns>index at position given</returns>
        public int GetIndexAtPosition(Point point)
        {
            // mouse is outside
            if (point.Y < 2 || point.X < 2)
            {
                return -1;
            }

            if (point.Y > this.Height - 3 || point.X > Width - 3)
            {
                return -1;
            }

            // search for the index that was hit
            int index = (point.Y - 2) / this.ItemHeight + this.topIndex;

            if (index >= this.state.Size)
            {
                return -1;
            }

            return index;
        }

        public int GetYPositionForIndex(int index)
        {
            // Unlike GetIndexAtPosition, no 2-pixel top inset is added here.
            return (index - this.topIndex) * this.ItemHeight;
        }

        /// <summary>
        /// Returns the index of the currently "focused" item's index.
        /// </summary>
        /// <returns>focused item index</returns>
        public int GetFocusedItemIndex()
        {
            if (!this.state.HasCaretPosition)
            {
                return 0;
            }

            return this.state.CaretPosition;
        }

        public void EnsureVisible(int index)
        {
            // For index 2 the view first jumps to the top; the checks below then scroll further
            // only if row 2 is still out of view.
            if (index == 2)
            {
                // first row is a special case since we want to show header decoration
                this.TopIndex = 0;
            }

            int topindex = this.topIndex;
            int end = topindex + this.VisibleRows;
            if (index < topindex)
            {
                this.TopIndex = index;
            }
            else if (index >= end)
            {
                // Scrolls so the index becomes the last visible row. Example: index 50 with 20
                // visible rows gives topIndex 31.
                int diff = index - this.VisibleRows + 1;
                if (diff < 0)
                {
                    diff = 0;
                }

                this.TopIndex = diff;
            }
        }

        public void SetColors(ControlColorSet colorSet)
        {
            this.colors = colorSet;
        }

        /// <summary>
        /// Returns true if a keypress is to be handled by the control.
        /// The tab and escape keys are not handled by the control.
        /// </summary>
        /// <param name="keyData">The keypress in question.</param>
        /// <returns>true if we want to handle the key, false otherwise.</returns>
        protected override bool IsInputKey(Keys keyData)
        {
            // Allow the tab key to be used for navigation
            if (keyData == Keys.Tab || keyData == (Keys.LButton | Keys.Back | Keys.Shift))
            {
                return false;
            }

            if (keyData == Keys.Escape)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Internal stuff

        /// <summary>
        /// Gets or sets the left margin for the items in the list
        /// </summary>
        internal int LeftMargin { get; set; }

        /// <summary>
        /// Gets or sets whether a scrollbar is enabled (and the consequences of this).
        /// </summary>
        internal bool ScrollBarEnabled { get; set; }

        /// <summary>
        /// Gets or sets if a line is drawn at the top
        /// </summary>
        internal bool DrawTopLine { get; set; }

        /// <summary>
        /// Gets or sets if a border is drawn when something inside control is marked.
        /// </summary>
        /// <value><c>true</c> if [draw marking border]; otherwise, <c>false</c>.</value>
        internal bool DrawMarkingBorder { get; set; }

        /// <summary>
        /// Gets or sets if marking, inside control, is drawn when control is not focused.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if marking inside control is only drawn when control is focused; 
        /// otherwise, <c>false</c>.
        /// </value>
        internal bool DrawMarkingOnlyWhenFocused { get; set; }

        /// <summary>
        /// Gets or sets whether marking inside the control is drawn for text only or over the whole item.
        /// </summary>
        /// <value>
        ///   <c>true</c> if marking inside the control is drawn on text only; otherwise, <c>false</c>.
        /// </value>
        internal bool DrawMarkingOnTextOnly { get; set; }

        /// <summary>
        /// Gets or sets the amount of pixels to keep free on the right side to leave room for a scrollbar.
        /// </summary>
        /// <value>The offset in pixels.</value>
        internal int ScrollBarOffset
        {
            get { return this.scrollBarOffset; }
            set { this.scrollBarOffset = value; }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Executes the virtual list size changed event.
        /// </summary>
        private void OnVirtualListSizeChanged()
        {
            if (this.VirtualListSizeChanged != null)
            {
                this.VirtualListSizeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Calculates a single items height based on for instance <see cref="Control.Font"/>.
        /// </summary>
        private void CalculateItemHeight()
        {
            int itemHeight = this.ItemHeight;
            // Height is the font line height plus 1 pixel plus both margins; the two margin
            // setters call this again so it stays current.
            this.ItemHeight = FontHeightCache.GetHeight(this.Font) + 1 + this.TopMargin + this.BottomMargin;
            // Raises VirtualListSizeChanged only when the height really changed, because the
            // number of visible rows changes with it.
            if (itemHeight != this.ItemHeight)
            {
                this.OnVirtualListSizeChanged();
            }
        }

        /// <summary>
        /// Returns if the item at the index can be selected, cannot be selected for header and when out of range.
        /// </summary>
        /// <param name="index">index of item</param>
        private bool CanBeSelected(int index)
        {
            if (index < 0 || index >= this.VirtualListSize)
            {
                return false;
            }

            // Without a provider no row can be selected, since its kind cannot be known.
            if (this.ProvideVirtualItem == null)
            {
                return false;
            }

            VirtualListBoxProviderVirtualItemEventArgs e = new VirtualListBoxProviderVirtualItemEventArgs(index);
            this.ProvideVirtualItem(this, e);

            return !e.IsHeader && !e.IsSectionHeader && e.Enabled;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is focused. True if this control or its parent is focused.
        /// </summary>
        private bool IsFocused
        {
            get
            {
                // The parent is cast without a check; this expects the control to sit inside a
                // VirtualListBox.
                return this.Focused || ((VirtualListBox)this.Parent).IsFocused;
            }
        }

        #endregion

        #region Static helper methods

        /// <summary>
        /// Updates state of control and shift key states.
        /// </summary>
        private void UpdateControlKeysState()
        {
            // we cannot get this info from e.Modifiers since up/down events do not have the correct state at all times
            this.state.IsControlKeyDown = IsControlDown;
            this.state.IsShiftKeyDown = IsShiftDown;
        }

        /// <summary>
        /// Gets a value indicating whether shift is down.
        /// </summary>
        private static bool IsShiftDown
        {
            get { return (ModifierKeys & Keys.Shift) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether control is down.
        /// </summary>
        private static bool IsControlDown
        {
            get { return (ModifierKeys & Keys.Control) != 0; }
        }
        #endregion

        #region Draw methods

        /// <summary>
        /// See Control.OnPaint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Nothing is painted while CanPaintDocumentModel returns false.
            if (!this.CanPaintDocumentModel())
            {
                return;
            }

            GraphicsExtensions.ConfigureTextRenderingHint(pe.Graphics);

            // all item rows will have this in common 
            int index = this.topIndex;

            // set background
            using (SolidBrush brush = new SolidBrush(this.colors.BackgroundColor))
            {
                pe.Graphics.FillRectangle(brush, Bounds);
            }

            // remember bounds when drawing
            DrawingRectangle totalBounds = new DrawingRectangle(0, 0, this.Width - 2, this.Height);
            // The old clip is restored after the rows so the border and top line can use the full
            // width.
            System.Drawing.Region oldClip = pe.Graphics.Clip;
            pe.Graphics.Clip = new Region(totalBounds);

            // draw items
            for (int y = 2; y < this.Height; y += this.ItemHeight)
            {
                this.DrawItem(pe.Graphics, this.LeftMargin, y + this.TopMargin, index, new DrawingRectangle(2, y, Width - 4, this.ItemHeight));
                index++;
            }

            pe.Graphics.Clip = oldClip;

            if (this.ScrollBarEnabled)
            {
                // draw border
                using (Pen pen = new Pen(this.colors.FrameColor))
                {
                    pe.Graphics.DrawRectangle(pen, new DrawingRectangle(0, 0, Width - 1, Height - 1));
                }
            }

            if (DrawTopLine)
            {
                // draw top line if needed
                using (Pen pen = new Pen(Color.FromArgb(169, 169, 169)))
                {
                    pe.Graphics.DrawLine(pen, 0, 1, Width - 1, 1);
                }
            }
        }

        private static CheckBoxState GetCheckBoxPressedState(VirtualCheckState state)
        {
            switch (state)
            {
                case VirtualCheckState.Checked:
                    return CheckBoxState.CheckedPressed;
                case VirtualCheckState.Mixed:
                    return CheckBoxState.MixedPressed;
                default:
                    return CheckBoxState.UncheckedPressed;
            }
        }

        private static CheckBoxState GetCheckBoxNormalState(VirtualCheckState state)
        {
            switch (state)
            {
                case VirtualCheckState.Checked:
                    return CheckBoxState.CheckedNormal;
                case VirtualCheckState.Mixed:
                    return CheckBoxState.MixedNormal;
                default:
                    return CheckBoxState.UncheckedNormal;
            }
        }

        private static CheckBoxState GetCheckBoxHotState(VirtualCheckState state)
        {
            switch (state)
            {
                case VirtualCheckState.Checked:
                    return CheckBoxState.CheckedHot;
                case VirtualCheckState.Mixed:
                    return CheckBoxState.MixedHot;
                default:
                    return CheckBoxState.UncheckedHot;
            }
        }

        /// <summary>
        /// Draws one row at y. Out-of-range rows are cleared to the background. Headers take two
        /// rows' height; the parts are laid out left to right: checkmark, image, check box, right
        /// image, text, with the arrow kept at the right edge. The hit tests in the mouse handlers
        /// repeat this layout and must change with it.
        /// </summary>
        private void DrawItem(Graphics g, int x, int y, int itemIndex, DrawingRectangle totalBounds)
        {
            // Hover state is refreshed from the cursor for every row painted, so hover stays right
            // after scrolling even when the mouse does not move.
            this.UpdateMouseOverCheckBox(this.PointToClient(Control.MousePosition));

            DrawingRectangle bounds = new DrawingRectangle(x, y, Width - 4, this.ItemHeight - this.topMargin - this.bottomMargin);

            if (itemIndex >= this.state.Size || itemIndex < 0)
            {
                using (SolidBrush backBrush = new SolidBrush(this.colors.BackgroundColor))
                {
                    g.FillRectangle(backBrush, bounds);
                }

                return;
            }

            VirtualListBoxProviderVirtualItemEventArgs args = new VirtualListBoxProviderVirtualItemEventArgs(itemIndex);

            if (this.ProvideVirtualItem != null)
            {
                this.ProvideVirtualItem(this, args);
            }

            String first = args.Text;

            bool marked = this.state.IsMarked(itemIndex) && !args.IsSectionHeader && (!this.DrawMarkingOnlyWhenFocused || this.IsFocused);

            Color backColor = marked ? this.colors.SelectedBackgroundColor : this.colors.BackgroundColor;
            int vertextra = 0;

            Font font = this.Font;

            if (args.IsHeader)
            {
                // A header other than the first is drawn starting one row higher, so it covers the
                // row above it as well.
                if (!args.IsFirstHeader)
                {
                    bounds.Y -= this.ItemHeight;
                }

                bounds.Height = bounds.Height * 2;

                // draw header as single line "divider" spanning the width of the list
                using (SolidBrush headerBrush = new SolidBrush(this.colors.HeaderBackgroundColor))
                {
                    g.FillRectangle(headerBrush, bounds);
                }

                bounds.Y += 4;
                bounds.Height -= 4;

                vertextra = 3;
                // This font is created anew for each header row painted and is not disposed here.
                font = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Point, 0);
            }
            else
            {
                if (args.IsSectionHeader)
                {
                    backColor = this.colors.HeaderBackgroundColor;
                }

                if (!this.DrawMarkingOnTextOnly)
                {
                    if (this.DrawMarkingBorder & marked)
                    {
                        int widthOffset = args.WidthOffset;

                        // draw background
                        using (SolidBrush backBrush = new SolidBrush(backColor))
                        {
                            g.FillRectangle(backBrush, new DrawingRectangle(totalBounds.X, totalBounds.Y + 3, totalBounds.Width + widthOffset - this.scrollBarOffset, totalBounds.Height - 8));
                        }

                        // draw the border if marked
                        using (Pen borderPen = new Pen(this.colors.MarkingBorderColor))
                        {
                            int pos = totalBounds.Y + 3;
                            int height = totalBounds.Height - 8;
                            // A border that would start at y 0 is moved down by 2 so it does not
                            // cover the top line.
                            if (this.DrawTopLine && pos == 0)
                            {
                                pos += 2;
                                height -= 2;
                            }

                            g.DrawRectangle(borderPen, new DrawingRectangle(totalBounds.X, pos, totalBounds.Width + widthOffset - this.scrollBarOffset, height));
                        }
                    }
                    else
                    {
                        // draw background
                        using (SolidBrush backBrush = new SolidBrush(backColor))
                        {
                            g.FillRectangle(backBrush, new DrawingRectangle(totalBounds.X, totalBounds.Y, totalBounds.Width + 1 - this.scrollBarOffset, totalBounds.Height));
                        }
                    }
                }
                else
                {
                    // clear backgound
                    using (SolidBrush backBrush = new SolidBrush(this.colors.BackgroundColor))
                    {
                        g.FillRectangle(backBrush, new DrawingRectangle(totalBounds.X, totalBounds.Y, totalBounds.Width + 1 - this.scrollBarOffset, totalBounds.Height));
                    }
                }
            }

            int indentation = args.Indentation;

            // define bounds for text
            RectangleF textBounds = new RectangleF(
                bounds.X + 1 + indentation,
                bounds.Y + vertextra,
                bounds.Width - indentation - 2 - this.scrollBarOffset,
                bounds.Height);

            // create string formatter
            StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault)
            {
                Trimming = StringTrimming.EllipsisCharacter,
                FormatFlags = StringFormatFlags.NoWrap
            };

            // bold if section header
            if (args.IsSectionHeader)
            {
                font = new Font(font, FontStyle.Bold);
            }

            if (args.IsBoldWithCheckMark)
            {
                font = new Font(font, FontStyle.Bold);
                this.DrawCheckmark(g, stringFormat, textBounds, font);
            }

            // bold text if requested
            if (args.IsBold)
            {
                font = new Font(font, FontStyle.Bold);
            }

            if (args.DrawRightArrow)
            {
                textBounds = this.DrawRightArrow(g, textBounds, stringFormat);
            }

            // draw left image if any
            Image image = args.LeftImage;
            if (image != null)
            {
                int imageY = (int)(textBounds.Y + (textBounds.Height - image.Height) / 2f);
                DrawingRectangle imageRect = new DrawingRectangle((int)textBounds.X, imageY, image.Width, image.Height);
                g.DrawImage(image, imageRect);
                textBounds.X = imageRect.Right;
                textBounds.Width -= imageRect.Width;
            }

            // draw check box if any
            if (args.HasCheckBox)
            {
                bool pressed = this.state.PressedCheckBoxIndex == itemIndex;
                // While another row's check box is pressed, this row shows no hover; the pressed
                // row looks pressed only while the mouse is over it, otherwise hot.
                bool hover = this.state.MouseOverCheckBoxIndex == itemIndex && (this.state.PressedCheckBoxIndex == -1 || pressed);
                CheckBoxState checkBoxState = pressed
                                                  ? hover ? GetCheckBoxPressedState(args.CheckState) : GetCheckBoxHotState(args.CheckState)
                                                  : hover ? GetCheckBoxHotState(args.CheckState) : GetCheckBoxNormalState(args.CheckState);

                Point checkBoxPoint = new Point((int)textBounds.X + CheckBoxLeftMargin, (int)textBounds.Bottom - 1 - this.checkBoxHeight);
                CheckBoxRenderer.DrawCheckBox(g, checkBoxPoint, checkBoxState);
                textBounds.X += CheckBoxLeftMargin + this.checkBoxWidth;
                textBounds.Width -= CheckBoxLeftMargin + this.checkBoxWidth;
            }

            // draw right image if any
            image = args.RightImage;
            if (image != null)
            {
                int imageY = (int)(textBounds.Y + (textBounds.Height - image.Height) / 2f);
                DrawingRectangle imageRect = new DrawingRectangle((int)textBounds.X + RightImageLeftMargin, imageY, image.Width, image.Height);
                g.DrawImage(image, imageRect);
                textBounds.X = imageRect.Right;
                textBounds.Width -= RightImageLeftMargin + imageRect.Width;
            }

            if (marked && this.DrawMarkingOnTextOnly)
            {
                // draw marking of text
                SizeF stringSize = g.MeasureString(first, font);

                // Highlight width is the measured text width, capped at the row width minus the
                // scroll bar space.
                DrawingRectangle textRect = new DrawingRectangle((int)textBounds.X, totalBounds.Y, Math.Min((int)stringSize.Width, totalBounds.Width + 1 - this.scrollBarOffset), totalBounds.Height);

                // draw marking background
                using (SolidBrush markingBackBrush = new SolidBrush(backColor))
                {
                    g.FillRectangle(markingBackBrush, textRect);
                }

                if (this.DrawMarkingBorder)
                {
                    textRect.Width -= 1;
                    textRect.Height -= 1;
                    using (Pen borderPen = new Pen(Color.Black))
                    {
                        g.DrawRectangle(borderPen, textRect);
                    }

                    using (Pen markingPen = new Pen(Color.FromArgb(204, 102, 0)))
                    {
                        markingPen.DashStyle = DashStyle.Dot;
                        g.DrawRectangle(markingPen, textRect);
                    }
                }
            }


            Color color =
                marked ? this.colors.SelectedTextColor : ((args.Shaded) ? this.colors.DisabledTextColor : this.colors.TextColor);

            if (args.IsSectionHeader)
            {
                color = this.colors.HeaderColor;
            }

            if (!args.Enabled)
            {
                color = this.colors.DisabledTextColor;
            }

            using (SolidBrush textBrush = new SolidBrush(color))
            {
                // draw text
                g.DrawString(first, font, textBrush, textBounds, stringFormat);
            }

            if (args.IsHeader || args.DrawLineAfterText)
            {
                // draw line after first text
                using (Pen brush = new Pen(this.colors.LineColor))
                {
                    SizeF stringSize = g.MeasureString(first, font);
                    g.DrawLine(
                        brush,
                        bounds.X + stringSize.Width + 4,
                        textBounds.Top + 0.5f * stringSize.Height,
                        bounds.Width - 2 - this.scrollBarOffset,
                        textBounds.Top + 0.5f * stringSize.Height);
                }
            }
            else if (this.AllowMultiSelection && this.state.CaretPosition == itemIndex && this.IsFocused && this.DrawMarkingBorder)
            {
                // draw caret
                using (Pen borderPen = new Pen(Color.FromArgb(51, 51, 51)))
                {
                    borderPen.DashStyle = DashStyle.Dot;
                    borderPen.Width = 1.0f;
                    g.DrawRectangle(borderPen, new DrawingRectangle(bounds.X, bounds.Y - this.topMargin, bounds.Width - 2 - this.scrollBarOffset, this.ItemHeight - 1));
                }
            }
        }

        private RectangleF DrawRightArrow(Graphics g, RectangleF textBounds, StringFormat stringFormat)
        {
            // The Marlett symbol font is sized to the control font; the text area shrinks by the
            // glyph width plus 2 so the arrow sits at the right edge.
            using (Font arrowFont = new Font("Marlett", this.Font.Size, FontStyle.Regular))
            {
                SizeF arrowSize = g.MeasureString("8", arrowFont);
                textBounds = new RectangleF(textBounds.X, textBounds.Y, textBounds.Width - arrowSize.Width - 2, textBounds.Height);
                float arrowX = textBounds.X + textBounds.Width + 1;
                float arrowY = textBounds.Y;
                float arrowHeight = textBounds.Height;
                RectangleF arrowRect = new RectangleF(arrowX, arrowY + 2, arrowSize.Width, arrowHeight - 2);
                using (SolidBrush palette = new SolidBrush(this.colors.TextColor))
                {
                    g.DrawString("8", arrowFont, palette, arrowRect, stringFormat);
                }
            }

            return textBounds;
        }

        private void DrawCheckmark(Graphics g, StringFormat stringFormat, RectangleF textRect, Font font)
        {
            using (Font arrowFont = new Font("Marlett", font.Size, FontStyle.Regular))
            {
                // The checkmark is drawn at the start of the text area, which is not shifted
                // afterwards, so the item text is drawn over the same place.
                RectangleF rect = new RectangleF(textRect.X, textRect.Y + 2, textRect.Width, textRect.Height);
                using (SolidBrush palette = new SolidBrush(this.colors.TextColor))
                {
                    g.DrawString("a", arrowFont, palette, rect, stringFormat);
                }
            }
        }
        #endregion
        #region Propagators
        internal void PropagateOnKeyUp(KeyEventArgs e)
        {
            // Calls the base handlers directly so the parent can raise this control's key events
            // without going through its own overrides.
            base.OnKeyUp(e);
        }

        internal void PropagateOnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
        }

        internal void PropagateOnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        internal void PropagateFocusChanged()
        {
            this.Invalidate();
        }
        #endregion
        #region Disposal and initialization
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
        }
        #endregion
        #region Listbox state class
        /// <summary>
        /// State of the listbox mark, selection etc.
        /// </summary>
        private class ListBoxState
        {
            #region Private fields

            private readonly VirtualListBoxCore owner;
            private bool pendingEvents;
            private IndexSet markedItems;
            private int size;
            private bool isControlDown;
            private int caretPosition;
            private bool discontiguousSelection;
            private bool firstMouseControlMarked;
            private bool controlMark;
            private int pressedCheckBoxIndex = -1;
            private int mouseOverCheckBoxIndex = -1;
            private int pressedImageIndex = -1;

            /// <summary>
            /// Used to store marking at discontiguous selection mode.
            /// </summary>
            private IndexSet storedMarked;


            #endregion

            /// <summary>
            /// Initializes a new instance of the <see cref="ListBoxState"/> class.
            /// </summary>
            public ListBoxState(int size, VirtualListBoxCore owner)
            {
                this.pendingEvents = false;
                this.owner = owner;
                this.markedItems = new IndexSet(size, false);
                this.discontiguousSelection = false;
                this.LastMarkedIndex = -1;
                this.IsShiftKeyDown = false;
                this.isControlDown = false;
                this.firstMouseControlMarked = true;
                this.caretPosition = -1;
                this.size = size;
                this.storedMarked = null;
            }

            #region Properties

            /// <summary>
            /// Gets or sets the marked items.
            /// </summary>
            /// <value>The marked items.</value>
            public IndexSet MarkedItems
            {
                get
                {
                    return this.markedItems.AsReadOnly();
                }

                set
                {
                    // An equal set raises no event; a different one is stored as a clone, so later
                    // edits to the caller's set do not reach the control.
                    if (!value.Equals(this.markedItems))
                    {
                        // copy index set
                        this.markedItems = value.Clone();
                        this.SendMarkedEvent();
                    }
                }
            }

            public bool DiscontiguousSelection
            {
                get
                {
                    return this.discontiguousSelection;
                }

                set
                {
                    this.discontiguousSelection = value;
                    if (this.owner.MultiSelectModeChanged != null)
                    {
                        this.owner.MultiSelectModeChanged(this.owner, EventArgs.Empty);
                    }
                }
            }

            public int CaretPosition
            {
                get
                {
                    return this.caretPosition;
                }

                set
                {
                    this.caretPosition = value;
                    // Clamp to -1..size-1; with size 0 this gives -1, meaning no caret.
                    if (this.caretPosition >= this.size)
                    {
                        this.caretPosition = this.size - 1;
                        return;
                    }

                    if (this.caretPosition < -1)
                    {
                        this.caretPosition = -1;
                    }
                }
            }

            public int Size
            {
                get
                {
                    return this.size;
                }

                set
                {
                    // Pending events for the old list go out before the marking is replaced, so
                    // listeners never see stale indices mixed with the new size.
                    this.SendPendingEvents();
                    this.size = value;

                    // clear marked items
                    this.markedItems = new IndexSet(value, false);

                    this.LastMarkedIndex = -1;

                    this.PressedImageIndex = -1;
                    this.PressedCheckBoxIndex = -1;
                    this.MouseOverCheckBoxIndex = -1;

                    // update state
                    this.SendMarkedEvent();
                }
            }

            /// <summary>
            /// Gets whether the caret is at a valid item position.
            /// </summary>
            public bool HasCaretPosition
            {
                get { return this.caretPosition >= 0 && this.caretPosition < this.size; }
            }

            private bool HasLastMarkedIndex
            {
                get { return this.LastMarkedIndex >= 0 && this.LastMarkedIndex < this.size; }
            }

            /// <summary>
            /// Index of latest item that was marked.
            /// </summary>
            private int LastMarkedIndex { get; set; }

            /// <summary>
            /// Gets or sets whether shift key is down or not.
            /// </summary>
            public bool IsShiftKeyDown { private get; set; }

            /// <summary>
            /// Gets or sets whether control key is down or not.
            /// If control key update will restore marking etc. for mouse marking.
            /// </summary>
            public bool IsControlKeyDown
            {
                private get
                {
                    // Discontiguous mode counts as Ctrl being held at all times, so all toggle and
                    // snapshot logic applies without the key.
                    return this.isControlDown || this.DiscontiguousSelection;
                }

                set
                {
                    // On the Ctrl press edge the current marking is snapshotted; Shift and drag
                    // marking restore from this copy. On release the snapshot is dropped.
                    if (value && (this.isControlDown == false))
                    {
                        this.StoreMarkedItems();
                    }
                    else if (value == false && this.isControlDown)
                    {
                        this.storedMarked = null;
                    }

                    this.isControlDown = value;
                }
            }

            public int PressedImageIndex
            {
                get { return this.pressedImageIndex; }
                set { this.pressedImageIndex = value; }
            }

            public int PressedCheckBoxIndex
            {
                get { return this.pressedCheckBoxIndex; }
                set { this.pressedCheckBoxIndex = value; }
            }

            public int MouseOverCheckBoxIndex
            {
                get { return this.mouseOverCheckBoxIndex; }
                set { this.mouseOverCheckBoxIndex = value; }
            }

            #endregion
            #region Public methods

            /// <summary>
            /// Store marking for discontiguous selection. 
            /// </summary>
            public void StoreMarkedItems()
            {
                this.storedMarked = this.markedItems.Clone();
            }

            /// <summary>
            /// Clear marking unless discontiguous selection mode is activated.
            /// </summary>
            private void ClearMarked()
            {
                if (!this.owner.AllowMultiSelection || !this.DiscontiguousSelection)
                {
                    this.markedItems.Clear();
                }
            }

            /// <summary>
            /// Do actual marking at caret position. See <see cref="MarkAtCaretPosition"/>.
            /// </summary>
            /// <returns>True if a new item was marked, false if item was un-marked.</returns>
            private bool MarkAtCaretCore()
            {
                // Stays true unless a Ctrl click flips an already marked row off;
                // MarkAtCaretPosition stores this as firstMouseControlMarked, which decides
                // whether a following drag marks or unmarks.
                bool marked = true;
                if (this.owner.AllowMultiSelection)
                {
                    // Shift needs an existing anchor; without one the branch falls to Ctrl toggle
                    // or single selection.
                    if (this.IsShiftKeyDown && this.HasLastMarkedIndex)
                    {
                        // Ctrl+Shift restarts from the snapshot taken when Ctrl went down, so a
                        // second Shift click replaces the earlier Shift range instead of adding to
                        // it.
                        if (this.IsControlKeyDown && this.storedMarked != null)
                        {
                            // if control key is down, but not discontiguous selection mode
                            // restore selection before shift marking was done
                            this.markedItems = this.storedMarked.Clone();
                        }

                        // Range between caret and anchor, inclusive. Example: caret 3, anchor 7
                        // gives AddIndexes(3, 5) for rows 3..7.
                        int first = Math.Min(this.caretPosition, this.LastMarkedIndex);
                        int last = Math.Max(this.caretPosition, this.LastMarkedIndex);

                        this.markedItems.AddIndexes(first, last - first + 1);
                    }
                    else if (this.IsControlKeyDown)
                    {
                        // flip caret position marking
                        bool mark = this.markedItems[this.caretPosition];
                        this.markedItems[this.caretPosition] = !mark;
                        if (mark)
                        {
                            marked = false;
                        }

                        // update last marked
                        this.LastMarkedIndex = this.caretPosition;
                    }
                    else
                    {
                        this.SingleSelectCaretPosition();
                    }
                }
                else
                {
                    this.SingleSelectCaretPosition();
                }

                this.FlagMarkedEvent();

                return marked;
            }

            /// <summary>
            /// Do possible marking for current caret position.
            /// </summary>
            public void MarkAtCaretPosition()
            {
                // Clearing firstMouseControlMarked here makes a following Ctrl drag unmark rather
                // than mark.
                if (!this.HasCaretPosition)
                {
                    this.firstMouseControlMarked = false;
                    return;
                }

                // Without Ctrl or discontiguous mode the previous marking is dropped before the
                // new one is applied.
                if (!this.IsControlKeyDown)
                {
                    this.ClearMarked();
                }

                this.firstMouseControlMarked = this.MarkAtCaretCore();
            }

            public void SetInitialCaretPosition()
            {
                if (!this.HasCaretPosition)
                {
                    this.caretPosition = 0;
                }
            }

            public bool IsMarked(int itemIndex)
            {
                return this.markedItems.HasIndex(itemIndex);
            }

            /// <summary>
            /// Handle key up pressed.
            /// </summary>
            public void KeyUp()
            {
                if (!this.HasCaretPosition)
                {
                    this.CaretPosition = 0;
                    return;
                }

                this.MoveCaretUp(1);
            }

            /// <summary>
            /// Handle key down pressed.
            /// </summary>
            public void KeyDown()
            {
                if (!this.HasCaretPosition)
                {
                    this.CaretPosition = 0;
                    return;
                }

                this.MoveCaretDown(1);
            }

            /// <summary>
            /// Handle page up pressed.
            /// </summary>
            public void KeyPageUp()
            {
                if (!this.HasCaretPosition)
                {
                    this.CaretPosition = 0;
                    return;
                }

                // One row less than a page keeps the previous edge row in view. Example: 20
                // visible rows moves 19.
                this.MoveCaretUp(this.owner.VisibleRows - 1);
            }

            /// <summary>
            /// Handle page down pressed.
            /// </summary>
            public void KeyPageDown()
            {
                if (!this.HasCaretPosition)
                {
                    this.CaretPosition = 0;
                    return;
                }

                this.MoveCaretDown(this.owner.VisibleRows - 1);
            }

            /// <summary>
            /// Handle Home pressed. Move to index 0.
            /// </summary>
            public void KeyHome()
            {
                // Home sets the caret to 0 without skipping a header, so row 0 may be unselectable
                // yet still get marked.
                this.CaretPosition = 0;
                this.owner.TopIndex = 0;

                this.HandleMarkingAfterCaretMoved();
            }

            /// <summary>
            /// Handle End pressed. Move to last index.
            /// </summary>
            public void KeyEnd()
            {
                // With size 0 this sets the caret to -1 and SingleSelectCaretPosition marks
                // nothing.
                this.CaretPosition = this.Size - 1;
                this.owner.EnsureVisible(this.CaretPosition);

                this.HandleMarkingAfterCaretMoved();
            }

            /// <summary>
            /// Move caret down and if multi select, mark items between old and new
            /// caret position.
            /// </summary>
            /// <param name="steps">How many steps to move caret down.</param>
            private void MoveCaretDown(int steps)
            {
                // move caret to selected index
                this.CaretPosition += steps;

                // selected item might be header
                this.MoveDownUntilSelectable();

                // scroll since caret is moved
                this.owner.EnsureVisible(this.CaretPosition);

                this.HandleMarkingAfterCaretMoved();
            }

            /// <summary>
            /// Move caret up and if multi select, mark items between old and new
            /// caret position.
            /// </summary>
            /// <param name="steps">How many steps to move caret up.</param>
            private void MoveCaretUp(int steps)
            {
                // move caret to selected index
                this.CaretPosition -= steps;

                // selected item might be header
                this.MoveUpUntilSelectable();

                // scroll since caret is moved
                this.owner.EnsureVisible(this.CaretPosition);

                this.HandleMarkingAfterCaretMoved();
            }

            /// <summary>
            /// Handle marking after caret has moved.
            /// </summary>
            private void HandleMarkingAfterCaretMoved()
            {
                // do not update marking if only control key is used to move caret
                if (this.owner.AllowMultiSelection && this.IsControlKeyDown && !this.IsShiftKeyDown)
                {
                    return;
                }

                this.ClearMarked();
                this.MarkAtCaretCore();
            }

            private void SingleSelectCaretPosition()
            {
                // mark item at caret position
                if (this.caretPosition >= 0)
                {
                    // one single selection
                    this.markedItems.Clear();
                    this.markedItems.AddIndex(this.caretPosition);

                    // store index for shift marking checks
                    this.LastMarkedIndex = this.caretPosition;
                }
            }

            private void MoveDownUntilSelectable()
            {
                // Looks at the caret row and the next two for a selectable row, then the caret row
                // and the two before it. A run of more than two unselectable rows leaves the caret
                // on one of them.
                for (int i = 0; i < 3; ++i)
                {
                    if (this.owner.CanBeSelected(this.CaretPosition + i))
                    {
                        this.CaretPosition = this.CaretPosition + i;
                        return;
                    }
                }

                for (int i = 0; i < 3; ++i)
                {
                    if (this.owner.CanBeSelected(this.CaretPosition - i))
                    {
                        this.CaretPosition = this.CaretPosition - i;
                        return;
                    }
                }
            }

            private void MoveUpUntilSelectable()
            {
                // Mirror of MoveDownUntilSelectable: first the caret row and the two above it,
                // then the two below.
                for (int i = 0; i < 3; ++i)
                {
                    if (this.owner.CanBeSelected(this.CaretPosition - i))
                    {
                        this.CaretPosition = this.CaretPosition - i;
                        return;
                    }
                }

                for (int i = 0; i < 3; ++i)
                {
                    if (this.owner.CanBeSelected(this.CaretPosition + i))
                    {
                        this.CaretPosition = this.CaretPosition + i;
                        return;
                    }
                }
            }

            #endregion
            #region Mark methods

            /// <summary>
            /// Handles multi selection when mouse moves inside control.
            /// </summary>
            /// <param name="itemIndex">New item index to mark. </param>
            /// <param name="lastMouseIndex">Index of item that was last marked at mouse move.</param>
            public void MouseMoveMark(int itemIndex, int lastMouseIndex)
            {
                if (this.size == 0)
                {
                    // An empty list has nothing to mark, and the clamps below would otherwise
                    // produce index -1 for size - 1.
                    return;
                }

                if (!this.HasLastMarkedIndex)
                {
                    return;
                }

                itemIndex = Math.Min(itemIndex, this.size - 1);
                itemIndex = Math.Max(itemIndex, 0);

                lastMouseIndex = Math.Min(lastMouseIndex, this.size - 1);
                lastMouseIndex = Math.Max(lastMouseIndex, 0);

                // With Ctrl held, the drag is rebuilt from the snapshot taken when Ctrl went down,
                // so rows passed and then left again fall back to their state before the drag.
                if (this.IsControlKeyDown && this.storedMarked != null)
                {
                    // reset marking
                    this.markedItems = this.storedMarked.Clone();
                }
                else if (!this.IsControlKeyDown)
                {
                    // undo marking, must be done separately since we then might remove things added
                    // on purpose
                    // example: first click -  index 0, then ctrl + shift click index 5, then shift click index 1
                    bool mouseMoveRemoveBefore = lastMouseIndex < this.LastMarkedIndex;
                    bool mouseMoveRemoveAfter = itemIndex < this.LastMarkedIndex;
                    // Both positions are above the anchor: the range shrank only if the mouse
                    // moved down, toward the anchor.
                    if (mouseMoveRemoveBefore && mouseMoveRemoveAfter)
                    {
                        if (lastMouseIndex < itemIndex)
                        {
                            // Example: anchor 10, last mouse 3, now 6 removes 3..5.
                            this.markedItems.RemoveIndexes(lastMouseIndex, itemIndex - lastMouseIndex);
                        }
                    }
                    else if (!mouseMoveRemoveBefore && !mouseMoveRemoveAfter)
                    {
                        if (lastMouseIndex > itemIndex)
                        {
                            this.markedItems.RemoveIndexes(itemIndex + 1, lastMouseIndex - itemIndex);
                        }
                    }
                    else
                    {
                        // The mouse crossed the anchor, so the whole old side is removed before
                        // the new side is added below.
                        if (mouseMoveRemoveBefore)
                        {
                            this.markedItems.RemoveIndexes(lastMouseIndex, this.LastMarkedIndex - lastMouseIndex);
                        }
                        else
                        {
                            // Example: anchor 5, last mouse 9 removes 6..9; the anchor itself
                            // stays marked.
                            this.markedItems.RemoveIndexes(this.LastMarkedIndex + 1, lastMouseIndex - this.LastMarkedIndex);
                        }
                    }
                }

                // marking
                if (this.IsControlKeyDown && (this.firstMouseControlMarked == false))
                {
                    if (itemIndex < this.LastMarkedIndex)
                    {
                        this.markedItems.RemoveIndexes(itemIndex, this.LastMarkedIndex - itemIndex + 1);
                    }
                    else
                    {
                        this.markedItems.RemoveIndexes(this.LastMarkedIndex, itemIndex - this.LastMarkedIndex + 1);
                    }
                }
                else
                {
                    if (itemIndex < this.LastMarkedIndex)
                    {
                        // The range is inclusive at both ends: anchor 5 and mouse 2 add 2..5, four
                        // rows.
                        this.markedItems.AddIndexes(itemIndex, this.LastMarkedIndex - itemIndex + 1);
                    }
                    else
                    {
                        this.markedItems.AddIndexes(this.LastMarkedIndex, itemIndex - this.LastMarkedIndex + 1);
                    }
                }

                // The change event is only flagged here; it is raised on mouse up, focus loss or
                // key up, not on every move.
                this.FlagMarkedEvent();
            }

            #endregion
            #region Event sending methods

            /// <summary>
            /// Flag that pending events should be sent to parent.
            /// </summary>
            private void FlagMarkedEvent()
            {
                // The Ctrl flag is kept until the event is sent, so listeners can tell an added
                // marking from a replaced one.
                if (this.IsControlKeyDown)
                {
                    this.controlMark = true;
                }

                this.pendingEvents = true;
            }

            private void SendMarkedEvent()
            {
                if (this.owner.SelectedIndicesChanged != null)
                {
                    // controlMark is reset only when a listener exists, so without subscribers it
                    // carries over to a later event.
                    VirtualListBoxSelectedIndicesChangedEventArgs e = new VirtualListBoxSelectedIndicesChangedEventArgs(this.controlMark || this.discontiguousSelection);
                    this.owner.SelectedIndicesChanged(this, e);
                    this.controlMark = false;
                }
            }

            internal void SendPendingEvents()
            {
                // The flag is cleared before raising the event, so a handler that triggers
                // SendPendingEvents again does not send it twice.
                if (this.pendingEvents)
                {
                    this.pendingEvents = false;
                    this.SendMarkedEvent();
                }
            }
            #endregion
        }
        #endregion
    }
}
