/*
 * Hosts a property page that shows the fitting models of one visualization, with their curves and
 * points, in a checkable tree, and edits the selected item through a settings panel,
 * add/edit/remove buttons and two drop-down menus. The constructor resolves the hosting
 * visualization, its axes, the licence manager and the model registry, builds the menus and
 * panels, then registers UpdateControls on a composite document trigger. Every document change
 * flows back through OnUpdateControls, which rebuilds or patches the tree and then recomputes
 * button states, the settings panel and the Add menu from the current selection. User edits go the
 * other way: handlers read the selected node's tag, write to the document, often inside
 * transactions, and rely on the trigger to refresh the controls. IsUpdating and
 * isUpdatingFromTreeClick keep the filling of controls from being written back as edits.
 */
namespace Elteno.Dxp.Forms.Visuals.Plots
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.FittingModels;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.Export;
    using Elteno.Dxp.Data.Visuals;
    using Elteno.Dxp.Drawing;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.License;
    using Elteno.Dxp.Framework.Utilities;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Forms.Framework.Utilities;
    using Elteno.Dxp.Forms.Properties;
    using Elteno.Dxp.Forms.Visuals.FittingModels;
    using System.Diagnostics.CodeAnalysis;
    using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

    /// <summary>
    /// Property page whose displayed state is derived from the document: the fields below cache the
    /// hosting visualization's axes, the model collection and two services, and every control value
    /// is refilled from them on each update.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    [DesignTimeVisible(false)]
    internal class CurvesPropertyPage : PropertyPage
    {
        /// <summary>
        /// X axis of the hosting visualization, captured once in the constructor and cleared in
        /// Dispose; the vertical-line menu entries, the X average lines and the enabling of
        /// Add-menu item 1 all use it.
        /// </summary>
        ScaleAxis xAxis;
        private ScaleAxis XAxis
        {
            get { return xAxis; }
        }

        /// <summary>
        /// Y axis captured in the constructor; it backs the horizontal-line entries and the Y
        /// average lines, and addButton_Click enables Add-menu item 0 only when its AxisMode is
        /// Continuous.
        /// </summary>
        ScaleAxis yAxis;
        private ScaleAxis YAxis
        {
            get { return yAxis; }
        }

        /// <summary>
        /// Collection edited by the page; every add, remove and duplicate goes through it, and its
        /// Context is used to reach the visualization and services. It must be set before
        /// FittingModelHost is read, because that property dereferences it.
        /// </summary>
        FittingModelCollection fittingModels;
        private FittingModelCollection FittingModels
        {
            get { return fittingModels; }
        }

        /// <summary>
        /// Walks from the collection to its Visualization ancestor and casts it; the result is null
        /// when that visualization doesn't implement IFittingModelHost, which the constructor turns
        /// into an exception.
        /// </summary>
        private IFittingModelHost FittingModelHost
        {
            get { return fittingModels.Context.GetAncestor<Visualization>() as IFittingModelHost; }
        }

        /// <summary>
        /// Split mode offered by the third checkbox: Line for line charts, Shape for scatter plots,
        /// otherwise left at its default value. It is used both when reading a model's modes into
        /// the checkbox and when writing them back.
        /// </summary>
        IndividualFittingModes extraFittingMode;

        /// <summary>
        /// Services taken from the collection's context; the licence manager is passed to every
        /// factory licence check, and IsLicensed treats a missing registry as unlicensed.
        /// </summary>
        LicenseManager licenseManager;
        FittingModelRegistry registry;

        /// <summary>
        /// Key for sticky transactions: a new Guid is made each time one of the three trackbars
        /// gains focus, and every Scroll of that trackbar passes the same key until focus enters a
        /// trackbar again.
        /// </summary>
        Guid stickyGuid;

        /// <summary>
        /// True only while treeView_AfterSelect refreshes buttons and panels; the value-changed
        /// handlers return early while it is set, so filling controls for a new selection isn't
        /// written back into the document.
        /// </summary>
        bool isUpdatingFromTreeClick;

        /// <summary>
        /// Node whose check box the user toggled in BeforeCheck; AfterCheck selects it once its
        /// Checked value changes and then clears the field.
        /// </summary>
        TreeNode lastClickedTreeNode;

#region ModelWithOneCurve

        /// <summary>
        /// Tag for a root node that stands for a model's only curve, pairing the model with that
        /// curve. Equality is by value, so a wrapper built on a later rebuild matches the old
        /// node's wrapper in TagExistsInRoot, ApplySelectedTagOnNodes and ApplyExpandedTagsOnNodes.
        /// </summary>
        class ModelWithOneCurve
        {
            FittingModel fittingModel;
            ReferenceCurve curve;

            public ModelWithOneCurve(FittingModel fittingModel, ReferenceCurve curve)
            {
                this.fittingModel = fittingModel;
                this.curve = curve;
            }

            public FittingModel FittingModel
            {
                get { return fittingModel; }
            }

            public ReferenceCurve Curve
            {
                get { return curve; }
            }

            /// <summary>
            /// Equal only when the other object is also a ModelWithOneCurve whose model and curve
            /// both compare equal; null or any other type gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if(!(obj is ModelWithOneCurve))
                {
                    return false;
                }

                ModelWithOneCurve other = (ModelWithOneCurve)obj;
                return this.fittingModel.Equals(other.fittingModel) && this.curve.Equals(other.curve);
            }

            /// <summary>
            /// Combines both hashes with the factors 23 and 37, consistent with Equals. With model
            /// hash 1 and curve hash 2: (23*37 + 1)*37 + 2 = 852*37 + 2 = 31526.
            /// </summary>
            public override int GetHashCode()
            {
                return ((23 * 37 + this.fittingModel.GetHashCode()) * 37) + this.curve.GetHashCode();
            }
        }
        #endregion

        /// <summary>
        /// Builds only the controls; the document fields stay null and no listeners are registered.
        /// </summary>
        private CurvesPropertyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overload that passes Trigger.NeverTrigger as the extra trigger, so only the page's own
        /// document trigger refreshes it.
        /// </summary>
        public CurvesPropertyPage(FittingModelCollection fittingModels, string topicId)
            : this(fittingModels, Trigger.NeverTrigger, topicId)
        {
        }

        /// <summary>
        /// Order matters here: fittingModels is stored before FittingModelHost is read,
        /// InitializeComponent runs before the setup steps that touch controls, and UpdateControls
        /// runs last to fill everything from the document. Null arguments are rejected by
        /// validation, and a collection without an IFittingModelHost ancestor throws
        /// InvalidOperationException.
        /// </summary>
        public CurvesPropertyPage(FittingModelCollection fittingModels, Trigger updateTrigger, string topicId)
            : base(topicId)
        {
            Robustness.ValidateArgumentNotNull("fittingModels", fittingModels);
            Robustness.ValidateArgumentNotNull("updateTrigger", updateTrigger);

            this.fittingModels = fittingModels;
            // The host is resolved once; its two axes are kept for the page's lifetime rather than
            // looked up per event.
            IFittingModelHost fittingModelHost = this.FittingModelHost;
            if (fittingModelHost == null)
            {
                throw new InvalidOperationException("The specified FittingModelCollection is not descendant of an IFittingModelHost.");
            }
            this.xAxis = fittingModelHost.XAxis;
            this.yAxis = fittingModelHost.YAxis;
            this.licenseManager = this.fittingModels.Context.GetService<LicenseManager>();
            this.registry = this.fittingModels.Context.GetService<FittingModelRegistry>();
            this.stickyGuid = System.Guid.Empty;

            InitializeComponent();
            InitializeExtraFittingMode();
            InitializeAddContextMenu();
            InitializeMoreContextMenu();
            InitializeSettingsPanel();
            InitializeCurveSettings();
            InitializePointSettings();
            // Registered after every control that the update path touches has been created and
            // configured.
            InitializeDocumentEventListeners(updateTrigger);

            // First fill of tree, buttons, settings panel and Add menu from the document.
            UpdateControls();
        }

        /// <summary>
        /// Chooses what the third split checkbox means from the visualization type. Bar, box,
        /// combination and waterfall charts are tested first and hide the checkbox; line charts get
        /// Line, scatter plots Shape, and any other type keeps the checkbox visible with its
        /// designer text and the default mode.
        /// </summary>
        private void InitializeExtraFittingMode()
        {
            Visualization viz = this.fittingModels.Context.GetAncestor<Visualization>();
            if (viz is BarChart ||
                viz is BoxPlot ||
                viz is CombinationChart ||
                viz is WaterfallChart)
            {
                modelExtraFeature.Visible = false;
            }
            else if (viz is LineChart)
            {
                modelExtraFeature.Text = Resources.CurvesPropertyFittingModeLine;
                extraFittingMode = IndividualFittingModes.Line;
            }
            else if (viz is ScatterPlot)
            {
                modelExtraFeature.Text = Resources.CurvesPropertyFittingModeShape;
                extraFittingMode = IndividualFittingModes.Shape;
            }
        }

        /// <summary>
        /// Rebuilds the Add menu from scratch on every call, and OnUpdateControls calls it on each
        /// update, so licence, data-table and visual-type changes appear. Layout: item 0 is the
        /// horizontal-line submenu and item 1 the vertical one, which addButton_Click relies on,
        /// then the reference-curve entry, a separator and the licensed factories.
        /// </summary>
        private void InitializeAddContextMenu()
        {
            this.addButtonContextMenu.Items.Clear();
            // On a transposed host the two submenu labels swap, while their handlers stay tied to
            // the Y and X axes respectively.
            bool transposed = this.FittingModelHost.IsTransposed;

            // Only tables not marked external count; without one, the from-table line entries are
            // omitted and two table-based model types are excluded below.
            bool dataTablesExist = this.fittingModels.Context.GetService<DataManager>().Tables.Any(t => !t.IsExternal);
            ToolStripMenuItem horizontalButton = new ToolStripMenuItem(transposed ? Resources.VerticalLineMenuItem : Resources.HorizontalLineMenuItem);
            AddDropDownItem(horizontalButton, Resources.CurvesPropertyStraightLineY, new EventHandler(this.straightLineY_Click), 0);
            if (dataTablesExist)
            {
                AddDropDownItem(horizontalButton, Resources.CurvesPropertyStraightLineTableY, new EventHandler(this.straightLineTableY_Click), 2);
            }
            horizontalButton.DropDownItems.Add(new ToolStripSeparator());
            AddDropDownItem(horizontalButton, Resources.CurvePropertyAverageY, new EventHandler(this.averageLineY_Click), 1);

            addButtonContextMenu.Items.Add(horizontalButton);

            ToolStripMenuItem verticalButton = new ToolStripMenuItem(transposed ? Resources.HorizontalLineMenuItem : Resources.VerticalLineMenuItem);
            AddDropDownItem(verticalButton, Resources.CurvesPropertyStraightLineX, new EventHandler(this.straightLineX_Click), 0);
            if (dataTablesExist)
            {
                AddDropDownItem(verticalButton, Resources.CurvesPropertyStraightLineTableX, new EventHandler(this.straightLineTableX_Click), 2);
            }
            verticalButton.DropDownItems.Add(new ToolStripSeparator());
            AddDropDownItem(verticalButton, Resources.CurvePropertyAverageX, new EventHandler(this.averageLineX_Click), 1);

            addButtonContextMenu.Items.Add(verticalButton);

            Visualization viz = this.fittingModels.Context.GetAncestor<Visualization>();

            // The reference curve entry sits before the separator and is excluded from the factory
            // loop, so it appears once. It is added only when licensed and supported by this
            // visualization.
            IFittingModelFactory refCurve = registry.FindFactory(FittingModelTypeIdentifiers.ReferenceCurveFittingModel);
            if (refCurve.IsLicensed(licenseManager) && refCurve.SupportsVisualType(viz))
            {
                // The factory's TypeId goes into the item's Tag; addCurveContextItem_Click reads
                // it back to create the model.
                this.AddDropDownItem(addButtonContextMenu.Items, refCurve.ContextMenuName, new EventHandler(this.addCurveContextItem_Click), refCurve.TypeId);
            }

            addButtonContextMenu.Items.Add(new ToolStripSeparator());

            bool addedMoreItems = false;

            // Line types have their own submenus and the reference curve is already listed, so all
            // three are skipped in the factory list; the two table-based types are also skipped
            // when no internal table exists.
            List<TypeIdentifier> excludedFittingModels = new List<TypeIdentifier>();
            excludedFittingModels.Add(FittingModelTypeIdentifiers.ReferenceLineFittingModel);
            excludedFittingModels.Add(FittingModelTypeIdentifiers.ReferenceLineFromTableFittingModel);
            excludedFittingModels.Add(FittingModelTypeIdentifiers.ReferenceCurveFittingModel);
            if (!dataTablesExist)
            {
                excludedFittingModels.Add(FittingModelTypeIdentifiers.ReferenceCurveFromTableFittingModel);
                excludedFittingModels.Add(FittingModelTypeIdentifiers.ColumnValuesLine);
            }

            foreach (IFittingModelFactory factory in registry.Factories)
            {
                if (!excludedFittingModels.Contains(factory.TypeId) &&
                    factory.IsLicensed(licenseManager) &&
                    factory.SupportsVisualType(viz))
                {
                    this.AddDropDownItem(addButtonContextMenu.Items, factory.ContextMenuName, new EventHandler(this.addCurveContextItem_Click), factory.TypeId);
                    addedMoreItems = true;
                }
            }

            // When no factory passed the filters, the separator is the last item and is removed so
            // the menu doesn't end with it.
            if (!addedMoreItems)
            {
                addButtonContextMenu.Items.RemoveAt(this.addButtonContextMenu.Items.Count - 1);
            }
        }

        /// <summary>
        /// Fixed two-item menu; moreButton_Click addresses the export entry as Items[1], so
        /// Duplicate must stay first.
        /// </summary>
        private void InitializeMoreContextMenu()
        {
            this.AddDropDownItem(moreButtonContextMenu.Items, Resources.Duplicate, new EventHandler(this.duplicateContextItem_Click), null);
            this.AddDropDownItem(moreButtonContextMenu.Items, Resources.ExportCurveFitResult, new EventHandler(this.exportContextItem_Click), null);
        }

        /// <summary>
        /// Forwards to the collection overload with the submenu's DropDownItems.
        /// </summary>
        private void AddDropDownItem(ToolStripMenuItem parent, string name, EventHandler eventHandler, object tag)
        {
            AddDropDownItem(parent.DropDownItems, name, eventHandler, tag);
        }

        /// <summary>
        /// Adds a text item with the click handler and stores tag for handlers to read; line
        /// entries get small integer tags, factory entries their type identifier.
        /// </summary>
        private void AddDropDownItem(ToolStripItemCollection items, string name, EventHandler eventHandler, object tag)
        {
            ToolStripItem newItem = items.Add(name, null, eventHandler);
            newItem.Tag = tag;
        }

        /// <summary>
        /// The three panels are children of the page in the designer and are moved into the group
        /// box here; UpdateSettingsPanel positions them inside it and SetCorrectHeightForSettings
        /// sizes the box around them.
        /// </summary>
        private void InitializeSettingsPanel()
        {
            this.modelSettingsPanel.Parent = this.settingsGroupBox;
            this.curveSettingsPanel.Parent = this.settingsGroupBox;
            this.pointSettingsPanel.Parent = this.settingsGroupBox;
        }

        /// <summary>
        /// Placement items go in a fixed order, index 0 foreground and index 1 background, matching
        /// the IsBackground ? 1 : 0 mapping used when curves are read and written.
        /// </summary>
        private void InitializeCurveSettings()
        {
            this.curvePlacement.Items.Add(Resources.PlacementForeground);
            this.curvePlacement.Items.Add(Resources.PlacementBackground);
            this.curveColorComboBox.ShowResetButton = true;
            this.curveColorComboBox.Palette = Elteno.Dxp.Framework.Drawing.ColorPalette.PaletteColors;
            this.curveLineStyleComboBox.Palette = Elteno.Dxp.Application.Visuals.LineStylePalette.Default;
        }

        /// <summary>
        /// Same index mapping as the curve placement box: 0 foreground, 1 background.
        /// </summary>
        private void InitializePointSettings()
        {
            this.pointPlacement.Items.Add(Resources.PlacementForeground);
            this.pointPlacement.Items.Add(Resources.PlacementBackground);
            this.pointColorComboBox.ShowResetButton = true;
            this.pointColorComboBox.Palette = Elteno.Dxp.Framework.Drawing.ColorPalette.PaletteColors;
            this.pointShapeComboBox.Palette = Elteno.Dxp.Application.Visuals.MarkerShapePalette.Default;
        }

        /// <summary>
        /// Composite trigger calling UpdateControls when the model list changes; when a model's
        /// enabled, update mode, split modes or bypass flags change; when listed curve or point
        /// display properties change; when the visualization's data table reference or plot views
        /// change; or when the caller's trigger fires.
        /// </summary>
        private void InitializeDocumentEventListeners(Trigger updateTrigger)
        {
            EventManager.AddEventHandler(
                this.UpdateControls,
                Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(FittingModels, DocumentNodeListBase<FittingModel>.PropertyNames.Items),
                    Trigger.CreateSubTreeTrigger(FittingModels, typeof(FittingModel),
                        FittingModel.PropertyNames.Enabled,
                        FittingModel.PropertyNames.ManualUpdate,
                        FittingModel.PropertyNames.IndividualFittingModes,
                        FittingModel.PropertyNames.ColorBypassed,
                        FittingModel.PropertyNames.PanelsBypassed),
                    Trigger.CreateSubTreeTrigger(FittingModels, typeof(ReferenceCurve),
                        ReferenceCurve.PropertyNames.DisplayName,
                        ReferenceCurve.PropertyNames.Visible,
                        ReferenceCurve.PropertyNames.Color,
                        ReferenceCurve.PropertyNames.Transparency,
                        ReferenceCurve.PropertyNames.LineStyle,
                        ReferenceCurve.PropertyNames.Width,
                        ReferenceCurve.PropertyNames.IsBackground,
                        ReferenceCurve.PropertyNames.AffectAxisRanges),
                    Trigger.CreateSubTreeTrigger(FittingModels, typeof(ReferencePoint),
                        ReferencePoint.PropertyNames.Visible,
                        ReferencePoint.PropertyNames.Color,
                        ReferencePoint.PropertyNames.Transparency,
                        ReferencePoint.PropertyNames.MarkerShape,
                        ReferencePoint.PropertyNames.Size,
                        ReferencePoint.PropertyNames.IsBackground),
                    Trigger.CreatePropertyTrigger(FittingModels.Context.GetAncestor<Visualization>().Data, VisualizationData.PropertyNames.DataTableReference),
                    Trigger.CreatePropertyTrigger(FittingModels.Context.GetAncestor<Visualization>().PlotDataModel, PlotDataModel.PropertyNames.Views),
                    updateTrigger));
        }

        /// <summary>
        /// Disposes the designer container and drops the references to document objects and the
        /// remembered tree node.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }

                this.xAxis = null;
                this.yAxis = null;
                this.fittingModels = null;
                this.lastClickedTreeNode = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Selects and focuses the node whose tag corresponds to the navigation target; a null
        /// target, or one with no matching node, leaves the selection as it is.
        /// </summary>
        protected override void NavigateToCore(PropertyContext context)
        {
            DocumentNode target = context.Target;
            if (target != null)
            {
                TreeNode correspondingNode = FindByTag(this.treeView.Nodes, target);
                if (correspondingNode != null)
                {
                    this.treeView.SelectedNode = correspondingNode;
                    this.treeView.Focus();
                }
            }
        }

        /// <summary>
        /// Depth-first search for tag. A collection target returns null at the first node visited;
        /// a curve target also matches a single-curve node whose model is the curve's ancestor
        /// model, since such curves have no node of their own. Otherwise Equals decides, and only
        /// non-matching nodes are searched further down.
        /// </summary>
        TreeNode FindByTag(TreeNodeCollection nodes, object tag)
        {
            foreach (TreeNode child in nodes)
            {
                if (tag is FittingModelCollection)
                {
                    return null;
                }
                else if (child.Tag is ModelWithOneCurve && tag is ReferenceCurve && ((ReferenceCurve)tag).Context.GetAncestor<FittingModel>().Equals(((ModelWithOneCurve)child.Tag).FittingModel))
                {
                    return child;
                }
                else if (tag.Equals(child.Tag))
                {
                    return child;
                }
                else
                {
                    TreeNode found = FindByTag(child.Nodes, tag);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The tree is refreshed first because button states and the settings panel read
        /// treeView.SelectedNode; the Add menu is rebuilt last.
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            UpdateTreeView();
            UpdateButtonStates();
            UpdateSettingsPanel();
            InitializeAddContextMenu();
        }

        /// <summary>
        /// Reconciles the tree with the document. It builds a detached tree, compares root-level
        /// tags in both directions, and if any root was added or removed replaces all nodes and
        /// restores expansion and selection by tag; otherwise it copies Checked and Text onto the
        /// existing nodes, which keeps the current nodes and selection.
        /// </summary>
        private void UpdateTreeView()
        {
            // Selection and expansion are captured as tags because the node objects may be
            // replaced below.
            object selectedTag = null;
            if (this.treeView.SelectedNode != null)
            {
                selectedTag = this.treeView.SelectedNode.Tag;
            }

            List<object> expandedNodeTags = GetExpandedNodeTags(this.treeView.Nodes);

            TreeNode newTreeNode = new TreeNode();
            using (new DataViewEvaluationOnApplicationThreadSuppression())
            {
                // Each model becomes one root: a model with exactly one curve is tagged with a
                // ModelWithOneCurve and checked only when the model is enabled and the curve
                // visible; any other model is tagged with itself, checked when enabled, and gets
                // one child per curve. Points become children in both cases.
                foreach (FittingModel fittingModel in this.FittingModels)
                {
                    TreeNode modelNode = new TreeNode();
                    modelNode.Checked = false;
                    if (fittingModel.Curves.Count == 1)
                    {
                        // make model node represent the only curve in the fittingModel
                        modelNode.Text = fittingModel.GetModelCurveDisplayName();
                        ReferenceCurve referenceCurve = fittingModel.Curves[0];
                        modelNode.Tag = new ModelWithOneCurve(fittingModel, referenceCurve);
                        modelNode.Checked = fittingModel.Enabled && referenceCurve.Visible;
                    }
                    else
                    {
                        modelNode.Text = fittingModel.DisplayName;
                        modelNode.Tag = fittingModel;
                        modelNode.Checked = fittingModel.Enabled;
                        AddModelCurves(modelNode, fittingModel);
                    }
                    AddModelPoints(modelNode, fittingModel);
                    newTreeNode.Nodes.Add(modelNode);
                }
            }

            // Old roots whose tag has no equal among the new roots count as removed; rebuilt
            // single-curve wrappers still match because they compare by value.
            List<TreeNode> nodesToBeRemoved = new List<TreeNode>();
            foreach (TreeNode oldNode in this.treeView.Nodes)
            {
                object oldTag = oldNode.Tag;
                if (!TagExistsInRoot(oldTag, newTreeNode.Nodes))
                {
                    nodesToBeRemoved.Add(oldNode);
                }
            }

            // New roots with no equal among the current ones count as added. Changes below the
            // root level count as neither and are handled by ApplyStatusOnNodes.
            List<TreeNode> nodesToBeAdded = new List<TreeNode>();
            foreach (TreeNode newNode in newTreeNode.Nodes)
            {
                object newTag = newNode.Tag;
                if (!TagExistsInRoot(newTag, this.treeView.Nodes))
                {
                    nodesToBeAdded.Add(newNode);
                }
            }

            // Example: removing one of three models gives one removal, so all nodes are replaced;
            // toggling a curve's visibility changes no root tag, so only the Checked value is
            // copied.
            if (nodesToBeRemoved.Count > 0 || nodesToBeAdded.Count > 0)
            {
                try
                {
                    // BeginUpdate holds redrawing while nodes are replaced, and the finally block
                    // runs EndUpdate even if restoring state throws.
                    this.treeView.BeginUpdate();

                    this.treeView.Nodes.Clear();
                    foreach (TreeNode newNode in newTreeNode.Nodes)
                    {
                        this.treeView.Nodes.Add(newNode);
                    }

                    // Re-apply expanded nodes
                    ApplyExpandedTagsOnNodes(expandedNodeTags, this.treeView.Nodes);

                    // Re-apply selected node
                    if (selectedTag != null)
                    {
                        ApplySelectedTagOnNodes(selectedTag, this.treeView.Nodes);
                    }
                    // When the previous selection vanished, or there was none, the first root is
                    // selected so the settings panel has a target whenever the list isn't empty.
                    if (this.treeView.SelectedNode == null && this.treeView.Nodes.Count > 0)
                    {
                        this.treeView.SelectedNode = this.treeView.Nodes[0];
                    }
                }
                finally
                {
                    this.treeView.EndUpdate();
                }
            }
            else
            {
                // Same set of roots: check state and text are copied in place, writing only values
                // that differ.
                ApplyStatusOnNodes(newTreeNode.Nodes, this.treeView.Nodes);
            }

            // Every node ends expanded regardless of the restored state; the designer also hides
            // plus/minus buttons and lines.
            this.treeView.ExpandAll();
        }

        /// <summary>
        /// Refresh used after a selection change; the tree itself is left alone.
        /// </summary>
        private void UpdateButtonsAndSettings()
        {
            UpdateButtonStates();
            UpdateSettingsPanel();
        }


        /// <summary>
        /// Copies Checked and Text position by position and recurses into children. A level whose
        /// two collections differ in count is skipped together with its descendants; for example a
        /// model that gained a point keeps its existing child nodes here.
        /// </summary>
        private void ApplyStatusOnNodes(TreeNodeCollection sourceTreeNodeCollection, TreeNodeCollection targetTreeNodeCollection)
        {
            if (sourceTreeNodeCollection.Count != targetTreeNodeCollection.Count)
            {
                return;
            }

            for (int i = 0; i < sourceTreeNodeCollection.Count; i++)
            {
                TreeNode sourceNode = sourceTreeNodeCollection[i];
                TreeNode targetNode = targetTreeNodeCollection[i];
                if (sourceNode.Checked != targetNode.Checked)
                {
                    targetNode.Checked = sourceNode.Checked;
                }
                if (sourceNode.Text != targetNode.Text)
                {
                    targetNode.Text = sourceNode.Text;
                }
                ApplyStatusOnNodes(sourceNode.Nodes, targetNode.Nodes);
            }
        }

        /// <summary>
        /// Expands nodes whose tag is in the list and recurses only into those, so a node
        /// remembered as expanded under a collapsed parent isn't reached.
        /// </summary>
        private void ApplyExpandedTagsOnNodes(List<object> expandedTags, TreeNodeCollection treeNodeCollection)
        {
            foreach (TreeNode treeNode in treeNodeCollection)
            {
                object tag = treeNode.Tag;
                if (expandedTags.Contains(tag))
                {
                    treeNode.Expand();
                    ApplyExpandedTagsOnNodes(expandedTags, treeNode.Nodes);
                }
            }
        }

        /// <summary>
        /// Collects tags of expanded nodes at every depth, including nodes under collapsed parents.
        /// </summary>
        private List<object> GetExpandedNodeTags(TreeNodeCollection treeNodeCollection)
        {
            List<object> ret = new List<object>();
            foreach (TreeNode tn in treeNodeCollection)
            {
                if (tn.IsExpanded)
                {
                    ret.Add(tn.Tag);
                }

                ret.AddRange(GetExpandedNodeTags(tn.Nodes));
            }
            return ret;
        }


        /// <summary>
        /// Searches the whole tree and keeps going after a match, so when several nodes carry equal
        /// tags the last one visited stays selected; a matching node's children aren't searched.
        /// </summary>
        private void ApplySelectedTagOnNodes(object selectedNode, TreeNodeCollection treeNodeCollection)
        {
            foreach (TreeNode treeNode in treeNodeCollection)
            {
                if (selectedNode.Equals(treeNode.Tag))
                {
                    this.treeView.SelectedNode = treeNode;
                }
                else
                {
                    ApplySelectedTagOnNodes(selectedNode, treeNode.Nodes);
                }
            }
        }

        /// <summary>
        /// Checks only the given collection, not descendants, using the tag's Equals.
        /// </summary>
        private bool TagExistsInRoot(object tag, TreeNodeCollection treeNodeCollection)
        {
            foreach (TreeNode treeNode in treeNodeCollection)
            {
                if (tag.Equals(treeNode.Tag))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the hosting visualization's data references a table; Add, More, Edit, the
        /// manual-update controls and both label buttons depend on it.
        /// </summary>
        private bool VisualizationHasDataTable
        {
            get { return this.fittingModels.Context.GetAncestor<Visualization>().Data.DataTableReference != null; }
        }

        /// <summary>
        /// Derives the model behind the selection: a single-curve node or model node gives its
        /// model and a licence check of its type; a curve child gives its model only when that
        /// model has more than one curve, with licensing left false; a point or no selection gives
        /// neither. Example: with a data table and a curve child selected, Add is enabled and so is
        /// Edit unless CanEdit refuses, while More and Remove are disabled.
        /// </summary>
        private void UpdateButtonStates()
        {
            TreeNode selectedTreeNode = this.treeView.SelectedNode;
            bool licensed = false;
            FittingModel fittingModel = null;
            if (selectedTreeNode != null)
            {
                object selectedTag = selectedTreeNode.Tag;
                if (selectedTag is ModelWithOneCurve)
                {
                    fittingModel = ((ModelWithOneCurve)selectedTag).FittingModel;
                    licensed = this.IsLicensed(fittingModel.TypeId);
                }

                else if (selectedTag is FittingModel)
                {
                    fittingModel = (FittingModel)selectedTag;
                    licensed = IsLicensed(fittingModel.TypeId);
                }

                else if (selectedTag is ReferenceCurve)
                {
                    ReferenceCurve referenceCurve = (ReferenceCurve)selectedTag;
                    if (referenceCurve.FittingModel.Curves.Count > 1)
                    {
                        fittingModel = referenceCurve.FittingModel;
                    }
                }
            }

            bool hasDataTable = VisualizationHasDataTable;

            // Add depends only on a data table; Remove only on the selected model's type being
            // licensed.
            this.addButton.Enabled = hasDataTable;
            this.moreButton.Enabled = licensed && hasDataTable;
            this.editButton.Enabled = hasDataTable && CanEdit(fittingModel);
            this.removeButton.Enabled = licensed;
        }

        /// <summary>
        /// False when there is no model, or for a reference line whose axis has AxisMode.Empty;
        /// every other model counts as editable.
        /// </summary>
        private bool CanEdit(FittingModel model)
        {
            if (model == null)
            {
                return false;
            }
            if (model is ReferenceLineFittingModel && ((model as ReferenceLineFittingModel).GetAxis().AxisMode == AxisMode.Empty))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the panels that fit the selected tag, placed inside the group box's padding below
        /// its caption, and remembers the lowest visible panel for sizing. A single-curve node
        /// shows the curve panel with the model panel under it; a model node only the model panel;
        /// a curve child only the curve panel; a point only the point panel; anything else leaves
        /// activeControl null, which hides the box.
        /// </summary>
        private void UpdateSettingsPanel()
        {
            object selectedTag = this.treeView.SelectedNode == null ? null : this.treeView.SelectedNode.Tag;
            Control activeControl = null;
            // Origin below the caption: left padding, then top padding plus the caption font's
            // height. With padding 3 and a 13 pixel font the panel starts at (3, 16).
            Point settingsGroupBoxClientLocation = new Point(settingsGroupBox.Padding.Left, settingsGroupBox.Padding.Top + FontHeightCache.GetHeight(this.settingsGroupBox.Font));

            if (selectedTag is ModelWithOneCurve)
            {
                ModelWithOneCurve modelWithOneCurve = (ModelWithOneCurve)selectedTag;
                UpdateModelPanel(modelWithOneCurve.FittingModel);
                UpdateCurvePanel(modelWithOneCurve.Curve);

                curveSettingsPanel.Location = settingsGroupBoxClientLocation;
                // The model panel is placed right under the curve panel's bottom edge, and as the
                // lower panel it sets the box height.
                modelSettingsPanel.Location = new Point(curveSettingsPanel.Left, curveSettingsPanel.Bottom);

                curveSettingsPanel.Visible = true;
                modelSettingsPanel.Visible = true;
                pointSettingsPanel.Visible = false;
                activeControl = modelSettingsPanel;
            }
            else if (selectedTag is FittingModel)
            {
                UpdateModelPanel(selectedTag as FittingModel);

                modelSettingsPanel.Location = settingsGroupBoxClientLocation;

                modelSettingsPanel.Visible = true;
                curveSettingsPanel.Visible = false;
                pointSettingsPanel.Visible = false;
                activeControl = modelSettingsPanel;
            }
            else if (selectedTag is ReferenceCurve)
            {
                UpdateCurvePanel(selectedTag as ReferenceCurve);

                curveSettingsPanel.Location = settingsGroupBoxClientLocation;

                curveSettingsPanel.Visible = true;
                modelSettingsPanel.Visible = false;
                pointSettingsPanel.Visible = false;
                activeControl = curveSettingsPanel;
            }
            else if (selectedTag is ReferencePoint)
            {
                UpdatePointPanel(selectedTag as ReferencePoint);

                pointSettingsPanel.Location = settingsGroupBoxClientLocation;

                pointSettingsPanel.Visible = true;
                modelSettingsPanel.Visible = false;
                curveSettingsPanel.Visible = false;
                activeControl = pointSettingsPanel;
            }

            SetCorrectHeightForSettings(activeControl);
        }

        /// <summary>
        /// Sizes the group box to end below the given control: its bottom plus its bottom margin
        /// plus the box's bottom padding, e.g. 120 + 3 + 3 = 126. Null hides the box and with it
        /// the panels parented to it.
        /// </summary>
        private void SetCorrectHeightForSettings(Control bottommostControl)
        {
            if (bottommostControl != null)
            {
                this.settingsGroupBox.Height = bottommostControl.Bottom + bottommostControl.Margin.Bottom + settingsGroupBox.Padding.Bottom;
                this.settingsGroupBox.Visible = true;
            }
            else
            {
                this.settingsGroupBox.Visible = false;
            }
        }

        /// <summary>
        /// Fills the model panel from the model, writing each control only when its value differs.
        /// Bypassed color or panel splitting forces that checkbox checked and disabled; otherwise
        /// its state mirrors the matching bit in IndividualFittingModes. When the model's results
        /// don't depend on data, its controls are disabled at the end.
        /// </summary>
        private void UpdateModelPanel(FittingModel fittingModel)
        {
            if (this.modelManualUpdateCheckbox.Checked != fittingModel.ManualUpdate)
            {
                this.modelManualUpdateCheckbox.Checked = fittingModel.ManualUpdate;
            }
            bool hasDataTable = VisualizationHasDataTable;
            // Manual update can be toggled only for an enabled model in a visualization with a
            // data table; the update button additionally needs manual update turned on.
            this.modelManualUpdateCheckbox.Enabled = fittingModel.Enabled && hasDataTable;

            bool updateButtonEnabled = this.modelManualUpdateCheckbox.Checked && fittingModel.Enabled && hasDataTable;
            if (this.modelManualUpdateButton.Enabled != updateButtonEnabled)
            {
                this.modelManualUpdateButton.Enabled = updateButtonEnabled;
            }
            if (fittingModel.ColorBypassed)
            {
                if (this.modelColorFeature.Enabled)
                {
                    this.modelColorFeature.Enabled = false;
                }
                if (!this.modelColorFeature.Checked)
                {
                    this.modelColorFeature.Checked = true;
                }
            }
            else
            {
                if (!this.modelColorFeature.Enabled)
                {
                    this.modelColorFeature.Enabled = true;
                }
                if (this.modelColorFeature.Checked != ((fittingModel.IndividualFittingModes & IndividualFittingModes.Color) != 0))
                {
                    this.modelColorFeature.Checked = ((fittingModel.IndividualFittingModes & IndividualFittingModes.Color) != 0);
                }
            }
            if (fittingModel.PanelsBypassed)
            {
                if (this.modelTrellisFeature.Enabled)
                {
                    this.modelTrellisFeature.Enabled = false;
                }
                if (!modelTrellisFeature.Checked)
                {
                    this.modelTrellisFeature.Checked = true;
                }
            }
            else
            {
                if (!this.modelTrellisFeature.Enabled)
                {
                    this.modelTrellisFeature.Enabled = true;
                }
                if (this.modelTrellisFeature.Checked != ((fittingModel.IndividualFittingModes & IndividualFittingModes.Trellis) != 0))
                {
                    this.modelTrellisFeature.Checked = ((fittingModel.IndividualFittingModes & IndividualFittingModes.Trellis) != 0);
                }
            }

            // The third checkbox tests the bit for this chart's extra mode. Example: on a scatter
            // plot extraFittingMode is Shape, so a model with modes Color|Shape shows color and
            // extra checked and trellis unchecked.
            if (this.modelExtraFeature.Checked != ((fittingModel.IndividualFittingModes & this.extraFittingMode) != 0))
            {
                this.modelExtraFeature.Checked = ((fittingModel.IndividualFittingModes & this.extraFittingMode) != 0);
            }

            // This step overrides the enabled states set above; in the else branch only the extra
            // checkbox is re-enabled, while color and trellis keep what was set earlier.
            if (!fittingModel.FitResultsDependOnData())
            {
                this.modelManualUpdateCheckbox.Enabled = false;
                this.modelManualUpdateButton.Enabled = false;
                this.modelColorFeature.Enabled = false;
                this.modelTrellisFeature.Enabled = false;
                this.modelExtraFeature.Enabled = false;
            }
            else
            {
                this.modelExtraFeature.Enabled = true;
            }

            // The split label is greyed out only when none of the three split checkboxes is
            // enabled.
            this.modelSplitCurveBy.Enabled = this.modelColorFeature.Enabled || this.modelTrellisFeature.Enabled || this.modelExtraFeature.Enabled;
        }

        /// <summary>
        /// Fills the curve panel. Color can be picked only when the owning model neither bypasses
        /// color nor splits by color. The axis-range checkbox reads from the reference line's Line,
        /// from the column-values line, or from the curve itself for forecast models, and is
        /// unchecked and disabled for every other model type.
        /// </summary>
        private void UpdateCurvePanel(ReferenceCurve referenceCurve)
        {
            this.curveColorComboBox.ColorInfo = referenceCurve.ColorInfo;
            // SelectedModelHasColorFeatureSelected reads the model of the tree selection; for the
            // two selections that show this panel that is the curve's own model.
            bool curveColorEnabled = !referenceCurve.Context.GetAncestor<FittingModel>().ColorBypassed && !SelectedModelHasColorFeatureSelected();
            if (this.curveColorComboBox.Enabled != curveColorEnabled)
            {
                this.curveColorComboBox.Enabled = curveColorEnabled;
            }
            if (this.curveLineStyleComboBox.LineStyle != referenceCurve.LineStyle)
            {
                this.curveLineStyleComboBox.LineStyle = referenceCurve.LineStyle;
            }
            if (this.curveWidth.Value != referenceCurve.Width)
            {
                this.curveWidth.Value = referenceCurve.Width;
            }
            if (this.curvePlacement.SelectedIndex != (referenceCurve.IsBackground ? 1 : 0))
            {
                this.curvePlacement.SelectedIndex = referenceCurve.IsBackground ? 1 : 0;
            }
            // Transparency is a fraction shown on a 0..255 trackbar; the cast truncates, so 0.5
            // becomes 127 and 1.0 becomes 255.
            this.curveTransparency.Value = (int)(referenceCurve.Transparency * 255);
            this.curveLabelAndTooltipButton.Enabled = VisualizationHasDataTable;
            // The three ancestor lookups are tested in this order; a curve under none of these
            // model types disables the checkbox.
            ReferenceLineFittingModel referenceLineFittingModel = referenceCurve.Context.GetAncestor<ReferenceLineFittingModel>();
            ColumnValuesLine columnValuesLine = referenceCurve.Context.GetAncestor<ColumnValuesLine>();
            ForecastHoltWintersFittingModel forecastModel = referenceCurve.Context.GetAncestor<ForecastHoltWintersFittingModel>();
            if (referenceLineFittingModel != null)
            {
                this.curveIncludedInAxisRangeCheckBox.Checked = referenceLineFittingModel.Line.AffectAxisRanges;
                this.curveIncludedInAxisRangeCheckBox.Enabled = true;
            }
            else if (columnValuesLine != null)
            {
                this.curveIncludedInAxisRangeCheckBox.Checked = columnValuesLine.AffectAxisRanges;
                this.curveIncludedInAxisRangeCheckBox.Enabled = true;
            }
            else if (forecastModel != null)
            {
                this.curveIncludedInAxisRangeCheckBox.Checked = referenceCurve.AffectAxisRanges;
                this.curveIncludedInAxisRangeCheckBox.Enabled = true;
            }
            else
            {
                this.curveIncludedInAxisRangeCheckBox.Checked = false;
                this.curveIncludedInAxisRangeCheckBox.Enabled = false;
            }
        }

        /// <summary>
        /// Fills the point panel with the same rules as the curve panel for color enabling,
        /// placement index and transparency scaling, plus the point's shape, size and axis-range
        /// flag.
        /// </summary>
        private void UpdatePointPanel(ReferencePoint referencePoint)
        {
            this.pointColorComboBox.ColorInfo = referencePoint.ColorInfo;
            bool pointColorEnabled = !referencePoint.Context.GetAncestor<FittingModel>().ColorBypassed && !SelectedModelHasColorFeatureSelected();
            if (this.pointColorComboBox.Enabled != pointColorEnabled)
            {
                this.pointColorComboBox.Enabled = pointColorEnabled;
            }
            if (this.pointShapeComboBox.MarkerShape != referencePoint.MarkerShape)
            {
                this.pointShapeComboBox.MarkerShape = referencePoint.MarkerShape;
            }
            // Size is a relative value; RelativeSizeToTrackBarValue maps it onto the trackbar
            // range, 0..1000 from the designer, and pointSize_Scroll maps back with
            // TrackBarValueToRelativeSize.
            if (this.pointSize.Value != referencePoint.Size)
            {
                this.pointSize.Value = SizeUtilities.RelativeSizeToTrackBarValue(referencePoint.Size, this.pointSize.Minimum, this.pointSize.Maximum);
            }
            if (this.pointPlacement.SelectedIndex != (referencePoint.IsBackground ? 1 : 0))
            {
                this.pointPlacement.SelectedIndex = referencePoint.IsBackground ? 1 : 0;
            }
            this.pointTransparency.Value = (int)(referencePoint.Transparency * 255);

            if (this.pointAdjustZooming.Checked != referencePoint.AffectAxisRanges)
            {
                this.pointAdjustZooming.Checked = referencePoint.AffectAxisRanges;
            }
            this.pointLabelAndTooltipButton.Enabled = VisualizationHasDataTable;
        }

        /// <summary>
        /// One child per curve, labelled with its display name, checked when visible and tagged
        /// with the curve itself.
        /// </summary>
        private void AddModelCurves(TreeNode modelNode, FittingModel model)
        {
            foreach (ReferenceCurve rc in model.Curves)
            {
                TreeNode curveNode = new TreeNode(rc.DisplayName);
                curveNode.Checked = rc.Visible;
                curveNode.Tag = rc;
                modelNode.Nodes.Add(curveNode);
            }
        }

        /// <summary>
        /// One child per point, following the curve pattern and tagged with the ReferencePoint.
        /// </summary>
        private void AddModelPoints(TreeNode modelNode, FittingModel fittingModel)
        {
            foreach (ReferencePoint rp in fittingModel.Points)
            {
                TreeNode curveNode = new TreeNode(rp.DisplayName);
                curveNode.Checked = rp.Visible;
                curveNode.Tag = rp;
                modelNode.Nodes.Add(curveNode);
            }
        }

        /// <summary>
        /// Parses a column expression list and joins the Name of every qualified column it
        /// references, in order, with a comma and space between them. An empty expression returns
        /// an empty string without parsing. Example: parsed expressions naming Sales and Cost give
        /// "Sales, Cost".
        /// </summary>
        internal static string GetUnescapedColumnList(string expression, DataManager dataManager)
        {
            if (expression.Length == 0)
            {
                return String.Empty;
            }

            StringBuilder sb = new StringBuilder();
            ColumnExpressionList columnExpressionList = ColumnExpressionList.Create(expression, dataManager);
            // The separator starts empty and becomes ", " after the first name, so nothing
            // precedes the first column.
            string separator = String.Empty;
            foreach (ColumnExpressionParsed parsed in columnExpressionList)
            {
                foreach (QualifiedName columnName in parsed.ColumnNamesQualified)
                {
                    sb.Append(separator);
                    separator = ", ";
                    string unescapedColumnName = columnName.Name;
                    sb.Append(unescapedColumnName);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Checks that the first column named by each parsed expression exists in dataTable,
        /// collecting every missing name. The out list is created first, so callers get an empty
        /// list both when the expression is empty, which returns true, and when all names resolve.
        /// </summary>
        internal static bool ValidateDetailItemsExpression(string detailItemsExpression, DataTable dataTable, DataManager dataManager, out IList<string> unresolvedColumnNames)
        {
            unresolvedColumnNames = new List<string>();
            if (detailItemsExpression.Length == 0)
            {
                return true;
            }

            ColumnExpressionList detailItemsColumnList = ColumnExpressionList.Create(detailItemsExpression, dataManager);
            foreach (ColumnExpressionParsed discernExpression in detailItemsColumnList)
            {
                string discernColumnName = discernExpression.FirstColumnName;
                if (!dataTable.Columns.Contains(discernColumnName))
                {
                    unresolvedColumnNames.Add(discernColumnName);
                }
            }
            return unresolvedColumnNames.Count == 0;
        }

        /// <summary>
        /// Message text: the resource heading on the first line, then each unresolved column on its
        /// own line.
        /// </summary>
        internal static string BuildErrorMessageForDetailItemsExpression(IList<string> unresolvedColumns)
        {
            StringBuilder sb = new StringBuilder(1 + unresolvedColumns.Count);
            sb.AppendLine(Resources.CurvesPropertyPageDataTableDetailItemsExpressionErrorMessage);
            foreach (string unresolvedDiscernColumn in unresolvedColumns)
            {
                sb.AppendLine(unresolvedDiscernColumn);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds a disabled line for the axis with a default expression inside an aggregated
        /// transaction, then shows the line dialog. Only OK enables the line, commits and returns
        /// it; on any other result the handle is disposed without Commit and null is returned.
        /// </summary>
        private ReferenceLineFittingModel AddReferenceLineAndPrompt(ScaleAxis axis)
        {
            using (var tx = axis.BeginAggregatedTransaction("Add new line"))
            {
                var line = this.AddReferenceLine(axis, this.GetDefaultReferenceLineExpression(axis), false);

                using (ReferenceLineFittingModelDialog legacy = new ReferenceLineFittingModelDialog(line))
                {
                    legacy.StartPosition = FormStartPosition.CenterParent;
                    if (legacy.ShowDialog(this) == DialogResult.OK)
                    {
                        line.Enabled = true;
                        tx.Commit();
                        return line;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Default expression for a new line, tried in order: a numeric axis gives "0.5" when
        /// Log10-transformed, else the average over the axis, e.g. "Avg([Y])" for an axis named Y;
        /// a date-time binned axis gives its numeric range's formatted high end; a date, time or
        /// time-span axis gives its column's formatted maximum. Any other axis, or a failed
        /// conversion, returns an empty expression.
        /// </summary>
        private string GetDefaultReferenceLineExpression(ScaleAxis axis)
        {
            string expression = String.Empty;
            if (this.IsNumericAxis(axis))
            {
                if (axis.TransformType == AxisTransformType.Log10)
                {
                    expression = "0.5";
                }
                else
                {
                    expression = "Avg([" + axis.Name + "])";
                }
            }
            else if (!axis.PlotExpression.IsEmpty && axis.PlotExpression.AxisExpressions[0].IsBinByDateTime)
            {
                var rowMapper = axis.RowMapper as ContinuousRowMapper;
                if (rowMapper != null && rowMapper.NumericRange.IsValidRange)
                {
                    object dateTimeObj;
                    if (DataType.TryConvertFromNumeric(rowMapper.NumericRange.High, out dateTimeObj, DataType.DateTime))
                    {
                        return Elteno.Dxp.Data.Expressions.ExpressionUtilities.FormatObjectValue(dateTimeObj);
                    }
                }
            }
            else if (this.IsDateTimeAxis(axis) || this.IsTimeSpanAxis(axis))
            {
                ContinuousRowMapper rowMapper = axis.RowMapper as ContinuousRowMapper;
                if (rowMapper != null && rowMapper.DataColumn != null)
                {
                    DataValue value = rowMapper.DataColumn.RowValues.GetMaxValue();
                    if (value.HasValidValue)
                    {
                        return Elteno.Dxp.Data.Expressions.ExpressionUtilities.FormatObjectValue(value.ValidValue);
                    }
                }
            }

            return expression;
        }

        /// <summary>
        /// Overload used by the average-line buttons: the line is enabled immediately.
        /// </summary>
        private ReferenceLineFittingModel AddReferenceLine(ScaleAxis axis, string expression)
        {
            return AddReferenceLine(axis, expression, true);
        }

        /// <summary>
        /// Creates the line in one transaction. An axis named "Y" gets a horizontal line and any
        /// other name a vertical one; axis transform use is switched off and the enabled flag
        /// applied.
        /// </summary>
        private ReferenceLineFittingModel AddReferenceLine(ScaleAxis axis, string expression, bool enabled)
        {
            ReferenceLineFittingModel line = null;
            this.FittingModels.Transactions.ExecuteTransaction(() =>
            {
                if (axis.Name == "Y")
                {
                    line = this.FittingModels.AddHorizontalLine(expression);
                }
                else
                {
                    line = this.FittingModels.AddVerticalLine(expression);
                }
                line.UseAxisTransform = false;
                line.Enabled = enabled;
                // On a box plot the new line is set to draw in the background.
                if (line.Context.GetAncestor<Visualization>() is BoxPlot)
                {
                    line.Line.IsBackground = true;
                }
            });
            return line;
        }

        /// <summary>
        /// Table-based counterpart of AddReferenceLineAndPrompt: the new line is shown in the form
        /// CreateEditForm picks for its curve, and OK enables, commits and returns it; any other
        /// result returns null without Commit.
        /// </summary>
        private ReferenceLineFittingModel AddReferenceLineFromTableAndPrompt(bool horizontal)
        {
            using (var tx = this.FittingModels.BeginAggregatedTransaction("Add new line"))
            {
                var line = this.AddReferenceLineFromTable(horizontal);

                using (Form form = CreateEditForm(line.Line))
                {
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        line.Enabled = true;
                        tx.Commit();
                        return line;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a disabled table-based line with no table and an empty expression. It is always
        /// created through AddHorizontalLine; IsHorizontal then sets the orientation.
        /// </summary>
        private ReferenceLineFittingModel AddReferenceLineFromTable(bool horizontal)
        {
            ReferenceLineFittingModel line = null;
            this.FittingModels.Transactions.ExecuteTransaction(
                () =>
                {
                    line = this.FittingModels.AddHorizontalLine(null as DataTable, "");
                    line.Enabled = false;
                    line.IsHorizontal = horizontal;
                    if (line.Context.GetAncestor<Visualization>() is BoxPlot)
                    {
                        line.Line.IsBackground = true;
                    }
                });
            return line;
        }

        /// <summary>
        /// Only a Continuous axis with a row mapper has a type; every other case is Undefined,
        /// which makes the three checks below return false. The cast assumes continuous axes
        /// implement IDataAxis.
        /// </summary>
        private static DataType GetAxisDataType(Axis axis)
        {
            if (axis.AxisMode == AxisMode.Continuous)
            {
                ContinuousRowMapper rowMapper = ((IDataAxis)axis).Continuous.RowMapper;
                if (rowMapper != null)
                {
                    return rowMapper.DataType;
                }
            }
            return DataType.Undefined;
        }

        private bool IsNumericAxis(Axis axis)
        {
            return GetAxisDataType(axis).IsNumeric;
        }

        private bool IsDateTimeAxis(Axis axis)
        {
            return GetAxisDataType(axis).IsTime;
        }

        private bool IsTimeSpanAxis(Axis axis)
        {
            return GetAxisDataType(axis) == DataType.TimeSpan;
        }

        /// <summary>
        /// Selects the first root node for the model, whether it is shown as a single-curve node or
        /// a model node; child nodes aren't searched.
        /// </summary>
        private void SelectModelInTreeView(FittingModel fittingModel)
        {
            foreach (TreeNode node in this.treeView.Nodes)
            {
                bool shouldNodeBeSelected = false;
                if (node.Tag is ModelWithOneCurve && fittingModel.Equals(((ModelWithOneCurve)node.Tag).FittingModel))
                {
                    shouldNodeBeSelected = true;
                }
                else if (node.Tag is FittingModel && fittingModel.Equals(node.Tag))
                {
                    shouldNodeBeSelected = true;
                }

                if (shouldNodeBeSelected)
                {
                    this.treeView.SelectedNode = node;
                    break;
                }
            }
        }

        /// <summary>
        /// Selects the first root node whose tag is a T equal to the given object; null input does
        /// nothing and only root nodes are searched.
        /// </summary>
        private void SelectInTreeView<T>(T objectToBeSelected)
        {
            if (objectToBeSelected == null)
            {
                return;
            }
            foreach (TreeNode node in this.treeView.Nodes)
            {
                if (node.Tag is T)
                {
                    if (objectToBeSelected.Equals(node.Tag))
                    {
                        this.treeView.SelectedNode = node;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// True when the selected model splits by color; it dereferences GetSelectedModel's result,
        /// and its callers run only for selections that have a model above them.
        /// </summary>
        private bool SelectedModelHasColorFeatureSelected()
        {
            return (this.GetSelectedModel().IndividualFittingModes & IndividualFittingModes.Color) != IndividualFittingModes.None;
        }

        /// <summary>
        /// Walks up from the selected node to the first node tagged with a model or single-curve
        /// wrapper and returns its model, so a curve or point child resolves to its parent's model.
        /// Null when nothing is selected.
        /// </summary>
        private FittingModel GetSelectedModel()
        {
            TreeNode node = this.treeView.SelectedNode;
            while (node != null && !(node.Tag is FittingModel || node.Tag is ModelWithOneCurve))
            {
                node = node.Parent;
            }

            if (node == null)
            {
                return null;
            }

            if (node.Tag is ModelWithOneCurve)
            {
                return ((ModelWithOneCurve)node.Tag).FittingModel;
            }

            return (FittingModel)node.Tag;
        }

        /// <summary>
        /// The selected curve: a curve child's tag or the curve inside a single-curve node; null
        /// for model nodes with several curves, for points and with no selection.
        /// </summary>
        private ReferenceCurve GetSelectedCurve()
        {
            TreeNode node = this.treeView.SelectedNode;
            if (node != null)
            {
                if (node.Tag is ReferenceCurve)
                {
                    return (ReferenceCurve)node.Tag;
                }
                if (node.Tag is ModelWithOneCurve)
                {
                    return ((ModelWithOneCurve)node.Tag).Curve;
                }
            }

            return null;
        }

        private ReferencePoint GetSelectedPoint()
        {
            return GetSelected<ReferencePoint>();
        }

        /// <summary>
        /// Tag of the selected node as T, or null when nothing is selected or the tag is another
        /// type.
        /// </summary>
        private T GetSelected<T>() where T : class
        {
            TreeNode node = this.treeView.SelectedNode;
            if (node == null)
            {
                return null;
            }
            return node.Tag as T;
        }

        /// <summary>
        /// False when the registry or the factory is missing, or the licence manager rejects the
        /// factory.
        /// </summary>
        private bool IsLicensed(TypeIdentifier typeId)
        {
            if (this.registry != null)
            {
                IFittingModelFactory factory = this.registry.FindFactory(typeId);
                if (factory != null && factory.IsLicensed(this.licenseManager))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the editor for the curve's model: a plain reference line gets its own dialog; a
        /// model type with a registered Form view gets that form; otherwise a registered Control
        /// view, or one of the known editor controls chosen by type id, is wrapped in
        /// RenameReferenceCurveDialog. An unknown type passes a null control, and the last argument
        /// is true when the model has exactly one curve.
        /// </summary>
        private Form CreateEditForm(ReferenceCurve curve)
        {
            FittingModel fittingModel = curve.Context.GetAncestor<FittingModel>();
            if (fittingModel.TypeId == FittingModelTypeIdentifiers.ReferenceLineFittingModel)
            {
                ReferenceLineFittingModel lineModel = (ReferenceLineFittingModel)fittingModel;
                return new ReferenceLineFittingModelDialog(lineModel);
            }
            else
            {
                Elteno.Dxp.Framework.ApplicationModel.ViewRegistry viewRegistry = fittingModel.Context.GetService<Elteno.Dxp.Framework.ApplicationModel.ViewRegistry>();

                if (viewRegistry.LookupViewType(typeof(Form), fittingModel.GetType()) != null)
                {
                    return viewRegistry.CreateView<Form>(fittingModel);
                }

                Control control = null;
                if (viewRegistry.LookupViewType(typeof(Control), fittingModel.GetType()) != null)
                {
                    control = viewRegistry.CreateView<Control>(fittingModel);
                }
                else if (fittingModel.TypeId == FittingModelTypeIdentifiers.ReferenceLineFromTableFittingModel)
                {
                    control = new EditLineFromTableControl((ReferenceLineFittingModel)fittingModel);
                }
                else if (fittingModel.TypeId == FittingModelTypeIdentifiers.ReferenceCurveFittingModel)
                {
                    control = new EditCustomCurveControl((ReferenceCurveFittingModel)fittingModel);
                }
                else if (fittingModel.TypeId == FittingModelTypeIdentifiers.ReferenceCurveFromTableFittingModel)
                {
                    control = new CurveFromDataTableControl((ReferenceCurveFittingModel)fittingModel);
                }
                else if (fittingModel.TypeId == FittingModelTypeIdentifiers.ColumnValuesLine)
                {
                    control = new ColumnValuesLineControl((ColumnValuesLine)fittingModel);
                }

                //ReferenceCurveDialog needed for custom models.
                return new RenameReferenceCurveDialog(curve, control, fittingModel.Curves.Count == 1);
            }
        }

        /// <summary>
        /// Runs the model's results query once and lets the user pick a file and format; the chosen
        /// writer streams the rows into the new file under a progress dialog. Formats are offered
        /// in the order GetOrderDataWriters returns.
        /// </summary>
        private void ExportCurveFitResults(FittingModel fittingModel)
        {
            LicensedDataWriterRegistry registry = fittingModel.Context.GetService<LicensedDataWriterRegistry>();
            IList<DataWriterFactory> dataWriterFactories = registry.GetOrderDataWriters(true);

            DataRowReader reader;
            using (DataSourceConnection conn = fittingModel.GetResultsDataSource().Connect(fittingModel, DataSourcePromptMode.None))
            {
                reader = conn.ExecuteQuery2();

                SaveFileHelper.SaveFileAs(
                    Resources.ProgressTitle_ExportData,
                    GlobalDataWriterRegistry.GetSupportedFileExtensionsFilter(dataWriterFactories),
                    null,
                    null,
                    fittingModel.DisplayName,
                    true,
                    (param) =>
                    {
                        // The filter index is one-based, so index 1 picks dataWriterFactories[0];
                        // the filter string comes from the same list, so positions line up.
                        DataWriterFactory factory = dataWriterFactories[param.FilterIndex - 1];
                        Elteno.Dxp.Data.Export.DataWriter writer = factory.Create(fittingModel);
                        fittingModel.Context.GetService<ProgressService>().ExecuteWithProgress(
                            Resources.ProgressTitle_ExportData,
                            Resources.ProgressDescription_ExportData,
                            () =>
                            {
                                try
                                {
                                    using (FileStream stream = new FileStream(param.Filename, FileMode.Create, FileAccess.Write, FileShare.None))
                                    {
                                        writer.Write(stream, reader);
                                    }
                                }
                                catch (CanceledException)
                                {
                                    // On cancellation the partly written file is deleted; other
                                    // exceptions propagate.
                                    InternalIOUtilities.TryDeleteFile(param.Filename);
                                }
                            });
                    });
            }
        }

        /// <summary>
        /// Turns a user toggle into document changes instead of toggling the node. While IsUpdating
        /// is set, changes made neither by keyboard nor by mouse pass through untouched so a
        /// refresh can write Checked. Every other change is cancelled, the node is remembered, and
        /// the intended state is the opposite of the current one; the document trigger then
        /// refreshes Checked.
        /// </summary>
        private void treeView_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (IsUpdating)
            {
                if (e.Action != TreeViewAction.ByKeyboard && e.Action != TreeViewAction.ByMouse)
                {
                    return;
                }
            }

            this.lastClickedTreeNode = e.Node;

            // Cancelling leaves the node's check as it was until the refresh writes the document's
            // state.
            e.Cancel = true;
            bool check = !e.Node.Checked;
            object tag = e.Node.Tag;
            // Point or curve child: showing it also enables its model, hiding it leaves the model
            // enabled.
            if (tag is ReferencePoint)
            {
                ReferencePoint point = tag as ReferencePoint;
                FittingModel fittingModel = point.Context.GetAncestor<FittingModel>();
                fittingModel.Transactions.ExecuteTransaction(() =>
                {
                    if (check)
                    {
                        fittingModel.Enabled = true;
                    }
                    point.Visible = check;
                });
            }
            else if (tag is ReferenceCurve)
            {
                ReferenceCurve curve = tag as ReferenceCurve;
                FittingModel fittingModel = curve.Context.GetAncestor<FittingModel>();
                fittingModel.Transactions.ExecuteTransaction(() =>
                {
                    if (check)
                    {
                        fittingModel.Enabled = true;
                    }
                    curve.Visible = check;
                });
            }
            else if (tag is ModelWithOneCurve)
            {
                // Single-curve node: the model's enabled flag, its curve and every point follow
                // the check together.
                ModelWithOneCurve modelWithCurve = tag as ModelWithOneCurve;
                ReferenceCurve curve = modelWithCurve.Curve;
                FittingModel fittingModel = modelWithCurve.FittingModel;
                fittingModel.Transactions.ExecuteTransaction(() =>
                {
                    fittingModel.Enabled = check;
                    curve.Visible = check;
                    foreach (ReferencePoint point in fittingModel.Points)
                    {
                        point.Visible = check;
                    }
                });
            }
            else if (tag is FittingModel)
            {
                // Model node: the enabled flag plus every point and every curve follow the check.
                FittingModel fittingModel = (FittingModel)tag;
                fittingModel.Transactions.ExecuteTransaction(() =>
                {
                    fittingModel.Enabled = check;
                    foreach (ReferencePoint point in fittingModel.Points)
                    {
                        point.Visible = check;
                    }
                    foreach (ReferenceCurve curve in fittingModel.Curves)
                    {
                        curve.Visible = check;
                    }
                });
            }
        }

        /// <summary>
        /// Selects the clicked node once its Checked value changes afterwards, which happens when
        /// the refresh writes it; check changes on any other node are ignored here.
        /// </summary>
        private void treeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (this.lastClickedTreeNode == e.Node)
            {
                this.treeView.SelectedNode = e.Node;
                this.lastClickedTreeNode = null;
            }
        }

        /// <summary>
        /// Refreshes buttons and panels for the new selection unless a document update is in
        /// progress; the flag is reset in finally so it can't stay set after an exception.
        /// </summary>
        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            try
            {
                this.isUpdatingFromTreeClick = true;
                this.UpdateButtonsAndSettings();
            }
            finally
            {
                this.isUpdatingFromTreeClick = false;
            }
        }

        /// <summary>
        /// Enables the line submenus per axis before showing the menu below the button: item 0 and
        /// its entries follow whether the Y axis is Continuous, item 1 and its entries whether the
        /// X axis is. Example: a categorical X axis greys out the whole vertical submenu.
        /// </summary>
        private void addButton_Click(object sender, EventArgs e)
        {
            bool addLine = this.YAxis.AxisMode == AxisMode.Continuous;
            // The casts rely on InitializeAddContextMenu placing the two submenus first.
            ToolStripMenuItem horizontalMenu = (ToolStripMenuItem)this.addButtonContextMenu.Items[0];
            horizontalMenu.Enabled = addLine;
            foreach (ToolStripItem item in horizontalMenu.DropDownItems)
            {
                item.Enabled = addLine;
            }
            addLine = this.XAxis.AxisMode == AxisMode.Continuous;
            ToolStripMenuItem verticalMenu = (ToolStripMenuItem)this.addButtonContextMenu.Items[1];
            verticalMenu.Enabled = addLine;
            foreach (ToolStripItem item in verticalMenu.DropDownItems)
            {
                item.Enabled = addLine;
            }

            this.addButtonContextMenu.Show(this.addButton, new Point(0, this.addButton.Height));
        }

        /// <summary>
        /// Edits the selection inside an aggregated transaction. For a single-curve node or model
        /// node the model's curves are hidden while the editor is open and restored on OK; curves
        /// the dialog added become visible. A curve child gets only the rename dialog. Nothing is
        /// committed unless the dialog returns OK.
        /// </summary>
        private void editButton_Click(object sender, EventArgs e)
        {
            TreeNode node = this.treeView.SelectedNode;
            if (node == null)
            {
                return;
            }

            object tag = node.Tag;
            ModelWithOneCurve modelWithOneCurve = tag as ModelWithOneCurve;
            FittingModel fittingModel = tag as FittingModel;
            ReferenceCurve curve = tag as ReferenceCurve;

            if (modelWithOneCurve != null)
            {
                ReferenceCurve referenceCurve = modelWithOneCurve.Curve;
                using (AggregatedTransactionHandle tx = referenceCurve.BeginAggregatedTransaction("Edit item"))
                {
                    bool originallyVisible = referenceCurve.Visible;
                    // The curve is hidden while the dialog is open and shown again, with its
                    // earlier visibility, only on OK.
                    referenceCurve.Visible = false;
                    using (Form form = CreateEditForm(referenceCurve))
                    {
                        if (form.ShowDialog(this) == DialogResult.OK)
                        {
                            referenceCurve.Visible = originallyVisible;
                            tx.Commit();
                        }
                    }
                }
            }
            else if (fittingModel != null)
            {
                // A model node whose model has no curves has no editor target, so nothing happens.
                ReferenceCurve referenceCurve = fittingModel.Curves.Count > 0 ? fittingModel.Curves[0] : null;
                if (referenceCurve != null)
                {
                    using (AggregatedTransactionHandle tx = referenceCurve.BeginAggregatedTransaction("Edit item"))
                    {
                        // Visibilities are recorded before hiding so OK can restore them; a curve
                        // missing from the dictionary afterwards was created by the dialog and is
                        // made visible.
                        Dictionary<ReferenceCurve, bool> originalVisibilities = new Dictionary<ReferenceCurve, bool>();
                        foreach (ReferenceCurve curveInModel in fittingModel.Curves)
                        {
                            originalVisibilities.Add(curveInModel, curveInModel.Visible);
                            curveInModel.Visible = false;
                        }

                        using (Form form = CreateEditForm(referenceCurve))
                        {
                            if (form.ShowDialog(this) == DialogResult.OK)
                            {
                                foreach (ReferenceCurve curveInModel in fittingModel.Curves)
                                {
                                    bool originalVisibility;
                                    if (originalVisibilities.TryGetValue(curveInModel, out originalVisibility))
                                    {
                                        curveInModel.Visible = originalVisibility;
                                    }
                                    else
                                    {
                                        curveInModel.Visible = true;
                                    }
                                }
                                tx.Commit();
                            }
                        }
                    }
                }
            }
            else if (curve != null)
            {
                using (AggregatedTransactionHandle tx = curve.BeginAggregatedTransaction("Edit item"))
                {
                    using (Form form = new RenameReferenceCurveDialog(curve, null, true))
                    {
                        if (form.ShowDialog(this) == DialogResult.OK)
                        {
                            tx.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the model of the selection, so selecting a curve or point removes its whole
        /// model.
        /// </summary>
        private void removeButton_Click(object sender, EventArgs e)
        {
            FittingModel selectedModel = GetSelectedModel();
            if (selectedModel != null)
            {
                this.FittingModels.Remove(selectedModel);
            }
        }

        /// <summary>
        /// Re-enables Export each time, then disables it for a single-curve node whose model is a
        /// ReferenceCurveFittingModel or whose curve fails CurveIsVisual, or for a forecast model
        /// node, before showing the menu below the button. With no selection the menu isn't shown.
        /// </summary>
        private void moreButton_Click(object sender, EventArgs e)
        {
            TreeNode node = this.treeView.SelectedNode;
            if (node != null)
            {
                // Index 1 relies on Duplicate being added first in InitializeMoreContextMenu.
                ToolStripItem exportItem = this.moreButtonContextMenu.Items[1];
                exportItem.Enabled = true;

                object selectedTag = node.Tag;
                ModelWithOneCurve nodeWithCurve = selectedTag as ModelWithOneCurve;
                if (nodeWithCurve != null)
                {
                    if (nodeWithCurve.FittingModel is ReferenceCurveFittingModel || !nodeWithCurve.Curve.CurveIsVisual())
                    {
                        exportItem.Enabled = false;
                    }
                }
                else if (selectedTag is ForecastHoltWintersFittingModel)
                {
                    exportItem.Enabled = false;
                }

                this.moreButtonContextMenu.Show(this.moreButton, new Point(0, this.moreButton.Height));
            }
        }

        /// <summary>
        /// Creates a model of the clicked type inside one aggregated transaction, opens its editor,
        /// and on OK enables it, commits and selects it; on any other result model is set to null
        /// so nothing is selected.
        /// </summary>
        private void addCurveContextItem_Click(object sender, EventArgs e)
        {
            // Factory entries carry their TypeIdentifier in Tag, set by AddDropDownItem.
            TypeIdentifier typeId = (TypeIdentifier)((ToolStripItem)sender).Tag;

            FittingModel model = null;
            using (AggregatedTransactionHandle tx = this.FittingModels.BeginAggregatedTransaction("Edit item"))
            {
                model = this.FittingModels.AddNew(typeId, false);

                ForecastHoltWintersFittingModel holtWintersModel = model as ForecastHoltWintersFittingModel;

                if (holtWintersModel != null)
                {
                    // Holt-Winters defaults: an automatic frequency becomes the number of points
                    // ahead and turns on seasonality when above 1, e.g. 12 gives 12 points ahead
                    // and seasonal; no frequency turns automatic frequency off.
                    holtWintersModel.Transactions.ExecuteInvisibleTransaction((() =>
                    {
                        int? freq = holtWintersModel.GetAutomaticFrequency();
                        if (freq.HasValue)
                        {
                            holtWintersModel.TimePointsAhead = freq.Value;
                            if (freq.Value > 1)
                            {
                                holtWintersModel.UseSeasonal = true;
                            }
                        }
                        else
                        {
                            holtWintersModel.AutomaticFrequency = false;
                        }

                        // On combination charts only the Color, Trellis and Shape bits are kept;
                        // any other split mode, such as Line, is cleared.
                        if (this.FittingModels.Context.GetAncestor<Visualization>() is CombinationChart)
                        {
                            holtWintersModel.IndividualFittingModes &= IndividualFittingModes.Color | IndividualFittingModes.Trellis | IndividualFittingModes.Shape;
                        }
                    }));
                }

                // The editor opens for the first curve, so a newly added model needs at least one.
                ReferenceCurve referenceCurve = model.Curves[0];

                using (Form form = CreateEditForm(referenceCurve))
                {
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        model.Enabled = true;
                        tx.Commit();
                    }
                    else
                    {
                        model = null;
                    }
                }
            }

            if (model != null)
            {
                this.SelectModelInTreeView(model);
            }
        }

        /// <summary>
        /// Duplicates the model of the selection; without a model nothing happens.
        /// </summary>
        private void duplicateContextItem_Click(object sender, EventArgs e)
        {
            FittingModel selectedModel = GetSelectedModel();
            if (selectedModel != null)
            {
                this.FittingModels.AddDuplicate(selectedModel);
            }
        }

        /// <summary>
        /// Exports the model of the selection inside an aggregated transaction; the More button is
        /// enabled only when a single-curve node or model node of a licensed type is selected.
        /// </summary>
        private void exportContextItem_Click(object sender, EventArgs e)
        {
            FittingModel selectedModel = GetSelectedModel();
            using (selectedModel.BeginAggregatedTransaction("Export Curve Fit Result"))
            {
                ExportCurveFitResults(selectedModel);
            }
        }

        /// <summary>
        /// Prompts for a new line on the X axis and selects its node when the dialog is confirmed.
        /// </summary>
        private void straightLineX_Click(object sender, EventArgs e)
        {
            ReferenceLineFittingModel referenceLine = this.AddReferenceLineAndPrompt(this.XAxis);
            if (referenceLine != null)
            {
                this.SelectModelInTreeView(referenceLine);
            }
        }

        /// <summary>
        /// Prompts for a new line on the Y axis and selects its node when the dialog is confirmed.
        /// </summary>
        private void straightLineY_Click(object sender, EventArgs e)
        {
            ReferenceLineFittingModel referenceLine = this.AddReferenceLineAndPrompt(this.YAxis);
            if (referenceLine != null)
            {
                this.SelectModelInTreeView(referenceLine);
            }
        }

        /// <summary>
        /// Adds three lines on the X axis in one transaction, the mean at width 3 and mean minus
        /// and plus one standard deviation as dashed width-2 lines, then selects the mean line's
        /// model.
        /// </summary>
        private void averageLineX_Click(object sender, EventArgs e)
        {
            ScaleAxis theAxis = this.XAxis;
            ReferenceLineFittingModel selectedLine = null;
            theAxis.Transactions.ExecuteTransaction(() =>
                {
                    ReferenceLineFittingModel average = this.AddReferenceLine(theAxis, "Avg([X])");
                    average.Line.Width = 3;
                    ReferenceLineFittingModel lowAverage = this.AddReferenceLine(theAxis, "Avg([X]) - 1.0*StdDev([X])");
                    lowAverage.Line.Width = 2;
                    lowAverage.Line.LineStyle = LineStyle.Dash;
                    ReferenceLineFittingModel highAverage = this.AddReferenceLine(theAxis, "Avg([X]) + 1.0*StdDev([X])");
                    highAverage.Line.Width = 2;
                    highAverage.Line.LineStyle = LineStyle.Dash;
                    selectedLine = average;
                });
            this.SelectModelInTreeView(selectedLine);
        }

        /// <summary>
        /// Y counterpart: the same three expressions over [Y] in one transaction, then
        /// SelectInTreeView for the mean line.
        /// </summary>
        private void averageLineY_Click(object sender, EventArgs e)
        {
            ScaleAxis theAxis = this.YAxis;
            ReferenceLineFittingModel selectedLine = null;
            theAxis.Transactions.ExecuteTransaction(() =>
                {
                    ReferenceLineFittingModel average = this.AddReferenceLine(theAxis, "Avg([Y])");
                    average.Line.Width = 3;
                    ReferenceLineFittingModel lowAverage = this.AddReferenceLine(theAxis, "Avg([Y]) - 1.0*StdDev([Y])");
                    lowAverage.Line.Width = 2;
                    lowAverage.Line.LineStyle = LineStyle.Dash;
                    ReferenceLineFittingModel highAverage = this.AddReferenceLine(theAxis, "Avg([Y]) + 1.0*StdDev([Y])");
                    highAverage.Line.Width = 2;
                    highAverage.Line.LineStyle = LineStyle.Dash;
                    selectedLine = average;
                });
            this.SelectInTreeView(selectedLine);
        }

        /// <summary>
        /// Table-based line with IsHorizontal false; selected when confirmed.
        /// </summary>
        private void straightLineTableX_Click(object sender, EventArgs e)
        {
            ReferenceLineFittingModel referenceLine = this.AddReferenceLineFromTableAndPrompt(false);
            if (referenceLine != null)
            {
                this.SelectModelInTreeView(referenceLine);
            }
        }

        /// <summary>
        /// Table-based line with IsHorizontal true; selected when confirmed.
        /// </summary>
        private void straightLineTableY_Click(object sender, EventArgs e)
        {
            ReferenceLineFittingModel referenceLine = this.AddReferenceLineFromTableAndPrompt(true);
            if (referenceLine != null)
            {
                this.SelectModelInTreeView(referenceLine);
            }
        }

        /// <summary>
        /// Like each settings handler below, this returns while the page fills controls, otherwise
        /// it writes one control value to the selected curve.
        /// </summary>
        private void curveColorComboBox_ColorChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            this.GetSelectedCurve().ColorInfo = this.curveColorComboBox.ColorInfo;
        }

        private void curveLineStyleComboBox_LineStyleChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            this.GetSelectedCurve().LineStyle = this.curveLineStyleComboBox.LineStyle;
        }

        private void curveWidth_ValueChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            this.GetSelectedCurve().Width = (int)this.curveWidth.Value;
        }

        /// <summary>
        /// Index 1 means background, matching InitializeCurveSettings.
        /// </summary>
        private void curvePlacement_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            this.GetSelectedCurve().IsBackground = this.curvePlacement.SelectedIndex == 1;
        }

        /// <summary>
        /// Opens the label and tooltip editor for the selected curve.
        /// </summary>
        private void curveLabelAndTooltipButton_Click(object sender, EventArgs e)
        {
            ReferenceCurve selectedCurve = this.GetSelectedCurve();
            ReferenceItemDetailsDialog.EditDetails(this, selectedCurve);
        }

        /// <summary>
        /// A fresh key per focus entry, so all Scroll events until focus enters a trackbar again
        /// share one sticky transaction key.
        /// </summary>
        private void curveTransparency_Enter(object sender, EventArgs e)
        {
            this.stickyGuid = System.Guid.NewGuid();
        }

        /// <summary>
        /// The 0..255 value is scaled back to a fraction, e.g. 51 becomes 0.2, and written as a
        /// sticky transaction keyed by stickyGuid.
        /// </summary>
        private void curveTransparency_Scroll(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            this.FittingModels.Transactions.ExecuteStickyTransaction(this.stickyGuid,
                () => this.GetSelectedCurve().Transparency = this.curveTransparency.Value / 255f
            );
        }

        /// <summary>
        /// Writes the checkbox to the selected curve's AffectAxisRanges.
        /// </summary>
        private void curveIncludedInAxisRangeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            ReferenceCurve selectedCurve = this.GetSelectedCurve();
            selectedCurve.AffectAxisRanges = this.curveIncludedInAxisRangeCheckBox.Checked;
        }

        /// <summary>
        /// Switches the selected model's update mode under a progress dialog; cancellation is
        /// swallowed, and without a progress service nothing changes.
        /// </summary>
        private void modelManualUpdateCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            FittingModel model = this.GetSelectedModel();
            ProgressService progress = this.FittingModels.Context.GetService<ProgressService>();
            if (progress != null)
            {
                try
                {
                    progress.ExecuteWithProgress(
                        Resources.CurvesPropertyDialogTitle,
                        Resources.CurveFittingChangingUpdateMode,
                        () =>
                        {
                            model.ManualUpdate = this.modelManualUpdateCheckbox.Checked;
                        });
                }
                catch (CanceledException) { }
            }
        }

        /// <summary>
        /// Recomputes the selected model's fit under a progress dialog; cancellation is swallowed,
        /// and without a progress service no update runs.
        /// </summary>
        private void modelManualUpdateButton_Click(object sender, EventArgs e)
        {
            FittingModel model = this.GetSelectedModel();
            ProgressService progress = this.FittingModels.Context.GetService<ProgressService>();
            if (progress != null)
            {
                try
                {
                    progress.ExecuteWithProgress(
                        Resources.CurvesPropertyDialogTitle,
                        Resources.CurveFittingUpdatingCurveFits,
                        () =>
                        {
                            model.Update();
                        });
                }
                catch (CanceledException) { }
            }
        }

        /// <summary>
        /// Shared by the three split checkboxes: builds the whole mode set from all three, e.g.
        /// color and extra checked on a line chart give Color|Line, and replaces the model's modes
        /// with it.
        /// </summary>
        private void modelFeature_CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            IndividualFittingModes modelForThis = IndividualFittingModes.None;
            modelForThis = IndividualFittingModes.None;
            if (this.modelColorFeature.Checked)
            {
                modelForThis |= IndividualFittingModes.Color;
            }
            if (this.modelTrellisFeature.Checked)
            {
                modelForThis |= IndividualFittingModes.Trellis;
            }
            if (this.modelExtraFeature.Checked)
            {
                modelForThis |= this.extraFittingMode;
            }
            this.GetSelectedModel().IndividualFittingModes = modelForThis;
        }

        /// <summary>
        /// Point handlers mirror the curve ones: each returns during updates and writes one control
        /// value to the selected point.
        /// </summary>
        private void pointColorComboBox_ColorChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            this.GetSelectedPoint().ColorInfo = this.pointColorComboBox.ColorInfo;
        }

        private void pointShapeComboBox_ShapeChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            this.GetSelectedPoint().MarkerShape = this.pointShapeComboBox.MarkerShape;
        }

        private void pointPlacement_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            // Index 1 means background, matching InitializePointSettings.
            this.GetSelectedPoint().IsBackground = this.pointPlacement.SelectedIndex == 1;
        }

        /// <summary>
        /// Opens the label and tooltip editor for the selected point.
        /// </summary>
        private void pointLabelAndTooltipButton_Click(object sender, EventArgs e)
        {
            ReferencePoint selectedPoint = this.GetSelectedPoint();
            ReferenceItemDetailsDialog.EditDetails(this, selectedPoint);
        }

        /// <summary>
        /// New sticky key each time the size trackbar gains focus.
        /// </summary>
        private void pointSize_Enter(object sender, EventArgs e)
        {
            this.stickyGuid = System.Guid.NewGuid();
        }

        /// <summary>
        /// Converts the trackbar position back to a relative size within its 0..1000 range and
        /// writes it to the point as a sticky transaction.
        /// </summary>
        private void pointSize_Scroll(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            ReferencePoint referencePoint = this.GetSelectedPoint();

            referencePoint.Transactions.ExecuteStickyTransaction(this.stickyGuid,
                () => referencePoint.Size = (float)(SizeUtilities.TrackBarValueToRelativeSize(this.pointSize.Minimum, this.pointSize.Maximum, this.pointSize.Value))
            );
        }

        /// <summary>
        /// New sticky key each time the point transparency trackbar gains focus.
        /// </summary>
        private void pointTransparency_Enter(object sender, EventArgs e)
        {
            this.stickyGuid = System.Guid.NewGuid();
        }

        /// <summary>
        /// The 0..255 value is scaled to a fraction as for curves, under the shared sticky key.
        /// </summary>
        private void pointTransparency_Scroll(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            this.FittingModels.Transactions.ExecuteStickyTransaction(this.stickyGuid,
                () => this.GetSelectedPoint().Transparency = this.pointTransparency.Value / 255f
            );
        }

        /// <summary>
        /// Writes AffectAxisRanges only when it differs from the checkbox.
        /// </summary>
        private void pointAdjustZooming_CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingFromTreeClick)
            {
                return;
            }

            ReferencePoint reference = this.GetSelectedPoint();
            if (reference.AffectAxisRanges != this.pointAdjustZooming.Checked)
            {
                reference.AffectAxisRanges = this.pointAdjustZooming.Checked;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer container, disposed in Dispose; it owns the two context menus.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label visibleLinesAndCurves;
        /// <summary>
        /// Check boxes are on, so BeforeCheck and AfterCheck carry visibility toggles, and
        /// HideSelection is off so the selection stays shown without focus.
        /// </summary>
        private TreeViewWithoutDoubleClick treeView;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button moreButton;
        private System.Windows.Forms.Button editButton;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.ContextMenuStrip addButtonContextMenu;
        private System.Windows.Forms.GroupBox settingsGroupBox;
        private System.Windows.Forms.Panel curveSettingsPanel;
        private System.Windows.Forms.Label curveTransparencyLabel;
        private System.Windows.Forms.ComboBox curvePlacement;
        private System.Windows.Forms.Label curvePlacementLabel;
        /// <summary>
        /// Width spinner limited to 1..6 by the designer.
        /// </summary>
        private System.Windows.Forms.NumericUpDown curveWidth;
        private LineStyleComboBox curveLineStyleComboBox;
        private ColorComboBox curveColorComboBox;
        private System.Windows.Forms.Label curveStyleLabel;
        /// <summary>
        /// Transparency trackbar with range 0..255.
        /// </summary>
        private System.Windows.Forms.TrackBar curveTransparency;
        private System.Windows.Forms.Panel modelSettingsPanel;
        private System.Windows.Forms.Button curveLabelAndTooltipButton;
        private System.Windows.Forms.Button modelManualUpdateButton;
        private System.Windows.Forms.CheckBox modelManualUpdateCheckbox;
        /// <summary>
        /// Third split option; its text and meaning are set by InitializeExtraFittingMode.
        /// </summary>
        private System.Windows.Forms.CheckBox modelExtraFeature;
        private System.Windows.Forms.CheckBox modelTrellisFeature;
        private System.Windows.Forms.Label modelSplitCurveBy;
        private System.Windows.Forms.CheckBox modelColorFeature;
        private System.Windows.Forms.Panel pointSettingsPanel;
        private System.Windows.Forms.Label pointStyleLabel;
        /// <summary>
        /// Point size trackbar with range 0..1000.
        /// </summary>
        private System.Windows.Forms.TrackBar pointSize;
        private System.Windows.Forms.Label pointSizeLabel;
        private ShapeComboBox pointShapeComboBox;
        private ColorComboBox pointColorComboBox;
        private System.Windows.Forms.Label pointTransparencyLabel;
        private System.Windows.Forms.TrackBar pointTransparency;
        private System.Windows.Forms.ComboBox pointPlacement;
        private System.Windows.Forms.Label pointPlacementLabel;
        private System.Windows.Forms.Button pointLabelAndTooltipButton;
        private System.Windows.Forms.CheckBox pointAdjustZooming;
        private System.Windows.Forms.CheckBox curveIncludedInAxisRangeCheckBox;
        private System.Windows.Forms.ContextMenuStrip moreButtonContextMenu;

        /// <summary>
        /// Creates the controls, applies the resources for each one and wires each control event to
        /// its handler; the three settings panels are added to the page here and moved into the
        /// group box later by InitializeSettingsPanel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CurvesPropertyPage));
            this.visibleLinesAndCurves = new System.Windows.Forms.Label();
            this.treeView = new TreeViewWithoutDoubleClick();
            this.addButton = new System.Windows.Forms.Button();
            this.moreButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.addButtonContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.settingsGroupBox = new System.Windows.Forms.GroupBox();
            this.modelSettingsPanel = new System.Windows.Forms.Panel();
            this.modelExtraFeature = new System.Windows.Forms.CheckBox();
            this.modelTrellisFeature = new System.Windows.Forms.CheckBox();
            this.modelSplitCurveBy = new System.Windows.Forms.Label();
            this.modelColorFeature = new System.Windows.Forms.CheckBox();
            this.modelManualUpdateButton = new System.Windows.Forms.Button();
            this.modelManualUpdateCheckbox = new System.Windows.Forms.CheckBox();
            this.curveIncludedInAxisRangeCheckBox = new System.Windows.Forms.CheckBox();
            this.curveSettingsPanel = new System.Windows.Forms.Panel();
            this.curveLabelAndTooltipButton = new System.Windows.Forms.Button();
            this.curveTransparencyLabel = new System.Windows.Forms.Label();
            this.curvePlacement = new System.Windows.Forms.ComboBox();
            this.curvePlacementLabel = new System.Windows.Forms.Label();
            this.curveWidth = new System.Windows.Forms.NumericUpDown();
            this.curveLineStyleComboBox = new LineStyleComboBox();
            this.curveColorComboBox = new ColorComboBox();
            this.curveStyleLabel = new System.Windows.Forms.Label();
            this.curveTransparency = new System.Windows.Forms.TrackBar();
            this.pointSettingsPanel = new System.Windows.Forms.Panel();
            this.pointAdjustZooming = new System.Windows.Forms.CheckBox();
            this.pointLabelAndTooltipButton = new System.Windows.Forms.Button();
            this.pointTransparencyLabel = new System.Windows.Forms.Label();
            this.pointTransparency = new System.Windows.Forms.TrackBar();
            this.pointPlacement = new System.Windows.Forms.ComboBox();
            this.pointPlacementLabel = new System.Windows.Forms.Label();
            this.pointSize = new System.Windows.Forms.TrackBar();
            this.pointSizeLabel = new System.Windows.Forms.Label();
            this.pointShapeComboBox = new ShapeComboBox();
            this.pointColorComboBox = new ColorComboBox();
            this.pointStyleLabel = new System.Windows.Forms.Label();
            this.moreButtonContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.modelSettingsPanel.SuspendLayout();
            this.curveSettingsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.curveWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.curveTransparency)).BeginInit();
            this.pointSettingsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pointTransparency)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pointSize)).BeginInit();
            this.SuspendLayout();
            // 
            // visibleLinesAndCurves
            // 
            resources.ApplyResources(this.visibleLinesAndCurves, "visibleLinesAndCurves");
            this.visibleLinesAndCurves.Name = "visibleLinesAndCurves";
            // 
            // treeView
            // 
            resources.ApplyResources(this.treeView, "treeView");
            this.treeView.CheckBoxes = true;
            this.treeView.HideSelection = false;
            this.treeView.Name = "treeView";
            this.treeView.ShowLines = false;
            this.treeView.ShowPlusMinus = false;
            this.treeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterCheck);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            this.treeView.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeCheck);
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Image = Resources.ArrowDown;
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // moreButton
            // 
            resources.ApplyResources(this.moreButton, "moreButton");
            this.moreButton.Image = Resources.ArrowDown;
            this.moreButton.Name = "moreButton";
            this.moreButton.UseVisualStyleBackColor = true;
            this.moreButton.Click += new System.EventHandler(this.moreButton_Click);
            // 
            // editButton
            // 
            resources.ApplyResources(this.editButton, "editButton");
            this.editButton.Name = "editButton";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // addButtonContextMenu
            // 
            this.addButtonContextMenu.Name = "addButtonContextMenu";
            resources.ApplyResources(this.addButtonContextMenu, "addButtonContextMenu");
            // 
            // settingsGroupBox
            // 
            resources.ApplyResources(this.settingsGroupBox, "settingsGroupBox");
            this.settingsGroupBox.Name = "settingsGroupBox";
            this.settingsGroupBox.TabStop = false;
            // 
            // modelSettingsPanel
            // 
            resources.ApplyResources(this.modelSettingsPanel, "modelSettingsPanel");
            this.modelSettingsPanel.Controls.Add(this.modelExtraFeature);
            this.modelSettingsPanel.Controls.Add(this.modelTrellisFeature);
            this.modelSettingsPanel.Controls.Add(this.modelSplitCurveBy);
            this.modelSettingsPanel.Controls.Add(this.modelColorFeature);
            this.modelSettingsPanel.Controls.Add(this.modelManualUpdateButton);
            this.modelSettingsPanel.Controls.Add(this.modelManualUpdateCheckbox);
            this.modelSettingsPanel.Name = "modelSettingsPanel";
            // 
            // modelExtraFeature
            // 
            resources.ApplyResources(this.modelExtraFeature, "modelExtraFeature");
            this.modelExtraFeature.Name = "modelExtraFeature";
            this.modelExtraFeature.UseVisualStyleBackColor = true;
            this.modelExtraFeature.CheckedChanged += new System.EventHandler(this.modelFeature_CheckedChanged);
            // 
            // modelTrellisFeature
            // 
            resources.ApplyResources(this.modelTrellisFeature, "modelTrellisFeature");
            this.modelTrellisFeature.Name = "modelTrellisFeature";
            this.modelTrellisFeature.UseVisualStyleBackColor = true;
            this.modelTrellisFeature.CheckedChanged += new System.EventHandler(this.modelFeature_CheckedChanged);
            // 
            // modelSplitCurveBy
            // 
            resources.ApplyResources(this.modelSplitCurveBy, "modelSplitCurveBy");
            this.modelSplitCurveBy.Name = "modelSplitCurveBy";
            // 
            // modelColorFeature
            // 
            resources.ApplyResources(this.modelColorFeature, "modelColorFeature");
            this.modelColorFeature.Name = "modelColorFeature";
            this.modelColorFeature.UseVisualStyleBackColor = true;
            this.modelColorFeature.CheckedChanged += new System.EventHandler(this.modelFeature_CheckedChanged);
            // 
            // modelManualUpdateButton
            // 
            resources.ApplyResources(this.modelManualUpdateButton, "modelManualUpdateButton");
            this.modelManualUpdateButton.Name = "modelManualUpdateButton";
            this.modelManualUpdateButton.UseVisualStyleBackColor = true;
            this.modelManualUpdateButton.Click += new System.EventHandler(this.modelManualUpdateButton_Click);
            // 
            // modelManualUpdateCheckbox
            // 
            resources.ApplyResources(this.modelManualUpdateCheckbox, "modelManualUpdateCheckbox");
            this.modelManualUpdateCheckbox.Name = "modelManualUpdateCheckbox";
            this.modelManualUpdateCheckbox.UseVisualStyleBackColor = true;
            this.modelManualUpdateCheckbox.CheckedChanged += new System.EventHandler(this.modelManualUpdateCheckbox_CheckedChanged);
            // 
            // curveIncludedInAxisRangeCheckBox
            // 
            resources.ApplyResources(this.curveIncludedInAxisRangeCheckBox, "curveIncludedInAxisRangeCheckBox");
            this.curveIncludedInAxisRangeCheckBox.Name = "curveIncludedInAxisRangeCheckBox";
            this.curveIncludedInAxisRangeCheckBox.UseVisualStyleBackColor = true;
            this.curveIncludedInAxisRangeCheckBox.CheckedChanged += new System.EventHandler(this.curveIncludedInAxisRangeCheckBox_CheckedChanged);
            // 
            // curveSettingsPanel
            // 
            resources.ApplyResources(this.curveSettingsPanel, "curveSettingsPanel");
            this.curveSettingsPanel.Controls.Add(this.curveIncludedInAxisRangeCheckBox);
            this.curveSettingsPanel.Controls.Add(this.curveLabelAndTooltipButton);
            this.curveSettingsPanel.Controls.Add(this.curveTransparencyLabel);
            this.curveSettingsPanel.Controls.Add(this.curvePlacement);
            this.curveSettingsPanel.Controls.Add(this.curvePlacementLabel);
            this.curveSettingsPanel.Controls.Add(this.curveWidth);
            this.curveSettingsPanel.Controls.Add(this.curveLineStyleComboBox);
            this.curveSettingsPanel.Controls.Add(this.curveColorComboBox);
            this.curveSettingsPanel.Controls.Add(this.curveStyleLabel);
            this.curveSettingsPanel.Controls.Add(this.curveTransparency);
            this.curveSettingsPanel.Name = "curveSettingsPanel";
            // 
            // curveLabelAndTooltipButton
            // 
            resources.ApplyResources(this.curveLabelAndTooltipButton, "curveLabelAndTooltipButton");
            this.curveLabelAndTooltipButton.Name = "curveLabelAndTooltipButton";
            this.curveLabelAndTooltipButton.UseVisualStyleBackColor = true;
            this.curveLabelAndTooltipButton.Click += new System.EventHandler(this.curveLabelAndTooltipButton_Click);
            // 
            // curveTransparencyLabel
            // 
            resources.ApplyResources(this.curveTransparencyLabel, "curveTransparencyLabel");
            this.curveTransparencyLabel.Name = "curveTransparencyLabel";
            // 
            // curvePlacement
            // 
            this.curvePlacement.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.curvePlacement.FormattingEnabled = true;
            resources.ApplyResources(this.curvePlacement, "curvePlacement");
            this.curvePlacement.Name = "curvePlacement";
            this.curvePlacement.SelectedIndexChanged += new System.EventHandler(this.curvePlacement_SelectedIndexChanged);
            // 
            // curvePlacementLabel
            // 
            resources.ApplyResources(this.curvePlacementLabel, "curvePlacementLabel");
            this.curvePlacementLabel.Name = "curvePlacementLabel";
            // 
            // curveWidth
            // 
            resources.ApplyResources(this.curveWidth, "curveWidth");
            this.curveWidth.Maximum = new decimal(new int[] { 6, 0, 0, 0 });
            this.curveWidth.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.curveWidth.Name = "curveWidth";
            this.curveWidth.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.curveWidth.ValueChanged += new System.EventHandler(this.curveWidth_ValueChanged);
            // 
            // curveLineStyleComboBox
            // 
            this.curveLineStyleComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.curveLineStyleComboBox.DropDownHeight = 1;
            this.curveLineStyleComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.curveLineStyleComboBox.DropDownWidth = 1;
            this.curveLineStyleComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.curveLineStyleComboBox, "curveLineStyleComboBox");
            this.curveLineStyleComboBox.Name = "curveLineStyleComboBox";
            this.curveLineStyleComboBox.LineStyleChanged += new System.EventHandler(this.curveLineStyleComboBox_LineStyleChanged);
            // 
            // curveColorComboBox
            // 
            this.curveColorComboBox.Color = System.Drawing.Color.Empty;
            this.curveColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.curveColorComboBox.DropDownHeight = 1;
            this.curveColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.curveColorComboBox.DropDownWidth = 1;
            this.curveColorComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.curveColorComboBox, "curveColorComboBox");
            this.curveColorComboBox.Name = "curveColorComboBox";
            this.curveColorComboBox.ColorChanged += new System.EventHandler(this.curveColorComboBox_ColorChanged);
            // 
            // curveStyleLabel
            // 
            resources.ApplyResources(this.curveStyleLabel, "curveStyleLabel");
            this.curveStyleLabel.Name = "curveStyleLabel";
            // 
            // curveTransparency
            // 
            resources.ApplyResources(this.curveTransparency, "curveTransparency");
            this.curveTransparency.LargeChange = 10;
            this.curveTransparency.Maximum = 255;
            this.curveTransparency.Name = "curveTransparency";
            this.curveTransparency.TickStyle = System.Windows.Forms.TickStyle.None;
            this.curveTransparency.Scroll += new System.EventHandler(this.curveTransparency_Scroll);
            this.curveTransparency.Enter += new System.EventHandler(this.curveTransparency_Enter);
            // 
            // pointSettingsPanel
            // 
            resources.ApplyResources(this.pointSettingsPanel, "pointSettingsPanel");
            this.pointSettingsPanel.Controls.Add(this.pointAdjustZooming);
            this.pointSettingsPanel.Controls.Add(this.pointLabelAndTooltipButton);
            this.pointSettingsPanel.Controls.Add(this.pointTransparencyLabel);
            this.pointSettingsPanel.Controls.Add(this.pointTransparency);
            this.pointSettingsPanel.Controls.Add(this.pointPlacement);
            this.pointSettingsPanel.Controls.Add(this.pointPlacementLabel);
            this.pointSettingsPanel.Controls.Add(this.pointSize);
            this.pointSettingsPanel.Controls.Add(this.pointSizeLabel);
            this.pointSettingsPanel.Controls.Add(this.pointShapeComboBox);
            this.pointSettingsPanel.Controls.Add(this.pointColorComboBox);
            this.pointSettingsPanel.Controls.Add(this.pointStyleLabel);
            this.pointSettingsPanel.Name = "pointSettingsPanel";
            // 
            // pointAdjustZooming
            // 
            resources.ApplyResources(this.pointAdjustZooming, "pointAdjustZooming");
            this.pointAdjustZooming.Name = "pointAdjustZooming";
            this.pointAdjustZooming.UseVisualStyleBackColor = true;
            this.pointAdjustZooming.CheckedChanged += new System.EventHandler(this.pointAdjustZooming_CheckedChanged);
            // 
            // pointLabelAndTooltipButton
            // 
            resources.ApplyResources(this.pointLabelAndTooltipButton, "pointLabelAndTooltipButton");
            this.pointLabelAndTooltipButton.Name = "pointLabelAndTooltipButton";
            this.pointLabelAndTooltipButton.UseVisualStyleBackColor = true;
            this.pointLabelAndTooltipButton.Click += new System.EventHandler(this.pointLabelAndTooltipButton_Click);
            // 
            // pointTransparencyLabel
            // 
            resources.ApplyResources(this.pointTransparencyLabel, "pointTransparencyLabel");
            this.pointTransparencyLabel.Name = "pointTransparencyLabel";
            // 
            // pointTransparency
            // 
            resources.ApplyResources(this.pointTransparency, "pointTransparency");
            this.pointTransparency.LargeChange = 10;
            this.pointTransparency.Maximum = 255;
            this.pointTransparency.Name = "pointTransparency";
            this.pointTransparency.TickStyle = System.Windows.Forms.TickStyle.None;
            this.pointTransparency.Scroll += new System.EventHandler(this.pointTransparency_Scroll);
            this.pointTransparency.Enter += new System.EventHandler(this.pointTransparency_Enter);
            // 
            // pointPlacement
            // 
            this.pointPlacement.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pointPlacement.FormattingEnabled = true;
            resources.ApplyResources(this.pointPlacement, "pointPlacement");
            this.pointPlacement.Name = "pointPlacement";
            this.pointPlacement.SelectedIndexChanged += new System.EventHandler(this.pointPlacement_SelectedIndexChanged);
            // 
            // pointPlacementLabel
            // 
            resources.ApplyResources(this.pointPlacementLabel, "pointPlacementLabel");
            this.pointPlacementLabel.Name = "pointPlacementLabel";
            // 
            // pointSize
            // 
            resources.ApplyResources(this.pointSize, "pointSize");
            this.pointSize.Maximum = 1000;
            this.pointSize.Name = "pointSize";
            this.pointSize.TickStyle = System.Windows.Forms.TickStyle.None;
            this.pointSize.Scroll += new System.EventHandler(this.pointSize_Scroll);
            this.pointSize.Enter += new System.EventHandler(this.pointSize_Enter);
            // 
            // pointSizeLabel
            // 
            resources.ApplyResources(this.pointSizeLabel, "pointSizeLabel");
            this.pointSizeLabel.Name = "pointSizeLabel";
            // 
            // pointShapeComboBox
            // 
            this.pointShapeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.pointShapeComboBox.DropDownHeight = 1;
            this.pointShapeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pointShapeComboBox.DropDownWidth = 1;
            this.pointShapeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.pointShapeComboBox, "pointShapeComboBox");
            this.pointShapeComboBox.Name = "pointShapeComboBox";
            this.pointShapeComboBox.ShapeChanged += new System.EventHandler(this.pointShapeComboBox_ShapeChanged);
            // 
            // pointColorComboBox
            // 
            this.pointColorComboBox.Color = System.Drawing.Color.Empty;
            this.pointColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.pointColorComboBox.DropDownHeight = 1;
            this.pointColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pointColorComboBox.DropDownWidth = 1;
            this.pointColorComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.pointColorComboBox, "pointColorComboBox");
            this.pointColorComboBox.Name = "pointColorComboBox";
            this.pointColorComboBox.ColorChanged += new System.EventHandler(this.pointColorComboBox_ColorChanged);
            // 
            // pointStyleLabel
            // 
            resources.ApplyResources(this.pointStyleLabel, "pointStyleLabel");
            this.pointStyleLabel.Name = "pointStyleLabel";
            // 
            // moreButtonContextMenu
            // 
            this.moreButtonContextMenu.Name = "moreButtonContextMenu";
            resources.ApplyResources(this.moreButtonContextMenu, "moreButtonContextMenu");
            // 
            // CurvesPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.curveSettingsPanel);
            this.Controls.Add(this.settingsGroupBox);
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.editButton);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.visibleLinesAndCurves);
            this.Controls.Add(this.modelSettingsPanel);
            this.Controls.Add(this.moreButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.pointSettingsPanel);
            this.Name = "CurvesPropertyPage";
            this.modelSettingsPanel.ResumeLayout(false);
            this.modelSettingsPanel.PerformLayout();
            this.curveSettingsPanel.ResumeLayout(false);
            this.curveSettingsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.curveWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.curveTransparency)).EndInit();
            this.pointSettingsPanel.ResumeLayout(false);
            this.pointSettingsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pointTransparency)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pointSize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
