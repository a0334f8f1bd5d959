/*
 * Serves as the shared base for controllers of plot web views, turning requests from the embedded
 * page into WinForms context menus, pop-out menus and a property dialog. ShowContextMenu records
 * where the page was clicked and shows a menu, and the menu's Opening handler rebuilds all items
 * through InitContextMenu each time. InitContextMenu is assembled from virtual hooks that
 * subclasses fill in and from license checks. HandleTopicPublished routes two page-bus subjects to
 * the properties pop-out and the features menu. The context menu, features menu and property
 * dialog are created lazily, shared across calls, and released in Dispose, after which the lazy
 * getters throw.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Menus;

using ApplicationResources = Elteno.Dxp.Forms.Properties.Resources;


namespace Elteno.Dxp.Forms.WebView
{
    /// <summary>
    /// Generic over the concrete web view and the visual content it displays, so Model and View are
    /// typed without casts at call sites.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class PlotWebViewController<TWebView, TModel> : WebViewController, IPropertiesDialogProvider
        where TWebView : VisualContentWebView<TModel>
        where TModel : VisualContent
    {
        /// <summary>
        /// Created in the constructor and disposed in Dispose; subclasses reach it through
        /// EventManager.
        /// </summary>
        private readonly ExternalEventManager eventManager;
        /// <summary>
        /// Created on first access of ContextMenuStrip; its items are cleared and rebuilt on every
        /// opening, so the instance itself is reused.
        /// </summary>
        private ContextMenuStrip contextMenuStrip;
        /// <summary>
        /// Set in Dispose(true) and checked by ValidateNotDisposed, so the lazy getters refuse to
        /// recreate menus or the dialog after disposal.
        /// </summary>
        private volatile bool disposed;
        /// <summary>
        /// Holds whichever pop-out menu was shown last, either the features menu or the properties
        /// menu; each new pop-out disposes the previous one first.
        /// </summary>
        private ContextMenuStrip featuresContextMenu;
        /// <summary>
        /// Built once on first access of PropertyDialog and kept until DisposeDialogsAndMenus
        /// releases it.
        /// </summary>
        private PropertyDialog propertyDialogInternal;

        protected PlotWebViewController(TWebView webView)
            : base(webView)
        {
            this.eventManager = new ExternalEventManager();
        }

        /// <summary>
        /// True when at least one of the three column-selector or visualization-property features
        /// is enabled for the current license.
        /// </summary>
        protected bool CanEditVisualizations
        {
            get
            {
                var licenseManager = this.Model.Context.GetService<LicenseManager>();
                return licenseManager.IsEnabled(LicensedFeatures.ChangeColumnSelector)
                       || licenseManager.IsEnabled(LicensedFeatures.SimpleVisualizationProperties)
                       || licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties);
            }
        }

        /// <summary>
        /// Screen coordinates set by ShowContextMenu just before the menu opens; InitContextMenu
        /// passes them to the insights and add-comment items.
        /// </summary>
        protected Point ContextMenuOpeningPoint { get; set; }

        /// <summary>
        /// The page-relative offset from the same request; ShowContextMenu hands it to
        /// ContextMenuFromPoint so a subclass can pick a menu for that spot.
        /// </summary>
        protected Point ContextMenuOpeningPointOffset { get; set; }

        protected ContextMenuStrip ContextMenuStrip
        {
            get
            {
                this.ValidateNotDisposed();
                // The Opening and Closed handlers are attached here only, so they are wired
                // exactly once per strip instance.
                if (this.contextMenuStrip == null)
                {
                    this.contextMenuStrip = new ContextMenuStrip();
                    this.contextMenuStrip.Opening += this.ContextMenuStripOpening;
                    this.contextMenuStrip.Closed += this.ContextMenuStripClosed;
                }
                return this.contextMenuStrip;
            }
        }

        protected ExternalEventManager EventManager
        {
            get
            {
                return this.eventManager;
            }
        }

        protected TModel Model
        {
            get
            {
                return this.View.Model;
            }
        }

        protected new TWebView View
        {
            get
            {
                // Casts the base view to the generic type; this throws if the base view is not a
                // TWebView.
                return (TWebView)base.View;
            }
        }

        /// <summary>
        /// Gives the web control's area in screen coordinates, or Rectangle.Empty when the view
        /// offers no WebControlBase service.
        /// </summary>
        protected Rectangle ViewScreenBounds
        {
            get
            {
                var webView = View.GetService<WebControlBase>();
                if (webView != null)
                {
                    var boundsRect = webView.AbsoluteBounds;
                    // Only the location is converted from host client coordinates to screen
                    // coordinates; the size stays the same. For example, bounds at (10, 20) in a
                    // host whose client origin is at screen (100, 200) become (110, 220).
                    return new Rectangle(Host.PointToScreen(boundsRect.Location), boundsRect.Size);
                }
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// The dialog is reused, but its title and icon are reset on every access so they follow
        /// the visual's current title and factory icon.
        /// </summary>
        private PropertyDialog PropertyDialog
        {
            get
            {
                this.ValidateNotDisposed();
                if (this.propertyDialogInternal == null)
                {
                    this.propertyDialogInternal = new PropertyDialog();
                    this.InitPropertyDialog(this.propertyDialogInternal);
                }

                this.propertyDialogInternal.Title = Localization.Format(
                    ApplicationResources.PropertiesTitleFormatter,
                    this.Model.Title,
                    ApplicationResources.PropertiesDialogTitle);

                var icon = this.Model.GetFactory().GetIcon();
                if (icon != null)
                {
                    // The bitmap is only a temporary used to obtain an icon handle for the dialog,
                    // and it is disposed right after.
                    using (var bitmap = new Bitmap(icon))
                    {
                        this.propertyDialogInternal.Icon = Icon.FromHandle(bitmap.GetHicon());
                    }
                }

                return this.propertyDialogInternal;
            }
        }

        /// <summary>
        /// The context must not be null, because its Path is read first; an empty path falls back
        /// to the page chosen by GetPropertyPage.
        /// </summary>
        public void ShowProperties(PropertyContext context)
        {
            var path = context.Path;
            if (string.IsNullOrEmpty(path))
            {
                path = this.GetPropertyPage(context);
            }

            this.ShowProperties(path, context);
        }

        /// <summary>
        /// Puts whatever AddCopyCellMenuItems returns under one copy-cell submenu, and adds nothing
        /// when that collection is empty.
        /// </summary>
        protected void AddCopyCellContextMenu(ContextMenuStrip contextMenu)
        {
            var copyMenuItems = this.AddCopyCellMenuItems(contextMenu);
            if (copyMenuItems.Count == 0)
            {
                return;
            }

            var menu = new ToolStripMenuItem(ApplicationResources.PlotContextMenuCopyCell);
            menu.DropDownItems.AddRange(copyMenuItems);
            contextMenu.Items.Add(menu);
        }

        /// <summary>
        /// The default supplies an empty collection owned by the given menu, so no copy-cell
        /// submenu appears unless a subclass overrides it.
        /// </summary>
        protected virtual ToolStripItemCollection AddCopyCellMenuItems(ContextMenuStrip contextMenu)
        {
            return new ToolStripItemCollection(contextMenu, new ToolStripItem[0]);
        }

        /// <summary>
        /// Both the general copy item and the copy-cell submenu are skipped entirely when copying
        /// is not licensed.
        /// </summary>
        protected void AddCopyContextMenu(
            ContextMenuStrip contextMenu,
            LicenseManager licenseManager,
            MenuItemRegistry menuItemRegistry)
        {
            if (!this.IsCopyAvailable())
            {
                return;
            }

            contextMenu.AddCopyMenuItem(menuItemRegistry, licenseManager);
            this.AddCopyCellContextMenu(contextMenu);
        }

        /// <summary>
        /// Lists the action triggers shown on the main toolbar of the enclosing visual, each as a
        /// menu item that runs the trigger's invocation script when clicked; nothing is added
        /// without an enclosing visual or without triggers.
        /// </summary>
        protected void AddActionsContextMenu(ContextMenuStrip contextMenu)
        {
            var editor = Model.Context.GetAncestor<global::Elteno.Dxp.Application.Visual>();
            if (editor == null)
            {
                return;
            }

            var triggers = editor.ActionTriggers.GetTriggersWithLicensedExternalAction(
                ActionTriggerAccessPointDisplay.MainToolbar).ToArray();

            if (triggers.Length == 0)
            {
                return;
            }

            var items = new List<ToolStripItem>();
            foreach (var trigger in triggers)
            {
                var trigger1 = trigger;
                var triggerTarget = trigger.ExternalActionTriggerTarget;
                // Long display names are shortened with Truncate(30), while the tooltip keeps the
                // target's full tooltip text.
                var toolStripMenuItem = new ToolStripMenuItem(triggerTarget.DisplayName.Truncate(30));
                toolStripMenuItem.ToolTipText = triggerTarget.Tooltip;
                toolStripMenuItem.Enabled = triggerTarget.Enabled;
                toolStripMenuItem.Click += (_, _) => { MainForm.Current.InvokeScript(trigger1.GetInvocationScript()); };
                items.Add(toolStripMenuItem);
            }

            // Separators are added before and after the action block only when
            // AddSeparatorIfNeeded judges them needed, which keeps the action items apart from
            // their neighbours.
            contextMenu.Items.AddSeparatorIfNeeded();
            contextMenu.Items.AddRange(items.ToArray());
            contextMenu.Items.AddSeparatorIfNeeded();
        }

        /// <summary>
        /// Subclass items from CreatePlotSpecificMenuItems are followed by a separator; an empty
        /// array adds nothing.
        /// </summary>
        protected void AddPlotSpecificItemsContextMenu(ContextMenuStrip contextMenu)
        {
            var toolStripItems = this.CreatePlotSpecificMenuItems();
            if (toolStripItems.Length == 0)
            {
                return;
            }

            contextMenu.Items.AddRange(toolStripItems);
            contextMenu.Items.Add(new ToolStripSeparator());
        }

        /// <summary>
        /// Adds the replace-values item only when the ReplaceValuesInVisualizations feature is
        /// licensed.
        /// </summary>
        protected void AddReplaceContextMenu(ContextMenuStrip contextMenu)
        {
            if (!this.IsReplaceValueAvailable())
            {
                return;
            }

            this.AddReplaceValuesContextMenu(contextMenu);
        }

        protected void AddReplaceValuesContextMenu(ContextMenuStrip contextMenu)
        {
            // CreateReplaceValuesMenuItem returns null by default, in which case no item is added.
            var replaceMenuItem = this.CreateReplaceValuesMenuItem();
            if (replaceMenuItem != null)
            {
                contextMenu.Items.Add(replaceMenuItem);
            }
        }

        protected virtual void AddToolContextMenuItems(ContextMenuStrip contextMenu)
        {
            contextMenu.AddToolContextMenuItems(this.Model);
        }

        /// <summary>
        /// Compares the item count before and after the hook so a separator follows only when tool
        /// items were actually added; for example, 5 items before and 7 after adds one separator,
        /// while 5 and 5 adds none.
        /// </summary>
        protected void AddToolsContextMenu(ContextMenuStrip contextMenu)
        {
            var numberOfItemsBefore = contextMenu.Items.Count;
            this.AddToolContextMenuItems(contextMenu);
            if (contextMenu.Items.Count != numberOfItemsBefore)
            {
                contextMenu.Items.Add(new ToolStripSeparator());
            }
        }

        /// <summary>
        /// The default ignores the point and returns the shared lazy strip, whose Opening handler
        /// fills it.
        /// </summary>
        protected virtual ContextMenuStrip ContextMenuFromPoint(Point point)
        {
            return ContextMenuStrip;
        }

        protected virtual void ContextMenuStripClosed(object sender, ToolStripDropDownClosedEventArgs e)
        {
        }

        /// <summary>
        /// Builds an update-lines-and-curves menu with one entry per qualifying fitting model. The
        /// menu is disabled when no model qualifies. With advanced properties licensed, a separator
        /// and a properties entry are added that open the dialog on the curves page.
        /// </summary>
        protected ToolStripMenuItem CreateCurvesMenu(FittingModelCollection fittingModels)
        {
            var curvesMenu = new ToolStripMenuItem(ApplicationResources.PlotContextMenuUpdateLinesAndCurves);

            foreach (var model in fittingModels)
            {
                CreateCurveToolStripMenuItem(curvesMenu, model);
            }

            if (curvesMenu.DropDownItems.Count > 0)
            {
                curvesMenu.Enabled = true;

                // only show curve options when advanced settings are licensed
                if (this.IsAdvancedVisualizationPropertiesAvailable())
                {
                    if (curvesMenu.DropDownItems.Count > 0)
                    {
                        curvesMenu.DropDown.Items.Add(new ToolStripSeparator());
                    }

                    var optionsMenu = new ToolStripMenuItem(ApplicationResources.PlotContextMenuProperties);
                    curvesMenu.DropDown.Items.Add(optionsMenu);
                    optionsMenu.Click += (sender, args)
                        => this.ShowProperties(
                            ApplicationResources.CurvesPropertyDialogTitle,
                            new PropertyContext(null, null));
                }
            }
            else
            {
                curvesMenu.Enabled = false;
            }

            return curvesMenu;
        }

        protected virtual ToolStripItem[] CreatePlotSpecificMenuItems()
        {
            return new ToolStripItem[0];
        }

        protected virtual ToolStripMenuItem CreateReplaceValuesMenuItem()
        {
            return null;
        }

        protected virtual ToolStripItem[] CreateZoomContextMenuItems()
        {
            return new ToolStripItem[0];
        }

        /// <summary>
        /// The flag is set before anything is released, so any later access to the lazy menus or
        /// dialog throws instead of quietly creating new ones.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.disposed = true;
                if (this.eventManager != null)
                {
                    this.eventManager.Dispose();
                }

                this.DisposeDialogsAndMenus();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each object is disposed and its field nulled, so calling this twice is harmless. If the
        /// controller is not disposed, the next lazy access builds a fresh instance.
        /// </summary>
        protected void DisposeDialogsAndMenus()
        {
            if (this.contextMenuStrip != null)
            {
                this.contextMenuStrip.Dispose();
                this.contextMenuStrip = null;
            }

            if (this.featuresContextMenu != null)
            {
                this.featuresContextMenu.Dispose();
                this.featuresContextMenu = null;
            }

            if (this.propertyDialogInternal != null)
            {
                this.propertyDialogInternal.Dispose();
                this.propertyDialogInternal = null;
            }
        }

        protected Form FindForm()
        {
            return Host.FindForm();
        }

        /// <summary>
        /// The default sends every context to the general page; a null context is rejected by the
        /// argument check.
        /// </summary>
        protected virtual string GetPropertyPage(PropertyContext context)
        {
            Robustness.ValidateArgumentNotNull("context", context);
            return ApplicationResources.GeneralPropertyDialogTitle;
        }

        /// <summary>
        /// Two page-bus subjects are handled here and reported as handled by returning true; any
        /// other subject goes to the base controller.
        /// </summary>
        protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
        {
            switch (topic.Subject)
            {
                case "elteno.visuals.showpropertiespopout":
                    this.ShowProperties();
                    return true;
                case "elteno.visuals.showplotfeaturesmenu":
                    this.ShowVisualizationFeaturesMenu(message);
                    return true;
            }

            return base.HandleTopicPublished(topic, message);
        }

        /// <summary>
        /// Called from the Opening handler on every opening. It fills the menu in a fixed order:
        /// marking items, insights, plot-specific items, actions, add comment, tools and zoom.
        /// Copy, replace and the licensed visualization items come next, followed by maximize,
        /// annotations, details and close. The features submenu and properties come last.
        /// </summary>
        protected virtual void InitContextMenu(ContextMenuStrip contextMenu)
        {
            var menuItemRegistry = this.Model.Context.GetService<MenuItemRegistry>();
            var licenseManager = this.Model.Context.GetService<LicenseManager>();
            var registry = this.Model.Context.GetService<VisualRegistry>();

            // Clears what the previous opening added; without it the items would pile up on each
            // right-click, since the strip is reused.
            this.ContextMenuStrip.DisposeMenuContents();

            contextMenu.AddMarkedRowsMenuItems(
                menuItemRegistry,
                licenseManager,
                this.Model as Visualization);

            contextMenu.AddShowInsightsForMarking(menuItemRegistry, this.ContextMenuOpeningPoint);
            this.AddPlotSpecificItemsContextMenu(contextMenu);
            this.AddActionsContextMenu(contextMenu);
            AddAddNewCommentMenuItem();
            this.AddToolsContextMenu(contextMenu);

            var zoomMenuItems = this.CreateZoomContextMenuItems();
            if (zoomMenuItems.Length > 0)
            {
                contextMenu.Items.AddRange(zoomMenuItems);
                contextMenu.Items.Add(new ToolStripSeparator());
            }
            this.AddCopyContextMenu(contextMenu, licenseManager, menuItemRegistry);
            this.AddReplaceContextMenu(contextMenu);
            // Copy visualization, duplicate and switch-plot items appear only when the model is
            // licensed.
            if (this.Model.IsLicensed())
            {
                contextMenu.AddCopyVisualizationMenuItem(menuItemRegistry, licenseManager, this.Model);
                contextMenu.AddDuplicateMenuItem(menuItemRegistry, licenseManager, this.Model);
                contextMenu.AddSwitchPlotMenuItems(registry, licenseManager, this.Model);
            }

            contextMenu.AddMaximizeActiveVisualMenuItem(menuItemRegistry, this.Model);

            if (this.Model.IsLicensed())
            {
                contextMenu.AddShowAnnotationsMenuItem(this.Model);
                contextMenu.AddCreateDetailsMenuItems(registry, licenseManager, this.Model, this.Host);
                contextMenu.AddCloseMenuItem(this.Model);
            }

            var toolStripMenuItems = this.CreateVisualizationFeaturesMenuItems();
            if (toolStripMenuItems.Length > 0)
            {
                contextMenu.AddVisualizationFeaturesMenuItem(toolStripMenuItems);
            }

            contextMenu.AddPropertiesMenuItem(menuItemRegistry, licenseManager, false);

            // Local function that captures contextMenu and menuItemRegistry from the enclosing
            // method; it adds the comment item and a separator only when the current user may
            // comment on this analysis.
            void AddAddNewCommentMenuItem()
            {
                var commentManager = AnalysisServices.GetService<BookmarkManager>();
                if (!commentManager.IsAddCommentsAvailableForCurrentUserAndAnalysis())
                {
                    return;
                }

                contextMenu.AddAddNewCommentMenuItem(menuItemRegistry, ContextMenuOpeningPoint);
                contextMenu.Items.AddSeparatorIfNeeded();
            }
        }

        protected virtual void InitPropertiesMenuCore(PopulateMenuEventArgs e)
        {
        }

        protected virtual void InitPropertyDialog(PropertyDialog propertyDialog)
        {
        }

        /// <summary>
        /// The default adds a title-bar toggle whose check mark mirrors ShowTitle. With no visual
        /// attached, it shows unchecked and clicking it does nothing.
        /// </summary>
        protected virtual void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
        {
            var titleItem = new ToolStripMenuItem(ApplicationResources.PlotOptionsMenuTitleBar)
            {
                Checked = (this.Model.Visual != null) && this.Model.Visual.ShowTitle
            };

            titleItem.Click += (sender, args) =>
            {
                // The visual is read again at click time because the menu can outlive the moment
                // it was built.
                var visual = this.Model.Visual;
                if (visual != null)
                {
                    visual.ShowTitle = !visual.ShowTitle;
                }
            };

            e.AddMenuItem(titleItem);
        }

        protected bool IsAdvancedVisualizationPropertiesAvailable()
        {
            return Components.LicenseUtilities.IsAdvancedVisualizationPropertiesAvailable(
                this.Model.Context.GetService<LicenseManager>());
        }

        protected bool IsCopyAvailable()
        {
            return Components.LicenseUtilities.IsCopyAvailable(
                this.Model.Context.GetService<LicenseManager>());
        }

        /// <summary>
        /// Editing needs a model that is attached and is the document's active visual, plus the
        /// advanced visualization properties license; a null model makes this false before any
        /// other check runs.
        /// </summary>
        protected virtual bool IsEditPropertiesEnabled()
        {
            return Model != null
                   && Model.IsAttached
                   && Model.Context.GetAncestor<global::Elteno.Dxp.Application.Document>().ActiveVisualReference == Model.Visual
                   && this.IsAdvancedVisualizationPropertiesAvailable();
        }

        protected bool IsReplaceValueAvailable()
        {
            return this.Model.Context.GetService<LicenseManager>().IsEnabled(
                LicensedFeatures.ReplaceValuesInVisualizations);
        }

        /// <summary>
        /// Shows nothing unless the message carries both a pointOnPage and an offset bundle.
        /// </summary>
        protected override void ShowContextMenu(JsonBundle message)
        {
            var bundle = message.GetBundle("pointOnPage");
            if (bundle == null)
            {
                return;
            }

            var bundleOffset = message.GetBundle("offset");
            if (bundleOffset == null)
            {
                return;
            }

            var point = bundle.ToPoint();
            var offset = bundleOffset.ToPoint();
            // The page point is relative to the host control and is converted to screen
            // coordinates for Show.
            var showingPoint = Host.PointToScreen(point);

            // bring this web view's visual to the foreground before we open the context menu.
            var currentPage = this.Model.Context.GetAncestor<global::Elteno.Dxp.Application.Page>();
            // Making this visual the page's active visual before the menu opens means the items
            // built in Opening act on this visual.
            currentPage.ActiveVisualReference = this.Model.Visual;

            this.ContextMenuOpeningPoint = showingPoint;
            this.ContextMenuOpeningPointOffset = offset;
            var contextMenu = this.ContextMenuFromPoint(offset);
            // Showing the strip raises Opening, which rebuilds its items and cancels the popup
            // when none remain.
            contextMenu.Show(showingPoint);
            contextMenu.BringToFront();
        }

        protected virtual void ShowNestedPropertyPage(PropertyContext context)
        {
            // Default does nothing
        }

        /// <summary>
        /// Resolves the page path in order: the given path, then GetPropertyPage when a context is
        /// supplied, then the general page. A context with a TargetOwner gets the path written into
        /// it and is shown as a nested page instead of in the dialog.
        /// </summary>
        protected void ShowProperties(string path, PropertyContext context)
        {
            if (string.IsNullOrEmpty(path) && context != null)
            {
                path = this.GetPropertyPage(context);
            }

            if (string.IsNullOrEmpty(path))
            {
                path = ApplicationResources.GeneralPropertyDialogTitle;
            }

            if (context != null && context.TargetOwner != null)
            {
                context.Path = path;
                this.ShowNestedPropertyPage(context);
                return;
            }

            var host = this.FindForm();
            // Otherwise the shared dialog opens at that page with the enclosing form as its owner.
            this.PropertyDialog.ShowPage(path, context, host);
        }

        /// <summary>
        /// Only models that are enabled, manually updated, produce fit results that depend on data,
        /// and sit in a visualization with a data table get an entry.
        /// </summary>
        private static void CreateCurveToolStripMenuItem(
            ToolStripDropDownItem curvesMenu,
            FittingModel model)
        {
            var hasFitResultData = model.FitResultsDependOnData();
            var hasDataSource = model.Context.GetAncestor<Visualization>().Data.DataTableReference != null;

            if (!((model.ManualUpdate && model.Enabled) & hasFitResultData & hasDataSource))
            {
                return;
            }

            var menu = new ToolStripMenuItem(model.GetModelCurveDisplayName());

            menu.Click += (sender, args) =>
            {
                // ManualUpdate is checked again at click time, because it can change after the
                // menu was built.
                if (model.ManualUpdate)
                {
                    model.Update();
                }
            };

            curvesMenu.DropDown.Items.Add(menu);
        }

        /// <summary>
        /// Removes at most one trailing separator, which the menu-building steps can leave at the
        /// end.
        /// </summary>
        private static void RemoveLastItemIfSeparator(ToolStripItemCollection toolStripItems)
        {
            if (toolStripItems.Count > 0 && toolStripItems[toolStripItems.Count - 1] is ToolStripSeparator)
            {
                toolStripItems.RemoveAt(toolStripItems.Count - 1);
            }
        }

        /// <summary>
        /// Rebuilds the shared menu between SuspendLayout and ResumeLayout so the many additions
        /// cause one layout pass.
        /// </summary>
        private void ContextMenuStripOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
            this.ContextMenuStrip.SuspendLayout();
            this.InitContextMenu(this.ContextMenuStrip);
            RemoveLastItemIfSeparator(this.ContextMenuStrip.Items);

            if (this.ContextMenuStrip.Items.Count == 0)
            {
                // An empty menu is cancelled so no blank popup appears.
                e.Cancel = true;
            }

            // Fixes duplicate and missing access keys after the items are final, since the items
            // come from many independent sources.
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(this.ContextMenuStrip);
            this.ContextMenuStrip.ResumeLayout();
        }

        /// <summary>
        /// Gathers the items that InitVisualizationFeaturesMenuCore adds to a fresh
        /// PopulateMenuEventArgs.
        /// </summary>
        private ToolStripMenuItem[] CreateVisualizationFeaturesMenuItems()
        {
            var e = new PopulateMenuEventArgs();
            this.InitVisualizationFeaturesMenuCore(e);
            return e.Items.ToArray();
        }

        /// <summary>
        /// Same pattern for InitPropertiesMenuCore, whose default adds nothing.
        /// </summary>
        private ToolStripMenuItem[] CreateVisualizationPropertiesMenuItems()
        {
            var e = new PopulateMenuEventArgs();
            this.InitPropertiesMenuCore(e);
            return e.Items.ToArray();
        }

        /// <summary>
        /// Handles the properties pop-out request. When the properties hook supplies items, they
        /// are shown at the mouse with a final command that opens the dialog. Otherwise the dialog
        /// opens directly on its default page.
        /// </summary>
        private void ShowProperties()
        {
            this.ValidateNotDisposed();
            this.featuresContextMenu?.Dispose();
            this.featuresContextMenu = null;

            var toolStripMenuItems = this.CreateVisualizationPropertiesMenuItems();

            if (toolStripMenuItems.Length > 0)
            {
                this.featuresContextMenu = new ContextMenuStrip();
                this.featuresContextMenu.Items.AddRange(toolStripMenuItems.Cast<ToolStripItem>().ToArray());

                // add a command to show the properties dialog.
                this.featuresContextMenu.Items.Add(new ToolStripMenuItem(
                    ApplicationResources.PropertiesContextMenuItem,
                    null,
                    (sender, args) => this.ShowProperties(string.Empty, null)));

                // Control.MousePosition is in screen coordinates, so it is converted to the host's
                // client coordinates as Show expects.
                this.featuresContextMenu.Show(Host, Host.PointToClient(Control.MousePosition));
            }
            else
            {
                this.ShowProperties(string.Empty, null);
            }
        }

        /// <summary>
        /// Rebuilds the features menu from scratch each time and shows it at a position in the
        /// host's client coordinates.
        /// </summary>
        private void ShowVisualizationFeaturesMenu(Point position)
        {
            this.ValidateNotDisposed();
            this.featuresContextMenu?.Dispose();
            this.featuresContextMenu = new ContextMenuStrip();
            var toolStripMenuItems = this.CreateVisualizationFeaturesMenuItems();

            this.featuresContextMenu.Items.AddRange(toolStripMenuItems.Cast<ToolStripItem>().ToArray());
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(this.featuresContextMenu);
            this.featuresContextMenu.Show(Host, position);
        }

        private void ShowVisualizationFeaturesMenu(JsonBundle message)
        {
            var abs = message.GetBundle("AbsoluteBounds").ToRectangle();
            // Anchors the menu at the bottom-left corner of the reported bounds; for example, Left
            // 10, Top 20 and Height 30 give the point (10, 50).
            var location = new Point(abs.Left, abs.Bottom);
            this.ShowVisualizationFeaturesMenu(location);
        }

        /// <summary>
        /// Guards the lazy getters and the pop-out methods; after disposal it throws the
        /// invalid-operation exception built by ExceptionHelper.
        /// </summary>
        private void ValidateNotDisposed()
        {
            if (this.disposed)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to access context menu after disposal");
            }
        }
    }
}
