/*
 * Implements a property page where the user picks how a marker layer places its markers: by
 * longitude and latitude columns, or by an identifier column matched against geocoding tables. The
 * constructor binds three axis tray controls to the visualization's axes and registers
 * UpdateControls for changes to PositioningMethod and GeocodingConfiguration. User actions write
 * to the visualization, and the page then redraws through OnUpdateControls, which rebuilds the
 * table list and enables the controls for the selected mode. The internal static helpers take the
 * visualization, document or reference collection as parameters and read no page state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Web;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.Import;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Menu;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
    /// <summary>
    /// Hides the page from the designer toolbox; the page is built in code from a
    /// MarkerLayerVisualization.
    /// </summary>
    [DesignTimeVisible(false)]
    internal class MarkerLayerPositionPropertyPage : PropertyPage
    {
        /// <summary>
        /// Set once by the public constructor and cleared in Dispose; every handler and
        /// OnUpdateControls reads through it.
        /// </summary>
        private MarkerLayerVisualization layerVisualization;
        /// <summary>
        /// Read once from ConnectivityService in the constructor, then reused by OnUpdateControls
        /// to gate the geocode button.
        /// </summary>
        private bool isOnline;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton radioButtonNoGeocoding;
        private System.Windows.Forms.RadioButton radioButtonGeocoding;
        private AxisTrayControl axisTrayControlLongitude;
        private AxisTrayControl axisTrayControlGeocoding;
        private System.Windows.Forms.Label xColumnLabel;
        private System.Windows.Forms.Label yColumnLabel;
        private AxisTrayControl axisTrayControlLatitude;
        private System.Windows.Forms.Label geocodingTablesLabel;
        private ColorAndTextListBox geocodingTablesListBox;
        private System.Windows.Forms.Button addGeocodingTableButton;
        private System.Windows.Forms.Button removeGeocodingTableButton;
        private System.Windows.Forms.Label positionLabel;
        private System.Windows.Forms.Label geocodeByLabel;
        private MultipleTablesPropertyControl multipleTablesPropertyControl;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button geocodeButton;
        private System.Windows.Forms.Button loadButton;

        /// <summary>
        /// Builds the controls without a visualization; only the public constructor binds data and
        /// events.
        /// </summary>
        private MarkerLayerPositionPropertyPage()
        {
            InitializeComponent();
        }

        public MarkerLayerPositionPropertyPage(MarkerLayerVisualization layerVisualization, string topicId)
            : base(topicId)
        {
            // Validated before use, because every following step dereferences the visualization.
            Robustness.ValidateArgumentNotNull("layerVisualization", layerVisualization);
            this.layerVisualization = layerVisualization;
            InitializeComponent();

            this.axisTrayControlGeocoding.AutoSize = false;
            // The identifier tray edits MarkerByAxis; OnUpdateControls checks that axis's
            // PlotExpression to decide whether geocoding can run.
            this.axisTrayControlGeocoding.Init(this.layerVisualization.MarkerByAxis);
            this.multipleTablesPropertyControl.HideShowMismatchedCategoriesControl();
            this.multipleTablesPropertyControl.Visualization = layerVisualization;

            // Runs after InitializeComponent, so it replaces the "Name" display member set there.
            this.geocodingTablesListBox.DisplayMember = "Text";

            this.axisTrayControlLatitude.AutoSize = false;
            this.axisTrayControlLongitude.AutoSize = false;
            this.axisTrayControlLongitude.Init(this.layerVisualization.XAxis);
            this.axisTrayControlLatitude.Init(this.layerVisualization.YAxis);
            // Any change to either property, including one made by this page's radio handler,
            // re-runs UpdateControls so the page follows the model.
            EventManager.AddEventHandler(
                UpdateControls,
                Trigger.CreatePropertyTrigger(
                    layerVisualization, 
                    MarkerLayerVisualization.PropertyNames.PositioningMethod
                    ), 
                Trigger.CreatePropertyTrigger(layerVisualization, LayerVisualization.PropertyNames.GeocodingConfiguration)
            );

            // A selection change only refreshes the load button, not the whole page.
            this.geocodingTablesListBox.SelectedIndexChanged += this.OnGeocodingTablesSelectedIndexChanged;

            this.isOnline = layerVisualization.Context.GetService<ConnectivityService>().IsOnline;
            if (!isOnline)
            {
                geocodeButton.Enabled = false;
            }
            // Initial sync of radio buttons, list and enabled states from the current model.
            UpdateControls();
        }

        /// <summary>
        /// Builds a popout with three groups: library geocoding hierarchies with their member
        /// tables indented beneath them, local tables that pass tableValidator and are not yet
        /// referenced, and a general add-content entry. Each item's action closes the popout and
        /// then adds references to geocodingTableReferences, either directly or by loading library
        /// tables.
        /// </summary>
        internal static void ShowAddGeocodingTableContextMenu(Form parentForm, Point screenPosition, Document document, GeocodingTableReferenceCollection geocodingTableReferences, Func<DataTable, bool> tableValidator)
        {
            // Declared before the item lambdas so they capture the variable; it is assigned once
            // the list is complete, before any item can be clicked.
            AddDataListBoxPopout popout = null;

            //Populate a list of library geocoding hierarchies
            List<AddDataListBoxItem> netAdwItems = new List<AddDataListBoxItem>();
            IEnumerable<Tuple<GeocodingHierarchy, Elteno.Dxp.Framework.Library.LibraryEntry>> libraryHierarchies = Geocoder.GetLibraryGeocodingHierarchies(document.Context.GetService<GeocodingLibraryEntryCacheService>());
            foreach (GeocodingHierarchy hierarchy in GeocodingHierarchiesCollection.FromHierarchies(libraryHierarchies.Select(tuple => tuple.Item1), false))
            {
                string tooltip = GeocodingHierarchyMenu.GetHierarchyMenuToolip(hierarchy);
                // Picking a hierarchy row loads every table descriptor of that hierarchy in one
                // call.
                netAdwItems.Add(new AddDataListBoxItem(AddDataCategories.LibraryGeocodingHierarchy, hierarchy.Name, tooltip, () =>
                {
                    if (popout != null)
                    {
                        popout.Close();
                    }
                    // All library entries are passed; LoadLibraryGeocodingFiles matches each
                    // descriptor to its entry by Id.
                    LoadLibraryGeocodingFiles(libraryHierarchies.Select(t => t.Item2).ToList(), hierarchy.Tables, document, geocodingTableReferences);
                }, () => { return true; }));

                foreach (GeocodingTableDescriptor table in hierarchy.Tables)
                {
                    // Tables whose Id has no library entry are not offered, because they could not
                    // be loaded.
                    Elteno.Dxp.Framework.Library.LibraryEntry hierarchyEntry = libraryHierarchies.Select(t => t.Item2).ToList().FirstOrDefault(entry => entry.Id == table.Id);
                    if (hierarchyEntry == null)
                    {
                        continue;
                    }
                    // Indentation 20 nests the table row under its hierarchy row.
                    netAdwItems.Add(new AddDataListBoxItem(AddDataCategories.LibraryGeocodingHierarchy, hierarchyEntry.DisplayName, string.Empty, () =>
                    {
                        popout.Close();
                        LoadLibraryGeocodingFiles(libraryHierarchies.Select(t => t.Item2).ToList(), new GeocodingTableDescriptor[] { table }, document, geocodingTableReferences);
                    }, () => { return true; }) { Indentation = 20 });
                }
            }

            //Populate a list of tables currently in analysis that look geocodable
            foreach (DataTable localTable in document.Data.Tables)
            {
                // Only internal tables that pass the validator and are not already referenced are
                // offered.
                if (!localTable.IsExternal && !geocodingTableReferences.Contains(localTable) && tableValidator(localTable))
                {
                    netAdwItems.Add(new AddDataListBoxItem(AddDataCategories.FromAnalysis, localTable.Name, () =>
                    {
                        geocodingTableReferences.Add(localTable);
                        popout.Close();
                    }, () => { return true; }));
                }
            }

            AddDataEngine addDataEngine = MainForm.Current.AddDataEngine;

            netAdwItems.Add(new AddDataListBoxItem(AddDataCategories.General, Elteno.Dxp.Framework.Utilities.UIPath.Data.AddContent.Name,
                () => 
                {
                    popout.Close();
                    // Subscribes before starting the add, so the Done event cannot be missed.
                    addDataEngine.Done += CreateTableAddData;
                    addDataEngine.BeginAddData(new AddDataInfo(DataDestination.AddData));
                }, () => { return true; }));

            popout = new AddDataListBoxPopout(netAdwItems, null, parentForm);
            popout.ShowAt(screenPosition);

            // Local function capturing the engine, validator, document and target collection from
            // the enclosing call.
            void CreateTableAddData(object o, EventArgs<AddDataEngine.AddDataResult> addDataResult)
            {
                // Unsubscribes first, so one click handles exactly one Done event.
                addDataEngine.Done -= CreateTableAddData;
                // A failed or cancelled add changes nothing.
                if (addDataResult.Value.Success)
                {
                    var rejectedTables = new List<DataTable>();
                    foreach (DataTable table in addDataResult.Value.AddedTables)
                    {
                        // An added table is kept only if it is internal and passes the validator;
                        // kept tables are also hidden from axis controls.
                        if (tableValidator(table) && !table.IsExternal)
                        {
                            table.IncludeInAxisControls = false;
                            geocodingTableReferences.Add(table);
                        }
                        else
                        {
                            rejectedTables.Add(table);
                        }
                    }
                    // Rejected table names are listed one per line; for tables A and B the message
                    // holds "A", a newline, then "B".
                    if (rejectedTables.Count > 0)
                    {
                        var msg = Localization.Format(Properties.Resources.AddGeocodingTableContextMenu_AddDataTables_RejectedMessage, Environment.NewLine, string.Join(Environment.NewLine, rejectedTables.Select(t => t.Name)));
                        MessageBoxPromptModel model = new MessageBoxPromptModel(msg, Properties.Resources.AddDataTables, MessageBoxPromptModel.MessageBoxButtons.OK, MessageBoxPromptModel.MessageBoxIcon.Information);
                        document.Context.GetService<PromptService>().Prompt(model);
                    }
                }
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns errorProvider, which was created with it, so disposing it releases
            // the provider; the visualization reference is dropped too.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                this.layerVisualization = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            // Rebuilt first, because the enable rules below read Items.Count.
            UpdateGeocodingTablesListBox(this.layerVisualization, this.geocodingTablesListBox);

            // Setting Checked raises CheckedChanged, whose handler writes PositioningMethod unless
            // IsUpdating is true. A method that is neither value leaves both buttons unchecked.
            radioButtonGeocoding.Checked = layerVisualization.PositioningMethod == PositioningMethod.Identifier;
            radioButtonNoGeocoding.Checked = layerVisualization.PositioningMethod == PositioningMethod.LongitudeLatitude;

            // An empty issue string clears the error icon; otherwise every issue shows on its own
            // line.
            errorProvider.SetError(this.axisTrayControlGeocoding, ConvertGeocodingIssues(layerVisualization.GeocodingConfiguration));

            // Usually overwritten by UpdateLoadButtonEnabled at the end; it stands only when the
            // selected reference has neither a table nor a library reference.
            loadButton.Enabled = radioButtonGeocoding.Checked && this.geocodingTablesListBox.Items.Count > 0;
            // Geocoding needs connectivity, identifier mode and a non-empty identifier expression.
            geocodeButton.Enabled = isOnline && radioButtonGeocoding.Checked && !this.layerVisualization.MarkerByAxis.PlotExpression.IsEmpty;

            // Controls for the identifier mode are enabled only in that mode, and the longitude
            // and latitude controls only in the other.
            geocodingTablesLabel.Enabled = radioButtonGeocoding.Checked;
            geocodingTablesListBox.Enabled = radioButtonGeocoding.Checked;
            axisTrayControlGeocoding.Enabled = radioButtonGeocoding.Checked;
            addGeocodingTableButton.Enabled = radioButtonGeocoding.Checked;
            // Remove needs at least one listed reference.
            removeGeocodingTableButton.Enabled = radioButtonGeocoding.Checked && this.geocodingTablesListBox.Items.Count > 0;
            xColumnLabel.Enabled = radioButtonNoGeocoding.Checked;
            axisTrayControlLongitude.Enabled = radioButtonNoGeocoding.Checked;
            yColumnLabel.Enabled = radioButtonNoGeocoding.Checked;
            axisTrayControlLatitude.Enabled = radioButtonNoGeocoding.Checked;

            UpdateLoadButtonEnabled();
        }

        /// <summary>
        /// Rebuilds the list with one item per reference and adds a suffix: current when its table
        /// is the configuration's used table, not loaded when only a library reference exists, or
        /// missing metadata when a loaded table lacks the expected map column types. Each item's
        /// Tag holds its reference, which GetSelectedTable casts back.
        /// </summary>
        internal static void UpdateGeocodingTablesListBox(LayerVisualization layerVisualization, ColorAndTextListBox colorAndTextListBox)
        {
            // BeginUpdate and EndUpdate wrap the clear and refill, so the list repaints once.
            colorAndTextListBox.BeginUpdate();
            colorAndTextListBox.Items.Clear();
            foreach (GeocodingTableReference reference in layerVisualization.GeocodingTableReferences)
            {
                string itemName = reference.Title;
                if (reference.HasTableReference && Equals(reference.DataTableReference, layerVisualization.GeocodingConfiguration.UsedGeocodingTable))
                {
                    itemName += Properties.Resources.FeatureLayerGeocodingPropertyPage_OnUpdateControls_Current;
                }
                else if (!reference.HasTableReference && reference.HasLibraryReference)
                {
                    itemName += Properties.Resources.FeatureLayerGeocodingPropertyPage_OnUpdateControls_NotLoaded;
                }
                else if (reference.HasTableReference)
                {
                    // Expected column types come from the layer and are checked against the
                    // table's columns.
                    IEnumerable<MapDataSourceColumn> expectedMapColumns = layerVisualization.GetGeocodingTableExpectedMapColumnTypes();
                    if (!Geocoder.ContainsMapColumnTypes(reference.DataTableReference, expectedMapColumns))
                    {
                        itemName += Properties.Resources.MapLayerPositionPropertyPageUpdateGeocodingTablesMissingColumnMetaData;
                    }
                }
                // Unloaded references have no table color, so they are drawn with white.
                colorAndTextListBox.Items.Add(
                    new ColorAndTextItem(
                        reference.HasTableReference ? reference.DataTableReference.Properties.Color : Color.White,
                        itemName,
                        reference,
                        false));
            }
            // The selection is reset to the first item after every rebuild, and an earlier
            // selection is not kept.
            if (colorAndTextListBox.Items.Count > 0)
            {
                colorAndTextListBox.SelectedIndex = 0;
            }
            colorAndTextListBox.EndUpdate();
            // Forces the owner-drawn list to repaint with the new items.
            colorAndTextListBox.Invalidate();
        }

        /// <summary>
        /// A loaded reference is removed by its table, otherwise by its library id; a null
        /// reference does nothing.
        /// </summary>
        internal static void RemoveGeocodingTableReference(LayerVisualization layerVisualization, GeocodingTableReference reference)
        {
            if (reference == null) return;
            if (reference.HasTableReference)
            {
                layerVisualization.GeocodingTableReferences.Remove(reference.DataTableReference);
            }
            else if (reference.HasLibraryReference)
            {
                layerVisualization.GeocodingTableReferences.Remove(reference.LibraryId);
            }
        }

        /// <summary>
        /// Only library-only references are loaded; null, already loaded or reference-less items
        /// return at once. The fetch runs under the progress service inside a transaction, and on
        /// success it attaches the table to the reference.
        /// </summary>
        internal static void LoadGeocodingTableReference(LayerVisualization layerVisualization, GeocodingTableReference reference)
        {
            if (reference == null || reference.HasTableReference || !reference.HasLibraryReference) return;
            layerVisualization.Context.GetService<ProgressService>().ExecuteWithProgress(
                WebControlResources.WebMapChart_LoadLibraryGeocodingFile_ProgressTitle,
                WebControlResources.WebMapChart_LoadLibraryGeocodingFile_ProgressDescription,
                () =>
                {
                    try
                    {
                        layerVisualization.Transactions.ExecuteTransaction(() =>
                        {
                            Tuple<DataTable, Elteno.Dxp.Framework.Library.LibraryEntry> tuple = Geocoder.GetGeocodingTableById(layerVisualization.Context.GetService<DataManager>(), layerVisualization.Context.GetService<InternalLibraryManager>(), reference.LibraryId, true);
                            // With no table found, the reference stays unloaded and the list still
                            // shows it as not loaded.
                            if (tuple != null)
                            {
                                reference.DataTableReference = tuple.Item1;
                            }
                        });
                    }
                    catch (ImportException e)
                    {
                        // Import and library failures show an error dialog; a cancel from the
                        // progress dialog is ignored.
                        Framework.ErrorDialog.ShowDialog(Forms.Properties.Resources.AddGeocodingHierarchy_Title, WebControlResources.AddGeocodingHierarchy_Message, e);
                    }
                    catch (LibraryException e)
                    {
                        Framework.ErrorDialog.ShowDialog(Forms.Properties.Resources.AddGeocodingHierarchy_Title, WebControlResources.AddGeocodingHierarchy_Message, e);
                    }
                    catch (CanceledException) { }
                });
        }

        #region Private methods

        /// <summary>
        /// For each descriptor with a matching library entry, fetches the table under progress
        /// inside one transaction. A newly fetched table is added with its entry. If no table came
        /// back, or the table is already referenced, only the entry is added, unless its Id is
        /// already present.
        /// </summary>
        private static void LoadLibraryGeocodingFiles(IList<Elteno.Dxp.Framework.Library.LibraryEntry> libraryGeocodingTableEntries, IEnumerable<GeocodingTableDescriptor> geocodingTables, Document document, GeocodingTableReferenceCollection geocodingTableReferences)
        {
            document.Context.GetService<ProgressService>().ExecuteWithProgress(
                 WebControlResources.WebMapChart_LoadLibraryGeocodingFile_ProgressTitle,
                 WebControlResources.WebMapChart_LoadLibraryGeocodingFile_ProgressDescription,
                () =>
                {
                    try
                    {
                        document.Transactions.ExecuteTransaction(() =>
                        {
                            foreach (GeocodingTableDescriptor table in geocodingTables)
                            {
                                Elteno.Dxp.Framework.Library.LibraryEntry tableEntry = libraryGeocodingTableEntries.FirstOrDefault(entry => entry.Id == table.Id);
                                if (tableEntry != null)
                                {
                                    Tuple<DataTable, Elteno.Dxp.Framework.Library.LibraryEntry> tuple = Geocoder.GetGeocodingTableByLibraryEntry(document.Data, document.Context.GetService<InternalLibraryManager>(), tableEntry, table.Autoload);
                                    // A null tuple, or a table already in the collection, falls
                                    // through to the entry-only branch.
                                    if (tuple != null && !geocodingTableReferences.Contains(tuple.Item1))
                                    {
                                        geocodingTableReferences.Add(tuple.Item1, tableEntry);
                                    }
                                    else if (!geocodingTableReferences.Contains(tableEntry.Id))
                                    {
                                        // This adds a library-only reference, which
                                        // UpdateGeocodingTablesListBox labels as not loaded.
                                        geocodingTableReferences.Add(tableEntry);
                                    }
                                }
                            }
                        });
                    }
                    catch (ImportException e)
                    {
                        Framework.ErrorDialog.ShowDialog(Forms.Properties.Resources.AddGeocodingHierarchy_Title, WebControlResources.AddGeocodingHierarchy_Message, e);
                    }
                    catch (LibraryException e)
                    {
                        Framework.ErrorDialog.ShowDialog(Forms.Properties.Resources.AddGeocodingHierarchy_Title, WebControlResources.AddGeocodingHierarchy_Message, e);
                    }
                    catch (CanceledException) { }
                }
            );
        }

        /// <summary>
        /// Joins issue descriptions with AppendLine, so for issues X and Y the result is "X",
        /// newline, "Y", newline; with no issues it is empty.
        /// </summary>
        private static string ConvertGeocodingIssues(GeocodingConfiguration geocodingConfiguration)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (GeocodingIssue issue in geocodingConfiguration.Issues)
            {
                stringBuilder.AppendLine(issue.Description);
            }
            return stringBuilder.ToString();
        }

        #endregion

        #region EventHandlers

        private void OnAddGeocodingTableButtonClicked(object sender, EventArgs e)
        {
            // Opens the popout at the add button's lower-left corner, converted to screen
            // coordinates.
            Point screenPosition = PointToScreen(new Point(addGeocodingTableButton.Bounds.Left, addGeocodingTableButton.Bounds.Bottom));
            Document document = this.layerVisualization.Context.GetAncestor<Document>();
            // The marker-layer validator decides which local and newly added tables count as
            // geocodable.
            ShowAddGeocodingTableContextMenu(FindForm(), screenPosition, document, layerVisualization.GeocodingTableReferences, Geocoder.IsValidMarkerLayerGeocodingTable);
        }

        /// <summary>
        /// Wired to both radio buttons; each call reads only radioButtonGeocoding, so either event
        /// writes the same mode for the current state.
        /// </summary>
        private void OnRadioButtonGeocodingCheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
                return;

            this.layerVisualization.PositioningMethod = radioButtonGeocoding.Checked ? PositioningMethod.Identifier : PositioningMethod.LongitudeLatitude;
        }

        private GeocodingTableReference GetSelectedTable()
        {
            // Uses the first selected item's Tag and returns null when nothing is selected.
            return (this.geocodingTablesListBox.SelectedIndices.Count > 0) ? (GeocodingTableReference)((ColorAndTextItem)this.geocodingTablesListBox.SelectedItems[0]).Tag : null;
        }

        private void OnRemoveGeocodingTableButtonClicked(object sender, EventArgs e)
        {
            RemoveGeocodingTableReference(layerVisualization, GetSelectedTable());
        }

        private void OnGeocodeButtonClick(object sender, EventArgs e)
        {
            // Runs automatic setup with progress, with column classification applied.
            this.layerVisualization.AutoConfigureGeocodingWithProgress(true, false, true);
        }

        private void OnLoadButtonClick(object sender, EventArgs e)
        {
            LoadGeocodingTableReference(layerVisualization, GetSelectedTable());
        }

        private void OnGeocodingTablesSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateLoadButtonEnabled();
        }

        /// <summary>
        /// Disables load with no selection or an already loaded table, and enables it for a
        /// library-only reference. Any other reference leaves the current state unchanged.
        /// </summary>
        private void UpdateLoadButtonEnabled()
        {
            GeocodingTableReference tableReference = GetSelectedTable();
            if (tableReference == null || tableReference.HasTableReference)
            {
                loadButton.Enabled = false;
            }
            else if (tableReference.HasLibraryReference)
            {
                loadButton.Enabled = true;
            }
        }

        #endregion

        /// <summary>
        /// Creates and lays out the controls. The no-geocoding button starts checked, and the list
        /// is owner drawn, which the color items rely on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MarkerLayerPositionPropertyPage));
            this.radioButtonNoGeocoding = new System.Windows.Forms.RadioButton();
            this.radioButtonGeocoding = new System.Windows.Forms.RadioButton();
            this.axisTrayControlLongitude = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.axisTrayControlGeocoding = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.xColumnLabel = new System.Windows.Forms.Label();
            this.yColumnLabel = new System.Windows.Forms.Label();
            this.axisTrayControlLatitude = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.geocodingTablesLabel = new System.Windows.Forms.Label();
            this.geocodingTablesListBox = new Elteno.Dxp.Forms.Visuals.ColorAndTextListBox();
            this.addGeocodingTableButton = new System.Windows.Forms.Button();
            this.removeGeocodingTableButton = new System.Windows.Forms.Button();
            this.positionLabel = new System.Windows.Forms.Label();
            this.geocodeByLabel = new System.Windows.Forms.Label();
            this.multipleTablesPropertyControl = new Elteno.Dxp.Forms.Visuals.Plots.MultipleTablesPropertyControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.geocodeButton = new System.Windows.Forms.Button();
            this.loadButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // radioButtonNoGeocoding
            // 
            resources.ApplyResources(this.radioButtonNoGeocoding, "radioButtonNoGeocoding");
            this.radioButtonNoGeocoding.Checked = true;
            this.radioButtonNoGeocoding.Name = "radioButtonNoGeocoding";
            this.radioButtonNoGeocoding.TabStop = true;
            this.radioButtonNoGeocoding.UseVisualStyleBackColor = true;
            this.radioButtonNoGeocoding.CheckedChanged += new System.EventHandler(this.OnRadioButtonGeocodingCheckedChanged);
            // 
            // radioButtonGeocoding
            // 
            resources.ApplyResources(this.radioButtonGeocoding, "radioButtonGeocoding");
            this.radioButtonGeocoding.Name = "radioButtonGeocoding";
            this.radioButtonGeocoding.UseVisualStyleBackColor = true;
            this.radioButtonGeocoding.CheckedChanged += new System.EventHandler(this.OnRadioButtonGeocodingCheckedChanged);
            // 
            // axisTrayControlLongitude
            // 
            this.axisTrayControlLongitude.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControlLongitude, "axisTrayControlLongitude");
            this.axisTrayControlLongitude.BackColor = System.Drawing.Color.White;
            this.axisTrayControlLongitude.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControlLongitude.Centered = false;
            this.axisTrayControlLongitude.DisplayExpression = false;
            this.axisTrayControlLongitude.ExcludeExpressionAlias = false;
            this.axisTrayControlLongitude.Name = "axisTrayControlLongitude";
            this.axisTrayControlLongitude.PreventDrag = false;
            this.axisTrayControlLongitude.ShowBorder = true;
            this.axisTrayControlLongitude.ShowCumulativeSum = false;
            this.axisTrayControlLongitude.Vertical = false;
            // 
            // axisTrayControlGeocoding
            // 
            this.axisTrayControlGeocoding.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControlGeocoding, "axisTrayControlGeocoding");
            this.axisTrayControlGeocoding.BackColor = System.Drawing.Color.White;
            this.axisTrayControlGeocoding.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControlGeocoding.Centered = false;
            this.axisTrayControlGeocoding.DisplayExpression = false;
            this.axisTrayControlGeocoding.ExcludeExpressionAlias = false;
            this.errorProvider.SetIconPadding(this.axisTrayControlGeocoding, ((int)(resources.GetObject("axisTrayControlGeocoding.IconPadding"))));
            this.axisTrayControlGeocoding.Name = "axisTrayControlGeocoding";
            this.axisTrayControlGeocoding.PreventDrag = false;
            this.axisTrayControlGeocoding.ShowBorder = true;
            this.axisTrayControlGeocoding.ShowCumulativeSum = false;
            this.axisTrayControlGeocoding.Vertical = false;
            // 
            // xColumnLabel
            // 
            resources.ApplyResources(this.xColumnLabel, "xColumnLabel");
            this.xColumnLabel.Name = "xColumnLabel";
            // 
            // yColumnLabel
            // 
            resources.ApplyResources(this.yColumnLabel, "yColumnLabel");
            this.yColumnLabel.Name = "yColumnLabel";
            // 
            // axisTrayControlLatitude
            // 
            this.axisTrayControlLatitude.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControlLatitude, "axisTrayControlLatitude");
            this.axisTrayControlLatitude.BackColor = System.Drawing.Color.White;
            this.axisTrayControlLatitude.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControlLatitude.Centered = false;
            this.axisTrayControlLatitude.DisplayExpression = false;
            this.axisTrayControlLatitude.ExcludeExpressionAlias = false;
            this.axisTrayControlLatitude.Name = "axisTrayControlLatitude";
            this.axisTrayControlLatitude.PreventDrag = false;
            this.axisTrayControlLatitude.ShowBorder = true;
            this.axisTrayControlLatitude.ShowCumulativeSum = false;
            this.axisTrayControlLatitude.Vertical = false;
            // 
            // geocodingTablesLabel
            // 
            resources.ApplyResources(this.geocodingTablesLabel, "geocodingTablesLabel");
            this.geocodingTablesLabel.Name = "geocodingTablesLabel";
            // 
            // geocodingTablesListBox
            // 
            resources.ApplyResources(this.geocodingTablesListBox, "geocodingTablesListBox");
            this.geocodingTablesListBox.DisplayMember = "Name";
            this.geocodingTablesListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.geocodingTablesListBox.FormattingEnabled = true;
            this.geocodingTablesListBox.Name = "geocodingTablesListBox";
            // 
            // addGeocodingTableButton
            // 
            resources.ApplyResources(this.addGeocodingTableButton, "addGeocodingTableButton");
            this.addGeocodingTableButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
            this.addGeocodingTableButton.Name = "addGeocodingTableButton";
            this.addGeocodingTableButton.UseVisualStyleBackColor = true;
            this.addGeocodingTableButton.Click += new System.EventHandler(this.OnAddGeocodingTableButtonClicked);
            // 
            // removeGeocodingTableButton
            // 
            resources.ApplyResources(this.removeGeocodingTableButton, "removeGeocodingTableButton");
            this.removeGeocodingTableButton.Name = "removeGeocodingTableButton";
            this.removeGeocodingTableButton.UseVisualStyleBackColor = true;
            this.removeGeocodingTableButton.Click += new System.EventHandler(this.OnRemoveGeocodingTableButtonClicked);
            // 
            // positionLabel
            // 
            resources.ApplyResources(this.positionLabel, "positionLabel");
            this.positionLabel.Name = "positionLabel";
            // 
            // geocodeByLabel
            // 
            resources.ApplyResources(this.geocodeByLabel, "geocodeByLabel");
            this.geocodeByLabel.Name = "geocodeByLabel";
            // 
            // multipleTablesPropertyControl
            // 
            resources.ApplyResources(this.multipleTablesPropertyControl, "multipleTablesPropertyControl");
            this.multipleTablesPropertyControl.Name = "multipleTablesPropertyControl";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // geocodeButton
            // 
            resources.ApplyResources(this.geocodeButton, "geocodeButton");
            this.geocodeButton.Name = "geocodeButton";
            this.geocodeButton.UseVisualStyleBackColor = true;
            this.geocodeButton.Click += new System.EventHandler(this.OnGeocodeButtonClick);
            // 
            // loadButton
            // 
            resources.ApplyResources(this.loadButton, "loadButton");
            this.loadButton.Name = "loadButton";
            this.loadButton.UseVisualStyleBackColor = true;
            this.loadButton.Click += new System.EventHandler(this.OnLoadButtonClick);
            // 
            // MarkerLayerPositionPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.loadButton);
            this.Controls.Add(this.geocodeButton);
            this.Controls.Add(this.multipleTablesPropertyControl);
            this.Controls.Add(this.geocodeByLabel);
            this.Controls.Add(this.positionLabel);
            this.Controls.Add(this.removeGeocodingTableButton);
            this.Controls.Add(this.addGeocodingTableButton);
            this.Controls.Add(this.geocodingTablesListBox);
            this.Controls.Add(this.geocodingTablesLabel);
            this.Controls.Add(this.yColumnLabel);
            this.Controls.Add(this.axisTrayControlLatitude);
            this.Controls.Add(this.xColumnLabel);
            this.Controls.Add(this.radioButtonNoGeocoding);
            this.Controls.Add(this.radioButtonGeocoding);
            this.Controls.Add(this.axisTrayControlLongitude);
            this.Controls.Add(this.axisTrayControlGeocoding);
            this.Name = "MarkerLayerPositionPropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
