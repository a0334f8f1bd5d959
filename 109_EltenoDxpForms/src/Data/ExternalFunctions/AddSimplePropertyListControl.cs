/*
 * Lists data properties in a single-selection list view and lets the user add, rename and remove
 * extra property names alongside them. Each row's Tag holds either a DataProperty, for entries
 * passed to Initialize, or a plain string, for names typed by the user, and only string rows can
 * be edited or removed. Initialize fills the list and picks a selection. The button handlers open
 * AddEditPropertyDialog and update rows in place. Each selection change is forwarded through
 * SelectedPropertyChanged unless DisableUI has run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Control to be used to select additional simple parameters
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal partial class AddSimplePropertyListControl : UserControl
	{
		/// <summary>
		/// Set only by DisableUI; once true, the list undoes any selection.
		/// </summary>
		private bool isDisabled = false;
		#region Constructors

		/// <summary>
		/// Create a new instance of a AddSimplePropertyListControl
		/// </summary>
		public AddSimplePropertyListControl()
		{
			InitializeComponent();
		}
		
		#endregion

		#region Properties

		/// <summary>
		/// Event raised when the selected column property changes.
		/// </summary>
		internal event EventHandler SelectedPropertyChanged;

		/// <summary>
		/// Get the name of the selected property
		/// </summary>
		internal string SelectedPropertyName
		{
			get
			{
				// MultiSelect is off, so at most one item is selected and index 0 is that item.
				System.Windows.Forms.ListView.SelectedListViewItemCollection selectedItems = this.PropertiesListView.SelectedItems;
				if (selectedItems.Count > 0)
				{
					System.Windows.Forms.ListViewItem selectedItem = selectedItems[0];
					// DataProperty tags come from Initialize; string tags come from names the user
					// entered or from a name Initialize could not match.
					if (selectedItem.Tag is DataProperty)
						return ((DataProperty)selectedItem.Tag).Name;
					else
						return (string)selectedItem.Tag;
				}
				// Empty when nothing is selected, which is always the case after DisableUI.
				return string.Empty;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Initialize the control for selection of the given property types
		/// </summary>
		/// <param name="preAddedProperties">The list of <see cref="DataProperty"/>s to list</param>
		/// <param name="possiblyNotExistingPropertyName">The name of a property that might not be in the list. If it is not in the list it will be added to the list.</param>
		internal void Initialize(IList<DataProperty> preAddedProperties, string possiblyNotExistingPropertyName)
		{
			this.PropertiesListView.BeginUpdate();
			this.PropertiesListView.Items.Clear();

			// Records whether the requested name matched a listed property; it decides both the
			// extra row and the fallback selection below.
			bool preselectedFound = false;

			foreach (DataProperty property in preAddedProperties)
			{
				if (property == null)
					continue;

				// A property without a data type shows an empty second column.
				string dataType = string.Empty;

				if (property.DataType != null)
					dataType = property.DataType.ToString();

				ListViewItem item = new ListViewItem(new String[] { property.Name, dataType });
				item.Tag = property;
				item.Name = property.Name;
				PropertiesListView.Items.Add(item);

				if (possiblyNotExistingPropertyName == property.Name)
				{
					item.Selected = true;
					preselectedFound = true;
				}
			}

			// A name not among the properties is kept as a user row at the top. For example,
			// Initialize(props, "Weight") with no "Weight" property yields a string-tagged
			// "Weight" row at index 0, selected.
			if (!preselectedFound && !string.IsNullOrEmpty(possiblyNotExistingPropertyName))
			{
				ListViewItem item = new ListViewItem(new String[] { possiblyNotExistingPropertyName, string.Empty });
				item.Tag = possiblyNotExistingPropertyName;
				item.Name = possiblyNotExistingPropertyName;
				PropertiesListView.Items.Insert(0, item);
				item.Selected = true;
			}

			// If a name was inserted above, item 0 is that same row, so this step matters only
			// when no name was given. With an empty list, nothing is selected.
			if (!preselectedFound && this.PropertiesListView.Items.Count > 0)
			{
				this.PropertiesListView.Items[0].Selected = true;
			}

			this.PropertiesListView.EndUpdate();
		}
		#endregion

		internal void DisableUI()
		{
			this.NewButton.Enabled = false;
			this.EditButton.Enabled = false;
			this.RemoveButton.Enabled = false;
			this.TitleLabel.Enabled = false;
			PropertiesListView.BackColor = System.Drawing.SystemColors.Control;
			this.isDisabled = true;
		}

		#region Event handlers


		private void PropertiesListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// After DisableUI, every selection is undone at once; any re-entry caused by the clear
			// also returns here, so SelectedPropertyChanged is not raised.
			if (this.isDisabled)
			{
				PropertiesListView.SelectedItems.Clear();
				return;
			}

			if (this.PropertiesListView.SelectedItems.Count <= 0)
			{
				this.EditButton.Enabled = false;
				this.RemoveButton.Enabled = false;
			}
			else
			{
				ListViewItem item = this.PropertiesListView.SelectedItems[0];
				// Edit and Remove apply only to string-tagged rows; rows supplied to Initialize
				// stay fixed.
				if (null != item && item.Tag is DataProperty == false)
				{
					this.EditButton.Enabled = true;
					this.RemoveButton.Enabled = true;
				}
				else
				{
					this.EditButton.Enabled = false;
					this.RemoveButton.Enabled = false;
				}
			}

			// Raised for every handled selection change, including deselection, with the list view
			// as sender.
			if (this.SelectedPropertyChanged != null)
			{
				this.SelectedPropertyChanged(sender, e);
			}
		}

		private void NewButton_Click(object sender, EventArgs e)
		{
			// An empty name opens the dialog in new mode, with OK disabled until the name passes
			// validation.
			using (AddEditPropertyDialog dialog = new AddEditPropertyDialog(string.Empty))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					String dataPropertyName = dialog.PropertyName;

					ListViewItem item = new ListViewItem(new String[] { dialog.PropertyName, string.Empty });
					item.Tag = dataPropertyName;
					item.Name = dataPropertyName;
					// New names go to the top and become the selection, which updates the buttons
					// and raises SelectedPropertyChanged through the selection handler.
					this.PropertiesListView.Items.Insert(0, item);

					item.Selected = true;
				}
			}
		}

		private void EditButton_Click(object sender, EventArgs e)
		{
			if (this.PropertiesListView.SelectedItems.Count > 0)
			{
				ListViewItem item = this.PropertiesListView.SelectedItems[0];
				if (null != item && item.Tag is DataProperty == false)
				{
					using (AddEditPropertyDialog dialog = new AddEditPropertyDialog((string)item.Tag))
					{
						if (dialog.ShowDialog(this) == DialogResult.OK)
						{
							String dataPropertyName = dialog.PropertyName;

							// Sub-item 0 is the name column; Tag and Name are updated too, so
							// SelectedPropertyName returns the new name.
							item.SubItems[0].Text = dataPropertyName;
							item.Tag = dataPropertyName;
							item.Name = dataPropertyName;
						}
					}
				}
			}
		}

		private void RemoveButton_Click(object sender, EventArgs e)
		{
			if (this.PropertiesListView.SelectedItems.Count > 0)
			{
				ListViewItem item = this.PropertiesListView.SelectedItems[0];
				if (null != item && item.Tag is DataProperty == false)
				{
					// Uses the same tag rule as Edit, so DataProperty rows from Initialize cannot
					// be removed.
					this.PropertiesListView.Items.RemoveAt(item.Index);
				}
			}
		}

		#endregion
	}
}
