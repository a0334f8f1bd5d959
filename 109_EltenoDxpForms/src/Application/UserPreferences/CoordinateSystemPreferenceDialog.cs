namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using System.Xml;
	using System.Globalization;
	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Visuals.Maps;
	using Elteno.Dxp.Forms.Properties;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Shared;

	/// <summary>
	/// Coordinate System Preference dialog class.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class CoordinateSystemPreferenceDialog : Form
	{
		private readonly XmlNode fullXmlNode;
		private readonly string searchTextBoxPlaceHolderText;
		private readonly bool singleSelection;
		private string[] selectedCoordinateSystems;
		private string defaultDisplayCrs;
		private string defaultDataCrs;
		private Dictionary<string, string> proj4StringDictionary;

		const int ToolTipMaxLength = 150;

		private System.ComponentModel.IContainer components;
		private TreeView coordinateSystemsTreeView;
		private Button okButton;
		private Button cancelButton;
		private TextBox searchTextBox;
		private Label searchLabel;
		private DxpHelpProvider helpProvider;
		private Button helpButton;
		private Button defaultDisplayCrsButton;
		private Button defaultDataCrsButton;
		private RichTextBox proj4StringTextBox;
		private Label selectedCrsLabel;
		private TextBox selectedCrs;

		/// <summary>
		/// Coordinate system preference dialog constructor.
		/// </summary>
		/// <param name="singleSelection">SelectedCoordinateSystems is single-selection.</param>
		/// <param name="selectedCoordinateSystems">Epsg IDs already selected.</param>
		/// <param name="selectedDefaultDisplayCrs">Selected default display coordinate reference system.</param>
		/// <param name="selectedDefaultDataCrs">Selected default data coordinate reference system.</param>
		/// <param name="helpTopicId">Help topic ID.</param>
		public CoordinateSystemPreferenceDialog(bool singleSelection, string[] selectedCoordinateSystems, string selectedDefaultDisplayCrs, string selectedDefaultDataCrs, string helpTopicId = null)
			: this()
		{
			this.singleSelection = singleSelection;
			this.selectedCoordinateSystems = selectedCoordinateSystems;
			this.defaultDisplayCrs = selectedDefaultDisplayCrs;
			this.defaultDataCrs = selectedDefaultDataCrs;
			if (!string.IsNullOrEmpty(helpTopicId))
			{
				this.helpProvider.SetHelpKeyword(this, helpTopicId);
			}

			this.fullXmlNode = ProjectionService.StaticCrsTree;
			this.searchTextBoxPlaceHolderText = Resources.CoordinateSystemPreferenceDialogSearchPlaceholder;
			// The designer turns check boxes on. Single selection turns them off, because only the
			// selected node counts.
			this.coordinateSystemsTreeView.CheckBoxes = !this.singleSelection;
			this.proj4StringDictionary = new Dictionary<string, string>();
			// UpdateButtons runs before the tree is built, so no node is selected yet: in single
			// selection OK starts disabled, and otherwise both default buttons start disabled.
			this.UpdateButtons();
			// The dictionary, the XML tree and the placeholder text must be set before this call,
			// because building nodes reads all three and fills the proj4 dictionary.
			this.UpdateTreeView();

			// Read-only text boxes would otherwise draw a grey background.
			this.selectedCrs.BackColor = Color.White;
			this.proj4StringTextBox.BackColor = Color.White;
		}

		private CoordinateSystemPreferenceDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Gets the selected coordinate system(s) as Epsg ID(s).
		/// </summary>
		internal string[] SelectedCoordinateSystems 
		{ 
			get
			{
				// Single selection returns at most the selected node's EPSG ID and ignores the
				// checked list.
				if (this.singleSelection) // If multi select, just return checked nodes.
				{
					if (this.coordinateSystemsTreeView.SelectedNode == null ||
					    this.coordinateSystemsTreeView.SelectedNode.Tag == null)
					{
						return Array.Empty<string>();
					}
				}

				// SelectedNode cannot be null here, because the earlier check returned when it was
				// null.
				if (this.singleSelection && this.coordinateSystemsTreeView.SelectedNode.Tag != null)
				{
					return new string[] { this.coordinateSystemsTreeView.SelectedNode.Tag as string };
				}

				return this.selectedCoordinateSystems;
			} 
		}

		/// <summary>
		/// Gets the selected default display coordinate reference system as an Epsg ID.
		/// </summary>
		internal string SelectedDefaultDisplayCoordinateRefereneceSystem
		{
			get
			{
				return this.defaultDisplayCrs;
			}
		}

		/// <summary>
		/// Gets the selected default data coordinate reference system as an Epsg ID.
		/// </summary>
		internal string SelectedDefaultDataCoordinateReferenceSystem
		{
			get
			{
				return this.defaultDataCrs;
			}
		}

		/// <summary>
		/// Expand the list of crs's in a tree view so that the crs with a specified EPSG is visible.
		/// </summary>
		/// <param name="treeNodeCollection">The full collection of treenodes to search for the crs with given epsg.</param>
		/// <param name="epsg">The EPSG of the target Coordinate System to display.</param>
		private void ScrollToEpsg(TreeNodeCollection treeNodeCollection, string epsg)
		{
			if (treeNodeCollection == null)
			{
				return;
			}

			// Depth-first search using ordinal comparison of EPSG IDs.
			foreach (var node in treeNodeCollection)
			{
				TreeNode treeNode = node as TreeNode;
				if (treeNode.Tag != null && ((string) treeNode.Tag).EqualsOrdinal(epsg))
				{
					treeNode.EnsureVisible();
					this.coordinateSystemsTreeView.SelectedNode = treeNode;
					return;
				}

				this.ScrollToEpsg(treeNode.Nodes, epsg);
			}
		}

		/// <summary>
		/// Adds Epsg ID for a coordinate system to the list of coordinate systems that have been checked.
		/// </summary>
		/// <param name="identifier">Epsg ID to be added.</param>
		private void AddCoordinateSystem(string identifier)
		{
			// The selection array is never changed in place: a new array is built each time, and
			// duplicates are skipped. A null array passed to the constructor makes this throw.
			List<string> list = new List<string>(this.selectedCoordinateSystems);
			if (!this.selectedCoordinateSystems.Contains(identifier))
			{
				list.Add(identifier);
			}

			this.selectedCoordinateSystems = list.ToArray();
		}

		/// <summary>
		/// Sets the check boxes of all child nodes of a specified node to either checked or unchecked.
		/// </summary>
		/// <param name="treeNode">The parent treenode.</param>
		/// <param name="nodeChecked">Check status to set all child nodes to.</param>
		private void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked)
		{
			foreach (TreeNode node in treeNode.Nodes)
			{
				if (nodeChecked && node.Tag is string)
				{
					this.AddCoordinateSystem(node.Tag as string);
				}
				else
				{
					if (node.Tag is string)
					{
						this.RemoveCoordinateSystem(node.Tag as string);
					}
				}

				node.Checked = nodeChecked;
				if (node.Nodes.Count > 0)
				{
					this.CheckAllChildNodes(node, nodeChecked);
				}
			}
		}

		/// <summary>
		/// Executes after a node's check box is checked.
		/// </summary>
		/// <param name="sender">Object where the event is raised.</param>
		/// <param name="e">Event data.</param>
		private void CoordinateSystemsTreeViewAfterCheck(object sender, TreeViewEventArgs e)
		{
			// Setting Checked in code raises AfterCheck with Unknown action. Skipping those keeps
			// CheckAllChildNodes and the default buttons from being handled twice or recursing.
			if (e.Action != TreeViewAction.Unknown)
			{
				if (e.Node.Nodes.Count > 0)
				{
					// A folder has no Tag, so only its descendants are added to or removed from
					// the selection list.
					this.CheckAllChildNodes(e.Node, e.Node.Checked);
				}
				else
				{
					if (e.Node.Tag is string)
					{
						if (e.Node.Checked)
						{
							this.AddCoordinateSystem(e.Node.Tag as string);
						}
						else
						{
							this.RemoveCoordinateSystem(e.Node.Tag as string);
						}
					}
				}
				
			}
		}

		/// <summary>
		/// After node is selected, updates the selected crs server variable and the contents of the proj4 string text box.
		/// </summary>
		/// <param name="sender">Object where the event is raised.</param>
		/// <param name="e">Event data.</param>
		private void CoordinateSystemsTreeViewAfterSelect(object sender, TreeViewEventArgs e)
		{
			string proj4String = string.Empty;
			if (e.Node.Tag != null)
			{
				// Every node with a Tag had its EPSG ID added to the dictionary when it was built,
				// so this lookup finds it.
				proj4String = this.proj4StringDictionary[e.Node.Tag.ToString()];
			}

			this.proj4StringTextBox.Text = proj4String;
			this.selectedCrs.Text = e.Node.Text;
			this.UpdateButtons();
		}

		/// <summary>
		/// Gets tree node from XML node.
		/// </summary>
		/// <param name="xmlNode">XML node.</param>
		/// <param name="includeAll">Include node and all its child nodes.</param>
		/// <param name="searchString">Search string.</param>
		/// <returns>Tree node.</returns>
		private TreeNode GetTreeNodeFromXmlNode(XmlNode xmlNode, bool includeAll, string searchString)
		{
			// UpdateTreeView passes the search text in lower case, so it is compared with the
			// placeholder in lower case. While the placeholder is shown, nothing is filtered.
			var filterNodes = !string.IsNullOrEmpty(searchString) && !searchString.EqualsOrdinal(searchTextBoxPlaceHolderText.ToLower(CultureInfo.CurrentCulture));

			if (xmlNode.Name.EqualsOrdinal("SRS"))
			{
				var nodes = new Dictionary<string, XmlNode>()
				{
					{ "srsName", xmlNode.SelectSingleNode("srsName") },
					{ "srsID", xmlNode.SelectSingleNode("srsID") },
					{ "srsProj4String", xmlNode.SelectSingleNode("srsProj4String") },
					{ "srsScope", xmlNode.SelectSingleNode("srsScope") },
					{ "srsArea", xmlNode.SelectSingleNode("srsArea") },
					{ "srsUnit", xmlNode.SelectSingleNode("srsUnit") },
					{ "srsDatum", xmlNode.SelectSingleNode("srsDatum") },
					{ "srsEllipsoid", xmlNode.SelectSingleNode("srsEllipsoid") },
					{ "srsPrimeMeridian", xmlNode.SelectSingleNode("srsPrimeMeridian") },
					{ "srsRevisionDate", xmlNode.SelectSingleNode("srsRevisionDate") }
				};

				// Every SRS element needs all ten child elements. If one is missing,
				// SelectSingleNode returns null and reading InnerText throws.
				string name = nodes["srsName"].InnerText;
				string epsg = nodes["srsID"].InnerText;
				string proj4 = nodes["srsProj4String"].InnerText;
				// Scope and area are cut to fit the tooltip: a 200-character scope becomes its
				// first 150 characters plus "...", 153 in all.
				string scope = nodes["srsScope"].InnerText.Length > ToolTipMaxLength ? nodes["srsScope"].InnerText.Substring(0, ToolTipMaxLength) + "..." : nodes["srsScope"].InnerText;
				string area = nodes["srsArea"].InnerText.Length > ToolTipMaxLength ? nodes["srsArea"].InnerText.Substring(0, ToolTipMaxLength) + "..." : nodes["srsArea"].InnerText;
				string unit = nodes["srsUnit"].InnerText;
				string datum = nodes["srsDatum"].InnerText;
				string ellipsoid = nodes["srsEllipsoid"].InnerText;
				string primeMeridian = nodes["srsPrimeMeridian"].InnerText;
				string revisionDate = nodes["srsRevisionDate"].InnerText;

				// An SRS is kept if its name or EPSG ID contains the search string. It is also
				// kept if an ancestor folder's name matched, which sets includeAll.
				if (filterNodes && !name.ToLower(CultureInfo.CurrentCulture).ContainsOrdinal(searchString) &&
					!epsg.ToLower(CultureInfo.CurrentCulture).ContainsOrdinal(searchString) && !includeAll)
				{
					return null;
				}

				TreeNode treeNode = new TreeNode();
				// The defaults are shown in bold with a suffix. When one ID is both defaults, it
				// gets the combined suffix rather than two.
				if (epsg.EqualsOrdinal(this.defaultDisplayCrs) && epsg.EqualsOrdinal(this.defaultDataCrs))
				{
					treeNode.Text = Localization.Format("{0} - {1} ({2})", epsg, name, Resources.CoordinateSystemPreferenceDialogTreeNodeTagMapChartAndLayerDefault);
					treeNode.NodeFont = new Font(this.coordinateSystemsTreeView.Font, FontStyle.Bold);
				}
				else if (epsg.EqualsOrdinal(this.defaultDisplayCrs))
				{
					treeNode.Text = Localization.Format("{0} - {1} ({2})", epsg, name, Resources.CoordinateSystemPreferenceDialogTreeNodeTagMapChartDefault);
					treeNode.NodeFont = new Font(this.coordinateSystemsTreeView.Font, FontStyle.Bold);
				}
				else if (epsg.EqualsOrdinal(this.defaultDataCrs))
				{
					treeNode.Text = Localization.Format("{0} - {1} ({2})", epsg, name, Resources.CoordinateSystemPreferenceDialogTreeNodeTagLayerDefault);
					treeNode.NodeFont = new Font(this.coordinateSystemsTreeView.Font, FontStyle.Bold);
				}
				else
				{
					treeNode.Text = Localization.Format("{0} - {1}", epsg, name);
				}

				// The checked state comes from the selection list, so it survives rebuilding the
				// tree after a search.
				treeNode.Checked = this.selectedCoordinateSystems.Any(code => code.EqualsOrdinal(epsg));
				treeNode.Tag = epsg;
				treeNode.ToolTipText = Localization.Format("Scope: {0} \nArea of use: {1} \nUnit: {2} \nGeodetic CRS: {3} \nDatum: {4} \nEllipsoid: {5} \nPrime meridian: {6} \nRevision date: {7}", scope, area, unit, name, datum, ellipsoid, primeMeridian, revisionDate);

				// The first proj4 string seen for an EPSG ID is kept. An ID listed in several
				// folders keeps the string from its first occurrence.
				if (!this.proj4StringDictionary.ContainsKey(epsg))
				{
					this.proj4StringDictionary.Add(epsg, proj4);
				}

				return treeNode;
			}
			else if (xmlNode.Attributes != null && xmlNode.Attributes["displayName"] != null)
			{
				string folderName = xmlNode.Attributes["displayName"].Value;
				TreeNode treeNode = new TreeNode(folderName);

				// A folder shows as checked only if every child it keeps is checked.
				bool state = true;
				foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
				{
					// When a folder name matches the search, its whole subtree is kept, even where
					// a child's own name does not match.
					bool includeAllDown = includeAll || (filterNodes && folderName.ToLower(CultureInfo.CurrentCulture).ContainsOrdinal(searchString));
					TreeNode childTreeNode = this.GetTreeNodeFromXmlNode(childXmlNode, includeAllDown, searchString);
					if (childTreeNode != null)
					{
						state &= childTreeNode.Checked;
						treeNode.Nodes.Add(childTreeNode);
					}
				}

				treeNode.Checked = state;
				// Folders left with no children after filtering are dropped. This prunes empty
				// branches all the way up.
				if (treeNode.Nodes.Count == 0)
				{
					return null;
				}
				else
				{
					return treeNode;
				}
			}

			return null;
		}

		/// <summary>
		/// Executes when help button is clicked.
		/// </summary>
		/// <param name="sender">Object where the event is raised.</param>
		/// <param name="e">Event data.</param>
		private void OnHelpButtonClicked(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Executes when Ok button is clicked.
		/// </summary>
		/// <param name="sender">Object where the event is raised.</param>
		/// <param name="e">Event data.</param>
		private void OnOkButtonClicked(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Removes a specified Epsg ID from the list of coordinate systems that have been checked.
		/// </summary>
		/// <param name="identifier">Epsg ID to be removed.</param>
		private void RemoveCoordinateSystem(string identifier)
		{
			List<string> list = new List<string>(this.selectedCoordinateSystems);
			if (list.Contains(identifier))
			{
				list.Remove(identifier);
			}

			this.selectedCoordinateSystems = list.ToArray();
		}

		/// <summary>
		/// Executes when search text box is entered.
		/// </summary>
		/// <param name="sender">Object where the event is raised.</param>
		/// <param name="e">Event data.</param>
		private void SearchTextBoxEnter(object sender, EventArgs e)
		{
			this.searchTextBox.Select(0, this.searchTextBox.Text.Length);

			if (!this.searchTextBox.Text.EqualsOrdinal(this.searchTextBoxPlaceHolderText))
			{
				return;
			}

			this.searchTextBox.ForeColor = Color.Black;
			// The handler is detached so that swapping the placeholder text does not rebuild the
			// tree.
			this.searchTextBox.TextChanged -= this.SearchTextBoxTextChanged;
			this.searchTextBox.Text = string.Empty;
			this.searchTextBox.TextChanged += this.SearchTextBoxTextChanged;
		}

		/// <summary>
		/// Executes when search text box is left.
		/// </summary>
		/// <param name="sender">Object where the event is raised.</param>
		/// <param name="e">Event data.</param>
		private void SearchTextBoxLeave(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(this.searchTextBox.Text))
			{
				return;
			}

			this.searchTextBox.ForeColor = Color.LightGray;
			// The handler is detached so that restoring the placeholder does not rebuild the tree.
			// While the placeholder shows, the tree is not filtered.
			this.searchTextBox.TextChanged -= this.SearchTextBoxTextChanged;
			this.searchTextBox.Text = this.searchTextBoxPlaceHolderText;
			this.searchTextBox.TextChanged += this.SearchTextBoxTextChanged;
		}

		/// <summary>
		/// Executes when search text box is updated.
		/// </summary>
		/// <param name="sender">Object where the event is raised.</param>
		/// <param name="e">Event data.</param>
		private void SearchTextBoxTextChanged(object sender, EventArgs e)
		{
			// The tree is rebuilt only when the box is empty or has 3 or more characters. Typing
			// "43" leaves the tree as it was; "432" filters it.
			if (this.searchTextBox.Text.Length == 0 || this.searchTextBox.Text.Length >= 3)
			{
				this.UpdateTreeView();
			}
		}

		/// <summary>
		/// Updates Ok button, checks to see if SelectedNode is not null and has a tag (meaning it is an EPSG ID). If so, enables OK button, else disables it.
		/// </summary>
		private void UpdateButtons()
		{
			if (this.singleSelection)
			{
				if (this.coordinateSystemsTreeView.SelectedNode != null && this.coordinateSystemsTreeView.SelectedNode.Tag != null)
				{
					this.okButton.Enabled = true;
				}
				else
				{
					this.okButton.Enabled = false;
				}
				
				this.defaultDisplayCrsButton.Visible = false;
				this.defaultDataCrsButton.Visible = false;
			}
			else
			{
				if (this.coordinateSystemsTreeView.SelectedNode != null && this.coordinateSystemsTreeView.SelectedNode.Tag != null)
				{
					this.defaultDisplayCrsButton.Enabled = true;
					this.defaultDataCrsButton.Enabled = true;
				}
				else
				{
					this.defaultDisplayCrsButton.Enabled = false;
					this.defaultDataCrsButton.Enabled = false;
				}
			}
			
		}

		/// <summary>
		/// Update tree view.
		/// </summary>
		private void UpdateTreeView()
		{
			this.coordinateSystemsTreeView.SuspendLayout();
			// Clearing the nodes drops the selection, so the details boxes are emptied to match.
			this.coordinateSystemsTreeView.Nodes.Clear();
			this.selectedCrs.Text = string.Empty;
			this.proj4StringTextBox.Text = string.Empty;
			this.UpdateButtons();

			foreach (XmlNode xmlNode in this.fullXmlNode.ChildNodes)
			{
				TreeNode treeNode = this.GetTreeNodeFromXmlNode(xmlNode, false, this.searchTextBox.Text.ToLower(CultureInfo.CurrentCulture));
				if (treeNode != null)
				{
					this.coordinateSystemsTreeView.Nodes.Add(treeNode);
				}
			}

			this.coordinateSystemsTreeView.ExpandAll();
			if (this.coordinateSystemsTreeView.Nodes.Count > 0)
			{
				// After ExpandAll, this scrolls back to the top of the tree.
				this.coordinateSystemsTreeView.Nodes[0].EnsureVisible();
			}
			
			this.coordinateSystemsTreeView.ResumeLayout();
		}

		/// <summary>
		/// Executes when default data CRS button is clicked.
		/// </summary>
		/// <param name="sender">Object where the event is raised.</param>
		/// <param name="e">Event data.</param>
		private void DefaultDataCrsButtonClick(object sender, EventArgs e)
		{
			if (this.coordinateSystemsTreeView.SelectedNode != null && this.coordinateSystemsTreeView.SelectedNode.Tag != null)
			{
				this.defaultDataCrs = (string)this.coordinateSystemsTreeView.SelectedNode.Tag;
				// Checked is set in code, so AfterCheck ignores it. The ID is therefore added
				// here, so that a default is always among the selected systems.
				if (!this.coordinateSystemsTreeView.SelectedNode.Checked)
				{
					this.coordinateSystemsTreeView.SelectedNode.Checked = true;
					this.AddCoordinateSystem(this.coordinateSystemsTreeView.SelectedNode.Tag as string);
				}

				// The rebuild refreshes the default labels and bold fonts, but it clears the
				// selection. ScrollToEpsg then selects the new default again.
				this.UpdateTreeView();
				this.ScrollToEpsg(this.coordinateSystemsTreeView.Nodes, this.defaultDataCrs);
			}
		}

		/// <summary>
		/// Executes when default display CRS button is clicked.
		/// </summary>
		/// <param name="sender">Object where the event is raised.</param>
		/// <param name="e">Event data.</param>
		private void DefaultDisplayCrsButtonClick(object sender, EventArgs e)
		{
			if (this.coordinateSystemsTreeView.SelectedNode != null && this.coordinateSystemsTreeView.SelectedNode.Tag != null)
			{
				this.defaultDisplayCrs = (string)this.coordinateSystemsTreeView.SelectedNode.Tag;
				if (!this.coordinateSystemsTreeView.SelectedNode.Checked)
				{
					this.coordinateSystemsTreeView.SelectedNode.Checked = true;
					this.AddCoordinateSystem(this.coordinateSystemsTreeView.SelectedNode.Tag as string);
				}

				this.UpdateTreeView();
				this.ScrollToEpsg(this.coordinateSystemsTreeView.Nodes, this.defaultDisplayCrs);
			}
		}

		private void Proj4StringTextBox_Enter(object sender, EventArgs e)
		{
			// The read-only proj4 text is selected in full on entry so it can be copied.
			proj4StringTextBox.Select(0, proj4StringTextBox.Text.Length);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CoordinateSystemPreferenceDialog));
			this.coordinateSystemsTreeView = new TreeView();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.searchTextBox = new TextBox();
			this.searchLabel = new Label();
			this.helpButton = new Button();
			this.helpProvider = new DxpHelpProvider();
			this.defaultDisplayCrsButton = new Button();
			this.defaultDataCrsButton = new Button();
			this.proj4StringTextBox = new RichTextBox();
			this.selectedCrsLabel = new Label();
			this.selectedCrs = new TextBox();
			this.SuspendLayout();
			// 
			// coordinateSystemsTreeView
			// 
			resources.ApplyResources(this.coordinateSystemsTreeView, "coordinateSystemsTreeView");
			this.coordinateSystemsTreeView.CheckBoxes = true;
			this.coordinateSystemsTreeView.HideSelection = false;
			this.coordinateSystemsTreeView.Name = "coordinateSystemsTreeView";
			this.helpProvider.SetShowHelp(this.coordinateSystemsTreeView, (bool)resources.GetObject("coordinateSystemsTreeView.ShowHelp"));
			this.coordinateSystemsTreeView.ShowNodeToolTips = true;
			this.coordinateSystemsTreeView.AfterCheck += new TreeViewEventHandler(this.CoordinateSystemsTreeViewAfterCheck);
			this.coordinateSystemsTreeView.AfterSelect += new TreeViewEventHandler(this.CoordinateSystemsTreeViewAfterSelect);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, (bool)resources.GetObject("okButton.ShowHelp"));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OnOkButtonClicked);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// searchTextBox
			// 
			resources.ApplyResources(this.searchTextBox, "searchTextBox");
			this.searchTextBox.Name = "searchTextBox";
			this.helpProvider.SetShowHelp(this.searchTextBox, (bool)resources.GetObject("searchTextBox.ShowHelp"));
			this.searchTextBox.TextChanged += new EventHandler(this.SearchTextBoxTextChanged);
			this.searchTextBox.Enter += new EventHandler(this.SearchTextBoxEnter);
			this.searchTextBox.Leave += new EventHandler(this.SearchTextBoxLeave);
			// 
			// searchLabel
			// 
			resources.ApplyResources(this.searchLabel, "searchLabel");
			this.searchLabel.Name = "searchLabel";
			this.helpProvider.SetShowHelp(this.searchLabel, (bool)resources.GetObject("searchLabel.ShowHelp"));
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.OnHelpButtonClicked);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// defaultDisplayCrsButton
			// 
			resources.ApplyResources(this.defaultDisplayCrsButton, "defaultDisplayCrsButton");
			this.defaultDisplayCrsButton.Name = "defaultDisplayCrsButton";
			this.helpProvider.SetShowHelp(this.defaultDisplayCrsButton, (bool)resources.GetObject("defaultDisplayCrsButton.ShowHelp"));
			this.defaultDisplayCrsButton.UseVisualStyleBackColor = true;
			this.defaultDisplayCrsButton.Click += new EventHandler(this.DefaultDisplayCrsButtonClick);
			// 
			// defaultDataCrsButton
			// 
			resources.ApplyResources(this.defaultDataCrsButton, "defaultDataCrsButton");
			this.defaultDataCrsButton.Name = "defaultDataCrsButton";
			this.helpProvider.SetShowHelp(this.defaultDataCrsButton, (bool)resources.GetObject("defaultDataCrsButton.ShowHelp"));
			this.defaultDataCrsButton.UseVisualStyleBackColor = true;
			this.defaultDataCrsButton.Click += new EventHandler(this.DefaultDataCrsButtonClick);
			// 
			// proj4StringTextBox
			// 
			resources.ApplyResources(this.proj4StringTextBox, "proj4StringTextBox");
			this.proj4StringTextBox.Name = "proj4StringTextBox";
			this.proj4StringTextBox.ReadOnly = true;
			this.proj4StringTextBox.Enter += new EventHandler(this.Proj4StringTextBox_Enter);
			// 
			// selectedCrsLabel
			// 
			resources.ApplyResources(this.selectedCrsLabel, "selectedCrsLabel");
			this.selectedCrsLabel.Name = "selectedCrsLabel";
			// 
			// selectedCrs
			// 
			resources.ApplyResources(this.selectedCrs, "selectedCrs");
			this.selectedCrs.Name = "selectedCrs";
			this.selectedCrs.ReadOnly = true;
			// 
			// CoordinateSystemPreferenceDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.selectedCrs);
			this.Controls.Add(this.selectedCrsLabel);
			this.Controls.Add(this.proj4StringTextBox);
			this.Controls.Add(this.defaultDataCrsButton);
			this.Controls.Add(this.defaultDisplayCrsButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.searchLabel);
			this.Controls.Add(this.searchTextBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.coordinateSystemsTreeView);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CoordinateSystemPreferenceDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
