/*
 * Base dialog that edits an ExportSettings object. The protected constructor seeds it from the
 * cache for its settings type. OnLoad fills the scope list and copies each setting into its
 * control. OK copies the controls back through the virtual OnSaveSettings and stores the result in
 * the cache for the next dialog of that type.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    [DoNotUseOutsideAssembly]
    internal partial class ExportSettingsDialog : Form
    {
        /// <summary>
        /// Wraps a scope so the combo box shows its display name through ToString.
        /// </summary>
        private class ScopeDropDownItem
        {
            private readonly ExportScope scope;

            public ScopeDropDownItem(ExportScope scope)
            {
                this.scope = scope;
            }

            public ExportScope Scope
            {
                get { return this.scope; }
            }

            public override string ToString()
            {
                return ExportSettings.GetScopeDisplayName(this.scope);
            }
        }

        private readonly ExportSettings settings;

        /// <summary>
        /// Cached settings saved earlier for the same runtime type are applied onto the caller's
        /// object, so the caller's instance is changed in place.
        /// </summary>
        protected ExportSettingsDialog(ExportSettings settings, string helpTopicId) : this()
        {
            this.settings = settings;

            ExportSettings cachedSettings;
            if (ExportSettingsCache.Instance.TryGetSettings(settings.GetType(), out cachedSettings))
            {
                this.settings.ApplySettings(cachedSettings);
            }

            this.dxpHelpProvider1.SetHelpKeyword(this, helpTopicId);
        }

        /// <summary>
        /// Used by the designer and by the chained constructor; without settings, OnLoad leaves the
        /// controls unfilled.
        /// </summary>
        protected ExportSettingsDialog()
        {
            this.InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (this.settings == null)
            {
                return;
            }

            // The scope list comes first because selecting its index raises SelectedIndexChanged,
            // which sets the checkbox Enabled states. Access keys are fixed last, after all text
            // is in place.
            this.InitializeScopeComboBox();
            this.LoadSettings();
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
        }

        /// <summary>
        /// Derived dialogs override this to save extra fields. They can set DialogResult to
        /// something other than OK to skip the cache write in OkButton_Click.
        /// </summary>
        protected virtual void OnSaveSettings()
        {
            this.SaveSettings();
        }

        protected void HideDescriptionTextBox()
        {
            // Takes the row gap between the description and filter checkboxes. For example, tops
            // of 60 and 83 give 23, so each listed control moves up 23 and the form shrinks by 23.
            var deltaY = (this.filterSettingsCheckBox.Top - this.descriptionCheckBox.Top);
            this.descriptionCheckBox.Visible = false;
            this.filterSettingsCheckBox.Top -= deltaY;
            this.pageTitleCheckBox.Top -= deltaY;
            this.nonVisibleContentCheckBox.Top -= deltaY;
            this.annotationsCheckbox.Top -= deltaY;
            this.pageFooterCheckbox.Top -= deltaY;
            this.pageFooterTextbox.Top -= deltaY;
            this.optionsGroupBox.Top -= deltaY;
            this.Height -= deltaY;
        }

        private void InitializeScopeComboBox()
        {
            this.scopeComboBox.Items.Clear();
            var idx = -1;
            var counter = 0;
            // Adds one item per ExportScope value in Enum.GetValues order and remembers the
            // position that matches settings.Scope.
            foreach (ExportScope scope in Enum.GetValues(typeof(ExportScope)))
            {
                this.scopeComboBox.Items.Add(new ScopeDropDownItem(scope));
                if (this.settings.Scope == scope)
                {
                    idx = counter;
                }
                counter++;
            }

            // If no value matches, nothing is selected.
            if (idx > -1)
            {
                this.scopeComboBox.SelectedIndex = idx;
            }
        }

        private void LoadSettings()
        {
            this.filterSettingsCheckBox.Checked = this.settings.IncludeFilterSettings;
            this.nonVisibleContentCheckBox.Checked = this.settings.IncludeNonVisibleContent;
            this.pageTitleCheckBox.Checked = this.settings.IncludePageTitles;
            this.descriptionCheckBox.Checked = this.settings.IncludeVisualizationDescriptions;
            this.visualizationTitleCheckBox.Checked = this.settings.IncludeVisualizationTitles;
            this.annotationsCheckbox.Checked = this.settings.IncludeAnnotations;
            this.useEntirePageCheckBox.Checked = this.settings.UseEntirePage;
            this.pageFooterCheckbox.Checked = this.settings.IncludePageFooter;
            this.pageFooterTextbox.Text = this.settings.PageFooter;
            this.pageFooterTextbox.Enabled = this.pageFooterCheckbox.Checked;
        }

        /// <summary>
        /// Every control is copied back, including checkboxes disabled for the chosen scope.
        /// </summary>
        private void SaveSettings()
        {
            this.settings.Scope = ((ScopeDropDownItem) this.scopeComboBox.SelectedItem).Scope;
            this.settings.IncludeFilterSettings = this.filterSettingsCheckBox.Checked;
            this.settings.IncludeNonVisibleContent = this.nonVisibleContentCheckBox.Checked;
            this.settings.IncludePageTitles = this.pageTitleCheckBox.Checked;
            this.settings.IncludeVisualizationDescriptions = this.descriptionCheckBox.Checked;
            this.settings.IncludeVisualizationTitles = this.visualizationTitleCheckBox.Checked;
            this.settings.IncludeAnnotations = this.annotationsCheckbox.Checked;
            this.settings.UseEntirePage = this.useEntirePageCheckBox.Checked;
            this.settings.IncludePageFooter = this.pageFooterCheckbox.Checked;
            this.settings.PageFooter = this.pageFooterTextbox.Text;
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(this, this.dxpHelpProvider1.HelpNamespace,
                this.dxpHelpProvider1.GetHelpNavigator(this), this.dxpHelpProvider1.GetHelpKeyword(this));
        }

        /// <summary>
        /// Button.OnClick sets DialogResult to OK before Click is raised, so the cache is updated
        /// unless OnSaveSettings changed DialogResult.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            this.OnSaveSettings();
            if (this.DialogResult == DialogResult.OK)
            {
                ExportSettingsCache.Instance.SaveSettings(this.settings);
            }
        }

        private void ScopeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var scopeDropDownItem = (ScopeDropDownItem) this.scopeComboBox.SelectedItem;
            // OK is enabled only for scopes where export is possible.
            this.okButton.Enabled = ExportSettings.IsExportPossible(scopeDropDownItem.Scope);
            var enabledFeatures = ExportSettings.GetEnabledFeatures(scopeDropDownItem.Scope);
            // Each checkbox is enabled only when its flag is set in the scope's feature mask. For
            // example, a mask with IncludePageTitles but not UseEntirePage enables
            // pageTitleCheckBox and disables useEntirePageCheckBox. The page footer controls are
            // not gated by scope.
            this.visualizationTitleCheckBox.Enabled = (enabledFeatures & ExportFeatures.IncludeVisualizationTitles) ==
                                                      ExportFeatures.IncludeVisualizationTitles;
            this.annotationsCheckbox.Enabled = (enabledFeatures & ExportFeatures.IncludeAnnotations) ==
                                                      ExportFeatures.IncludeAnnotations;
            this.descriptionCheckBox.Enabled = (enabledFeatures & ExportFeatures.IncludeVisualizationDescriptions) ==
                                               ExportFeatures.IncludeVisualizationDescriptions;
            this.nonVisibleContentCheckBox.Enabled = (enabledFeatures & ExportFeatures.IncludeNonVisibleContent) ==
                                                     ExportFeatures.IncludeNonVisibleContent;
            this.useEntirePageCheckBox.Enabled = (enabledFeatures & ExportFeatures.UseEntirePage) ==
                                                 ExportFeatures.UseEntirePage;
            this.pageTitleCheckBox.Enabled = (enabledFeatures & ExportFeatures.IncludePageTitles) == ExportFeatures.IncludePageTitles;
            this.filterSettingsCheckBox.Enabled = (enabledFeatures & ExportFeatures.IncludeFilterSettings) ==
                                                  ExportFeatures.IncludeFilterSettings;
        }

        private void PageFooterCheckboxCheckedChanged(object sender, EventArgs e)
        {
            this.pageFooterTextbox.Enabled = this.pageFooterCheckbox.Checked;
        }
    }
}
