/*
 * Shows one DataFunctionPreferences object in controls, edits it, and forwards the result to the
 * running application. The constructor stores the preferences and service provider and then calls
 * UpdateControls, which copies each stored value into its control and sets which controls are
 * enabled. The CheckedChanged handlers keep that enabled state in step while the user edits. When
 * the control raises Validated, the values go back into the preferences and then into the
 * DataFunctionSettings service, and a registered LocalPythonProcessService is told about the
 * change.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Data functions preference dialog
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
    internal partial class DataFunctionsPreferenceDialog : UserControl, IPreferenceDialog
    {
		/// <summary>
		/// Returned unchanged by HelpTopicId.
		/// </summary>
		private const string HelpTopicIdConst = "309028";
        private readonly DataFunctionPreferences preferences;
	    /// <summary>
	    /// Queried by UpdateControls for the local engine manager, and by the Validated handler for
	    /// DataFunctionSettings and LocalPythonProcessService.
	    /// </summary>
	    private readonly IServiceProvider serviceProvider;

        /// <summary>
        /// Construct a DataFunctionsPreferenceDialog to view and edit the indicated preferences
        /// </summary>
        public DataFunctionsPreferenceDialog(DataFunctionPreferences preferences, IServiceProvider serviceProvider)
            : this()
        {
			// This check runs before the preferences field is assigned, because UpdateControls
			// reads that field.
			Robustness.ValidateArgumentNotNull("preferences", preferences);

            this.preferences = preferences;
		    this.serviceProvider = serviceProvider;

            // Runs last because it needs both fields set and the controls already built by the
            // chained constructor.
            UpdateControls();
        }

        /// <summary>
        /// Builds the controls; the public constructor chains here through this() so the controls
        /// exist before UpdateControls runs.
        /// </summary>
        private DataFunctionsPreferenceDialog()
        {
            this.InitializeComponent();
        }

		/// <summary>
		/// Returns the help topic identity
		/// </summary>
		public string HelpTopicId
		{
			get { return HelpTopicIdConst; }
		}

        /// <summary>
        /// Resets the related preferences values to their default values.
        /// </summary>
        public void Reset()
        {
            // Each named preference is reset in the preferences object right away, not when
            // Validated fires; the controls are then refreshed to show the defaults.
            this.preferences.Reset("EnableDebug");
            this.preferences.Reset("ShowFxIconInVisualizations");
            this.preferences.Reset("DefaultCustomServerURL");
            this.preferences.Reset("UseDefaultServerURL");
			this.preferences.Reset("UseLocalEngine");
            this.preferences.Reset("AllowLocalDefaultPythonIfAvailable");
            this.preferences.Reset("UseDefaultPythonEngine");
            this.preferences.Reset("CustomPythonFilename");
            this.preferences.Reset("LocalPythonHotSpares");
            this.preferences.Reset("LocalPythonNoOfDefaultHotSpares");
            this.preferences.Reset("LocalPythonNoOfPackageSpecificHotSpares");
            this.preferences.Reset("LocalPythonHotSpareTimeOutInSecond");

            this.UpdateControls();
        }

	    /// <summary>
	    /// The engine counts as installed when the service provider returns any object for
	    /// Constants.DALDATRO_MGR_TYPE.
	    /// </summary>
	    private static bool IsLocalDALDATROEngineInstalled(IServiceProvider serviceProvider)
	    {
		    return serviceProvider.GetService(Constants.DALDATRO_MGR_TYPE) != null;
	    }

	    private void UpdateControls()
        {
			this.EnableDebugCheckbox.Checked = this.preferences.EnableDebug;
            this.ShowFxIconCheckBox.Checked = this.preferences.ShowFxIconInVisualizations;
			this.CustomServerURLTextBox.Text = this.preferences.CustomServerURL;

			// Both radio buttons are set explicitly, so neither keeps a stale checked state from
			// an earlier load.
			if (this.preferences.UseDefaultServerURL)
			{
			    this.UseDefaultServerRadioButton.Checked = true;
			    this.CustomServerURLRadioButton.Checked = false;
			}
			else
			{
			    this.UseDefaultServerRadioButton.Checked = false;
			    this.CustomServerURLRadioButton.Checked = true;
			}

		    // Without the engine the box is disabled and unchecked even if UseLocalEngine is true,
		    // so saving in that state stores false.
		    this.useLocalDaldatroCheckBox.Enabled = IsLocalDALDATROEngineInstalled(this.serviceProvider);
		    this.useLocalDaldatroCheckBox.Checked = this.preferences.UseLocalEngine && IsLocalDALDATROEngineInstalled(this.serviceProvider);

            // update python settings.
            this.pythonFilenameTextbox.Text = this.preferences.CustomPythonFilename;
		    // Two stored flags map to three layouts. AllowLocalDefaultPythonIfAvailable only
		    // matters when UseDefaultPythonEngine is true.
		    var allowLocalDefault = this.preferences.AllowLocalDefaultPythonIfAvailable;
		    var defaultPython = this.preferences.UseDefaultPythonEngine;

		    // Default engine with local use disallowed. The panel is disabled, and its inner radio
		    // shows explicit executable only when a non-blank custom filename is stored.
		    if (defaultPython && !allowLocalDefault)
		    {
		        pythonDisallowLocal.Checked = true;
		        pythonAllowLocal.Checked = false;
		        pythonUseDefault.Checked = string.IsNullOrWhiteSpace(this.preferences.CustomPythonFilename);
		        pythonExplicitExecutable.Checked = !pythonUseDefault.Checked;
		        pythonFilenameTextbox.Enabled = !pythonUseDefault.Checked;
                pythonLocalSettingsPanel.Enabled = false;
		    }
		    else if (defaultPython && allowLocalDefault)
		    {
		        // Default engine with local use allowed: the default radio is selected and the
		        // filename box is locked.
		        pythonDisallowLocal.Checked = false;
		        pythonAllowLocal.Checked = true;
		        pythonUseDefault.Checked = true;
		        pythonExplicitExecutable.Checked = false;
		        pythonFilenameTextbox.Enabled = false;
                pythonLocalSettingsPanel.Enabled = true;
		    }
		    else
		    {
		        // UseDefaultPythonEngine false: explicit executable is selected and the filename
		        // box is editable, whatever AllowLocal holds.
		        pythonDisallowLocal.Checked = false;
		        pythonAllowLocal.Checked = true;
		        pythonUseDefault.Checked = false;
		        pythonExplicitExecutable.Checked = true;
		        pythonFilenameTextbox.Enabled = true;
                pythonLocalSettingsPanel.Enabled = true;
		    }

            // Same enabling logic as PythonUseHotSpares_CheckedChanged; change both together.
            var hotSparesEnabled = this.preferences.PythonHotSpares;
            this.pythonUseHotSpares.Checked = hotSparesEnabled;
            this.pythonNoOfDefaultHotSparesLabel.Enabled = hotSparesEnabled;
            this.pythonNoOfDefaultHotSpares.Enabled = hotSparesEnabled;
            this.pythonNoOfSpecificHotSparesLabel.Enabled = hotSparesEnabled;
            this.pythonNoOfSpecificHotSpares.Enabled = hotSparesEnabled;
            this.pythonHotSparesTimeOutLabel.Enabled = hotSparesEnabled;
            this.pythonHotSparesTimeOut.Enabled = hotSparesEnabled;

            // NumericUpDown throws if Value falls outside its range, so stored counts must be 1 to
            // 10 and the timeout 15 to 7200 seconds.
            this.pythonNoOfDefaultHotSpares.Value = preferences.PythonNoOfDefaultHotSpares;
            this.pythonNoOfSpecificHotSpares.Value = preferences.PythonNoOfPackageSpecificHotSpares;
            this.pythonHotSparesTimeOut.Value = preferences.PythonHotSpareTimeOutInSecond;
		}

	    /// <summary>
	    /// Wired only to the default-server radio; the custom radio in the same group box flips
	    /// with it, so one handler covers both.
	    /// </summary>
	    private void UseDefaultServerRadioButton_CheckedChanged(object sender, System.EventArgs e)
	    {
            this.CustomServerURLTextBox.Enabled = !this.UseDefaultServerRadioButton.Checked;
	    }

	    /// <summary>
	    /// Wired to pythonUseDefault's CheckedChanged; the filename box is editable only while the
	    /// explicit-executable radio is checked.
	    /// </summary>
	    private void UseDefaultPythonRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            this.pythonFilenameTextbox.Enabled = pythonExplicitExecutable.Checked;
        }

        /// <summary>
        /// This handler and PythonAllowLocal_CheckedChanged set the same panel; while exactly one
        /// of the two radios is checked, they agree.
        /// </summary>
        private void PythonDisallowLocal_CheckedChanged(object sender, System.EventArgs e)
        {
            this.pythonLocalSettingsPanel.Enabled = !this.pythonDisallowLocal.Checked;
        }

        private void PythonAllowLocal_CheckedChanged(object sender, System.EventArgs e)
        {
            this.pythonLocalSettingsPanel.Enabled = this.pythonAllowLocal.Checked;
        }

        /// <summary>
        /// Enables or disables the three hot-spare labels and inputs together.
        /// </summary>
        private void PythonUseHotSpares_CheckedChanged(object sender, System.EventArgs e)
        {
            var hotSparesEnabled = this.pythonUseHotSpares.Checked;
            this.pythonNoOfDefaultHotSparesLabel.Enabled = hotSparesEnabled;
            this.pythonNoOfDefaultHotSpares.Enabled = hotSparesEnabled;
            this.pythonNoOfSpecificHotSparesLabel.Enabled = hotSparesEnabled;
            this.pythonNoOfSpecificHotSpares.Enabled = hotSparesEnabled;
            this.pythonHotSparesTimeOutLabel.Enabled = hotSparesEnabled;
            this.pythonHotSparesTimeOut.Enabled = hotSparesEnabled;
        }

        /// <summary>
        /// Saves only when Validated fires, so the preferences stay unchanged until the control is
        /// validated.
        /// </summary>
        private void DataFunctionsPreferenceDialog_Validated(object sender, System.EventArgs e)
        {
            this.preferences.EnableDebug = this.EnableDebugCheckbox.Checked;
            this.preferences.ShowFxIconInVisualizations = this.ShowFxIconCheckBox.Checked;
            this.preferences.UseDefaultServerURL = this.UseDefaultServerRadioButton.Checked;
            this.preferences.CustomServerURL = this.CustomServerURLTextBox.Text;
            this.preferences.UseLocalEngine = this.useLocalDaldatroCheckBox.Checked;

            // Python settings
            if (this.pythonDisallowLocal.Checked)
            {
                // Disallow wins over the inner radio: default engine, local use off. Default radio
                // selected: both true. Explicit executable: only UseDefaultPythonEngine is set
                // false, and AllowLocal keeps its previous value.
                this.preferences.UseDefaultPythonEngine = true;
                this.preferences.AllowLocalDefaultPythonIfAvailable = false;
            }
            else if (this.pythonUseDefault.Checked)
            {
                this.preferences.UseDefaultPythonEngine = true;
                this.preferences.AllowLocalDefaultPythonIfAvailable = true;
            }
            else
            {
                this.preferences.UseDefaultPythonEngine = false;
            }

            // The filename is saved even when the default engine is chosen, so it reappears if the
            // user switches back to explicit.
            this.preferences.CustomPythonFilename = this.pythonFilenameTextbox.Text;
            this.preferences.PythonHotSpares = this.pythonUseHotSpares.Checked;
            // decimal.ToInt32 drops any fraction, so a value of 600.9 would be stored as 600.
            this.preferences.PythonNoOfDefaultHotSpares = decimal.ToInt32(this.pythonNoOfDefaultHotSpares.Value);
            this.preferences.PythonNoOfPackageSpecificHotSpares = decimal.ToInt32(this.pythonNoOfSpecificHotSpares.Value);
            this.preferences.PythonHotSpareTimeOutInSecond = decimal.ToInt32(this.pythonHotSparesTimeOut.Value);
 
            // Update the generic settings container.
			var genSettings = (DataFunctionSettings)this.serviceProvider.GetService(typeof(DataFunctionSettings));
			// The settings service is read back from the preferences just written, not from the
			// controls.
			genSettings.EnableDebugPrefset = this.preferences.EnableDebug;
            // With the default server selected, the custom URL is passed as null rather than as
            // the saved text.
            genSettings.CustomTSSSUrl = this.preferences.UseDefaultServerURL ? null : this.preferences.CustomServerURL;
			genSettings.UseLocalEnginePrefset = this.preferences.UseLocalEngine;

            // Update the python settings.
            genSettings.UseDefaultPythonEngine = this.preferences.UseDefaultPythonEngine;
            // AllowLocal may still hold an old value when UseDefaultPythonEngine is false.
            genSettings.AllowLocalDefaultPythonIfAvailable = this.preferences.AllowLocalDefaultPythonIfAvailable;
            // As with the server URL, the filename is passed as null whenever the default engine
            // is used.
            genSettings.CustomPythonFilename = this.preferences.UseDefaultPythonEngine ? null : this.preferences.CustomPythonFilename;
            genSettings.PythonHotSparesEnable = this.preferences.PythonHotSpares;
            genSettings.PythonNoOfDefaultHotSpares = this.preferences.PythonNoOfDefaultHotSpares;
            genSettings.PythonNoOfPackageSpecificHotSpares = this.preferences.PythonNoOfPackageSpecificHotSpares;
            genSettings.PythonHotSpareTimeOutInSeconds = this.preferences.PythonHotSpareTimeOutInSecond;

            // Update the python hotspare manager if it is activated.
            if (this.serviceProvider.GetService(typeof(LocalPythonProcessService)) is LocalPythonProcessService localPythonService)
            {
                // The argument is true when hot spares have been turned off.
                localPythonService.DataFunctionSettingsUpdated(!genSettings.PythonHotSparesEnable);
            }
        }
    }
}
