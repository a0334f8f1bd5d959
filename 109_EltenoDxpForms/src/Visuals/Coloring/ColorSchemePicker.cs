/*
 * Shows a button that opens a context menu of color schemes and hands the one the user picks to
 * its owner. Initialize stores the application, the current coloring (which may be null) and the
 * allowed rule modes, and wires the menu handlers. Every click on the button then rebuilds three
 * groups of entries: colorings of other visualizations grouped by page, preset schemes placed
 * between two separators, and document templates. Each entry carries a ColorSchemeDefinition in
 * its Tag. Choosing an entry, or loading a scheme from the library or a file, passes that
 * definition to SetSelectedSchemeDelegateImplementation. The save items only raise events for the
 * owner to handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Compatibility;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
    using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

    /// <summary>
    /// Color scheme picker that displays a button with color preview that will suggest color schemes when clicked.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ColorSchemePicker : UserControl
    {
        /// <summary>
        /// Callback the owner supplies to receive a chosen scheme; the sender passed is always this
        /// picker.
        /// </summary>
        internal delegate void SetSelectedSchemeDelegate(ColorSchemeDefinition colorSchemeDefinition, object sender);
        /// <summary>
        /// Signature of the three save events; the only argument is the picker itself, so handlers
        /// read the scheme from their own state.
        /// </summary>
        internal delegate void ExportColorSchemeEventHandler(object sender);

        /// <summary>
        /// Raised by the Save as &gt; File item; null-conditional invocation makes it a no-op with
        /// no subscriber.
        /// </summary>
        internal event ExportColorSchemeEventHandler SaveToFile;
        internal event ExportColorSchemeEventHandler SaveToLibrary;
        internal event ExportColorSchemeEventHandler SaveToDocument;

        /// <summary>
        /// Width and height of each scheme entry; the width also sets the preview bitmap, which is
        /// drawn 8 pixels high.
        /// </summary>
        private Size colorPickerItemSize = new Size(270, 26);

        private AnalysisApplication analysisApplication;
        /// <summary>
        /// Copy of the preset schemes made in Initialize; while null,
        /// AddPreDefinedColorSchemeDefinitions leaves the preset range untouched.
        /// </summary>
        private List<ColorSchemeDefinition> preDefinedColorSchemeDefinitions;

        /// <summary>
        /// Invoked without a null check by every selection path, so the owner must set it before
        /// the menu can be used.
        /// </summary>
        private SetSelectedSchemeDelegate setSelectedSchemeDelegateImplementation;

        /// <summary>
        /// The coloring being edited; null when the picker is used without one, which hides Apply
        /// and Save as and relaxes the preset filters.
        /// </summary>
        private Coloring coloring;
        /// <summary>
        /// Rule modes an entry must match to be listed; every builder method dereferences it, so
        /// Initialize must run before the first menu open.
        /// </summary>
        private IList<RuleMode> supportedColorModes;

        /// <summary>
        /// Display name of the last scheme chosen from a menu entry or the library.
        /// </summary>
        private string selectedDisplayName;

        internal SetSelectedSchemeDelegate SetSelectedSchemeDelegateImplementation
        {
            get
            {
                return setSelectedSchemeDelegateImplementation;
            }
            set
            {
                setSelectedSchemeDelegateImplementation = value;
            }
        }

        /// <summary>
        /// Holds only a display name; setting it does not change which scheme is applied.
        /// </summary>
        internal string SelectedScheme
        {
            get
            {
                return selectedDisplayName;
            }
            set
            {
                selectedDisplayName = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ColorSchemePicker()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The initialize method.
        /// </summary>
        /// <param name="analysisApplication">The analysisApplication to associate the ColorSchemePicker with, used to retrieve libraries and library context.</param>
        /// <param name="coloring">The Coloring object to associate the ColorSchemePicker with.</param>
        /// <param name="supportedColorModes">Supported color modes to display.</param>
        public void Initialize(AnalysisApplication analysisApplication, Coloring coloring, IList<RuleMode> supportedColorModes)
        {
            // Each call attaches the click handlers again, so a repeated Initialize should be
            // paired with Uninitialize to avoid handlers running twice.
            this.coloring = coloring;
            this.analysisApplication = analysisApplication;
            this.supportedColorModes = supportedColorModes;

            // Serverless hides the library items entirely; being offline keeps them visible but
            // disabled.
            var service = this.analysisApplication.GetService<ConnectivityService>();
            var isServerless = service.Serverless;
            var isOnline = service.IsOnline;

            this.openFromLibraryToolStripMenuItem.Visible = !isServerless;

            this.libraryItemToolStripMenuItem.Visible = !isServerless;
            this.libraryItemToolStripMenuItem.Enabled = isOnline;
            this.openFromLibraryToolStripMenuItem.Enabled = isOnline;
            if (isOnline)
            {
                // The library handler is attached only when online; removing it in Uninitialize is
                // still harmless, because removing a delegate that was never added does nothing.
                this.openFromLibraryToolStripMenuItem.Click += this.OpenFromLibraryMenuItem_Click;
            }

            // Copied into a new list so later filtering never touches the shared preset
            // collection.
            this.preDefinedColorSchemeDefinitions = new List<ColorSchemeDefinition>(ColorSchemeDefinition.PresetSchemes);

            this.openFromFileToolStripMenuItem.Click += this.OpenFromFileMenuItem_Click;

            this.applyToVisualizationToolStripMenuItem.Click += this.ApplyToVisualizationToolStripMenuItem_Click;
            // The chained assignment gives the separator, Apply and Save as the same visibility:
            // shown only when a coloring exists.
            this.aboveApplyToolStripSeparator.Visible = this.applyToVisualizationToolStripMenuItem.Visible = this.saveAsToolStripMenuItem.Visible = coloring != null;
        }

        /// <summary>
        /// Removes attached event handlers.
        /// </summary>
        public void Uninitialize()
        {
            // The null checks allow Uninitialize to run even if the controls were never created.
            if (this.openFromFileToolStripMenuItem != null)
            {
                this.openFromFileToolStripMenuItem.Click -= this.OpenFromFileMenuItem_Click;
            }

            if (this.openFromLibraryToolStripMenuItem != null)
            {
                this.openFromLibraryToolStripMenuItem.Click -= this.OpenFromLibraryMenuItem_Click;
            }

            if (this.applyToVisualizationToolStripMenuItem != null)
            {
                this.applyToVisualizationToolStripMenuItem.Click -= this.ApplyToVisualizationToolStripMenuItem_Click;
            }

            // Clearing the events drops every outside subscriber, so the owner must subscribe
            // again after a new Initialize.
            this.SaveToFile = null;
            this.SaveToDocument = null;
            this.SaveToLibrary = null;
        }

        /// <summary>
        /// Update the picker with new supported color modes.
        /// </summary>
        public void UpdateControl(IList<RuleMode> modes)
        {
            // Only the stored modes change; the menu picks them up the next time the button is
            // clicked and the entries are rebuilt.
            this.supportedColorModes = modes;
        }

        /// <summary>
        /// Rebuilds the preset entries that sit between toolStripSeparatorAbovePredefined and
        /// toolStripSeparatorBelow, filtering by mode, value type and chart kind.
        /// </summary>
        private void AddPreDefinedColorSchemeDefinitions()
        {
            if (this.preDefinedColorSchemeDefinitions != null)
            {
                var fromIndex =
                    this.colorPickerContextMenuStrip.Items.IndexOf(this.toolStripSeparatorAbovePredefined);
                var toIndex =
                    this.colorPickerContextMenuStrip.Items.IndexOf(this.toolStripSeparatorBelow);
                // Removes everything strictly between the two separators, walking backwards so
                // indexes stay valid; with the separators at 2 and 5, items 4 and 3 are removed.
                for (int i = toIndex - 1; i > fromIndex; i--)
                {
                    this.colorPickerContextMenuStrip.Items.RemoveAt(i);
                }

                // New entries are inserted right after the upper separator, and index advances so
                // they keep the preset order.
                var index = fromIndex + 1;

                HeatMap isHeatmap = null;
                if (this.coloring != null)
                {
                    // A heat map ancestor of the coloring switches which plot-default presets are
                    // allowed below.
                    isHeatmap = this.coloring.Context.GetAncestor<HeatMap>();
                }

                foreach (ColorSchemeDefinition schemeDefinition in this.preDefinedColorSchemeDefinitions)
                {
                    if (!this.supportedColorModes.Contains(schemeDefinition.RuleMode))
                    {
                        continue;
                    }

                    // Numeric-only presets are dropped when the coloring is not numeric; with no
                    // coloring they are kept.
                    if (schemeDefinition.RequiresNumericType
                        && this.coloring != null
                        && this.coloring.RuleType != ColorRuleType.Numeric)
                    {
                        continue;
                    }

                    // Categorical presets appear only when the current coloring is itself
                    // categorical; with no coloring they pass this test.
                    if (this.coloring != null
                        && schemeDefinition.RuleMode == RuleMode.Categorical
                        && !(this.coloring.RuleMode == RuleMode.Categorical))
                    {
                        continue;
                    }

                    // Heat maps get no continuous plot defaults and other charts get no heat map
                    // defaults. With no coloring, heat map presets are always hidden.
                    if ((isHeatmap != null)
                        && (schemeDefinition.PlotDefault == PlotDefault.Continuous))
                    {
                        continue;
                    }

                    if ((isHeatmap == null)
                        && (schemeDefinition.PlotDefault == PlotDefault.HeatMap))
                    {
                        continue;
                    }

                    this.colorPickerContextMenuStrip.Items.Insert(index, this.GetToolStripButton(schemeDefinition, schemeDefinition.DisplayName));
                    index++;
                }

                // If nothing was inserted, index still equals fromIndex + 1, and the lower
                // separator is hidden so that two separators never sit next to each other.
                if (index == fromIndex + 1)
                {
                    this.toolStripSeparatorBelow.Visible = false;
                }
                else
                {
                    this.toolStripSeparatorBelow.Visible = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the Templates submenu from the document's coloring templates whose rule mode is
        /// supported, and appends an edit entry.
        /// </summary>
        private void AddTemplateColorSchemes()
        {
            if (this.analysisApplication.Document != null)
            {
                ColoringTemplateCollection templates = this.analysisApplication.Document.ColoringTemplates;

                // Don't show templates unless they exist
                if ((templates == null) || (templates.Count == 0))
                {
                    this.templatesToolStripMenuItem.Visible = false;
                    return;
                }
                else
                {
                    this.templatesToolStripMenuItem.Visible = true;
                }

                // Cleared on every open, so the buttons and the edit item built last time are
                // discarded along with their click handlers.
                this.templatesToolStripMenuItem.DropDownItems.Clear();

                foreach (Coloring coloringCandidate in templates)
                {
                    if (!this.supportedColorModes.Contains(coloringCandidate.RuleMode))
                    {
                        continue;
                    }

                    // Each template is wrapped in a new definition, so choosing it passes a
                    // definition rather than the template object.
                    var definition = new ColorSchemeDefinition(coloringCandidate);
                    this.templatesToolStripMenuItem.DropDownItems.Add(this.GetToolStripButton(definition, definition.DisplayName));
                }

                // Counts only the template buttons just added, since the separator and edit item
                // are appended afterwards; if no template matched a supported mode, the submenu
                // stays hidden.
                if (templatesToolStripMenuItem.DropDown.Items.Count > 0)
                {
                    // Only display the Templates menu if it has at least one applicable item
                    this.templatesToolStripMenuItem.Visible = true;
                    this.templatesToolStripMenuItem.DropDown.Items.Add(new ToolStripSeparator());

                    var editColorSchemes = new ToolStripMenuItem(Properties.Resources.EditColorSchemes);
                    editColorSchemes.Click += this.EditColorSchemes_Click;
                    this.templatesToolStripMenuItem.DropDown.Items.Add(editColorSchemes);
                }
                else
                {
                    this.templatesToolStripMenuItem.Visible = false;
                }
            }
            else
            {
                this.templatesToolStripMenuItem.Visible = false;
            }
        }

        /// <summary>
        /// Lists the colorings used by other visualizations in the document, one submenu per page,
        /// so a scheme can be copied from them.
        /// </summary>
        private void AddVisualizationColorSchemeDefinitions()
        {
            if (this.analysisApplication.Document != null)
            {
                // Service of the visualization that owns the current coloring; it is null without
                // a coloring, and then nothing is excluded below.
                var service = this.coloring?.Context.GetService<IColorRuleVisualization>();
                this.fromVisualizationToolStripMenuItem.DropDownItems.Clear();
                // Hidden first and shown again only if at least one page gets an entry.
                this.fromVisualizationToolStripMenuItem.Visible = false;

                foreach (Page page in this.analysisApplication.Document.Pages)
                {
                    var pageMenuItem = new ToolStripMenuItem(page.Title);
                    foreach (Visual visual in page.Visuals)
                    {
                        Visualization candidateVisualization = visual.As<Visualization>();
                        if (candidateVisualization != null)
                        {
                            var testService = candidateVisualization.Context.GetService<IColorRuleVisualization>();
                            // Skips the visualization that owns the current coloring, and visuals
                            // without a coloring service.
                            if ((testService != null) && (testService != service))
                            {
                                using (var colorings = testService.GetColoring().GetEnumerator())
                                {
                                    while (colorings.MoveNext())
                                    {
                                        var coloring = colorings.Current;
                                        // Skips colorings the current visualization already uses,
                                        // compared with Equals.
                                        if (service == null || !service.GetColoring().Any(c => c.Equals(coloring)))
                                        {
                                            var schemeDefinition = new ColorSchemeDefinition(coloring);
                                            if (this.supportedColorModes.Contains(schemeDefinition.RuleMode))
                                            {
                                                string title = visual.Title;
                                                Visualization internalVis = coloring.Context.GetAncestor<Visualization>();
                                                // When the coloring belongs to a visualization
                                                // nested inside the candidate, the title combines
                                                // both names so the source stays clear.
                                                if (internalVis != null && candidateVisualization != internalVis)
                                                {
                                                    title = Localization.Format(Properties.Resources.ColorSchemePicker_ColorSchemeFromInternalVisualizationTitleTemplate,
                                                                                candidateVisualization.Title, internalVis.Title);
                                                }

                                                pageMenuItem.DropDown.Items.Add(this.GetToolStripButton(schemeDefinition, title));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Pages with no matching coloring are left out of the submenu.
                    if (pageMenuItem.DropDown.Items.Count > 0)
                    {
                        this.fromVisualizationToolStripMenuItem.DropDownItems.Add(pageMenuItem);
                    }
                }

                if (fromVisualizationToolStripMenuItem.DropDown.Items.Count > 0)
                {
                    this.fromVisualizationToolStripMenuItem.Visible = true;
                }
            }
            else
            {
                this.fromVisualizationToolStripMenuItem.Visible = false;
            }
        }

        /// <summary>
        /// Builds one menu entry: the text above an 8-pixel-high preview strip of the scheme, with
        /// the definition stored in Tag for the click handler.
        /// </summary>
        private ToolStripButton GetToolStripButton(ColorSchemeDefinition schemeDefinition, string text)
        {
            var button = new ToolStripButton();

            // Create a preview of the scheme
            var image = new Bitmap(this.colorPickerItemSize.Width, 8);
            GraphicsUnit unit = GraphicsUnit.Pixel;
            // Bounds come back in pixels because unit is passed as Pixel, covering the whole
            // bitmap.
            var bounds = image.GetBounds(ref unit);

            using (Graphics imageGraphics = Graphics.FromImage(image))
            {
                // The scheme draws through a compatibility wrapper sized to the rounded bounds,
                // not the raw Graphics.
                using (var graphicsWrapper = imageGraphics.CreateCompatibilityGraphics(Rectangle.Round(bounds)))
                {
                    schemeDefinition.Draw(graphicsWrapper.Graphics, bounds);
                }
            }

            button.TextImageRelation = TextImageRelation.TextAboveImage;
            button.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            button.TextAlign = ContentAlignment.TopLeft;
            button.ImageAlign = ContentAlignment.BottomLeft;
            // No scaling, so the preview keeps its 270 by 8 pixel size.
            button.ImageScaling = ToolStripItemImageScaling.None;
            button.Text = text;
            button.Image = image;
            button.Tag = schemeDefinition;
            button.Size = this.colorPickerItemSize;
            button.ToolTipText = text;
            // Every entry shares this handler, which reads the definition back from Tag.
            button.Click += this.ColorPickerMenuItem_Click;
            return button;
        }

        /// <summary>
        /// Opens the menu and refreshes its contents on each click, so changes to the document,
        /// templates or modes show up next time.
        /// </summary>
        private void ColorPickerButton_Click(object sender, EventArgs e)
        {
            this.colorPickerContextMenuStrip.Show(this.colorPickerButton, new Point(0, this.colorPickerButton.Height));

            // Layout is suspended while items are removed and inserted, then resumed once all
            // groups are built.
            this.colorPickerContextMenuStrip.SuspendLayout();

            this.AddVisualizationColorSchemeDefinitions();

            this.AddPreDefinedColorSchemeDefinitions();

            this.AddTemplateColorSchemes();

            // Must run after all three builders, because it depends on the visibility they set:
            // the separator above the presets shows only when a group sits above it.
            if (this.fromVisualizationToolStripMenuItem.Visible || this.templatesToolStripMenuItem.Visible)
            {
                this.toolStripSeparatorAbovePredefined.Visible = true;
            }
            else
            {
                this.toolStripSeparatorAbovePredefined.Visible = false;
            }

            // Access keys are adjusted after rebuilding, since new entries may share or lack
            // mnemonics.
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(this.colorPickerContextMenuStrip);
            this.colorPickerContextMenuStrip.ResumeLayout();
        }

        /// <summary>
        /// Accepts either item type and reads the definition from Tag; any other sender, or a
        /// missing Tag, selects nothing.
        /// </summary>
        private void ColorPickerMenuItem_Click(object sender, EventArgs e)
        {
            ColorSchemeDefinition schemeDefinition = null;
            if (sender is ToolStripButton)
            {
                schemeDefinition = (ColorSchemeDefinition)((ToolStripButton)sender).Tag;
            }
            else if (sender is ToolStripMenuItem)
            {
                schemeDefinition = (ColorSchemeDefinition)((ToolStripMenuItem)sender).Tag;
            }

            if (schemeDefinition != null)
            {
                this.SelectedScheme = schemeDefinition.DisplayName;
                this.SetSelectedSchemeDelegateImplementation(schemeDefinition, this);
            }
        }

        /// <summary>
        /// Opens a keyword search dialog restricted to the color scheme library item type; the
        /// callback below turns the selected entry into a coloring.
        /// </summary>
        private void OpenFromLibraryMenuItem_Click(object sender, EventArgs e)
        {
            if (this.analysisApplication != null)
            {
                var types = new List<InternalLibraryItemType>();
                types.Add(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.ColorScheme));

                Coloring newColoring = null;

                using (var dialog = new LibraryOpenByKeywordDialog(new LibraryOpenByKeyWordPromptModel(this.analysisApplication,
                                                                                                       types,
                                                                                                       delegate(LibraryManager libraryManager, LibraryEntry selectedEntry)
                                                                                                       {
                                                                                                           try
                                                                                                           {
                                                                                                               // A CanceledException makes the callback return
                                                                                                               // false, so no coloring is created for that entry.
                                                                                                               newColoring = Coloring.Create(selectedEntry, libraryManager.InternalLibraryManager);
                                                                                                           }
                                                                                                           catch (CanceledException)
                                                                                                           {
                                                                                                               return false;
                                                                                                           }

                                                                                                           // The library entry title becomes the scheme's
                                                                                                           // display name.
                                                                                                           newColoring.DisplayName = selectedEntry.Title;
                                                                                                           return true;
                                                                                                       },
                                                                                                       Properties.Resources.ColorSchemeOpenFromLibraryDialogTitle,
                                                                                                       "100129",
                                                                                                       Properties.Resources.AvailableColorSchemes
                                                                                                       )))
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        // On OK the callback has already run successfully, so newColoring holds
                        // the loaded coloring.
                        ColorSchemeDefinition definition = new ColorSchemeDefinition(newColoring);
                        this.SelectedScheme = definition.DisplayName;
                        this.SetSelectedSchemeDelegateImplementation(definition, this);
                    }
                }
            }
        }

        private void OpenFromFileMenuItem_Click(object sender, EventArgs e)
        {
            // Asks for a file with the dxpcolor extension and loads it through LoadFileAsCallback,
            // with the parent form as owner.
            LoadFileHelper.LoadFile(Properties.Resources.ColorSchemeOpenTitle,
                                    Properties.Resources.FileTypeDescription_ColorSchemeFile,
                                    "dxpcolor",
                                    null,
                                    null,
                                    this.LoadFileAsCallback,
                                    this.ParentForm);
        }

        private void ApplyToVisualizationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Modal dialog that shares the current coloring with other visualizations; it is
            // disposed once it closes.
            var dialog = new ShareColoringDialog();
            dialog.Initialize(this.coloring);
            dialog.ShowDialog(this);
            dialog.Dispose();
        }

        private void EditColorSchemes_Click(object sender, EventArgs e)
        {
            ColoringTemplateCollection collection = this.analysisApplication.Document.ColoringTemplates;

            using (var dialog = new EditColorSchemesDialog(collection))
            {
                // Every edit made in the dialog falls inside one aggregated transaction, committed
                // on OK and rolled back otherwise, so Cancel undoes all of them.
                AggregatedTransactionHandle th = collection.Transactions.BeginAggregatedTransaction();
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    th.Commit();
                }
                else
                {
                    th.Rollback();
                }
            }
        }

        private void SaveAsLibraryItemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.SaveToLibrary?.Invoke(this);
        }

        private void SaveAsFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.SaveToFile?.Invoke(this);
        }

        private void SaveAsDocumentColorSchemeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.SaveToDocument?.Invoke(this);
        }

        /// <summary>
        /// Reports to the load helper whether PerformLoad succeeded.
        /// </summary>
        private void LoadFileAsCallback(LoadFileHelper.LoadCallbackParameters parameters)
        {
            parameters.Success = this.PerformLoad(parameters.Filename);
        }

        /// <summary>
        /// Reads a scheme file into a new coloring and hands its definition to the owner; it
        /// returns false only when the content cannot be deserialized.
        /// </summary>
        private bool PerformLoad(string filename)
        {
            var tempColoring = new Coloring();

            // Only SerializationException is caught; errors from opening the file propagate to the
            // caller.
            using (Stream loadStream = File.OpenRead(filename))
            {
                try
                {
                    tempColoring.LoadScheme(loadStream);
                }
                catch (SerializationException)
                {
                    string errorMessage;
                    string extension = Path.GetExtension(filename);
                    // The message depends on the extension: one text for files that are not .xml
                    // or .dxpcolor, and another for files of those types whose content is not a
                    // valid scheme.
                    if (!(string.Equals(".xml", extension, StringComparison.OrdinalIgnoreCase) || string.Equals(".dxpcolor", extension, StringComparison.OrdinalIgnoreCase)))
                    {
                        errorMessage = string.Format(CultureInfo.InvariantCulture, Properties.Resources.ColorSchemePickerErrorMsg1, filename);
                    }
                    else
                    {
                        errorMessage = string.Format(CultureInfo.InvariantCulture, Properties.Resources.ColorSchemePickerErrorMsg2, filename);
                    }

                    MessageBoxUtilities.ShowLocalized(this, string.Empty, MessageBoxIcon.None, errorMessage);
                    return false;
                }
            }

            // The file name becomes the display name, so a file named Warm.dxpcolor gives a scheme
            // named Warm.
            tempColoring.DisplayName = Path.GetFileNameWithoutExtension(filename);

            var schemeDefinition = new ColorSchemeDefinition(tempColoring);

            this.SetSelectedSchemeDelegateImplementation(schemeDefinition, this);

            return true;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The container owns the context menu and tooltip, which were created with it, so
            // disposing it releases both.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ColorSchemePicker));
            this.colorPickerButton = new System.Windows.Forms.Button();
            this.colorPickerContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fromVisualizationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.templatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorAbovePredefined = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparatorBelow = new System.Windows.Forms.ToolStripSeparator();
            this.openFromLibraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.libraryItemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.documentColorSchemeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboveApplyToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.applyToVisualizationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.colorPickerContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // colorPickerButton
            // 
            this.colorPickerButton.FlatAppearance.BorderSize = 0;
            this.colorPickerButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ColorTemplates;
            resources.ApplyResources(this.colorPickerButton, "colorPickerButton");
            this.colorPickerButton.Name = "colorPickerButton";
            this.buttonToolTip.SetToolTip(this.colorPickerButton, resources.GetString("colorPickerButton.ToolTip"));
            this.colorPickerButton.UseVisualStyleBackColor = true;
            this.colorPickerButton.Click += new System.EventHandler(this.ColorPickerButton_Click);
            // 
            // colorPickerContextMenuStrip
            //
            this.colorPickerContextMenuStrip.Items.AddRange(new ToolStripItem[]
            {
                this.fromVisualizationToolStripMenuItem,
                this.templatesToolStripMenuItem,
                this.toolStripSeparatorAbovePredefined,
                this.toolStripSeparatorBelow,
                this.openFromLibraryToolStripMenuItem,
                this.openFromFileToolStripMenuItem,
                this.saveAsToolStripMenuItem,
                this.aboveApplyToolStripSeparator,
                this.applyToVisualizationToolStripMenuItem
            });
            this.colorPickerContextMenuStrip.Name = "colorPickerContextMenuStrip";
            resources.ApplyResources(this.colorPickerContextMenuStrip, "colorPickerContextMenuStrip");
            // 
            // fromVisualizationToolStripMenuItem
            // 
            this.fromVisualizationToolStripMenuItem.Name = "fromVisualizationToolStripMenuItem";
            resources.ApplyResources(this.fromVisualizationToolStripMenuItem, "fromVisualizationToolStripMenuItem");
            // 
            // templatesToolStripMenuItem
            // 
            this.templatesToolStripMenuItem.Name = "templatesToolStripMenuItem";
            resources.ApplyResources(this.templatesToolStripMenuItem, "templatesToolStripMenuItem");
            // 
            // toolStripSeparatorAbovePredefined
            // 
            this.toolStripSeparatorAbovePredefined.Name = "toolStripSeparatorAbovePredefined";
            resources.ApplyResources(this.toolStripSeparatorAbovePredefined, "toolStripSeparatorAbovePredefined");
            // 
            // toolStripSeparatorBelow
            // 
            this.toolStripSeparatorBelow.Name = "toolStripSeparatorBelow";
            resources.ApplyResources(this.toolStripSeparatorBelow, "toolStripSeparatorBelow");
            // 
            // openFromLibraryToolStripMenuItem
            // 
            this.openFromLibraryToolStripMenuItem.Name = "openFromLibraryToolStripMenuItem";
            resources.ApplyResources(this.openFromLibraryToolStripMenuItem, "openFromLibraryToolStripMenuItem");
            // 
            // openFromFileToolStripMenuItem
            // 
            this.openFromFileToolStripMenuItem.Name = "openFromFileToolStripMenuItem";
            resources.ApplyResources(this.openFromFileToolStripMenuItem, "openFromFileToolStripMenuItem");
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.libraryItemToolStripMenuItem,
            this.fileToolStripMenuItem,
            this.toolStripSeparator1,
            this.documentColorSchemeToolStripMenuItem});
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
            // 
            // libraryItemToolStripMenuItem
            // 
            this.libraryItemToolStripMenuItem.Name = "libraryItemToolStripMenuItem";
            resources.ApplyResources(this.libraryItemToolStripMenuItem, "libraryItemToolStripMenuItem");
            this.libraryItemToolStripMenuItem.Click += new System.EventHandler(this.SaveAsLibraryItemToolStripMenuItem_Click);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            this.fileToolStripMenuItem.Click += new System.EventHandler(this.SaveAsFileToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // documentColorSchemeToolStripMenuItem
            // 
            this.documentColorSchemeToolStripMenuItem.Name = "documentColorSchemeToolStripMenuItem";
            resources.ApplyResources(this.documentColorSchemeToolStripMenuItem, "documentColorSchemeToolStripMenuItem");
            this.documentColorSchemeToolStripMenuItem.Click += new System.EventHandler(this.SaveAsDocumentColorSchemeToolStripMenuItem_Click);
            // 
            // aboveApplyToolStripSeparator
            // 
            this.aboveApplyToolStripSeparator.Name = "aboveApplyToolStripSeparator";
            resources.ApplyResources(this.aboveApplyToolStripSeparator, "aboveApplyToolStripSeparator");
            // 
            // applyToVisualizationToolStripMenuItem
            // 
            this.applyToVisualizationToolStripMenuItem.Name = "applyToVisualizationToolStripMenuItem";
            resources.ApplyResources(this.applyToVisualizationToolStripMenuItem, "applyToVisualizationToolStripMenuItem");
            // 
            // ColorSchemePicker
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.colorPickerButton);
            this.Name = "ColorSchemePicker";
            this.colorPickerContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private ToolStripMenuItem fromVisualizationToolStripMenuItem;
        private ToolStripMenuItem templatesToolStripMenuItem;
        /// <summary>
        /// Lower bound of the preset range; AddPreDefinedColorSchemeDefinitions inserts entries
        /// above it and hides it when the range is empty.
        /// </summary>
        private ToolStripSeparator toolStripSeparatorBelow;
        private ToolStripMenuItem openFromLibraryToolStripMenuItem;
        private ToolStripMenuItem openFromFileToolStripMenuItem;
        /// <summary>
        /// Upper bound of the preset range; shown only when the visualization or template group is
        /// visible.
        /// </summary>
        private ToolStripSeparator toolStripSeparatorAbovePredefined;
        private Button colorPickerButton;
        private ContextMenuStrip colorPickerContextMenuStrip;
        /// <summary>
        /// Container that owns the context menu and tooltip and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private ToolTip buttonToolTip;
        /// <summary>
        /// Shares its visibility with Apply and Save as, all set in Initialize.
        /// </summary>
        private ToolStripSeparator aboveApplyToolStripSeparator;
        private ToolStripMenuItem applyToVisualizationToolStripMenuItem;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private ToolStripMenuItem libraryItemToolStripMenuItem;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem documentColorSchemeToolStripMenuItem;
    }
}
