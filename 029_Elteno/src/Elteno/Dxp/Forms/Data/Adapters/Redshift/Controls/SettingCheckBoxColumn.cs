/*
 * Provides a checkbox column that sorts the grid's rows into checked and unchecked key/value pairs
 * and lays a custom control over its header cell. Attaching the column to a grid runs Initialize,
 * which creates that header control, adds it to the grid's controls and subscribes to grid events.
 * DisposeColumn undoes those subscriptions, removes and disposes the control and removes the
 * column by name. Each paint of the header cell moves the overlay, and style or enabled changes
 * copy the header colors again. Dirty-state changes commit checkbox edits at once, so the settings
 * properties read the latest click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.Adapters.Redshift.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls
{
    /// <summary>
    /// A DataGridViewColumn for a DataGridView that can be used to get information about which rows should be saved.
    /// </summary>
    internal class SettingCheckBoxColumn : DataGridViewCheckBoxColumn
    {
        /// <summary>
        /// The properties and DisposeColumn find the column by this name, so it must stay equal to
        /// the Name set in the constructor and be unique in the grid.
        /// </summary>
        private const string CheckBoxColumnName = "saveColumn";
        private static readonly Color HeaderCellHoverColor = Color.FromArgb(255, 217, 235, 249);

        private CheckBoxColumnHeaderControl checkBoxColumnHeaderControl;

        /// <summary>
        /// Initializes a new instance of the SettingCheckBoxColumn class.
        /// </summary>
        public SettingCheckBoxColumn()
        {
            Name = CheckBoxColumnName;
        }

        /// <summary>
        /// Gets the index of the column.
        /// </summary>
        public int SettingCheckBoxColumnIndex
        {
            get
            {
                // Yields -1 when the grid holds no column with this name.
                return DataGridView.Columns[CheckBoxColumnName]?.Index ?? -1;
            }
        }

        /// <summary>
        /// Gets the key value pairs of the rows what has be checked as a readonly dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, string> CheckedSettings
        {
            get
            {
                var checkedSettings = new Dictionary<string, string>();
                // The new-entry row is skipped so its empty cells are not read as a setting.
                foreach (DataGridViewRow row in DataGridView.GetAllButNewEntryRow())
                {
                    var cells = row.Cells;
                    object isLeaveChecked = cells[CheckBoxColumnName].Value;
                    // A cell that was never set has a null Value and does not count as checked. A
                    // non-null value is cast to bool.
                    if (isLeaveChecked != null && (bool)isLeaveChecked == true)
                    {
                        // The key comes from column 0 and the value from column 1, both cast to
                        // string. Dictionary.Add throws ArgumentException if two checked rows
                        // share a key, and ArgumentNullException for a null key.
                        checkedSettings.Add((string)cells[0].Value, (string)cells[1].Value);
                    }
                }

                return checkedSettings;
            }
        }

        /// <summary>
        /// Gets the key value pairs of the rows what has been unchecked as a readonly dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, string> UncheckedSettings
        {
            get
            {
                var unchekedSettings = new Dictionary<string, string>();
                foreach (DataGridViewRow row in DataGridView.GetAllButNewEntryRow())
                {
                    var cells = row.Cells;
                    object isLeaveChecked = cells[CheckBoxColumnName].Value;
                    // This is the exact complement of the test in CheckedSettings, so each row
                    // except the new-entry row lands in exactly one of the two dictionaries.
                    if (isLeaveChecked == null || (bool)isLeaveChecked == false)
                    {
                        unchekedSettings.Add((string)cells[0].Value, (string)cells[1].Value);
                    }
                }

                return unchekedSettings;
            }
        }

        /// <summary>
        /// Releases all the resources used by this DataGridViewColumn instance
        /// </summary>
        public new void Dispose()
        {
            // Both Dispose methods hide the base methods rather than override them, so
            // DisposeColumn runs only when they are called through a SettingCheckBoxColumn
            // reference.
            base.Dispose();
            DisposeColumn();
        }

        /// <summary>
        /// A method called when the DataGridView property has changed.
        /// </summary>
        protected override void OnDataGridViewChanged()
        {
            base.OnDataGridViewChanged();
            // This runs on every change of grid, including detaching, where Initialize does
            // nothing because DataGridView is null.
            Initialize();
        }

        private void Initialize()
        {
            if (DataGridView != null)
            {
                checkBoxColumnHeaderControl = new CheckBoxColumnHeaderControl()
                {
                    InfoTooltip = Resources.AuthSettingSaveSecurityRisk,
                };

                // Keeps the column at least as wide as the header control prefers, so the overlay
                // is not squeezed.
                MinimumWidth = checkBoxColumnHeaderControl.PreferredSize.Width;

                // The control is hosted in the grid's own Controls collection, so its Location is
                // in grid coordinates and can match the header cell rectangle.
                DataGridView.Controls.Add(checkBoxColumnHeaderControl);

                // Entering and leaving the overlay switches its background between the hover color
                // and the grid's header color.
                checkBoxColumnHeaderControl.MouseEnter += (object sender, EventArgs args) => OnHeaderCellMouseHover(true);
                checkBoxColumnHeaderControl.MouseLeave += (object sender, EventArgs args) => OnHeaderCellMouseHover(false);

                DataGridView.EnabledChanged += DataGridViewEnabledChanged;
                DataGridView.CurrentCellDirtyStateChanged += DataGridViewCellDirtyStateChanged;
                DataGridView.CellPainting += DataGridViewCellPainting;
                DataGridView.StyleChanged += DataGridViewStyleChanged;
            }
        }

        /// <summary>
        /// Releases all the resources owned by the column.
        /// </summary>
        /// <param name="disposing">If the column is disposing</param>
        public new void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            DisposeColumn();
        }

        private void DisposeColumn()
        {
            if (DataGridView != null)
            {
                DataGridView.EnabledChanged -= DataGridViewEnabledChanged;
                DataGridView.CurrentCellDirtyStateChanged -= DataGridViewCellDirtyStateChanged;
                DataGridView.CellPainting -= DataGridViewCellPainting;
                DataGridView.StyleChanged -= DataGridViewStyleChanged;

                if (checkBoxColumnHeaderControl != null)
                {
                    DataGridView.Controls.Remove(checkBoxColumnHeaderControl);
                    checkBoxColumnHeaderControl.Dispose();
                }

                // The column is removed by name, which also detaches it from the grid.
                DataGridView.Columns.Remove(CheckBoxColumnName);
            }
        }

        private void UpdateCheckBoxColumnHeaderCellAppearance()
        {
            if (checkBoxColumnHeaderControl != null && DataGridView != null)
            {
                // Copies the grid's header colors so the overlay matches the other header cells.
                checkBoxColumnHeaderControl.BackColor = DataGridView.ColumnHeadersDefaultCellStyle.BackColor;
                checkBoxColumnHeaderControl.ForeColor = DataGridView.ColumnHeadersDefaultCellStyle.ForeColor;
            }
        }

        private void DataGridViewEnabledChanged(object sender, EventArgs e)
        {
            UpdateCheckBoxColumnHeaderCellAppearance();
        }

        private void DataGridViewStyleChanged(object sender, EventArgs args)
        {
            UpdateCheckBoxColumnHeaderCellAppearance();
        }

        private void OnHeaderCellMouseHover(bool isMousePointerHovering)
        {
            if (checkBoxColumnHeaderControl != null && DataGridView != null)
            {
                // On leave, the control reads the grid's current header BackColor instead of a
                // stored color, so it follows any style change made while hovering.
                checkBoxColumnHeaderControl.BackColor = isMousePointerHovering ? HeaderCellHoverColor : DataGridView.ColumnHeadersDefaultCellStyle.BackColor;
            }
        }

        private void DataGridViewCellDirtyStateChanged(object sender, EventArgs args)
        {
            if (DataGridView?.CurrentCell is DataGridViewCheckBoxCell)
            {
                // A checkbox click normally stays uncommitted until the cell loses focus.
                // Committing on the dirty-state event makes the new value show in Value at once.
                // This happens for any checkbox cell in the grid, not only this column.
                DataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void DataGridViewCellPainting(object sender, DataGridViewCellPaintingEventArgs args)
        {
            // RowIndex -1 is the column header row, so only painting this column's header moves
            // the overlay.
            if (args.RowIndex == -1 && args.ColumnIndex == SettingCheckBoxColumnIndex)
            {
                UpdateCheckBoxColumnHeaderControlBounds(args.ColumnIndex, args.RowIndex);
            }
        }

        private void UpdateCheckBoxColumnHeaderControlBounds(int columnIndex, int rowIndex)
        {
            if (DataGridView == null)
            {
                return;
            }

            // With cutOverflow set to true, only the visible part of the cell is returned, so a
            // header scrolled partly out of view gets a narrower overlay.
            var checkBoxHeader = DataGridView.GetCellDisplayRectangle(columnIndex, rowIndex, true);
            // The overlay is inset by one pixel at the top and bottom. For example, a
            // 24-pixel-high header at Y 0 gives a 22-pixel control at Y 1, leaving the cell's edge
            // pixels uncovered.
            checkBoxColumnHeaderControl.Size = new Size()
            {
                Width = checkBoxHeader.Width,
                Height = checkBoxHeader.Height - 2,
            };

            checkBoxColumnHeaderControl.Location = new Point()
            {
                X = checkBoxHeader.Location.X,
                Y = checkBoxHeader.Location.Y + 1,
            };
        }
    }
}
