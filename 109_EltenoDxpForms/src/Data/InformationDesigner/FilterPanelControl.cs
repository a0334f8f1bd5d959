using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Represents the control for editing the properties of a <see cref="CachedFilterElement"/> element.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class FilterPanelControl : NodeDesignerPanelControlBase
	{
		private IContainer components;

		public FilterPanelControl(DesignerForm controller, CachedFilterElement element)
			: base(controller, element)
		{
		}

        protected override void InitializeFromNodeCore()
		{
			descriptionTextBox.Text = Node.Description;

			Filter.DescriptionChanged += Filter_DescriptionChanged;

			filterControl.Initiate(this, Filter.Filter);

			expandExpanders();
		}

		private void Filter_DescriptionChanged(object sender, EventArgs e)
		{
			// Skips the assignment when the text already matches, so an edit typed into the text
			// box and written to the node is not written back over itself.
			if (Filter.Description != descriptionTextBox.Text)
			{
				descriptionTextBox.Text = Filter.Description;
			}
		}

		private FilterPanelControl()
			: base()
		{
			InitializeComponent();
		}

		protected override void InitializeControlCore()
		{
			InitializeComponent();

			descriptionExpander.Tag = descriptionExpander.Text;

			// Expand any expander that contains data that a user needs to see at a glance.
			if (!string.IsNullOrEmpty(descriptionExpander.Text))
			{
				descriptionExpander.Expanded = true;
			}
		}

        protected override void DeregisterNodeEventHandlersCore(CachedModelElement element)
		{
			// Must remove the handler added in InitializeFromNodeCore; otherwise the element keeps
			// referencing this panel after it is replaced.
			element.DescriptionChanged -= Filter_DescriptionChanged;
		}

        protected override System.Collections.Generic.IList<Control> ErrorDisabledControls
		{
			// Save As is disabled on errors but is absent from DirtyDisabledControls.
			get { return new Control[] { saveAsButton, saveButton }; }
		}

        protected override System.Collections.Generic.IList<Control> DirtyDisabledControls
		{
			get { return new Control[] { saveButton }; }
		}

		/// <summary>
		/// Adjusts the size of the panel containing text strings to ensure that all controls is visible without vertical scroll bars.
		/// </summary>
		private void expandPanel_Layout(object sender, LayoutEventArgs e)
		{
			// Only visibility changes of the panel's own children resize it, for example the
			// description text box being collapsed; other layout passes leave the height alone.
			if (e.AffectedProperty == "Visible" && expandPanel.Controls.Contains(e.AffectedControl))
			{
				expandPanel.Height = expandPanel.PreferredSize.Height;
			}
		}

		/// <summary>
		/// Expand expanders if it is needed.
		/// </summary>
		private void expandExpanders()
		{
			if(Filter != null && string.IsNullOrEmpty(Filter.Description))
			{
				descriptionExpander.Expanded = true;
			}
		}

		/// <summary>
		/// Property that gets the <see cref="CachedFilterElement"/> element that this controller is controlling.
		/// </summary>
		public CachedFilterElement Filter
		{
			// A direct cast: null only when Node is null, and any other node type throws
			// InvalidCastException.
			get { return (CachedFilterElement) Node; }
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
            Node.Description = descriptionTextBox.Text;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
