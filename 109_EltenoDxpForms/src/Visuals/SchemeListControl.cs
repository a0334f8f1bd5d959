/*
 * Hosts a grid in virtual mode and a progress label in the same area, and swaps between them as
 * interaction is enabled or disabled. Cell values are read and written only through the
 * SchemeCellValueNeeded and SchemeCellValuePushed hooks, which derived classes override, and reads
 * are skipped while initGrid is set. A click or an edit attempt in the column named ItemColumnName
 * opens the assigned picker just below that cell. A choice made in the picker returns through
 * SchemePickerItemSelected, except for the change caused when the picker is seeded with the cell's
 * value. Nested column and cell types draw colour swatches and text cells that hold CellValueItem
 * values.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// A control that can be used for showing a (partly virtual) list of mappings.
    /// </summary>
    /// <exclude/>
    [DoNotUseOutsideAssembly]
    class SchemeListControl : UserControl
    {
        /// <summary>
        /// Cell clicks and edit attempts are matched against this name to decide whether to open
        /// the picker. DataGridViewColorButtonColumn.Create gives its column this name.
        /// </summary>
        public const string ItemColumnName = "ItemColumn";
        public const string CategoryColumnName = "CategoryColumn";

        /// <summary>
        /// While true, grid_CellValueNeeded does not call SchemeCellValueNeeded. Being protected,
        /// derived classes can set it while they build columns or rows.
        /// </summary>
        protected bool initGrid;
        /// <summary>
        /// EnableInteraction and DisableInteraction return early when this already matches.
        /// InteractionEnabledChanged therefore fires only on a real change. It starts false.
        /// </summary>
        private bool isInteractionEnabled;
        private IPicker picker;
        /// <summary>
        /// True only while ShowPicker assigns picker.Value, so picker_ItemChanged ignores the
        /// ItemChanged raised by that assignment.
        /// </summary>
        private bool isUpdatingPicker;
        private IContainer components;
        protected DataGridView grid;
        protected Label progressLabel;

        /// <summary>
        /// This event is fired when the interaction state has changed.
        /// </summary>
        public event EventHandler InteractionEnabledChanged;

        /// <summary>
        /// Creates a mostly uninitialized SchemeListControl
        /// </summary>
        internal SchemeListControl()
        {
            // Must run before the handlers below, because it creates the grid they attach to.
            InitializeComponent();

            grid.AutoGenerateColumns = false;
            // In virtual mode the grid keeps no values. It asks for each one through
            // CellValueNeeded and reports edits through CellValuePushed, both forwarded to the
            // Scheme hooks.
            grid.VirtualMode = true;

            grid.CellValueNeeded += grid_CellValueNeeded;
            grid.CellValuePushed += grid_CellValuePushed;
            grid.CellContentClick += grid_CellContentClick;
            grid.CellBeginEdit += grid_CellBeginEdit;
        }

        /// <summary>
        /// Gets a value indicating whether the control is enabled for interaction.
        /// </summary>
        public bool IsInteractionEnabled { get { return isInteractionEnabled; } }

        /// <summary>
        /// The enclosed grid view
        /// </summary>
        protected DataGridView GridView { get { return grid; } }

        /// <summary>
        /// The control owns the assigned picker. Replacing it unhooks the old picker and disposes
        /// it when it implements IDisposable, and Dispose does the same. The new value must be
        /// non-null, since the setter subscribes to its ItemChanged.
        /// </summary>
        protected IPicker Picker
        {
            get
            {
                return picker;
            }
            set
            {
                if (picker != null)
                {
                    picker.ItemChanged -= picker_ItemChanged;

                    IDisposable disposablePicker = picker as IDisposable;
                    if (disposablePicker != null)
                    {
                        disposablePicker.Dispose();
                    }
                }

                picker = value;
                picker.ItemChanged += picker_ItemChanged;
            }
        }

        /// <summary>
        /// A read-only text column that takes the remaining width and cannot be resized, named
        /// CategoryColumnName.
        /// </summary>
        protected static DataGridViewColumn CreateCategoryColumn()
        {
            DataGridViewTextBoxColumn categoryColumn = new DataGridViewTextBoxColumn();
            categoryColumn.Name = CategoryColumnName;
            categoryColumn.Resizable = DataGridViewTriState.False;
            categoryColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            categoryColumn.ReadOnly = true;
            return categoryColumn;
        }

        void grid_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            SchemeCellValuePushed(e);
        }

        /// <summary>
        /// When initGrid is set, e.Value is left as supplied, so the cell shows no value from the
        /// hook.
        /// </summary>
        void grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (!initGrid)
            {
                SchemeCellValueNeeded(e);
            }
        }
        /// <summary>
        /// A repaint makes the virtual-mode grid ask again for the values of visible cells, so
        /// changed data shows without rebuilding rows.
        /// </summary>
        public void InvalidateGrid()
        {
            GridView.Invalidate();
        }

        /// <summary>
        /// Shows the grid, hides the progress label and raises InteractionEnabledChanged, but only
        /// on a change from disabled to enabled.
        /// </summary>
        public void EnableInteraction()
        {
            if(isInteractionEnabled)
            {
                return;
            }
            isInteractionEnabled = true;
            progressLabel.Visible = false;
            grid.Visible = true;

            if (InteractionEnabledChanged != null)
            {
                InteractionEnabledChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Hides both controls without touching isInteractionEnabled or raising the event. If the
        /// control was enabled, a later EnableInteraction returns early and leaves the grid hidden.
        /// DisableInteraction followed by EnableInteraction shows it again.
        /// </summary>
        public void Disable()
        {
            grid.Visible = false;
            progressLabel.Visible = false;
            
        }
        /// <summary>
        /// Order: the flag is cleared, then DisableInteractionCore runs while the grid is still
        /// visible, then the progress label replaces the grid, and only then is the event raised.
        /// </summary>
        public void DisableInteraction()
        {
            if (!isInteractionEnabled)
            {
                return;
            }
            isInteractionEnabled = false;
            DisableInteractionCore();

            grid.Visible = false;
            progressLabel.Visible = true;

            if (InteractionEnabledChanged != null)
            {
                InteractionEnabledChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Empty hook that derived classes can use to stop their own work when interaction is
        /// disabled.
        /// </summary>
        public virtual void DisableInteractionCore()
        {
        }

        /// <summary>
        /// Does nothing when no picker is set or the cell's value is null. In virtual mode, reading
        /// the cell's Value gets it through CellValueNeeded, so SchemeCellValueNeeded supplies the
        /// item shown in the picker.
        /// </summary>
        protected virtual void ShowPicker(int rowIndex, int colIndex)
        {
            if (picker == null)
            {
                return;
            }

            object item = grid[colIndex, rowIndex].Value;
            if (item == null)
            {
                return;
            }

            // The flag must be reset right after the assignment, so that later user changes in the
            // picker are reported again.
            isUpdatingPicker = true;
            picker.Value = item;
            isUpdatingPicker = false;
            Point location = CalculatePickerPosition(rowIndex, colIndex);
            picker.Show(location);
        }

        /// <summary>
        /// Uses the whole cell rectangle (cutOverflow false). The cell's bottom-left point is
        /// converted to screen coordinates. For example, a cell at grid point (10, 40) that is 22
        /// high gives (10, 62) in grid coordinates before conversion.
        /// </summary>
        protected Point CalculatePickerPosition(int rowIndex, int colIndex)
        {
            Rectangle cellRectangle = grid.GetCellDisplayRectangle(colIndex, rowIndex, false);
            Point bottomLeft = new Point(cellRectangle.Left, cellRectangle.Bottom);
            return grid.PointToScreen(bottomLeft);
        }

        void grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (grid.Columns[e.ColumnIndex].Name == ItemColumnName)
            {
                ShowPicker(e.RowIndex, e.ColumnIndex);
            }
        }

        /// <summary>
        /// Cancelling keeps the item cell from entering edit mode. The picker then takes the place
        /// of an in-place editor for that column.
        /// </summary>
        private void grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (grid.Columns[e.ColumnIndex].Name == ItemColumnName)
            {
                e.Cancel = true;
                ShowPicker(e.RowIndex, e.ColumnIndex);
            }
        }

        /// <summary>
        /// Reads the value from the stored picker, not from sender, and passes it to the derived
        /// class.
        /// </summary>
        private void picker_ItemChanged(object sender, EventArgs e)
        {
            if (!isUpdatingPicker)
            {
                SchemePickerItemSelected(picker.Value);
            }
        }


        /// <summary>
        /// Releases the picker in the same way as the Picker setter and then clears the field, so
        /// it is not released twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }

                if (picker != null)
                {
                    picker.ItemChanged -= picker_ItemChanged;

                    IDisposable disposablePicker = picker as IDisposable;
                    if (disposablePicker != null)
                    {
                        disposablePicker.Dispose();
                    }

                    picker = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Hook called with the picker's new value after a user choice. It does nothing by default.
        /// </summary>
        protected virtual void SchemePickerItemSelected(object value)
        {
        }

        protected virtual void SchemeCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
        }

        /// <summary>
        /// Hook for values the user has committed in the grid. It does nothing by default.
        /// </summary>
        protected virtual void SchemeCellValuePushed(DataGridViewCellValueEventArgs e)
        {
        }

        /// <summary>
        /// The progress label is added before the grid, so it sits above the grid at the origin.
        /// Both start visible until EnableInteraction, DisableInteraction or Disable hides one of
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            grid = new DataGridView();
            progressLabel = new Label();
            ((ISupportInitialize)grid).BeginInit();
            SuspendLayout();

            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.BackgroundColor = SystemColors.Window;
            grid.BorderStyle = BorderStyle.Fixed3D;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            grid.ColumnHeadersVisible = false;
            grid.Dock = DockStyle.Fill;
            grid.Location = new Point(0, 0);
            grid.MultiSelect = false;
            grid.Name = "grid";
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            grid.Size = new Size(271, 280);
            grid.StandardTab = true;
            grid.TabIndex = 0;

            progressLabel.AutoSize = true;
            progressLabel.Location = new Point(0, 0);
            progressLabel.Name = "progressLabel";
            progressLabel.Size = new Size(96, 13);
            progressLabel.TabIndex = 1;
            progressLabel.Text = Resources.SchemeListControlAsynchronousProgressTitleUpdatingList;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(progressLabel);
            Controls.Add(grid);
            Name = "SchemeListControl";
            Size = new Size(271, 280);
            ((ISupportInitialize)grid).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #region Subclasses
        /// <summary>
        /// Swatch column for the picker slot: 21 pixels wide, fixed size, holding Color values,
        /// read-only, and named ItemColumnName so clicks open the picker.
        /// </summary>
        internal class DataGridViewColorButtonColumn : DataGridViewButtonColumn
        {
            public static DataGridViewColumn Create()
            {
                DataGridViewColorButtonColumn colorSchemeColumn = new DataGridViewColorButtonColumn();
                colorSchemeColumn.Width = 21;
                colorSchemeColumn.Resizable = DataGridViewTriState.False;
                colorSchemeColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                colorSchemeColumn.ValueType = typeof(Color);
                colorSchemeColumn.Name = ItemColumnName;
                colorSchemeColumn.ReadOnly = true;
                return colorSchemeColumn;
            }

            public DataGridViewColorButtonColumn()
            {
                // Every cell of this column draws a colour square instead of a button.
                CellTemplate = new DataGridViewColorButtonCell();
            }
        }

        internal class DataGridViewColorButtonCell : DataGridViewButtonCell
        {
            public DataGridViewColorButtonCell() 
            {
            }

            /// <summary>
            /// Makes the content area square, using the base height. Base bounds of 60×18 become
            /// 18×18 at the same left edge, so only that area counts as a content click.
            /// </summary>
            protected override Rectangle GetContentBounds(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex)
            {
                Rectangle contentBounds = base.GetContentBounds(graphics, cellStyle, rowIndex);
                contentBounds.Width = contentBounds.Height;
                return contentBounds;
            }

            /// <summary>
            /// Asks for a square the height of the constraint and ignores the constraint's width.
            /// </summary>
            protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
            {
                return new Size(constraintSize.Height, constraintSize.Height);
            }

            /// <summary>
            /// A null value paints nothing, not even background or border. Any other value is cast
            /// to Color.
            /// </summary>
            protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
            {
                if (value == null)
                {
                    return;
                }

                Rectangle colorRect = cellBounds;
                int squareLength = 13; // Same as the checkbox.
                // A single top border moves the square one pixel to the left.
                if (advancedBorderStyle.Top == DataGridViewAdvancedCellBorderStyle.Single)
                {
                    colorRect.X -= 1;
                }
                // Both offsets use the cell height, so the square sits at the left inside an
                // imaginary square cell. A 22-pixel-high cell gives (22 - 13) / 2 = 4 in integer
                // division, so the square is placed at +4, +4.
                colorRect.X += (colorRect.Height - squareLength) / 2;
                colorRect.Y += (colorRect.Height - squareLength) / 2;
                colorRect.Height = squareLength;
                colorRect.Width = squareLength;
                if ((paintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground)
                {
                    Color color = (Color)value;
                    SolidBrush foreground = new SolidBrush(color);
                    // The background is filled only when that part is requested, using the
                    // selection colour for a selected cell. It is drawn before the swatch so the
                    // swatch stays on top.
                    if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
                    {
                        SolidBrush background;
                        if ((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected)
                        {
                            background = new SolidBrush(cellStyle.SelectionBackColor);
                        }
                        else
                        {
                            background = new SolidBrush(cellStyle.BackColor);
                        }
                        graphics.FillRectangle(background, cellBounds);
                        background.Dispose();
                    }
                    graphics.FillRectangle(foreground, colorRect);
                    foreground.Dispose();
                    // The border uses three quarters of each channel, so (200, 100, 40) gives
                    // (150, 75, 30), fully opaque. DrawRectangle covers width + 1 pixels, so the
                    // outline reaches one pixel past the fill on the right and at the bottom.
                    using (Pen borderBrush = new Pen(Color.FromArgb(color.R * 3 / 4, color.G * 3 / 4, color.B * 3 / 4)))
                    {
                        graphics.DrawRectangle(borderBrush, colorRect);
                    }
                }
                // The cell border is drawn last, above the swatch and background.
                if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
                {
                    PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
                }
            }
        }

        /// 
        /// A class used to determine if a column value is read-only or not.
        /// 
        [DoNotUseOutsideAssembly]
        internal class CellValueItem
        {
            private string value;
            private bool readOnly;

            /// <summary>
            /// Constructs a cell value item.
            /// 
            /// The value parameter is the value to be displayed.
            /// The boolean parameter determines if the cell column value is read-only or not.
            /// </summary>
            public CellValueItem(string value, bool readOnly)
            {
                this.value = value;
                this.readOnly = readOnly;
            }

            public bool ReadOnly
            {
                get { return readOnly; }
                set { readOnly = value; }
            }

            public string Value
            {
                get { return value; }
                set { this.value = value; }
            }

            /// <summary>
            /// Returns only the text, so converting an item with ToString gives its display string.
            /// </summary>
            override public string ToString()
            {
                return value;
            }
        }

        /// 
        /// Cell type for SchemeListControl. To support CellValueItem cell values, all
        /// DataGridView objects must use DataGridViewExtendedTextCell.
        /// 
        [DoNotUseOutsideAssembly]
        internal class DataGridViewExtendedTextColumn : DataGridViewTextBoxColumn
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public DataGridViewExtendedTextColumn()
            {
                // Gives each cell of the column the unwrapping text cell type below.
                CellTemplate = new DataGridViewExtendedTextCell();
            }
        }

        /// 
        /// Cell type for SchemeListControl. To support CellValueItem cell values, all
        /// DataGridView objects must use DataGridViewExtendedTextCell.
        /// 
        [DoNotUseOutsideAssembly]
        internal class DataGridViewExtendedTextCell : DataGridViewTextBoxCell
        {
            /// <summary>
            /// A non-null value must be a CellValueItem, since it is cast without a check. Any
            /// other type throws InvalidCastException. Null is passed through unchanged.
            /// </summary>
            protected override Object GetFormattedValue(Object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
            {
                if (value != null)
                {
                    // Bypass main work in base methods. When direction is "write" (from value to display),
                    // all DataGridView objects must be of type DataGridViewExtendedTextCell and value must be of type CellValueItem.
                    value = ((CellValueItem)value).Value;
                }

                return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
            }

            protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
            {
                // When the value is read-only, make text dimmer before calling base painting method.
                Color foreColor = Color.Empty;
                // A null value does not change the colour. A read-only item is painted in
                // ControlDarkDark.
                CellValueItem item = (CellValueItem)value;
                if (item != null && item.ReadOnly)
                {
                    foreColor = cellStyle.ForeColor;
                    cellStyle.ForeColor = SystemColors.ControlDarkDark;
                }
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

                // Restore the original color
                if (item != null && item.ReadOnly)
                {
                    // The style object passed in is changed in place, so its colour is reset after
                    // painting to stop the dim colour spreading to other drawing.
                    cellStyle.ForeColor = foreColor;
                }
            }
        }
        #endregion
    }
}
