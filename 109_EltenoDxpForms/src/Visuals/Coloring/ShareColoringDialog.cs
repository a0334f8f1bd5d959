/*
 * Lets the user pick which visualizations in the document should receive a copy of one coloring,
 * and then applies it to them. Initialize must run first: it stores the coloring and its owning
 * visualization, then UpdateControl fills the left tree with the eligible visualizations, grouped
 * under page nodes. The Add and Remove buttons move nodes between the two trees through MoveNode,
 * and Remove All rebuilds everything from the document. OK imports the coloring into the
 * IColoringHost kept in each selected visual node's Tag, inside a single transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

    [DoNotUseOutsideAssembly]
    internal sealed partial class ShareColoringDialog : Form
    {
        /// <summary>
        /// Set by Initialize; the other methods dereference it with ! and assume Initialize ran
        /// before the dialog was used.
        /// </summary>
        private Coloring? coloring;
        /// <summary>
        /// The coloring's own visualization; UpdateControl leaves it out of the list so a coloring
        /// is not offered to its source.
        /// </summary>
        private IColorRuleVisualization? colorRuleVisualization;
        /// <summary>
        /// Image-list key for page icons; replaced on every UpdateControl run and reused by
        /// MoveNode when it creates page nodes.
        /// </summary>
        private string? pageImageKey;

        public ShareColoringDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Reads only the Checked state of the colors option, which starts checked in the designer.
        /// </summary>
        internal bool ImportAsPalette
        {
            get { return this.colorsRadioButton.Checked; }
        }

        internal void Initialize(Coloring coloring)
        {
            this.coloring = coloring;
            this.colorRuleVisualization = coloring.Context.GetService<IColorRuleVisualization>()!;
            this.UpdateControl();
        }

        /// <summary>
        /// Rebuilds both trees from the document. It clears the selected tree as well, which is why
        /// Remove All can simply call it.
        /// </summary>
        private void UpdateControl()
        {
            this.availableVisualizationsTreeView.Nodes.Clear();
            this.selectedVisualizationsTreeView.Nodes.Clear();

            // A new GUID key is made on every rebuild, so the page image is added to the image
            // list again each time.
            this.pageImageKey = Guid.NewGuid().ToString();
            this.treeViewImageList.Images.Add(this.pageImageKey, Resources.ActionLinkSpecificPageImage);

            // The colors/values choice only matters for a categorical rule, so both options are
            // disabled when there is none.
            bool categoricalColorRuleIsNull = this.coloring!.GetCategoricalColorRule() == null;
            colorsRadioButton.Enabled = !categoricalColorRuleIsNull;
            valuesRadioButton.Enabled = !categoricalColorRuleIsNull;

            // Mod icons are collected here and rendered asynchronously once the loop ends, instead
            // of being loaded one visual at a time.
            List<KeyValuePair<ModDefinition, Action<byte[]>>> setModDefinitionImages = new List<KeyValuePair<ModDefinition, Action<byte[]>>>();

            Document document = this.coloring.Context.GetService<Document>()!;
            foreach (var page in document.Pages)
            {
                foreach (var visual in page.Visuals)
                {
                    var visualization = visual.As<Visualization>();
                    if (visualization != null)
                    {

                        var colorVisualization = visualization.Context.GetService<IColorRuleVisualization>();
                        var coloringHost = visualization.Context.GetService<IColoringHost>();

                        if (colorVisualization != null && coloringHost != null)
                        {
                            bool isVisualAlias = visualization == colorRuleVisualization;
                            bool isColorRuleAlias = colorVisualization == colorRuleVisualization;

                            if (!isVisualAlias && !isColorRuleAlias)
                            {
                                // Tabular coloring plots are always listed; any other
                                // visualization must pass CompatibleRuleMode.
                                if (visualization is ITabularColoringPlot || this.CompatibleRuleMode(colorVisualization))
                                {
                                    // Nodes[key] looks up by Name, and the Name is the page title,
                                    // so two pages with the same title share one node.
                                    var pageTreeNode = this.availableVisualizationsTreeView.Nodes[page.Title];
                                    if (pageTreeNode == null)
                                    {
                                        pageTreeNode = new TreeNode(page.Title);
                                        pageTreeNode.Name = page.Title;
                                        pageTreeNode.ImageKey = this.pageImageKey;
                                        pageTreeNode.SelectedImageKey = this.pageImageKey;
                                        pageTreeNode.Expand();
                                        this.availableVisualizationsTreeView.Nodes.Add(pageTreeNode);
                                    }

                                    var visualNode = new TreeNode(visual.Title);
                                    visualNode.Tag = coloringHost;

                                    var modReference = visual.As<ModVisualization>()?.ModReference;
                                    if (modReference?.ModDefinition != null)
                                    {
                                        setModDefinitionImages.Add(new KeyValuePair<ModDefinition, Action<byte[]>>(modReference.ModDefinition, iconBytes =>
                                        {
                                            // The icon may arrive after the dialog has closed;
                                            // touching the disposed image list then is skipped.
                                            if (this.IsDisposed)
                                                return;

                                            SetIcon(iconBytes.ToSystemDrawingImage());

                                        }));
                                    }
                                    else
                                    {
                                        // For visuals that are not mods, the icon comes from the
                                        // factory registered for the visual's type; a missing
                                        // factory or icon falls back to UnknownVisual in SetIcon.
                                        var factory = visual.Context.GetService<VisualRegistry>()!.LookupFactory(visual.TypeId);
                                        SetIcon(factory?.GetIcon());
                                    }

                                    // Local function that captures visualNode; every call adds its
                                    // image under a new unique key.
                                    void SetIcon(Image? image)
                                    {
                                        var iconKey = Guid.NewGuid().ToString();
                                        this.treeViewImageList.Images.Add(iconKey, image ?? Resources.UnknownVisual);
                                        visualNode.ImageKey = iconKey;
                                        visualNode.SelectedImageKey = iconKey;
                                    }

                                    pageTreeNode.Nodes.Add(visualNode);
                                }
                            }
                        }
                    }
                }
            }

            ModDefinitionIconCache.RenderModIconsAsync(document, MainForm.Current, setModDefinitionImages);

            this.UpdateButtons();
        }

        /// <summary>
        /// True only when the visualization has exactly one coloring and either its rule type
        /// equals this coloring's or one of the two is Advanced. A second coloring stops the loop
        /// with a count of 2, giving false, and zero colorings also give false.
        /// </summary>
        private bool CompatibleRuleMode(IColorRuleVisualization colorVisualization)
        {
            int ruleModeCount = 0;
            Coloring? coloring = null;

            foreach (var colorRule in colorVisualization.GetColoring())
            {
                ruleModeCount++;
                if (ruleModeCount > 1)
                    break;
                coloring = colorRule;
            }

            if (ruleModeCount == 1)
            {
                ColorRuleType colorRuleType = coloring!.RuleType;

                if (colorRuleType == this.coloring!.RuleType ||
                    colorRuleType == ColorRuleType.Advanced ||
                    this.coloring.RuleType == ColorRuleType.Advanced)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves the selected node of sourceTreeView into destinationTreeView, keeping the page
        /// grouping by matching page nodes on Name. It expects a selection, which UpdateButtons
        /// enforces by enabling the buttons only when one exists.
        /// </summary>
        private void MoveNode(TreeView sourceTreeView, TreeView destinationTreeView)
        {
            var selectedVisualNode = sourceTreeView.SelectedNode;

            if (selectedVisualNode.Parent != null)
            {
                // A visual node moves under the page node with the same name in the destination,
                // and that page node is created if it is missing.
                var pageTreeNode = destinationTreeView.Nodes[selectedVisualNode.Parent.Name];
                if (pageTreeNode == null)
                {
                    pageTreeNode = new TreeNode(selectedVisualNode.Parent.Name);
                    pageTreeNode.Name = selectedVisualNode.Parent.Name;
                    pageTreeNode.ImageKey = this.pageImageKey;
                    pageTreeNode.SelectedImageKey = this.pageImageKey;
                    pageTreeNode.Expand();
                    destinationTreeView.Nodes.Add(pageTreeNode);
                }

                // If this visual is the page's last child, the whole page node leaves the source
                // so no empty page is left behind.
                if (selectedVisualNode.Parent.Nodes.Count == 1)
                {
                    sourceTreeView.Nodes.Remove(selectedVisualNode.Parent);
                }
                else
                {
                    sourceTreeView.Nodes.Remove(selectedVisualNode);
                }

                pageTreeNode.Nodes.Add(selectedVisualNode);
            }
            else
            {
                // A page node was selected: the whole page moves, and its children are merged into
                // an existing page of the same name if there is one.
                sourceTreeView.Nodes.Remove(selectedVisualNode);

                var existingPageNode = destinationTreeView.Nodes[selectedVisualNode.Name];
                if (existingPageNode != null)
                {
                    foreach (TreeNode node in selectedVisualNode.Nodes)
                    {
                        existingPageNode.Nodes.Add(node);
                    }
                }
                else
                {
                    destinationTreeView.Nodes.Add(selectedVisualNode);
                }

            }

            // Sorts by node text, so the pages and the visuals under them appear alphabetically.
            destinationTreeView.Sort();
            this.UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Remove and Remove All share the same condition; OK only needs at least one page in
            // the selected tree.
            this.addButton.Enabled = this.availableVisualizationsTreeView.Nodes.Count > 0 && this.availableVisualizationsTreeView.SelectedNode != null;
            this.removeButton.Enabled = this.selectedVisualizationsTreeView.Nodes.Count > 0 && this.selectedVisualizationsTreeView.SelectedNode != null;
            this.removeAllButton.Enabled = this.selectedVisualizationsTreeView.Nodes.Count > 0 && this.selectedVisualizationsTreeView.SelectedNode != null;
            this.okButton.Enabled = this.selectedVisualizationsTreeView.Nodes.Count > 0;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            this.MoveNode(this.availableVisualizationsTreeView, this.selectedVisualizationsTreeView);
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            this.MoveNode(this.selectedVisualizationsTreeView, this.availableVisualizationsTreeView);
        }

        private void RemoveAllButton_Click(object sender, EventArgs e)
        {
            this.UpdateControl();
        }

        /// <summary>
        /// The designer sets DialogResult.OK on this button, so the dialog closes after the
        /// transaction; all imports form one undoable step.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            this.coloring!.Transactions.ExecuteTransaction(() =>
            {
                //if colorscheme has no name, it is given a default name.
                if (String.IsNullOrEmpty(this.coloring.DisplayName.Trim()))
                {
                    this.coloring.DisplayName = Resources.ShareColoringDialogImportedSchemeName;
                }

                // The tree has two levels here: pages, then visuals whose Tag holds the
                // IColoringHost set in UpdateControl.
                foreach (TreeNode page in selectedVisualizationsTreeView.Nodes)
                {
                    foreach (TreeNode visual in page.Nodes)
                    {
                        var coloringHost = (IColoringHost)visual.Tag;
                        // The palette flag is passed only when the option is enabled (the coloring
                        // has a categorical rule) and checked.
                        coloringHost.ImportColoring(this.coloring!, this.colorsRadioButton.Enabled && this.colorsRadioButton.Checked);
                    }
                }
            });
        }


        private void VisualizationsTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.UpdateButtons();
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Opens help with the namespace, navigator and keyword set on the form through the
            // designer resources.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }
    }
}
