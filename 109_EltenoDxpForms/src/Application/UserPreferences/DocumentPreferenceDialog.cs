/*
 * A WinForms control that shows preferences from several stores and writes them back:
 * visualization preferences, list box filter size, application preferences, library preferences
 * and data import preferences. The constructor keeps the store objects and a service provider,
 * builds the controls, then calls UpdateUI to copy stored values into them. Save does the reverse.
 * It also pushes the insights mode to a running InsightService and reloads DataImportSettings.
 * Save runs whenever the control raises Validated. Reset restores a fixed set of named preferences
 * to their defaults, reloads data import settings and calls UpdateUI so the controls show the
 * defaults.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Application.Extension;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{    
    /// <summary>
    /// Provides input of values for some properties in the
    /// preferences class: <see cref="VisualizationPreferences"/>.
    /// </summary>
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    class DocumentPreferenceDialog : UserControl, IPreferenceDialog
    {
        #region Private Fields

        /// <summary>
        /// Visualization preferences, the only store the public constructor checks for null; most
        /// of the controls read from and write to it.
        /// </summary>
        private readonly VisualizationPreferences preferences;
        /// <summary>
        /// Holds the list box filter line count; may be null, and UpdateUI, Save and Reset all skip
        /// the spin box value when it is.
        /// </summary>
        private readonly ListBoxFilterSizeSettings listBoxFilterSettings;
        private readonly ApplicationPreferences applicationPreferences;
        private readonly DataImportSettingsPreferences dataImportPreferences;
        private readonly LibraryPreferences libraryPreferences;
        /// <summary>
        /// Source of InstalledMods, VisualRegistry, LicenseManager, InsightService,
        /// PreferenceManager and DataImportSettings, looked up again on every UpdateUI, Save and
        /// Reset call.
        /// </summary>
        private readonly IServiceProvider serviceProvider;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds only the designer controls; the public constructor chains here so every control
        /// exists before the fields are set and UpdateUI reads them.
        /// </summary>
        private DocumentPreferenceDialog()
            : base()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentPreferenceDialog"/> class.
        /// </summary>
        public DocumentPreferenceDialog(VisualizationPreferences preferences, ListBoxFilterSizeSettings listBoxFilterSettings,
            ApplicationPreferences applicationPreferences,
            LibraryPreferences libraryPreferences,
            DataImportSettingsPreferences dataImportPreferences,
            IServiceProvider serviceProvider)
            : this()
        {
            // Only this argument is validated; the other stores and the service provider are
            // stored as given.
            Robustness.ValidateArgumentNotNull(nameof(preferences), preferences);
            this.preferences = preferences;
            this.listBoxFilterSettings = listBoxFilterSettings;
            this.applicationPreferences = applicationPreferences;
            this.libraryPreferences = libraryPreferences;
            this.dataImportPreferences = dataImportPreferences;
            this.serviceProvider = serviceProvider;

            // The palette is set before UpdateUI assigns the stored marked color to this combo
            // box.
            this.markColorComboBox.Palette = ColorPalette.MarkingPaletteColors;

            // Fills every control from the stored values, so the dialog opens showing the current
            // preferences.
            UpdateUI();
        }
        #endregion //Constructors
        #region Private Methods

        /// <summary>
        /// Copies stored preference values into the controls; called by the constructor and again
        /// by Reset after defaults are restored, so it must be safe to run repeatedly.
        /// </summary>
        private void UpdateUI()
        {
            darkThemeCheckBox.Checked = preferences.UseDarkTheme;

            // Clearing first keeps a second call, such as from Reset, from appending duplicate
            // visualization entries.
            visualizationComboBox.Items.Clear();

            // The list order fixes the combo box order: the "none" entry at index 0, then
            // installed mods, then licensed standard visuals. The selection below uses indexes
            // from this list.
            var allVisualizations = new System.Collections.Generic.List<VisualizationItem>
            {
                // Always show this
                new VisualizationItem(VisualizationPreferences.InitialVisualizationNone.ToInternal(), Properties.Resources.InitialVisualizationNoneDisplayText)
            };

            // Only show installed mods that may be created
            var service = serviceProvider.GetService<InstalledMods>();
            // Without an InstalledMods service no mods are listed, but the "none" entry and any
            // standard visuals still are.
            if (service != null)
            {
                foreach (InstalledMod installedMod in service.GetInstalledMods(false))
                {
                    // Mods with no Definition are left out of the list.
                    if (installedMod.Definition != null)
                    {
                        var item = new VisualizationItem(installedMod.InternalId, installedMod.Name);
                        allVisualizations.Add(item);
                    }
                }
            }

            var registry = serviceProvider.GetService<VisualRegistry>();
            var licenseManager = serviceProvider.GetService<LicenseManager>();
            // Both the registry and the license manager are needed; if either is missing, no
            // standard visuals are listed.
            if (registry != null && licenseManager != null)
            {
                foreach (VisualFactory visual in SupportedVisuals.GetLicensedStandardVisualFactories(registry, licenseManager, true))
                {
                    // Visuals only, AKA non-mod visuals
                    if (visual.VisualCategory == VisualCategory.Visualization)
                    {
                        // The id is built from the visual's type id name through
                        // FromInternalString, so it can be compared with the stored
                        // InitialVisualization in the same way as mod ids.
                        VisualizationItem item = new VisualizationItem(PreferenceIds.InternalId.FromInternalString(visual.TypeId.Name), visual.DisplayName);
                        allVisualizations.Add(item);
                    }
                }
            }

            // Items are added in list order, so a combo box index equals the matching list index.
            foreach (var item in allVisualizations)
            {
                visualizationComboBox.Items.Add(item);
            }

            // The stored choice is found by comparing its public id with each entry's public id.
            // If nothing matches, for example when a stored mod is no longer installed, FindIndex
            // returns -1 and the selection falls back to 0, the "none" entry.
            var index = allVisualizations.FindIndex(s => preferences.InitialVisualization.Equals(s.Id.ToPublic()));
            visualizationComboBox.SelectedIndex = index >= 0 ? index : 0;

            barPlacementNavCheckBox.Checked = preferences.NavOnTop;
            barPlacementStatusCheckBox.Checked = preferences.StatusOnTop;
            filterPanelCheckBox.Checked = preferences.FilterPanelVisible;
            detailsOnDemandCheckBox.Checked = preferences.DetailsOnDemandVisible;
            coverPageCheckBox.Checked = preferences.CoverPageVisible;

            // TitledTabs, StepByStep and None each check their own radio button; any other mode
            // checks the "off" button. Save maps the buttons back with Off as its fallback.
            if (preferences.PageNavigationMode == PreferencesPageNavigationMode.TitledTabs)
            {
                fullTitlePageTabs.Checked = true;
            }
            else if (preferences.PageNavigationMode == PreferencesPageNavigationMode.StepByStep)
            {
                numberedPageTabs.Checked = true;
            }
            else if (preferences.PageNavigationMode == PreferencesPageNavigationMode.None)
            {
                noPageNavigationRadioButton.Checked = true;
            }
            else
            {
                offPageNavigationRadioButton.Checked = true;
            }

            // Get number of lines visible in list view filters from application settings
            if(listBoxFilterSettings != null)
            {
                // Clamped into the spin box range, set by the designer as 1 to 1000, because
                // NumericUpDown.Value throws on values outside Minimum and Maximum. A stored 5000
                // is shown as 1000, and a stored 0 is shown as 1.
                decimal value = listBoxFilterSettings.NumberOfLinesInListBoxFilter;

                if(value > listBoxFilterSizeNumericUpDown.Maximum)
                {
                    value = listBoxFilterSizeNumericUpDown.Maximum;
                }
                else if(value < listBoxFilterSizeNumericUpDown.Minimum)
                {
                    value = listBoxFilterSizeNumericUpDown.Minimum;
                }

                listBoxFilterSizeNumericUpDown.Value = value;
            }
            // Places the spin box 10 pixels right of its label's right edge, overriding its
            // designer position; this runs even when listBoxFilterSettings is null.
            listBoxFilterSizeNumericUpDown.Left = this.listViewSizeLabel.Right + 10;

            markColorComboBox.Color = preferences.MarkedColor;

            // Checked only when the stored style name resolves to DarkTextOnWhite. Save writes one
            // of two styles, so any other stored style is saved back as LightTextOnBlack.
            this.useOldStyleTooltipsCheckBox.Checked = TooltipStyle.FromName(this.preferences.TooltipStyle) == TooltipStyle.DarkTextOnWhite;
           
            this.autoHideTableScrollbars.Checked = this.preferences.AutoHideTableScrollbars;

            // Both radio buttons are set explicitly from the one boolean, so exactly one of them
            // shows as checked.
            autoCreateFiltersOnRadioButton.Checked = applicationPreferences.AutoCreateFilters;
            autoCreateFiltersOffRadioButton.Checked = !applicationPreferences.AutoCreateFilters;

            embedAllData.Checked = libraryPreferences.EmbedAllDataWhenSavingToLibrary;

            insightsForMarkedDataEnabled.Checked = applicationPreferences.InsightsForMarkedDataEnabled;
            // OnDemandForWideData checks "on" plus "on demand", AlwaysOn checks "on" only, and Off
            // checks "off". Any other value is shown like OnDemandForWideData. Checking a radio
            // button raises CheckedChanged, which runs InsightServiceExecutionModeChanged and sets
            // the Enabled state of the two dependent checkboxes.
            switch (applicationPreferences.InsightServiceExecutionMode)
            {
                case InsightServiceExecutionMode.OnDemandForWideData:
                    insightsOnDemand.Checked = true;
                    insightsOn.Checked = true;
                    break;
                case InsightServiceExecutionMode.AlwaysOn:
                    insightsOn.Checked = true;
                    insightsOnDemand.Checked = false;
                    break;
                case InsightServiceExecutionMode.Off:
                    insightsOff.Checked = true;
                    insightsOnDemand.Checked = false;
                    break;
                default:
                    insightsOnDemand.Checked = true;
                    insightsOn.Checked = true;
                    break;
            }
            

            addDataRecommendationsCheckBox.Checked = dataImportPreferences.AllowAddDataRecommendations;
            loadDataInParallelCheckbox.Checked = dataImportPreferences.LoadDocumentDataInParallel;
            // When serial loading is forced, the checkbox still shows the stored value but is
            // disabled. Its disabled state makes the tooltip handler supply an explanation.
            if (dataImportPreferences.ForceSerialDocumentDataLoading)
            {
                loadDataInParallelCheckbox.Enabled = false;
            }
            showColumnMatchPromptsCheckBox.Checked = dataImportPreferences.ShowColumnMatchPrompts;
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Saves the data used to control behavior of the preferences dialog.
        /// </summary>
        public void Save()
        {
            preferences.UseDarkTheme = darkThemeCheckBox.Checked;

            // With no selection, InitialVisualization keeps its stored value.
            if (visualizationComboBox.SelectedItem != null)
            {
                VisualizationItem item = (VisualizationItem)visualizationComboBox.SelectedItem;
                preferences.InitialVisualization = item.Id.ToPublic();
            }

            preferences.FilterPanelVisible = filterPanelCheckBox.Checked;
            preferences.DetailsOnDemandVisible = detailsOnDemandCheckBox.Checked;
            preferences.CoverPageVisible = coverPageCheckBox.Checked;

            // Checks the radio buttons in the same order as UpdateUI; Off is written when none of
            // the first three is checked.
            if (fullTitlePageTabs.Checked)
            {
                preferences.PageNavigationMode = PreferencesPageNavigationMode.TitledTabs;
            }
            else if (numberedPageTabs.Checked)
            {
                preferences.PageNavigationMode = PreferencesPageNavigationMode.StepByStep;
            }
            else if (noPageNavigationRadioButton.Checked)
            {
                preferences.PageNavigationMode = PreferencesPageNavigationMode.None;
            }
            else
            {
                preferences.PageNavigationMode = PreferencesPageNavigationMode.Off;
            }

            preferences.NavOnTop = barPlacementNavCheckBox.Checked;
            preferences.StatusOnTop = barPlacementStatusCheckBox.Checked;            

            preferences.MarkedColor  = markColorComboBox.Color;

            // Store number of lines  visible in list view filters in application settings
            if(listBoxFilterSettings != null)
            {
                // The spin box range of 1 to 1000 keeps the value inside int range for this cast.
                listBoxFilterSettings.NumberOfLinesInListBoxFilter = (int)listBoxFilterSizeNumericUpDown.Value;
            }

            // Only two styles can be written: DarkTextOnWhite when the box is checked, otherwise
            // LightTextOnBlack.
            var style = this.useOldStyleTooltipsCheckBox.Checked ? TooltipStyle.DarkTextOnWhite : TooltipStyle.LightTextOnBlack;
            this.preferences.TooltipStyle = style.Name;            

            this.preferences.AutoHideTableScrollbars = this.autoHideTableScrollbars.Checked;

            // Only the "on" button is read; the "off" button is its complement within the same
            // radio group.
            applicationPreferences.AutoCreateFilters = autoCreateFiltersOnRadioButton.Checked;
            libraryPreferences.EmbedAllDataWhenSavingToLibrary= embedAllData.Checked;
            
            // The mode is Off unless "on" is checked; then the "on demand" checkbox picks
            // OnDemandForWideData or AlwaysOn. For example, "on" checked with "on demand" cleared
            // gives AlwaysOn. When "off" is checked, the "on demand" checkbox is ignored even if
            // it is still checked.
            InsightServiceExecutionMode newExecutionMode = InsightServiceExecutionMode.Off;
            if (insightsOn.Checked)
                newExecutionMode = insightsOnDemand.Checked ? InsightServiceExecutionMode.OnDemandForWideData : InsightServiceExecutionMode.AlwaysOn;

            applicationPreferences.InsightServiceExecutionMode = newExecutionMode;
            applicationPreferences.InsightsForMarkedDataEnabled = insightsForMarkedDataEnabled.Checked;

            // Applies the new mode to the InsightService, if one is registered, in addition to
            // storing it in the preferences.
            var insightsService = serviceProvider.GetService<InsightService>();
            if (insightsService != null)
                insightsService.ExecutionMode = applicationPreferences.InsightServiceExecutionMode;

            dataImportPreferences.AllowAddDataRecommendations = addDataRecommendationsCheckBox.Checked;
            dataImportPreferences.ShowColumnMatchPrompts = showColumnMatchPromptsCheckBox.Checked;
            dataImportPreferences.LoadDocumentDataInParallel = loadDataInParallelCheckbox.Checked;

            // After the data import preferences are written, DataImportSettings reloads from the
            // preference manager and the application preferences, so it picks up the new values.
            PreferenceManager preferenceManager = serviceProvider.GetService<PreferenceManager>();
            var dataImportSettings = serviceProvider.GetService<DataImportSettings>();
            dataImportSettings.LoadSettings(preferenceManager, applicationPreferences);
        }

        /// <summary>
        /// Wired to CheckedChanged on both the "on" and "off" insight radio buttons; the two
        /// dependent checkboxes are enabled only while "on" is checked.
        /// </summary>
        private void InsightServiceExecutionModeChanged(object sender, EventArgs e)
        {
            insightsOnDemand.Enabled = insightsOn.Checked;
            insightsForMarkedDataEnabled.Enabled = insightsOn.Checked;
        }

        #endregion

        #region Event handling
        /// <summary>
        /// Writes every preference whenever the control is validated, so changes take effect
        /// without an explicit Save call.
        /// </summary>
        private void DocumentPreferenceDialog_Validated(object sender, EventArgs e)
        {
            Save();
        }

        #endregion Event handlers

        #region IPreferenceDialog Members

        /// <inheritdoc/>
        public void Reset()
        {
            // Preferences are reset by name strings, which the compiler does not check; each
            // string must match the name under which its store registers the preference.
            preferences.Reset("DefaultInitialVisualization");
            preferences.Reset("FilterPanelVisible");
            preferences.Reset("DetailsOnDemandVisible");
            preferences.Reset("DataPanelVisible");
            preferences.Reset("CoverPageVisible");
            preferences.Reset("PageNavigationMode");
            preferences.Reset("MarkedColor");

            // Reset the number of lines visible in list view filters in application settings
            if(listBoxFilterSettings != null)
            {
                listBoxFilterSettings.Reset("NumberOfLinesInListBoxFilter");
            }

            this.preferences.Reset("TooltipStyle");
            
            this.preferences.Reset("AutoHideTableScrollbars");
            this.preferences.Reset("UseDarkTheme");

            applicationPreferences.Reset("AutoCreateFilters");
            
            libraryPreferences.Reset("EmbedAllData");

            applicationPreferences.Reset("Allow background calculations for recommendations");
            applicationPreferences.Reset("Analyze current marking");

            // Data import preferences are reset through their published name constants, not
            // literal strings.
            dataImportPreferences.Reset(DataImportSettingsPreferences.AllowAddDataRecommendationsPreferenceName);
            dataImportPreferences.Reset(DataImportSettingsPreferences.ShowColumnMatchPromptsPreferenceName);
            dataImportPreferences.Reset(DataImportSettingsPreferences.LoadDocumentDataInParallelPreferenceName);

            // Reloads DataImportSettings after the reset, the same way Save does, so it sees the
            // default values.
            PreferenceManager preferenceManager = serviceProvider.GetService<PreferenceManager>();
            var dataImportSettings = serviceProvider.GetService<DataImportSettings>();
            dataImportSettings.LoadSettings(preferenceManager, applicationPreferences);

            // These two are reset before UpdateUI runs below, so the bar placement checkboxes show
            // their defaults.
            preferences.Reset("ShowPageNavigationAtTheTop");
            preferences.Reset("ShowStatusBarAtTheTop");

            // Update to fit new settings
            UpdateUI();
        }

        /// <summary>
        /// Help topic id returned by HelpTopicId for the dialog's help link.
        /// </summary>
        private const string helpTopicId = "309002";

        /// <inheritdoc/>
        public string HelpTopicId
        {
            get { return helpTopicId; }
        }

        #endregion IPreferenceDialog Members

        /// <summary>
        /// Combo box entry pairing a preference id with a display name; ToString returns the name,
        /// which is what the combo box displays.
        /// </summary>
        private sealed class VisualizationItem 
        {
            public VisualizationItem(PreferenceIds.InternalId id, string name)
            {
                this.Id = id;
                this.Name = name;
            }

            public string Name { get; }

            public PreferenceIds.InternalId Id { get; }

            public override string ToString()
            {
                return this.Name;
            }
        }

        /// <summary>
        /// Supplies the tooltip text only while the checkbox is disabled; otherwise e.Tooltip is
        /// left unchanged. The tooltip is attached to loadDataInParallelPanel, not to the checkbox,
        /// because disabled WinForms controls do not raise mouse events.
        /// </summary>
        private void loadDataInParallelPreferenceDisabledTooltip_ProvideToolTip(object sender, Components.ProvideToolTipEventArgs e)
        {
            if (!loadDataInParallelCheckbox.Enabled)
            {
                e.Tooltip = Resources.LoadDataInParallelPreferenceDisabledTooltip;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container owns loadDataInParallelPreferenceDisabledTooltip, which was
            // created with it, so disposing the container disposes the tooltip too.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Creates the controls, applies localized resources, and wires the insight CheckedChanged,
        /// ProvideToolTip and Validated handlers. It must run before any field is read, which the
        /// private constructor ensures.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentPreferenceDialog));
            this.pageNavigationPanel = new System.Windows.Forms.Panel();
            this.barPlacementNavCheckBox = new System.Windows.Forms.CheckBox();
            this.barPlacementStatusCheckBox = new System.Windows.Forms.CheckBox();
            this.offPageNavigationRadioButton = new System.Windows.Forms.RadioButton();
            this.noPageNavigationRadioButton = new System.Windows.Forms.RadioButton();
            this.numberedPageTabs = new System.Windows.Forms.RadioButton();
            this.pageTabDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.fullTitlePageTabs = new System.Windows.Forms.RadioButton();
            this.detailsOnDemandCheckBox = new System.Windows.Forms.CheckBox();
            this.filterPanelCheckBox = new System.Windows.Forms.CheckBox();
            this.markColorLabel = new System.Windows.Forms.Label();
            this.coverPageCheckBox = new System.Windows.Forms.CheckBox();
            this.listViewSizeLabel = new System.Windows.Forms.Label();
            this.listBoxFilterSizeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.colorPanel = new System.Windows.Forms.Panel();
            this.colorDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.markColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
            this.useOldStyleTooltipsCheckBox = new System.Windows.Forms.CheckBox();
            this.autoHideTableScrollbars = new System.Windows.Forms.CheckBox();
            this.autoCreateFiltersOnRadioButton = new System.Windows.Forms.RadioButton();
            this.autoCreateFiltersOffRadioButton = new System.Windows.Forms.RadioButton();
            this.storeDataPanel = new System.Windows.Forms.Panel();
            this.embedAllData = new System.Windows.Forms.CheckBox();
            this.storeDataDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.darkThemeCheckBox = new System.Windows.Forms.CheckBox();
            this.insightsPanel = new System.Windows.Forms.Panel();
            this.insightsForMarkedDataEnabled = new System.Windows.Forms.CheckBox();
            this.insightsOnDemand = new System.Windows.Forms.CheckBox();
            this.insightsOff = new System.Windows.Forms.RadioButton();
            this.insightsOn = new System.Windows.Forms.RadioButton();
            this.InsightsDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.addDataRecommendationsCheckBox = new System.Windows.Forms.CheckBox();
            this.addDataRecommendationsPanel = new System.Windows.Forms.Panel();
            this.addDataRecommendationsDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.visualizationComboBox = new System.Windows.Forms.ComboBox();
            this.initialVisualizationLabel = new System.Windows.Forms.Label();
            this.loadDataInParallelPanel = new System.Windows.Forms.Panel();
            this.showColumnMatchPromptsCheckBox = new System.Windows.Forms.CheckBox();
            this.loadDataInParallelDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.loadDataInParallelCheckbox = new System.Windows.Forms.CheckBox();
            this.filtersDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.appearanceDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.loadDataInParallelPreferenceDisabledTooltip = new Elteno.Dxp.Forms.Components.ToolTipWithProvider(this.components);
            this.pageNavigationPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listBoxFilterSizeNumericUpDown)).BeginInit();
            this.colorPanel.SuspendLayout();
            this.storeDataPanel.SuspendLayout();
            this.insightsPanel.SuspendLayout();
            this.addDataRecommendationsPanel.SuspendLayout();
            this.loadDataInParallelPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pageNavigationPanel
            // 
            resources.ApplyResources(this.pageNavigationPanel, "pageNavigationPanel");
            this.pageNavigationPanel.Controls.Add(this.barPlacementNavCheckBox);
            this.pageNavigationPanel.Controls.Add(this.barPlacementStatusCheckBox);
            this.pageNavigationPanel.Controls.Add(this.offPageNavigationRadioButton);
            this.pageNavigationPanel.Controls.Add(this.noPageNavigationRadioButton);
            this.pageNavigationPanel.Controls.Add(this.numberedPageTabs);
            this.pageNavigationPanel.Controls.Add(this.pageTabDivider);
            this.pageNavigationPanel.Controls.Add(this.fullTitlePageTabs);
            this.pageNavigationPanel.Name = "pageNavigationPanel";
            // 
            // barPlacementNavCheckBox
            // 
            resources.ApplyResources(this.barPlacementNavCheckBox, "barPlacementNavCheckBox");
            this.barPlacementNavCheckBox.Name = "barPlacementNavCheckBox";
            this.barPlacementNavCheckBox.UseVisualStyleBackColor = true;
            // 
            // barPlacementStatusCheckBox
            // 
            resources.ApplyResources(this.barPlacementStatusCheckBox, "barPlacementStatusCheckBox");
            this.barPlacementStatusCheckBox.Name = "barPlacementStatusCheckBox";
            this.barPlacementStatusCheckBox.UseVisualStyleBackColor = true;
            // 
            // offPageNavigationRadioButton
            // 
            resources.ApplyResources(this.offPageNavigationRadioButton, "offPageNavigationRadioButton");
            this.offPageNavigationRadioButton.Name = "offPageNavigationRadioButton";
            this.offPageNavigationRadioButton.TabStop = true;
            this.offPageNavigationRadioButton.UseVisualStyleBackColor = true;
            // 
            // noPageNavigationRadioButton
            // 
            resources.ApplyResources(this.noPageNavigationRadioButton, "noPageNavigationRadioButton");
            this.noPageNavigationRadioButton.Name = "noPageNavigationRadioButton";
            this.noPageNavigationRadioButton.TabStop = true;
            this.noPageNavigationRadioButton.UseVisualStyleBackColor = true;
            // 
            // numberedPageTabs
            // 
            resources.ApplyResources(this.numberedPageTabs, "numberedPageTabs");
            this.numberedPageTabs.Name = "numberedPageTabs";
            this.numberedPageTabs.TabStop = true;
            this.numberedPageTabs.UseVisualStyleBackColor = true;
            // 
            // pageTabDivider
            // 
            resources.ApplyResources(this.pageTabDivider, "pageTabDivider");
            this.pageTabDivider.Name = "pageTabDivider";
            // 
            // fullTitlePageTabs
            // 
            resources.ApplyResources(this.fullTitlePageTabs, "fullTitlePageTabs");
            this.fullTitlePageTabs.Name = "fullTitlePageTabs";
            this.fullTitlePageTabs.TabStop = true;
            this.fullTitlePageTabs.UseVisualStyleBackColor = true;
            // 
            // detailsOnDemandCheckBox
            // 
            resources.ApplyResources(this.detailsOnDemandCheckBox, "detailsOnDemandCheckBox");
            this.detailsOnDemandCheckBox.Name = "detailsOnDemandCheckBox";
            this.detailsOnDemandCheckBox.UseVisualStyleBackColor = true;
            // 
            // filterPanelCheckBox
            // 
            resources.ApplyResources(this.filterPanelCheckBox, "filterPanelCheckBox");
            this.filterPanelCheckBox.Name = "filterPanelCheckBox";
            this.filterPanelCheckBox.UseVisualStyleBackColor = true;
            // 
            // markColorLabel
            // 
            resources.ApplyResources(this.markColorLabel, "markColorLabel");
            this.markColorLabel.Name = "markColorLabel";
            // 
            // coverPageCheckBox
            // 
            resources.ApplyResources(this.coverPageCheckBox, "coverPageCheckBox");
            this.coverPageCheckBox.Name = "coverPageCheckBox";
            this.coverPageCheckBox.UseVisualStyleBackColor = true;
            // 
            // listViewSizeLabel
            // 
            resources.ApplyResources(this.listViewSizeLabel, "listViewSizeLabel");
            this.listViewSizeLabel.Name = "listViewSizeLabel";
            // 
            // listBoxFilterSizeNumericUpDown
            // 
            resources.ApplyResources(this.listBoxFilterSizeNumericUpDown, "listBoxFilterSizeNumericUpDown");
            this.listBoxFilterSizeNumericUpDown.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.listBoxFilterSizeNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.listBoxFilterSizeNumericUpDown.Name = "listBoxFilterSizeNumericUpDown";
            this.listBoxFilterSizeNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // colorPanel
            // 
            resources.ApplyResources(this.colorPanel, "colorPanel");
            this.colorPanel.Controls.Add(this.colorDivider);
            this.colorPanel.Controls.Add(this.markColorLabel);
            this.colorPanel.Controls.Add(this.markColorComboBox);
            this.colorPanel.Name = "colorPanel";
            // 
            // colorDivider
            // 
            resources.ApplyResources(this.colorDivider, "colorDivider");
            this.colorDivider.Name = "colorDivider";
            // 
            // markColorComboBox
            // 
            this.markColorComboBox.Color = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.markColorComboBox.ColorInfo = ((ColorInfo?)(resources.GetObject("markColorComboBox.ColorInfo")));
            this.markColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.markColorComboBox.DropDownHeight = 1;
            this.markColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.markColorComboBox.DropDownWidth = 1;
            this.markColorComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.markColorComboBox, "markColorComboBox");
            this.markColorComboBox.Items.AddRange(new object[] {
            resources.GetString("markColorComboBox.Items"),
            resources.GetString("markColorComboBox.Items1"),
            resources.GetString("markColorComboBox.Items2"),
            resources.GetString("markColorComboBox.Items3"),
            resources.GetString("markColorComboBox.Items4"),
            resources.GetString("markColorComboBox.Items5"),
            resources.GetString("markColorComboBox.Items6"),
            resources.GetString("markColorComboBox.Items7"),
            resources.GetString("markColorComboBox.Items8"),
            resources.GetString("markColorComboBox.Items9"),
            resources.GetString("markColorComboBox.Items10")});
            this.markColorComboBox.Name = "markColorComboBox";
            this.markColorComboBox.ShowResetButton = false;
            // 
            // useOldStyleTooltipsCheckBox
            // 
            resources.ApplyResources(this.useOldStyleTooltipsCheckBox, "useOldStyleTooltipsCheckBox");
            this.useOldStyleTooltipsCheckBox.Name = "useOldStyleTooltipsCheckBox";
            this.useOldStyleTooltipsCheckBox.UseVisualStyleBackColor = true;
            // 
            // autoHideTableScrollbars
            // 
            resources.ApplyResources(this.autoHideTableScrollbars, "autoHideTableScrollbars");
            this.autoHideTableScrollbars.Name = "autoHideTableScrollbars";
            this.autoHideTableScrollbars.UseVisualStyleBackColor = true;
            // 
            // autoCreateFiltersOnRadioButton
            // 
            resources.ApplyResources(this.autoCreateFiltersOnRadioButton, "autoCreateFiltersOnRadioButton");
            this.autoCreateFiltersOnRadioButton.Name = "autoCreateFiltersOnRadioButton";
            this.autoCreateFiltersOnRadioButton.TabStop = true;
            this.autoCreateFiltersOnRadioButton.UseVisualStyleBackColor = true;
            // 
            // autoCreateFiltersOffRadioButton
            // 
            resources.ApplyResources(this.autoCreateFiltersOffRadioButton, "autoCreateFiltersOffRadioButton");
            this.autoCreateFiltersOffRadioButton.Name = "autoCreateFiltersOffRadioButton";
            this.autoCreateFiltersOffRadioButton.TabStop = true;
            this.autoCreateFiltersOffRadioButton.UseVisualStyleBackColor = true;
            // 
            // storeDataPanel
            // 
            resources.ApplyResources(this.storeDataPanel, "storeDataPanel");
            this.storeDataPanel.Controls.Add(this.embedAllData);
            this.storeDataPanel.Controls.Add(this.storeDataDivider);
            this.storeDataPanel.Name = "storeDataPanel";
            // 
            // embedAllData
            // 
            resources.ApplyResources(this.embedAllData, "embedAllData");
            this.embedAllData.Name = "embedAllData";
            this.embedAllData.UseVisualStyleBackColor = true;
            // 
            // storeDataDivider
            // 
            resources.ApplyResources(this.storeDataDivider, "storeDataDivider");
            this.storeDataDivider.Name = "storeDataDivider";
            // 
            // darkThemeCheckBox
            // 
            resources.ApplyResources(this.darkThemeCheckBox, "darkThemeCheckBox");
            this.darkThemeCheckBox.Name = "darkThemeCheckBox";
            this.darkThemeCheckBox.UseVisualStyleBackColor = true;
            // 
            // insightsPanel
            // 
            resources.ApplyResources(this.insightsPanel, "insightsPanel");
            this.insightsPanel.Controls.Add(this.insightsForMarkedDataEnabled);
            this.insightsPanel.Controls.Add(this.insightsOnDemand);
            this.insightsPanel.Controls.Add(this.insightsOff);
            this.insightsPanel.Controls.Add(this.insightsOn);
            this.insightsPanel.Controls.Add(this.InsightsDivider);
            this.insightsPanel.Name = "insightsPanel";
            // 
            // insightsForMarkedDataEnabled
            // 
            resources.ApplyResources(this.insightsForMarkedDataEnabled, "insightsForMarkedDataEnabled");
            this.insightsForMarkedDataEnabled.Name = "insightsForMarkedDataEnabled";
            this.insightsForMarkedDataEnabled.UseVisualStyleBackColor = true;
            // 
            // insightsOnDemand
            // 
            resources.ApplyResources(this.insightsOnDemand, "insightsOnDemand");
            this.insightsOnDemand.Name = "insightsOnDemand";
            this.insightsOnDemand.UseVisualStyleBackColor = true;
            // 
            // insightsOff
            // 
            resources.ApplyResources(this.insightsOff, "insightsOff");
            this.insightsOff.Name = "insightsOff";
            this.insightsOff.TabStop = true;
            this.insightsOff.UseVisualStyleBackColor = true;
            this.insightsOff.CheckedChanged += new System.EventHandler(this.InsightServiceExecutionModeChanged);
            // 
            // insightsOn
            // 
            resources.ApplyResources(this.insightsOn, "insightsOn");
            this.insightsOn.Name = "insightsOn";
            this.insightsOn.TabStop = true;
            this.insightsOn.UseVisualStyleBackColor = true;
            this.insightsOn.CheckedChanged += new System.EventHandler(this.InsightServiceExecutionModeChanged);
            // 
            // InsightsDivider
            // 
            resources.ApplyResources(this.InsightsDivider, "InsightsDivider");
            this.InsightsDivider.Name = "InsightsDivider";
            // 
            // addDataRecommendationsCheckBox
            // 
            resources.ApplyResources(this.addDataRecommendationsCheckBox, "addDataRecommendationsCheckBox");
            this.addDataRecommendationsCheckBox.Name = "addDataRecommendationsCheckBox";
            this.addDataRecommendationsCheckBox.UseVisualStyleBackColor = true;
            // 
            // addDataRecommendationsPanel
            // 
            resources.ApplyResources(this.addDataRecommendationsPanel, "addDataRecommendationsPanel");
            this.addDataRecommendationsPanel.Controls.Add(this.addDataRecommendationsDivider);
            this.addDataRecommendationsPanel.Controls.Add(this.addDataRecommendationsCheckBox);
            this.addDataRecommendationsPanel.Name = "addDataRecommendationsPanel";
            // 
            // addDataRecommendationsDivider
            // 
            resources.ApplyResources(this.addDataRecommendationsDivider, "addDataRecommendationsDivider");
            this.addDataRecommendationsDivider.Name = "addDataRecommendationsDivider";
            // 
            // visualizationComboBox
            // 
            this.visualizationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.visualizationComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.visualizationComboBox, "visualizationComboBox");
            this.visualizationComboBox.Name = "visualizationComboBox";
            // 
            // initialVisualizationLabel
            // 
            resources.ApplyResources(this.initialVisualizationLabel, "initialVisualizationLabel");
            this.initialVisualizationLabel.Name = "initialVisualizationLabel";
            // 
            // loadDataInParallelPanel
            // 
            resources.ApplyResources(this.loadDataInParallelPanel, "loadDataInParallelPanel");
            this.loadDataInParallelPanel.Controls.Add(this.showColumnMatchPromptsCheckBox);
            this.loadDataInParallelPanel.Controls.Add(this.loadDataInParallelDivider);
            this.loadDataInParallelPanel.Controls.Add(this.loadDataInParallelCheckbox);
            this.loadDataInParallelPanel.Name = "loadDataInParallelPanel";
            // 
            // showColumnMatchPromptsCheckBox
            // 
            resources.ApplyResources(this.showColumnMatchPromptsCheckBox, "showColumnMatchPromptsCheckBox");
            this.showColumnMatchPromptsCheckBox.Name = "showColumnMatchPromptsCheckBox";
            this.showColumnMatchPromptsCheckBox.UseVisualStyleBackColor = true;
            // 
            // loadDataInParallelDivider
            // 
            resources.ApplyResources(this.loadDataInParallelDivider, "loadDataInParallelDivider");
            this.loadDataInParallelDivider.Name = "loadDataInParallelDivider";
            // 
            // loadDataInParallelCheckbox
            // 
            resources.ApplyResources(this.loadDataInParallelCheckbox, "loadDataInParallelCheckbox");
            this.loadDataInParallelCheckbox.Name = "loadDataInParallelCheckbox";
            this.loadDataInParallelCheckbox.UseVisualStyleBackColor = true;
            // 
            // filtersDivider
            // 
            resources.ApplyResources(this.filtersDivider, "filtersDivider");
            this.filtersDivider.Name = "filtersDivider";
            // 
            // appearanceDivider
            // 
            resources.ApplyResources(this.appearanceDivider, "appearanceDivider");
            this.appearanceDivider.Name = "appearanceDivider";
            // 
            // loadDataInParallelPreferenceDisabledTooltip
            // 
            this.loadDataInParallelPreferenceDisabledTooltip.Control = this.loadDataInParallelPanel;
            this.loadDataInParallelPreferenceDisabledTooltip.ProvideToolTip += new System.EventHandler<Elteno.Dxp.Forms.Components.ProvideToolTipEventArgs>(this.loadDataInParallelPreferenceDisabledTooltip_ProvideToolTip);
            // 
            // DocumentPreferenceDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pageNavigationPanel);
            this.Controls.Add(this.initialVisualizationLabel);
            this.Controls.Add(this.visualizationComboBox);
            this.Controls.Add(this.loadDataInParallelPanel);
            this.Controls.Add(this.addDataRecommendationsPanel);
            this.Controls.Add(this.insightsPanel);
            this.Controls.Add(this.darkThemeCheckBox);
            this.Controls.Add(this.storeDataPanel);
            this.Controls.Add(this.filtersDivider);
            this.Controls.Add(this.autoCreateFiltersOnRadioButton);
            this.Controls.Add(this.autoCreateFiltersOffRadioButton);
            this.Controls.Add(this.autoHideTableScrollbars);
            this.Controls.Add(this.useOldStyleTooltipsCheckBox);
            this.Controls.Add(this.colorPanel);
            this.Controls.Add(this.listBoxFilterSizeNumericUpDown);
            this.Controls.Add(this.listViewSizeLabel);
            this.Controls.Add(this.appearanceDivider);
            this.Controls.Add(this.coverPageCheckBox);
            this.Controls.Add(this.detailsOnDemandCheckBox);
            this.Controls.Add(this.filterPanelCheckBox);
            this.Name = "DocumentPreferenceDialog";
            this.Validated += new System.EventHandler(this.DocumentPreferenceDialog_Validated);
            this.pageNavigationPanel.ResumeLayout(false);
            this.pageNavigationPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listBoxFilterSizeNumericUpDown)).EndInit();
            this.colorPanel.ResumeLayout(false);
            this.colorPanel.PerformLayout();
            this.storeDataPanel.ResumeLayout(false);
            this.storeDataPanel.PerformLayout();
            this.insightsPanel.ResumeLayout(false);
            this.insightsPanel.PerformLayout();
            this.addDataRecommendationsPanel.ResumeLayout(false);
            this.addDataRecommendationsPanel.PerformLayout();
            this.loadDataInParallelPanel.ResumeLayout(false);
            this.loadDataInParallelPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Container for non-control components, which Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider appearanceDivider;
        private System.Windows.Forms.Panel pageNavigationPanel;
        private System.Windows.Forms.RadioButton numberedPageTabs;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider pageTabDivider;
        private System.Windows.Forms.RadioButton fullTitlePageTabs;
        private System.Windows.Forms.CheckBox detailsOnDemandCheckBox;
        private System.Windows.Forms.CheckBox filterPanelCheckBox;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider colorDivider;
        private Elteno.Dxp.Forms.Visuals.ColorComboBox markColorComboBox;
        private System.Windows.Forms.Label markColorLabel;
        private System.Windows.Forms.CheckBox coverPageCheckBox;
        private System.Windows.Forms.Label listViewSizeLabel;
        /// <summary>
        /// Range is 1 to 1000; UpdateUI clamps the stored value into it before assigning.
        /// </summary>
        private System.Windows.Forms.NumericUpDown listBoxFilterSizeNumericUpDown;
        private System.Windows.Forms.Panel colorPanel;
        private System.Windows.Forms.CheckBox useOldStyleTooltipsCheckBox;
        private System.Windows.Forms.RadioButton noPageNavigationRadioButton;
        private System.Windows.Forms.CheckBox autoHideTableScrollbars;
        private System.Windows.Forms.RadioButton autoCreateFiltersOnRadioButton;
        private System.Windows.Forms.RadioButton autoCreateFiltersOffRadioButton;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider filtersDivider;
        private System.Windows.Forms.Panel storeDataPanel;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider storeDataDivider;
        private System.Windows.Forms.CheckBox embedAllData;
        private System.Windows.Forms.CheckBox darkThemeCheckBox;
        private System.Windows.Forms.Panel insightsPanel;
        private System.Windows.Forms.RadioButton insightsOff;
        private System.Windows.Forms.RadioButton insightsOn;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider InsightsDivider;
        private System.Windows.Forms.CheckBox insightsOnDemand;
        private System.Windows.Forms.CheckBox insightsForMarkedDataEnabled;
        private System.Windows.Forms.RadioButton offPageNavigationRadioButton;
        private System.Windows.Forms.CheckBox addDataRecommendationsCheckBox;
        private System.Windows.Forms.Panel addDataRecommendationsPanel;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider addDataRecommendationsDivider;
        private System.Windows.Forms.ComboBox visualizationComboBox;
        private System.Windows.Forms.Label initialVisualizationLabel;
        private System.Windows.Forms.Panel loadDataInParallelPanel;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider loadDataInParallelDivider;
        /// <summary>
        /// Disabled by UpdateUI when serial data loading is forced, which turns on the explanatory
        /// tooltip.
        /// </summary>
        private System.Windows.Forms.CheckBox loadDataInParallelCheckbox;
        private Elteno.Dxp.Forms.Components.ToolTipWithProvider loadDataInParallelPreferenceDisabledTooltip;
        private System.Windows.Forms.CheckBox barPlacementNavCheckBox;
        private System.Windows.Forms.CheckBox barPlacementStatusCheckBox;
        private System.Windows.Forms.CheckBox showColumnMatchPromptsCheckBox;
    }
}
