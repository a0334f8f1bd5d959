/*
 * Editor panel for one cached column node: its source columns, description, filter, data type,
 * aggregation keys and data properties, plus save and save-as. InitializeControlCore creates the
 * controls and fills the data type list, and must run before InitializeFromNodeCore, which binds
 * them to the column. Edits flow from controls into the node, and the node's DescriptionChanged
 * and DataTypeChanged events flow back; each direction compares values first so an update does not
 * bounce back and forth. DeregisterNodeEventHandlersCore removes the two handlers added on
 * binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// Control for editing columns in the Information Designer
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal partial class ColumnPanelControl : NodeDesignerPanelControlBase
    {
        /// <summary>
        /// Constructs a ColumnPanelControl
        /// </summary>
        public ColumnPanelControl(DesignerForm controller, CachedColumnElement element)
            : base(controller, element)
        {
        }

        /// <summary>
        /// Implementation of abstract member <see cref="NodeDesignerPanelControlBase.InitializeFromNodeCore"/>
        /// </summary>
        protected override void InitializeFromNodeCore()
        {
            // Each embedded editor gets this panel as its controller.
            sourceCols.Initiate(this, Column.ColumnsExpression);
            descriptionTextBox.Text = Node.Description;
            // Balanced by DeregisterNodeEventHandlersCore, which removes this handler together
            // with the DataTypeChanged one.
            Node.DescriptionChanged += Column_DescriptionChanged;
            filterControl.Initiate(this, Column.Filter);
            // If this changes the selection, SelectedIndexChanged fires, finds the values equal
            // and writes nothing.
            dataTypeCombo.SelectedItem = Column.DataType;
            Column.DataTypeChanged += Column_DataTypeChanged;
            columnAggregationControl1.Initiate(this, Column);
            dataPropertiesControl.Element = Column;
            // Runs last so it reads the column after every control has been bound.
            expandExpanders();
        }

        void Column_DescriptionChanged(object sender, EventArgs e)
        {
            // Typing sets Node.Description, the node raises this event, and the text is already
            // equal, so it is not reassigned.
            if(descriptionTextBox.Text != Node.Description)
            {
                descriptionTextBox.Text = Node.Description;
            }
        }

        /// <summary>
        /// Implementation of abstract member <see cref="NodeDesignerPanelControlBase.DeregisterNodeEventHandlersCore"/>
        /// </summary>
        protected override void DeregisterNodeEventHandlersCore(CachedModelElement element)
        {
            // The cast assumes the element is a column, as this panel only edits columns.
            CachedColumnElement col = (CachedColumnElement)element;
            col.DataTypeChanged -= Column_DataTypeChanged;
            col.DescriptionChanged -= Column_DescriptionChanged;
        }

        // This constructor is not used
        private ColumnPanelControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Implementation of abstract member <see cref="NodeDesignerPanelControlBase.InitializeControlCore"/>
        /// </summary>
        protected override void InitializeControlCore()
        {
            // The public constructor does not call InitializeComponent; the controls exist only
            // once this method has run.
            InitializeComponent();

            // One entry per value of ColumnElementDataType; the handler is attached afterwards so
            // filling the list triggers nothing.
            foreach (ColumnElementDataType type in System.Enum.GetValues(typeof(ColumnElementDataType)))
            {
                dataTypeCombo.Items.Add(type);
            }
            dataTypeCombo.SelectedIndexChanged += dataTypeCombo_SelectedIndexChanged;
            // Sizes the table to its content; expandPanel_Layout repeats this when a child's
            // visibility changes.
            expandPanel.Height = expandPanel.PreferredSize.Height;
            // Replaces the designer's fixed Tag with the heading text as loaded from resources.
            descriptionExpander.Tag = descriptionExpander.Text;
        }

        /// <summary>
		/// Gets controls that should be disabled when there are error messages in the holder.
		/// </summary>
        protected override IList<Control> ErrorDisabledControls
        {
            get
            {
                // A new array each call; saving stays disabled while errors exist.
                return new Control[] { saveAsButton, saveButton };
            }
        }

        /// <summary>
        /// Gets controls that should be disabled when the node is not dirty.
        /// </summary>
        protected override IList<Control> DirtyDisabledControls
        {
            get
            {
                return new Control[] { saveButton };
            }
        }

        void dataTypeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Guard keeps the model from being rewritten when the combo merely mirrors a model
            // change.
            if((ColumnElementDataType)dataTypeCombo.SelectedItem != Column.DataType)
            {
                Column.DataType = (ColumnElementDataType)dataTypeCombo.SelectedItem;
            }
        }

        private void expandExpanders()
        {
            if(Column != null)
            {
                // A section is expanded only when it has content; none is collapsed here.
                if(!string.IsNullOrEmpty(Column.Description)) descriptionExpander.Expanded = true;
                if(Column.Filter.Columns.Count > 0) filterExpander.Expanded = true;
                if (Column.Aggregations.Count > 0) aggrExpander.Expanded = true;
                if (Column.Properties.Count > 0) dataPropertiesExpander.Expanded = true;
            }
        }

        void Column_DataTypeChanged(object sender, EventArgs e)
        {
            // Mirrors the model into the combo, which raises SelectedIndexChanged; that handler
            // then finds the values equal.
            if((ColumnElementDataType)dataTypeCombo.SelectedItem != Column.DataType)
            {
                dataTypeCombo.SelectedItem = Column.DataType;
            }
        }

        /// <summary>
        /// Gets the column being edited
        /// </summary>
        public CachedColumnElement Column
        {
            get
            {
                return (CachedColumnElement)Node;
            }
        }

        private void expandPanel_Layout(object sender, LayoutEventArgs e)
        {
            // Only visibility changes of the table's own children resize it, e.g. when an expander
            // shows or hides its target.
            if(e.AffectedProperty == "Visible" && expandPanel.Controls.Contains(e.AffectedControl))
            {
                expandPanel.Height = expandPanel.PreferredSize.Height;
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            this.Save();
        }

        private void saveAsButton_Click(object sender, EventArgs e)
        {
            this.SaveAs();
        }

        private void descriptionTextBox_TextChanged(object sender, EventArgs e)
        {
            // Each keystroke is written to the node at once.
            Node.Description = descriptionTextBox.Text;
        }
    }
}
