/*
 * Edits a list of box plot reference points. A checked list shows each point's method display name
 * and whether it is visible. Colour, marker shape and line style pickers, plus line/marker radio
 * buttons, edit the selected point. Initialize rebuilds the list from adapters kept in each item's
 * Tag, and every editor event writes straight back to the selected adapter. UpdateControls
 * re-reads the adapters after outside changes. The isUpdatingControls flag stops the radio-button
 * handlers from treating values pushed by UpdateConnectedItems as user edits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using System.Drawing;
using Elteno.Dxp.Application.UserPreferences;
namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal partial class BoxPlotReferencePointControl : UserControl
    {
        /// <summary>
        /// True only while UpdateConnectedItems pushes adapter values into the editors. Setting the
        /// radio buttons there raises CheckedChanged, and both handlers return early on this flag
        /// so that change is not written back as a user edit and they do not call back in.
        /// </summary>
        private bool isUpdatingControls;

        public BoxPlotReferencePointControl()
        {
            InitializeComponent();

            // The marker palette starts from the defaults with Line and Bar removed, so the shape
            // picker offers only point markers; line display is chosen through the line radio
            // button and the line style picker.
            MarkerShapePalette palette = new MarkerShapePalette();
            palette.SetDefault();

            palette.Shapes.Remove(MarkerType.Line);
            palette.Shapes.Remove(MarkerType.Bar);

            shapeComboBox.Palette = palette;
            shapeComboBox.ShapeChanged += new EventHandler(shapeComboBox_ShapeChanged);

            // This overrides the designer setting of false, so the colour picker offers a reset
            // button at run time.
            colorComboBox.ShowResetButton = true;
            colorComboBox.Palette = ColorPalette.PaletteColors;

            LineStylePalette lineStylePalette = new LineStylePalette();
            lineStylePalette.SetDefaults();
            lineStyleComboBox.Palette = lineStylePalette;
            lineStyleComboBox.LineStyleChanged += new EventHandler(lineStyleComboBox_LineStyleChanged);
        }

        /// <summary>
        /// Captures the selected row index, rebuilds one item per adapter (the display name as text
        /// and tooltip, Visible as the check state, the adapter in Tag), then reselects the same
        /// row position. Method is dereferenced without a check, so every adapter passed in must be
        /// Available; the property page filters on that before calling.
        /// </summary>
        internal void Initialize(IList<ReferencePointAdapter> referencePoints)
        {
            int activeIndex = GetSelectedIndex();

            itemsListBox.SuspendLayout();
            itemsListBox.Items.Clear();

            foreach (ReferencePointAdapter referencePoint in referencePoints)
            {
                string text = referencePoint.Method.GetDisplayName();
                ListViewItem listViewItem = new ListViewItem(text);
                listViewItem.ToolTipText = text;
                listViewItem.Checked = referencePoint.Visible;
                listViewItem.Tag = referencePoint;
                itemsListBox.Items.Add(listViewItem);
            }

            itemsListBox.ResumeLayout();

            // Sized after all items are added, so the single header-less column fits the widest
            // name.
            columnHeader1.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);

            if (activeIndex != -1)
            {
                itemsListBox.Items[activeIndex].Selected = true;
                itemsListBox.Items[activeIndex].EnsureVisible();
            }
            // Called directly because reselecting may not raise SelectedIndexChanged. This makes
            // sure the editors show the selected point, or are disabled when nothing is selected,
            // after every rebuild.
            itemsListBox_SelectedIndexChanged(itemsListBox, EventArgs.Empty);
        }

        /// <summary>
        /// Re-reads every item's check state from its adapter, then refreshes the editors for the
        /// selected point. It is used when the model changes from outside this control.
        /// </summary>
        internal void UpdateControls()
        {
            itemsListBox.SuspendLayout();

            foreach (ListViewItem listViewItem in itemsListBox.Items)
            {
                listViewItem.Checked = ((ReferencePointAdapter)listViewItem.Tag).Visible;
            }
            itemsListBox.ResumeLayout();
            UpdateConnectedItems();
        }

        /// <summary>
        /// With no selection, the three pickers are disabled and the radio buttons keep their last
        /// state. Otherwise the colour picker is always enabled, and the radio buttons, enabled
        /// pickers and picker values follow the point. For example, ShowAsLine true checks the line
        /// button, enables the line style picker and disables the shape picker.
        /// </summary>
        private void UpdateConnectedItems()
        {
            if (isUpdatingControls)
            {
                return;
            }
            isUpdatingControls = true;

            ReferencePointAdapter point = SelectedReferencePointAdapter;

            if (point == null)
            {
                colorComboBox.Enabled = false;
                shapeComboBox.Enabled = false;
                lineStyleComboBox.Enabled = false;
            }
            else
            {
                colorComboBox.Enabled = true;

                bool showAsLine = point.ShowAsLine;
                lineRadioButton.Checked = showAsLine;
                lineStyleComboBox.Enabled = showAsLine;

                markerRadioButton.Checked = !showAsLine;
                shapeComboBox.Enabled = !showAsLine;

                colorComboBox.ColorInfo = point.Color;
                // The adapter exposes only a MarkerType, so a MarkerShape is built from it for the
                // picker.
                shapeComboBox.MarkerShape = new MarkerShape(point.MarkerType);
                lineStyleComboBox.LineStyle = point.LineStyle;
            }

            isUpdatingControls = false;
        }

        void itemsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateConnectedItems();
        }

        /// <summary>
        /// Adapter of the first selected row, or null when nothing is selected. MultiSelect is off,
        /// so at most one row can be selected.
        /// </summary>
        private ReferencePointAdapter SelectedReferencePointAdapter
        {
            get
            {
                if (itemsListBox.SelectedItems.Count > 0)
                {
                    return itemsListBox.SelectedItems[0].Tag as ReferencePointAdapter;
                }
                return null;
            }
        }

        /// <summary>
        /// -1 means no row is selected; Initialize then skips reselection.
        /// </summary>
        private int GetSelectedIndex()
        {
            if (itemsListBox.SelectedIndices.Count > 0)
            {
                return itemsListBox.SelectedIndices[0];
            }
            return -1;
        }

        /// <summary>
        /// ItemCheck fires before the check state changes, so the new state comes from e.NewValue.
        /// Selecting the toggled row first makes SelectedReferencePointAdapter that row's adapter,
        /// so Visible is written to the right point even if another row was selected.
        /// </summary>
        void itemsListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            itemsListBox.Items[e.Index].Selected = true; // to update correctly because of the event issue

            if (SelectedReferencePointAdapter != null)
            {
                SelectedReferencePointAdapter.Visible = e.NewValue == CheckState.Checked;
            }
        }

        /// <summary>
        /// Like the shape and line style handlers, this writes the picker value to the selected
        /// adapter and does nothing when no row is selected.
        /// </summary>
        void colorComboBox_ColorChanged(object sender, EventArgs e)
        {
            if (SelectedReferencePointAdapter != null)
            {
                SelectedReferencePointAdapter.Color = colorComboBox.ColorInfo;
            }
        }

        void shapeComboBox_ShapeChanged(object sender, EventArgs e)
        {
            if (SelectedReferencePointAdapter != null)
            {
                SelectedReferencePointAdapter.MarkerType = shapeComboBox.MarkerShape.MarkerType;
            }
        }

        void lineStyleComboBox_LineStyleChanged(object sender, EventArgs e)
        {
            if (SelectedReferencePointAdapter != null)
            {
                SelectedReferencePointAdapter.LineStyle = lineStyleComboBox.LineStyle;
            }
        }

        /// <summary>
        /// On a user change, this stores ShowAsLine = false and then refreshes, which swaps the
        /// enabled picker from line style to shape.
        /// </summary>
        private void markerRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdatingControls)
            {
                return;
            }

            if (SelectedReferencePointAdapter != null)
            {
                SelectedReferencePointAdapter.ShowAsLine = false;
            }

            UpdateConnectedItems();
        }

        /// <summary>
        /// Mirror of the marker handler: on a user change it stores ShowAsLine = true, and the
        /// refresh enables the line style picker and disables the shape picker.
        /// </summary>
        private void lineRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdatingControls)
            {
                return;
            }

            if (SelectedReferencePointAdapter != null)
            {
                SelectedReferencePointAdapter.ShowAsLine = true;
            }

            UpdateConnectedItems();
        }
    }
}
