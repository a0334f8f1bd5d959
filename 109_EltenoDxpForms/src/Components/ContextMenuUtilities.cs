/*
 * Builds the WinForms context menus for visualizations and pages. Registered menu items become
 * ToolStripMenuItems, and the menus get licence-gated entries (copy, duplicate, properties, switch
 * and details visualization), tool menu categories and one entry per installed mod, whose icons
 * are filled in later. Most methods are extension methods on ContextMenuStrip that append to its
 * Items, so the order in which a caller invokes them is the order of the finished menu, and
 * AddSeparatorIfNeeded keeps separators from doubling up or leading the menu. Items reach their
 * targets either through captured lambdas or through the Tag property, which the static click
 * handlers read back. DisposeMenuContents and DisposeOnClose release the items and the strip once
 * the menu is done.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Menu;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Menus;
using Elteno.Dxp.Web.Mods;

using MenuItem = Elteno.Dxp.Web.Menus.MenuItem;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// Overloaded utility methods to build context menus.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static partial class ContextMenuUtilities
    {
        /// <summary>
        /// Detaches and disposes every item in the strip, leaving it empty so it can be rebuilt.
        /// </summary>
        internal static void DisposeMenuContents(this ContextMenuStrip contextMenuStrip)
        {
            // Walks from the last index down to zero, because removing item i shifts every later
            // item one slot left; a forward loop with removal would skip every other item.
            for (int i = contextMenuStrip.Items.Count - 1; i >= 0; i--)
            {
                var tsi = contextMenuStrip.Items[i];
                contextMenuStrip.Items.Remove(tsi);
                tsi.Dispose();
            }
        }

        /// <summary>
        /// Recursively builds a tool strip menu item from the <see cref="MenuItem"/> with the
        /// specified ID.
        /// </summary>
        /// <param name="menuItemRegistry">the menu item registry</param>
        /// <param name="id">the identifier of the root menu item</param>
        /// <param name="targetMenu">the collection to add the menu item(s) to; if null a new
        /// menu item is created</param>
        /// <returns>a built <see cref="ToolStripMenuItem"/>, or null if not found</returns>
        public static ToolStripMenuItem BuildToolStripMenuItem(
            MenuItemRegistry menuItemRegistry, MenuItemIdentifier id, ToolStripItemCollection targetMenu = null)
        {
            MenuItem menuItem;
            // An identifier unknown to the registry falls through to the final return null, so
            // callers get no item rather than an exception.
            if (menuItemRegistry.TryGetItem(id, out menuItem))
            {
                var res = new ToolStripMenuItem(menuItem.DisplayName);
                // Hides any shortcut text on the item, since a context menu entry is not where
                // shortcut keys are shown.
                res.ShowShortcutKeys = false;  
                var children = menuItem.Children;
                if (children != null && children.Length > 0)
                    foreach (var childItem in children)
                    {
                        // When targetMenu is supplied, the children are added flat into it rather
                        // than nested under res. The recursive call below passes no targetMenu, so
                        // only the first level is flattened; grandchildren still nest under their
                        // own parent items.
                        var dropDownItems = targetMenu ?? res.DropDownItems;
                        if (childItem.IsSeparator)
                        {
                            // A separator child adds nothing when the collection is empty or
                            // already ends in a separator, so consecutive or leading separators in
                            // the registry definition collapse.
                            AddSeparatorIfNeeded(dropDownItems);
                        }
                        else
                        {
                            var tsmi = BuildToolStripMenuItem(menuItemRegistry, childItem.Identifier);
                            // A child that is missing from the registry, or is a leaf without a
                            // handler, comes back null and is left out, so it does not appear as a
                            // dead entry.
                            if (tsmi != null) 
                                dropDownItems.Add(tsmi);
                        }
                    }
                else
                {// Lowest level item (not a submenu...)
                    MenuItemHandler handler;
                    // A leaf item only makes sense with a handler; without one the whole item is
                    // dropped by returning null.
                    if (menuItemRegistry.TryGetHandler(id, out handler))
                    {// ...either handled by this menu item, or it is hooked up to one of the default handlers...
                        res.Click += (sender, args) => handler.Execute();
                        // Enabled is read once, when the menu is built, not when it is shown or
                        // clicked, so a menu kept around shows the state from build time until it
                        // is rebuilt.
                        res.Enabled = handler.IsEnabled();
                    }
                    else 
                        return null; // ...or broken - which is bad.
                }
                // A submenu item is returned even when every child was dropped, in which case its
                // drop-down is empty; with targetMenu set it is returned with no drop-down items
                // at all.
                return res;
            }
            return null;  
        }

        internal static void AddMarkedRowsMenuItems(this ContextMenuStrip contextMenu, MenuItemRegistry menuItemRegistry, LicenseManager licenseManager, Visualization visualization)
        {
            
            var ctmEditMarkedRows = BuildToolStripMenuItem(menuItemRegistry, MenuItemIdentifiers.EditMarkedRows);
           
            // The edit-marked-rows entry comes first, ahead of any group/ungroup entries.
            contextMenu.Items.Add(ctmEditMarkedRows);
            if (visualization != null)
                AddGroupUngroupMenuItems(contextMenu, licenseManager, visualization);
            // Closes the group with a separator so that whatever the caller appends next is
            // visually set apart.
            AddSeparatorIfNeeded(contextMenu.Items);
        }

        internal static ToolStripMenuItem CreateReplaceValue(EventHandler replaceValueHandler)
        {
            // The Tag holds a fixed marker string rather than a target object, unlike the Close
            // and Show Annotations items, which keep their VisualContent in Tag.
            var replaceValue = new ToolStripMenuItem
            {
                Text = Resources.ReplaceValueMenuItemText,
                Tag = "_ReplaceCellValueItem_"
            };
            replaceValue.Click += replaceValueHandler;
            return replaceValue;
        }

        private static void AddGroupUngroupMenuItems(ContextMenuStrip contextMenu, LicenseManager licenseManager, Visualization visualization)
        {
            // Both entries are added only when the licence allows grouping and the model reports
            // it visible for this visualization; otherwise nothing is added at all.
            if (GroupMarkedModel.IsLicenced(licenseManager) && GroupMarkedModel.IsVisible(visualization))
            {
                // Enabled is set from IsEnabled when the menu is built, and the click handler
                // checks IsEnabled again, so a click is ignored if the state changed after the
                // menu was opened.
                contextMenu.Items.Add(GroupMarkedModel.MenuText, null, (sender, args) =>
                    {
                        if (! GroupMarkedModel.IsEnabled(visualization))
                            return;
                        // The model is assigned inside the progress callback, so it is only
                        // non-null once ExecuteWithProgress has returned normally.
                        GroupMarkedModel model = null;
                        try
                        {
                            // Building the model runs under a progress display; cancelling it
                            // throws ProgressCanceledException, which is caught below, so the
                            // dialog is never shown for a cancelled build.
                            visualization.Context.GetService<ProgressService>().ExecuteWithProgress(
                                GroupMarkedModel.MenuText,
                                Elteno.Dxp.Forms.Properties.Resources.GroupFromMarked_RetrievingProgressDescription,
                                () => { model = new GroupMarkedModel(visualization); });

                            // The dialog is opened only after the model has been fully built, and
                            // it is owned by the main form.
                            GroupMarkedControl control = new GroupMarkedControl(model);
                            control.ShowDialog(MainForm.Current);
                        }
                        catch (ProgressCanceledException)
                        {
                        }
                    }).Enabled = GroupMarkedModel.IsEnabled(visualization);
                // Ungrouping follows the same pattern as grouping, a click-time recheck and a
                // cancellable progress run, but shows no dialog afterwards.
                contextMenu.Items.Add(UngroupMarkedModel.MenuText, null, (sender, args) =>
                {
                    if (!UngroupMarkedModel.IsEnabled(visualization))
                        return;
                    try
                    {
                        visualization.Context.GetService<ProgressService>().ExecuteWithProgress(
                            UngroupMarkedModel.MenuText,
                            Elteno.Dxp.Forms.Properties.Resources.GroupFromMarked_UngroupingProgressDescription,
                            () => { UngroupMarkedModel.Ungroup(visualization); });
                    }
                    catch (ProgressCanceledException)
                    {
                    }
                }).Enabled = UngroupMarkedModel.IsEnabled(visualization);

            }
        }


        internal static void AddToolContextMenuItems(this ContextMenuStrip contextMenu, VisualContent visualContent)
        {
            // Resolves the service provider from the visual content's context and hands the
            // content itself over as the tool context.
            var serviceProvider = visualContent.Context.GetService<IServiceProvider>();
            AddToolContextMenuItems(contextMenu, visualContent, serviceProvider);
        }

        internal static void AddPageContextMenuItems(ContextMenuStrip contextMenu, Page page)
        {
            // Same as the VisualContent overload but for a page. It is not an extension method, so
            // it has to be called with the menu as an explicit argument.
            var serviceProvider = page.GetService<IServiceProvider>();
            AddToolContextMenuItems(contextMenu, page, serviceProvider);
        }

        /// <summary>
        /// Queries the tools menu four times: Export and Share tools go into named submenus,
        /// Default tools go straight onto the menu, and internal tools (last argument true) go into
        /// a separate submenu after a separator. Each pass fills a fresh temporary collection, and
        /// a category only contributes anything when that collection is non-empty, so empty
        /// categories leave no empty submenu behind.
        /// </summary>
        internal static void AddToolContextMenuItems(this ContextMenuStrip contextMenu, object context, IServiceProvider serviceProvider)
        {
            // add export menu items
            var exportMenuItemCollection = new ToolStripItemCollection(contextMenu, new ToolStripItem[] { });
            ToolsMenuHelper.PopulateToolsMenu(serviceProvider, MenuCategory.Export, context, exportMenuItemCollection, false);
            if (exportMenuItemCollection.Count > 0)
            {
                var exportMenuItem = new ToolStripMenuItem(Resources.PlotContextMenuExport);
                exportMenuItem.DropDownItems.AddRange(exportMenuItemCollection);
                contextMenu.Items.Add(exportMenuItem);
            }

            // add share menu items
            var shareMenuItemCollection = new ToolStripItemCollection(contextMenu, new ToolStripItem[] { });
            ToolsMenuHelper.PopulateToolsMenu(serviceProvider, MenuCategory.Share, context, shareMenuItemCollection, false);
            if (shareMenuItemCollection.Count > 0)
            {
                var publishMenuItem = new ToolStripMenuItem(Resources.PlotContextMenuShare);
                publishMenuItem.DropDownItems.AddRange(shareMenuItemCollection);
                contextMenu.Items.Add(publishMenuItem);
            }

            // add other types menu items
            var defaultMenuItemCollection = new ToolStripItemCollection(contextMenu, new ToolStripItem[] { });
            ToolsMenuHelper.PopulateToolsMenu(serviceProvider, MenuCategory.Default, context, defaultMenuItemCollection, false);
            if (defaultMenuItemCollection.Count > 0)
            {
                // Default-category tools are not wrapped in a submenu; they sit at the top level
                // after Export and Share.
                contextMenu.Items.AddRange(defaultMenuItemCollection);
            }
            // add internal items (add these last as we do not know which MenuCategory they belong to)
            var internalMenuItemCollection = new ToolStripItemCollection(contextMenu, new ToolStripItem[] { });
            // Internal tools are gathered last because their category is not known; they always
            // end up under a single submenu at the bottom.
            ToolsMenuHelper.PopulateToolsMenu(serviceProvider, MenuCategory.Default, context, internalMenuItemCollection, true);
            if (internalMenuItemCollection.Count > 0)
            {
                var toolsMenuItem = new ToolStripMenuItem("ENGINEERING INTERNAL");
                toolsMenuItem.DropDownItems.AddRange(internalMenuItemCollection);

                // This separator is added unconditionally before the internal submenu, unlike the
                // AddSeparatorIfNeeded calls elsewhere.
                Visuals.MenuHelper.AddSeparator(contextMenu.Items);
                contextMenu.Items.Add(toolsMenuItem);
            }
        }

        internal static void AddCopyMenuItem(this ContextMenuStrip contextMenu, MenuItemRegistry menuItemRegistry, LicenseManager licenseManager)
        {
            // Without the copy licence the menu gets no copy entry at all rather than a disabled
            // one.
            if (!LicenseUtilities.IsCopyAvailable(licenseManager))
                return;

            var ctmCopy = BuildToolStripMenuItem(menuItemRegistry, MenuItemIdentifiers.EditCopy);
            // The registry's display name is replaced with the context-menu wording for copy.
            ctmCopy.Text = Resources.PlotContextMenuCopy;
            contextMenu.Items.Add(ctmCopy);
        }

        internal static void AddCopyVisualizationMenuItem(this ContextMenuStrip contextMenu, MenuItemRegistry menuItemRegistry, LicenseManager licenseManager, VisualContent visualContent)
        {
            // Both copy-visualization entries share one licence check, so either both are added or
            // neither is.
            if (!LicenseUtilities.IsClosePanelAvailable(visualContent, licenseManager))
                return;

            var ctmCopyBookmarkSnapshot = BuildToolStripMenuItem(menuItemRegistry, MenuItemIdentifiers.EditCopySpecialActiveVisualizationBookmark);
            ctmCopyBookmarkSnapshot.Text = Resources.CopyVisualization;
            contextMenu.Items.Add(ctmCopyBookmarkSnapshot);

            var ctmCopyImage = BuildToolStripMenuItem(menuItemRegistry, MenuItemIdentifiers.EditCopySpecialActiveVisualization);
            ctmCopyImage.Text = Resources.CopyVisualizationImage;
            contextMenu.Items.Add(ctmCopyImage);
        }

        internal static void AddMaximizeActiveVisualMenuItem(this ContextMenuStrip contextMenu, MenuItemRegistry menuItemRegistry, VisualContent visualContent)
        {
            var item = BuildToolStripMenuItem(menuItemRegistry, MenuItemIdentifiers.ViewArrangeVisualizationsMaximizeActive);
            // Text and check mark both follow the page's ShowActiveVisualMaximized flag: when the
            // page is maximized the item reads as restore and is checked, otherwise it reads as
            // maximize and is unchecked. No licence check applies here.
            item.Text = visualContent.Context.GetAncestor<Page>().ShowActiveVisualMaximized ? Resources.MaximizeVisualizationRestore : Resources.MaximizeVisualization;
            item.Checked = visualContent.Context.GetAncestor<Page>().ShowActiveVisualMaximized;
            contextMenu.Items.Add(item);
        }

        internal static void AddDuplicateMenuItem(this ContextMenuStrip contextMenu, MenuItemRegistry menuItemRegistry, LicenseManager licenseManager, VisualContent visualContent)
        {
            // Duplicate uses the same licence check as closing a panel, and keeps the registry's
            // own display name.
            if (!LicenseUtilities.IsClosePanelAvailable(visualContent, licenseManager))
                return;

            var ctmDuplicate = BuildToolStripMenuItem(menuItemRegistry, MenuItemIdentifiers.InsertDuplicateVisualization);
            contextMenu.Items.Add(ctmDuplicate);
        }

        internal static void AddPropertiesMenuItem(this ContextMenuStrip contextMenu, MenuItemRegistry menuItemRegistry, LicenseManager licenseManager, bool includeSeparator)
        {
            if (!LicenseUtilities.IsAdvancedVisualizationPropertiesAvailable(licenseManager))
                return;

            // The optional separator is still skipped when the menu is empty or already ends in a
            // separator.
            if (includeSeparator)
                AddSeparatorIfNeeded(contextMenu.Items);

            var ctmProperties = BuildToolStripMenuItem(menuItemRegistry, MenuItemIdentifiers.EditVisualizationProperties);
            // Text and image are overridden with the context-menu versions of the properties
            // entry.
            ctmProperties.Text = Resources.PlotContextMenuProperties;
            ctmProperties.Image = Resources.AxisExpressionVisualizationProperties;
            contextMenu.Items.Add(ctmProperties);
        }



        internal static void AddSwitchPlotMenuItems(this ContextMenuStrip contextMenu, VisualRegistry registry, LicenseManager licenseManager, VisualContent visualContent)
        {
            if (!LicenseUtilities.IsClosePanelAvailable(visualContent, licenseManager))
                return;

            // Without a data table neither the built-in targets nor the mod targets are offered.
            DataTable table = VisualContent.GetDataTable(visualContent);
            if (table == null)
                return;


            var mSwitchMenuItem = new ToolStripMenuItem(Resources.PlotContextMenuSwitchVisualization);

            // The submenu is attached only if at least one built-in conversion target was added.
            // Mod entries are appended to the same drop-down afterwards, so they appear only when
            // a built-in target made the submenu visible.
            if (AddSwitchPlotItems(mSwitchMenuItem, registry, licenseManager, visualContent.Visual))
                contextMenu.Items.Add(mSwitchMenuItem);

            // Add menu items for mods
            var modManager = visualContent.Context.GetAncestor<Document>().ModManager;

            Visual visual = visualContent.Visual.ValidateNotNull();

            ModVisualization modVisualContent = visualContent as ModVisualization;
            // For content that is not a mod visualization this id is null; for a mod visualization
            // the filter below leaves out the mod already shown, so it is not offered as a switch
            // to itself.
            string currentModId = modVisualContent?.ModReference?.Id;
            AddModItems(mSwitchMenuItem.DropDownItems, modManager, licenseManager, availableMod => ModManagementWebView.SwitchVisualization(visual, availableMod),
                availableMod => !availableMod.Definition.Id.EqualsOrdinal(currentModId));
        }

        /// <summary>
        /// Adds one text item per available mod that passes include (all mods when include is
        /// null), wires its click to addAction and queues a callback that sets the icon once it is
        /// rendered. All callbacks are handed to the icon cache in a single call after the loop.
        /// </summary>
        private static void AddModItems(ToolStripItemCollection items, ModManager modManager, LicenseManager licenseManager, Action<AvailableMod> addAction, Func<AvailableMod, bool> include = null)
        {
            var modIconsToRender = 
                new List<KeyValuePair<ModDefinition, Action<byte[]>>>();

            foreach (AvailableMod availableMod in AvailableMod.Enumerate(modManager.RequireService<InstalledMods>(), licenseManager).Where(include ?? (mod => true)))
            {
                // The item is created with text only; its image arrives later through the queued
                // callback.
                var item = items.Add(availableMod.Definition.Name);
                // Each lambda captures its own availableMod, because a C# foreach variable is
                // fresh on every iteration, so each item acts on its own mod.
                item.Click += (sender, args) => addAction(availableMod);
                modIconsToRender.Add(new KeyValuePair<ModDefinition, Action<byte[]>>(
                    availableMod.Definition,
                    iconBytes =>
                    {
                        // The icon may arrive after the menu has closed and its items were
                        // disposed, in which case it is dropped instead of being set on a dead
                        // item.
                        if (item.IsDisposed) return;
                        // The icon is copied into a bitmap of its own, so the stream can be
                        // disposed right after.
                        using (var iconBytesStream = new MemoryStream(iconBytes))
                        using (var decodedIcon = Image.FromStream(iconBytesStream))
                        {
                            var icon = new Bitmap(decodedIcon);
                            item.Image = icon;
                        }
                    }                    
                ));
            }
            // Rendering is requested asynchronously with the main form, so the menu can be shown
            // before any mod icons are ready.
            ModDefinitionIconCache.RenderModIconsAsync(modManager, MainForm.Current, modIconsToRender);
        }

        private static bool AddSwitchPlotItems(ToolStripMenuItem menu, VisualRegistry registry, LicenseManager licenseManager, Visual visual)
        {
            // The targets come from the visual's internal content and the licence, so only
            // conversions valid for this visual and licence are listed.
            foreach (VisualFactory factory in registry.ListConversionTargets(visual.InternalContent, licenseManager))
            {
                var item = new ToolStripMenuItem(factory.DisplayName, factory.GetIcon());
                // The switch is requested by type id only; the second argument is always null from
                // here.
                item.Click += (_, __) => visual.SwitchVisualization(factory.TypeId, null);
                menu.DropDownItems.Add(item);
            }
            // The menu is freshly created by the caller, so this count equals the number of
            // conversion targets added.
            return menu.DropDownItems.Count > 0;
        }

        /// <summary>
        /// Adds a "Show Annotations" menu item.
        /// </summary>
        /// <param name="contextMenu">the context menu to add the item to.</param>
        /// <param name="visualContent">The visual content to add a Show Details button to.</param>
        [DoNotUseOutsideAssembly]
        internal static void AddShowAnnotationsMenuItem(this ContextMenuStrip contextMenu, VisualContent visualContent)
        {
            ToolStripMenuItem showAnnotations = new ToolStripMenuItem(Resources.AddShowAnnotationsMenuItem, null, ShowAnnotations_click);
            showAnnotations.Tag = visualContent;
            // The item is disabled when the visual has no annotations, and its Tag carries the
            // content to the shared click handler.
            showAnnotations.Enabled = visualContent.Visual.Annotations.Count > 0;
            contextMenu.Items.Add(showAnnotations);
        }

        private static void ShowAnnotations_click(object sender, EventArgs e)
        {
            VisualContent visualContent = (VisualContent)((ToolStripMenuItem)sender).Tag;
            // Toggles the flag, so one entry both shows and hides the annotations.
            visualContent.Visual.ShowAnnotations = !visualContent.Visual.ShowAnnotations;
        }
        /// <summary>
        /// Adds a "Add New Comment" menu item.
        /// </summary>
        /// <param name="contextMenu">the context menu to add the item to.</param>
        /// <param name="menuItemRegistry">the current main form DataPanel.MenuItemRegistry</param>
        /// <param name="contextMenuOpeningPoint">The point in the plot, from the mouse position which the context menu opened at, that defines the position of the added comment.</param>
        internal static void AddAddNewCommentMenuItem(this ContextMenuStrip contextMenu, MenuItemRegistry menuItemRegistry, Point contextMenuOpeningPoint)
        {
            MenuItemHandler handler;
            // If no handler is registered for adding comments, the entry is left out entirely.
            if (!menuItemRegistry.TryGetHandler(MenuItemIdentifiers.AddNewComment, out handler))
                return;

            ToolStripMenuItem addNewComment = new ToolStripMenuItem
            {
                Text = Resources.PlotContextMenuAddComment,
                Image = Resources.StartConversation,
                ShowShortcutKeys = false,
                Enabled = handler.IsEnabled()
            };
            // The point is captured when the menu is built, so the comment is placed where the
            // menu was opened, not where the click lands.
            addNewComment.Click += (sender, args) => FormsMenuItems.AddNewComment(contextMenuOpeningPoint);
            contextMenu.Items.Add(addNewComment);
        }

        /// <summary>
        /// Adds a "Show Insights" menu item.
        /// </summary>
        /// <param name="contextMenu">the context menu to add the item to.</param>
        /// <param name="menuItemRegistry">the current main form DataPanel.MenuItemRegistry</param>
        /// <param name="contextMenuOpeningPoint">The point in the plot, from the mouse position which the context menu opened at, that determines what to filter on.</param>
        [DoNotUseOutsideAssembly]
        internal static void AddShowInsightsForMarking(this ContextMenuStrip contextMenu, MenuItemRegistry menuItemRegistry, Point contextMenuOpeningPoint)
        {
            MenuItemHandler handler;
            // Same pattern as the add-comment entry: no registered handler means no entry, and the
            // handler only supplies the enabled state.
            if (!menuItemRegistry.TryGetHandler(MenuItemIdentifiers.AddShowInsightsForMarking, out handler))
                return;

            ToolStripMenuItem showInsights = new ToolStripMenuItem
            {
                Text = Resources.ContextMenu_AnalyzeMarkedData,
                Image = Resources.Recommendations,
                ShowShortcutKeys = false,
                Enabled = handler.IsEnabled()
            };
            // The captured opening point is what the insights are filtered on.
            showInsights.Click += (sender, args) => FormsMenuItems.ShowInsightsForMarking(contextMenuOpeningPoint);
            contextMenu.Items.Add(showInsights);
        }


        /// <summary>
        /// Adds a "Create Details Visualization" menu item.
        /// </summary>
        /// <param name="contextMenu">the context menu to add the item to.</param>
        /// <param name="registry">the visual registry to look for detail visualizations factories in.</param>
        /// <param name="licenseManager">the license manager to use.</param>
        /// <param name="visualContent">the visual content to create detail visualizations from.</param>
        /// <param name="owner">the owner control to use for dialogs.</param>
        [DoNotUseOutsideAssembly]
        internal static void AddCreateDetailsMenuItems(this ContextMenuStrip contextMenu, VisualRegistry registry, LicenseManager licenseManager, VisualContent visualContent, Control owner)
        {
            if (!LicenseUtilities.IsClosePanelAvailable(visualContent, licenseManager))
                return;
            // The submenu is always added once the licence check passes. It is enabled only when
            // the content can create a details visualization and at least one factory or mod item
            // exists; because of the short-circuit, items are not even built when creation is not
            // possible, so a disabled submenu is empty.
            var createDetailsMenu = new ToolStripMenuItem(Resources.PlotContextMenuDetailsVisualization);
            if (visualContent.CanCreateDetailsVisualization() && AddDetailsPlotItems(createDetailsMenu, registry, licenseManager, visualContent, owner))
                createDetailsMenu.Enabled = true;
            else
                createDetailsMenu.Enabled = false;
            contextMenu.Items.Add(createDetailsMenu);
        }

        private static bool AddDetailsPlotItems(ToolStripMenuItem menu, VisualRegistry registry, LicenseManager licenseManager, VisualContent visualContent, Control owner)
        {
            foreach (VisualFactory factory in registry.ListDetailsTargets(licenseManager))
            {
                // The ellipsis signals that choosing the item may open a table-selection dialog
                // before anything is created.
                var item = new ToolStripMenuItem(Localization.Format("{0}...", factory.DisplayName), factory.GetIcon(), (_, __) => CreateDetailsVisualization(visualContent, owner, factory.TypeId));
                menu.DropDownItems.Add(item);
            }

            // Add menu items for mods
            var modManager = visualContent.Context.GetAncestor<Document>().ModManager;
            // No include filter is passed, so every available mod is offered as a details target.
            AddModItems(menu.DropDownItems, modManager, licenseManager, availableMod => ModManagementWebView.CreateDetailsVisualization(visualContent, availableMod));

            return menu.DropDownItems.Count > 0;
        }

        private static void CreateDetailsVisualization(VisualContent visualContent, Control owner, TypeIdentifier typeId)
        {
            DataTable dataTable = VisualContent.GetDataTable(visualContent);
            // A table group with several tables makes the user pick one; with a single table its
            // own table is used without asking.
            if (dataTable.TableGroup.TableIdentifiers.Count > 1)
            {
                DetailsVisualizationDialog selectTableDialog = new DetailsVisualizationDialog(dataTable);
                // Cancelling the dialog aborts creation entirely rather than falling back to the
                // original table.
                if (selectTableDialog.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK)
                    dataTable = selectTableDialog.DataTable;
                else
                    return;
            }

            visualContent.CreateDetailsVisualization(dataTable, typeId, null);
        }

        internal static void AddCloseMenuItem(this ContextMenuStrip contextMenu, VisualContent visualContent)
        {
            var closeMenu = new ToolStripMenuItem(Resources.PlotContextMenuClose);
            closeMenu.Click += closeToolStripMenuItem_Click;

            // The content to close travels in Tag and is read back by the shared static click
            // handler.
            closeMenu.Tag = visualContent;
            contextMenu.Items.Add(closeMenu);
        }

        private static void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Tag is read back with as, so it yields the VisualContent that AddCloseMenuItem
            // stored there.
            var visual = ((ToolStripItem)sender).Tag as VisualContent;
            visual.Close();
        }

        internal static void AddVisualizationFeaturesMenuItem(this ContextMenuStrip contextMenu, ToolStripMenuItem[] items)
        {
            // A separator precedes the features submenu unless the menu is empty or already ends
            // in one.
            AddSeparatorIfNeeded(contextMenu.Items);
            var visualizationFeatures = new ToolStripMenuItem(Resources.PlotContextMenuVisualizationFeatures);
            visualizationFeatures.DropDownItems.AddRange(items);
            contextMenu.Items.Add(visualizationFeatures);
        }

        /// <summary>
        /// Adds a separator to the menu unless the menu is empty or the last added item in
        /// the menu was a separator.
        /// </summary>
        /// <param name="collection">the collection to add to</param>
        internal static void AddSeparatorIfNeeded(this ToolStripItemCollection collection)
        {
            // An empty collection gets no separator, so a menu never starts with one.
            if (collection.Count == 0)
                return;
            int lastAddedIndex = collection.Count - 1;

            // Only the last item is checked: [Copy] becomes [Copy, separator], while [Copy,
            // separator] stays as it is.
            if (!(collection[lastAddedIndex] is ToolStripSeparator))
                collection.Add(new ToolStripSeparator());
        }

        public static void DisposeOnClose(this ContextMenuStrip menu)
        {
            // Dispose is posted with BeginInvoke so it runs after the Closed event has finished,
            // not while the strip is still raising its own event.
            menu.Closed += (sender, args) => menu.BeginInvoke(new Action(menu.Dispose));
        }
    }
}
