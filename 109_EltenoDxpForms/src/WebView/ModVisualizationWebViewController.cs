/*
 * Controls a mod visualization's web view on top of the plot controller base. It maps document
 * nodes to property page titles and handles page-bus topics for saving the mod and loading a
 * manifest from disk. It trims the context menu when no mod is referenced. It builds the property
 * dialog with pages chosen from the model's axes, tooltips and color axis, and adds legend and
 * per-axis selector toggles to the features menu. The dialog's icon is set through the shared mod
 * icon cache, so it may arrive later on the main form's thread. The last folder picked for a
 * manifest is held in a static field shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Mods;

using ApplicationResources = Elteno.Dxp.Application.Properties.Resources;


namespace Elteno.Dxp.Forms.WebView
{
    [DoNotUseOutsideAssembly]
    internal sealed class ModVisualizationWebViewController : PlotWebViewController<ModVisualizationWebView, ModVisualization>
	{
        /// <summary>
        /// Shared by all instances for the life of the process. It is null until a manifest is
        /// first picked, and Directory.Exists returns false for null.
        /// </summary>
        private static string  lastSelectedFolderPath;

        public ModVisualizationWebViewController(ModVisualizationWebView webView)
            : base(webView)
		{
            // Runs DisposeDialogsAndMenus whenever the model's mod-definition trigger fires.
            EventManager.AddEventHandler(DisposeDialogsAndMenus, webView.Model.GetModDefinitionTrigger());
        }

		/// <summary>
		/// Checks the data, legend and color axis nodes first, then the mod axes. A mod axis takes
		/// its title from the matching axis definition in the trusted mod definition, but only when
		/// that property control is visible; every other case falls back to the base page.
		/// </summary>
		protected override string GetPropertyPage(PropertyContext context)
		{
			DocumentNode node = context.Target;
			if (node == Model.Data)
			{
				return Resources.DataPropertyDialogTitle;
			}
			if (node == Model.Legend)
            {
				return Resources.LegendPropertyPageTitle;
			}
            // The color axis node only counts when the model reports that it has one.
            if (Model.HasColorAxis && (node == Model.ColorAxis))
            {
                return Resources.ColorsPropertyDialogTitle;
            }
            var modAxis = Model.EnumerateModAxes().FirstOrDefault(a => node == a);
            if (modAxis != null)
            {
                // Null-conditional, so a visualization with no mod reference falls through to the
                // base page.
                var modDeinition = Model.ModReference?.ModDefinition.GetTrustedModDefinition();
                if (modDeinition != null && modDeinition.TryGetAxis(modAxis.Name, out var axisDefinition))
                {
                    if (axisDefinition.PropertyControl.Visible)
                    {
                        return axisDefinition.PropertyControl.Title;
                    }
                }
            }
            return base.GetPropertyPage(context);
		}

        /// <summary>
        /// Returns true for the two mod topics it handles here; any other subject goes to the base
        /// handler.
        /// </summary>
        protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
        {
            switch (topic.Subject)
            {
                case "elteno.mods.saveas":
                    // Passes a null definition when the model has no mod reference.
                    VisualizationsWebViewController.SaveAs(Host, Model.ModReference?.ModDefinition);
                    return true;

                case "elteno.mods.browsemanifest":
                    BrowseManifest();
                    return true;

                default:
                    return base.HandleTopicPublished(topic, message);
            }
        }

        /// <summary>
        /// Without a mod reference the menu is emptied and holds only a close item, and the base
        /// items are never added.
        /// </summary>
        protected override void InitContextMenu(ContextMenuStrip contextMenu)
        {
            if (Model.ModReference == null)
            {
                ContextMenuUtilities.DisposeMenuContents(contextMenu);
                ContextMenuUtilities.AddCloseMenuItem(contextMenu, Model);
                return;
            }

            base.InitContextMenu(contextMenu);
        }

        /// <summary>
        /// Compares the proposed name, ignoring case, with six built-in page titles. An axis titled
        /// the same as the legend page in any casing is passed through
        /// ModAxis_PropertyPageUniqueNameWrapper; any name not on the list is returned unchanged.
        /// </summary>
        private static string GetUniqueModAxisName(string proposedName)
        {
            if (new[]
            {
                Resources.GeneralPropertyDialogTitle,
                Resources.DataPropertyDialogTitle,
                Resources.AppearancePropertyDialogTitle,
                Resources.ColorsPropertyDialogTitle,
                Resources.LegendPropertyPageTitle,
                Resources.SelectionsPropertyDialogTitle
            }.Contains(proposedName, StringComparer.InvariantCultureIgnoreCase))
            {
                return Resources.ModAxis_PropertyPageUniqueNameWrapper.Printf(proposedName);
            }
            return proposedName;
        }

        /// <summary>
        /// With a mod definition, pages are added in this order: general, data, appearance (when
        /// there is a color axis), one per visible mod axis, colors (when there is a color axis),
        /// actions, tooltips (when enabled), legend, selections, rules.
        /// </summary>
        protected override void InitPropertyDialog(PropertyDialog propertyDialog)
        {
            base.InitPropertyDialog(propertyDialog);

            propertyDialog.AddPage(Resources.GeneralPropertyDialogTitle, model =>
                    new GeneralPropertyPage(Model, "123100"));

            // make property dialog icon show the mod icon
            var modDefinition = Model.ModReference?.ModDefinition;

            // Without a mod definition the method returns after adding only the General page, so
            // none of the later pages are added.
            if (modDefinition == null)
            {
                return;
            }

            var updateIconActions = new List<KeyValuePair<ModDefinition, Action<byte[]>>>
            {
                new KeyValuePair<ModDefinition, Action<byte[]>>(modDefinition, iconBytes =>
                {
                    // Runs immediately when the icon is already cached, or later through
                    // MainForm.Current's BeginInvoke. It turns the PNG bytes into a bitmap and
                    // sets the dialog icon from the bitmap's icon handle.
                    using (var ms = new MemoryStream(iconBytes))
                    using (var img = Image.FromStream(ms))
                    using (var bitmap = new Bitmap(img))
                    {
                        propertyDialog.Icon = Icon.FromHandle(bitmap.GetHicon());
                    }
                }),
            };

            // The model is passed as the service provider for rendering, and MainForm.Current as
            // the control whose thread runs the callback.
            ModDefinitionIconCache.RenderModIconsAsync(this.Model, MainForm.Current, updateIconActions);

            propertyDialog.AddPage(Resources.DataPropertyDialogTitle, model =>
                    new DataPropertyPage(Model, "123101"));

            if (Model.ColorAxis != null)
            {
                propertyDialog.AddPage(Resources.AppearancePropertyDialogTitle, model =>
                        new ModVisualizationAppearancePropertyPage(this.Model, "123106"));
            }
         
            // Each visible mod axis gets a page titled from its property control, renamed by
            // GetUniqueModAxisName when it matches a built-in page title.
            foreach (var kvp in Model.EnumerateVisibleModAxesPropertyControls())
            {
                propertyDialog.AddPage(
                    GetUniqueModAxisName(kvp.Second.PropertyControl.Title),
                    model => new ModAxisPropertyPage(kvp.First, "123105"));
            }

            if (Model.ColorAxis != null)
                {
                    propertyDialog.AddPage(Resources.ColorsPropertyDialogTitle, model =>
                        new ColoringPropertyPage(Model.ColorAxis, "123102"));
            }

            propertyDialog.AddPage(Resources.ActionsPropertyDialogTitle, _ =>
                new ActionsPropertyPage(Model, "123109"));

            if (Model.HasTooltips)
            {
                propertyDialog.AddPage(Resources.ToolTipsPropertyDialogTitle, model =>
                        new DetailsPropertyPage(Model.Details, "123107"));
            }

            propertyDialog.AddPage(Resources.LegendPropertyPageTitle, a => new LegendPropertyPage(Model.Legend, "123103"));

            propertyDialog.AddPage(Resources.SelectionsPropertyDialogTitle, _ => new SelectionsPropertyPage(Model, "123104"));

            propertyDialog.AddPage(Resources.RulesPropertyDialogTitle, model =>
            {
                // Runs each time the page factory is invoked and hands the page whatever
                // TryGetFilterRules writes to its out parameter; the boolean result is not
                // checked.
                Model.TryGetFilterRules(out var filterRules);

                return new RulesPropertyPage(filterRules, "123108");
            });
        }

        /// <summary>
        /// Adds a legend toggle when the model supports a visible legend, then one selector toggle
        /// for each mod axis that has a placement.
        /// </summary>
        protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
        {
            base.InitVisualizationFeaturesMenuCore(e);

            // Legend menu item
            if (Model.SupportsVisibleLegend)
            {
                var legendMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuLegend)
                {
                    Checked = Model.Legend.Visible,
                };

                legendMenuItem.Click += (sender, args) =>
                    Model.Legend.Visible = !Model.Legend.Visible;

                e.AddMenuItem(legendMenuItem);
            }
            // ModAxis selector menu items
            foreach (var modAxis in Model.EnumerateModAxes())
            {
                // Axes placed nowhere get no selector item.
                if (modAxis.Placement == ModDefinition.AxisPlacement.None)
                { 
                    continue; 
                }
                var modAxisSelectorMI = new ToolStripMenuItem(ApplicationResources.PlotOptionsMenuModAxisSelector.Printf(modAxis.Name))
                {
                    Checked = modAxis.ShowAxisSelector
                };

                // Each handler captures its own modAxis, because a foreach variable is fresh on
                // each iteration in C# 5 and later.
                modAxisSelectorMI.Click += (sender, args) =>
                    modAxis.ShowAxisSelector = !modAxis.ShowAxisSelector;

                e.AddMenuItem(modAxisSelectorMI);
            }
        }

        /// <summary>
        /// Starts in the last chosen folder if it still exists. Otherwise it starts in the "mods"
        /// source checkout root if one is found, and otherwise in the dialog's default folder.
        /// </summary>
        private void BrowseManifest()
        {
            using (var dlg = new OpenFileDialog())
            {
                if (System.IO.Directory.Exists(lastSelectedFolderPath))
                {
                    dlg.InitialDirectory = lastSelectedFolderPath;
                }
                else if (InternalIOUtilities.TryGetSourceCheckoutRootFolder("mods", out var sourceRoot))
                {
                    dlg.InitialDirectory = sourceRoot;
                }

                dlg.FileName = string.Empty;
                dlg.Filter = Resources.ModManifestOpenDialogFilter;
                if (dlg.ShowDialog(Host) == DialogResult.OK)
                {
                    // The folder is remembered only after OK, so a cancelled dialog keeps the
                    // earlier one.
                    lastSelectedFolderPath = Path.GetDirectoryName(dlg.FileName);
                    View.LoadModFromManifestFile(dlg.FileName);
                }
            }
        }
    }
}
