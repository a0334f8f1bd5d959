/*
 * Shows a properties dialog that lists every table of a DataManager on the left and edits the
 * selected table's settings on tabs on the right. When several tables are selected, the tabs are
 * hidden behind a description label instead. Each edit made on the tabs goes through
 * IncludeTransaction into one aggregated transaction, which enables Apply and rebuilds the list
 * and the tabs through RefreshAll. Apply and OK commit that transaction, and Apply then begins a
 * new one. Cancel restores the linked-data flags captured at the last save, and closing the form
 * rolls the transaction back. While code is filling controls, the updatingControls flag is raised
 * so that change handlers ignore those programmatic events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using static Elteno.Dxp.Application.Document;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Forms.Data.DataProperties;
using Elteno.Dxp.Forms.Data.Relations;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Data.DataTableProperties
{
    /// <summary>
    /// Describes data table settings and shows a dialog for editing global and data table specific settings related to linked data.
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class DataTablePropertiesDialog : Form
    {
        /// <summary>
        /// Raised while code writes control values. Every change handler returns early while
        /// IsUpdating is true, so filling the tabs for a newly selected table never creates
        /// transactions or marks the document dirty.
        /// </summary>
        private bool updatingControls;
        private readonly DataManager dataManager;
        /// <summary>
        /// Collects the edits made in the dialog. It is begun in the public constructor and again
        /// after each Apply, committed by Apply and OK, and rolled back by PerformClose.
        /// </summary>
        private AggregatedTransactionHandle aggregatedTransaction;
        /// <summary>
        /// Holds each table's UseLinkedData value as it was after construction or the last Apply.
        /// cancelButton_Click writes these values back. Only tables that had save settings at
        /// snapshot time get an entry.
        /// </summary>
        private readonly Dictionary<DataTable, bool> lastSavedUseLinkedData;
        /// <summary>
        /// Holds the ReuseSettingsWithoutPrompting value from the same snapshot as
        /// lastSavedUseLinkedData. Cancel restores it both to the save settings and to the table
        /// itself.
        /// </summary>
        private readonly Dictionary<DataTable, bool> lastSavedReuseSettingsWithoutPrompting;
        /// <summary>
        /// Set by the linked/embedded, prompt, cache, axis-control and column-match handlers.
        /// SetDocumentDirty consumes it on Apply or OK, marking the document dirty once and then
        /// clearing the flag.
        /// </summary>
        private bool isDirty;
        /// <summary>
        /// Filled when the form loads. It is passed to the access-key helper each time the selected
        /// tab changes, so keys already used on the form are taken into account for the new tab.
        /// </summary>
        private Set<char> accessKeys;

        /// <summary>
        /// Created lazily the first time more than one table is selected, so it stays null until
        /// then.
        /// </summary>
        private Label multiSelectDescriptionLabel;
        private IContainer components;

        #region Controls

        private Button helpButton;
        private Button cancelButton;
        private Button applyButton;
        private Button okButton;

        // Left part controls
        private Label tablesLabel;

        // Buttons below list
        private Button editNameButton;
        private Button editTypeButton;

        // Right part controls
        private TextBox typeTextBox;
        private Label typeLabel;
        private Button editKeyColumnsButton;
        private TextBox keyColumnsTextBox;
        private Label relatedTablesLabel;
        private Label keyColumnsLabel;
        private Button editRelatedTablesButton;

        private Label relationsColorLabel;
        private ColorComboBox relationsColorComboBox;

        private Button refreshDataButton;
        private Button deleteButton;

        private TabControl tabControl1;
        private TabPage generalPage;
        private TabPage relationsPage;
        private TabPage propertiesPage;

        private DataPropertiesControl dataPropertiesControl1;
        private Label availablePropertiesLabel;
        private DxpHelpProvider helpProvider;
        private Button defaultTableButton;
        private ColorAndTextListBox tablesListBox;
        private TabPage sharingRoutinesTabPage;
        private TabPage sourceInformationTabPage;
        private TableHistoryControl tableHistoryControl1;

        private CheckBox promptCheckBox;
        private RadioButton embeddedRadioButton;
        private RadioButton linkedRadioButton;
        private Label storeLabel;

        private RadioButton alwaysRadioButton;
        private ComboBox atComboBox;
        private Label atLabel;
        private ComboBox dayComboBox;
        private RadioButton dailyUpdateRadioButton;
        private Label fullHoursLabel;
        private ComboBox hoursComboBox;
        private RadioButton hourlyUpdateRadioButton;
        private RadioButton neverRadioButton;
        private Label topLabel;

        private TableLayoutPanel storeTableLayoutPanel;
        private Label externalDataInfoTextLabel;
        private Label externalDataInfoIconLabel;

        private Label filtersLabel;
        private RadioButton manualFiltersRadioButton;
        private RadioButton automaticFiltersRadioButton;
        private Panel filterModePanel;
        private TabPage ScheduledUpdatesTabPage;
        private Label label1;
        private Label label2;
        private CheckedListBox DataSourcesCheckedListBox;
        private Button CopyLinkButton;
        private LinkLabel linkLabel1;

        private TabPage columnRelationsTabPage;
        private ColumnRelationsControl columnRelationsControl;
        private Label nameLabel;
        private CheckBox cacheCalculatedColumnsCheckBox;

        private ContextMenuStrip refreshContextMenuStrip;
        private ToolStripMenuItem reloadLinkedDataToolStripMenuItem;
        private ToolStripMenuItem reloadAllDataToolStripMenuItem;
        private ListViewWithCustomHeader relationsListView;
        private ColumnHeader leftTableColumn;
        private ColumnHeader rightTableColumn;
        private CheckBox showInAxisControlsCheckBox;
        private CheckBox showColumnMatchPromptCheckBox;

        #endregion

        private DataTablePropertiesDialog()
        {
            InitializeComponent();
            // Keeps the SelectedIndex assignments below from reaching the change handlers. No
            // aggregated transaction exists yet, so a handler that got as far as
            // IncludeTransaction would fail.
            updatingControls = true;

            // Builds one entry per hour, so the index equals the hour of day. UpdateSchedule sets
            // SelectedIndex to the schedule's hour, and GetUpdateHour reads the index back as the
            // hour. For example, index 14 means hour 14.
            string[] items = new string[24];
            for (int i = 0; i < 24; i++)
            {
                // Only the hour component matters here. The date just gives ToShortTimeString a
                // value to format in the current culture's short time pattern.
                var time = new DateTime(2007, 4, 11, i, 0, 0);
                items[i] = time.ToShortTimeString();
            }
            atComboBox.Items.AddRange(items);

            relationsPage.Text = UIPath.Data.DataTableProperties.Relations.Name;

            // Starts every combo at its first entry so the Get methods always see a valid index.
            // Index 0 means a 1-hour interval for hoursComboBox, a daily update for dayComboBox,
            // and hour 0 for atComboBox.
            hoursComboBox.SelectedIndex = 0;
            atComboBox.SelectedIndex = 0;
            dayComboBox.SelectedIndex = 0;
            
            externalDataInfoIconLabel.Image = Elteno.Dxp.Forms.SharedComponents.Properties.Resources.Information_16x16;
            // The designer checks neverRadioButton, so this call leaves all three combo boxes
            // disabled at start.
            UpdateSharingRoutinesState();
            relationsListView.SpaceTwoColumnsEqually();
            updatingControls = false;
        }

        /// <summary>
        /// Creates a <see cref="DataTablePropertiesDialog"/> instance.
        /// </summary>
        /// <param name="dataManager">The data manager.</param>
        /// <param name="preselectedTable">The data table that should be preselected.</param>
        /// <param name="modifySaveSettings">If set to true, the data save settings will not be kept as is, but are modified to contain 
        /// all data tables in the data manager</param>
        /// <exception cref="ArgumentNullException">If <paramref name="dataManager"/> is null.</exception>
        public DataTablePropertiesDialog(DataManager dataManager, DataTable preselectedTable, bool modifySaveSettings)
            : this()
        {
            // Throws ArgumentNullException for a null manager before any field is set.
            Robustness.ValidateArgumentNotNull("dataManager", dataManager);

            this.dataManager = dataManager;

            var prefMgr = dataManager.Context.GetService<PreferenceManager>();
            DataTablePropertiesPreference pref = prefMgr.GetPreference<DataTablePropertiesPreference>();

            // The sharing routines tab is removed outright when the user preference turns it off.
            // Code that touches its controls still runs; they simply are not shown.
            if (!pref.ShowSharingRoutines)
            {
                tabControl1.TabPages.Remove(sharingRoutinesTabPage);
            }

            // Overrides the Document class set by the designer, so the properties tab lists table
            // properties.
            dataPropertiesControl1.DataPropertyClass = DataPropertyClass.Table;
            tablesListBox.DisplayMember = "Text";

            relationsColorComboBox.Palette = ColorPalette.TablePaletteColors;

            // Need to use an aggregated transaction so that tabs other than Properties can properly track DataTablePropertiesChanged events.
            this.aggregatedTransaction = dataManager.BeginAggregatedTransaction(Text);

            // Binds the properties tab to the preselected table before the list exists.
            // UpdateRightSide binds it again whenever exactly one table becomes selected.
            dataPropertiesControl1.Init(dataManager.Context.GetAncestor<Document>(), (IDataPropertyContainer)preselectedTable);

            // Builds a new DataSaveSettings from the manager and the current settings when the
            // caller asks for it, or when the number of per-table entries differs from the table
            // count (for example, three tables but two entries).
            if (modifySaveSettings || this.dataManager.SaveSettings.DataTableSettings.Count != this.dataManager.Tables.Count)
            {
                this.dataManager.SaveSettings = new DataSaveSettings(this.dataManager, this.dataManager.SaveSettings);
            }

            // Selecting the preselected table raises the list's SelectedIndexChanged event, and
            // that handler fills the right side through UpdateRightSide.
            UpdateTablesListBox(new[] { preselectedTable });

            // Nothing has been edited yet; IncludeTransaction and the other change paths enable
            // Apply later.
            applyButton.Enabled = false;
            this.lastSavedUseLinkedData = new Dictionary<DataTable, bool>(dataManager.Tables.Count);
            this.lastSavedReuseSettingsWithoutPrompting = new Dictionary<DataTable, bool>(dataManager.Tables.Count);
            // The snapshot is taken after the save settings may have been rebuilt above, so Cancel
            // returns to the state the dialog opened with.
            UpdateSavedSettings();

            // Runs after the right side has been filled, because the update methods re-enable
            // buttons that a restricted license must keep disabled.
            DisableControlsForRestrictedUsers();

            var ConnectivityService = dataManager.Context.GetService<ConnectivityService>();
            // Without a server, the scheduled-updates tab is removed and the constructor returns
            // early, skipping the routing link setup below.
            if (ConnectivityService != null && ConnectivityService.Serverless)
            {
                this.tabControl1.TabPages.Remove(this.ScheduledUpdatesTabPage);
                return;
            }

            // Either administrator role is enough to be shown the routing link.
            var isAdministrator = EltenoPrincipal.Current != null && (EltenoPrincipal.Current.IsInRole(Role.Administrator) || EltenoPrincipal.Current.IsInRole(Role.SchedulingAndRoutingAdministrator));
            Uri routingUri = null;

            if (ConnectivityService != null && ConnectivityService.Server != null)
            {
                // The routing page address is resolved relative to the server's base URI.
                routingUri = new Uri(ConnectivityService.Server.BaseUri, "/elteno/#/schedulingRouting?tabId=overview");
            }

            // The link and its copy button work only for an administrator with a known server.
            // Otherwise the label shows a bare scheme prefix and both controls are disabled.
            if (isAdministrator && routingUri != null)
            {
                linkLabel1.Text = routingUri.AbsoluteUri;
            }
            else
            {
                linkLabel1.Text = @"http://";
                linkLabel1.Enabled = false;
                CopyLinkButton.Enabled = false;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this dialog currently is updating.
        /// </summary>
        public bool IsUpdating
        {
            // Handlers check this property instead of reading the field, and it covers both
            // constructor setup and every UpdateRightSide pass.
            get { return updatingControls; }
        }

        #region Update controls

        /// <summary>
        /// Updates the tables list box to show all tables.
        /// </summary>
        /// <param name="preselectedTables">A list with all tables that should be pre-selected. If null or empty, the first table is selected.</param>
        private void UpdateTablesListBox(IList<DataTable> preselectedTables)
        {
            // Clears and refills the whole list. Callers that want to keep the selection must read
            // it before calling, as RefreshAll does.
            tablesListBox.BeginUpdate();
            tablesListBox.Items.Clear();
            DataTable defaultTable = dataManager.Tables.DefaultTableReference;
            foreach (DataTable table in dataManager.Tables)
            {
                // Each item carries the table as its Tag. GetSelectedTables and SetSelectedTables
                // rely on this, and the last argument marks the manager's current default table.
                tablesListBox.Items.Add(new ColorAndTextItem(table.Properties.Color, table.Name, table, table == defaultTable));
            }
            // A null or empty preselection falls back to the first table, which is what happens
            // after a delete.
            if (preselectedTables != null && preselectedTables.Count > 0)
            {
                this.SetSelectedTables(preselectedTables);
            }
            else
            {
                tablesListBox.SelectedIndex = 0;
            }
            tablesListBox.EndUpdate();
        }

        /// <summary>
        /// Updates all controls on the right side.
        /// </summary>
        private void UpdateRightSide(IList<DataTable> tables)
        {
            // The finally block clears updatingControls even when one of the update methods
            // throws, such as UpdateType for an unknown table type.
            try
            {
                this.updatingControls = true;

                ListBox.SelectedIndexCollection selectedItems = tablesListBox.SelectedIndices;
                // Making a table the default needs exactly one selected item, and that item must
                // not already be the default.
                defaultTableButton.Enabled = selectedItems.Count == 1 && !((ColorAndTextItem)tablesListBox.Items[selectedItems[0]]).Default;
                // Every selected table must be refreshable, and an empty selection disables the
                // button.
                refreshDataButton.Enabled = tables.Count > 0 && tables.All(dt => dt.Producer.IsRefreshable(true));
                // All returns true on an empty sequence, so this menu item stays enabled when
                // nothing is selected.
                reloadLinkedDataToolStripMenuItem.Enabled = tables.All(dt => dt.CanReloadLinkedData());
                // Deleting must leave at least one table. With three tables, selecting two enables
                // the button, while selecting all three disables it.
                deleteButton.Enabled = tables.Count > 0 && tables.Count < dataManager.Tables.Count;
                editNameButton.Enabled = tables.Count == 1;

                // Only a single selection shows the tabs; each Update call below fills one part of
                // them from that table.
                if (tables.Count == 1)
                {
                    tabControl1.Visible = true;

                    if (multiSelectDescriptionLabel != null)
                    {
                        multiSelectDescriptionLabel.Visible = false;
                    }

                    UpdateSource(tables[0]);
                    UpdateType(tables[0]);
                    UpdateFilterMode(tables[0]);
                    UpdateKeyColumns(tables[0]);
                    UpdateRelationsList(tables[0]);
                    UpdateSharingRoutines(tables[0]);
                    UpdateLinkedBehaviour(tables[0]);
                    UpdateScheduledUpdates(tables[0]);
                    UpdateColumnRelations(tables[0]);
                    UpdateTableControlsVisibility(tables[0]);

                    // Runs inside the updatingControls window, so
                    // relationsColorComboBox_ColorChanged ignores the ColorChanged event this
                    // assignment raises.
                    relationsColorComboBox.Color = tables[0].Properties.Color;
                    dataPropertiesControl1.Init(dataManager.Context.GetAncestor<Document>(), (IDataPropertyContainer)tables[0]);
                }
                else
                {
                    if (this.multiSelectDescriptionLabel == null)
                    {
                        this.multiSelectDescriptionLabel = new Label();
                        // Sizes the label to the tab control minus a 10-pixel margin on each side
                        // and 80 pixels in height, and offsets it 10 pixels right and 40 pixels
                        // down. Anchoring on all four sides lets it follow the tab control's area.
                        this.multiSelectDescriptionLabel.Size = new Size(this.tabControl1.Size.Width - 2 * 10, this.tabControl1.Size.Height - 80);
                        this.multiSelectDescriptionLabel.Location = new Point(this.tabControl1.Location.X + 10, this.tabControl1.Location.Y + 40);
                        this.multiSelectDescriptionLabel.BackColor = Color.Transparent;
                        this.multiSelectDescriptionLabel.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
                        this.multiSelectDescriptionLabel.TextAlign = ContentAlignment.MiddleCenter;
                        this.multiSelectDescriptionLabel.Text = Resources.DataTablePropertiesDialog_MultiSelectDescription;
                        this.Controls.Add(this.multiSelectDescriptionLabel);
                    }

                    this.multiSelectDescriptionLabel.Visible = true;
                    // The label is added to the form itself, so BringToFront keeps it above the
                    // hidden tab control's area.
                    this.multiSelectDescriptionLabel.BringToFront();
                    tabControl1.Visible = false;
                }

                // Re-applies license restrictions, because the update calls above may have
                // re-enabled restricted controls.
                DisableControlsForRestrictedUsers();
            }
            finally
            {
                this.updatingControls = false;
            }
        }

        private void UpdateSource(DataTable dt)
        {
            this.tableHistoryControl1.GenerateTableHistoryText(dt);
        }

        private void UpdateFilterMode(DataTable table)
        {
            // External tables are always shown with manual filters and cannot be switched. The
            // early return skips reading AutoCreateFilters for them.
            if (table.IsExternal)
            {
                this.automaticFiltersRadioButton.Enabled = false;
                this.manualFiltersRadioButton.Enabled = false;

                this.automaticFiltersRadioButton.Checked = false;
                this.manualFiltersRadioButton.Checked = true;
                return;
            }
            else
            {
                this.automaticFiltersRadioButton.Enabled = true;
                this.manualFiltersRadioButton.Enabled = true;

                this.automaticFiltersRadioButton.Checked = table.AutoCreateFilters;
                this.manualFiltersRadioButton.Checked = !table.AutoCreateFilters;
            }
        }

        /// <summary>
        /// Updates the type control on the right side.
        /// </summary>
        private void UpdateType(DataTable table)
        {
            // Maps the table type to a resource text. Any type not listed throws, which
            // UpdateRightSide's finally block survives.
            switch (table.TableType)
            {
                case DataTableType.Aggregated:
                    typeTextBox.Text = Resources.DataTablePropertiesTypeAggregated;
                    break;
                case DataTableType.Calculated:
                    typeTextBox.Text = Resources.DataTablePropertiesTypeCalculated;
                    break;
                case DataTableType.Imported:
                    typeTextBox.Text = Resources.DataTablePropertiesTypeImported;
                    break;
                case DataTableType.External:
                    // For external tables, the adapter type is found through the connection's data
                    // source link. The registry lookup may return no factory, in which case the
                    // plain text without a display name is used.
                    DataAdapterTypeIdentifier dataAdapterTypeIdentifier = table.GetDataConnection().ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.TypeId;
                    GlobalDataAdapterRegistry dataAdapterRegistry = table.Context.GetService<GlobalDataAdapterRegistry>();
                    DataAdapterFactory dataAdapterFactory = dataAdapterRegistry.GetDataAdapterFactory(dataAdapterTypeIdentifier);
                    if (dataAdapterFactory != null)
                    {
                        // Streaming tables use their own format text. Both format texts receive
                        // the adapter's display name.
                        string text = table.IsContinuousStreaming ? Resources.DataTablePropertiesTypeStreamingFormat : Resources.DataTablePropertiesTypeExternalFormat;
                        typeTextBox.Text = Localization.Format(text, dataAdapterFactory.DisplayName);
                    }
                    else
                    {
                        typeTextBox.Text = table.IsContinuousStreaming ? Resources.DataTablePropertiesTypeStreaming : Resources.DataTablePropertiesTypeExternal;
                    }
                    break;
                default:
                    throw new EnumNotImplementedException<DataTableType>(table.TableType);
            }

            this.UpdateEditTypeButtonEnabling(table);
        }

        private void UpdateEditTypeButtonEnabling(DataTable table)
        {
            // Editing the type needs both the data-function license and editable settings.
            // SetLinkedOnSelectedTable also calls this after switching between linked and
            // embedded.
            var licenseManager = dataManager.Context.GetService<LicenseManager>();
            var hasExecuteDataFunctionsLicense = licenseManager.IsEnabled(LicensedFeatures.ExecuteDataFunctions);
            editTypeButton.Enabled = hasExecuteDataFunctionsLicense && table.HasEditableSettings;
        }

        /// <summary>
        /// Updates the key columns control on the right side.
        /// </summary>
        /// <param name="table">The selected table.</param>
        private void UpdateKeyColumns(DataTable table)
        {
            string text = string.Empty;
            // Joins the key column names with ", ". For example, keys Id and Date give "Id, Date",
            // and no keys give the resource text saying none are defined.
            foreach (DataColumn column in table.PrimaryKey)
            {
                if (text.Length > 0)
                {
                    text += ", ";
                }
                text += column.Name;
            }
            keyColumnsTextBox.Text = text.Length > 0 ? text : Resources.DataTablePropertiesNoKeyColumnsDefined;
            // External tables keep their keys fixed.
            editKeyColumnsButton.Enabled = !table.IsExternal;
        }

        /// <summary>
        /// Updates the relations list on the right side.
        /// </summary>
        /// <param name="selectedDataTable">The selected table.</param>
        private void UpdateRelationsList(DataTable selectedDataTable)
        {
            relationsListView.BeginUpdate();

            relationsListView.Items.Clear();

            // Keeps only the column pairs whose left or right table name matches the selected
            // table, and groups them by their (left, right) name pair. Each group then gets one
            // header row followed by one row per pair. For example, a relation between A and B on
            // two columns yields a header "A, B" and two rows.
            foreach (var group in RelationColumnPair.DissectRelations(dataManager).Where(relation => selectedDataTable.Name == relation.LeftTable || selectedDataTable.Name == relation.RightTable).GroupBy(relationColumnPair => Tuple.Create(relationColumnPair.LeftTable, relationColumnPair.RightTable)))
            {
                relationsListView.AddHeaderListViewItem(new[] {group.Key.Item1, group.Key.Item2});
                foreach (var relation in group)
                {
                    var left = relation.GetLeftExpression();
                    var right = relation.GetRightExpression();

                    // A plain column shows its name, while any other expression shows its
                    // unqualified text.
                    string leftName = left.IsSimpleColumn ? left.FirstColumnName : left.Unqualify().ToString();
                    string rightName = right.IsSimpleColumn ? right.FirstColumnName : right.Unqualify().ToString();

                    // The Tag keeps the relation pair on the row for later lookup.
                    var item = new ListViewItem(new[] { leftName, rightName }) { Tag = relation };

                    // Relations that no longer hold are kept in the list but shown in red with an
                    // explaining tooltip.
                    if (!relation.IsValid)
                    {
                        item.ForeColor = Color.Red;
                        item.ToolTipText = Resources.Relations_RelationIsNoLongerValid;
                    }
                    
                    relationsListView.Items.Add(item);
                }
            }

            // Relations need a second table, so a single-table document disables both the list and
            // the edit button.
            editRelatedTablesButton.Enabled = tablesListBox.Items.Count > 1;
            relationsListView.Enabled = tablesListBox.Items.Count > 1;
            relationsListView.EndUpdate();
        }

        private void RelationsListViewResize(object sender, EventArgs e)
        {
            // Re-splits the width between the two columns after each resize, just as the
            // constructor does once at start.
            relationsListView.SpaceTwoColumnsEqually();
        }

        private void UpdateColumnRelations(DataTable dataTable)
        {
            // Hands the table to the column relations tab. That control raises
            // ColumnRelationsChanged, which enables Apply.
            columnRelationsControl.DataTable = dataTable;
        }

        private void UpdateScheduledUpdates(DataTable dt)
        {
            // The list is rebuilt for each table shown. Tables that embed all their source data
            // get an empty list.
            DataSourcesCheckedListBox.Items.Clear();
            DataSourcesCheckedListBox.DisplayMember = "DisplayString";

            this.DataSourcesCheckedListBox.SuspendLayout();
            if (!dt.EmbedAllSourceData())
            {
                foreach (var source in dt.Producer.GetProducersThatAllowsReloadForEachUser())
                {
                    // Each item is the producer itself, and its check state starts from the
                    // producer's ReloadDataForEachUser flag.
                    this.DataSourcesCheckedListBox.Items.Add(source, source.ReloadDataForEachUser);
                }
            }

            // Enables or disables every control on the tab, depending on whether any source was
            // listed. This includes linkLabel1 and CopyLinkButton, which sit on the same tab.
            foreach (var control in this.ScheduledUpdatesTabPage.Controls)
            {
                ((Control)control).Enabled = DataSourcesCheckedListBox.Items.Count > 0;
            }
            this.DataSourcesCheckedListBox.ResumeLayout();
        }

        private void UpdateSharingRoutines(DataTable dt)
        {
            DataTableSaveSettings ts;
            // The return value is ignored, so ts stays null when the table has no save settings.
            dataManager.SaveSettings.TryGetDataTableSettings(dt.Id, out ts);

            // This is only valid if the table is imported and linked
            if (dt.TableType != DataTableType.Imported || !dt.CanUseLinkedData || (ts != null && ts.UseLinkedData == false))
            {
                foreach (var control in sharingRoutinesTabPage.Controls)
                {
                    ((Control)control).Enabled = false;
                }
                return;
            }
            else
            {
                foreach (var control in sharingRoutinesTabPage.Controls)
                {
                    ((Control)control).Enabled = true;
                }
            }

            var schedule = dt.UpdateSchedule;

            // Filling the schedule runs inside UpdateRightSide's updatingControls window, so
            // OnSharingRoutinesChanged ignores the radio and combo changes it makes.
            UpdateSchedule(schedule);
            // Runs after the controls were enabled above, so only the combo boxes matching the
            // checked radio button stay enabled.
            UpdateSharingRoutinesState();
        }

        private void UpdateSchedule(DataUpdateSchedule schedule)
        {
            // A missing schedule and the never-share strategy look the same in the dialog.
            if (schedule == null)
            {
                neverRadioButton.Checked = true;
            }
            else if (schedule.Strategy == DataSharingStrategy.AlwaysShareData)
            {
                alwaysRadioButton.Checked = true;
            }
            else if (schedule.Strategy == DataSharingStrategy.NeverShareData)
            {
                neverRadioButton.Checked = true;
            }
            else
            {
                if (schedule.HasHourlyUpdates)
                {
                    hourlyUpdateRadioButton.Checked = true;
                    int hours = schedule.HoursBetweenUpdates;
                    // This mapping is the inverse of GetHoursBetweenUpdates: 1, 2, 3, 4, 6 and 12
                    // hours become indices 0 to 5. Any other interval throws, because the hours
                    // combo has no entry for it.
                    switch (hours)
                    {
                        case 1:
                            hoursComboBox.SelectedIndex = 0;
                            break;
                        case 2:
                            hoursComboBox.SelectedIndex = 1;
                            break;
                        case 3:
                            hoursComboBox.SelectedIndex = 2;
                            break;
                        case 4:
                            hoursComboBox.SelectedIndex = 3;
                            break;
                        case 6:
                            hoursComboBox.SelectedIndex = 4;
                            break;
                        case 12:
                            hoursComboBox.SelectedIndex = 5;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("schedule", hours, Localization.FormatInvariant("HoursBetweenUpdates property must be 1, 2, 3, 4, 6 or 12."));
                    }
                }
                else if (schedule.HasDailyUpdates)
                {
                    dailyUpdateRadioButton.Checked = true;
                    // Index 0 of the day combo stands for every day; indices 1 to 7 stand for one
                    // weekday.
                    dayComboBox.SelectedIndex = 0;
                }
                else
                {
                    dailyUpdateRadioButton.Checked = true;
                    // Each weekday goes to its enum value plus one, from Sunday at 1 to Saturday
                    // at 7, which is the inverse of GetDayOfWeek.
                    switch (schedule.DayOfWeek)
                    {
                        case DayOfWeek.Sunday:
                            dayComboBox.SelectedIndex = 1;
                            break;
                        case DayOfWeek.Monday:
                            dayComboBox.SelectedIndex = 2;
                            break;
                        case DayOfWeek.Tuesday:
                            dayComboBox.SelectedIndex = 3;
                            break;
                        case DayOfWeek.Wednesday:
                            dayComboBox.SelectedIndex = 4;
                            break;
                        case DayOfWeek.Thursday:
                            dayComboBox.SelectedIndex = 5;
                            break;
                        case DayOfWeek.Friday:
                            dayComboBox.SelectedIndex = 6;                            
                            break;
                        case DayOfWeek.Saturday:
                            dayComboBox.SelectedIndex = 7;                            
                            break;
                        default:
                            throw new InvalidEnumArgumentException("schedule.DayOfWeek", (int)schedule.DayOfWeek, typeof(DayOfWeek));
                    }
                }
            }
            // Daily and weekly schedules both carry an hour. The check keeps the index within the
            // 24 entries the constructor added.
            if (dailyUpdateRadioButton.Checked && schedule != null)
            {
                int hour = schedule.UpdateHour;
                if (hour < 0 || hour > 23)
                {
                    throw new ArgumentOutOfRangeException("schedule", hour, Localization.FormatInvariant("UpdateHour property must be between 0 and 23."));
                }
                atComboBox.SelectedIndex = hour;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataUpdateSchedule"/> that has been entered by the user.
        /// </summary>
        /// <returns>The time schedule.</returns>
        public DataUpdateSchedule GetUpdateSchedule()
        {
            // Checks the radio buttons in a fixed order. Never becomes a schedule for volatile
            // data, always becomes permanent data, hourly takes the interval, and anything else is
            // daily or weekly. For example, day index 3 with hour index 9 gives a weekly schedule
            // on Tuesday at hour 9.
            if (neverRadioButton.Checked)
            {
                return DataUpdateSchedule.CreateUpdateScheduleForVolatileData();
            }
            if (alwaysRadioButton.Checked)
            {
                return DataUpdateSchedule.CreateUpdateScheduleForPermanentData();
            }
            if (hourlyUpdateRadioButton.Checked)
            {
                return DataUpdateSchedule.CreateUpdateScheduleForHourlyUpdates(GetHoursBetweenUpdates());
            }
            int hour = this.GetUpdateHour();
            if (GetDaysBetweenUpdates() == 1)
            {
                return DataUpdateSchedule.CreateUpdateScheduleForDailyUpdates(hour);
            }
            return DataUpdateSchedule.CreateUpdateScheduleForWeeklyUpdates(GetDayOfWeek(), hour);
        }

        private DayOfWeek GetDayOfWeek()
        {
            int selectedIndex = dayComboBox.SelectedIndex;
            // Maps indices 1 to 7 onto DayOfWeek 0 to 6, so index 6 gives Friday. Index 0 (daily)
            // throws, but GetUpdateSchedule only calls this when the day index is 1 or higher.
            if (selectedIndex < 1 || selectedIndex > 7)
            {
                throw new InvalidOperationException();
            }
            return (DayOfWeek)(selectedIndex - 1);
        }

        private int GetDaysBetweenUpdates()
        {
            // Any specific weekday means a 7-day interval; index 0 means every day.
            if (dayComboBox.SelectedIndex >= 1)
            {
                return 7;
            }
            return 1;
        }

        private int GetUpdateHour()
        {
            return atComboBox.SelectedIndex;
        }

        private int GetHoursBetweenUpdates()
        {
            // Index-to-interval table matching the six entries of hoursComboBox and the switch in
            // UpdateSchedule.
            switch (hoursComboBox.SelectedIndex)
            {
                case 0:
                    return 1;
                case 1:
                    return 2;
                case 2:
                    return 3;
                case 3:
                    return 4;
                case 4:
                    return 6;
                case 5:
                    return 12;
                default:
                    throw new InvalidOperationException();
            }
        }
        #endregion

        private void UpdateSharingRoutinesState()
        {
            // Disables all three combo boxes first, so the never and always choices leave none of
            // them enabled.
            hoursComboBox.Enabled = false;
            dayComboBox.Enabled = false;
            atComboBox.Enabled = false;

            if (hourlyUpdateRadioButton.Checked)
            {
                hoursComboBox.Enabled = true;
            }
            else if (dailyUpdateRadioButton.Checked)
            {
                dayComboBox.Enabled = true;
                atComboBox.Enabled = true;
            }
        }

        private void UpdateLinkedBehaviour(DataTable dt)
        {
            // The external-data note is shown only for external tables.
            externalDataInfoIconLabel.Visible = dt.IsExternal;
            externalDataInfoTextLabel.Visible = dt.IsExternal;

            DataTableSaveSettings settings;
            bool hasSaveSettings = dataManager.SaveSettings.TryGetDataTableSettings(dt.Id, out settings);

            // External tables are always shown as linked and cannot switch. Their prompt box is
            // checked only when save settings exist and the table does not reuse settings
            // silently.
            if (dt.IsExternal)
            {
                embeddedRadioButton.Enabled = false;
                linkedRadioButton.Enabled = false;
                promptCheckBox.Enabled = dt.EnableReuseSettingsWithoutPrompting;
                cacheCalculatedColumnsCheckBox.Enabled = false;
                cacheCalculatedColumnsCheckBox.Checked = false;
                embeddedRadioButton.Checked = false;
                linkedRadioButton.Checked = true;
                promptCheckBox.Checked = hasSaveSettings && !dt.ReuseSettingsWithoutPrompting;
            }
            else if (!hasSaveSettings)
            {
                linkedRadioButton.Enabled = false;
                embeddedRadioButton.Enabled = true;
                embeddedRadioButton.Checked = true;
                promptCheckBox.Enabled = false;
                promptCheckBox.Checked = false;
                cacheCalculatedColumnsCheckBox.Enabled = false;
            }
            else
            {
                cacheCalculatedColumnsCheckBox.Enabled = true;
                cacheCalculatedColumnsCheckBox.Checked = settings.CacheCalculatedColumns;
                linkedRadioButton.Enabled = dt.CanUseLinkedData;
                embeddedRadioButton.Enabled = !dt.IsExternal;
                if (settings.UseLinkedData)
                {
                    linkedRadioButton.Checked = true;
                }
                else
                {
                    embeddedRadioButton.Checked = true;
                }
                promptCheckBox.Enabled = dt.EnableReuseSettingsWithoutPrompting;
                // The prompt box is checked when either the saved flag or the table's own flag
                // says not to reuse silently. For example, saved true with table false gives a
                // checked box.
                promptCheckBox.Checked = !settings.ReuseSettingsWithoutPrompting || !dt.ReuseSettingsWithoutPrompting;
            }

        }

        private void UpdateTableControlsVisibility(DataTable table)
        {
            this.showInAxisControlsCheckBox.Checked = table.IncludeInAxisControls;
            this.showColumnMatchPromptCheckBox.Checked = table.ShowColumnMatchPrompt;
            // Hidden geocoding tables keep the column-match prompt box disabled.
            this.showColumnMatchPromptCheckBox.Enabled = !table.IsHiddenGeocodingTable;
        }

        private void RefreshAll()
        {
            // The selection is read before UpdateTablesListBox clears the items, then restored by
            // reference so renamed or recoloured tables stay selected.
            IList<DataTable> tables = GetSelectedTables();
            UpdateTablesListBox(tables);
            UpdateRightSide(tables);
            DisableControlsForRestrictedUsers();
        }

        private DataTable GetSelectedTable()
        {
            // Returns null for zero or several selected tables. Buttons that call this without a
            // null check are enabled only for a single selection.
            if (tablesListBox.SelectedItems.Count != 1)
            {
                return null;
            }

            var selectedItem = tablesListBox.SelectedItem;

            if (selectedItem != null)
            {
                return (DataTable)((ColorAndTextItem)selectedItem).Tag;
            }

            return null;
        }

        private IList<DataTable> GetSelectedTables()
        {
            return tablesListBox.SelectedItems.Cast<ColorAndTextItem>().Select(item => (DataTable)item.Tag).ToList();
        }

        private void SetSelectedTables(IList<DataTable> tables)
        {
            // Matches tables by reference instead of Equals. ToList takes a snapshot of the items
            // before any selection change raises events.
            var tab = new HashSet<DataTable>(tables, ReferenceEqualityComparer<DataTable>.Default);
            foreach (var item in tablesListBox.Items.Cast<ColorAndTextItem>().ToList())
            {
                if (tab.Contains((DataTable)item.Tag))
                {
                    tablesListBox.SelectedItems.Add(item);
                }
            }
        }

        private void IncludeTransaction(Executor executor)
        {
            // Runs the edit inside the aggregated transaction so Apply, OK and Cancel can commit
            // or roll it back together.
            this.aggregatedTransaction.IncludeTransaction(executor);
            UpdateUponTransaction();
        }

        private void UpdateUponTransaction()
        {
            // Refreshes after every included change, so the tabs always show the values just
            // stored and not the values the user typed.
            applyButton.Enabled = true;
            RefreshAll();
        }

        private void PerformClose()
        {
            // Called by Cancel and again by FormClosing, which fires on every close, including
            // after OK's commit.
            this.aggregatedTransaction.OldRollback();
        }

        private void UpdateSavedSettings()
        {
            DataSaveSettings settings = dataManager.SaveSettings;
            foreach (DataTable table in dataManager.Tables)
            {
                DataTableSaveSettings dataTableSettings;
                // Tables without save settings get no entry, and the dictionaries keep entries of
                // deleted tables.
                if (settings.TryGetDataTableSettings(table.Id, out dataTableSettings))
                {
                    this.lastSavedUseLinkedData[table] = dataTableSettings.UseLinkedData;
                    this.lastSavedReuseSettingsWithoutPrompting[table] = dataTableSettings.ReuseSettingsWithoutPrompting;
                }
            }
        }
        #region Event handling

        private void tablesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateRightSide(GetSelectedTables());
        }

        private void editNameButton_Click(object sender, EventArgs e)
        {
            // The rename dialog makes its own change, so only the refresh follows here. The dialog
            // is disposed whatever its result.
            RenameDataTableDialog dialog = new RenameDataTableDialog(GetSelectedTable(), dataManager);

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                UpdateUponTransaction();
            }
            dialog.Dispose();
        }

        private void editTypeButton_Click(object sender, EventArgs e)
        {
            DataTable table = GetSelectedTable();

            // EditSettings returns true only when something changed. An ImportException is shown
            // in an error dialog; other exceptions propagate.
            if (table.HasEditableSettings)
            {
                try
                {
                    if (table.EditSettings())
                    {
                        UpdateUponTransaction();
                    }
                }
                catch (ImportException ex)
                {
                    ErrorDialog.ShowDialog(this, this.Text, Resources.FailedToEditSettings, ex);
                } 
            }
        }

        private void editKeyColumnsButton_Click(object sender, EventArgs e)
        {
            DataTable dataTable = GetSelectedTable();
            // The dialog starts from the current key. The new key is assigned inside the
            // transaction only when the user confirms with OK.
            SelectKeyColumnsDialog columnDialog = new SelectKeyColumnsDialog(dataTable, dataTable.PrimaryKey);
            if (columnDialog.ShowDialog(this) == DialogResult.OK)
            {
                IncludeTransaction(() => dataTable.PrimaryKey = columnDialog.SelectedColumns);
            }
            columnDialog.Dispose();
        }

        private void editRelatedTablesButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new AddRelationsDialog(this.dataManager, this.GetSelectedTable()))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Relations are created directly on the manager, and UpdateUponTransaction
                    // then enables Apply and rebuilds the lists.
                    RelationsPairUtilities.CreateRelations(dataManager, dialog.RelationPairs);
                    UpdateUponTransaction();
                }
            }
        }

        private void relationsColorComboBox_ColorChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            // The colour applies to every table in the selected table's group, looked up by id.
            // This lets related tables share one colour.
            this.IncludeTransaction(delegate
            {
                Color color = relationsColorComboBox.Color;
                foreach (Guid tableName in this.GetSelectedTable().TableGroup.TableIdentifiers)
                {
                    dataManager.Tables[tableName].Properties.Color = color;
                }
            });
        }

        private void showInAxisControlsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            this.IncludeTransaction(delegate
            {
                // The selection is re-read inside the transaction, so an empty or multiple
                // selection changes nothing.
                DataTable selectedTable = this.GetSelectedTable();
                if (selectedTable == null)
                {
                    return;
                }
                selectedTable.IncludeInAxisControls = this.showInAxisControlsCheckBox.Checked;
            });
            isDirty = true;
        }

        private void cacheCalculatedColumnsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            this.IncludeTransaction(delegate
            {
                DataTable selectedTable = this.GetSelectedTable();
                if (selectedTable == null)
                {
                    return;
                }
                DataTableSaveSettings tableSaveSettings;
                DataSaveSettings saveSettings = dataManager.SaveSettings;
                // Tables without save settings are left untouched, but IncludeTransaction still
                // enables Apply and refreshes.
                if (!saveSettings.TryGetDataTableSettings(selectedTable.Id, out tableSaveSettings))
                {
                    return;
                }
                tableSaveSettings.CacheCalculatedColumns = cacheCalculatedColumnsCheckBox.Checked;
                // Writes the changed settings object back through the SaveSettings setter, as the
                // other save-setting handlers do.
                dataManager.SaveSettings = saveSettings;
            });
            isDirty = true;
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            // Commits the edits so far, then starts a fresh transaction so later edits can still
            // be cancelled. Apply is disabled and a new snapshot is taken, so Cancel now returns
            // to the applied state.
            aggregatedTransaction.OldCommit();
            this.aggregatedTransaction = dataManager.BeginAggregatedTransaction(Text);
            applyButton.Enabled = false;
            UpdateSavedSettings();

            this.SetDocumentDirty();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Commits the edits made so far; the button's designer-set DialogResult then closes
            // the dialog.
            aggregatedTransaction.OldCommit();
            this.SetDocumentDirty();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Restores both linked-data flags per table from the last snapshot, including the
            // table's own reuse flag, then writes the settings back before rolling the transaction
            // back.
            DataSaveSettings settings = dataManager.SaveSettings;
            foreach (DataTable table in dataManager.Tables)
            {
                DataTableSaveSettings dataTableSettings;
                if (settings.TryGetDataTableSettings(table.Id, out dataTableSettings))
                {
                    dataTableSettings.UseLinkedData = lastSavedUseLinkedData[table];
                    dataTableSettings.ReuseSettingsWithoutPrompting = lastSavedReuseSettingsWithoutPrompting[table];
                    table.ReuseSettingsWithoutPrompting = dataTableSettings.ReuseSettingsWithoutPrompting;
                }
            }
            dataManager.SaveSettings = settings;

            PerformClose();
        }

        private void DataTablePropertiesDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            PerformClose();
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // Opens help at the keyword of the tab currently shown.
            var currentKeyWord = GetCurrentTabHelpKeyWord();
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), currentKeyWord);
        }

        private string GetCurrentTabHelpKeyWord()
        {
            string helpKeyword;
            // Each known tab has its own fixed keyword; any other case falls back to the keyword
            // the provider holds for the form.
            if (this.tabControl1.SelectedTab == this.generalPage)
            {
                helpKeyword = "205012";
            }
            else if (this.tabControl1.SelectedTab == this.relationsPage)
            {
                helpKeyword = "205016";
            }
            else if (this.tabControl1.SelectedTab == this.propertiesPage)
            {
                helpKeyword = "205017";
            }
            else if (this.tabControl1.SelectedTab == this.sharingRoutinesTabPage)
            {
                helpKeyword = "205028";
            }
            else if (this.tabControl1.SelectedTab == this.sourceInformationTabPage)
            {
                helpKeyword = "205027";
            }
            else if (this.tabControl1.SelectedTab == this.ScheduledUpdatesTabPage)
            {
                helpKeyword = "205024";
            }
            else if (this.tabControl1.SelectedTab == this.columnRelationsTabPage)
            {
                helpKeyword = "205031";
            }
            else
            {
                helpKeyword = helpProvider.GetHelpKeyword(this);
            }
            return helpKeyword;
        }

        private void refreshDataButton_Click(object sender, EventArgs e)
        {
            // Opens the reload menu just below the button, using the button's height as the y
            // offset.
            this.refreshContextMenuStrip.Show(this.refreshDataButton, 0, this.refreshDataButton.Size.Height);
            this.refreshContextMenuStrip.Focus();
        }

        private void defaultTableButton_Click(object sender, EventArgs e)
        {
            // Marks the item as default in the list first, then reads its table back from the
            // list. The change is made in the transaction, and the following RefreshAll rebuilds
            // the flags from DefaultTableReference.
            tablesListBox.SetDefaultItem(tablesListBox.SelectedIndex);
            DataTable newTable = tablesListBox.GetDefaultItemTag<DataTable>();
            IncludeTransaction(() => dataManager.Tables.DefaultTableReference = newTable);
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            IList<DataTable> tables = GetSelectedTables();
            // Does nothing when no table is selected; otherwise the user must confirm before
            // anything is removed.
            if (tables.Count == 0)
            {
                return;
            }

            if (DataFormsUtilities.ConfirmTableDeletion(this, dataManager, tables))
            {
                // Removes the tables inside the aggregated transaction so Cancel can undo the
                // removal.
                aggregatedTransaction.IncludeTransaction(() =>
                {
                    foreach (DataTable t in tables)
                    {
                        dataManager.Tables.Remove(t);
                    }
                });
                applyButton.Enabled = true;
                // The deleted tables are no longer in the manager, so the list is rebuilt with the
                // first table selected.
                UpdateTablesListBox(null);
                UpdateRightSide(GetSelectedTables());
            }
        }

        private void dataPropertiesControl1_DataPropertyChanged(object sender, DataPropertyChangedEventArgs args)
        {
            // The properties control makes its own changes; the dialog only offers Apply.
            applyButton.Enabled = true;
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps F1 help and access keys in step with the newly shown tab.
            helpProvider.SetHelpKeyword(this, GetCurrentTabHelpKeyWord());
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeysForTabControl(this, accessKeys, tabControl1);
        }

        private void DataTablePropertiesDialog_Load(object sender, EventArgs e)
        {
            // The form-wide keys are collected first so the tab-control call can avoid keys that
            // are already used.
            this.accessKeys = AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeysForTabControl(this, this.accessKeys, tabControl1);
        }

        private void linkedRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            // When the button becomes checked, the prompt box is filled under updatingControls so
            // promptCheckBox_CheckedChanged stays quiet. The table's
            // EnableReuseSettingsWithoutPrompting then decides whether the box is enabled.
            if (linkedRadioButton.Checked)
            {
                this.updatingControls = true;
                promptCheckBox.Enabled = true;
                DataTable table = GetSelectedTable();
                if (table != null)
                {
                    promptCheckBox.Enabled = table.EnableReuseSettingsWithoutPrompting;
                    promptCheckBox.Checked = !table.ReuseSettingsWithoutPrompting;

                }
                this.updatingControls = false;
            } 
            // Runs for both checking and unchecking, since the stored value is read from
            // linkedRadioButton.Checked in either case.
            SetLinkedOnSelectedTable();
        }

        private void automaticRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            DataTable table = GetSelectedTable();
            if (table == null)
            {
                return;
            }

            // Switching filter mode raises an event on both radio buttons. The second event finds
            // the table already updated and skips creating a redundant transaction.
            if (table.AutoCreateFilters != automaticFiltersRadioButton.Checked)
            {
                this.IncludeTransaction(() => table.AutoCreateFilters = automaticFiltersRadioButton.Checked);
            }
        }

        private void manualRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            DataTable table = GetSelectedTable();
            if (table == null)
            {
                return;
            }

            // Mirrors the automatic handler: manual checked means AutoCreateFilters false, and
            // equal values create no transaction.
            if (table.AutoCreateFilters != !manualFiltersRadioButton.Checked)
            {
                this.IncludeTransaction(() => table.AutoCreateFilters = !manualFiltersRadioButton.Checked);
            }
        }

        private void embeddedRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            if (embeddedRadioButton.Checked)
            {
                this.updatingControls = true;
                DataTable table = GetSelectedTable();
                if (table != null)
                {
                    // Re-syncs the prompt box with the table's reuse flag without triggering its
                    // handler.
                    promptCheckBox.Checked = !table.ReuseSettingsWithoutPrompting;
                }
                this.updatingControls = false;
            }

            SetLinkedOnSelectedTable();
        }

        private void SetLinkedOnSelectedTable()
        {
            // Early returns inside the delegate still let IncludeTransaction enable Apply and
            // refresh. isDirty is set regardless of whether anything was stored.
            this.IncludeTransaction(delegate
            {
                DataTable selectedTable = this.GetSelectedTable();
                if (selectedTable == null)
                {
                    return;
                }
                DataTableSaveSettings saveSettings;
                DataSaveSettings dataSaveSettings = dataManager.SaveSettings;
                if (!dataSaveSettings.TryGetDataTableSettings(selectedTable.Id, out saveSettings))
                {
                    return;
                }
                saveSettings.UseLinkedData = linkedRadioButton.Checked;
                dataManager.SaveSettings = dataSaveSettings;
                this.UpdateEditTypeButtonEnabling(selectedTable);
            });
            isDirty = true;
        }

        private void promptCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            // A checked box means prompt, so both the table and its save settings get the inverted
            // value. The table is updated even when it has no save settings.
            this.IncludeTransaction(delegate
            {
                DataTable selectedTable = this.GetSelectedTable();
                if (selectedTable == null)
                {
                    return;
                }
                selectedTable.ReuseSettingsWithoutPrompting = !promptCheckBox.Checked;
                DataTableSaveSettings saveSettings;
                DataSaveSettings dataSaveSettings = dataManager.SaveSettings;
                if (!dataSaveSettings.TryGetDataTableSettings(selectedTable.Id, out saveSettings))
                {
                    return;
                }
                saveSettings.ReuseSettingsWithoutPrompting = !promptCheckBox.Checked;
                dataManager.SaveSettings = dataSaveSettings;
            });
            isDirty = true;
        }

        private void OnSharingRoutinesChanged(object sender, EventArgs e)
        {
            // neverRadioButton has no handler of its own. Choosing it unchecks the previously
            // checked radio button, whose CheckedChanged event arrives here. The refresh after the
            // transaction re-reads the stored schedule into the controls.
            if (IsUpdating)
                return;

            this.IncludeTransaction(delegate
            {
                DataTable selectedTable = this.GetSelectedTable();
                if (selectedTable == null)
                {
                    return;
                }
                // These controls are only valid for linked tables that are imported.
                if (selectedTable.TableType != DataTableType.Imported || !selectedTable.CanUseLinkedData)
                {
                    return;
                }
                DataUpdateSchedule schedule = this.GetUpdateSchedule();
                selectedTable.UpdateSchedule = schedule;
            });
        }

        private void SetDocumentDirty()
        {
            // Marks the application's document dirty at most once per batch of flagged edits, then
            // clears the flag.
            if (this.isDirty)
            {
                AnalysisApplication app = dataManager.Context.GetService<AnalysisApplication>();

                if (!app.DocumentManager.IsDirty)
                    app.DocumentManager.SetDirty();

                this.isDirty = false;
            }
        }
        #endregion

        /// <summary>
        /// Disables controls if the user does not have Manage Data Tables license
        /// </summary>
        private void DisableControlsForRestrictedUsers()
        {
            var licenseManager = dataManager.Context.GetService<LicenseManager>();
            // Applies three license cases. Full access changes nothing. Manage Data Tables without
            // Open Linked Data blocks refresh and the linked/embedded choice. Without Manage Data
            // Tables, every editing control and the whole sharing tab are disabled.
            if (licenseManager.IsEnabled(LicensedFeatures.ManageDataTables))
            {
                // The settings for linked data disappear if you have no license to customize linked data
                // this means we don't need to disable the settings. But some of them still need to be disabled.
                if (licenseManager.IsEnabled(LicensedFeatures.OpenLinkedData))
                {
                    return;
                }
                // Control these things when a user has the Manage Data Tables license BUT not the Open Linked Data license
                refreshDataButton.Enabled = false;
                linkedRadioButton.Enabled = false;
                embeddedRadioButton.Enabled = false;
            }
            else
            {
                editTypeButton.Enabled = false;
                editNameButton.Enabled = false;
                refreshDataButton.Enabled = false;
                deleteButton.Enabled = false;
                defaultTableButton.Enabled = false;
                editRelatedTablesButton.Enabled = false;
                relationsColorComboBox.Enabled = false;

                dataPropertiesControl1.Enabled = false;

                foreach (var control in sharingRoutinesTabPage.Controls)
                {
                    ((Control)control).Enabled = false;
                }
            }
        }

        private void DataSourcesCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Ignores indices outside the list. Otherwise the new check state is written straight
            // onto the producer, outside the aggregated transaction.
            if (e.Index < 0 || e.Index >= DataSourcesCheckedListBox.Items.Count)
                return;
            var source = (DataColumnProducer)DataSourcesCheckedListBox.Items[e.Index];
            source.ReloadDataForEachUser = e.NewValue == CheckState.Checked;
        }

        private void CopyLinkButton_Click(object sender, EventArgs e)
        {
            // Copies the label's text, which is the routing address for administrators.
            ClipboardHelper.TrySetText(linkLabel1.Text, true);
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenUrl(linkLabel1.Text, Resources.UrlNotFound);
        }

        private void OpenUrl(string url, string errorMessage)
        {
            try
            {
                // An empty address is treated as malformed, so it ends in the same error message
                // as a bad one.
                if (string.IsNullOrEmpty(url))
                {
                    throw new UriFormatException();
                }

                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    url = "http://" + url;
                }

                var uri = new Uri(url);
                // Addresses that fail validation are also reported as malformed instead of being
                // opened.
                if (WebLink.Validate(uri))
                {
                    WebLink.Open(uri);
                }
                else
                {
                    throw new UriFormatException();
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                var message = Localization.Format(errorMessage, url);
                MessageBoxUtilities.ShowLocalizedError(this, message);
            }
            catch (UriFormatException)
            {
                var message = Localization.Format(errorMessage, url);
                MessageBoxUtilities.ShowLocalizedError(this, message);
            }
        }

        private void ColumnRelationsControlColumnRelationsChanged(object sender, EventArgs e)
        {
            // The column relations control applies its own edits; the dialog only offers Apply.
            applyButton.Enabled = true;
        }

        public void SelectColumnRelationsTab()
        {
            // Lets the caller open the dialog directly on the column relations tab.
            this.tabControl1.SelectTab(this.columnRelationsTabPage);
        }

        private void ReloadAllDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ReloadData(true);
        }

        private void ReloadLinkedDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ReloadData(false);
        }

        private void ReloadData(bool reloadEmbeddedSources)
        {
            // Reload-all takes every selected table. Reload-linked skips tables that embed all
            // their source data and does nothing when none remain.
            var tablesToReload = GetSelectedTables().Where(dt => reloadEmbeddedSources || !dt.EmbedAllSourceData()).ToList();

            if (tablesToReload.Count > 0)
            {
                // The data optimization settings decide whether the legacy reload path is used.
                var reloadImpl = DataFormsUtilities.GetReloadImpl(dataManager.Context.GetService<DataOptimizationSettings>().UseLegacyReload, false);
                // The same flag decides for every table whether embedded sources are reloaded.
                // Only a successful reload refreshes the dialog.
                if (DataFormsUtilities.ReloadData(dataManager, tablesToReload, reloadImpl, dt => reloadEmbeddedSources))
                {
                    UpdateUponTransaction();
                }
            }

        }

        private void showColumnMatchPromptCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            this.IncludeTransaction(delegate
            {
                // The selection is read inside the transaction; the change applies only when
                // exactly one table is selected.
                DataTable selectedTable = this.GetSelectedTable();
                if (selectedTable == null)
                {
                    return;
                }
                selectedTable.ShowColumnMatchPrompt = this.showColumnMatchPromptCheckBox.Checked;
            });
            isDirty = true;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the designer container, which owns the context menu
            // strip.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTablePropertiesDialog));
            this.helpButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.applyButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.tablesLabel = new System.Windows.Forms.Label();
            this.editNameButton = new System.Windows.Forms.Button();
            this.editTypeButton = new System.Windows.Forms.Button();
            this.typeTextBox = new System.Windows.Forms.TextBox();
            this.typeLabel = new System.Windows.Forms.Label();
            this.editKeyColumnsButton = new System.Windows.Forms.Button();
            this.keyColumnsTextBox = new System.Windows.Forms.TextBox();
            this.relatedTablesLabel = new System.Windows.Forms.Label();
            this.keyColumnsLabel = new System.Windows.Forms.Label();
            this.editRelatedTablesButton = new System.Windows.Forms.Button();
            this.relationsColorLabel = new System.Windows.Forms.Label();
            this.relationsListView = new Elteno.Dxp.Forms.Data.ListViewWithCustomHeader();
            this.leftTableColumn = new System.Windows.Forms.ColumnHeader();
            this.rightTableColumn = new System.Windows.Forms.ColumnHeader();
            this.refreshDataButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.generalPage = new System.Windows.Forms.TabPage();
            this.showInAxisControlsCheckBox = new System.Windows.Forms.CheckBox();
            this.cacheCalculatedColumnsCheckBox = new System.Windows.Forms.CheckBox();
            this.filterModePanel = new System.Windows.Forms.Panel();
            this.filtersLabel = new System.Windows.Forms.Label();
            this.automaticFiltersRadioButton = new System.Windows.Forms.RadioButton();
            this.manualFiltersRadioButton = new System.Windows.Forms.RadioButton();
            this.storeTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.externalDataInfoTextLabel = new System.Windows.Forms.Label();
            this.externalDataInfoIconLabel = new System.Windows.Forms.Label();
            this.storeLabel = new System.Windows.Forms.Label();
            this.promptCheckBox = new System.Windows.Forms.CheckBox();
            this.embeddedRadioButton = new System.Windows.Forms.RadioButton();
            this.linkedRadioButton = new System.Windows.Forms.RadioButton();
            this.sourceInformationTabPage = new System.Windows.Forms.TabPage();
            this.tableHistoryControl1 = new Elteno.Dxp.Forms.Data.DataTableProperties.TableHistoryControl();
            this.relationsPage = new System.Windows.Forms.TabPage();
            this.relationsColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
            this.columnRelationsTabPage = new System.Windows.Forms.TabPage();
            this.nameLabel = new System.Windows.Forms.Label();
            this.columnRelationsControl = new Elteno.Dxp.Forms.Data.DataTableProperties.ColumnRelationsControl();
            this.propertiesPage = new System.Windows.Forms.TabPage();
            this.availablePropertiesLabel = new System.Windows.Forms.Label();
            this.dataPropertiesControl1 = new Elteno.Dxp.Forms.Data.DataProperties.DataPropertiesControl();
            this.sharingRoutinesTabPage = new System.Windows.Forms.TabPage();
            this.alwaysRadioButton = new System.Windows.Forms.RadioButton();
            this.atComboBox = new System.Windows.Forms.ComboBox();
            this.atLabel = new System.Windows.Forms.Label();
            this.dayComboBox = new System.Windows.Forms.ComboBox();
            this.dailyUpdateRadioButton = new System.Windows.Forms.RadioButton();
            this.fullHoursLabel = new System.Windows.Forms.Label();
            this.hoursComboBox = new System.Windows.Forms.ComboBox();
            this.hourlyUpdateRadioButton = new System.Windows.Forms.RadioButton();
            this.neverRadioButton = new System.Windows.Forms.RadioButton();
            this.topLabel = new System.Windows.Forms.Label();
            this.ScheduledUpdatesTabPage = new System.Windows.Forms.TabPage();
            this.CopyLinkButton = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.DataSourcesCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.defaultTableButton = new System.Windows.Forms.Button();
            this.tablesListBox = new Elteno.Dxp.Forms.Visuals.ColorAndTextListBox();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.refreshContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.reloadLinkedDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reloadAllDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showColumnMatchPromptCheckBox = new System.Windows.Forms.CheckBox();
            this.tabControl1.SuspendLayout();
            this.generalPage.SuspendLayout();
            this.filterModePanel.SuspendLayout();
            this.storeTableLayoutPanel.SuspendLayout();
            this.sourceInformationTabPage.SuspendLayout();
            this.relationsPage.SuspendLayout();
            this.columnRelationsTabPage.SuspendLayout();
            this.propertiesPage.SuspendLayout();
            this.sharingRoutinesTabPage.SuspendLayout();
            this.ScheduledUpdatesTabPage.SuspendLayout();
            this.refreshContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // applyButton
            // 
            resources.ApplyResources(this.applyButton, "applyButton");
            this.applyButton.Name = "applyButton";
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // tablesLabel
            // 
            resources.ApplyResources(this.tablesLabel, "tablesLabel");
            this.tablesLabel.Name = "tablesLabel";
            // 
            // editNameButton
            // 
            resources.ApplyResources(this.editNameButton, "editNameButton");
            this.editNameButton.Name = "editNameButton";
            this.editNameButton.UseVisualStyleBackColor = true;
            this.editNameButton.Click += new System.EventHandler(this.editNameButton_Click);
            // 
            // editTypeButton
            // 
            resources.ApplyResources(this.editTypeButton, "editTypeButton");
            this.editTypeButton.Name = "editTypeButton";
            this.editTypeButton.UseVisualStyleBackColor = true;
            this.editTypeButton.Click += new System.EventHandler(this.editTypeButton_Click);
            // 
            // typeTextBox
            // 
            resources.ApplyResources(this.typeTextBox, "typeTextBox");
            this.typeTextBox.Name = "typeTextBox";
            this.typeTextBox.ReadOnly = true;
            this.typeTextBox.TabStop = false;
            // 
            // typeLabel
            // 
            resources.ApplyResources(this.typeLabel, "typeLabel");
            this.typeLabel.Name = "typeLabel";
            // 
            // editKeyColumnsButton
            // 
            resources.ApplyResources(this.editKeyColumnsButton, "editKeyColumnsButton");
            this.editKeyColumnsButton.Name = "editKeyColumnsButton";
            this.editKeyColumnsButton.UseVisualStyleBackColor = true;
            this.editKeyColumnsButton.Click += new System.EventHandler(this.editKeyColumnsButton_Click);
            // 
            // keyColumnsTextBox
            // 
            resources.ApplyResources(this.keyColumnsTextBox, "keyColumnsTextBox");
            this.keyColumnsTextBox.Name = "keyColumnsTextBox";
            this.keyColumnsTextBox.ReadOnly = true;
            this.keyColumnsTextBox.TabStop = false;
            // 
            // relatedTablesLabel
            // 
            resources.ApplyResources(this.relatedTablesLabel, "relatedTablesLabel");
            this.relatedTablesLabel.Name = "relatedTablesLabel";
            // 
            // keyColumnsLabel
            // 
            resources.ApplyResources(this.keyColumnsLabel, "keyColumnsLabel");
            this.keyColumnsLabel.Name = "keyColumnsLabel";
            // 
            // editRelatedTablesButton
            // 
            resources.ApplyResources(this.editRelatedTablesButton, "editRelatedTablesButton");
            this.editRelatedTablesButton.Name = "editRelatedTablesButton";
            this.editRelatedTablesButton.UseVisualStyleBackColor = true;
            this.editRelatedTablesButton.Click += new System.EventHandler(this.editRelatedTablesButton_Click);
            // 
            // relationsColorLabel
            // 
            resources.ApplyResources(this.relationsColorLabel, "relationsColorLabel");
            this.relationsColorLabel.Name = "relationsColorLabel";
            // 
            // relationsListView
            // 
            this.relationsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.leftTableColumn,
            this.rightTableColumn});
            this.relationsListView.FullRowSelect = true;
            this.relationsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.relationsListView.HideSelection = false;
            resources.ApplyResources(this.relationsListView, "relationsListView");
            this.relationsListView.MultiSelect = false;
            this.relationsListView.Name = "relationsListView";
            this.relationsListView.ShowItemToolTips = true;
            this.relationsListView.UseCompatibleStateImageBehavior = false;
            this.relationsListView.View = System.Windows.Forms.View.Details;
            this.relationsListView.Resize += new System.EventHandler(this.RelationsListViewResize);
            // 
            // refreshDataButton
            // 
            resources.ApplyResources(this.refreshDataButton, "refreshDataButton");
            this.refreshDataButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
            this.refreshDataButton.Name = "refreshDataButton";
            this.refreshDataButton.UseVisualStyleBackColor = true;
            this.refreshDataButton.Click += new System.EventHandler(this.refreshDataButton_Click);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.generalPage);
            this.tabControl1.Controls.Add(this.sourceInformationTabPage);
            this.tabControl1.Controls.Add(this.relationsPage);
            this.tabControl1.Controls.Add(this.columnRelationsTabPage);
            this.tabControl1.Controls.Add(this.propertiesPage);
            this.tabControl1.Controls.Add(this.sharingRoutinesTabPage);
            this.tabControl1.Controls.Add(this.ScheduledUpdatesTabPage);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // generalPage
            // 
            this.generalPage.Controls.Add(this.showColumnMatchPromptCheckBox);
            this.generalPage.Controls.Add(this.showInAxisControlsCheckBox);
            this.generalPage.Controls.Add(this.cacheCalculatedColumnsCheckBox);
            this.generalPage.Controls.Add(this.filterModePanel);
            this.generalPage.Controls.Add(this.storeTableLayoutPanel);
            this.generalPage.Controls.Add(this.promptCheckBox);
            this.generalPage.Controls.Add(this.embeddedRadioButton);
            this.generalPage.Controls.Add(this.linkedRadioButton);
            this.generalPage.Controls.Add(this.typeTextBox);
            this.generalPage.Controls.Add(this.editTypeButton);
            this.generalPage.Controls.Add(this.keyColumnsTextBox);
            this.generalPage.Controls.Add(this.keyColumnsLabel);
            this.generalPage.Controls.Add(this.editKeyColumnsButton);
            this.generalPage.Controls.Add(this.typeLabel);
            resources.ApplyResources(this.generalPage, "generalPage");
            this.generalPage.Name = "generalPage";
            this.generalPage.UseVisualStyleBackColor = true;
            // 
            // showInAxisControlsCheckBox
            // 
            resources.ApplyResources(this.showInAxisControlsCheckBox, "showInAxisControlsCheckBox");
            this.showInAxisControlsCheckBox.Name = "showInAxisControlsCheckBox";
            this.helpProvider.SetShowHelp(this.showInAxisControlsCheckBox, ((bool)(resources.GetObject("showInAxisControlsCheckBox.ShowHelp"))));
            this.showInAxisControlsCheckBox.UseVisualStyleBackColor = true;
            this.showInAxisControlsCheckBox.CheckedChanged += new System.EventHandler(this.showInAxisControlsCheckBox_CheckedChanged);
            // 
            // cacheCalculatedColumnsCheckBox
            // 
            resources.ApplyResources(this.cacheCalculatedColumnsCheckBox, "cacheCalculatedColumnsCheckBox");
            this.cacheCalculatedColumnsCheckBox.Name = "cacheCalculatedColumnsCheckBox";
            this.cacheCalculatedColumnsCheckBox.UseVisualStyleBackColor = true;
            this.cacheCalculatedColumnsCheckBox.CheckedChanged += new System.EventHandler(this.cacheCalculatedColumnsCheckBox_CheckedChanged);
            // 
            // filterModePanel
            // 
            resources.ApplyResources(this.filterModePanel, "filterModePanel");
            this.filterModePanel.Controls.Add(this.filtersLabel);
            this.filterModePanel.Controls.Add(this.automaticFiltersRadioButton);
            this.filterModePanel.Controls.Add(this.manualFiltersRadioButton);
            this.filterModePanel.Name = "filterModePanel";
            // 
            // filtersLabel
            // 
            resources.ApplyResources(this.filtersLabel, "filtersLabel");
            this.filtersLabel.Name = "filtersLabel";
            // 
            // automaticFiltersRadioButton
            // 
            resources.ApplyResources(this.automaticFiltersRadioButton, "automaticFiltersRadioButton");
            this.automaticFiltersRadioButton.Name = "automaticFiltersRadioButton";
            this.automaticFiltersRadioButton.TabStop = true;
            this.automaticFiltersRadioButton.UseVisualStyleBackColor = true;
            this.automaticFiltersRadioButton.CheckedChanged += new System.EventHandler(this.automaticRadioButton_CheckedChanged);
            // 
            // manualFiltersRadioButton
            // 
            resources.ApplyResources(this.manualFiltersRadioButton, "manualFiltersRadioButton");
            this.manualFiltersRadioButton.Name = "manualFiltersRadioButton";
            this.manualFiltersRadioButton.TabStop = true;
            this.manualFiltersRadioButton.UseVisualStyleBackColor = true;
            this.manualFiltersRadioButton.CheckedChanged += new System.EventHandler(this.manualRadioButton_CheckedChanged);
            // 
            // storeTableLayoutPanel
            // 
            resources.ApplyResources(this.storeTableLayoutPanel, "storeTableLayoutPanel");
            this.storeTableLayoutPanel.Controls.Add(this.externalDataInfoTextLabel, 3, 0);
            this.storeTableLayoutPanel.Controls.Add(this.externalDataInfoIconLabel, 2, 0);
            this.storeTableLayoutPanel.Controls.Add(this.storeLabel, 0, 0);
            this.storeTableLayoutPanel.Name = "storeTableLayoutPanel";
            // 
            // externalDataInfoTextLabel
            // 
            resources.ApplyResources(this.externalDataInfoTextLabel, "externalDataInfoTextLabel");
            this.externalDataInfoTextLabel.Name = "externalDataInfoTextLabel";
            // 
            // externalDataInfoIconLabel
            // 
            resources.ApplyResources(this.externalDataInfoIconLabel, "externalDataInfoIconLabel");
            this.externalDataInfoIconLabel.Name = "externalDataInfoIconLabel";
            // 
            // storeLabel
            // 
            resources.ApplyResources(this.storeLabel, "storeLabel");
            this.storeLabel.Name = "storeLabel";
            // 
            // promptCheckBox
            // 
            resources.ApplyResources(this.promptCheckBox, "promptCheckBox");
            this.promptCheckBox.Name = "promptCheckBox";
            this.promptCheckBox.UseVisualStyleBackColor = true;
            this.promptCheckBox.CheckedChanged += new System.EventHandler(this.promptCheckBox_CheckedChanged);
            // 
            // embeddedRadioButton
            // 
            resources.ApplyResources(this.embeddedRadioButton, "embeddedRadioButton");
            this.embeddedRadioButton.Name = "embeddedRadioButton";
            this.embeddedRadioButton.UseVisualStyleBackColor = true;
            this.embeddedRadioButton.CheckedChanged += new System.EventHandler(this.embeddedRadioButton_CheckedChanged);
            // 
            // linkedRadioButton
            // 
            resources.ApplyResources(this.linkedRadioButton, "linkedRadioButton");
            this.linkedRadioButton.Checked = true;
            this.linkedRadioButton.Name = "linkedRadioButton";
            this.linkedRadioButton.TabStop = true;
            this.linkedRadioButton.UseVisualStyleBackColor = true;
            this.linkedRadioButton.CheckedChanged += new System.EventHandler(this.linkedRadioButton_CheckedChanged);
            // 
            // sourceInformationTabPage
            // 
            this.sourceInformationTabPage.Controls.Add(this.tableHistoryControl1);
            resources.ApplyResources(this.sourceInformationTabPage, "sourceInformationTabPage");
            this.sourceInformationTabPage.Name = "sourceInformationTabPage";
            this.sourceInformationTabPage.UseVisualStyleBackColor = true;
            // 
            // tableHistoryControl1
            // 
            resources.ApplyResources(this.tableHistoryControl1, "tableHistoryControl1");
            this.tableHistoryControl1.Name = "tableHistoryControl1";
            // 
            // relationsPage
            // 
            this.relationsPage.Controls.Add(this.relatedTablesLabel);
            this.relationsPage.Controls.Add(this.editRelatedTablesButton);
            this.relationsPage.Controls.Add(this.relationsColorLabel);
            this.relationsPage.Controls.Add(this.relationsListView);
            this.relationsPage.Controls.Add(this.relationsColorComboBox);
            resources.ApplyResources(this.relationsPage, "relationsPage");
            this.relationsPage.Name = "relationsPage";
            this.relationsPage.UseVisualStyleBackColor = true;
            // 
            // relationsColorComboBox
            // 
            this.relationsColorComboBox.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.relationsColorComboBox.ColorInfo = ((Elteno.Dxp.Framework.Styles.ColorInfo?)(resources.GetObject("relationsColorComboBox.ColorInfo")));
            this.relationsColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.relationsColorComboBox.DropDownHeight = 1;
            this.relationsColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.relationsColorComboBox.DropDownWidth = 1;
            this.relationsColorComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.relationsColorComboBox, "relationsColorComboBox");
            this.relationsColorComboBox.Items.AddRange(new object[] {
            resources.GetString("relationsColorComboBox.Items"),
            resources.GetString("relationsColorComboBox.Items1"),
            resources.GetString("relationsColorComboBox.Items2"),
            resources.GetString("relationsColorComboBox.Items3")});
            this.relationsColorComboBox.Name = "relationsColorComboBox";
            this.relationsColorComboBox.ShowResetButton = false;
            this.relationsColorComboBox.ColorChanged += new System.EventHandler(this.relationsColorComboBox_ColorChanged);
            // 
            // columnRelationsTabPage
            // 
            this.columnRelationsTabPage.Controls.Add(this.nameLabel);
            this.columnRelationsTabPage.Controls.Add(this.columnRelationsControl);
            resources.ApplyResources(this.columnRelationsTabPage, "columnRelationsTabPage");
            this.columnRelationsTabPage.Name = "columnRelationsTabPage";
            this.columnRelationsTabPage.UseVisualStyleBackColor = true;
            // 
            // nameLabel
            // 
            resources.ApplyResources(this.nameLabel, "nameLabel");
            this.nameLabel.Name = "nameLabel";
            // 
            // columnRelationsControl
            // 
            resources.ApplyResources(this.columnRelationsControl, "columnRelationsControl");
            this.columnRelationsControl.DataTable = null;
            this.columnRelationsControl.Name = "columnRelationsControl";
            this.columnRelationsControl.ColumnRelationsChanged += new System.EventHandler(this.ColumnRelationsControlColumnRelationsChanged);
            // 
            // propertiesPage
            // 
            this.propertiesPage.Controls.Add(this.availablePropertiesLabel);
            this.propertiesPage.Controls.Add(this.dataPropertiesControl1);
            resources.ApplyResources(this.propertiesPage, "propertiesPage");
            this.propertiesPage.Name = "propertiesPage";
            this.propertiesPage.UseVisualStyleBackColor = true;
            // 
            // availablePropertiesLabel
            // 
            resources.ApplyResources(this.availablePropertiesLabel, "availablePropertiesLabel");
            this.availablePropertiesLabel.Name = "availablePropertiesLabel";
            // 
            // dataPropertiesControl1
            // 
            this.dataPropertiesControl1.DataPropertyClass = Elteno.Dxp.Data.DataPropertyClass.Document;
            resources.ApplyResources(this.dataPropertiesControl1, "dataPropertiesControl1");
            this.dataPropertiesControl1.Name = "dataPropertiesControl1";
            this.dataPropertiesControl1.DataPropertyChanged += new Elteno.Dxp.Forms.Data.DataProperties.DataPropertiesControl.DataPropertyChangedEventHandler(this.dataPropertiesControl1_DataPropertyChanged);
            // 
            // sharingRoutinesTabPage
            // 
            this.sharingRoutinesTabPage.Controls.Add(this.alwaysRadioButton);
            this.sharingRoutinesTabPage.Controls.Add(this.atComboBox);
            this.sharingRoutinesTabPage.Controls.Add(this.atLabel);
            this.sharingRoutinesTabPage.Controls.Add(this.dayComboBox);
            this.sharingRoutinesTabPage.Controls.Add(this.dailyUpdateRadioButton);
            this.sharingRoutinesTabPage.Controls.Add(this.fullHoursLabel);
            this.sharingRoutinesTabPage.Controls.Add(this.hoursComboBox);
            this.sharingRoutinesTabPage.Controls.Add(this.hourlyUpdateRadioButton);
            this.sharingRoutinesTabPage.Controls.Add(this.neverRadioButton);
            this.sharingRoutinesTabPage.Controls.Add(this.topLabel);
            resources.ApplyResources(this.sharingRoutinesTabPage, "sharingRoutinesTabPage");
            this.sharingRoutinesTabPage.Name = "sharingRoutinesTabPage";
            this.sharingRoutinesTabPage.UseVisualStyleBackColor = true;
            // 
            // alwaysRadioButton
            // 
            resources.ApplyResources(this.alwaysRadioButton, "alwaysRadioButton");
            this.alwaysRadioButton.Name = "alwaysRadioButton";
            this.alwaysRadioButton.UseVisualStyleBackColor = true;
            this.alwaysRadioButton.CheckedChanged += new System.EventHandler(this.OnSharingRoutinesChanged);
            // 
            // atComboBox
            // 
            this.atComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.atComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.atComboBox, "atComboBox");
            this.atComboBox.Name = "atComboBox";
            this.atComboBox.SelectedIndexChanged += new System.EventHandler(this.OnSharingRoutinesChanged);
            // 
            // atLabel
            // 
            resources.ApplyResources(this.atLabel, "atLabel");
            this.atLabel.Name = "atLabel";
            // 
            // dayComboBox
            // 
            this.dayComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dayComboBox.FormattingEnabled = true;
            this.dayComboBox.Items.AddRange(new object[] {
            resources.GetString("dayComboBox.Items"),
            resources.GetString("dayComboBox.Items1"),
            resources.GetString("dayComboBox.Items2"),
            resources.GetString("dayComboBox.Items3"),
            resources.GetString("dayComboBox.Items4"),
            resources.GetString("dayComboBox.Items5"),
            resources.GetString("dayComboBox.Items6"),
            resources.GetString("dayComboBox.Items7")});
            resources.ApplyResources(this.dayComboBox, "dayComboBox");
            this.dayComboBox.Name = "dayComboBox";
            this.dayComboBox.SelectedIndexChanged += new System.EventHandler(this.OnSharingRoutinesChanged);
            // 
            // dailyUpdateRadioButton
            // 
            resources.ApplyResources(this.dailyUpdateRadioButton, "dailyUpdateRadioButton");
            this.dailyUpdateRadioButton.Name = "dailyUpdateRadioButton";
            this.dailyUpdateRadioButton.UseVisualStyleBackColor = true;
            this.dailyUpdateRadioButton.CheckedChanged += new System.EventHandler(this.OnSharingRoutinesChanged);
            // 
            // fullHoursLabel
            // 
            resources.ApplyResources(this.fullHoursLabel, "fullHoursLabel");
            this.fullHoursLabel.Name = "fullHoursLabel";
            // 
            // hoursComboBox
            // 
            this.hoursComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.hoursComboBox.FormattingEnabled = true;
            this.hoursComboBox.Items.AddRange(new object[] {
            resources.GetString("hoursComboBox.Items"),
            resources.GetString("hoursComboBox.Items1"),
            resources.GetString("hoursComboBox.Items2"),
            resources.GetString("hoursComboBox.Items3"),
            resources.GetString("hoursComboBox.Items4"),
            resources.GetString("hoursComboBox.Items5")});
            resources.ApplyResources(this.hoursComboBox, "hoursComboBox");
            this.hoursComboBox.Name = "hoursComboBox";
            this.hoursComboBox.SelectedIndexChanged += new System.EventHandler(this.OnSharingRoutinesChanged);
            // 
            // hourlyUpdateRadioButton
            // 
            resources.ApplyResources(this.hourlyUpdateRadioButton, "hourlyUpdateRadioButton");
            this.hourlyUpdateRadioButton.Name = "hourlyUpdateRadioButton";
            this.hourlyUpdateRadioButton.UseVisualStyleBackColor = true;
            this.hourlyUpdateRadioButton.CheckedChanged += new System.EventHandler(this.OnSharingRoutinesChanged);
            // 
            // neverRadioButton
            // 
            resources.ApplyResources(this.neverRadioButton, "neverRadioButton");
            this.neverRadioButton.Checked = true;
            this.neverRadioButton.Name = "neverRadioButton";
            this.neverRadioButton.TabStop = true;
            this.neverRadioButton.UseVisualStyleBackColor = true;
            // 
            // topLabel
            // 
            resources.ApplyResources(this.topLabel, "topLabel");
            this.topLabel.Name = "topLabel";
            // 
            // ScheduledUpdatesTabPage
            // 
            this.ScheduledUpdatesTabPage.Controls.Add(this.CopyLinkButton);
            this.ScheduledUpdatesTabPage.Controls.Add(this.linkLabel1);
            this.ScheduledUpdatesTabPage.Controls.Add(this.DataSourcesCheckedListBox);
            this.ScheduledUpdatesTabPage.Controls.Add(this.label2);
            this.ScheduledUpdatesTabPage.Controls.Add(this.label1);
            resources.ApplyResources(this.ScheduledUpdatesTabPage, "ScheduledUpdatesTabPage");
            this.ScheduledUpdatesTabPage.Name = "ScheduledUpdatesTabPage";
            this.ScheduledUpdatesTabPage.UseVisualStyleBackColor = true;
            // 
            // CopyLinkButton
            // 
            resources.ApplyResources(this.CopyLinkButton, "CopyLinkButton");
            this.CopyLinkButton.Name = "CopyLinkButton";
            this.helpProvider.SetShowHelp(this.CopyLinkButton, ((bool)(resources.GetObject("CopyLinkButton.ShowHelp"))));
            this.CopyLinkButton.UseVisualStyleBackColor = true;
            this.CopyLinkButton.Click += new System.EventHandler(this.CopyLinkButton_Click);
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.helpProvider.SetShowHelp(this.linkLabel1, ((bool)(resources.GetObject("linkLabel1.ShowHelp"))));
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // DataSourcesCheckedListBox
            // 
            resources.ApplyResources(this.DataSourcesCheckedListBox, "DataSourcesCheckedListBox");
            this.DataSourcesCheckedListBox.CheckOnClick = true;
            this.DataSourcesCheckedListBox.FormattingEnabled = true;
            this.DataSourcesCheckedListBox.Name = "DataSourcesCheckedListBox";
            this.helpProvider.SetShowHelp(this.DataSourcesCheckedListBox, ((bool)(resources.GetObject("DataSourcesCheckedListBox.ShowHelp"))));
            this.DataSourcesCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.DataSourcesCheckedListBox_ItemCheck);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // defaultTableButton
            // 
            resources.ApplyResources(this.defaultTableButton, "defaultTableButton");
            this.defaultTableButton.Name = "defaultTableButton";
            this.defaultTableButton.UseVisualStyleBackColor = true;
            this.defaultTableButton.Click += new System.EventHandler(this.defaultTableButton_Click);
            // 
            // tablesListBox
            // 
            resources.ApplyResources(this.tablesListBox, "tablesListBox");
            this.tablesListBox.DisplayMember = "Name";
            this.tablesListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.tablesListBox.FormattingEnabled = true;
            this.tablesListBox.Name = "tablesListBox";
            this.tablesListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.tablesListBox.SelectedIndexChanged += new System.EventHandler(this.tablesListBox_SelectedIndexChanged);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // refreshContextMenuStrip
            // 
            this.refreshContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.reloadLinkedDataToolStripMenuItem,
            this.reloadAllDataToolStripMenuItem});
            this.refreshContextMenuStrip.Name = "refreshContextMenuStrip";
            resources.ApplyResources(this.refreshContextMenuStrip, "refreshContextMenuStrip");
            // 
            // reloadLinkedDataToolStripMenuItem
            // 
            this.reloadLinkedDataToolStripMenuItem.Name = "reloadLinkedDataToolStripMenuItem";
            resources.ApplyResources(this.reloadLinkedDataToolStripMenuItem, "reloadLinkedDataToolStripMenuItem");
            this.reloadLinkedDataToolStripMenuItem.Click += new System.EventHandler(this.ReloadLinkedDataToolStripMenuItem_Click);
            // 
            // reloadAllDataToolStripMenuItem
            // 
            this.reloadAllDataToolStripMenuItem.Name = "reloadAllDataToolStripMenuItem";
            resources.ApplyResources(this.reloadAllDataToolStripMenuItem, "reloadAllDataToolStripMenuItem");
            this.reloadAllDataToolStripMenuItem.Click += new System.EventHandler(this.ReloadAllDataToolStripMenuItem_Click);
            // 
            // showColumnMatchPromptCheckBox
            // 
            resources.ApplyResources(this.showColumnMatchPromptCheckBox, "showColumnMatchPromptCheckBox");
            this.showColumnMatchPromptCheckBox.Name = "showColumnMatchPromptCheckBox";
            this.showColumnMatchPromptCheckBox.UseVisualStyleBackColor = true;
            this.showColumnMatchPromptCheckBox.CheckedChanged += new System.EventHandler(this.showColumnMatchPromptCheckBox_CheckedChanged);
            // 
            // DataTablePropertiesDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tablesListBox);
            this.Controls.Add(this.defaultTableButton);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.refreshDataButton);
            this.Controls.Add(this.editNameButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.applyButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.tablesLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataTablePropertiesDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DataTablePropertiesDialog_FormClosing);
            this.Load += new System.EventHandler(this.DataTablePropertiesDialog_Load);
            this.tabControl1.ResumeLayout(false);
            this.generalPage.ResumeLayout(false);
            this.generalPage.PerformLayout();
            this.filterModePanel.ResumeLayout(false);
            this.filterModePanel.PerformLayout();
            this.storeTableLayoutPanel.ResumeLayout(false);
            this.storeTableLayoutPanel.PerformLayout();
            this.sourceInformationTabPage.ResumeLayout(false);
            this.relationsPage.ResumeLayout(false);
            this.relationsPage.PerformLayout();
            this.columnRelationsTabPage.ResumeLayout(false);
            this.columnRelationsTabPage.PerformLayout();
            this.propertiesPage.ResumeLayout(false);
            this.propertiesPage.PerformLayout();
            this.sharingRoutinesTabPage.ResumeLayout(false);
            this.sharingRoutinesTabPage.PerformLayout();
            this.ScheduledUpdatesTabPage.ResumeLayout(false);
            this.ScheduledUpdatesTabPage.PerformLayout();
            this.refreshContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
