/*
 * A user-preferences page that edits visualization settings through WinForms controls.
 * Construction loads the stored preferences into the controls; some handlers write to the
 * preferences as soon as the user changes a control, while checkboxes, radio groups, fixed color
 * and legend limit are copied back only by Save, which also runs on Validated. Color scheme
 * choices go straight to the separate color scheme preferences object. Reset restores defaults and
 * reloads the controls. While the controls are filled, some SelectedIndexChanged handlers are
 * detached so that loading does not write back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{

    /// <summary>
    /// UI for the preference catagory "Visualization"
    /// </summary>
    [DoNotUseOutsideAssembly]
    [DesignTimeVisible(false)]
    internal partial class VisualizationPreferenceDialog : UserControl, IPreferenceDialog
    {
        /// <summary>
        /// Shared by the load, save and event handler paths; the handlers change it directly, not
        /// only through Save.
        /// </summary>
        private VisualizationPreferences preferences;
        private IServiceProvider serviceProvider;
        /// <summary>
        /// Holds the default categorical and continuous schemes; picker callbacks and Reset write
        /// to it directly.
        /// </summary>
        private ColorSchemePreferences colorSchemePreferences;

        private string helpTopicId = "309003";

        private VisualizationPreferenceDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new <see cref="Elteno.Dxp.Forms.Application.UserPreferences.VisualizationPreferenceDialog"/> instance.
        /// </summary>
        /// <exception cref="ArgumentNullException">if the argument is null</exception>
        public VisualizationPreferenceDialog(VisualizationPreferences preferences, ColorSchemePreferences colorSchemePreferences, IServiceProvider serviceProvider)
            : this()
        {
            // Checks every argument before any field is stored or control is filled, so a null
            // argument fails before the page shows anything.
            Robustness.ValidateArgumentNotNull("preferences", preferences);
            Robustness.ValidateArgumentNotNull("colorschemepreferences", colorSchemePreferences);
            Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);

            this.preferences = preferences;
            this.serviceProvider = serviceProvider;
            this.colorSchemePreferences = colorSchemePreferences;
            // These bounds replace the designer's 1 to 300. A NumericUpDown throws when its Value
            // is set outside Minimum to Maximum, so any stored legend value must lie within 1 to
            // 250.
            maxValuesPerLegendItemUpDown.Minimum = 1;
            maxValuesPerLegendItemUpDown.Maximum = 250;

            // Runs before UpdateUi, so the pickers are set up before the default scheme labels are
            // filled.
            InitColorSchemePickers();
            UpdateUi();
        }

        private void UpdateUi()
        {
            showTitleCheckBox.Checked = preferences.VisualizationTitlesVisible;
            showDescriptionCheckBox.Checked = preferences.VisualizationDescriptionsVisible;
            showGridlinesCheckBox.Checked = preferences.GridlinesVisible;

            // Each radio pair is set from one enum value; if the value is neither option, both
            // buttons stay unchecked.
            automaticZoom.Checked = preferences.AxesZoom == AxesZoom.Automatic;
            manualZoom.Checked = preferences.AxesZoom == AxesZoom.Manual;
            toolTipValueNames.Checked = preferences.TooltipFormat == TooltipFormat.ValueNames;
            toolTipVisualizationProperties.Checked = preferences.TooltipFormat == TooltipFormat.VisualizationProperties;

            fixedColorComboBox.Palette = ColorPalette.PaletteColors;
            fixedColorComboBox.Color = preferences.FixedColor;

            // The helpers below fill the legend, marking, coloring and aggregation sections.
            UpdateMaxValuesPerLegendItem();
            UpdateMarking();
            UpdateColoring();
            UpdateHeuristics();
        }

        private void UpdateMaxValuesPerLegendItem()
        {
            if (preferences.UseDefaultValueForMaxValuesPerLegendItem)
            {
                // Checking this button raises its CheckedChanged handler. That handler resets
                // MaxValuesPerLegendItem and disables the up-down.
                maxValuesPerLegendItemUseDefault.Checked = true;
                maxValuesPerLegendItemRadioButton.Checked = false;
            }
            else
            {
                maxValuesPerLegendItemUseDefault.Checked = false;
                maxValuesPerLegendItemRadioButton.Checked = true;
            }

            // The value must be within the 1 to 250 range set in the constructor.
            maxValuesPerLegendItemUpDown.Value = preferences.MaxValuesPerLegendItem;
        }

        private void UpdateMarking()
        {
            var behaviors = Enum.GetValues(typeof(LimitingMarkingsEmptyBehavior)).Cast<LimitingMarkingsEmptyBehavior>();
            // Detached so that clearing and refilling the items and setting SelectedIndex do not
            // write back to preferences.
            limitingMarkingsEmptyBehaviorComboBox.SelectedIndexChanged -= LimitingMarkingsEmptyBehaviorSelectedIndexChanged;
            limitingMarkingsEmptyBehaviorComboBox.Items.Clear();
            foreach (var behavior in behaviors)
            {
                // Items follow enum order, and only these three values get an entry, so item index
                // and enum value line up while the values are exactly these three, numbered 0, 1,
                // 2.
                switch (behavior)
                {
                    case LimitingMarkingsEmptyBehavior.ShowAll:
                        limitingMarkingsEmptyBehaviorComboBox.Items.Add(Properties.Resources.ShowAll);
                        break;
                    case LimitingMarkingsEmptyBehavior.ShowMessage:
                        limitingMarkingsEmptyBehaviorComboBox.Items.Add(Properties.Resources.ShowMessage);
                        break;
                    case LimitingMarkingsEmptyBehavior.ShowEmpty:
                        limitingMarkingsEmptyBehaviorComboBox.Items.Add(Properties.Resources.ShowEmpty);
                        break;
                }
            }

            limitingMarkingsEmptyBehaviorComboBox.SelectedIndex = (int)preferences.LimitingMarkingsEmptyBehavior;
            limitingMarkingsEmptyBehaviorComboBox.SelectedIndexChanged += LimitingMarkingsEmptyBehaviorSelectedIndexChanged;
            // The TextChanged handler stays attached, so this assignment writes the same text back
            // to preferences.
            limitingMarkingsEmptyMessageTextBox.Text = preferences.LimitingMarkingsEmptyMessage;
        }

        private void UpdateColoring()
        {
            // With no default scheme set, the read-only box is emptied rather than left with an
            // old name.
            categoricalDefaultColorSchemeLabel.Text = colorSchemePreferences.HasDefaultCategoricalScheme ? colorSchemePreferences.DefaultCategoricalColorScheme.DisplayName : string.Empty;
            continuousDefaultColorSchemeLabel.Text = colorSchemePreferences.HasDefaultContinuousScheme ? colorSchemePreferences.DefaultContinuousColorScheme.DisplayName : string.Empty;
        }

        private void UpdateHeuristics()
        {
            preferredAggregationMethodForNumericColumnsComboBox.SelectedIndexChanged -= PreferredAggregationMethodForNumericColumnsSelectedIndexChanged;

            // Names of the licensed aggregation methods that apply to integer data; the list order
            // gives the combo box order from index 1.
            var methods = serviceProvider.GetService<LicensedMethodRegistry>().
                FindAggregationMethods(DataType.Integer).Select(delegate(IPublicMethod m) { return m.Name; }).ToList();

            preferredAggregationMethodForNumericColumnsComboBox.Items.Clear();

            // Index 0 is always this entry, which stands for "no preferred method".
            preferredAggregationMethodForNumericColumnsComboBox.Items.Add(
                WebControlResources.DataOverview_PreferredAggregationMethod_UseDefaultHeuristics);

            foreach (var method in methods)
            {
                preferredAggregationMethodForNumericColumnsComboBox.Items.Add(method);
            }

            var savedValue = preferences.PreferredAggregationMethodForNumericColumns;

            if (string.IsNullOrEmpty(savedValue))
            {
                preferredAggregationMethodForNumericColumnsComboBox.SelectedIndex = 0;
            }
            else
            {
                // Entries are shifted by one for the default entry. With methods [Sum, Avg] and a
                // saved value Avg, IndexOf gives 1 and index 2 is chosen. A saved name that is no
                // longer listed gives -1 + 1 = 0, which selects the default entry.
                preferredAggregationMethodForNumericColumnsComboBox.SelectedIndex = methods.IndexOf(savedValue) + 1;
            }

            preferredAggregationMethodForNumericColumnsComboBox.SelectedIndexChanged += PreferredAggregationMethodForNumericColumnsSelectedIndexChanged;
        }

        /// <see cref="Elteno.Dxp.Forms.Application.UserPreferences.IPreferenceDialog.Save"/>
        public void Save()
        {
            preferences.VisualizationTitlesVisible = showTitleCheckBox.Checked;
            preferences.VisualizationDescriptionsVisible = showDescriptionCheckBox.Checked;
            preferences.GridlinesVisible = showGridlinesCheckBox.Checked;

            // Anything other than automatic is saved as Manual; likewise for the tooltip pair
            // below.
            if (automaticZoom.Checked) { preferences.AxesZoom = AxesZoom.Automatic; }
            else { preferences.AxesZoom = AxesZoom.Manual; }

            if (toolTipValueNames.Checked) { preferences.TooltipFormat = TooltipFormat.ValueNames; }
            else { preferences.TooltipFormat = TooltipFormat.VisualizationProperties; }

            preferences.FixedColor = fixedColorComboBox.Color;

            if (maxValuesPerLegendItemUseDefault.Checked)
            {
                // With the default chosen, the stored number is reset instead of taking the
                // up-down value.
                preferences.Reset("MaxValuesPerLegendItem");
                preferences.UseDefaultValueForMaxValuesPerLegendItem = true;
            }
            else
            {
                // The up-down is whole-numbered within 1 to 250, so the cast keeps the shown
                // value.
                preferences.MaxValuesPerLegendItem = (int)maxValuesPerLegendItemUpDown.Value;
                preferences.UseDefaultValueForMaxValuesPerLegendItem = false;
            }
        }

        private void VisualizationPreferenceDialog_Validated(object sender, EventArgs e)
        {
            // Losing validation commits the control values, so leaving the page saves without an
            // explicit Save call.
            Save();
        }

        private void InitColorSchemePickers()
        {
            AnalysisApplication analysisApplication = serviceProvider.GetService<AnalysisApplication>();
            // Without an AnalysisApplication service, neither picker is set up or given a
            // selection callback, so scheme choices then never reach colorSchemePreferences.
            if (analysisApplication != null)
            {
                // Initialize takes the modes a picker shows: the continuous picker shows gradient
                // and segment schemes, the categorical picker below only categorical ones.
                List<RuleMode> continuousColorModes = new List<RuleMode> { RuleMode.Gradient, RuleMode.Segment };
                continuousColorSchemePicker.Initialize(analysisApplication, null, continuousColorModes);

                List<RuleMode> categoricalColorModes = new List<RuleMode>(new RuleMode[] { RuleMode.Categorical });
                categoricalColorSchemePicker.Initialize(analysisApplication, null, categoricalColorModes);

                // Both pickers share one callback, which uses the sender argument to tell them
                // apart.
                continuousColorSchemePicker.SetSelectedSchemeDelegateImplementation = ColorPicker_SchemeSelected;
                categoricalColorSchemePicker.SetSelectedSchemeDelegateImplementation = ColorPicker_SchemeSelected;
            }
        }

        private void ColorPicker_SchemeSelected(ColorSchemeDefinition colorSchemeDefinition, object sender)
        {
            // A null definition is ignored, so it cannot clear a default scheme; only Reset does
            // that.
            if (colorSchemeDefinition != null)
            {
                var colorScheme = colorSchemeDefinition.ColorScheme;

                if (sender == continuousColorSchemePicker)
                {
                    colorSchemePreferences.DefaultContinuousColorScheme = colorScheme;
                }
                else if (sender == categoricalColorSchemePicker)
                {
                    colorSchemePreferences.DefaultCategoricalColorScheme = colorScheme;
                }

                // Refreshes the read-only name boxes so they show the scheme just chosen.
                UpdateColoring();
            }
        }

        /// <see cref="Elteno.Dxp.Forms.Application.UserPreferences.IPreferenceDialog.Reset"/>
        public void Reset()
        {
            // Each named preference returns to its default before UpdateUi reloads every control
            // from the reset values.
            preferences.Reset("AxesZoom");
            preferences.Reset("TooltipFormat");
            preferences.Reset("FixedColor");
            preferences.Reset("CategoricalColorScheme");
            preferences.Reset("ContinuousColorScheme");
            preferences.Reset("VisualizationTitlesVisible");
            preferences.Reset("GridlinesVisible");
            preferences.Reset("VisualizationDescriptionsVisible");
            preferences.Reset("LimitingMarkingsEmptyMessage");
            preferences.Reset("LimitingMarkingsEmptyBehavior");
            // Setting null clears the default schemes, so UpdateColoring then shows empty name
            // boxes.
            colorSchemePreferences.DefaultCategoricalColorScheme = null;
            colorSchemePreferences.DefaultContinuousColorScheme = null;
            preferences.Reset("MaxValuesPerLegendItem");
            preferences.Reset("UseDefaultValueForMaxValuesPerLegendItem");

            UpdateUi();
        }

        /// <see cref="Elteno.Dxp.Forms.Application.UserPreferences.IPreferenceDialog.HelpTopicId"/>
        public string HelpTopicId
        {
            // A fixed identifier from the field, the same for every instance.
            get { return helpTopicId; }
        }

        private void LimitingMarkingsEmptyBehaviorSelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is cast straight to the enum, so this relies on the order built in
            // UpdateMarking.
            preferences.LimitingMarkingsEmptyBehavior = (LimitingMarkingsEmptyBehavior)limitingMarkingsEmptyBehaviorComboBox.SelectedIndex;
        }

        private void LimitingMarkingsEmptyMessageTextChanged(object sender, EventArgs e)
        {
            preferences.LimitingMarkingsEmptyMessage = limitingMarkingsEmptyMessageTextBox.Text;
        }

        private void PreferredAggregationMethodForNumericColumnsSelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the default entry added in UpdateHeuristics; storing an empty string
            // makes the next load select it again.
            if (preferredAggregationMethodForNumericColumnsComboBox.SelectedIndex == 0)
            {
                // Use default settings.

                preferences.PreferredAggregationMethodForNumericColumns = string.Empty;
            } 
            else
            {
                // Items from index 1 are method names added as strings, so the cast holds.
                preferences.PreferredAggregationMethodForNumericColumns =
                    (string)preferredAggregationMethodForNumericColumnsComboBox.SelectedItem;
            }
        }

        private void UseDefaultLegendItemsCheckedChanged(object sender, EventArgs e)
        {
            // Runs on both check and uncheck. Choosing the specific-value button only enables the
            // up-down; the number is saved later by Save.
            maxValuesPerLegendItemUpDown.Enabled = !maxValuesPerLegendItemUseDefault.Checked;

            if (maxValuesPerLegendItemUseDefault.Checked)
            {
                // Shows the default value in the disabled up-down, so switching back to a specific
                // value starts from the default.
                preferences.Reset("MaxValuesPerLegendItem");
                maxValuesPerLegendItemUpDown.Value = preferences.MaxValuesPerLegendItem;
            }
        }
    }
}
