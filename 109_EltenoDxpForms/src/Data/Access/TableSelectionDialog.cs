/*
 * A modal dialog that moves table identities between a source list and a selected list, and writes
 * the selected list back to the view model when OK is pressed. The constructor fills both lists
 * from the model, and every add, remove, filter or selection change ends in UpdateButtonStates so
 * the buttons follow the lists. The search box also shows a placeholder: gray text marks
 * placeholder mode, and only non-gray text becomes the filter applied to the source list. Related
 * tables are found by walking foreign-key relations that are fetched from the data source link on
 * first use and then cached for the dialog's lifetime.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access
{
	[DoNotUseOutsideAssembly]
	internal class TableSelectionDialog : Form
	{
		private readonly GenericTableSelectionViewModel model;

		/// <summary>
		/// Current filter text, kept apart from the text box because the box may be showing the
		/// placeholder; empty means every source table passes.
		/// </summary>
		private string sourceTableFilter = string.Empty;

		/// <summary>
		/// Stays null until a fetch succeeds, so a cancelled or failed fetch is retried on the next
		/// click.
		/// </summary>
		private System.Collections.Generic.IReadOnlyList<TableRelation> cachedTableRelations;

		private IContainer components;

		private Button okButton;

		private Button cancelButton;

		private Button helpButton;

		private TableLayoutPanel tableLayoutPanel1;

		private Panel panel1;

		private Panel panel2;

		private Panel panel3;

		private Button addButton;

		private Button removeButton;

		private TextBox searchTextBox;

		private Label sourceLabel;

		private ToolTipListBox sourceListBox;

		private ToolTipListBox selectedListBox;

		private Label selectedLabel;

		private Button addRelatedTablesButton;

		private DxpHelpProvider helpProvider;

		public TableSelectionDialog(GenericTableSelectionViewModel model) : this()
		{
			this.model = model;
			// With a prior selection, selected tables are kept out of the source list, and only
			// selected tables that are also in SourceTables are shown, so a selected entry missing
			// from the sources is dropped.
			if (model.SelectedTables == null)
			{
				sourceListBox.Items.AddRange(model.SourceTables.ToArray());
			}
			else
			{
				sourceListBox.Items.AddRange(model.SourceTables.Except(model.SelectedTables).ToArray());
				selectedListBox.Items.AddRange(model.SelectedTables.Intersect(model.SourceTables).ToArray());
			}
			UpdateButtonStates();
		}

		/// <summary>
		/// Only builds the controls; the public constructor chains here so both list boxes exist
		/// before they are filled.
		/// </summary>
		private TableSelectionDialog()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// This needs to be called once done initialization, otherwise it will clear the search string on OnShown.
			SearchTextBoxLeave(null, null);
		}

		private void AddButtonClick(object sender, EventArgs e)
		{
			TableIdentity[] selectedTables = sourceListBox.SelectedItems.Cast<TableIdentity>().ToArray();
			AddTables(selectedTables);
		}

		private void SourceListBoxDoubleClick(object sender, EventArgs e)
		{
			AddButtonClick(this, EventArgs.Empty);
		}

		private void RemoveButtonClick(object sender, EventArgs e)
		{
			TableIdentity[] tablesToRemove = selectedListBox.SelectedItems.Cast<TableIdentity>().ToArray();
			RemoveTables(tablesToRemove);
		}

		private void SelectedListBoxDoubleClick(object sender, EventArgs e)
		{
			RemoveButtonClick(this, EventArgs.Empty);
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// Runs before the dialog closes through okButton's DialogResult; Cancel leaves the
			// model untouched.
			model.SelectedTables = selectedListBox.Items.Cast<TableIdentity>().ToList().AsReadOnly();
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			// Uses the keyword and navigator set for this form in InitializeComponent.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void SourceListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonStates();
		}

		private void SelectedListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonStates();
		}

		private void AddRelatedTablesButtonClick(object sender, EventArgs e)
		{
			System.Collections.Generic.IEnumerable<TableIdentity> selectedTables = selectedListBox.SelectedItems.Cast<TableIdentity>();
			// Tables already selected are excluded so AddTables never duplicates them; this also
			// drops a selected table reached back through a cycle.
			TableIdentity[] tablesToAdd = GetRelatedTables(selectedTables).Except(selectedListBox.Items.Cast<TableIdentity>()).ToArray();

			AddTables(tablesToAdd);
		}

		private void SearchTextBoxEnter(object sender, EventArgs e)
		{
			// Text is set while the color may still be gray, so the TextChanged this raises is
			// ignored rather than taken as a filter.
			searchTextBox.Text = sourceTableFilter;
			searchTextBox.ForeColor = SystemColors.ControlText;
		}

		private void SearchTextBoxLeave(object sender, EventArgs e)
		{
			// ForeColor turns gray before Text is set, so the TextChanged raised by the
			// placeholder is skipped and the filter stays empty.
			if (string.IsNullOrEmpty(sourceTableFilter))
			{
				searchTextBox.ForeColor = SystemColors.GrayText;
				searchTextBox.Text = Forms.Properties.Resources.SearchBoxPlaceholder;
			}
		}

		private void SearchTextBoxTextChanged(object sender, EventArgs e)
		{
			// Can't check Text as we initially have placeholder text.
			if (searchTextBox.ForeColor != SystemColors.GrayText)
			{
				sourceTableFilter = searchTextBox.Text;
				RefreshSourceListBox();
			}
		}

		private void SourceListBoxKeyDown(object sender, KeyEventArgs e)
		{
			// SuppressKeyPress keeps Ctrl+A from being handled further by the list box after all
			// items are selected.
			if (e.Control && e.KeyCode == Keys.A)
			{
				sourceListBox.BeginUpdate();
				for (int i = 0; i < sourceListBox.Items.Count; i++)
				{
					sourceListBox.SetSelected(i, true);
				}
				sourceListBox.EndUpdate();

				e.SuppressKeyPress = true;
			}
		}

		private void SelectedListBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
			{
				selectedListBox.BeginUpdate();
				for (int i = 0; i < selectedListBox.Items.Count; i++)
				{
					selectedListBox.SetSelected(i, true);
				}
				selectedListBox.EndUpdate();

				e.SuppressKeyPress = true;
			}
		}

		private TableIdentity[] GetRelatedTables(System.Collections.Generic.IEnumerable<TableIdentity> selectedTables)
		{
			if (cachedTableRelations == null)
			{
				DataAdapterMethodResult<System.Collections.Generic.IReadOnlyList<TableRelation>> result = null;
				try
				{
					// A cancelled progress operation returns no tables and caches nothing.
					DataAdapterUtilities.ExecuteProgressOperation(model.ExecutionContext, Forms.Properties.Resources.GetRelatedTablesProgressTitle, Forms.Properties.Resources.GetRelatedTablesProgressDescription, () => { result = model.DataSourceLink.GetTableRelations(model.ExecutionContext, model.TransientCredentials); });
				}
				catch (ProgressCanceledException)
				{
					return Array.Empty<TableIdentity>();
				}
				if (!result.Successful)
				{
					using (DataAdapterErrorDialog errorDialog = new DataAdapterErrorDialog(result.Error, false))
					{
						errorDialog.ShowDialog(this);
						return Array.Empty<TableIdentity>();
					}
				}

				cachedTableRelations = result.Content;
			}

			// Add all related tables.
			System.Collections.Generic.HashSet<TableIdentity> toProcess = new System.Collections.Generic.HashSet<TableIdentity>(selectedTables);
			System.Collections.Generic.HashSet<TableIdentity> related = new System.Collections.Generic.HashSet<TableIdentity>();
			// Worklist walk from each table to the primary-key tables it references. Example:
			// relations A→B, B→C, C→A with A selected gives B, then C, then A, after which B is
			// already related and the loop ends. It always stops, since a table is queued only
			// when first added to related.
			while (toProcess.Any())
			{
				TableIdentity currentTable = toProcess.First();
				toProcess.Remove(currentTable);
				foreach (TableIdentity table in cachedTableRelations.Where(r => r.ForeignKeyTable.Equals(currentTable)).Select(r => r.PrimaryKeyTable).Except(related))
				{
					related.Add(table);
					toProcess.Add(table);
				}
			}

			return related.ToArray();
		}

		private void UpdateButtonStates()
		{
			// OK needs at least one selected table, so the model cannot be given an empty
			// selection.
			bool sourceListBoxHasSelection = sourceListBox.SelectedItems.Count > 0;
			bool selectedListBoxHasSelection = selectedListBox.SelectedItems.Count > 0;
			bool selectedListBoxHasItems = selectedListBox.Items.Count > 0;

			addButton.Enabled = sourceListBoxHasSelection;
			removeButton.Enabled = selectedListBoxHasSelection;
			addRelatedTablesButton.Enabled = selectedListBoxHasSelection;
			okButton.Enabled = selectedListBoxHasItems;
		}

		private void RefreshSourceListBox()
		{
			// Rebuilds from the full model list rather than the current items, so tables hidden by
			// an earlier filter reappear and no table shows in both lists.
			object[] filteredItems = model.SourceTables
			                              .Where(SourceFilter)
			                              .Except(selectedListBox.Items.Cast<TableIdentity>())
			                              .ToArray();

			sourceListBox.BeginUpdate();
			sourceListBox.Items.Clear();
			sourceListBox.Items.AddRange(filteredItems);
			sourceListBox.EndUpdate();

			UpdateButtonStates();
		}

		private bool SourceFilter(TableIdentity table)
		{
			if (string.IsNullOrEmpty(sourceTableFilter))
			{
				return true;
			}

			// The expression resolves only the property "Name", mapped to the table's ToString
			// text; any other property name reports no value.
			return new SearchExpression<TableIdentity>(sourceTableFilter, (TableIdentity item, string propertyName, out object value) =>
			{
				if (propertyName == "Name")
				{
					value = item.ToString();
					return true;
				}
				value = null;
				return false;
			}).Match(table);
		}

		private void AddTables(TableIdentity[] tablesToAdd)
		{
			// The source list is not refiltered here; related tables that were hidden by the
			// filter are simply not present to remove.
			selectedListBox.Items.AddRange(tablesToAdd.ToArray());
			sourceListBox.BeginUpdate();
			foreach (TableIdentity t in tablesToAdd)
			{
				sourceListBox.Items.Remove(t);
			}
			sourceListBox.EndUpdate();
			UpdateButtonStates();
		}

		private void RemoveTables(TableIdentity[] tablesToRemove)
		{
			// A removed table returns to the source list only if it matches the current filter;
			// others come back when RefreshSourceListBox rebuilds the list.
			sourceListBox.Items.AddRange(tablesToRemove.Where(SourceFilter).ToArray());
			selectedListBox.BeginUpdate();
			foreach (TableIdentity t in tablesToRemove)
			{
				selectedListBox.Items.Remove(t);
			}
			selectedListBox.EndUpdate();
			UpdateButtonStates();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both list boxes are sorted and allow extended multi-selection, OK and Cancel close the
		/// dialog through their DialogResult, and text and layout come from the form's resources.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(TableSelectionDialog));
			okButton = new Button();
			cancelButton = new Button();
			helpButton = new Button();
			searchTextBox = new TextBox();
			tableLayoutPanel1 = new TableLayoutPanel();
			panel1 = new Panel();
			sourceLabel = new Label();
			sourceListBox = new ToolTipListBox();
			panel2 = new Panel();
			removeButton = new Button();
			addButton = new Button();
			panel3 = new Panel();
			addRelatedTablesButton = new Button();
			selectedListBox = new ToolTipListBox();
			selectedLabel = new Label();
			helpProvider = new DxpHelpProvider();
			tableLayoutPanel1.SuspendLayout();
			panel1.SuspendLayout();
			panel2.SuspendLayout();
			panel3.SuspendLayout();
			SuspendLayout();
			// 
			// okButton
			// 
			resources.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.OK;
			okButton.Name = "okButton";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += OkButtonClick;
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += HelpButtonClick;
			// 
			// searchTextBox
			// 
			resources.ApplyResources(searchTextBox, "searchTextBox");
			searchTextBox.Name = "searchTextBox";
			searchTextBox.TextChanged += SearchTextBoxTextChanged;
			searchTextBox.Enter += SearchTextBoxEnter;
			searchTextBox.Leave += SearchTextBoxLeave;
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
			tableLayoutPanel1.Controls.Add(panel1, 0, 0);
			tableLayoutPanel1.Controls.Add(panel2, 1, 0);
			tableLayoutPanel1.Controls.Add(panel3, 2, 0);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// panel1
			// 
			panel1.Controls.Add(searchTextBox);
			panel1.Controls.Add(sourceLabel);
			panel1.Controls.Add(sourceListBox);
			resources.ApplyResources(panel1, "panel1");
			panel1.Name = "panel1";
			// 
			// sourceLabel
			// 
			resources.ApplyResources(sourceLabel, "sourceLabel");
			sourceLabel.Name = "sourceLabel";
			// 
			// sourceListBox
			// 
			resources.ApplyResources(sourceListBox, "sourceListBox");
			sourceListBox.FormattingEnabled = true;
			sourceListBox.Name = "sourceListBox";
			sourceListBox.SelectionMode = SelectionMode.MultiExtended;
			sourceListBox.Sorted = true;
			sourceListBox.SelectedIndexChanged += SourceListBoxSelectedIndexChanged;
			sourceListBox.DoubleClick += SourceListBoxDoubleClick;
			sourceListBox.KeyDown += SourceListBoxKeyDown;
			// 
			// panel2
			// 
			panel2.Controls.Add(removeButton);
			panel2.Controls.Add(addButton);
			resources.ApplyResources(panel2, "panel2");
			panel2.Name = "panel2";
			// 
			// removeButton
			// 
			resources.ApplyResources(removeButton, "removeButton");
			removeButton.Name = "removeButton";
			removeButton.UseVisualStyleBackColor = true;
			removeButton.Click += RemoveButtonClick;
			// 
			// addButton
			// 
			resources.ApplyResources(addButton, "addButton");
			addButton.Name = "addButton";
			addButton.UseVisualStyleBackColor = true;
			addButton.Click += AddButtonClick;
			// 
			// panel3
			// 
			panel3.Controls.Add(addRelatedTablesButton);
			panel3.Controls.Add(selectedListBox);
			panel3.Controls.Add(selectedLabel);
			resources.ApplyResources(panel3, "panel3");
			panel3.Name = "panel3";
			// 
			// addRelatedTablesButton
			// 
			resources.ApplyResources(addRelatedTablesButton, "addRelatedTablesButton");
			addRelatedTablesButton.Name = "addRelatedTablesButton";
			addRelatedTablesButton.UseVisualStyleBackColor = true;
			addRelatedTablesButton.Click += AddRelatedTablesButtonClick;
			// 
			// selectedListBox
			// 
			resources.ApplyResources(selectedListBox, "selectedListBox");
			selectedListBox.FormattingEnabled = true;
			selectedListBox.Name = "selectedListBox";
			selectedListBox.SelectionMode = SelectionMode.MultiExtended;
			selectedListBox.Sorted = true;
			selectedListBox.SelectedIndexChanged += SelectedListBoxSelectedIndexChanged;
			selectedListBox.DoubleClick += SelectedListBoxDoubleClick;
			selectedListBox.KeyDown += SelectedListBoxKeyDown;
			// 
			// selectedLabel
			// 
			resources.ApplyResources(selectedLabel, "selectedLabel");
			selectedLabel.Name = "selectedLabel";
			// 
			// helpProvider
			// 
			resources.ApplyResources(helpProvider, "helpProvider");
			// 
			// TableSelectionDialog
			// 
			AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(tableLayoutPanel1);
			Controls.Add(helpButton);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "TableSelectionDialog";
			helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			tableLayoutPanel1.ResumeLayout(false);
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			panel2.ResumeLayout(false);
			panel3.ResumeLayout(false);
			panel3.PerformLayout();
			ResumeLayout(false);
		}
	}
}
