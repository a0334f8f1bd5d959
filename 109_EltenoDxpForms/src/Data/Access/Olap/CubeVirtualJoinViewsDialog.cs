/*
 * Builds and edits the single virtual join view over a cube data source: the left tree shows the
 * whole metadata hierarchy (an optional parameter root, then the cube root), and the right tree
 * shows the subset the user picked. Adding copies a branch from the left tree into the right one
 * and merges it under its deepest existing ancestor, sorted with the loader's comparer; removing
 * deletes a branch and its limits. Selecting a right-hand node fills the settings panel with
 * value, connector-specific, limit and prompt controls, which write straight into the builder and
 * rerun validation. Both trees rely on cubeRootIndex and parametersRootIndex, set by
 * CreateMetadataModel, and searches return their results from a worker through marshalled
 * callbacks. On OK, UpdateBuilder turns the right tree into hidden columns and hierarchies plus a
 * static filter on the one builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.SharedComponents.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
    /// <summary>
    /// <para>
    /// Dialog to set cube connector specific options.
    /// </para>
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CubeVirtualJoinViewsDialog : SnapshotableForm
    {
        /// <summary>
        /// Subtree size limit: an added branch whose descendant count reaches it is left collapsed,
        /// and both searchers get the same number.
        /// </summary>
        private const int ManyChildren = 600;
        /// <summary>
        /// Cancelled in OnFormClosing so that a prompt-definition load still running on a worker is
        /// told to stop; disposed in Dispose.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Holds the limit model edited by the limit controls; it starts from the builder's
        /// StaticFilter if a builder exists, otherwise from an empty model.
        /// </summary>
        private readonly CubeHierarchyLimiter limiter;
        /// <summary>
        /// Cache of group-filtered clones of a source tree, keyed by group name, so switching back
        /// to a group reuses its tree; the all-folders entry is never stored here.
        /// </summary>
        private readonly Dictionary<string, TreeNode> groupMap = new Dictionary<string, TreeNode>();
        private readonly VirtualJoinViewsModel model;
        /// <summary>
        /// Immutable snapshot of the adapter schema taken once loading succeeds; later code reads
        /// its table with Single, so exactly one table is expected.
        /// </summary>
        private readonly AdapterDataSchema sourceAdapterSchema;
        /// <summary>
        /// Bold font handed to both searchers, built from the source tree's font; disposed in
        /// Dispose.
        /// </summary>
        private readonly Font treeViewBoldFont;
        /// <summary>
        /// Root of the full cube hierarchy in the source tree, built once and also used as the
        /// unfiltered tree for the all-folders group.
        /// </summary>
        private readonly TreeNode sourceTreeCubeRoot;
        /// <summary>
        /// Root of the parameter hierarchy in the source tree; it stays null when the loader
        /// produced no parameter tree.
        /// </summary>
        private readonly TreeNode sourceTreeParametersRoot;
        private readonly HierarchyTreeViewSearcher sourceTreeSearcher;
        private readonly HierarchyTreeViewSearcher connectionTreeSearcher;
        private readonly Font boldFont;
        private readonly EssbaseSpecifics essbaseSpecifics;
        /// <summary>
        /// Records which connection-tree nodes are invalid and the messages for them; UpdateButtons
        /// reads it to block OK and to fill the info tooltip.
        /// </summary>
        private readonly HierarchiesValidationState validationState = new HierarchiesValidationState(Color.FromArgb(255, 78, 52));
        /// <summary>
        /// Position of the cube root among the top-level nodes of both trees: 1 when a parameter
        /// root exists (which takes 0), otherwise 0.
        /// </summary>
        private int cubeRootIndex;
        /// <summary>
        /// Position of the parameter root among top-level nodes, or -1 when there is none; the
        /// level-1 tests in ValidateSettingsModel and CreateValuesSettingsControl rely on -1 never
        /// matching a node index.
        /// </summary>
        private int parametersRootIndex;
        /// <summary>
        /// The cube root currently shown in the connection tree; null means nothing is chosen,
        /// which disables OK, Estimate and Remove. Search results replace it with the searcher's
        /// own tree node.
        /// </summary>
        private TreeNode origConnectionCubeRoot;
        /// <summary>
        /// The parameter root currently shown in the connection tree, replaced in the same way as
        /// the cube root after each connection search.
        /// </summary>
        private TreeNode origConnectionParametersRoot;
        /// <summary>
        /// Tree on which the context menu was last opened; the expand-all and collapse-all handlers
        /// act on its selected node.
        /// </summary>
        private TreeView activeTreeView;
        /// <summary>
        /// Null until OnFormLoad finishes; while null the settings panel shows the busy indicator
        /// and CanAddOrEditPrompt is false.
        /// </summary>
        private IReadOnlyList<PromptDefinition> allPossiblePromptDefinitions;
        /// <summary>
        /// Strategy that colours connection nodes; it starts by marking every limitable node, and
        /// the View menu items swap it.
        /// </summary>
        private HighlightState highlightState = new HighlightAllLimitable(Control.DefaultForeColor);

        private static readonly ILog Logger = LogManager.GetLogger(typeof(CubeVirtualJoinViewsDialog));

        /// <summary>
        /// <para>
        /// Creates a new <see cref="CubeVirtualJoinViewsDialog"/>.
        /// </para>
        /// </summary>
        public CubeVirtualJoinViewsDialog()
        {
            InitializeComponent();
            treeViewBoldFont = new Font(this.sourceTreeView.Font, FontStyle.Bold);
            this.rightPanelToolStrip.Renderer = new DialogToolStripRenderer();
            this.settingsTableLayoutPanel.BorderStyle = BorderStyle.FixedSingle;
            boldFont = new Font(this.Font, FontStyle.Bold);
            // The busy indicator overlays the settings panel and appears only when Busy stays set
            // for longer than the delay.
            settingsBusyIndicator.InternalInitialize(this.settingsTableLayoutPanel, null, null);
            settingsBusyIndicator.DelayMilliseconds = 1000;

            infoPictureBox.Image = Resources.Information_12x12;
        }

        /// <summary>
        /// <para>
        /// Creates a new <see cref="CubeVirtualJoinViewsDialog"/>.
        /// </para>
        /// </summary>
        public CubeVirtualJoinViewsDialog(VirtualJoinViewsModel virtualJoinViewsModel)
            : this()
        {
            // The model must be set first, since schema loading and every step below read from it.
            this.model = virtualJoinViewsModel;

            // If the source schema cannot be loaded, the dialog is marked cancelled and the rest
            // of the setup is skipped, so the readonly fields set below stay null.
            if (!DataAdapterUtilities.LoadSourceSchema(this, model))
            {
                DialogResult = DialogResult.Cancel;
                return;
            }

            // The immutable copy is what both metadata model builds and the settings prompt models
            // use, so later edits to the modelling builder's schema do not reach them.
            sourceAdapterSchema = virtualJoinViewsModel.ModellingBuilder.AdapterDataSchema.AsImmutable();
            // Searchers run their searches away from the UI thread and report through callbacks,
            // which marshal back with Invoke.
            sourceTreeSearcher = new HierarchyTreeViewSearcher(model.ExecutionContext.ServiceProvider, "CubeVirtualJoinViewsDialog_SearchThread_Source", treeViewBoldFont, ManyChildren);
            sourceTreeSearcher.SearchResultCallback += UpdateSourceSearchResult;
            connectionTreeSearcher = new HierarchyTreeViewSearcher(model.ExecutionContext.ServiceProvider, "CubeVirtualJoinViewsDialog_SearchThread_Connection", treeViewBoldFont, ManyChildren);
            connectionTreeSearcher.SearchResultCallback += UpdateConnectionSearchResult;
            // CreateMetadataModel also sets cubeRootIndex and parametersRootIndex, which the next
            // lines read; null means an error was already shown.
            HierarchyNode[] root = CreateMetadataModel(model, sourceAdapterSchema);
            if (root == null)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }

            HierarchyNode viewRootNode = root[cubeRootIndex];
            // Created before SetupConnectionTree, because CreateConnectionTreeNode asks the
            // limiter whether each filterable node is limited.
            limiter = CreateLimiter(model);
            this.sourceTreeCubeRoot = HierarchyTreeViewTraverser.ToTreeNode(viewRootNode, HierarchyTreeViewTraverser.CreateTreeNode);
            if (parametersRootIndex != -1)
            {
                this.sourceTreeParametersRoot = HierarchyTreeViewTraverser.ToTreeNode(root[parametersRootIndex], HierarchyTreeViewTraverser.CreateTreeNode);
            }
            // The connector-specific helper reads the cube root and the single source table; it
            // also adds its own settings control and keeps allowed aggregate measures in the
            // builder.
            this.essbaseSpecifics = new EssbaseSpecifics(sourceTreeCubeRoot, sourceAdapterSchema.DataSchema.Tables.Single());
            // Must run before SetupConnectionTree, because GetConnectionNode builds the view from
            // the builder against the current table name.
            FixVirtualJoinViewBuilderIfNeeded();
            SetupSourceTree();
            // Runs while a model may still have no builder; in that case GetConnectionNode gives a
            // null cube root, so the connection tree starts empty and OK stays disabled.
            SetupConnectionTree();
            // Selecting the first group raises SelectedIndexChanged, which runs a first
            // source-tree search.
            SetupGroupSelector(viewRootNode);
            HideOrDisplayGroups(viewRootNode);
            // A new model gets one default builder named after the source cube root and allowing
            // every import mode; from here on the code assumes exactly one builder.
            if (model.ModellingBuilder.VirtualJoinViewBuilders.Count == 0)
            {
                string viewName = ((HierarchyNode)sourceTreeCubeRoot.Tag).Text;
                var viewBuilder = new VirtualJoinViewBuilder(sourceAdapterSchema.DataSchema.Tables.Single().Name, viewName, null)
                {
                    AllowedImportModes = AllowedImportModes.All
                };
                model.ModellingBuilder.VirtualJoinViewBuilders.Add(viewBuilder);
            }
            // Loads the allowed aggregate measures already stored in the builder into the
            // connector-specific helper.
            essbaseSpecifics.RetrieveAllowedMdxAggregateMeasuresFrom(model.ModellingBuilder.VirtualJoinViewBuilders.Single());
            definePromptingButton.Visible = model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsPrompting;
            UpdateButtons();
            SetDefaultHighlightState();
            UpdateSettingsPanel();
        }

        /// <summary>
        /// Reads and writes the import modes on the one builder; Single throws unless exactly one
        /// builder exists.
        /// </summary>
        private AllowedImportModes AllowedImportModes
        {
            get => model.ModellingBuilder.VirtualJoinViewBuilders.Single().AllowedImportModes;
            set => model.ModellingBuilder.VirtualJoinViewBuilders.Single().AllowedImportModes = value;
        }

        /// <summary>
        /// Names of hierarchies marked to import lazily, held in the builder's own set, so edits
        /// here change the builder directly.
        /// </summary>
        private HashSet<string> PartialHierarchies => model.ModellingBuilder.VirtualJoinViewBuilders.Single().PartialHierarchies;

        /// <summary>
        /// With no builder a new empty list is returned on each read, so anything added to it then
        /// is not kept.
        /// </summary>
        private List<NamedValues> NamedParameterValues => model.ModellingBuilder.VirtualJoinViewBuilders.Count > 0 ? model.ModellingBuilder.VirtualJoinViewBuilders.Single().NamedParameterValues : new List<NamedValues>();

        /// <summary>
        /// True when prompting is supported and definitions are loaded, and either some definition
        /// is a named-parameter prompt or some node in the chosen cube tree has a Value equal to a
        /// where-clause prompt name.
        /// </summary>
        private bool CanAddOrEditPrompt
        {
            get
            {
                if (!model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsPrompting || allPossiblePromptDefinitions == null)
                {
                    return false;
                }

                if (allPossiblePromptDefinitions.Any(pd => pd.IsNamedParameterType))
                {
                    return true;
                }

                var possibleWherePrompts = new HashSet<string>(allPossiblePromptDefinitions.Where(pd => pd.IsWhereParameterType).Select(pd => pd.Name));
                return HierarchyTreeViewTraverser.FindDepthFirst(origConnectionCubeRoot, (TreeNode node) => possibleWherePrompts.Contains(((MutableHierarchyNode)node.Tag).Value)) != null;
            }
        }

        /// <summary>
        /// Reuses the builder's existing StaticFilter as the starting limit model, so limits from
        /// an earlier session appear in the dialog.
        /// </summary>
        private static CubeHierarchyLimiter CreateLimiter(VirtualJoinViewsModel model)
        {
            MutableLimitModel limitModel = new MutableLimitModel();
            if (model.ModellingBuilder.VirtualJoinViewBuilders.Count > 0)
            {
                limitModel = model.ModellingBuilder.VirtualJoinViewBuilders.Single().StaticFilter;
            }

            return new CubeHierarchyLimiter(model, limitModel);
        }

        /// <summary>
        /// Sorts the children of every node in the branch, so each level follows the comparison,
        /// not only the top one.
        /// </summary>
        private static void Sort<T>(MutableNode<T> viewRootNode, Comparison<MutableNode<T>> comparison) where T : MutableNode<T>
        {
            HierarchyNodeTraverser.Traverse(viewRootNode, n => n.Content.SortChildren(comparison));
        }

        /// <summary>
        /// Starts with every schema column and hierarchy marked hidden and unmarks those found in
        /// the kept tree. For example, columns A, B and C with a kept tree whose only leaf is A
        /// give ColumnsHidden = B, C. With a null root, everything is hidden and the view name is
        /// left unchanged.
        /// </summary>
        private static void UpdateJoinViewBuilder(MutableHierarchyNode rootOfNodesToKeep, DataTableSchema schema, MutableLimitModel limit, VirtualJoinViewBuilder virtualJoinViewBuilder)
        {
            var columnsToHide = GetAllColumns(schema);
            var hierarchiesToHide = GetAllHierarchies(schema);
            virtualJoinViewBuilder.StaticFilter = limit;
            if (rootOfNodesToKeep != null)
            {
                virtualJoinViewBuilder.Name = rootOfNodesToKeep.Text;
                HierarchyNodeTraverser.Traverse(rootOfNodesToKeep, (MutableHierarchyNode n) =>
                {
                    // Leaves count as columns by structure alone, so a hierarchy node with no
                    // children is treated as a column here.
                    if (IsColumn(n))
                    {
                        columnsToHide.Remove(n.Value);
                    }
                    else if (n.IsHierarchy)
                    {
                        hierarchiesToHide.Remove(n.Value);
                    }
                });
            }

            // Both hidden lists are cleared and rebuilt, so entries from an earlier call do not
            // remain.
            virtualJoinViewBuilder.ColumnsHidden.Clear();
            foreach (string name in columnsToHide)
            {
                virtualJoinViewBuilder.ColumnsHidden.Add(new ColumnHide(name));
            }

            virtualJoinViewBuilder.HiddenHierarchies.Clear();
            foreach (string name in hierarchiesToHide)
            {
                virtualJoinViewBuilder.HiddenHierarchies.Add(name);
            }
        }

        private static ISet<string> GetAllColumns(DataTableSchema schema)
        {
            var result = new HashSet<string>();
            foreach (var ds in schema.Columns)
            {
                result.Add(ds.Name);
            }

            return result;
        }

        private static ISet<string> GetAllHierarchies(DataTableSchema schema)
        {
            var result = new HashSet<string>();
            foreach (var ds in schema.Hierarchies)
            {
                result.Add(ds.Name);
            }

            return result;
        }

        /// <summary>
        /// A node is a column exactly when it has no children.
        /// </summary>
        private static bool IsColumn(MutableHierarchyNode node)
        {
            return node.Children.Count == 0;
        }

        private static void InsertNodeIntoExistingParent(TreeNode parent, TreeNode child, int index)
        {
            parent.Nodes.Insert(index, child);
            child.Text = child.Text;
        }

        /// <summary>
        /// The Tag is a MutableHierarchyNode in the connection tree and a HierarchyNode in the
        /// source tree; nodes flagged always-expanded are kept out of expand and collapse, and
        /// nodes with any other Tag may toggle.
        /// </summary>
        private static bool CanBeExpanded(TreeNode node)
        {
            if (node.Tag is MutableHierarchyNode viewHierarchyNode)
            {
                return !viewHierarchyNode.IsAlwaysExpanded;
            }

            var connectionHierarchyNode = node.Tag as HierarchyNode;
            return connectionHierarchyNode == null || !connectionHierarchyNode.IsAlwaysExpanded;
        }

        /// <summary>
        /// True if this node may toggle and is open, or if some descendant reached only through
        /// open nodes is; the recursion stops at closed nodes, since their children are hidden.
        /// </summary>
        private static bool EnableCollapseMenu(TreeNode myNode)
        {
            bool enableMenu = CanBeExpanded(myNode)
                              && myNode.IsExpanded;

            if (!enableMenu && myNode.IsExpanded)
            {
                foreach (TreeNode childNode in myNode.Nodes)
                {
                    enableMenu = EnableCollapseMenu(childNode);
                    if (enableMenu)
                    {
                        break;
                    }
                }
            }

            return enableMenu;
        }

        /// <summary>
        /// True if this node or any descendant, including those inside closed nodes, is closed and
        /// has children.
        /// </summary>
        private static bool EnableExpandMenu(TreeNode myNode)
        {
            if (!myNode.IsExpanded && myNode.Nodes.Count > 0)
            {
                return true;
            }

            return myNode.Nodes.Cast<TreeNode>().Any(EnableExpandMenu);
        }

        /// <summary>
        /// Only the three single modes have menu text; any other value throws.
        /// </summary>
        private static string GetMenuItemText(AllowedImportModes modes)
        {
            switch (modes)
            {
                case AllowedImportModes.All:
                    return Properties.Resources.CubeVirtualJoinViewsDialog_AllowedImportModesAll;
                case AllowedImportModes.Import:
                    return Properties.Resources.CubeVirtualJoinViewsDialog_AllowedImportModesImport;
                case AllowedImportModes.InDatabase:
                    return Properties.Resources.CubeVirtualJoinViewsDialog_AllowedImportModesInDatabase;
                default:
                    throw new EnumNotImplementedException<AllowedImportModes>(modes);
            }
        }

        /// <summary>
        /// Gives the connection searcher a copy to work on: the branch is cloned into new tree
        /// nodes through the given creator, and the copy is opened to match the original's
        /// expansion states. The returned search root is built from the original hierarchy node,
        /// while startNode is the copied tree.
        /// </summary>
        private static HierarchyNode CloneForConnectionTreeSearch(TreeNode cloneFrom, Func<MutableHierarchyNode, TreeNode> nodeCreator, out TreeNode startNode)
        {
            var logicalRoot = HierarchyNode.CreateRoot((MutableHierarchyNode)cloneFrom.Tag);
            MutableHierarchyNode newSubtree = HierarchyNodeTraverser.CloneBranch((MutableHierarchyNode)cloneFrom.Tag, out _);
            startNode = HierarchyTreeViewTraverser.ToTreeNode(newSubtree, nodeCreator);
            startNode.Expand();
            HierarchyTreeViewTraverser.Expand(startNode,
                HierarchyTreeViewTraverser.GetExpansionMap<MutableHierarchyNode>(cloneFrom)
                .ToDictionary(p => p.Key, p => p.Value.Value));
            return logicalRoot;
        }

        /// <summary>
        /// Used as a highlight callback for parameter nodes, which return to the default colour
        /// instead of getting limit highlighting.
        /// </summary>
        private static void ResetNamedParameterHighlight(TreeNode node)
        {
            node.ForeColor = Control.DefaultForeColor;
        }

        /// <summary>
        /// Returns mutable root copies in the same order as CreateMetadataModel: parameter root
        /// then cube root, or just the cube root. With no builder, the cube slot is null; for
        /// example, with parameters present the result is {parameters copy, null} and cubeRootIndex
        /// 1 picks null.
        /// </summary>
        private MutableHierarchyNode[] GetConnectionNode()
        {
            if (model.ModellingBuilder.VirtualJoinViewBuilders.Count == 0)
            {
                MutableHierarchyNode[] partial;
                MutableHierarchyNode parameterTree = sourceTreeParametersRoot == null
                    ? null
                    : HierarchyNodeTraverser.ConvertBranch((HierarchyNode)sourceTreeParametersRoot.Tag, n => n.ShallowCopy);
                partial = new MutableHierarchyNode[] { parameterTree, null };

                return partial;
            }

            // Builds the current view definition and applies it to the source schema, so the
            // hierarchy below reflects the columns and hierarchies the builder keeps.
            DataTableSchema viewTable = model.ModellingBuilder.VirtualJoinViewBuilders.Single()
                .Build().CreateSchema(sourceAdapterSchema.DataSchema, false, false);
            var viewSchema = new MutableDataSchema() { Tables = { viewTable.AsMutable() } };
            var newAdapterSchema = new AdapterDataSchema(viewSchema.AsImmutable(), sourceAdapterSchema.AdapterSchemaInfo);
            // Reassigns cubeRootIndex and parametersRootIndex again, from the same loader.
            HierarchyNode[] newSubtree = CreateMetadataModel(model, newAdapterSchema);
            // A view with a cube root but no children is treated as unusable. The builders are
            // cleared and the result for no builder is returned.
            if (newSubtree[cubeRootIndex].Children.Count == 0)
            {
                Logger.Warn("The connection model contains data with no children only a cube, probably due to changing data source from a 6.5");
                model.ModellingBuilder.VirtualJoinViewBuilders.Clear();
                // After the clear, the recursive call takes the no-builder branch, so it returns
                // at once with a null cube root.
                return GetConnectionNode();
            }

            // Shallow copies turn each loaded root into a mutable tree that the dialog can edit
            // without touching the loader's nodes.
            return newSubtree.Select(n => HierarchyNodeTraverser.ConvertBranch(n, nn => nn.ShallowCopy)).ToArray();
        }

        /// <summary>
        /// Points the builder at the loaded table: if its base table name differs ordinally from
        /// the single source table's name, it is overwritten. Nothing happens when there is no
        /// builder or no table.
        /// </summary>
        private void FixVirtualJoinViewBuilderIfNeeded()
        {
            if (model.ModellingBuilder.VirtualJoinViewBuilders.Count == 0 || sourceAdapterSchema.DataSchema.Tables.Count == 0)
            {
                return;
            }

            VirtualJoinViewBuilder vjvBuilder = model.ModellingBuilder.VirtualJoinViewBuilders.Single();
            DataTableSchema tableSchema = sourceAdapterSchema.DataSchema.Tables.Single();

            if (!vjvBuilder.BaseTableName.Equals(tableSchema.Name, StringComparison.Ordinal))
            {
                vjvBuilder.BaseTableName = tableSchema.Name;
            }
        }

        /// <summary>
        /// Asks the adapter's loader for a parameter tree and a cube tree and records where each
        /// sits in the returned array. On any exception it shows the error and returns null,
        /// leaving the indices as they were.
        /// </summary>
        private HierarchyNode[] CreateMetadataModel(VirtualJoinViewsModel viewsModel, AdapterDataSchema adapterSchema)
        {
            try
            {
                CubeViewHierarchyLoader loader = viewsModel.DataSource.DataSourceLink.DataAdapter.CreateCubeHierarchyNodeLoader();
                HierarchyNode parameterRoot = loader.TransformToParameterTree(adapterSchema);
                HierarchyNode viewRoot = loader.Transform(adapterSchema);
                if (parameterRoot == null)
                {
                    parametersRootIndex = -1;
                    cubeRootIndex = 0;
                    return new[] { viewRoot };
                }

                parametersRootIndex = 0;
                cubeRootIndex = 1;
                return new[] { parameterRoot, viewRoot };
            }
            catch (Exception exception)
            {
                this.HandleError(exception, Localization.Format(Properties.Resources.ParsingMetadataFailed));
                return null;
            }
        }

        /// <summary>
        /// Null or the all-folders text returns the full tree itself; any other group returns a
        /// cached clone holding only nodes whose Groups contain the group, built on the first
        /// request. The chosen tree is expanded each time.
        /// </summary>
        private HierarchyNode CloneWithGrouping(TreeNode fromTree, string group, out TreeNode tree)
        {
            var fullMetadataRoot = (HierarchyNode)fromTree.Tag;
            HierarchyNode clone;
            if (group == null || Properties.Resources.AllFolders.EqualsOrdinal(group))
            {
                clone = fullMetadataRoot;
                tree = fromTree;
            }
            else if (!groupMap.TryGetValue(group, out tree))
            {
                MutableHierarchyNode result;
                clone = HierarchyNode.CreateRoot(HierarchyNodeTraverser.CloneBranch(fullMetadataRoot,
                    out result,
                    n => n.ShallowCopy,
                    n => n.Groups.Contains(group)));
                tree = HierarchyTreeViewTraverser.ToTreeNode(clone, HierarchyTreeViewTraverser.CreateTreeNode);
                groupMap.Add(group, tree);
            }
            else
            {
                clone = (HierarchyNode)tree.Tag;
            }

            tree.Expand();
            return clone;
        }

        /// <summary>
        /// The all-folders item always comes first, so index 0 means no filtering; the selector
        /// stays empty when the cube defines no groups.
        /// </summary>
        private void SetupGroupSelector(HierarchyNode viewRootNode)
        {
            groupSelector.SuspendLayout();
            if (viewRootNode.Groups.Count > 0)
            {
                groupSelector.Items.Add(Properties.Resources.AllFolders);
                foreach (string @group in viewRootNode.Groups)
                {
                    groupSelector.Items.Add(@group);
                }

                groupSelector.SelectedIndex = 0;
            }

            groupSelector.ResumeLayout();
        }

        /// <summary>
        /// When groups exist, the tree panel starts 11 pixels below the selector; otherwise it
        /// moves up to where the selector sits, so no gap remains.
        /// </summary>
        private void HideOrDisplayGroups(HierarchyNode viewRootNode)
        {
            leftPanel.SuspendLayout();

            int newHeight;
            if (viewRootNode.Groups.Any())
            {
                groupSelector.Visible = true;
                newHeight = groupSelector.Bounds.Bottom + 11;
            }
            else
            {
                groupSelector.Visible = false;
                newHeight = groupSelector.Location.Y;
            }

            cubeStructurePanel.Bounds = new Rectangle(0, newHeight, leftPanel.Width, leftPanel.Height - newHeight);
            leftPanel.ResumeLayout(true);
        }

        /// <summary>
        /// Fills the connection tree from GetConnectionNode, validates it, opens every node and, if
        /// anything was added, starts a search whose result replaces the shown nodes.
        /// </summary>
        private void SetupConnectionTree()
        {
            connectionTreeView.SuspendLayout();
            MutableHierarchyNode[] connectionModelRoot = GetConnectionNode();
            if (parametersRootIndex != -1)
            {
                MutableHierarchyNode connectionParameterRoot = connectionModelRoot[parametersRootIndex];
                this.origConnectionParametersRoot = HierarchyTreeViewTraverser.ToTreeNode(connectionParameterRoot, CreateConnectionParameterTreeNode);
                connectionTreeView.Nodes.Add(origConnectionParametersRoot);
            }

            MutableHierarchyNode connectionCubeRoot = connectionModelRoot[cubeRootIndex];
            if (connectionCubeRoot != null)
            {
                CubeViewHierarchyLoader loader = model.DataSource.DataSourceLink.DataAdapter.CreateCubeHierarchyNodeLoader();
                // Sorting with the loader's comparer before building tree nodes gives the same
                // order that AddChildren later uses when it finds insertion indexes.
                Sort(connectionCubeRoot, (MutableNode<MutableHierarchyNode> tx, MutableNode<MutableHierarchyNode> ty) => loader.Compare(tx.Content, ty.Content));
                this.origConnectionCubeRoot = HierarchyTreeViewTraverser.ToTreeNode(connectionCubeRoot, CreateConnectionTreeNode);
                connectionTreeView.Nodes.Add(origConnectionCubeRoot);
            }

            // Validation runs before the first search, so the validation state is ready when
            // search results are highlighted.
            ValidateConnectionTree();
            connectionTreeView.ExpandAll();
            if (origConnectionParametersRoot != null || origConnectionCubeRoot != null)
            {
                SearchConnectionTree();
            }

            connectionTreeView.ResumeLayout(true);
        }

        /// <summary>
        /// Adds the parameter root before the cube root so their positions match
        /// parametersRootIndex and cubeRootIndex.
        /// </summary>
        private void SetupSourceTree()
        {
            this.sourceTreeView.SuspendLayout();

            if (sourceTreeParametersRoot != null)
            {
                this.sourceTreeParametersRoot.Expand();
                this.sourceTreeView.Nodes.Add(sourceTreeParametersRoot);
            }

            this.sourceTreeCubeRoot.Expand();
            this.sourceTreeView.Nodes.Add(sourceTreeCubeRoot);

            // Keeps the selected node visible when the tree loses focus, so the Add button's
            // target stays visible.
            this.sourceTreeView.HideSelection = false;
            this.sourceTreeView.SelectedNode = this.sourceTreeCubeRoot;
            this.sourceTreeView.ResumeLayout(true);
        }

        /// <summary>
        /// The OK button's DialogResult is applied before this handler runs, so setting Cancel here
        /// makes the dialog return Cancel when no cube part is chosen.
        /// </summary>
        private void OkClick(object sender, EventArgs e)
        {
            try
            {
                if (origConnectionCubeRoot == null)
                {
                    DialogResult = DialogResult.Cancel;
                    return;
                }

                UpdateBuilder();
            }
            catch (Exception exception)
            {
                HandleError(exception, Localization.Format(Properties.Resources.OkClickFailed));
            }
        }

        /// <summary>
        /// Writes the dialog state into the builder: limits are turned into a limit tree and the
        /// kept columns, hierarchies and aggregate measures are set. The list is then cleared and
        /// the same builder re-added, leaving just that one.
        /// </summary>
        private void UpdateBuilder()
        {
            var transformer = new LimitModelTransformer(42, 13);
            MutableLimitModel newLimit = transformer.TransformToLimitTree(limiter.LimitModel);
            UpdateJoinViewBuilder((MutableHierarchyNode)origConnectionCubeRoot?.Tag,
                sourceAdapterSchema.DataSchema.Tables.Single(), newLimit,
                model.ModellingBuilder.VirtualJoinViewBuilders.Single());
            VirtualJoinViewBuilder viewBuilder = model.ModellingBuilder.VirtualJoinViewBuilders.Single();
            essbaseSpecifics.UpdateAllowedMdxAggregateMeasures(viewBuilder);
            model.ModellingBuilder.VirtualJoinViewBuilders.Clear();
            model.ModellingBuilder.VirtualJoinViewBuilders.Add(viewBuilder);
        }

        /// <summary>
        /// Double-click removal: it works on the matching node in origConnectionCubeRoot, so a node
        /// from a search copy maps back to the real tree.
        /// </summary>
        private void ConnectionTreeViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                this.connectionTreeView.SuspendLayout();
                TreeNode removeFromNode = HierarchyTreeViewTraverser.FindDepthFirst(origConnectionCubeRoot, HierarchyTreeViewTraverser.FindTheNode((MutableHierarchyNode)e.Node.Tag));
                if (removeFromNode == null)
                {
                    return;
                }

                if (!((MutableHierarchyNode)removeFromNode.Tag).IsSelectable)
                {
                    // A non-selectable node is removed through its nearest selectable ancestor;
                    // with no such ancestor nothing is removed.
                    MutableHierarchyNode selectableParent = HierarchyNodeTraverser.FindFirstParent((MutableHierarchyNode)removeFromNode.Tag, (MutableHierarchyNode p) => p.IsSelectable);
                    if (selectableParent == null)
                    {
                        return;
                    }

                    removeFromNode = HierarchyTreeViewTraverser.FindDepthFirst(origConnectionCubeRoot, HierarchyTreeViewTraverser.FindTheNode(selectableParent));
                }
                else if (removeFromNode.Nodes.Count > 0)
                {
                    // Double-clicking a selectable node with children does nothing here, so only
                    // its expand state changes.
                    return;
                }

                // The target is widened by FindSingleChildParent before removal.
                removeFromNode = HierarchyTreeViewTraverser.FindSingleChildParent(removeFromNode);
                this.RemoveNodeFromConnectionTree(removeFromNode);
            }
            catch (Exception exception)
            {
                HandleError(exception, Localization.Format(Properties.Resources.FailedToRemoveFromSelection, e.Node));
            }
        }

        /// <summary>
        /// Removes a branch from the chosen view: its limits are dropped and its nodes marked
        /// valid, the tree node is detached, and the former parent is repainted. During a search
        /// the shown copy is pruned too. UpdateButtons runs even if a step throws.
        /// </summary>
        private void RemoveNodeFromConnectionTree(TreeNode removeFromTreeNode)
        {
            try
            {
                connectionTreeView.SuspendLayout();

                MutableHierarchyNode viewNodeToRemove = (MutableHierarchyNode)removeFromTreeNode.Tag;

                RemoveFilterFor(viewNodeToRemove);

                HierarchyNodeTraverser.Traverse(viewNodeToRemove, validationState.MakeValid);

                // The parent must be read before removal, because Remove clears the node's Parent.
                TreeNode parent = removeFromTreeNode.Parent;
                RemoveNodeFromTree(removeFromTreeNode);
                validationState.Highlight(parent, highlightState.UpdateNodeHighlight);

                if (connectionSearchTextBox.IsUserTyping)
                {
                    var sameInSearchTree = HierarchyTreeViewTraverser.FindDepthFirst(connectionTreeView.Nodes[cubeRootIndex],
                        HierarchyTreeViewTraverser.FindTheNode(viewNodeToRemove));
                    RemoveNodeFromTree(sameInSearchTree);
                }

                connectionTreeView.ResumeLayout(true);
            }
            finally
            {
                UpdateButtons();
            }
        }

        /// <summary>
        /// Detaches the tree node and also removes its hierarchy node from the model parent's
        /// Children. Removing the root clears origConnectionCubeRoot and the view name, which
        /// disables OK.
        /// </summary>
        private void RemoveNodeFromTree(TreeNode removeFromTreeNode)
        {
            MutableHierarchyNode viewNodeToRemove = (MutableHierarchyNode)removeFromTreeNode.Tag;

            removeFromTreeNode.Remove();
            if (viewNodeToRemove.Parent == null)
            {
                origConnectionCubeRoot = null;
                model.ModellingBuilder.VirtualJoinViewBuilders.Single().Name = null;
            }
            else
            {
                int index = viewNodeToRemove.Parent.Content.Children.IndexOf(viewNodeToRemove);
                viewNodeToRemove.Parent.Content.Children.RemoveAt(index);
            }
        }

        /// <summary>
        /// Every node of the removed branch leaves the limit model, so no limit stays on a column
        /// that is no longer in the view.
        /// </summary>
        private void RemoveFilterFor(MutableHierarchyNode viewNodeToRemove)
        {
            HierarchyNodeTraverser.Traverse(viewNodeToRemove, (MutableHierarchyNode node) => limiter.RemoveFromLimit(node));
        }

        private void RemoveButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (connectionTreeView.SelectedNode == null)
                {
                    return;
                }

                // Maps the selected node, which may be from a search copy, back to the real tree
                // before widening it with FindSingleChildParent.
                TreeNode nodeToRemove = HierarchyTreeViewTraverser.FindSingleChildParent(
                    HierarchyTreeViewTraverser.FindDepthFirst(origConnectionCubeRoot, HierarchyTreeViewTraverser.FindTheNode((MutableHierarchyNode)connectionTreeView.SelectedNode.Tag)));
                RemoveNodeFromConnectionTree(nodeToRemove);
                UpdateButtons();
                connectionTreeView.Focus();
            }
            catch (Exception exception)
            {
                HandleError(exception, Localization.Format(Properties.Resources.FailedToRemoveFromSelection, connectionTreeView.SelectedNode));
            }
        }

        /// <summary>
        /// A non-selectable node is added through its nearest selectable ancestor, but not if that
        /// is a top-level root or does not exist. A selectable node with children is skipped, so
        /// only leaves are added by double-click.
        /// </summary>
        private void SourceTreeViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                TreeNode selectedNode = e.Node;
                TreeNode addFromNode = selectedNode;
                this.connectionTreeView.SuspendLayout();
                if (!((HierarchyNode)selectedNode.Tag).IsSelectable)
                {
                    addFromNode = HierarchyTreeViewTraverser.FindFirstParent(selectedNode, tn => ((HierarchyNode)tn.Tag).IsSelectable);
                    if (addFromNode?.Parent == null)
                    {
                        return;
                    }
                }
                else if (addFromNode.Nodes.Count > 0)
                {
                    return;
                }

                // The source expansion map is passed along so the copy opens the same way it was
                // open on the left.
                MoveBranchToConnectionTree((HierarchyNode)addFromNode.Tag,
                    HierarchyTreeViewTraverser.GetExpansionMap<HierarchyNode>(addFromNode));
                connectionTreeView.ResumeLayout(true);

                if (connectionSearchTextBox.IsUserTyping)
                {
                    SearchConnectionTree();
                }

                UpdateButtons();
            }
            catch (Exception exception)
            {
                HandleError(exception, Localization.Format(Properties.Resources.FailedToAddColumn, e.Node.Text));
            }
        }

        /// <summary>
        /// Logs the message, then shows the adapter's own error dialog for adapter method errors
        /// and the general error dialog for anything else.
        /// </summary>
        private void HandleError(Exception exception, string message)
        {
            if (Logger.IsErrorEnabled)
            {
                Logger.Error(message, exception);
            }

            if (exception is DataAdapterMethodException adapterException)
            {
                using (var dialog = new DataAdapterErrorDialog(adapterException.Error, false))
                {
                    dialog.ShowDialog(this);
                }
            }
            else
            {
                ErrorDialog.ShowDialog(this, Properties.Resources.UnhandledException, message, exception);
            }
        }

        /// <summary>
        /// Copies the selected source node and its ancestor chain into mutable nodes, then picks
        /// one of three cases: no chosen tree yet (the chain becomes the tree), the node already
        /// chosen (it is replaced), or otherwise the copy is merged under the deepest existing
        /// ancestor.
        /// </summary>
        private void MoveBranchToConnectionTree(HierarchyNode fromSrcTree,
            Dictionary<string, KeyValuePair<HierarchyNode, bool>> expansionMap)
        {
            MutableHierarchyNode connectionNode = HierarchyNodeTraverser.ConvertBranch(fromSrcTree, n => n.ShallowCopy, out MutableHierarchyNode branchRoot);

            if (origConnectionCubeRoot == null)
            {
                AddNewTree(branchRoot, expansionMap);
                return;
            }

            // Every hierarchy in the added branch is marked for lazy import; the first add,
            // through AddNewTree, skips this.
            AddPartialHierarchies(connectionNode);
            TreeNode found = HierarchyTreeViewTraverser.FindDepthFirst(origConnectionCubeRoot, HierarchyTreeViewTraverser.FindTheNode(connectionNode));
            if (found != null)
            {
                AddToFoundNode(expansionMap, found, connectionNode);
                return;
            }

            AddToIntersectingNode(expansionMap, connectionNode);
        }

        private void AddPartialHierarchies(MutableHierarchyNode connectionNode)
        {
            HierarchyNodeTraverser.Traverse(connectionNode, n =>
            {
                if (n.IsHierarchy)
                {
                    PartialHierarchies.Add(n.Value);
                }
            });
        }

        /// <summary>
        /// Makes the copied chain the whole connection cube tree, opened like the source; any
        /// top-level child with more than ManyChildren descendants is then collapsed. The builder
        /// takes its view name from the new root.
        /// </summary>
        private void AddNewTree(MutableHierarchyNode branchRoot, Dictionary<string, KeyValuePair<HierarchyNode, bool>> expansionMap)
        {
            var newRootNode = HierarchyTreeViewTraverser.ToTreeNode(branchRoot, CreateConnectionTreeNode);
            var intersectingExpansionMap = HierarchyTreeViewTraverser.MergeExpansionMaps(expansionMap,
                                           new Dictionary<string, KeyValuePair<MutableHierarchyNode, bool>>());
            HierarchyTreeViewTraverser.Expand(newRootNode, intersectingExpansionMap);
            foreach (TreeNode childNode in newRootNode.Nodes)
            {
                if (childNode.GetNodeCount(true) > ManyChildren)
                {
                    childNode.Collapse();
                }
            }

            InvalidateHighlight(newRootNode);
            connectionTreeView.Nodes.Add(newRootNode);
            this.origConnectionCubeRoot = newRootNode;
            model.ModellingBuilder.VirtualJoinViewBuilders.Single().Name = ((MutableHierarchyNode)origConnectionCubeRoot.Tag).Text;
        }

        /// <summary>
        /// Replaces an existing node by the new copy. For a non-root node, the old child is found
        /// by ordinal Value match and removed, the copy is added and sorted, and the tree node is
        /// inserted at the sorted index so the tree order matches the model. A root node replaces
        /// the whole tree.
        /// </summary>
        private void AddToFoundNode(Dictionary<string, KeyValuePair<HierarchyNode, bool>> expansionMap, TreeNode foundNode, MutableHierarchyNode connectionNode)
        {
            if (foundNode.Parent != null)
            {
                TreeNode parentNode = foundNode.Parent;
                foundNode.Remove();
                var parent = (MutableHierarchyNode)parentNode.Tag;
                int location;
                for (location = 0; location < parent.Children.Count; location++)
                {
                    if (parent.Children[location].Value.Equals(connectionNode.Value, StringComparison.Ordinal))
                    {
                        break;
                    }
                }

                parent.Children.RemoveAt(location);

                var newElements = new List<MutableHierarchyNode> { connectionNode };
                Dictionary<string, int> childIndex = AddChildren(newElements, parent);
                int index = childIndex[connectionNode.Value];
                TreeNode newTreeNode = HierarchyTreeViewTraverser.ToTreeNode(connectionNode, CreateConnectionTreeNode);
                // The merged map keeps expansion from both the source selection and the node being
                // replaced.
                var intersectingExpansionMap = HierarchyTreeViewTraverser.MergeExpansionMaps(expansionMap, HierarchyTreeViewTraverser.GetExpansionMap<MutableHierarchyNode>(foundNode));
                HierarchyTreeViewTraverser.Expand(newTreeNode, intersectingExpansionMap);
                InvalidateHighlight(newTreeNode);
                InsertNodeIntoExistingParent(parentNode, newTreeNode, index);
                newTreeNode.EnsureVisible();
            }
            else
            {
                TreeNode branchRoot = HierarchyTreeViewTraverser.ToTreeNode(connectionNode, CreateConnectionTreeNode);
                foundNode.Remove();
                InvalidateHighlight(branchRoot);
                connectionTreeView.Nodes.Add(branchRoot);
                this.origConnectionCubeRoot = branchRoot;

                // The expansion map is read from the detached old root, whose child nodes are
                // still intact.
                var intersectingExpansionMap = HierarchyTreeViewTraverser.MergeExpansionMaps(expansionMap, HierarchyTreeViewTraverser.GetExpansionMap<MutableHierarchyNode>(foundNode));
                HierarchyTreeViewTraverser.Expand(branchRoot, intersectingExpansionMap);
            }
        }

        /// <summary>
        /// Merges a branch under the deepest chosen node on its path: nodeToAdd is the copy at that
        /// depth, and its children are the new ones. Each is inserted at its sorted index; a child
        /// with fewer than ManyChildren descendants is opened and scrolled into view, and a larger
        /// one is collapsed.
        /// </summary>
        private void AddToIntersectingNode(Dictionary<string, KeyValuePair<HierarchyNode, bool>> expansionMap, MutableHierarchyNode connectionNode)
        {
            TreeNode intersectingNodeTreeNode = HierarchyTreeViewTraverser.FindIntersectingNode(origConnectionCubeRoot, connectionNode, out MutableHierarchyNode nodeToAdd);
            var intersectingNode = (MutableHierarchyNode)intersectingNodeTreeNode.Tag;
            Dictionary<string, int> newElementsChildIndex = AddChildren(nodeToAdd.Children, intersectingNode);
            Dictionary<string, bool> intersectingExpansionMap = HierarchyTreeViewTraverser.MergeExpansionMaps(expansionMap,
                        HierarchyTreeViewTraverser.GetExpansionMap<MutableHierarchyNode>(intersectingNodeTreeNode));

            foreach (MutableHierarchyNode child in nodeToAdd.Children)
            {
                int index = newElementsChildIndex[child.Value];
                var newTreeNode = HierarchyTreeViewTraverser.ToTreeNode(child, CreateConnectionTreeNode);
                InvalidateHighlight(newTreeNode);
                InsertNodeIntoExistingParent(intersectingNodeTreeNode, newTreeNode, index);
                // With ManyChildren at 600, a child with exactly 600 descendants is collapsed
                // here, while AddNewTree collapses only above 600.
                if (newTreeNode.GetNodeCount(true) < ManyChildren)
                {
                    newTreeNode.EnsureVisible();
                    HierarchyTreeViewTraverser.Expand(newTreeNode, intersectingExpansionMap);
                }
                else
                {
                    newTreeNode.Collapse();
                }
            }
        }

        /// <summary>
        /// Node factory for the connection cube tree: filterable nodes show the filtered text and
        /// highlight when limited, and always-expanded nodes open at once.
        /// </summary>
        private TreeNode CreateConnectionTreeNode(MutableHierarchyNode hierarchyNode)
        {
            TreeNode newTreeNode = HierarchyTreeViewTraverser.CreateTreeNode(hierarchyNode);
            if (hierarchyNode.IsFilterable)
            {
                UpdateLimitedState(newTreeNode);
            }

            if (hierarchyNode.IsAlwaysExpanded)
            {
                newTreeNode.Expand();
            }

            return newTreeNode;
        }

        /// <summary>
        /// Parameter nodes get decorated text only once a builder exists, since UpdateNodeText
        /// reads prompts and values from it.
        /// </summary>
        private TreeNode CreateConnectionParameterTreeNode(MutableHierarchyNode hierarchyNode)
        {
            var newTreeNode = HierarchyTreeViewTraverser.CreateTreeNode(hierarchyNode);
            if (model.ModellingBuilder.VirtualJoinViewBuilders.Count > 0)
            {
                UpdateNodeText(newTreeNode);
            }

            return newTreeNode;
        }

        /// <summary>
        /// Picks the first matching label: prompt defined, value defined, schema default, else
        /// plain text. A parameter with both a prompt and a stored value therefore shows the prompt
        /// label.
        /// </summary>
        private void UpdateNodeText(TreeNode node)
        {
            var hierarchyNode = (MutableHierarchyNode)node.Tag;
            VirtualJoinViewBuilder vjvBuilder = model.ModellingBuilder.VirtualJoinViewBuilders.SingleOrDefault();
            if (vjvBuilder != null && vjvBuilder.PromptDefinitions.Any(p => p.Name == hierarchyNode.Value))
            {
                node.Text = Localization.Format(Properties.Resources.CubeVirtualJoinViewsDialog_Prompt, hierarchyNode.Text);
            }
            else if (NamedParameterValues.Any(nv => nv.Name == hierarchyNode.Value))
            {
                node.Text = Localization.Format(Properties.Resources.CubeVirtualJoinViewsDialog_Defined, hierarchyNode.Text);
            }
            else if (model.ModellingBuilder.AdapterDataSchema.DataSchema.Tables.Single()
                .NamedParameters.FirstOrDefault(p => p.Name == hierarchyNode.Value) is { HasDefault: true })
            {
                node.Text = Localization.Format(Properties.Resources.CubeVirtualJoinViewsDialog_Default, hierarchyNode.Text);
            }
            else
            {
                node.Text = hierarchyNode.Text;
            }
        }

        /// <summary>
        /// Sets the filtered label and highlight for limited filterable nodes; for others it
        /// restores the plain label and also removes the node from the limit model.
        /// </summary>
        private void UpdateLimitedState(TreeNode node)
        {
            var hierarchyNode = (MutableHierarchyNode)node.Tag;
            if (!hierarchyNode.IsFilterable)
            {
                return;
            }

            if (LimitModelTransformer.IsNodeLimited(limiter.LimitModel, hierarchyNode.Value))
            {
                node.Text = Localization.Format(Properties.Resources.CubeVirtualJoinViewsDialog_Filtered, hierarchyNode.Text);
                highlightState.HighlightNode(node);
            }
            else
            {
                node.Text = hierarchyNode.Text;
                limiter.RemoveFromLimit(hierarchyNode);
            }
        }

        /// <summary>
        /// Only adds the filtered marking and never removes limits; used after a search, when the
        /// copied nodes need markers again.
        /// </summary>
        private void AddLimitedState(TreeNode node)
        {
            var hierarchyNode = (MutableHierarchyNode)node.Tag;
            if (hierarchyNode.IsFilterable && LimitModelTransformer.IsNodeLimited(limiter.LimitModel, hierarchyNode.Value))
            {
                node.Text = Localization.Format(Properties.Resources.CubeVirtualJoinViewsDialog_Filtered, hierarchyNode.Text);
                highlightState.HighlightNode(node);
            }
        }

        /// <summary>
        /// The range check covers a connection tree that has no node at the cube index.
        /// </summary>
        private void SetValidationHighlightForVisibleCubePart()
        {
            if (cubeRootIndex < 0 || cubeRootIndex >= connectionTreeView.Nodes.Count)
            {
                return;
            }

            validationState.Highlight(connectionTreeView.Nodes[cubeRootIndex], highlightState.UpdateNodeHighlight);
        }

        /// <summary>
        /// OK needs a chosen cube tree and no validation messages; the info icon and its tooltip
        /// appear only while messages exist.
        /// </summary>
        private void UpdateButtons()
        {
            var sourceSelectedNode = sourceTreeView.SelectedNode;
            var connectionSelectedNode = connectionTreeView.SelectedNode;

            this.addButton.Enabled = sourceSelectedNode != null && ((HierarchyNode)sourceSelectedNode.Tag).IsSelectable;
            this.removeButton.Enabled = origConnectionCubeRoot != null && connectionSelectedNode != null && ((MutableHierarchyNode)connectionSelectedNode.Tag).IsSelectable;
            definePromptingButton.Enabled = CanAddOrEditPrompt;
            estimateButton.Enabled = origConnectionCubeRoot != null;
            bool hasValidationMessages = validationState.IsInvalid;
            infoPictureBox.Visible = hasValidationMessages;
            infoToolTip.SetToolTip(infoPictureBox, hasValidationMessages ? validationState.ValidationMessages : string.Empty);
            okButton.Enabled = this.origConnectionCubeRoot != null && !hasValidationMessages;
        }

        /// <summary>
        /// Parameters are checked for missing required values, and cube nodes through the adapter's
        /// settings prompt models.
        /// </summary>
        private void ValidateConnectionTree()
        {
            if (origConnectionParametersRoot != null)
            {
                HierarchyTreeViewTraverser.Traverse(origConnectionParametersRoot, ValidateNamedParameter);
            }

            if (origConnectionCubeRoot != null)
            {
                HierarchyTreeViewTraverser.Traverse(origConnectionCubeRoot, ValidateSettingsModel);
            }
        }

        private void ValidateSettingsModel(TreeNode treeNode)
        {
            var hierarchyNode = (MutableHierarchyNode)treeNode.Tag;
            // Only direct children of the parameter root count as named parameters; with
            // parametersRootIndex -1 no node qualifies.
            bool isNamedParameter = treeNode.Level == 1 && treeNode.Parent.Index == parametersRootIndex;
            ValidateSettingsModel(hierarchyNode, isNamedParameter);
        }

        /// <summary>
        /// When the adapter gives no settings model or no validation result, the node's validation
        /// state is left as it was.
        /// </summary>
        private void ValidateSettingsModel(MutableHierarchyNode hierarchyNode, bool isNamedParameter)
        {
            DataAdapterSettingsPromptModel settingsModel = CreateSettingsPromptModel(hierarchyNode, isNamedParameter);
            DataAdapterSettingsValidationResult validationResult = settingsModel?.Validate();
            if (validationResult == null)
            {
                return;
            }

            if (validationResult.IsValid)
            {
                validationState.MakeValid(hierarchyNode);
            }
            else
            {
                validationState.MakeInvalid(hierarchyNode, validationResult.Message);
            }
        }

        /// <summary>
        /// Prompts count as defining a required parameter here, so a required parameter with a
        /// prompt but no value is valid.
        /// </summary>
        private void ValidateNamedParameter(TreeNode treeNode)
        {
            var node = (MutableHierarchyNode)treeNode.Tag;
            string name = node.Value;
            if (UndefinedRequiredParameterNames(true).Contains(name))
            {
                validationState.MakeInvalid(node, Properties.Resources.CubeVirtualJoinViewsDialogUndefinedRequiredParameter);
            }
            else
            {
                validationState.MakeValid(node);
            }
        }

        private bool ValidateNamedParameters(bool includePrompts)
        {
            return !UndefinedRequiredParameterNames(includePrompts).Any();
        }

        /// <summary>
        /// Required names minus those with stored values, minus prompt names when includePrompts is
        /// set. For required {P, Q}, values {P} and prompts {Q}, the result is empty with prompts
        /// and {Q} without.
        /// </summary>
        private IEnumerable<string> UndefinedRequiredParameterNames(bool includePrompts)
        {
            IEnumerable<string> requiredParameters = model.ModellingBuilder.AdapterDataSchema.DataSchema.Tables.Single().NamedParameters
                .Where(p => p.IsRequired)
                .Select(p => p.Name);
            IEnumerable<string> definedParameters = NamedParameterValues.Select(v => v.Name);
            IEnumerable<string> prompts = includePrompts && model.ModellingBuilder.VirtualJoinViewBuilders.Count > 0
                ? model.ModellingBuilder.VirtualJoinViewBuilders.Single().PromptDefinitions.Select(pd => pd.Name)
                : Array.Empty<string>();
            return requiredParameters.Except(definedParameters).Except(prompts);
        }

        /// <summary>
        /// Rebuilds the settings panel for the selected connection node. It stays busy until prompt
        /// definitions are loaded, and old controls are disposed before new ones are added. A
        /// header appears when there are controls or the node is a leaf; a message appears when
        /// there are no controls, for example a non-leaf node with no settings shows only the
        /// message.
        /// </summary>
        private void UpdateSettingsPanel()
        {
            if (allPossiblePromptDefinitions == null)
            {
                settingsBusyIndicator.Busy = true;
                return;
            }

            settingsBusyIndicator.Busy = false;

            settingsTableLayoutPanel.SuspendLayout();
            settingsTableLayoutPanel.Controls.ClearAndDispose();
            settingsTableLayoutPanel.RowStyles.Clear();
            var settingsControls = new List<Control>();
            TreeNode selectedNode = connectionTreeView.SelectedNode;
            if (selectedNode != null)
            {
                settingsControls.Add(CreateValuesSettingsControl(selectedNode));
                settingsControls.Add(essbaseSpecifics.CreateSettingsControl(selectedNode));
                settingsControls.Add(CreateLimitSettingsControl(selectedNode));
                settingsControls.Add(CreatePromptSettingsControl(selectedNode));
                // Each factory returns null when it has nothing for this node, so nulls are
                // dropped here.
                settingsControls = settingsControls.Where(c => c != null).ToList();
            }

            bool addHeader = selectedNode != null && (settingsControls.Any() || selectedNode.Nodes.Count == 0);
            bool addNoControlsMessage = !settingsControls.Any();
            if (addHeader)
            {
                settingsControls.Insert(0, new Label { Text = ((MutableHierarchyNode)selectedNode.Tag).Text, AutoSize = true, Margin = new Padding(3), Font = boldFont });
            }

            if (addNoControlsMessage)
            {
                settingsControls.Add(new Label
                {
                    AutoSize = true,
                    TextAlign = ContentAlignment.TopCenter,
                    Margin = new Padding(3, 200, 3, 3),
                    Text = selectedNode == null ? Properties.Resources.CubeVirtualJoinViewsDialog_NoSelection : Properties.Resources.CubeVirtualJoinViewsDialog_NoSettings
                });
            }

            foreach (Control dataSettingsControl in settingsControls)
            {
                dataSettingsControl.Width = settingsTableLayoutPanel.Width;
                dataSettingsControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                settingsTableLayoutPanel.Controls.Add(dataSettingsControl);
            }

            settingsTableLayoutPanel.ResumeLayout();
        }

        /// <summary>
        /// Builds the adapter's value editor for a node through the view registry. When the
        /// selected values change, the stored value for this name is replaced (or cleared when
        /// null) and the node is revalidated and relabelled. When attributes change, they are
        /// stored and validated.
        /// </summary>
        private Control CreateValuesSettingsControl(TreeNode treeNode)
        {
            var hierarchyNode = (MutableHierarchyNode)treeNode.Tag;
            bool isNamedParameter = treeNode.Level == 1 && treeNode.Parent.Index == parametersRootIndex;
            DataAdapterSettingsPromptModel settingsModel = CreateSettingsPromptModel(hierarchyNode, isNamedParameter);
            if (settingsModel == null)
            {
                return null;
            }

            Control settingsControl = model.ExecutionContext.GetService<ViewRegistry>().CreateView<Control>(settingsModel);
            // A settings model with no registered view is treated as a connector error and stops
            // here.
            Robustness.Validate(settingsControl != null, $"Connector should register a {nameof(Control)} for {settingsModel.GetType().Name}.");

            settingsModel.SelectedValuesChanged += (sender, args) =>
            {
                NamedValues value = settingsModel.SelectedValues;
                NamedParameterValues.RemoveAll(namedValue => namedValue.Name == hierarchyNode.Value);
                if (value != null)
                {
                    NamedParameterValues.Add(value);
                }

                ValidateNamedParameter(treeNode);
                UpdateNodeText(treeNode);
                validationState.Highlight(treeNode, ResetNamedParameterHighlight);
                UpdateButtons();
            };

            settingsModel.AttributesChanged += (sender, args) =>
            {
                SetAttributesAndValidate(hierarchyNode, isNamedParameter, settingsModel.Attributes);
                // Parameter nodes return to the default colour, while cube nodes get the current
                // limit highlighting.
                validationState.Highlight(treeNode, tn => { if (isNamedParameter) ResetNamedParameterHighlight(tn); else highlightState.UpdateNodeHighlight(tn); });
                UpdateButtons();
            };
            return settingsControl;
        }

        /// <summary>
        /// The adapter gets a one-node root copy, the stored value for this name (or null) and any
        /// user attributes; it may return null when the node has no settings.
        /// </summary>
        private DataAdapterSettingsPromptModel CreateSettingsPromptModel(MutableHierarchyNode hierarchyNode, bool isNamedParameter)
        {
            return model.DataSource.DataSourceLink.CreateSettingsPromptModel(
                model.ExecutionContext,
                model.TransientCredentials,
                sourceAdapterSchema,
                HierarchyNode.CreateRoot(hierarchyNode.CreateShallowCopy()),
                NamedParameterValues.Find(n => n.Name == hierarchyNode.Value),
                GetAttributes(hierarchyNode, isNamedParameter));
        }

        /// <summary>
        /// Named parameters and columns keep attributes in separate dictionaries keyed by Value, so
        /// one name can have different attributes in each. Without a stored entry, empty attributes
        /// are returned.
        /// </summary>
        private ReadOnlyAttributes GetAttributes(MutableHierarchyNode node, bool isNamedParameter)
        {
            if (model.ModellingBuilder.VirtualJoinViewBuilders.Count > 0)
            {
                VirtualJoinViewBuilder builder = model.ModellingBuilder.VirtualJoinViewBuilders.Single();
                if (((isNamedParameter && builder.UserDefinedNamedParameterAttributes.TryGetValue(node.Value, out ReadOnlyAttributes attributes) ||
                     (!isNamedParameter && builder.UserDefinedColumnAttributes.TryGetValue(node.Value, out attributes)))))
                {
                    return attributes;
                }
            }

            return new ReadOnlyAttributes();
        }

        /// <summary>
        /// For a column node, the attributes are copied to every node in its branch, and each node
        /// is validated on its own.
        /// </summary>
        private void SetAttributesAndValidate(MutableHierarchyNode node, bool isNamedParameter, ReadOnlyAttributes attributes)
        {
            VirtualJoinViewBuilder vjvBuilder = model.ModellingBuilder.VirtualJoinViewBuilders.Single();
            if (isNamedParameter)
            {
                vjvBuilder.UserDefinedNamedParameterAttributes[node.Value] = attributes;
                ValidateSettingsModel(node, true);
            }
            else
            {
                HierarchyNodeTraverser.Traverse(node, n =>
                {
                    vjvBuilder.UserDefinedColumnAttributes[n.Value] = attributes;
                    ValidateSettingsModel(n, false);
                });
            }
        }

        /// <summary>
        /// Only filterable nodes get a limit editor. After a limit changes, the limited-only
        /// highlight is rebuilt from a new snapshot of the limit model and the node is relabelled.
        /// Limiting is cancelled when a required parameter has no stored value; prompts do not
        /// count for this.
        /// </summary>
        private Control CreateLimitSettingsControl(TreeNode treeNode)
        {
            var hierarchyNode = (MutableHierarchyNode)treeNode.Tag;
            if (!hierarchyNode.IsFilterable)
            {
                return null;
            }

            var limitDataSettingsControl = new LimitDataSettingsControl(limiter, hierarchyNode);
            limitDataSettingsControl.LimitationChanged += (sender, args) =>
            {
                if (highlightState is HighlightAllLimited)
                {
                    highlightState = new HighlightAllLimited(Control.DefaultForeColor, limiter.LimitModel.AsImmutable());
                }

                UpdateButtons();
                UpdateLimitedState(treeNode);
                InvalidateHighlight(treeNode);
            };
            limitDataSettingsControl.Limiting += (sender, args) =>
            {
                if (!ValidateNamedParameters(false))
                {
                    MessageBoxUtilities.ShowLocalizedInformation(this, Properties.Resources.CubeLimitDataMissingParameterValues);
                    args.Cancel = true;
                }
            };
            return limitDataSettingsControl;
        }

        private Control CreatePromptSettingsControl(TreeNode treeNode)
        {
            // Prompt settings appear only for nodes whose Value equals the name of a possible
            // prompt definition.
            PromptDefinition promptDefinition = allPossiblePromptDefinitions.FirstOrDefault(pd => pd.Name == ((MutableHierarchyNode)treeNode.Tag).Value);
            if (promptDefinition == null)
            {
                return null;
            }

            var promptSettingsControl = new PromptSettingsControl(model.ModellingBuilder.VirtualJoinViewBuilders.First(), promptDefinition);
            promptSettingsControl.PromptAddedOrRemoved += (sender, args) =>
            {
                ValidateNamedParameter(treeNode);
                UpdateNodeText(treeNode);
                validationState.Highlight(treeNode, ResetNamedParameterHighlight);
                UpdateButtons();
            };
            return promptSettingsControl;
        }

        /// <summary>
        /// Appends the children, re-sorts all siblings with the loader's comparer and returns each
        /// child's new position by Value. Sibling Values must be distinct, since Dictionary.Add
        /// throws on a repeated key.
        /// </summary>
        private Dictionary<string, int> AddChildren(IEnumerable<MutableHierarchyNode> childrenToBeAdded, MutableHierarchyNode nodeToAddTo)
        {
            foreach (MutableHierarchyNode child in childrenToBeAdded)
            {
                nodeToAddTo.Children.Add(child);
            }

            CubeViewHierarchyLoader nodeNodeLoader = model.DataSource.DataSourceLink.DataAdapter.CreateCubeHierarchyNodeLoader();
            nodeToAddTo.SortChildren((tx, ty) => nodeNodeLoader.Compare(tx.Content, ty.Content));
            var result = new Dictionary<string, int>();
            for (int location = 0; location < nodeToAddTo.Children.Count; location++)
            {
                result.Add(nodeToAddTo.Children[location].Value, location);
            }

            return result;
        }

        /// <summary>
        /// Adds the selected source node as it is; the button is enabled only for selectable nodes.
        /// The whole connection tree is then revalidated and repainted, and a running search is
        /// repeated so it includes the new nodes.
        /// </summary>
        private void AddButtonClick(object sender, EventArgs e)
        {
            // Declared outside the try so the error message can name the node.
            TreeNode addToNode = null;
            try
            {
                addToNode = sourceTreeView.SelectedNode;
                var nodeToAdd = (HierarchyNode)addToNode.Tag;
                this.connectionTreeView.SuspendLayout();
                MoveBranchToConnectionTree(nodeToAdd, HierarchyTreeViewTraverser.GetExpansionMap<HierarchyNode>(addToNode));
                ValidateConnectionTree();
                validationState.Highlight(connectionTreeView.Nodes[cubeRootIndex], highlightState.UpdateNodeHighlight);
                connectionTreeView.ResumeLayout(true);
                if (connectionSearchTextBox.IsUserTyping)
                {
                    SearchConnectionTree();
                }

                UpdateButtons();
            }
            catch (Exception exception)
            {
                HandleError(exception, Localization.Format(Properties.Resources.FailedToAddColumn, addToNode?.ToString() ?? "null"));
            }

            sourceTreeView.Focus();
        }

        private void SourceTreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            UpdateButtons();
        }

        private void ConnectionTreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            UpdateButtons();
            UpdateSettingsPanel();
        }

        private void GroupingChanged(object sender, EventArgs e)
        {
            FilterAndSearchSourceTree();
        }

        /// <summary>
        /// Wired to both BeforeExpand and BeforeCollapse. An open node with the no-icon key cannot
        /// be toggled, and level nodes swap between the closed and open level icons on each toggle.
        /// </summary>
        private void OnExpandCollapse(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                // Avoid collapsing leaf node
                if (e.Node.ImageKey.EqualsOrdinal(CubeViewHierarchyLoader.Icon.NoIcon.ToString()) && e.Node.IsExpanded)
                {
                    e.Cancel = true;
                    return;
                }

                if (e.Node.ImageKey.EqualsOrdinal(CubeViewHierarchyLoader.Icon.Level.ToString()))
                {
                    e.Node.ImageKey = CubeViewHierarchyLoader.Icon.LevelOpen.ToString();
                    e.Node.SelectedImageKey = CubeViewHierarchyLoader.Icon.LevelOpen.ToString();
                }
                else if (e.Node.ImageKey.EqualsOrdinal(CubeViewHierarchyLoader.Icon.LevelOpen.ToString()))
                {
                    e.Node.ImageKey = CubeViewHierarchyLoader.Icon.Level.ToString();
                    e.Node.SelectedImageKey = CubeViewHierarchyLoader.Icon.Level.ToString();
                }
            }
            catch (Exception exception)
            {
                HandleError(exception, Localization.Format(Properties.Resources.FailedToExpandOrCollapse, e.Node));
            }
        }

        /// <summary>
        /// Uses the search text only while the user is typing; otherwise an empty search just
        /// applies the group filter. Roots are listed parameters first so results keep the index
        /// order.
        /// </summary>
        private void FilterAndSearchSourceTree()
        {
            try
            {
                string group = groupSelector.SelectedItem?.ToString();
                string searchText = sourceSearchTextBox.Text;
                if (!sourceSearchTextBox.IsUserTyping)
                {
                    searchText = string.Empty;
                }

                var roots = new List<HierarchyNode>();
                var startTrees = new List<TreeNode>();
                if (sourceTreeParametersRoot != null)
                {
                    roots.Add(GetNodeToSearchIn(sourceTreeParametersRoot, group, out TreeNode startTree));
                    startTrees.Add(startTree);
                }

                roots.Add(GetNodeToSearchIn(sourceTreeCubeRoot, group, out TreeNode tree));
                startTrees.Add(tree);
                sourceTreeSearcher.Search(new HierarchyTreeViewSearcher.SearchState(searchText, group, roots, startTrees));
            }
            catch (Exception exception)
            {
                string message = groupSelector.SelectedItem == null
                    ? Localization.Format(Properties.Resources.FailedToSearch, sourceSearchTextBox.Text)
                    : Localization.Format(Properties.Resources.FailedToFilterAndSearch, groupSelector.SelectedItem, sourceSearchTextBox.Text);
                HandleError(exception, message);
            }
        }

        private HierarchyNode GetNodeToSearchIn(TreeNode treeToSearch, string group, out TreeNode startTree)
        {
            return CloneWithGrouping(treeToSearch, group, out startTree);
        }

        /// <summary>
        /// Searches copies of the connection trees, never the trees themselves, and uses no group
        /// filter; nothing is searched when neither root exists.
        /// </summary>
        private void SearchConnectionTree()
        {
            try
            {
                string searchText = connectionSearchTextBox.Text;
                if (!connectionSearchTextBox.IsUserTyping)
                {
                    searchText = string.Empty;
                }

                var roots = new List<HierarchyNode>();
                var startTrees = new List<TreeNode>();
                if (origConnectionParametersRoot != null)
                {
                    roots.Add(CloneForConnectionTreeSearch(origConnectionParametersRoot, CreateConnectionParameterTreeNode, out TreeNode startTree));
                    startTrees.Add(startTree);
                }

                if (origConnectionCubeRoot != null)
                {
                    roots.Add(CloneForConnectionTreeSearch(origConnectionCubeRoot, CreateConnectionTreeNode, out TreeNode startTree));
                    startTrees.Add(startTree);
                }

                if (roots.Count > 0)
                {
                    connectionTreeSearcher.Search(new HierarchyTreeViewSearcher.SearchState(searchText, null, roots, startTrees));
                }
            }
            catch (Exception exception)
            {
                string message = Localization.Format(Properties.Resources.FailedToSearch, null, connectionSearchTextBox.Text);
                HandleError(exception, message);
            }
        }

        /// <summary>
        /// May run on the searcher's thread, so it re-enters itself on the UI thread through Invoke
        /// and does nothing once the form is disposed.
        /// </summary>
        private void UpdateSourceSearchResult(HierarchyTreeViewSearcher.SearchState theStateOfSearch, List<TreeNode> resultNodes)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                var invoker = new MethodInvoker(() => UpdateSourceSearchResult(theStateOfSearch, resultNodes));
                this.Invoke(invoker);
                return;
            }

            groupSelector.SuspendLayout();
            // Setting SelectedItem raises SelectedIndexChanged and another search, so it is only
            // done when the result's group differs from the current one.
            if (theStateOfSearch.Grouping != null && !theStateOfSearch.Grouping.Equals(groupSelector.SelectedItem))
            {
                groupSelector.SelectedItem = theStateOfSearch.Grouping;
            }

            groupSelector.ResumeLayout();

            this.sourceTreeView.UseWaitCursor = true;
            sourceTreeView.SuspendLayout();
            sourceTreeView.Nodes.Clear();
            foreach (TreeNode treeNode in resultNodes)
            {
                sourceTreeView.Nodes.Add(treeNode);
            }

            // Selects the first result root, which expects at least one result.
            sourceTreeView.SelectedNode = sourceTreeView.Nodes[0];
            sourceTreeView.ResumeLayout(true);
            this.sourceTreeView.UseWaitCursor = false;
        }

        /// <summary>
        /// Shows the searcher's result trees, then repeats the highlight, limit markers, validation
        /// colours and parameter labels on them. The orig roots are then moved to the searcher's
        /// current tree nodes, so later add and remove work on the tree being shown.
        /// </summary>
        private void UpdateConnectionSearchResult(HierarchyTreeViewSearcher.SearchState theStateOfSearch, List<TreeNode> resultNodes)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                var invoker = new MethodInvoker(() => UpdateConnectionSearchResult(theStateOfSearch, resultNodes));
                this.Invoke(invoker);
                return;
            }

            connectionTreeView.UseWaitCursor = true;
            connectionTreeView.SuspendLayout();
            connectionTreeView.Nodes.Clear();
            foreach (TreeNode node in resultNodes)
            {
                connectionTreeView.Nodes.Add(node);
            }

            connectionTreeView.SelectedNode = connectionTreeView.Nodes[0];
            if (origConnectionCubeRoot != null)
            {
                TreeNode node = connectionTreeView.Nodes[cubeRootIndex];
                InvalidateHighlight(node);
                HierarchyTreeViewTraverser.Traverse(node, AddLimitedState);
                validationState.Highlight(node, highlightState.UpdateNodeHighlight);
                this.origConnectionCubeRoot = theStateOfSearch.CurrentTreeNodes[cubeRootIndex];
            }

            if (origConnectionParametersRoot != null)
            {
                TreeNode parameterNode = connectionTreeView.Nodes[parametersRootIndex];
                HierarchyTreeViewTraverser.Traverse(parameterNode, UpdateNodeText);
                validationState.Highlight(parameterNode, ResetNamedParameterHighlight);
                this.origConnectionParametersRoot = theStateOfSearch.CurrentTreeNodes[parametersRootIndex];
            }

            connectionTreeView.ResumeLayout(true);
            this.connectionTreeView.UseWaitCursor = false;
        }

        private void ExpandAllClick(object sender, EventArgs e)
        {
            try
            {
                // Expands the selected node and every descendant except nodes flagged
                // always-expanded.
                HierarchyTreeViewTraverser.Traverse(activeTreeView.SelectedNode, CanExpandConnected);
            }
            catch (Exception exception)
            {
                HandleError(exception, Localization.Format(Properties.Resources.FailedToExpandAll, activeTreeView.SelectedNode));
            }
        }

        private static void CanExpandConnected(TreeNode node)
        {
            if (CanBeExpanded(node))
            {
                node.Expand();
            }
        }

        private void CollapseAllClick(object sender, EventArgs e)
        {
            try
            {
                // Collapses the selected node and every descendant except nodes flagged
                // always-expanded.
                HierarchyTreeViewTraverser.Traverse(activeTreeView.SelectedNode, CanCollapseConnected);
            }
            catch (Exception exception)
            {
                HandleError(exception, Localization.Format(Properties.Resources.FailedToCollapseAll, activeTreeView.SelectedNode));
            }
        }

        private static void CanCollapseConnected(TreeNode node)
        {
            if (CanBeExpanded(node))
            {
                node.Collapse();
            }
        }

        private void HierarchyViewTreeRightClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    ShowContextMenu(sender, e);
                }
            }
            catch (Exception exception)
            {
                HandleError(exception, Localization.Format(Properties.Resources.FailedToCreateContextMenu, e.Node.Text));
            }
        }

        /// <summary>
        /// Right-click first selects the node under the cursor, then builds the menu from scratch:
        /// import modes only for the connection cube root, lazy import for filterable hierarchies,
        /// and expand or collapse for nodes with children. The menu opens only if it has items.
        /// </summary>
        private void ShowContextMenu(object sender, TreeNodeMouseClickEventArgs e)
        {
            activeTreeView = (TreeView)sender;
            activeTreeView.SelectedNode = activeTreeView.GetNodeAt(e.X, e.Y);
            TreeNode myNode = activeTreeView.SelectedNode;
            treeContextMenu.Items.Clear();

            if (activeTreeView == connectionTreeView)
            {
                if (myNode.Level == 0 && myNode.Index == cubeRootIndex)
                {
                    AddAllowedImportModesMenuItems();
                }

                if (((MutableHierarchyNode)myNode.Tag).IsFilterable)
                {
                    AddImportLazilyContextMenuItems(myNode);
                }
            }

            AddExpandCollapseContextMenuItems(myNode);
            if (treeContextMenu.Items.Count > 0)
            {
                treeContextMenu.Show(MousePosition.X, MousePosition.Y);
            }
        }

        private void AddAllowedImportModesMenuItems()
        {
            var menuItem = new ToolStripMenuItem(Properties.Resources.CubeVirtualJoinViewsDialog_AllowedImportModes);
            AddAllowedImportModesMenuItem(menuItem, AllowedImportModes.All);
            AddAllowedImportModesMenuItem(menuItem, AllowedImportModes.InDatabase);
            AddAllowedImportModesMenuItem(menuItem, AllowedImportModes.Import);
            this.treeContextMenu.Items.Add(menuItem);
        }

        /// <summary>
        /// The item matching the builder's current mode is checked; modes the model does not allow
        /// are disabled with a tooltip, so they cannot be picked.
        /// </summary>
        private void AddAllowedImportModesMenuItem(ToolStripMenuItem parent, AllowedImportModes modes)
        {
            var menuItem = new ToolStripMenuItem(GetMenuItemText(modes));
            menuItem.Click += (o, e) =>
            {
                AllowedImportModes = modes;
                UpdateButtons();
            };
            if (AllowedImportModes == modes)
            {
                menuItem.Checked = true;
            }

            if (!VirtualJoinView.IsAllowed(modes, model.AllowedImportModes))
            {
                menuItem.Enabled = false;
                menuItem.ToolTipText = Properties.Resources.CubeVirtualJoinViewsDialog_ImportModeNotAllowed;
            }

            parent.DropDownItems.Add(menuItem);
        }

        private void AddImportLazilyContextMenuItems(TreeNode myNode)
        {
            var hierarchyNode = (MutableHierarchyNode)myNode.Tag;
            if (hierarchyNode.IsHierarchy)
            {
                importLazilyToolStripMenuItem.Checked = PartialHierarchies.Contains(hierarchyNode.Value);
                // Lazy import can be switched only when the view allows in-database use, that is
                // All or InDatabase.
                importLazilyToolStripMenuItem.Enabled = AllowedImportModes == AllowedImportModes.All ||
                                                        AllowedImportModes == AllowedImportModes.InDatabase;
                this.treeContextMenu.Items.Add(importLazilyToolStripMenuItem);
            }
        }

        /// <summary>
        /// If the direct child count equals the total count, no child has children of its own, so
        /// plain Expand and Collapse labels are used; for example, three leaf children give 3 and
        /// 3. Otherwise the all variants are shown.
        /// </summary>
        private void AddExpandCollapseContextMenuItems(TreeNode myNode)
        {
            if (myNode.GetNodeCount(false) > 0)
            {
                if (myNode.GetNodeCount(false) == myNode.GetNodeCount(true))
                {
                    menuItemExpand.Text = Properties.Resources.CubeVirtualJoinViewsDialog_Expand;
                    menuItemCollapse.Text = Properties.Resources.CubeVirtualJoinViewsDialog_Collapse;
                }
                else
                {
                    menuItemExpand.Text = Properties.Resources.CubeVirtualJoinViewsDialog_ExpandAll;
                    menuItemCollapse.Text = Properties.Resources.CubeVirtualJoinViewsDialog_CollapseAll;
                }

                menuItemExpand.Enabled = EnableExpandMenu(myNode);
                menuItemCollapse.Enabled = EnableCollapseMenu(myNode);

                if (menuItemExpand.Enabled || menuItemCollapse.Enabled)
                {
                    this.treeContextMenu.Items.Add(menuItemExpand);
                    this.treeContextMenu.Items.Add(menuItemCollapse);
                }
            }
        }

        private void SourceSearchTextChanged(object sender, EventArgs e)
        {
            FilterAndSearchSourceTree();
        }

        /// <summary>
        /// Without a chosen cube tree there is nothing to search.
        /// </summary>
        private void ConnectionSearchTextChanged(object sender, EventArgs e)
        {
            if (origConnectionCubeRoot == null)
            {
                return;
            }

            SearchConnectionTree();
        }

        /// <summary>
        /// Estimating needs real values for required parameters, so prompts do not count here.
        /// </summary>
        private void EstimateClick(object sender, EventArgs e)
        {
            if (!ValidateNamedParameters(false))
            {
                MessageBoxUtilities.ShowLocalizedInformation(this, Properties.Resources.CubeEstimateSizeMissingParameterValues);
                return;
            }

            try
            {
                using (var importSizeDialog = new ImportSizeDialog(model, limiter, (MutableHierarchyNode)origConnectionCubeRoot.Tag))
                {
                    importSizeDialog.ShowDialog(this);
                }
            }
            catch (Exception exception)
            {
                HandleError(exception, Localization.Format(Properties.Resources.FailedToEstimateImportSize));
            }
        }

        private void HelpButtonClick(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider1.HelpNamespace, helpProvider1.GetHelpNavigator(this),
                helpProvider1.GetHelpKeyword(this));
        }

        private void SetDefaultHighlightState()
        {
            // The strategy field already starts as highlight-all-limitable, so only the menu check
            // and the repaint are set here.
            UncheckAll();
            highlightAllToolStrip.CheckState = CheckState.Checked;
            InvalidateHighlight();
        }

        private void HighlightOff(object sender, EventArgs e)
        {
            highlightState = new HighlightOff(Control.DefaultForeColor);
            InvalidateHighlight();
            UncheckAll();
            highlightOffToolStrip.CheckState = CheckState.Checked;
            // Validation colours are applied after the new strategy's repaint, so invalid nodes
            // are marked again on top of it.
            SetValidationHighlightForVisibleCubePart();
        }

        private void HighlightAllLimitable(object sender, EventArgs e)
        {
            highlightState = new HighlightAllLimitable(Control.DefaultForeColor);
            InvalidateHighlight();
            UncheckAll();
            highlightAllToolStrip.CheckState = CheckState.Checked;
            SetValidationHighlightForVisibleCubePart();
        }

        private void HighlightAllLimited(object sender, EventArgs e)
        {
            // Takes an immutable snapshot of the current limits; later limit changes rebuild this
            // strategy to refresh the snapshot.
            highlightState = new HighlightAllLimited(Control.DefaultForeColor, limiter.LimitModel.AsImmutable());
            InvalidateHighlight();
            UncheckAll();
            highlightLimitedToolStrip.CheckState = CheckState.Checked;
            SetValidationHighlightForVisibleCubePart();
        }

        private void UncheckAll()
        {
            highlightAllToolStrip.CheckState = CheckState.Unchecked;
            highlightOffToolStrip.CheckState = CheckState.Unchecked;
            highlightLimitedToolStrip.CheckState = CheckState.Unchecked;
        }

        /// <summary>
        /// Repaints only the connection cube tree; parameter nodes are coloured separately.
        /// </summary>
        private void InvalidateHighlight()
        {
            if (origConnectionCubeRoot == null)
            {
                return;
            }

            connectionTreeView.SuspendLayout();
            this.InvalidateHighlight(connectionTreeView.Nodes[cubeRootIndex]);
            connectionTreeView.ResumeLayout(true);
        }

        private void InvalidateHighlight(TreeNode root)
        {
            highlightState.HighlightTree(root);
        }

        /// <summary>
        /// Also fires when AddImportLazilyContextMenuItems sets Checked from PartialHierarchies;
        /// the comparison makes that case a no-op, so only a user toggle changes the set.
        /// </summary>
        private void ImportLazilyCheckStateChanged(object sender, EventArgs e)
        {
            var hierarchyNode = (MutableHierarchyNode)this.connectionTreeView.SelectedNode.Tag;
            bool isPartialHierarchy = PartialHierarchies.Contains(hierarchyNode.Value);
            if (importLazilyToolStripMenuItem.Checked != isPartialHierarchy)
            {
                if (importLazilyToolStripMenuItem.Checked)
                {
                    PartialHierarchies.Add(hierarchyNode.Value);
                }
                else
                {
                    PartialHierarchies.Remove(hierarchyNode.Value);
                }

                UpdateButtons();
            }
        }

        private void RemoveAllLimitsToolStripClick(object sender, EventArgs e)
        {
            if (origConnectionCubeRoot == null)
            {
                return;
            }

            // Names are copied before the limit model is cleared, so the affected nodes can get
            // their plain text back.
            HashSet<string> filteredNodes = new HashSet<string>(limiter.LimitModel.Nodes.Keys);
            HierarchyTreeViewTraverser.Traverse(connectionTreeView.Nodes[cubeRootIndex], tn =>
            {
                string nodeName = ((MutableHierarchyNode)tn.Tag).Value;
                if (filteredNodes.Contains(nodeName))
                {
                    tn.Text = ((MutableHierarchyNode)tn.Tag).Text;
                }
            });
            limiter.LimitModel.Nodes.Clear();
            if (highlightState is HighlightAllLimited)
            {
                highlightState = new HighlightAllLimited(Control.DefaultForeColor, limiter.LimitModel.AsImmutable());
            }

            InvalidateHighlight();
            SetValidationHighlightForVisibleCubePart();
            UpdateButtons();
            UpdateSettingsPanel();
        }

        private void DefinePromptingToolStripClick(object sender, EventArgs e)
        {
            // Writes the current selection and limits into the builder first, so the prompting
            // dialog works from the current state.
            UpdateBuilder();
            using (var definePromptingDialog = new DefinePromptingDialog(model, model.DataSource.DataSourceLink.DataAdapter.Capabilities.SqlQueryCapabilities, model.ModellingBuilder.VirtualJoinViewBuilders.Single(), allPossiblePromptDefinitions))
            {
                definePromptingDialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Loads prompt definitions away from the UI thread; the await resumes on the UI thread,
        /// where the buttons and settings panel are refreshed. Adapters without prompting, and
        /// failed loads, get an empty list, so the panel stops showing as busy.
        /// </summary>
        private async void OnFormLoad(object sender, EventArgs e)
        {
            if (!model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsPrompting)
            {
                allPossiblePromptDefinitions = new ImmutableList<PromptDefinition>(Array.Empty<PromptDefinition>());
                UpdateSettingsPanel();
                return;
            }

            try
            {
                DataAdapterMethodResult<IReadOnlyList<PromptDefinition>> result = await Task.Run(() => model.DataSource.DataSourceLink.GetPromptDefinitions(
                    model.ExecutionContext,
                    model.TransientCredentials,
                    model.ModellingBuilder.AdapterDataSchema.AsImmutable(),
                    cancellationTokenSource.Token), cancellationTokenSource.Token);
                if (result.Successful)
                {
                    allPossiblePromptDefinitions = result.Content;
                }
                else
                {
                    using (var dialog = new DataAdapterErrorDialog(result.Error, false))
                    {
                        dialog.ShowDialog(this);
                    }

                    allPossiblePromptDefinitions = new ImmutableList<PromptDefinition>(Array.Empty<PromptDefinition>());
                }

                UpdateButtons();
                UpdateSettingsPanel();
            }
            catch (ProgressCanceledException)
            {
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// <para>Clean up any resources being used.</para>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed resources are released only on an explicit dispose; the searchers and fonts
            // may be null when the constructor returned early.
            if (disposing)
            {
                cancellationTokenSource.Dispose();
                if (components != null)
                {
                    components.Dispose();
                }

                if (treeViewBoldFont != null)
                {
                    treeViewBoldFont.Dispose();
                }

                if (sourceTreeSearcher != null)
                {
                    sourceTreeSearcher.Dispose();
                }

                if (connectionTreeSearcher != null)
                {
                    connectionTreeSearcher.Dispose();
                }

                if (this.boldFont != null)
                {
                    this.boldFont.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// <para>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </para>
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            TableLayoutPanel tableLayoutPanelMain;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CubeVirtualJoinViewsDialog));
            this.leftPanel = new Panel();
            this.groupSelector = new ComboBox();
            Label labelCubeStructure;
            this.cubeStructurePanel = new Panel();
            this.sourceSearchTextBox = new SearchTextBox();
            this.sourceTreeView = new TreeView();
            this.defaultIcons = new ImageList(this.components);
            Panel addRemovePanel;
            this.addButton = new Button();
            this.removeButton = new Button();
            Panel selectionPanel;
            this.rightPanelToolStrip = new ToolStrip();
            this.viewToolStrip = new ToolStripDropDownButton();
            this.highlightOffToolStrip = new ToolStripMenuItem();
            this.highlightAllToolStrip = new ToolStripMenuItem();
            this.highlightLimitedToolStrip = new ToolStripMenuItem();
            this.viewToolStripSeparator = new ToolStripSeparator();
            this.removeAllLimitationsToolStripMenuItem = new ToolStripMenuItem();
            this.definePromptingButton = new ToolStripButton();
            this.connectionSearchTextBox = new SearchTextBox();
            this.connectionTreeView = new TreeView();
            this.estimateButton = new Button();
            Label labelSelection;
            Panel settingsPanel;
            Label settingsLabel;
            this.settingsTableLayoutPanel = new TableLayoutPanel();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.helpButton = new Button();
            this.treeContextMenu = new ContextMenuStrip(this.components);
            this.importLazilyToolStripMenuItem = new ToolStripMenuItem();
            this.menuItemExpand = new ToolStripMenuItem();
            this.menuItemCollapse = new ToolStripMenuItem();
            this.helpProvider1 = new DxpHelpProvider();
            this.settingsBusyIndicator = new BusyIndicator(this.components);
            this.infoPictureBox = new PictureBox();
            this.infoToolTip = new ToolTip(this.components);
            tableLayoutPanelMain = new TableLayoutPanel();
            labelCubeStructure = new Label();
            addRemovePanel = new Panel();
            selectionPanel = new Panel();
            labelSelection = new Label();
            settingsPanel = new Panel();
            settingsLabel = new Label();
            tableLayoutPanelMain.SuspendLayout();
            this.leftPanel.SuspendLayout();
            this.cubeStructurePanel.SuspendLayout();
            addRemovePanel.SuspendLayout();
            selectionPanel.SuspendLayout();
            this.rightPanelToolStrip.SuspendLayout();
            settingsPanel.SuspendLayout();
            this.treeContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.infoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanelMain
            // 
            resources.ApplyResources(tableLayoutPanelMain, "tableLayoutPanelMain");
            tableLayoutPanelMain.BackColor = System.Drawing.SystemColors.Control;
            tableLayoutPanelMain.Controls.Add(this.leftPanel, 0, 0);
            tableLayoutPanelMain.Controls.Add(addRemovePanel, 1, 0);
            tableLayoutPanelMain.Controls.Add(selectionPanel, 2, 0);
            tableLayoutPanelMain.Controls.Add(settingsPanel, 3, 0);
            tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            // 
            // leftPanel
            // 
            this.leftPanel.Controls.Add(labelCubeStructure);
            this.leftPanel.Controls.Add(this.groupSelector);
            this.leftPanel.Controls.Add(this.cubeStructurePanel);
            resources.ApplyResources(this.leftPanel, "leftPanel");
            this.leftPanel.Name = "leftPanel";
            // 
            // labelCubeStructure
            // 
            resources.ApplyResources(labelCubeStructure, "labelCubeStructure");
            labelCubeStructure.Name = "labelCubeStructure";
            // 
            // groupSelector
            // 
            resources.ApplyResources(this.groupSelector, "groupSelector");
            this.groupSelector.DropDownStyle = ComboBoxStyle.DropDownList;
            this.groupSelector.FormattingEnabled = true;
            this.groupSelector.Name = "groupSelector";
            this.groupSelector.SelectedIndexChanged += new System.EventHandler(this.GroupingChanged);
            // 
            // cubeStructurePanel
            // 
            resources.ApplyResources(this.cubeStructurePanel, "cubeStructurePanel");
            this.cubeStructurePanel.Controls.Add(this.sourceSearchTextBox);
            this.cubeStructurePanel.Controls.Add(this.sourceTreeView);
            this.cubeStructurePanel.Name = "cubeStructurePanel";
            // 
            // sourceSearchTextBox
            // 
            resources.ApplyResources(this.sourceSearchTextBox, "sourceSearchTextBox");
            this.sourceSearchTextBox.AcceptsReturn = true;
            this.sourceSearchTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.sourceSearchTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
            this.sourceSearchTextBox.Name = "sourceSearchTextBox";
            this.sourceSearchTextBox.SearchTextChanged += new System.EventHandler(this.SourceSearchTextChanged);
            // 
            // sourceTreeView
            // 
            resources.ApplyResources(this.sourceTreeView, "sourceTreeView");
            this.sourceTreeView.BorderStyle = BorderStyle.FixedSingle;
            this.sourceTreeView.ImageList = this.defaultIcons;
            this.sourceTreeView.ItemHeight = 18;
            this.sourceTreeView.Name = "sourceTreeView";
            this.sourceTreeView.ShowRootLines = false;
            this.sourceTreeView.BeforeCollapse += new TreeViewCancelEventHandler(this.OnExpandCollapse);
            this.sourceTreeView.BeforeExpand += new TreeViewCancelEventHandler(this.OnExpandCollapse);
            this.sourceTreeView.AfterSelect += new TreeViewEventHandler(this.SourceTreeViewAfterSelect);
            this.sourceTreeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.HierarchyViewTreeRightClick);
            this.sourceTreeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.SourceTreeViewNodeMouseDoubleClick);
            // 
            // defaultIcons
            // 
            this.defaultIcons.ImageStream = ((ImageListStreamer)(resources.GetObject("defaultIcons.ImageStream")));
            this.defaultIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.defaultIcons.Images.SetKeyName(0, "Cube");
            this.defaultIcons.Images.SetKeyName(1, "Parameter");
            this.defaultIcons.Images.SetKeyName(2, "Fact");
            this.defaultIcons.Images.SetKeyName(3, "Dimension");
            this.defaultIcons.Images.SetKeyName(4, "Hierarchy");
            this.defaultIcons.Images.SetKeyName(5, "HierarchyMember");
            this.defaultIcons.Images.SetKeyName(6, "HierarchyMember1");
            this.defaultIcons.Images.SetKeyName(7, "HierarchyMember2");
            this.defaultIcons.Images.SetKeyName(8, "HierarchyMember3");
            this.defaultIcons.Images.SetKeyName(9, "HierarchyMember4");
            this.defaultIcons.Images.SetKeyName(10, "HierarchyMember5");
            this.defaultIcons.Images.SetKeyName(11, "HierarchyMember6");
            this.defaultIcons.Images.SetKeyName(12, "NamedSet");
            this.defaultIcons.Images.SetKeyName(13, "NoIcon");
            this.defaultIcons.Images.SetKeyName(14, "Level");
            this.defaultIcons.Images.SetKeyName(15, "LevelOpen");
            this.defaultIcons.Images.SetKeyName(16, "RequiredParameter");
            // 
            // addRemovePanel
            // 
            addRemovePanel.Controls.Add(this.addButton);
            addRemovePanel.Controls.Add(this.removeButton);
            resources.ApplyResources(addRemovePanel, "addRemovePanel");
            addRemovePanel.Name = "addRemovePanel";
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.AddButtonClick);
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.RemoveButtonClick);
            // 
            // selectionPanel
            // 
            selectionPanel.Controls.Add(labelSelection);
            selectionPanel.Controls.Add(this.rightPanelToolStrip);
            selectionPanel.Controls.Add(this.connectionSearchTextBox);
            selectionPanel.Controls.Add(this.connectionTreeView);
            selectionPanel.Controls.Add(this.estimateButton);
            resources.ApplyResources(selectionPanel, "selectionPanel");
            selectionPanel.Name = "selectionPanel";
            // 
            // labelSelection
            // 
            resources.ApplyResources(labelSelection, "labelSelection");
            labelSelection.FlatStyle = FlatStyle.System;
            labelSelection.Name = "labelSelection";
            // 
            // rightPanelToolStrip
            // 
            resources.ApplyResources(this.rightPanelToolStrip, "rightPanelToolStrip");
            this.rightPanelToolStrip.BackColor = System.Drawing.SystemColors.MenuBar;
            this.rightPanelToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.rightPanelToolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.rightPanelToolStrip.Items.AddRange(new ToolStripItem[] {
            this.viewToolStrip,
            this.definePromptingButton});
            this.rightPanelToolStrip.Name = "rightPanelToolStrip";
            this.helpProvider1.SetShowHelp(this.rightPanelToolStrip, ((bool)(resources.GetObject("rightPanelToolStrip.ShowHelp"))));
            this.rightPanelToolStrip.TabStop = true;
            // 
            // viewToolStrip
            // 
            this.viewToolStrip.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.viewToolStrip.DropDownItems.AddRange(new ToolStripItem[] {
            this.highlightOffToolStrip,
            this.highlightAllToolStrip,
            this.highlightLimitedToolStrip,
            this.viewToolStripSeparator,
            this.removeAllLimitationsToolStripMenuItem});
            this.viewToolStrip.Image = global::Elteno.Dxp.Forms.Properties.Resources.ViewIcon;
            resources.ApplyResources(this.viewToolStrip, "viewToolStrip");
            this.viewToolStrip.Name = "viewToolStrip";
            // 
            // highlightOffToolStrip
            // 
            this.highlightOffToolStrip.Name = "highlightOffToolStrip";
            resources.ApplyResources(this.highlightOffToolStrip, "highlightOffToolStrip");
            this.highlightOffToolStrip.Click += new System.EventHandler(this.HighlightOff);
            // 
            // highlightAllToolStrip
            // 
            this.highlightAllToolStrip.Checked = true;
            this.highlightAllToolStrip.CheckState = CheckState.Checked;
            this.highlightAllToolStrip.Name = "highlightAllToolStrip";
            resources.ApplyResources(this.highlightAllToolStrip, "highlightAllToolStrip");
            this.highlightAllToolStrip.Click += new System.EventHandler(this.HighlightAllLimitable);
            // 
            // highlightLimitedToolStrip
            // 
            this.highlightLimitedToolStrip.Name = "highlightLimitedToolStrip";
            resources.ApplyResources(this.highlightLimitedToolStrip, "highlightLimitedToolStrip");
            this.highlightLimitedToolStrip.Click += new System.EventHandler(this.HighlightAllLimited);
            // 
            // viewToolStripSeparator
            // 
            this.viewToolStripSeparator.Name = "viewToolStripSeparator";
            resources.ApplyResources(this.viewToolStripSeparator, "viewToolStripSeparator");
            // 
            // removeAllLimitationsToolStripMenuItem
            // 
            this.removeAllLimitationsToolStripMenuItem.Name = "removeAllLimitationsToolStripMenuItem";
            resources.ApplyResources(this.removeAllLimitationsToolStripMenuItem, "removeAllLimitationsToolStripMenuItem");
            this.removeAllLimitationsToolStripMenuItem.Click += new System.EventHandler(this.RemoveAllLimitsToolStripClick);
            // 
            // definePromptingButton
            // 
            this.definePromptingButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.definePromptingButton, "definePromptingButton");
            this.definePromptingButton.Name = "definePromptingButton";
            this.definePromptingButton.Click += new System.EventHandler(this.DefinePromptingToolStripClick);
            // 
            // connectionSearchTextBox
            // 
            resources.ApplyResources(this.connectionSearchTextBox, "connectionSearchTextBox");
            this.connectionSearchTextBox.AcceptsReturn = true;
            this.connectionSearchTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.connectionSearchTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
            this.connectionSearchTextBox.Name = "connectionSearchTextBox";
            this.connectionSearchTextBox.SearchTextChanged += new System.EventHandler(this.ConnectionSearchTextChanged);
            // 
            // connectionTreeView
            // 
            resources.ApplyResources(this.connectionTreeView, "connectionTreeView");
            this.connectionTreeView.BorderStyle = BorderStyle.FixedSingle;
            this.connectionTreeView.Cursor = Cursors.Arrow;
            this.connectionTreeView.HideSelection = false;
            this.connectionTreeView.ImageList = this.defaultIcons;
            this.connectionTreeView.ItemHeight = 18;
            this.connectionTreeView.Name = "connectionTreeView";
            this.connectionTreeView.ShowRootLines = false;
            this.connectionTreeView.BeforeCollapse += new TreeViewCancelEventHandler(this.OnExpandCollapse);
            this.connectionTreeView.BeforeExpand += new TreeViewCancelEventHandler(this.OnExpandCollapse);
            this.connectionTreeView.AfterSelect += new TreeViewEventHandler(this.ConnectionTreeViewAfterSelect);
            this.connectionTreeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.HierarchyViewTreeRightClick);
            this.connectionTreeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.ConnectionTreeViewNodeMouseDoubleClick);
            // 
            // estimateButton
            // 
            resources.ApplyResources(this.estimateButton, "estimateButton");
            this.estimateButton.Name = "estimateButton";
            this.estimateButton.UseVisualStyleBackColor = true;
            this.estimateButton.Click += new System.EventHandler(this.EstimateClick);
            // 
            // settingsPanel
            // 
            settingsPanel.Controls.Add(this.settingsTableLayoutPanel);
            settingsPanel.Controls.Add(settingsLabel);
            resources.ApplyResources(settingsPanel, "settingsPanel");
            settingsPanel.Name = "settingsPanel";
            // 
            // settingsTableLayoutPanel
            // 
            resources.ApplyResources(this.settingsTableLayoutPanel, "settingsTableLayoutPanel");
            this.settingsTableLayoutPanel.Name = "settingsTableLayoutPanel";
            // 
            // settingsLabel
            // 
            resources.ApplyResources(settingsLabel, "settingsLabel");
            settingsLabel.Name = "settingsLabel";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkClick);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpProvider1.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.helpButton, ((HelpNavigator)(resources.GetObject("helpButton.HelpNavigator"))));
            this.helpButton.Name = "helpButton";
            this.helpProvider1.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // treeContextMenu
            // 
            this.treeContextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.treeContextMenu.Items.AddRange(new ToolStripItem[] {
            this.importLazilyToolStripMenuItem});
            this.treeContextMenu.Name = "contextMenuStrip2";
            resources.ApplyResources(this.treeContextMenu, "treeContextMenu");
            // 
            // importLazilyToolStripMenuItem
            // 
            this.importLazilyToolStripMenuItem.CheckOnClick = true;
            this.importLazilyToolStripMenuItem.Name = "importLazilyToolStripMenuItem";
            resources.ApplyResources(this.importLazilyToolStripMenuItem, "importLazilyToolStripMenuItem");
            this.importLazilyToolStripMenuItem.CheckStateChanged += new System.EventHandler(this.ImportLazilyCheckStateChanged);
            // 
            // menuItemExpand
            // 
            this.menuItemExpand.Name = "menuItemExpand";
            resources.ApplyResources(this.menuItemExpand, "menuItemExpand");
            this.menuItemExpand.Click += new System.EventHandler(this.ExpandAllClick);
            // 
            // menuItemCollapse
            // 
            this.menuItemCollapse.Name = "menuItemCollapse";
            resources.ApplyResources(this.menuItemCollapse, "menuItemCollapse");
            this.menuItemCollapse.Click += new System.EventHandler(this.CollapseAllClick);
            // 
            // helpProvider1
            // 
            resources.ApplyResources(this.helpProvider1, "helpProvider1");
            // 
            // infoPictureBox
            // 
            resources.ApplyResources(this.infoPictureBox, "infoPictureBox");
            this.infoPictureBox.Name = "infoPictureBox";
            this.infoPictureBox.TabStop = false;
            // 
            // CubeVirtualJoinViewsDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.infoPictureBox);
            this.Controls.Add(tableLayoutPanelMain);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CubeVirtualJoinViewsDialog";
            this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.Load += new System.EventHandler(this.OnFormLoad);
            tableLayoutPanelMain.ResumeLayout(false);
            this.leftPanel.ResumeLayout(false);
            this.leftPanel.PerformLayout();
            this.cubeStructurePanel.ResumeLayout(false);
            this.cubeStructurePanel.PerformLayout();
            addRemovePanel.ResumeLayout(false);
            selectionPanel.ResumeLayout(false);
            selectionPanel.PerformLayout();
            this.rightPanelToolStrip.ResumeLayout(false);
            this.rightPanelToolStrip.PerformLayout();
            settingsPanel.ResumeLayout(false);
            settingsPanel.PerformLayout();
            this.treeContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.infoPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        private IContainer components;
        private Button cancelButton;
        private Button okButton;
        private ComboBox groupSelector;
        /// <summary>
        /// Shows the chosen subset; its top-level nodes follow parametersRootIndex and
        /// cubeRootIndex, and search results replace them.
        /// </summary>
        private TreeView connectionTreeView;
        private SearchTextBox sourceSearchTextBox;
        private SearchTextBox connectionSearchTextBox;
        private Button addButton;
        private Button removeButton;
        private ImageList defaultIcons;
        private ContextMenuStrip treeContextMenu;
        private ToolStripMenuItem menuItemExpand;
        private ToolStripMenuItem menuItemCollapse;
        private Button helpButton;
        /// <summary>
        /// Shows the full cube metadata, filtered by group and search; AfterSelect refreshes the
        /// Add button.
        /// </summary>
        private TreeView sourceTreeView;
        private DxpHelpProvider helpProvider1;
        private ToolStrip rightPanelToolStrip;
        private ToolStripDropDownButton viewToolStrip;
        private ToolStripMenuItem highlightOffToolStrip;
        private ToolStripMenuItem highlightAllToolStrip;
        private ToolStripMenuItem highlightLimitedToolStrip;
        /// <summary>
        /// A single shared menu item, added to the context menu only for filterable hierarchies;
        /// its CheckOnClick toggle updates PartialHierarchies.
        /// </summary>
        private ToolStripMenuItem importLazilyToolStripMenuItem;
        private ToolStripButton definePromptingButton;
        private Panel cubeStructurePanel;
        private Button estimateButton;
        private Panel leftPanel;
        private TableLayoutPanel settingsTableLayoutPanel;
        private BusyIndicator settingsBusyIndicator;
        private ToolStripMenuItem removeAllLimitationsToolStripMenuItem;
        private PictureBox infoPictureBox;
        private ToolTip infoToolTip;
        private ToolStripSeparator viewToolStripSeparator;

        #endregion
    }
}
