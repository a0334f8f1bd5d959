using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// Picker for choosing items of a specified type.
    /// </summary>
    /// <typeparam name="T">The type of items displayed by this picker.</typeparam>
    [DoNotUseOutsideAssembly]
    internal abstract class ItemPicker<T> : IDisposable, IPicker
    {
        /// <summary>
        /// The default is eight buttons per row of the drop-down.
        /// </summary>
        private int columnCount = 8;

        #region Public methods and properties
        /// <summary><see cref="ValuePickerBase.ValueChanged"/></summary>
        public event EventHandler ItemChanged;

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public T Item
        {
            get
            {
                return this.item;
            }
            set
            {
                // ItemChanged is raised on every assignment, even when the value is unchanged.
                this.item = value;
                this.OnItemChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the list of items to display.
        /// </summary>
        public IList<T> Items
        {
            get { return this.items; }
            // Assigning Items does not rebuild the buttons; Initialize must run afterwards.
            set { this.items = value; }
        }

        /// <summary>
        /// <see cref="ValuePickerBase.Value"/>
        /// </summary>
        public object Value
        {
            get { return this.Item; }
            // A value of the wrong type throws InvalidCastException, and null throws when T is a
            // value type.
            set { this.Item = (T)value; }
        }

        #endregion

        internal ItemPicker()
        {
            // Setup dropDown
            this.dropDown = new ToolStripDropDown();
            this.dropDown.LayoutStyle = ToolStripLayoutStyle.Table;
            ((TableLayoutSettings)this.dropDown.LayoutSettings).ColumnCount = this.columnCount;
            // Each item bitmap is drawn at this size in pixels.
            this.itemSize = new Size(18, 18);

            // Setup delayedFocusTimer
            this.delayedFocusTimer = new Timer();
            this.delayedFocusTimer.Tick += this.delayedFocusTimer_Tick;
            // A 10 ms delay; the timer stops itself after its first tick.
            this.delayedFocusTimer.Interval = 10;
        }

        /// <summary>
        /// <see cref="IDisposable.Dispose"/>
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Initializes the <seealso cref="ItemPicker&lt;T&gt;"/>
        /// </summary>
        /// <remarks>
        /// The object must be initialized before use. Initializing it multiple
        /// times has no effect.
        /// </remarks>
        public virtual void Initialize()
        {
            // Initialize throws when Items is null. Each call clears and rebuilds all buttons from
            // the current Items.
            Robustness.ValidateArgumentNotNull("items", this.items);
            this.PopulateDropDown();
        }

        /// <summary>
        /// <see cref="ValuePickerBase.Show(Point)"/>
        /// </summary>
        /// <param name="screenLocation"><see cref="ValuePickerBase.Show(Point)"/></param>
        public void Show(Point screenLocation)
        {
            // Only ToolStripButton entries are touched. A button is checked only when its Tag
            // equals Item, so a null Item leaves every button unchecked.
            for (int i = 0; i < this.dropDown.Items.Count; i++)
            {
                if (this.dropDown.Items[i] is ToolStripButton button)
                {
                    // The null check comes before the cast, since unboxing null throws when T is a
                    // value type.
                    if (button.Tag != null)
                    {
                        T t = (T)button.Tag;
                        if (t != null && t.Equals(this.Item))
                        {
                            button.CheckState = CheckState.Checked;
                            continue;
                        }
                    }

                    button.CheckState = CheckState.Unchecked;
                }
            }

            this.dropDown.Show(screenLocation);
            this.SetFocus();
        }

        /// <summary>
        /// Dispose managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">True if this method is called from <see cref="IDisposable.Dispose"/></param>
        protected virtual void Dispose(bool disposing)
        {
            // The fields are set to null so that a second Dispose call skips them.
            if (disposing)
            {
                if (this.dropDown != null)
                {
                    this.dropDown.Dispose();
                    this.dropDown = null;
                }

                if (this.delayedFocusTimer != null)
                {
                    this.delayedFocusTimer.Dispose();
                    this.delayedFocusTimer = null;
                }
            }
        }

        #region Methods that subclasses should override

        /// <summary>
        /// Raises the <see cref="ItemChanged"/> event.
        /// </summary>
        /// <param name="eventArgs">Event data.</param>
        private void OnItemChanged(EventArgs eventArgs)
        {
            this.ItemChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Called when an item should be drawn.
        /// </summary>
        /// <param name="g">Graphics that will be used to draw the item.</param>
        /// <param name="bounds">The bounds of the item to draw.</param>
        /// <param name="currentItem">The item to draw.</param>
        protected abstract void DrawItem(Graphics g, RectangleF bounds, T currentItem);

        #endregion

        #region Internal drawing methods and properties

        protected ToolStripDropDown dropDown;

        protected Size itemSize;
        private Timer delayedFocusTimer;
        private T item;
        private IList<T> items;

        /// <summary>
        /// Gets or sets the amount of columns this picker displays. Has to be set before the picker is initialized.
        /// </summary>
        protected int ColumnCount
        {
            get { return this.columnCount; }
            // This writes through to dropDown, so it throws after Dispose, when dropDown is null.
            set
            {
                this.columnCount = value;
                ((TableLayoutSettings)this.dropDown.LayoutSettings).ColumnCount = value;
            }
        }

        private void PopulateDropDown()
        {
            //We create a dropDown with the layoutStyle Table. This allows us to set a number of columns per row. The content size
            //of the dropDown will give us the correct size and shape for our drop down. No need to scroll or hardcode a height
            //for the dropdown.
            //A bit more automatic than the HorizontalStackLayout.

            //Build the dropDown based on the structure given in the Items property
            this.dropDown.Items.Clear();

            for (int i = 0; i < this.items.Count; i++)
            {
                T patternItem = this.items[i];

                //Create an image showing what the item looks like
                Bitmap patternImage = new Bitmap(this.itemSize.Width, this.itemSize.Height);

                GraphicsUnit patternGraphicsUnit = GraphicsUnit.Pixel;
                // For an 18x18 bitmap with pixel units this gives (0, 0, 18, 18).
                RectangleF patternBounds = patternImage.GetBounds(ref patternGraphicsUnit);

                using (Graphics g = Graphics.FromImage(patternImage))
                {
                    this.DrawItem(g, patternBounds, patternItem);
                }

                ToolStripButton tsButton = new ToolStripButton();
                tsButton.Image = patternImage;
                tsButton.Tag = patternItem;
                tsButton.Size = this.itemSize;
                // Without scaling, the image is shown at the exact pixel size it was drawn at.
                tsButton.ImageScaling = ToolStripItemImageScaling.None;
                this.dropDown.Items.Add(tsButton);
                tsButton.Click += this.tsButton_Clicked;
            }
        }

        private void SetFocus()
        {
            //If we are using vista we need to delay the focus after we show the
            // dropdown because of an vista bug.
            if (SystemEnvironment.IsAtLeastWindowsVista)
            {
                this.delayedFocusTimer.Start();
            }
            else
            {
                this.dropDown.Focus();
            }
        }

        private void delayedFocusTimer_Tick(object sender, EventArgs e)
        {
            // The drop-down may have closed before the tick, so focus is only given to a visible
            // drop-down that has a handle.
            if (this.dropDown.Visible && this.dropDown.IsHandleCreated)
            {
                this.dropDown.Focus();
            }

            this.delayedFocusTimer.Stop();
        }

        #endregion Internal drawing methods and properties

        private void tsButton_Clicked(object sender, EventArgs e)
        {
            ToolStripButton button = (ToolStripButton)sender;
            // Assigning Item raises ItemChanged.
            this.Item = (T)button.Tag;
        }
    }
}
