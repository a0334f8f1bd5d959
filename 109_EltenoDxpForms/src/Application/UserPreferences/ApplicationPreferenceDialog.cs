/*
 * User control for the application preference page. It loads checkbox states, the language list
 * and the protocol-handler status from two preference objects and static helpers. It writes
 * checkbox and language choices back when its Validated event fires. The Skia checkbox, protocol
 * button and renderer button act immediately instead of waiting for validation. Reset restores a
 * fixed set of preference keys and rebuilds the UI. The nested DisplayItem lets the language list
 * be deduplicated by culture name and sorted with en-US first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    /// <exclude/>
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly()]
    internal class ApplicationPreferenceDialog : UserControl, IPreferenceDialog
    {
        private ApplicationPreferences applicationPreferences;
        private VisualizationPreferences visualizationPreferences;
        /// <summary>
        /// Null when no service provider was passed or it returned no LocalizationService; UpdateUi
        /// then leaves the language list empty.
        /// </summary>
        private LocalizationService service;
        /// <summary>
        /// Returned unchanged by HelpTopicId for the IPreferenceDialog host.
        /// </summary>
        private string helpTopicId = "309001";
        private IContainer components;
        private ComboBox languageComboBox;
        private Label languageLabel;
        private CheckBox hardwareAccelerationCheckBox;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider performanceDivider;
        private CheckBox antiAliasCheckBox;
        private Button defaultRendererButton;
        private Button protocolHandlerButton;
        private Label protocolHandlerStatusLabel;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider protocolHandlerDivider;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider developmentDivider;
        private CheckBox showDevelopmentMenuCheckBox;
        private Label asteriscExplanationLabel;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider labelWithDivider1;
        private CheckBox skiaCheckBox;

        /// <summary>
        /// Private so instances come only from the public constructor, which supplies the
        /// preference objects that UpdateUi reads.
        /// </summary>
        private ApplicationPreferenceDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// services may be null; both preference objects are required. The fields must be assigned
        /// before UpdateUi, which reads both of them.
        /// </summary>
        public ApplicationPreferenceDialog(IServiceProvider services, ApplicationPreferences applicationPreferences, VisualizationPreferences visualizationPreferences)
            : this()
        {
            Robustness.ValidateArgumentNotNull("applicationPreferences", applicationPreferences);
            Robustness.ValidateArgumentNotNull("visualizationPreferences", visualizationPreferences);

            this.applicationPreferences = applicationPreferences;
            this.visualizationPreferences = visualizationPreferences;

            if (services != null)
            {
                service = services.GetService<LocalizationService>();
            }

            UpdateUi();
        }

        /// <summary>
        /// Refreshes the checkboxes, the language list and the protocol-handler status from current
        /// state; it runs on construction and again after Reset.
        /// </summary>
        private void UpdateUi()
        {
            showDevelopmentMenuCheckBox.Checked = applicationPreferences.ShowDevelopmentMenu;

            // Setting Checked raises CheckedChanged only when the value changes; the explicit
            // UpdateAntiAlias call below covers the unchanged case.
            hardwareAccelerationCheckBox.Checked = visualizationPreferences.HardwareAcceleration;
            // Reflects whether Skia is the backend running now, read from GraphicsFactory rather
            // than from the stored override.
            skiaCheckBox.Checked = GraphicsFactory.IsRunning(GraphicsBackend.Skia);
            UpdateAntiAlias();

            // Falls back to the first entry when no item matches the preferred language.
            int selectedIndex = 0;

            languageComboBox.Items.Clear();

            if (service != null)
            {
                // Aligns the stored language with the culture LocalizationService persisted and
                // saves it at once, so the selection loop below compares against that culture.
                if (applicationPreferences.Language != LocalizationService.PersistedCultureInfo)
                {
                    applicationPreferences.Language = LocalizationService.PersistedCultureInfo;
                    applicationPreferences.Save();
                }
                List<DisplayItem> availableLocalCultures = new List<DisplayItem>();
                // Installed cultures go in first; Contains uses DisplayItem.Equals, so entries
                // with the same culture name are added once.
                foreach (CultureInfo culture in service.AvailableNonNeutralCulturesOnDisk)
                {
                    DisplayItem localItem = new DisplayItem(culture.Name, culture.DisplayName, true);
                    if (!availableLocalCultures.Contains(localItem))
                    {
                        availableLocalCultures.Add(localItem);
                    }
                }
                availableLocalCultures.Sort();

                List<DisplayItem> availableOnServerCultures = new List<DisplayItem>();
                // Each culture offered by the selected deployment area records whether it is also
                // on disk, which controls the asterisk that ToString appends.
                foreach (CultureInfo culture in service.AvailableCulturesOnSelectedDeploymentArea)
                {
                    bool availableLocally = service.IsCultureAvailableOnDisk(culture);
                    DisplayItem serverItem = new DisplayItem(culture.Name, culture.DisplayName, availableLocally);
                    availableOnServerCultures.Add(serverItem);
                }
                if (availableOnServerCultures.Count > 0)
                {
                    availableOnServerCultures.Sort();
                    // Server items are appended after the already sorted local items, and any
                    // whose culture name is already listed are skipped, so the result is two
                    // sorted runs. Example: local {en-US, de-DE} and server {en-US, fr-FR} give
                    // en-US, de-DE, then fr-FR with an asterisk.
                    foreach (DisplayItem serverItem in availableOnServerCultures)
                    {
                        if (!availableLocalCultures.Contains(serverItem))
                        {
                            availableLocalCultures.Add(serverItem);
                        }
                    }
                }

                foreach (DisplayItem item in availableLocalCultures)
                {
                    // Compares each item's Id to the name of the possibly just-aligned Language
                    // preference; after deduplication at most one item matches.
                    int index = languageComboBox.Items.Add(item);
                    if (item.Id == applicationPreferences.Language.Name)
                    {
                        selectedIndex = index;
                    }
                }
            }

            // SelectedIndex is set only when items exist, because index 0 is out of range for an
            // empty ComboBox.
            if (languageComboBox.Items.Count > 0)
            {
                languageComboBox.SelectedIndex = selectedIndex;
            }

            // IsDefault is checked first, so the HasDefault branch only handles a default handler
            // that IsDefault did not report; both remaining cases leave the button enabled for
            // registering.
            if (ProtocolHandlerRegistryHelper.IsDefault)
            {
                protocolHandlerStatusLabel.Text = Resources.ProtocolHandler_DefaultHandlerMessage;
                protocolHandlerButton.Enabled = false;
            }
            else if (ProtocolHandlerRegistryHelper.HasDefault)
            {
                protocolHandlerStatusLabel.Text = Resources.ProtocolHandler_NotDefaultHandlerMessage;
                protocolHandlerButton.Enabled = true;
            }
            else
            {
                protocolHandlerStatusLabel.Text = Resources.ProtocolHandler_NoDefaultHandlerMessage;
                protocolHandlerButton.Enabled = true;
            }
        }

        /// <summary>
        /// With hardware acceleration on, the anti-alias box is disabled and forced checked; with
        /// it off, the box is editable and shows the stored DefaultAntiAlias. Example: acceleration
        /// checked makes Enabled false, so Checked becomes true whatever the preference says.
        /// </summary>
        private void UpdateAntiAlias()
        {
            antiAliasCheckBox.Enabled = hardwareAccelerationCheckBox.Checked == false;
            antiAliasCheckBox.Checked = antiAliasCheckBox.Enabled == false || visualizationPreferences.DefaultAntiAlias;
        }

        /// <summary>
        /// Because saving is tied to Validated, checkbox and language edits reach the preference
        /// objects only after this control validates.
        /// </summary>
        private void ApplicationPreferenceDialog_Validated(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Copies UI state into the preference objects without calling their Save. Since the
        /// anti-alias box is forced checked while acceleration is on, DefaultAntiAlias is written
        /// as true in that case.
        /// </summary>
        private void Save()
        {
            applicationPreferences.ShowDevelopmentMenu = showDevelopmentMenuCheckBox.Checked;
            visualizationPreferences.HardwareAcceleration = hardwareAccelerationCheckBox.Checked;
            visualizationPreferences.DefaultAntiAlias = antiAliasCheckBox.Checked;

            if (languageComboBox.SelectedItem != null)
            {
                // The culture is rebuilt from the item's Id string and applied to the UI at once
                // through SetUICulture.
                CultureInfo selectedCulture = new CultureInfo(((DisplayItem)languageComboBox.SelectedItem).Id);
                applicationPreferences.Language = selectedCulture;
                LocalizationService.SetUICulture(selectedCulture);
            }
        }

        /// <summary>
        /// Order matters here: Language is reset before SetUICulture reads it, and GraphicsBackend
        /// is reset before GraphicsBackendOverride is read and pushed to GraphicsFactory. UpdateUi
        /// then shows the reset values.
        /// </summary>
        public void Reset()
        {
            applicationPreferences.Reset("ShowWelcomeScreen");
            applicationPreferences.Reset("Language");
            applicationPreferences.Reset("ShowDevelopmentMenu");
            visualizationPreferences.Reset("Animations");
            visualizationPreferences.Reset("HardwareAcceleration");
            LocalizationService.SetUICulture(applicationPreferences.Language);
            applicationPreferences.Reset("GraphicsBackend");
            GraphicsFactory.DefaultOverride = applicationPreferences.GraphicsBackendOverride;
            this.UpdateUi();
        }

        #region IPreferenceDialog Members

        public string HelpTopicId
        {
            get { return helpTopicId; }
        }

        #endregion

        /// <summary>
        /// Keeps the anti-alias box in step with acceleration each time the box is toggled.
        /// </summary>
        private void hardwareAccelerationCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateAntiAlias();
        }

        private void defaultRendererButton_Click(object sender, EventArgs e)
        {
            // The dialog edits the prefs collection built from the current renderers; the
            // preference is reassigned from it only when the dialog returns OK.
            ValueRendererPreferenceCollection prefs = new ValueRendererPreferenceCollection(this.applicationPreferences.DefaultValueRenderers);
            using (ValueRenderersDialog dialog = new ValueRenderersDialog(prefs))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.applicationPreferences.DefaultValueRenderers = new ReadOnlyCollection<ValueRendererPreference>(prefs);
                }
            }
        }

        private void protocolHandlerButton_Click(object sender, EventArgs e)
        {
            // Registers the handler immediately rather than in Save, then shows the
            // default-handler state without querying IsDefault again.
            ProtocolHandlerRegistryHelper.SetDefault();
            this.protocolHandlerButton.Enabled = false;
            this.protocolHandlerStatusLabel.Text = Resources.ProtocolHandler_DefaultHandlerMessage;
        }

        /// <summary>
        /// Applies immediately rather than in Save. When the chosen backend differs from
        /// GraphicsFactory.CurrentBackend, it sets both the factory's default override and the
        /// stored preference; choosing the running backend changes neither.
        /// </summary>
        private void SkiaCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            GraphicsBackend selectedBackend = this.skiaCheckBox.Checked ? GraphicsBackend.Skia : GraphicsBackend.SystemDrawing;
            if (selectedBackend != GraphicsFactory.CurrentBackend)
            {
                GraphicsFactory.DefaultOverride = selectedBackend;
                this.applicationPreferences.GraphicsBackendOverride = selectedBackend;
            }
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationPreferenceDialog));
			this.languageComboBox = new System.Windows.Forms.ComboBox();
			this.languageLabel = new System.Windows.Forms.Label();
			this.hardwareAccelerationCheckBox = new System.Windows.Forms.CheckBox();
			this.antiAliasCheckBox = new System.Windows.Forms.CheckBox();
			this.defaultRendererButton = new System.Windows.Forms.Button();
			this.protocolHandlerButton = new System.Windows.Forms.Button();
			this.protocolHandlerStatusLabel = new System.Windows.Forms.Label();
			this.showDevelopmentMenuCheckBox = new System.Windows.Forms.CheckBox();
			this.asteriscExplanationLabel = new System.Windows.Forms.Label();
			this.skiaCheckBox = new System.Windows.Forms.CheckBox();
			this.labelWithDivider1 = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.developmentDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.protocolHandlerDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.performanceDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.SuspendLayout();
			// 
			// languageComboBox
			// 
			this.languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.languageComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.languageComboBox, "languageComboBox");
			this.languageComboBox.Name = "languageComboBox";
			// 
			// languageLabel
			// 
			resources.ApplyResources(this.languageLabel, "languageLabel");
			this.languageLabel.Name = "languageLabel";
			// 
			// hardwareAccelerationCheckBox
			// 
			resources.ApplyResources(this.hardwareAccelerationCheckBox, "hardwareAccelerationCheckBox");
			this.hardwareAccelerationCheckBox.Name = "hardwareAccelerationCheckBox";
			this.hardwareAccelerationCheckBox.UseVisualStyleBackColor = true;
			this.hardwareAccelerationCheckBox.CheckedChanged += new System.EventHandler(this.hardwareAccelerationCheckBox_CheckedChanged);
			// 
			// antiAliasCheckBox
			// 
			resources.ApplyResources(this.antiAliasCheckBox, "antiAliasCheckBox");
			this.antiAliasCheckBox.Name = "antiAliasCheckBox";
			this.antiAliasCheckBox.UseVisualStyleBackColor = true;
			// 
			// defaultRendererButton
			// 
			resources.ApplyResources(this.defaultRendererButton, "defaultRendererButton");
			this.defaultRendererButton.Name = "defaultRendererButton";
			this.defaultRendererButton.UseVisualStyleBackColor = true;
			this.defaultRendererButton.Click += new System.EventHandler(this.defaultRendererButton_Click);
			// 
			// protocolHandlerButton
			// 
			resources.ApplyResources(this.protocolHandlerButton, "protocolHandlerButton");
			this.protocolHandlerButton.Name = "protocolHandlerButton";
			this.protocolHandlerButton.UseVisualStyleBackColor = true;
			this.protocolHandlerButton.Click += new System.EventHandler(this.protocolHandlerButton_Click);
			// 
			// protocolHandlerStatusLabel
			// 
			resources.ApplyResources(this.protocolHandlerStatusLabel, "protocolHandlerStatusLabel");
			this.protocolHandlerStatusLabel.Name = "protocolHandlerStatusLabel";
			// 
			// showDevelopmentMenuCheckBox
			// 
			resources.ApplyResources(this.showDevelopmentMenuCheckBox, "showDevelopmentMenuCheckBox");
			this.showDevelopmentMenuCheckBox.Name = "showDevelopmentMenuCheckBox";
			this.showDevelopmentMenuCheckBox.UseVisualStyleBackColor = true;
			// 
			// asteriscExplanationLabel
			// 
			resources.ApplyResources(this.asteriscExplanationLabel, "asteriscExplanationLabel");
			this.asteriscExplanationLabel.Name = "asteriscExplanationLabel";
			// 
			// skiaCheckBox
			// 
			resources.ApplyResources(this.skiaCheckBox, "skiaCheckBox");
			this.skiaCheckBox.Name = "skiaCheckBox";
			this.skiaCheckBox.UseVisualStyleBackColor = true;
			this.skiaCheckBox.CheckedChanged += new System.EventHandler(this.SkiaCheckBoxCheckedChanged);
			// 
			// labelWithDivider1
			// 
			resources.ApplyResources(this.labelWithDivider1, "labelWithDivider1");
			this.labelWithDivider1.Name = "labelWithDivider1";
			// 
			// developmentDivider
			// 
			resources.ApplyResources(this.developmentDivider, "developmentDivider");
			this.developmentDivider.Name = "developmentDivider";
			// 
			// protocolHandlerDivider
			// 
			resources.ApplyResources(this.protocolHandlerDivider, "protocolHandlerDivider");
			this.protocolHandlerDivider.Name = "protocolHandlerDivider";
			// 
			// performanceDivider
			// 
			resources.ApplyResources(this.performanceDivider, "performanceDivider");
			this.performanceDivider.Name = "performanceDivider";
			// 
			// ApplicationPreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.skiaCheckBox);
			this.Controls.Add(this.labelWithDivider1);
			this.Controls.Add(this.asteriscExplanationLabel);
			this.Controls.Add(this.showDevelopmentMenuCheckBox);
			this.Controls.Add(this.developmentDivider);
			this.Controls.Add(this.protocolHandlerDivider);
			this.Controls.Add(this.protocolHandlerStatusLabel);
			this.Controls.Add(this.protocolHandlerButton);
			this.Controls.Add(this.defaultRendererButton);
			this.Controls.Add(this.antiAliasCheckBox);
			this.Controls.Add(this.performanceDivider);
			this.Controls.Add(this.hardwareAccelerationCheckBox);
			this.Controls.Add(this.languageComboBox);
			this.Controls.Add(this.languageLabel);
			this.Name = "ApplicationPreferenceDialog";
			this.Validated += new System.EventHandler(this.ApplicationPreferenceDialog_Validated);
			this.ResumeLayout(false);
			this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Language list entry. Equality and hashing use only the culture Id, while sorting puts
        /// en-US first (compared case-insensitively) and orders the rest by display Name in the
        /// current culture.
        /// </summary>
        private class DisplayItem : IComparable<DisplayItem>, IEquatable<DisplayItem>
        {
            private readonly string id;
            private readonly string name;
            private readonly bool availableLocally;

            public DisplayItem(string id, string name, bool availableLocally)
            {
                this.id = id;
                this.name = name;
                this.availableLocally = availableLocally;
            }

            public string Id
            {
                get { return this.id; }
            }

            public string Name
            {
                get { return this.name; }
            }

            public bool AvailableLocally
            {
                get { return this.availableLocally; }
            }

            #region Overrides

            public override string ToString()
            {
                // Joins the name with either an empty string or an asterisk, so "French *" marks a
                // culture that is not on disk and "German " (with a trailing space) marks an
                // installed one.
                return String.Join(" ",
                    new[]
                    {
                        name,
                        availableLocally ? String.Empty : "*"
                    });
            }

            #endregion Overrides

            #region IComparable<DisplayItem> Members

            /// <summary>
            /// Example: en-US against any other id returns -1 whatever the names; two non-en-US
            /// items fall back to Name order. A null other is rejected by ValidateArgumentNotNull.
            /// </summary>
            public int CompareTo(DisplayItem other)
            {
                Robustness.ValidateArgumentNotNull("other", other);
                bool isThisEnUs = (0 == string.Compare("en-us", id, StringComparison.InvariantCultureIgnoreCase));
                bool isOtherEnUs = (0 == string.Compare("en-us", other.id, StringComparison.InvariantCultureIgnoreCase));

                if (isThisEnUs && !isOtherEnUs)
                {
                    return -1;
                }
                if (isOtherEnUs && !isThisEnUs)
                {
                    return 1;
                }
                return string.Compare(Name, other.Name, StringComparison.CurrentCulture);
            }

            #endregion

            #region IEquatable<DisplayItem> Members

            public bool Equals(DisplayItem other)
            {
                if (other == null)
                {
                    return false;
                }
                // No operator is overloaded, so this is a reference check that short-cuts the id
                // comparison.
                if (this == other)
                {
                    return true;
                }
                return id == other.id;
            }

            #endregion

            #region Overrides

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this == obj)
                {
                    return true;
                }
                // Requires the exact runtime type, so an object of any other type is never equal
                // even if it carries the same id.
                if (obj.GetType() != GetType())
                {
                    return false;
                }
                return Equals((DisplayItem)obj);
            }

            /// <summary>
            /// Matches Equals, which compares only id; a null id hashes to 0.
            /// </summary>
            public override int GetHashCode()
            {
                if (id == null)
                {
                    return 0;
                }
                return id.GetHashCode();
            }

            #endregion
        }
    }
}
