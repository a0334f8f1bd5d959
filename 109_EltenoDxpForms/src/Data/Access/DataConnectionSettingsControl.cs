/*
 * Shows and edits the settings of a data connection in a tabbed user control: a general tab with
 * the connection description and its virtual join views, a data source tab, a caching and
 * performance tab, and a streaming tab. Init must run first: it stores the builders and services
 * and removes whichever of the performance or streaming tabs does not apply to the adapter.
 * UpdateControl then fills every control from the DataConnectionSettingsBuilder, and it runs again
 * after each dialog or schema refresh. Event handlers turn user edits into new settings objects
 * and assign them to the builder's DataConnectionLinkBuilder. The shared isUpdating flag stops
 * those handlers from writing back while the code itself is setting control values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;

namespace Elteno.Dxp.Forms.Data.Access
{
    /// <summary>
    /// Has no state of its own beyond UI bookkeeping. Every value it shows is read from, and
    /// written back to, the builders passed to Init.
    /// </summary>
    internal class DataConnectionSettingsControl : UserControl
    {
        /// <summary>
        /// Tab title as set by the designer, kept so UpdateControl can remove the padding it
        /// appends when showing an error icon.
        /// </summary>
        private readonly string dataSourceTabPageText;
        /// <summary>
        /// Error icon as set by the designer, kept so it can be restored after the warning icon has
        /// replaced it.
        /// </summary>
        private readonly Icon errorIcon;

        private DataConnectionSettingsBuilder dataConnectionSettingsBuilder;
        private TransientCredentialsBuilder transientCredentialsBuilder;
        private DataAdapterExecutionContext executionContext;
        /// <summary>
        /// Read on each UpdateControl call to enable or disable editing, so it should be set before
        /// that call.
        /// </summary>
        private bool readOnly;
        private DxpHelpProvider helpProvider;
        /// <summary>
        /// True while the code itself sets control values. The change handlers return early when it
        /// is set, so populating the UI does not create new settings objects or overwrite the
        /// builder.
        /// </summary>
        private bool isUpdating;
        /// <summary>
        /// Picks the data destination passed to the modelling editor and the help keyword set for
        /// each tab.
        /// </summary>
        private bool inLibraryTool;

        private System.ComponentModel.IContainer components;

        public DataConnectionSettingsControl()
        {
            this.InitializeComponent();

            // The list box is OwnerDrawFixed, so item height is not derived from its content; it
            // is set to one line of text in the list's font.
            this.viewsListBox.ItemHeight = TextRenderer.MeasureText(" ", this.viewsListBox.Font).Height;
            this.dataSourceTabPageText = this.dataSourceTabPage.Text;
            this.errorIcon = this.errorProvider.Icon;

            // The combo items are added in the order of each static list. Later code sets
            // SelectedIndex to an entry's Index and maps a SelectedIndex back with FromIndex,
            // which relies on the positions and Index values matching.
            this.regularIntervalComboBox.Items.AddRange(DataConnectionUpdateInterval.AllUpdateIntervals.Select(item => item.Name).ToArray());
            this.daySelectionComboBox.Items.AddRange(DataConnectionUpdateDay.AllDays.Select(item => item.Name).ToArray());
            this.atComboBox.Items.AddRange(DataConnectionUpdateHour.AllHours.Select(item => item.Name).ToArray());
        }

        public bool ReadOnly
        {
            get { return this.readOnly; }
            set { this.readOnly = value; }
        }

        /// <summary>
        /// Converts between the throttle value box and milliseconds using the unit selected in the
        /// unit combo. It needs a selected unit, which InitStreamingSettingsTabPage sets only for
        /// adapters that support continuous queries.
        /// </summary>
        private int UpdateFrequencyMilliseconds
        {
            get
            {
                var unit = (UpdateFrequencyUnit)this.throttlingUnitComboBox.SelectedItem;
                decimal value = this.throttlingValueNumericUpDown.Value;
                return unit.ToMilliseconds(value);
            }
            set
            {
                var unit = (UpdateFrequencyUnit)this.throttlingUnitComboBox.SelectedItem;
                this.throttlingValueNumericUpDown.Value = unit.FromMilliseconds(value);
            }
        }

        private bool ForceManualAddColumns
        {
            // True when the adapter performs implicit aggregation. The manual add columns option
            // is then forced on and cannot be changed.
            get { return this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.DataSource.DataSourceLink.DataAdapter.Capabilities.PerformsImplicitAggregation; }
        }

        public void Init(DataAdapterExecutionContext executionContext, DataConnectionSettingsBuilder dataConnectionSettingsBuilder, TransientCredentialsBuilder transientCredentialsBuilder, DxpHelpProvider helpProvider, bool inLibraryTool)
        {
            // Setting the throttle unit and value below fires StreamingDataSettingsChanged. The
            // flag makes that handler return instead of replacing the builder's streaming settings
            // while the tab is being set up.
            this.isUpdating = true;

            this.dataConnectionSettingsBuilder = dataConnectionSettingsBuilder;
            this.transientCredentialsBuilder = transientCredentialsBuilder;
            this.executionContext = executionContext;
            this.helpProvider = helpProvider;
            this.inLibraryTool = inLibraryTool;

            this.connectionDescriptionTextBox.MaxLength = LibraryEntry.Limitations.MaxDescriptionLength;

            bool isServerless = this.executionContext.GetService<ConnectivityService>().Serverless;
            var dataImportSettings = this.executionContext.GetService<DataImportSettings>();

            // The shared-cache and user-independent options and their warning labels are hidden in
            // serverless mode or when data import settings forbid sharing cached data between
            // users.
            if (isServerless || !dataImportSettings.AllowSharingOfCachedDataBetweenUsers)
            {
                this.concurrentUsersCheckBox.Visible = false;
                this.securityWarningLabel.Visible = false;
                this.shareStreamingDataIndependentOfDataBaseUser.Visible = false;
                this.dataIndependentWarningLabel.Visible = false;
            }

            // Only one of the performance and streaming tabs is kept. Both come after the general
            // and data source tabs, so the data source tab stays at index 1 either way.
            if (dataConnectionSettingsBuilder.DataConnectionLinkBuilder.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsContinuousQueries)
            {
                this.propertiesTabControl.TabPages.Remove(this.performanceSettingsTabPage);
                this.InitStreamingSettingsTabPage(dataConnectionSettingsBuilder.DataConnectionLinkBuilder.StreamingSettings);
            }
            else
            {
                this.propertiesTabControl.TabPages.Remove(this.streamingSettingsTabPage);
            }

            this.isUpdating = false;
        }

        /// <summary>
        /// Fills the unit combo with seconds and minutes and chooses the largest unit that shows
        /// the stored throttle as a whole number of at least 1. For example, 120000 ms gives 2
        /// minutes, so minutes is chosen; 90000 ms gives 1.5 minutes, so seconds is kept and the
        /// box shows 90.
        /// </summary>
        private void InitStreamingSettingsTabPage(StreamingDataSettings streamingSettings)
        {
            var secondsUnit = new UpdateFrequencyUnit(Resources.ThrottlingUnitSeconds, 1000);
            var minutesUnit = new UpdateFrequencyUnit(Resources.ThrottlingUnitMinutes, 60000);

            this.throttlingUnitComboBox.Items.AddRange(new object[] { secondsUnit, minutesUnit });
            var defaultUnit = secondsUnit;

            // Seconds is the fallback, so the loop skips it and checks only the larger units.
            foreach (var unit in this.throttlingUnitComboBox.Items.Cast<UpdateFrequencyUnit>().Skip(1))
            {
                var value = unit.FromMilliseconds(streamingSettings.ThrottleMilliseconds);
                if (value >= 1m && (int)value == value)
                {
                    defaultUnit = unit;
                }
            }

            this.throttlingUnitComboBox.SelectedItem = defaultUnit;
            this.throttlingValueNumericUpDown.Value = defaultUnit.FromMilliseconds(streamingSettings.ThrottleMilliseconds);
        }

        /// <summary>
        /// Re-reads every tab from the builders, in this order: the description, the error or
        /// warning icon on the data source tab header, the data source texts, the views list, the
        /// button states, and then the performance and streaming tabs.
        /// </summary>
        public void UpdateControl()
        {
            this.isUpdating = true;

            DataAccessDataSource dataSource = this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.DataSource;

            this.connectionDescriptionTextBox.ReadOnly = this.ReadOnly;
            // DescriptionTextBoxChanged is not guarded by isUpdating, so this line writes the same
            // text back into the builder.
            this.connectionDescriptionTextBox.Text = this.dataConnectionSettingsBuilder.Description;

            bool warning;
            string dataSourceTabError = this.GetDataSourceTabError(out warning);

            if (dataSourceTabError != null)
            {
                // The appended spaces widen the tab header to leave room for the error icon drawn
                // at its right edge.
                this.dataSourceTabPage.Text = this.dataSourceTabPageText + "    ";

                // Index 1 is the data source tab. The error provider is attached to a
                // hidden-purpose dummy label placed 18 pixels left of that tab's right edge, so
                // the icon and its tooltip appear on the tab header.
                Rectangle tabIconRectangle = this.propertiesTabControl.GetTabRect(1);
                int errorIconPositionX = tabIconRectangle.Right - 18;
                this.errorProviderDummyLabel.Location = new Point(errorIconPositionX, 5);
                this.errorProvider.SetError(this.errorProviderDummyLabel, dataSourceTabError);

                // Warnings use a warning image; errors restore the original icon saved in the
                // constructor.
                this.errorProvider.Icon = warning
                    ? Icon.FromHandle(SharedComponents.Properties.Resources.Warning_16x16.GetHicon())
                    : this.errorIcon;
            }
            else
            {
                this.dataSourceTabPage.Text = this.dataSourceTabPageText;
                this.errorProvider.Clear();
            }

            this.dataSourceDescriptionTextBox.Text = dataSource.Description;
            GlobalDataAdapterRegistry adapterRegistry = this.executionContext.GetService<GlobalDataAdapterRegistry>();
            this.dataSourceDetailsTextBox.Text = dataSource.GetDisplayInfo(adapterRegistry);

            // The list is rebuilt in full. The horizontal extent is set to the widest measured
            // view name so long names can be scrolled sideways.
            this.viewsListBox.BeginUpdate();
            this.viewsListBox.Items.Clear();
            int maxWidth = 0;
            foreach (var virtualJoinView in this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.Modelling.VirtualJoinViews)
            {
                this.viewsListBox.Items.Add(virtualJoinView);
                maxWidth = Math.Max(maxWidth, TextRenderer.MeasureText(virtualJoinView.Name, this.viewsListBox.Font).Width);
            }
            this.viewsListBox.HorizontalExtent = maxWidth;
            this.viewsListBox.EndUpdate();

            DataAccessDataSourceLink dataSourceLink = dataSource.DataSourceLink;
            bool isDataModelingEnabled = dataSourceLink.DataAdapter.Capabilities.SupportsModeling;
            bool isConnectionAvailable = dataSourceLink.IsAvailable;

            // Editing views needs write access, an available connection and an adapter that
            // supports modeling.
            this.editDataTablesButton.Enabled = !this.ReadOnly && isConnectionAvailable && isDataModelingEnabled;
            NeedsToPromptResult canPrompt = dataSourceLink.NeedsToPromptForCredentials(this.executionContext, this.transientCredentialsBuilder.Credentials);
            // Refreshing the schema is disabled while credentials would still have to be prompted
            // for.
            this.refreshSchemaButton.Enabled = !this.ReadOnly && isConnectionAvailable && !canPrompt.NeedsToPrompt;

            this.UpdatePerformanceSettingsTab();
            this.UpdateStreamingSettingsTab();

            this.isUpdating = false;
        }

        /// <summary>
        /// Returns the first message that applies, or null: a synchronization error while online,
        /// then a missing login, then an out-of-date warning while offline. Only the offline case
        /// sets warning to true. A missing ConnectivityService counts as offline.
        /// </summary>
        private string GetDataSourceTabError(out bool warning)
        {
            warning = false;

            DataAccessDataSource dataSource = this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.DataSource;
            DataAccessLibraryItem libraryItem = dataSource.LibraryItem;
            bool isOnline = this.executionContext.GetService<ConnectivityService>() is ConnectivityService connectivityService && connectivityService.IsOnline;

            // Sync status is checked only for items from the library, because libraryItem is null
            // otherwise.
            if (isOnline && libraryItem is { SynchronizationStatus: not SynchronizationStatus.Ok })
            {
                return DataAdapterUtilities.GetDataSourceSynchronizationErrorMessage(libraryItem.SynchronizationStatus);
            }

            if (dataSource.DataSourceLink.NeedsToPromptForCredentials(this.executionContext, this.transientCredentialsBuilder.Credentials).NeedsToPrompt)
            {
                return Resources.NotLoggedInDataSourceTabError;
            }

            // Offline, a library item's status cannot be checked, so the tab shows a warning
            // rather than an error.
            if (!isOnline && libraryItem != null)
            {
                warning = true;
                return Resources.DataSourceOfflineOutOfDate;
            }

            return null;
        }

        private void DescriptionTextBoxChanged(object sender, EventArgs e)
        {
            this.dataConnectionSettingsBuilder.Description = this.connectionDescriptionTextBox.Text;
        }

        private void EditTablesButtonClick(object sender, EventArgs e)
        {
            // UpdateControl afterwards reloads the views list and button states from whatever the
            // editor committed.
            this.LaunchVirtualJoinViewEditor();

            this.UpdateControl();
        }

        /// <summary>
        /// Opens the modelling dialog on a copy of the current modelling. The copy is committed to
        /// the link builder only when the dialog returns OK.
        /// </summary>
        private void LaunchVirtualJoinViewEditor()
        {
            DataConnectionLinkBuilder linkBuilder = this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder;

            // Since invalid VJVs should not survive schema refresh, we should be fine with using the
            // VirtualJoinViews and PerformanceSettings that are currently stored in the linkBuilder without invalidating first.
            var modellingBuilder = new DataConnectionModellingBuilder(linkBuilder.Modelling);

            VirtualJoinViewsModel model = VirtualJoinViewsModel.Create(
                this.executionContext,
                linkBuilder.DataSource,
                modellingBuilder,
                this.transientCredentialsBuilder.Credentials,
                null,
                null,
                this.inLibraryTool ? DataDestination.Unspecified : DataDestination.TextArea);

            // Returns without opening the editor when credential prompting does not succeed.
            if (!DataAdapterUtilities.PromptForCredentialsIfNeeded(model))
            {
                return;
            }

            // Credentials entered at the prompt are stored right away, and the control is
            // refreshed so the login error and button states reflect them even if the editor is
            // later cancelled.
            if (model.TransientCredentials != null && !model.TransientCredentials.Equals(this.transientCredentialsBuilder.Credentials))
            {
                this.transientCredentialsBuilder.Credentials = model.TransientCredentials;
                this.UpdateControl();
            }

            using (Form editor = DataAdapterUtilities.GetModellingDialog(model))
            {
                if (editor.ShowDialog(this) == DialogResult.OK)
                {
                    this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.Modelling = modellingBuilder.Build();

                    // The editor's model may end up with a different data source. When it does,
                    // that source and the model's credentials replace the current ones.
                    if (!model.DataSource.Equals(this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.DataSource))
                    {
                        this.transientCredentialsBuilder.Credentials = model.TransientCredentials;
                        this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.DataSource = model.DataSource;
                        this.UpdateControl();
                    }
                }
            }
        }

        private void RefreshSchemaButtonClick(object sender, EventArgs e)
        {
            this.RefreshSchemaAndUpdateModel();

            this.UpdateControl();
        }

        /// <summary>
        /// Sets the help keyword on the parent form for the selected tab, with a different keyword
        /// when inside the library tool. Any other tab falls back to the general tab's keyword.
        /// Nothing happens before the control is placed on a form.
        /// </summary>
        private void PropertiesTabControlSelectedIndexChanged(object sender, EventArgs e)
        {
            Form parentForm = this.ParentForm;
            if (parentForm == null)
            {
                return;
            }

            if (this.propertiesTabControl.SelectedTab == this.generalTabPage)
            {
                this.helpProvider.SetHelpKeyword(parentForm, this.inLibraryTool ? "209110" : "209107");
            }
            else if (this.propertiesTabControl.SelectedTab == this.dataSourceTabPage)
            {
                this.helpProvider.SetHelpKeyword(parentForm, this.inLibraryTool ? "209111" : "209106");
            }
            else if (this.propertiesTabControl.SelectedTab == this.performanceSettingsTabPage)
            {
                this.helpProvider.SetHelpKeyword(parentForm, this.inLibraryTool ? "209112" : "209102");
            }
            else if (this.propertiesTabControl.SelectedTab == this.streamingSettingsTabPage)
            {
                this.helpProvider.SetHelpKeyword(parentForm, this.inLibraryTool ? "209117" : "209116");
            }
            else
            {
                this.helpProvider.SetHelpKeyword(parentForm, this.inLibraryTool ? "209110" : "209107");
            }
        }

        /// <summary>
        /// Opens the data source properties dialog on copies of the data source and credentials, so
        /// Cancel leaves the builders unchanged. The adapter hash is taken before the dialog so a
        /// change of adapter settings can be detected afterwards.
        /// </summary>
        private void DataSourceSettingsButtonClick(object sender, EventArgs e)
        {
            var dialogCredentialsBuilder = new TransientCredentialsBuilder(this.transientCredentialsBuilder.Credentials);
            var dialogSourceBuilder = new DataAccessDataSourceBuilder(this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.DataSource);
            byte[] adapterSignatureSnapshot = this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.DataSource.DataSourceLink.DataAdapter.GetHashBytes();
            using (var dialog = new DataSourcePropertiesDialog(this.executionContext, dialogSourceBuilder, dialogCredentialsBuilder, this.ReadOnly))
            {
                dialog.StartPosition = FormStartPosition.Manual;
                dialog.Location = DataAdapterUtilities.GetLocationForNewDialog(this.ParentForm, dialog.Size);
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
            }

            // In read-only mode the edited data source is discarded, but credentials entered in
            // the dialog are still kept.
            if (!this.ReadOnly)
            {
                this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.DataSource = dialogSourceBuilder.Build();
            }

            this.transientCredentialsBuilder.Credentials = dialogCredentialsBuilder.Credentials;

            byte[] updatedAdapterSignature =
                this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.DataSource.DataSourceLink.DataAdapter
                    .GetHashBytes();
            // Offers a schema refresh only if the adapter's hash bytes differ. In read-only mode
            // the source is not replaced, so the hashes match and no prompt appears.
            if (!adapterSignatureSnapshot.SequenceEqual(updatedAdapterSignature) &&
                MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Resources.DataConnectionSettingsPromptRefreshSchema) == DialogResult.Yes)
            {
                this.RefreshSchemaAndUpdateModel();
            }

            this.UpdateControl();
        }

        /// <summary>
        /// Draws each view name in the window text color if the view is valid against the current
        /// extended schema, or in red if not. e.Index is negative when there is no item to draw.
        /// </summary>
        private void ViewsListBoxDrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                return;
            }

            var virtualJoinView = (VirtualJoinView)this.viewsListBox.Items[e.Index];

            DataConnectionModelling modelling = this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.Modelling;
            // The extended schema is rebuilt on every item draw from the adapter schema, the
            // user-defined relations and the custom queries.
            DataSchema extendedSchema = ManagedDataConnectionLink.BuildExtendedDataSchema(
                modelling.AdapterDataSchema.DataSchema,
                modelling.UserDefinedRelations,
                modelling.CustomQueries);
            Color color = virtualJoinView.GetStatus(extendedSchema) == VirtualJoinViewStatus.Valid ? SystemColors.WindowText : Color.Red;

            e.Graphics.FillRectangle(SystemBrushes.Window, e.Bounds);
            TextRenderer.DrawText(e.Graphics, virtualJoinView.Name, this.viewsListBox.Font, e.Bounds, color, TextFormatFlags.Default);
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Fetches a fresh adapter schema with progress UI and stores it in the link builder's
        /// modelling while keeping the views, relations and custom queries. A null schema means
        /// nothing was fetched, so the modelling is left unchanged.
        /// </summary>
        private void RefreshSchemaAndUpdateModel()
        {
            DataConnectionLinkBuilder linkBuilder = this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder;

            AdapterDataSchema newSchema = DataAdapterUtilities.GetSchemaWithProgress(
                this.ParentForm,
                this.executionContext,
                linkBuilder,
                this.transientCredentialsBuilder.Credentials);
            if (newSchema == null)
            {
                return;
            }

            var modellingBuilder = new DataConnectionModellingBuilder(linkBuilder.Modelling);
            modellingBuilder.AdapterDataSchema = newSchema.AsMutable();
            linkBuilder.Modelling = modellingBuilder.Build();

            // If any view no longer validates against the new schema, the general tab (index 0),
            // which lists the views, is brought to front before asking whether to open the editor.
            if (!AreVirtualJoinViewsValid(linkBuilder.Modelling, newSchema))
            {
                this.propertiesTabControl.SelectedIndex = 0;
                if (MessageBoxUtilities.ShowLocalizedWarning(this, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1, Resources.SchemaRefreshBrokeVjvPrompt) == DialogResult.Yes)
                {
                    this.LaunchVirtualJoinViewEditor();
                }
            }
        }

        /// <summary>
        /// Loads the filtering, manual columns and caching controls from the builder. It runs
        /// inside UpdateControl, so isUpdating keeps the CheckedChanged and SelectedIndexChanged
        /// events raised here from reaching the handlers.
        /// </summary>
        private void UpdatePerformanceSettingsTab()
        {
            DataConnectionLinkBuilder dataConnectionLinkBuilder = this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder;

            PerformanceSettings performanceSettings = dataConnectionLinkBuilder.PerformanceSettings;
            this.filteredByOthersCheckBox.Checked = performanceSettings.IsFilteredByOthersEnabled;
            this.filteredByOthersCheckBox.Enabled = !this.ReadOnly && dataConnectionLinkBuilder.DataSource.DataSourceLink.DataAdapter.Capabilities.FilteredByOthersEnabled;

            bool forceManualAddColumns = this.ForceManualAddColumns;
            // Shown checked when the stored setting is on or the adapter forces it.
            this.manualAddColumnsCheckBox.Checked = performanceSettings.ManuallyAddTablePlotColumns | forceManualAddColumns;
            this.manualAddColumnsCheckBox.Enabled = !this.ReadOnly && !forceManualAddColumns;

            CacheSettingsForDataAccessSource cacheSettings = dataConnectionLinkBuilder.CacheSettings;
            UpdateScheduleForDataAccessSource updateSchedule = cacheSettings.UpdateSchedule;

            // Default positions for the combos that the current schedule does not use: 30 seconds,
            // every day, and the hour 4. These defaults give a starting value when the user
            // switches schedule type.
            int regularIndex = DataConnectionUpdateInterval.ThirtySeconds.Index;
            int everydayIndex = DataConnectionUpdateDay.Everyday.Index;
            int updateAtIndex = DataConnectionUpdateHour.FromHourOfDay(4).Index;

            this.concurrentUsersCheckBox.Enabled = !this.ReadOnly;
            // The checkbox shows the inverse of IsDataUserDependent. CachingScheduleChanged reads
            // it back negated to match.
            this.concurrentUsersCheckBox.Checked = !cacheSettings.IsDataUserDependent;

            this.disableCachingRadioButton.Enabled = !this.ReadOnly;
            this.regularIntervalRadioButton.Enabled = !this.ReadOnly;
            this.regularIntervalComboBox.Enabled = !this.ReadOnly;
            this.dailyUpdatesRadioButton.Enabled = !this.ReadOnly;
            this.daySelectionComboBox.Enabled = !this.ReadOnly;
            this.atComboBox.Enabled = !this.ReadOnly;
            this.concurrentUsersCheckBox.Enabled = !this.ReadOnly;

            if (!cacheSettings.IsCachingEnabled)
            {
                this.disableCachingRadioButton.Checked = true;
                this.regularIntervalComboBox.SelectedIndex = regularIndex;
                this.daySelectionComboBox.SelectedIndex = everydayIndex;
                this.atComboBox.SelectedIndex = updateAtIndex;
            }
            else if (updateSchedule.HasDailyUpdates)
            {
                this.dailyUpdatesRadioButton.Checked = true;
                // Daily and weekly schedules share the daily radio button. Daily is shown as the
                // Everyday entry; weekly shows its specific day.
                this.daySelectionComboBox.SelectedIndex = DataConnectionUpdateDay.Everyday.Index;
                this.atComboBox.SelectedIndex = DataConnectionUpdateHour.FromIndex(updateSchedule.UpdateHour).Index;
                this.regularIntervalComboBox.SelectedIndex = regularIndex;
            }
            else if (updateSchedule.HasWeeklyUpdates)
            {
                this.dailyUpdatesRadioButton.Checked = true;
                this.daySelectionComboBox.SelectedIndex = DataConnectionUpdateDay.FromDayOfWeek(updateSchedule.DayOfWeek).Index;
                this.atComboBox.SelectedIndex = DataConnectionUpdateHour.FromIndex(updateSchedule.UpdateHour).Index;
                this.regularIntervalComboBox.SelectedIndex = regularIndex;
            }
            else
            {
                this.regularIntervalRadioButton.Checked = true;
                var updateInterval = DataConnectionUpdateInterval.FromTimeSpan(updateSchedule.UpdateInterval);
                // An interval that FromTimeSpan does not recognise returns null and leaves the
                // combo with no selection (-1).
                this.regularIntervalComboBox.SelectedIndex = updateInterval != null ? updateInterval.Index : -1;
                this.daySelectionComboBox.SelectedIndex = everydayIndex;
                this.atComboBox.SelectedIndex = updateAtIndex;
            }
        }

        /// <summary>
        /// Loads the streaming tab and sets its enabled states: the user-independent option is
        /// enabled only while sharing is enabled and checked, and the throttle unit, value and
        /// jitter controls only while throttling is checked. It returns at once for adapters
        /// without continuous queries, whose streaming controls were never initialised.
        /// </summary>
        private void UpdateStreamingSettingsTab()
        {
            DataConnectionLinkBuilder dataConnectionLinkBuilder = this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder;
            if (!dataConnectionLinkBuilder.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsContinuousQueries)
            {
                return;
            }

            // Called both from UpdateControl, with the flag already set, and from
            // StreamingSettingsChanged, with it clear. Restoring the previous value keeps an outer
            // update suppressed until that update ends.
            bool previousIsUpdating = this.isUpdating;
            this.isUpdating = true;

            StreamingDataSettings streamingSettings = dataConnectionLinkBuilder.StreamingSettings;

            bool sharingSupported = dataConnectionLinkBuilder.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsContinuousQuerySharing;
            // Sharing is shown checked only if it is stored as enabled and the adapter supports
            // it.
            this.enableStreamingSharingCheckBox.Checked = streamingSettings.IsSharingEnabled & sharingSupported;
            this.shareStreamingDataIndependentOfDataBaseUser.Checked = !streamingSettings.IsDataUserDependent && streamingSettings.IsSharingEnabled;

            this.streamingThrottlingCheckBox.Checked = streamingSettings.IsThrottlingEnabled;
            this.UpdateFrequencyMilliseconds = streamingSettings.ThrottleMilliseconds;
            this.jitterUpdatesCheckBox.Checked = streamingSettings.JitterUpdates;

            this.enableStreamingSharingCheckBox.Enabled = !this.ReadOnly & sharingSupported;
            this.shareStreamingDataIndependentOfDataBaseUser.Enabled = this.enableStreamingSharingCheckBox.Enabled && this.enableStreamingSharingCheckBox.Checked;
            this.dataIndependentWarningLabel.Enabled = this.shareStreamingDataIndependentOfDataBaseUser.Enabled;
            this.streamingThrottlingCheckBox.Enabled = !this.ReadOnly;
            this.throttlingUnitComboBox.Enabled = this.throttlingValueNumericUpDown.Enabled = !this.ReadOnly && this.streamingThrottlingCheckBox.Checked;
            this.jitterUpdatesCheckBox.Enabled = !this.ReadOnly && this.streamingThrottlingCheckBox.Checked;

            this.isUpdating = previousIsUpdating;
        }

        /// <summary>
        /// Rebuilds the cache settings from the radio buttons, combos and checkbox, and replaces
        /// them in the link builder. Math.Max maps an unselected combo (-1) to its first entry. The
        /// schedule stays null if no radio button is checked.
        /// </summary>
        private void CachingScheduleChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
            {
                return;
            }

            bool disableCaching = this.disableCachingRadioButton.Checked;
            bool userDependent = this.concurrentUsersCheckBox.Checked;

            UpdateScheduleForDataAccessSource updateSchedule = null;
            if (disableCaching)
            {
                updateSchedule = new UpdateScheduleForDataAccessSource();
            }
            else if (this.regularIntervalRadioButton.Checked)
            {
                updateSchedule = UpdateScheduleForDataAccessSource.CreateUpdateSchedule(DataConnectionUpdateInterval.FromIndex(Math.Max(0, this.regularIntervalComboBox.SelectedIndex)).TimeSpan);
            }
            else if (this.dailyUpdatesRadioButton.Checked)
            {
                var updateAt = DataConnectionUpdateHour.FromIndex(Math.Max(0, this.atComboBox.SelectedIndex));
                var days = DataConnectionUpdateDay.FromIndex(Math.Max(0, this.daySelectionComboBox.SelectedIndex));

                // Everyday gives a daily schedule; any other day gives a weekly schedule on that
                // day, both at the selected hour.
                if (days == DataConnectionUpdateDay.Everyday)
                {
                    updateSchedule = UpdateScheduleForDataAccessSource.CreateUpdateScheduleForDailyUpdates(updateAt.HourOfDay);
                }
                else
                {
                    updateSchedule = UpdateScheduleForDataAccessSource.CreateUpdateScheduleForWeeklyUpdates(days.DayOfWeek, updateAt.HourOfDay);
                }
            }

            var updatedCacheSettings = new CacheSettingsForDataAccessSource(!disableCaching, !userDependent, updateSchedule);

            this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.CacheSettings = updatedCacheSettings;
        }

        private void PerformanceSettingChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
            {
                return;
            }

            // Both checkbox values are read on every change, so toggling either one writes both.
            this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.PerformanceSettings = new PerformanceSettings(this.filteredByOthersCheckBox.Checked, this.manualAddColumnsCheckBox.Checked);
        }

        /// <summary>
        /// True only if every view validates against the new adapter schema extended with the
        /// existing relations and custom queries. A modelling with no views returns true.
        /// </summary>
        private static bool AreVirtualJoinViewsValid(DataConnectionModelling modelling, AdapterDataSchema newAdapterDataSchema)
        {
            DataSchema extendedSchema = ManagedDataConnectionLink.BuildExtendedDataSchema(
                newAdapterDataSchema.DataSchema,
                modelling.UserDefinedRelations,
                modelling.CustomQueries);

            return modelling.VirtualJoinViews.All(vjv => vjv.GetStatus(extendedSchema) == VirtualJoinViewStatus.Valid);
        }

        private void StreamingDataSettingsChanged(object sender, EventArgs e)
        {
            this.StreamingSettingsChanged();
        }

        /// <summary>
        /// Pressing Return while the throttle value box has focus commits the value if it differs
        /// from the stored throttle. The key then goes on to the base processing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return && this.throttlingValueNumericUpDown.Focused && this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.StreamingSettings.ThrottleMilliseconds != this.UpdateFrequencyMilliseconds)
            {
                this.StreamingSettingsChanged();
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Builds new streaming settings from the current controls and stores them, then reloads
        /// the tab so that enabled states follow. For example, unchecking throttling disables the
        /// unit, value and jitter controls.
        /// </summary>
        private void StreamingSettingsChanged()
        {
            if (this.isUpdating)
            {
                return;
            }

            var updatedStreamingSettings = new StreamingDataSettings(
                this.enableStreamingSharingCheckBox.Checked,
                this.streamingThrottlingCheckBox.Checked,
                !this.shareStreamingDataIndependentOfDataBaseUser.Checked,
                this.UpdateFrequencyMilliseconds,
                this.jitterUpdatesCheckBox.Checked);

            this.dataConnectionSettingsBuilder.DataConnectionLinkBuilder.StreamingSettings = updatedStreamingSettings;
            this.UpdateStreamingSettingsTab();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the four tabs and their controls and wires their events: schedule controls to
        /// CachingScheduleChanged, the two performance checkboxes to PerformanceSettingChanged, and
        /// all streaming controls to StreamingDataSettingsChanged. It also limits the throttle
        /// value to 1–720 in the selected unit.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(DataConnectionSettingsControl));
            this.propertiesTabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.refreshSchemaButton = new System.Windows.Forms.Button();
            this.viewsLabel = new System.Windows.Forms.Label();
            this.editDataTablesButton = new System.Windows.Forms.Button();
            this.viewsListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
            this.connectionDescriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.connectionDescriptionLabel = new System.Windows.Forms.Label();
            this.dataSourceTabPage = new System.Windows.Forms.TabPage();
            this.dataSourceSettingsButton = new System.Windows.Forms.Button();
            this.dataSourceDetailsTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.dataSourceDetailsLabel = new System.Windows.Forms.Label();
            this.dataSourceDescriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.dataSourceDescriptionLabel = new System.Windows.Forms.Label();
            this.performanceSettingsTabPage = new System.Windows.Forms.TabPage();
            this.manualAddColumnsCheckBox = new System.Windows.Forms.CheckBox();
            this.filteredByOthersCheckBox = new System.Windows.Forms.CheckBox();
            this.securityWarningLabel = new System.Windows.Forms.Label();
            this.concurrentUsersCheckBox = new System.Windows.Forms.CheckBox();
            this.atComboBox = new System.Windows.Forms.ComboBox();
            this.atLabel = new System.Windows.Forms.Label();
            this.daySelectionComboBox = new System.Windows.Forms.ComboBox();
            this.dailyUpdatesRadioButton = new System.Windows.Forms.RadioButton();
            this.regularIntervalComboBox = new System.Windows.Forms.ComboBox();
            this.regularIntervalRadioButton = new System.Windows.Forms.RadioButton();
            this.disableCachingRadioButton = new System.Windows.Forms.RadioButton();
            this.cacheSettingsHeaderLabel = new System.Windows.Forms.Label();
            this.streamingSettingsTabPage = new System.Windows.Forms.TabPage();
            this.throttlingUnitComboBox = new System.Windows.Forms.ComboBox();
            this.throttlingValueNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.jitterUpdatesCheckBox = new System.Windows.Forms.CheckBox();
            this.dataIndependentWarningLabel = new System.Windows.Forms.Label();
            this.shareStreamingDataIndependentOfDataBaseUser = new System.Windows.Forms.CheckBox();
            this.streamingThrottlingCheckBox = new System.Windows.Forms.CheckBox();
            this.enableStreamingSharingCheckBox = new System.Windows.Forms.CheckBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderDummyLabel = new System.Windows.Forms.Label();
            this.propertiesTabControl.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            this.dataSourceTabPage.SuspendLayout();
            this.performanceSettingsTabPage.SuspendLayout();
            this.streamingSettingsTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.throttlingValueNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // propertiesTabControl
            // 
            this.propertiesTabControl.Controls.Add(this.generalTabPage);
            this.propertiesTabControl.Controls.Add(this.dataSourceTabPage);
            this.propertiesTabControl.Controls.Add(this.performanceSettingsTabPage);
            this.propertiesTabControl.Controls.Add(this.streamingSettingsTabPage);
            componentResourceManager.ApplyResources(this.propertiesTabControl, "propertiesTabControl");
            this.propertiesTabControl.Name = "propertiesTabControl";
            this.propertiesTabControl.SelectedIndex = 0;
            this.propertiesTabControl.SelectedIndexChanged += new System.EventHandler(this.PropertiesTabControlSelectedIndexChanged);
            // 
            // generalTabPage
            // 
            this.generalTabPage.Controls.Add(this.refreshSchemaButton);
            this.generalTabPage.Controls.Add(this.viewsLabel);
            this.generalTabPage.Controls.Add(this.editDataTablesButton);
            this.generalTabPage.Controls.Add(this.viewsListBox);
            this.generalTabPage.Controls.Add(this.connectionDescriptionTextBox);
            this.generalTabPage.Controls.Add(this.connectionDescriptionLabel);
            componentResourceManager.ApplyResources(this.generalTabPage, "generalTabPage");
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.UseVisualStyleBackColor = true;
            // 
            // refreshSchemaButton
            // 
            componentResourceManager.ApplyResources(this.refreshSchemaButton, "refreshSchemaButton");
            this.refreshSchemaButton.Name = "refreshSchemaButton";
            this.refreshSchemaButton.UseVisualStyleBackColor = true;
            this.refreshSchemaButton.Click += new System.EventHandler(this.RefreshSchemaButtonClick);
            // 
            // viewsLabel
            // 
            componentResourceManager.ApplyResources(this.viewsLabel, "viewsLabel");
            this.viewsLabel.Name = "viewsLabel";
            // 
            // editDataTablesButton
            // 
            componentResourceManager.ApplyResources(this.editDataTablesButton, "editDataTablesButton");
            this.editDataTablesButton.Name = "editDataTablesButton";
            this.editDataTablesButton.UseVisualStyleBackColor = true;
            this.editDataTablesButton.Click += new System.EventHandler(this.EditTablesButtonClick);
            // 
            // viewsListBox
            // 
            componentResourceManager.ApplyResources(this.viewsListBox, "viewsListBox");
            this.viewsListBox.DisplayMember = "Name";
            this.viewsListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.viewsListBox.Name = "viewsListBox";
            this.viewsListBox.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.viewsListBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.ViewsListBoxDrawItem);
            // 
            // connectionDescriptionTextBox
            // 
            this.connectionDescriptionTextBox.AcceptsReturn = true;
            componentResourceManager.ApplyResources(this.connectionDescriptionTextBox, "connectionDescriptionTextBox");
            this.connectionDescriptionTextBox.Name = "connectionDescriptionTextBox";
            this.connectionDescriptionTextBox.TextChanged += new System.EventHandler(this.DescriptionTextBoxChanged);
            // 
            // connectionDescriptionLabel
            // 
            componentResourceManager.ApplyResources(this.connectionDescriptionLabel, "connectionDescriptionLabel");
            this.connectionDescriptionLabel.Name = "connectionDescriptionLabel";
            // 
            // dataSourceTabPage
            // 
            this.dataSourceTabPage.Controls.Add(this.dataSourceSettingsButton);
            this.dataSourceTabPage.Controls.Add(this.dataSourceDetailsTextBox);
            this.dataSourceTabPage.Controls.Add(this.dataSourceDetailsLabel);
            this.dataSourceTabPage.Controls.Add(this.dataSourceDescriptionTextBox);
            this.dataSourceTabPage.Controls.Add(this.dataSourceDescriptionLabel);
            componentResourceManager.ApplyResources(this.dataSourceTabPage, "dataSourceTabPage");
            this.dataSourceTabPage.Name = "dataSourceTabPage";
            this.dataSourceTabPage.UseVisualStyleBackColor = true;
            // 
            // dataSourceSettingsButton
            // 
            componentResourceManager.ApplyResources(this.dataSourceSettingsButton, "dataSourceSettingsButton");
            this.dataSourceSettingsButton.Name = "dataSourceSettingsButton";
            this.dataSourceSettingsButton.UseVisualStyleBackColor = true;
            this.dataSourceSettingsButton.Click += new System.EventHandler(this.DataSourceSettingsButtonClick);
            // 
            // dataSourceDetailsTextBox
            // 
            this.dataSourceDetailsTextBox.AcceptsReturn = true;
            componentResourceManager.ApplyResources(this.dataSourceDetailsTextBox, "dataSourceDetailsTextBox");
            this.dataSourceDetailsTextBox.Name = "dataSourceDetailsTextBox";
            this.dataSourceDetailsTextBox.ReadOnly = true;
            // 
            // dataSourceDetailsLabel
            // 
            componentResourceManager.ApplyResources(this.dataSourceDetailsLabel, "dataSourceDetailsLabel");
            this.dataSourceDetailsLabel.Name = "dataSourceDetailsLabel";
            // 
            // dataSourceDescriptionTextBox
            // 
            this.dataSourceDescriptionTextBox.AcceptsReturn = true;
            componentResourceManager.ApplyResources(this.dataSourceDescriptionTextBox, "dataSourceDescriptionTextBox");
            this.dataSourceDescriptionTextBox.Name = "dataSourceDescriptionTextBox";
            this.dataSourceDescriptionTextBox.ReadOnly = true;
            // 
            // dataSourceDescriptionLabel
            // 
            componentResourceManager.ApplyResources(this.dataSourceDescriptionLabel, "dataSourceDescriptionLabel");
            this.dataSourceDescriptionLabel.Name = "dataSourceDescriptionLabel";
            // 
            // performanceSettingsTabPage
            // 
            this.performanceSettingsTabPage.Controls.Add(this.manualAddColumnsCheckBox);
            this.performanceSettingsTabPage.Controls.Add(this.filteredByOthersCheckBox);
            this.performanceSettingsTabPage.Controls.Add(this.securityWarningLabel);
            this.performanceSettingsTabPage.Controls.Add(this.concurrentUsersCheckBox);
            this.performanceSettingsTabPage.Controls.Add(this.atComboBox);
            this.performanceSettingsTabPage.Controls.Add(this.atLabel);
            this.performanceSettingsTabPage.Controls.Add(this.daySelectionComboBox);
            this.performanceSettingsTabPage.Controls.Add(this.dailyUpdatesRadioButton);
            this.performanceSettingsTabPage.Controls.Add(this.regularIntervalComboBox);
            this.performanceSettingsTabPage.Controls.Add(this.regularIntervalRadioButton);
            this.performanceSettingsTabPage.Controls.Add(this.disableCachingRadioButton);
            this.performanceSettingsTabPage.Controls.Add(this.cacheSettingsHeaderLabel);
            componentResourceManager.ApplyResources(this.performanceSettingsTabPage, "performanceSettingsTabPage");
            this.performanceSettingsTabPage.Name = "performanceSettingsTabPage";
            this.performanceSettingsTabPage.UseVisualStyleBackColor = true;
            // 
            // manualAddColumnsCheckBox
            // 
            componentResourceManager.ApplyResources(this.manualAddColumnsCheckBox, "manualAddColumnsCheckBox");
            this.manualAddColumnsCheckBox.Name = "manualAddColumnsCheckBox";
            this.manualAddColumnsCheckBox.UseVisualStyleBackColor = true;
            this.manualAddColumnsCheckBox.CheckedChanged += new System.EventHandler(this.PerformanceSettingChanged);
            // 
            // filteredByOthersCheckBox
            // 
            componentResourceManager.ApplyResources(this.filteredByOthersCheckBox, "filteredByOthersCheckBox");
            this.filteredByOthersCheckBox.Name = "filteredByOthersCheckBox";
            this.filteredByOthersCheckBox.UseVisualStyleBackColor = true;
            this.filteredByOthersCheckBox.CheckedChanged += new System.EventHandler(this.PerformanceSettingChanged);
            // 
            // securityWarningLabel
            // 
            componentResourceManager.ApplyResources(this.securityWarningLabel, "securityWarningLabel");
            this.securityWarningLabel.Name = "securityWarningLabel";
            // 
            // concurrentUsersCheckBox
            // 
            componentResourceManager.ApplyResources(this.concurrentUsersCheckBox, "concurrentUsersCheckBox");
            this.concurrentUsersCheckBox.Name = "concurrentUsersCheckBox";
            this.concurrentUsersCheckBox.UseVisualStyleBackColor = true;
            this.concurrentUsersCheckBox.CheckedChanged += new System.EventHandler(this.CachingScheduleChanged);
            // 
            // atComboBox
            // 
            this.atComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.atComboBox.FormattingEnabled = true;
            componentResourceManager.ApplyResources(this.atComboBox, "atComboBox");
            this.atComboBox.Name = "atComboBox";
            this.atComboBox.SelectedIndexChanged += new System.EventHandler(this.CachingScheduleChanged);
            // 
            // atLabel
            // 
            componentResourceManager.ApplyResources(this.atLabel, "atLabel");
            this.atLabel.Name = "atLabel";
            // 
            // daySelectionComboBox
            // 
            this.daySelectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.daySelectionComboBox.FormattingEnabled = true;
            componentResourceManager.ApplyResources(this.daySelectionComboBox, "daySelectionComboBox");
            this.daySelectionComboBox.Name = "daySelectionComboBox";
            this.daySelectionComboBox.SelectedIndexChanged += new System.EventHandler(this.CachingScheduleChanged);
            // 
            // dailyUpdatesRadioButton
            // 
            componentResourceManager.ApplyResources(this.dailyUpdatesRadioButton, "dailyUpdatesRadioButton");
            this.dailyUpdatesRadioButton.Name = "dailyUpdatesRadioButton";
            this.dailyUpdatesRadioButton.UseVisualStyleBackColor = true;
            this.dailyUpdatesRadioButton.CheckedChanged += new System.EventHandler(this.CachingScheduleChanged);
            // 
            // regularIntervalComboBox
            // 
            this.regularIntervalComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.regularIntervalComboBox.FormattingEnabled = true;
            componentResourceManager.ApplyResources(this.regularIntervalComboBox, "regularIntervalComboBox");
            this.regularIntervalComboBox.Name = "regularIntervalComboBox";
            this.regularIntervalComboBox.SelectedIndexChanged += new System.EventHandler(this.CachingScheduleChanged);
            // 
            // regularIntervalRadioButton
            // 
            componentResourceManager.ApplyResources(this.regularIntervalRadioButton, "regularIntervalRadioButton");
            this.regularIntervalRadioButton.Checked = true;
            this.regularIntervalRadioButton.Name = "regularIntervalRadioButton";
            this.regularIntervalRadioButton.TabStop = true;
            this.regularIntervalRadioButton.Text = global::Elteno.Dxp.Forms.Properties.Resources.DataAdapterPropertiesDialog_CacheSettings_RegularUpdates;
            this.regularIntervalRadioButton.UseVisualStyleBackColor = true;
            this.regularIntervalRadioButton.CheckedChanged += new System.EventHandler(this.CachingScheduleChanged);
            // 
            // disableCachingRadioButton
            // 
            componentResourceManager.ApplyResources(this.disableCachingRadioButton, "disableCachingRadioButton");
            this.disableCachingRadioButton.Name = "disableCachingRadioButton";
            this.disableCachingRadioButton.Text = global::Elteno.Dxp.Forms.Properties.Resources.DataAdapterPropertiesDialog_CacheSettings_DisableCaching;
            this.disableCachingRadioButton.UseVisualStyleBackColor = true;
            this.disableCachingRadioButton.CheckedChanged += new System.EventHandler(this.CachingScheduleChanged);
            // 
            // cacheSettingsHeaderLabel
            // 
            componentResourceManager.ApplyResources(this.cacheSettingsHeaderLabel, "cacheSettingsHeaderLabel");
            this.cacheSettingsHeaderLabel.Name = "cacheSettingsHeaderLabel";
            // 
            // streamingSettingsTabPage
            // 
            this.streamingSettingsTabPage.Controls.Add(this.throttlingUnitComboBox);
            this.streamingSettingsTabPage.Controls.Add(this.throttlingValueNumericUpDown);
            this.streamingSettingsTabPage.Controls.Add(this.jitterUpdatesCheckBox);
            this.streamingSettingsTabPage.Controls.Add(this.dataIndependentWarningLabel);
            this.streamingSettingsTabPage.Controls.Add(this.shareStreamingDataIndependentOfDataBaseUser);
            this.streamingSettingsTabPage.Controls.Add(this.streamingThrottlingCheckBox);
            this.streamingSettingsTabPage.Controls.Add(this.enableStreamingSharingCheckBox);
            componentResourceManager.ApplyResources(this.streamingSettingsTabPage, "streamingSettingsTabPage");
            this.streamingSettingsTabPage.Name = "streamingSettingsTabPage";
            this.streamingSettingsTabPage.UseVisualStyleBackColor = true;
            // 
            // throttlingUnitComboBox
            // 
            this.throttlingUnitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.throttlingUnitComboBox.FormattingEnabled = true;
            componentResourceManager.ApplyResources(this.throttlingUnitComboBox, "throttlingUnitComboBox");
            this.throttlingUnitComboBox.Name = "throttlingUnitComboBox";
            this.throttlingUnitComboBox.SelectedValueChanged += new System.EventHandler(this.StreamingDataSettingsChanged);
            // 
            // throttlingValueNumericUpDown
            // 
            componentResourceManager.ApplyResources(this.throttlingValueNumericUpDown, "throttlingValueNumericUpDown");
            this.throttlingValueNumericUpDown.Maximum = new decimal(new int[] {720,0,0,0});
            this.throttlingValueNumericUpDown.Minimum = new decimal(new int[] {1,0,0,0});
            this.throttlingValueNumericUpDown.Name = "throttlingValueNumericUpDown";
            this.throttlingValueNumericUpDown.Value = new decimal(new int[] {1,0,0,0});
            this.throttlingValueNumericUpDown.ValueChanged += new System.EventHandler(this.StreamingDataSettingsChanged);
            // 
            // jitterUpdatesCheckBox
            // 
            componentResourceManager.ApplyResources(this.jitterUpdatesCheckBox, "jitterUpdatesCheckBox");
            this.jitterUpdatesCheckBox.Name = "jitterUpdatesCheckBox";
            this.jitterUpdatesCheckBox.UseVisualStyleBackColor = true;
            this.jitterUpdatesCheckBox.CheckedChanged += new System.EventHandler(this.StreamingDataSettingsChanged);
            // 
            // dataIndependentWarningLabel
            // 
            componentResourceManager.ApplyResources(this.dataIndependentWarningLabel, "dataIndependentWarningLabel");
            this.dataIndependentWarningLabel.Name = "dataIndependentWarningLabel";
            // 
            // shareStreamingDataIndependentOfDataBaseUser
            // 
            componentResourceManager.ApplyResources(this.shareStreamingDataIndependentOfDataBaseUser, "shareStreamingDataIndependentOfDataBaseUser");
            this.shareStreamingDataIndependentOfDataBaseUser.Name = "shareStreamingDataIndependentOfDataBaseUser";
            this.shareStreamingDataIndependentOfDataBaseUser.UseVisualStyleBackColor = true;
            this.shareStreamingDataIndependentOfDataBaseUser.CheckedChanged += new System.EventHandler(this.StreamingDataSettingsChanged);
            // 
            // streamingThrottlingCheckBox
            // 
            componentResourceManager.ApplyResources(this.streamingThrottlingCheckBox, "streamingThrottlingCheckBox");
            this.streamingThrottlingCheckBox.Name = "streamingThrottlingCheckBox";
            this.streamingThrottlingCheckBox.UseVisualStyleBackColor = true;
            this.streamingThrottlingCheckBox.CheckedChanged += new System.EventHandler(this.StreamingDataSettingsChanged);
            // 
            // enableStreamingSharingCheckBox
            // 
            componentResourceManager.ApplyResources(this.enableStreamingSharingCheckBox, "enableStreamingSharingCheckBox");
            this.enableStreamingSharingCheckBox.Name = "enableStreamingSharingCheckBox";
            this.enableStreamingSharingCheckBox.UseVisualStyleBackColor = true;
            this.enableStreamingSharingCheckBox.CheckedChanged += new System.EventHandler(this.StreamingDataSettingsChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // errorProviderDummyLabel
            // 
            componentResourceManager.ApplyResources(this.errorProviderDummyLabel, "errorProviderDummyLabel");
            this.errorProviderDummyLabel.Name = "errorProviderDummyLabel";
            // 
            // DataConnectionSettingsControl
            // 
            componentResourceManager.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.errorProviderDummyLabel);
            this.Controls.Add(this.propertiesTabControl);
            this.Name = "DataConnectionSettingsControl";
            this.propertiesTabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            this.dataSourceTabPage.ResumeLayout(false);
            this.dataSourceTabPage.PerformLayout();
            this.performanceSettingsTabPage.ResumeLayout(false);
            this.performanceSettingsTabPage.PerformLayout();
            this.streamingSettingsTabPage.ResumeLayout(false);
            this.streamingSettingsTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.throttlingValueNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TabControl propertiesTabControl;
        private System.Windows.Forms.TabPage generalTabPage;
        private Elteno.Dxp.Forms.Application.MultilineTextbox connectionDescriptionTextBox;
        private System.Windows.Forms.Label connectionDescriptionLabel;
        private System.Windows.Forms.TabPage dataSourceTabPage;
        private System.Windows.Forms.Button dataSourceSettingsButton;
        private Application.MultilineTextbox dataSourceDetailsTextBox;
        private System.Windows.Forms.Label dataSourceDetailsLabel;
        private Application.MultilineTextbox dataSourceDescriptionTextBox;
        private System.Windows.Forms.Label dataSourceDescriptionLabel;
        private System.Windows.Forms.Button editDataTablesButton;
        private System.Windows.Forms.Label viewsLabel;
        /// <summary>
        /// Owner-drawn by ViewsListBoxDrawItem. It holds VirtualJoinView objects and has selection
        /// disabled.
        /// </summary>
        private Data.Transformations.Common.ToolTipListBox viewsListBox;
        private System.Windows.Forms.Button refreshSchemaButton;
        private System.Windows.Forms.TabPage performanceSettingsTabPage;
        private System.Windows.Forms.Label securityWarningLabel;
        private System.Windows.Forms.CheckBox concurrentUsersCheckBox;
        private System.Windows.Forms.ComboBox atComboBox;
        private System.Windows.Forms.Label atLabel;
        private System.Windows.Forms.ComboBox daySelectionComboBox;
        private System.Windows.Forms.RadioButton dailyUpdatesRadioButton;
        private System.Windows.Forms.ComboBox regularIntervalComboBox;
        private System.Windows.Forms.RadioButton regularIntervalRadioButton;
        private System.Windows.Forms.RadioButton disableCachingRadioButton;
        private System.Windows.Forms.Label cacheSettingsHeaderLabel;
        private System.Windows.Forms.ErrorProvider errorProvider;
        /// <summary>
        /// Anchor placed on the data source tab header by UpdateControl so the error provider can
        /// show its icon there.
        /// </summary>
        private System.Windows.Forms.Label errorProviderDummyLabel;
        private System.Windows.Forms.CheckBox filteredByOthersCheckBox;
        private System.Windows.Forms.TabPage streamingSettingsTabPage;
        private System.Windows.Forms.CheckBox enableStreamingSharingCheckBox;
        private System.Windows.Forms.Label dataIndependentWarningLabel;
        private System.Windows.Forms.CheckBox shareStreamingDataIndependentOfDataBaseUser;
        private System.Windows.Forms.CheckBox streamingThrottlingCheckBox;
        private System.Windows.Forms.CheckBox jitterUpdatesCheckBox;
        private System.Windows.Forms.ComboBox throttlingUnitComboBox;
        /// <summary>
        /// Holds the throttle in the unit selected in throttlingUnitComboBox rather than in
        /// milliseconds.
        /// </summary>
        private System.Windows.Forms.NumericUpDown throttlingValueNumericUpDown;
        private System.Windows.Forms.CheckBox manualAddColumnsCheckBox;

        /// <summary>
        /// A display name plus a millisecond factor for one throttle unit. ToString supplies the
        /// text shown in the unit combo.
        /// </summary>
        private class UpdateFrequencyUnit
        {
            private readonly string displayName;
            private readonly int toMillisecondsFactor;

            public UpdateFrequencyUnit(string displayName, int toMillisecondsFactor)
            {
                this.displayName = displayName;
                this.toMillisecondsFactor = toMillisecondsFactor;
            }

            public override string ToString()
            {
                return this.displayName;
            }

            public int ToMilliseconds(decimal value)
            {
                // Rounds to whole milliseconds, for example 1.5 minutes gives 60000 × 1.5 = 90000.
                // Decimal Math.Round rounds midpoints to even, so 1234.5 becomes 1234.
                return (int)Math.Round(this.toMillisecondsFactor * value);
            }

            public decimal FromMilliseconds(int milliseconds)
            {
                // Decimal division keeps fractions, for example 90000 ms in minutes gives 1.5,
                // which InitStreamingSettingsTabPage uses to reject non-whole units.
                return (decimal)milliseconds / this.toMillisecondsFactor;
            }
        }
    }
}
