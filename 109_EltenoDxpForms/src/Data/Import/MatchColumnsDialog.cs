/*
 * Lets the user pair columns of an existing table with columns of replacement data, then writes
 * the result back into a shared MatchingModel. The constructor fills two source list views from
 * the model's ordered column lists and moves every pair already in the model's matching dictionary
 * into a third list of matched rows. Each matched row keeps the two source items in its Tag, so
 * unmatching puts those same items back into the source lists. On OK the three lists are copied
 * into the model's matching and non-matching collections; Cancel leaves the model untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Import
{
	[DoNotUseOutsideAssembly]
	internal class MatchColumnsDialog : Form
	{
		/// <summary>
		/// Read by the constructor and written only by buttonOK_Click; its MatchDataTypes flag
		/// decides whether a pair needs equal type names.
		/// </summary>
		private readonly MatchingModel model;

		private MatchColumnsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Both source lists must be filled before UpdateMatching, because it finds items by the
		/// name text shown in those lists.
		/// </summary>
		public MatchColumnsDialog(MatchingModel model)
			: this()
		{
			Text = Localization.Format(Resources.MatchColumnsDialog_Title, model.TableName);
			this.model = model;
			matchSelectedButton.Enabled = false; // Nothing is selected at start
			// UpdateMatching enables the unmatch-all button again if at least one existing pair
			// was placed.
			unmatchAllButton.Enabled = false;
			unmatchSelectedButton.Enabled = false;
			PopulateListView(currentDataListView, model.ExistingInOrder);
			PopulateListView(newDataListView, model.ReplacementInOrder);
			UpdateMatching(model.MatchingColumns);
			AlignControls();
			Refresh();
		}

		/// <summary>
		/// BeginUpdate and EndUpdate hold off redrawing until every column has been added.
		/// </summary>
		private static void PopulateListView(ListView listView, List<DataColumnSignature> columns)
		{
			listView.BeginUpdate();
			foreach (DataColumnSignature column in columns)
			{
				listView.Items.Add(new ColumnListViewItem(column));
			}
			listView.EndUpdate();
		}

		/// <summary>
		/// Dictionary.Add throws if two items in one list show the same name. A model pair is
		/// skipped when either of its names is not found in its list.
		/// </summary>
		private void UpdateMatching(Dictionary<DataColumnSignature, DataColumnSignature> matchingColumns)
		{
			Dictionary<string, int> existingNamesToIndex = new Dictionary<string, int>();
			for (int i = 0; i < currentDataListView.Items.Count; i++)
			{
				existingNamesToIndex.Add(currentDataListView.Items[i].SubItems[0].Text, i);
			}
			Dictionary<string, int> replacementNamesToIndex = new Dictionary<string, int>();
			for (int i = 0; i < newDataListView.Items.Count; i++)
			{
				replacementNamesToIndex.Add(newDataListView.Items[i].SubItems[0].Text, i);
			}
			List<int> existingIndices = new List<int>();
			List<int> replacementIndices = new List<int>();
			foreach (KeyValuePair<DataColumnSignature, DataColumnSignature> match in matchingColumns)
			{
				int existingIndex;
				int replacementIndex;
				if (existingNamesToIndex.TryGetValue(match.Key.Name, out existingIndex) && replacementNamesToIndex.TryGetValue(match.Value.Name, out replacementIndex))
				{
					existingIndices.Add(existingIndex);
					replacementIndices.Add(replacementIndex);
				}
			}
			// Sort indices to preserve the order
			int[] ei = existingIndices.ToArray();
			int[] ri = replacementIndices.ToArray();
			// Array.Sort reorders ri in step with the keys in ei, so matched rows follow the
			// existing-column order; pairs (3,0) and (1,2) give ei [1,3] and ri [2,0].
			Array.Sort(ei, ri);
			for (int i = 0; i < ei.Length; i++)
			{
				AddMatchingColumns(ei[i], ri[i]);
			}
			// Removal waits until all pairs are added, because removing items earlier would shift
			// the indices still held in ei and ri.
			RemoveAddedMatchesFromAvailableColumnsView();
			UpdateUnmatchAllButton();
		}

		private void UpdateUnmatchAllButton()
		{
			unmatchAllButton.Enabled = matchedColumnsListView.Items.Count > 0;
		}

		/// <summary>
		/// When type matching is on and the type-name sub-items differ, this returns false and adds
		/// nothing. On success the paired items stay in their source lists; callers remove them
		/// with RemoveAddedMatchesFromAvailableColumnsView.
		/// </summary>
		private bool AddMatchingColumns(int currentColumnsIndex, int newColumnsIndex)
		{
			if (model.MatchDataTypes && currentDataListView.Items[currentColumnsIndex].SubItems[1].Text != newDataListView.Items[newColumnsIndex].SubItems[1].Text)
			{
				return false;
			}
			ColumnListViewItem currentColumnsItem = (ColumnListViewItem)currentDataListView.Items[currentColumnsIndex];
			ColumnListViewItem replacementColumnsItem = (ColumnListViewItem)newDataListView.Items[newColumnsIndex];
			ListViewItem panel = new ListViewItem();
			panel.Text = currentColumnsItem.Text;
			panel.SubItems.Add(replacementColumnsItem.Text);
			panel.Tag = new ColumnListViewItem[] { currentColumnsItem, replacementColumnsItem };
			matchedColumnsListView.Items.Add(panel);
			return true;
		}

		/// <summary>
		/// An item already taken out of its list has a null ListView, so repeated calls remove only
		/// the newly paired items.
		/// </summary>
		private void RemoveAddedMatchesFromAvailableColumnsView()
		{
			foreach (ListViewItem matchItem in matchedColumnsListView.Items)
			{
				foreach (ColumnListViewItem c in ((ColumnListViewItem[])matchItem.Tag))
				{
					if (c.ListView != null)
					{
						c.Remove();
					}
				}
			}
		}

		/// <summary>
		/// This only enables the button; listView_SelectedIndexChanged disables it when a source
		/// list's selection is not exactly one item.
		/// </summary>
		private void UpdateMatchSelectedButton()
		{
			if (currentDataListView.SelectedItems.Count == 1 && newDataListView.SelectedItems.Count == 1)
			{
				matchSelectedButton.Enabled = true;
			}
		}

		/// <summary>
		/// On success both selections are cleared and the paired items leave the source lists; on a
		/// type mismatch a message is shown and nothing changes.
		/// </summary>
		private void matchSelectedButton_Click(object sender, EventArgs e)
		{
			if (currentDataListView.SelectedItems.Count == 1 && newDataListView.SelectedItems.Count == 1)
			{
				if (AddMatchingColumns(currentDataListView.SelectedIndices[0], newDataListView.SelectedIndices[0]))
				{
					newDataListView.SelectedItems.Clear();
					currentDataListView.SelectedItems.Clear();
					UpdateUnmatchAllButton();
					RemoveAddedMatchesFromAvailableColumnsView();
				}
				else
				{
					MessageBox.Show(Resources.AddData_DifferentDataTypes, Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this));
				}
			}
		}

		/// <summary>
		/// Returned items are appended to the end of each source list, not put back at their first
		/// position.
		/// </summary>
		private void unmatchSelectedButton_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in matchedColumnsListView.SelectedItems)
			{
				ColumnListViewItem[] items = (ColumnListViewItem[])item.Tag;
				currentDataListView.Items.Add(items[0]);
				newDataListView.Items.Add(items[1]);
			}
			// Each RemoveAt renumbers the selection, so the loop keeps removing the first selected
			// index until none are left.
			while (matchedColumnsListView.SelectedIndices.Count > 0)
			{
				matchedColumnsListView.Items.RemoveAt(matchedColumnsListView.SelectedIndices[0]);
			}
			UpdateUnmatchAllButton();
		}

		/// <summary>
		/// All stored pairs go back to the end of the source lists before the matched list is
		/// emptied.
		/// </summary>
		private void unmatchAllButton_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in matchedColumnsListView.Items)
			{
				ColumnListViewItem[] items = (ColumnListViewItem[])item.Tag;
				currentDataListView.Items.Add(items[0]);
				newDataListView.Items.Add(items[1]);
			}
			matchedColumnsListView.SelectedItems.Clear();
			matchedColumnsListView.Items.Clear();
			UpdateUnmatchAllButton();
		}

		/// <summary>
		/// Shared by both source lists, so a single selection in one list enables matching only if
		/// the other list also has one selected.
		/// </summary>
		private void listView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (((ListView)sender).SelectedItems.Count == 1)
			{
				UpdateMatchSelectedButton();
			}
			else
			{
				matchSelectedButton.Enabled = false;
			}
		}

		private void matchedColumnsListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			unmatchSelectedButton.Enabled = matchedColumnsListView.SelectedItems.Count > 0;
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// In each Tag, element 0 is the existing column and element 1 the replacement column;
		/// whatever stays in the source lists becomes the model's non-matching columns.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			model.MatchingColumns.Clear();
			foreach (ListViewItem item in matchedColumnsListView.Items)
			{
				model.MatchingColumns.Add(((ColumnListViewItem[])item.Tag)[0].ColumnInformation, ((ColumnListViewItem[])item.Tag)[1].ColumnInformation);
			}
			model.NonMatchingExistingColumns.Clear();
			foreach (ListViewItem item in currentDataListView.Items)
			{
				ColumnListViewItem columnItem = (ColumnListViewItem)item;
				model.NonMatchingExistingColumns.Add(columnItem.ColumnInformation);
			}
			model.NonMatchingReplacementColumns.Clear();
			foreach (ListViewItem item in newDataListView.Items)
			{
				ColumnListViewItem columnItem = (ColumnListViewItem)item;
				model.NonMatchingReplacementColumns.Add(columnItem.ColumnInformation);
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonHelp_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, dxpHelpProvider1.HelpNamespace, dxpHelpProvider1.GetHelpNavigator(this), dxpHelpProvider1.GetHelpKeyword(this));
		}

		private void MatchColumnsDialog_Resize(object sender, EventArgs e)
		{
			AlignControls();
		}

		private void AlignControls()
		{
			// Centres the button across the form width and keeps its height on the form; with
			// Width 400 and a button 80 wide, X becomes 160.
			matchSelectedButton.Location = new Point((Width - matchSelectedButton.Width) / 2, matchSelectedButton.Location.Y);
		}

		#region Windows Form Designer generated code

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

		/// <summary>
		/// Sub-item 0 holds the column name, which UpdateMatching looks up, and sub-item 1 the data
		/// type name, which AddMatchingColumns compares.
		/// </summary>
		private class ColumnListViewItem : ListViewItem
		{
			private readonly DataColumnSignature dataColumnSignature;

			public ColumnListViewItem(DataColumnSignature dataColumnSignature)
			{
				this.dataColumnSignature = dataColumnSignature;
				Text = dataColumnSignature.Name;
				SubItems.Add(dataColumnSignature.DataType.Name);
			}

			public DataColumnSignature ColumnInformation
			{
				get { return dataColumnSignature; }
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatchColumnsDialog));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.currentDataListView = new System.Windows.Forms.ListView();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.unmatchAllButton = new System.Windows.Forms.Button();
			this.unmatchSelectedButton = new System.Windows.Forms.Button();
			this.matchedColumnsListView = new System.Windows.Forms.ListView();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.newDataListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.listViewTable = new System.Windows.Forms.TableLayoutPanel();
			this.matchSelectedButton = new System.Windows.Forms.Button();
			this.dxpHelpProvider1 = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.listViewTable.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.dxpHelpProvider1.SetShowHelp(this.buttonCancel, ((bool)(resources.GetObject("buttonCancel.ShowHelp"))));
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Name = "buttonOK";
			this.dxpHelpProvider1.SetShowHelp(this.buttonOK, ((bool)(resources.GetObject("buttonOK.ShowHelp"))));
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// currentDataListView
			// 
			this.currentDataListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6});
			resources.ApplyResources(this.currentDataListView, "currentDataListView");
			this.currentDataListView.FullRowSelect = true;
			this.currentDataListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.currentDataListView.HideSelection = false;
			this.currentDataListView.MultiSelect = false;
			this.currentDataListView.Name = "currentDataListView";
			this.dxpHelpProvider1.SetShowHelp(this.currentDataListView, ((bool)(resources.GetObject("currentDataListView.ShowHelp"))));
			this.currentDataListView.ShowItemToolTips = true;
			this.currentDataListView.UseCompatibleStateImageBehavior = false;
			this.currentDataListView.View = System.Windows.Forms.View.Details;
			this.currentDataListView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
			// 
			// columnHeader5
			// 
			resources.ApplyResources(this.columnHeader5, "columnHeader5");
			// 
			// columnHeader6
			// 
			resources.ApplyResources(this.columnHeader6, "columnHeader6");
			// 
			// unmatchAllButton
			// 
			resources.ApplyResources(this.unmatchAllButton, "unmatchAllButton");
			this.unmatchAllButton.Name = "unmatchAllButton";
			this.dxpHelpProvider1.SetShowHelp(this.unmatchAllButton, ((bool)(resources.GetObject("unmatchAllButton.ShowHelp"))));
			this.unmatchAllButton.UseVisualStyleBackColor = true;
			this.unmatchAllButton.Click += new System.EventHandler(this.unmatchAllButton_Click);
			// 
			// unmatchSelectedButton
			// 
			resources.ApplyResources(this.unmatchSelectedButton, "unmatchSelectedButton");
			this.unmatchSelectedButton.Name = "unmatchSelectedButton";
			this.dxpHelpProvider1.SetShowHelp(this.unmatchSelectedButton, ((bool)(resources.GetObject("unmatchSelectedButton.ShowHelp"))));
			this.unmatchSelectedButton.UseVisualStyleBackColor = true;
			this.unmatchSelectedButton.Click += new System.EventHandler(this.unmatchSelectedButton_Click);
			// 
			// matchedColumnsListView
			// 
			resources.ApplyResources(this.matchedColumnsListView, "matchedColumnsListView");
			this.matchedColumnsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
			this.matchedColumnsListView.FullRowSelect = true;
			this.matchedColumnsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.matchedColumnsListView.HideSelection = false;
			this.matchedColumnsListView.Name = "matchedColumnsListView";
			this.dxpHelpProvider1.SetShowHelp(this.matchedColumnsListView, ((bool)(resources.GetObject("matchedColumnsListView.ShowHelp"))));
			this.matchedColumnsListView.ShowItemToolTips = true;
			this.matchedColumnsListView.UseCompatibleStateImageBehavior = false;
			this.matchedColumnsListView.View = System.Windows.Forms.View.Details;
			this.matchedColumnsListView.SelectedIndexChanged += new System.EventHandler(this.matchedColumnsListView_SelectedIndexChanged);
			// 
			// columnHeader3
			// 
			resources.ApplyResources(this.columnHeader3, "columnHeader3");
			// 
			// columnHeader4
			// 
			resources.ApplyResources(this.columnHeader4, "columnHeader4");
			// 
			// newDataListView
			// 
			this.newDataListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			resources.ApplyResources(this.newDataListView, "newDataListView");
			this.newDataListView.FullRowSelect = true;
			this.newDataListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.newDataListView.HideSelection = false;
			this.newDataListView.MultiSelect = false;
			this.newDataListView.Name = "newDataListView";
			this.dxpHelpProvider1.SetShowHelp(this.newDataListView, ((bool)(resources.GetObject("newDataListView.ShowHelp"))));
			this.newDataListView.ShowItemToolTips = true;
			this.newDataListView.UseCompatibleStateImageBehavior = false;
			this.newDataListView.View = System.Windows.Forms.View.Details;
			this.newDataListView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			this.dxpHelpProvider1.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			this.dxpHelpProvider1.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.dxpHelpProvider1.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
			// 
			// buttonHelp
			// 
			resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.Name = "buttonHelp";
			this.dxpHelpProvider1.SetShowHelp(this.buttonHelp, ((bool)(resources.GetObject("buttonHelp.ShowHelp"))));
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			this.dxpHelpProvider1.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
			// 
			// listViewTable
			// 
			resources.ApplyResources(this.listViewTable, "listViewTable");
			this.listViewTable.Controls.Add(this.label2, 1, 0);
			this.listViewTable.Controls.Add(this.currentDataListView, 0, 1);
			this.listViewTable.Controls.Add(this.newDataListView, 1, 1);
			this.listViewTable.Controls.Add(this.label1, 0, 0);
			this.listViewTable.Name = "listViewTable";
			this.dxpHelpProvider1.SetShowHelp(this.listViewTable, ((bool)(resources.GetObject("listViewTable.ShowHelp"))));
			// 
			// matchSelectedButton
			// 
			resources.ApplyResources(this.matchSelectedButton, "matchSelectedButton");
			this.matchSelectedButton.Name = "matchSelectedButton";
			this.dxpHelpProvider1.SetShowHelp(this.matchSelectedButton, ((bool)(resources.GetObject("matchSelectedButton.ShowHelp"))));
			this.matchSelectedButton.UseVisualStyleBackColor = true;
			this.matchSelectedButton.Click += new System.EventHandler(this.matchSelectedButton_Click);
			// 
			// dxpHelpProvider1
			// 
			resources.ApplyResources(this.dxpHelpProvider1, "dxpHelpProvider1");
			// 
			// MatchColumnsDialog
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.matchSelectedButton);
			this.Controls.Add(this.listViewTable);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.unmatchSelectedButton);
			this.Controls.Add(this.unmatchAllButton);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.matchedColumnsListView);
			this.dxpHelpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.dxpHelpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MatchColumnsDialog";
			this.dxpHelpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Resize += new System.EventHandler(this.MatchColumnsDialog_Resize);
			this.listViewTable.ResumeLayout(false);
			this.listViewTable.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private IContainer components;
		private Button buttonCancel;
		private Button buttonOK;
		private ListView currentDataListView;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader6;
		private Button unmatchAllButton;
		private Button unmatchSelectedButton;
		private ListView matchedColumnsListView;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		private Label label1;
		private Label label2;
		private Label label3;
		private ListView newDataListView;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private Button buttonHelp;
		private Label label4;
		private TableLayoutPanel listViewTable;
		private Button matchSelectedButton;
		private DxpHelpProvider dxpHelpProvider1;
	}
}
