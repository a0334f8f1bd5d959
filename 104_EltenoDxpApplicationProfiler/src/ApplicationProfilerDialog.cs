/*
 * Binds a WinForms dialog to an ApplicationProfilerModel, which holds the profiling settings and
 * the list of input paths while the controls only mirror it. Each user edit flows one way: a
 * change handler writes the control's value into the model, then calls UpdateControls, which
 * copies every model value back into every control and recomputes which buttons are enabled.
 * Because UpdateControls itself assigns Text, Checked and Value, it raises those same change
 * events; the shared isUpdating flag makes the handlers return early so a refresh never writes
 * back into the model or recurses. File and folder pickers fill text boxes rather than the model,
 * so their result reaches the model through that text box's TextChanged handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Forms;
using Elteno.Dxp.Forms.Dialogs;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.ApplicationProfiler
{
    [DoNotUseOutsideAssembly]
    internal partial class ApplicationProfilerDialog : Form
    {
        /// <summary>
        /// Holds every setting shown in the dialog; controls are refreshed from it after each
        /// change rather than being read later as the source of values.
        /// </summary>
        private readonly ApplicationProfilerModel model;

        /// <summary>
        /// True only while UpdateControls is pushing model values into controls. Handlers test it
        /// to ignore the events those assignments raise; without it a refresh would write each
        /// value back into the model and call UpdateControls again, recursing.
        /// </summary>
        private bool isUpdating = false;

        public ApplicationProfilerDialog(ApplicationProfilerModel model)
        {
            this.model = model;

            // Must run before UpdateControls, because the control fields stay null until the
            // designer code creates them.
            InitializeComponent();

            // Initial refresh so the controls show the model's current state as soon as the dialog
            // is built.
            UpdateControls();
        }

        private void UpdateControls()
        {
            // Set before any control is touched so that every event raised during the refresh,
            // including SelectedIndexChanged from clearing the list, is ignored by the handlers.
            isUpdating = true;
            librarySearchToolStripMenuItem.Visible = false;
            waitForDebuggerCheckbox.Visible = false;
            try
            {
                tableOutputDirectoryTextBox.Text = model.TableOutputDirectory;
                prefixTextBox.Text = model.Prefix;

                // Remembers the current selection because the list is rebuilt from scratch below.
                // Matching uses the items' Equals and GetHashCode, so an input stays selected only
                // if the model returns an item equal to the one that was selected.
                HashSet<object> selectedItems = new HashSet<object>();
                foreach (var item in inputPathsListBox.SelectedItems)
                {
                    selectedItems.Add(item);
                }
                inputPathsListBox.SuspendLayout();
                inputPathsListBox.Items.Clear();
                List<object> itemsToSelect = new List<object>();
                // Rebuilds the list in model order; for example, if inputs A, B and C exist and B
                // was selected, all three are re-added and only B goes into itemsToSelect.
                foreach (var input in model.Inputs)
                {
                    inputPathsListBox.Items.Add(input);
                    if (selectedItems.Contains(input))
                    {
                        itemsToSelect.Add(input);
                    }
                }
                // Selection is restored after the loop, once every item exists in the list box.
                itemsToSelect.ForEach(item => inputPathsListBox.SelectedItems.Add(item));
                inputPathsListBox.ResumeLayout();

                optionsGroupBox.Enabled = true;
                // The deprecated-rendering box is the inverse of the new asynchronous API flag and
                // is usable only when original rendering is on. Example: render on and new API on
                // gives an unchecked, enabled box; render off greys it out whatever its state.
                optionRenderCheckBox.Checked = model.GetInputSettings.RenderOriginalVisualizations;
                optionsRenderDeprecatedCheckbox.Checked = !model.GetInputSettings.RenderOriginalVisualizationsUsingNewAsynchAPI;
                optionsRenderDeprecatedCheckbox.Enabled = model.GetInputSettings.RenderOriginalVisualizations;
                optionsInteractCheckBox.Checked = model.GetInputSettings.InteractWithVisualizations;
                optionsFilteringCheckBox.Checked = model.GetInputSettings.PerformFiltering;
                optionsBookmarksCheckBox.Checked = model.GetInputSettings.ApplyBookmarks;
                optionsRemoveRenameColumnsCheckBox.Checked = model.GetInputSettings.RemoveRenameColumns;
                optionsRemoveRenameTablesCheckBox.Checked = model.GetInputSettings.RemoveRenameTables;
                optionsNewVisualizationsCheckBox.Checked = model.GetInputSettings.CreateNewVisualizations;
                optionsSaveReloadCheckBox.Checked = model.GetInputSettings.SaveReload;
                allowDataFunctionScriptsCheckBox.Checked = model.GetInputSettings.AllowDataFunctionScriptsExecution;
                waitForDebuggerCheckbox.Checked = model.GetInputSettings.WaitForAttachedDebugger;
                // NumericUpDown throws if Value falls outside its Minimum and Maximum, so the
                // model's timeout must stay within 0 to 99999 and its thread count within 1 to 99
                // as set by the designer; the finally block still clears isUpdating if that
                // happens.
                timeoutNumericUpDown.Value = (decimal)model.GetInputSettings.TimeoutMinutes;
                maxTestThreadsNumericUpDown.Value = (decimal)model.GetInputSettings.MaxTestThreads;

                // A limit of 0 means no limit and shows the "all" caption; any other value is
                // formatted into the "max" caption, for example MaxFilterings 5 puts 5 into
                // PerformFilteringMax. The same rule applies to the three captions below.
                optionsFilteringCheckBox.Text = model.GetInputSettings.MaxFilterings == 0 ?
                    Properties.Resources.PerformFilteringAll :
                    Localization.Format(Properties.Resources.PerformFilteringMax, model.GetInputSettings.MaxFilterings);

                optionsBookmarksCheckBox.Text = model.GetInputSettings.MaxBookmarks == 0 ?
                    Properties.Resources.ApplyBookmarksAll :
                    Localization.Format(Properties.Resources.ApplyBookmarksMax, model.GetInputSettings.MaxBookmarks);

                optionsRemoveRenameColumnsCheckBox.Text = model.GetInputSettings.MaxRemoveRenameColumns == 0 ?
                    Properties.Resources.RemoveRenameColumnsAll :
                    Localization.Format(Properties.Resources.RemoveRenameColumnsMax, model.GetInputSettings.MaxRemoveRenameColumns);

                optionsRemoveRenameTablesCheckBox.Text = model.GetInputSettings.MaxRemoveRenameTables == 0 ?
                    Properties.Resources.RemoveRenameTablesAll :
                    Localization.Format(Properties.Resources.RemoveRenameTablesMax, model.GetInputSettings.MaxRemoveRenameTables);

                documentScriptTextBox.Text = model.GetInputSettings.DocumentScriptPath;
                documentOutputColumnsScriptTextBox.Text = model.GetInputSettings.DocumentOutputColumnsScriptPath;

                visualScriptTextBox.Text = model.GetInputSettings.VisualScriptPath;
                visualOutputColumnsScriptTextBox.Text = model.GetInputSettings.VisualOutputColumnsScriptPath;

                dataTableScriptTextBox.Text = model.GetInputSettings.DataTableScriptPath;
                dataTableOutputColumnsScriptTextBox.Text = model.GetInputSettings.DataTableOutputColumnsScriptPath;

                // Start and analysis buttons follow the model's own readiness checks, so they
                // change after any edit, run, load or reset that alters the model.
                startButton.Enabled = model.CanStart;
                showAnalysisButton.Enabled = model.CanCreateAnalysis;
                // Read after the selection is restored, so Remove is enabled only when at least
                // one surviving item is selected.
                removeButton.Enabled = inputPathsListBox.SelectedItems.Count != 0;
            }
            finally
            {
                isUpdating = false;
            }
        }

        private void TableOutputDirectoryButtonClick(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Only the text box is set here; its TextChanged handler then stores the path
                    // in the model and refreshes.
                    tableOutputDirectoryTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        private void StartButtonClick(object sender, EventArgs e)
        {
            // Refresh after the run so CanStart and CanCreateAnalysis reflect the model's state
            // once Run returns.
            model.Run();
            UpdateControls();
        }

        private void ShowAnalysisButtonClick(object sender, EventArgs e)
        {
            model.ShowAnalysis();
        }

        private void CloseButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Covers both typing and the folder picker above, since both change the text box; each
        /// keystroke updates the model and triggers a full refresh.
        /// </summary>
        private void TableOutputDirectoryChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            model.TableOutputDirectory = tableOutputDirectoryTextBox.Text;
            UpdateControls();
        }

        private void PrefixChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            model.Prefix = prefixTextBox.Text;
            UpdateControls();
        }

        private void RemoveButtonClick(object sender, EventArgs e)
        {
            // Every selected item must be an InputPathItem or the cast throws. The list box is not
            // changed inside the loop, because only UpdateControls rebuilds it, so enumerating
            // SelectedItems while removing from the model stays valid.
            foreach (ApplicationProfilerModel.InputPathItem item in inputPathsListBox.SelectedItems)
            {
                model.RemoveInput(item);
            }
            UpdateControls();
        }

        /// <summary>
        /// Refreshes only to re-evaluate the Remove button; selection changes made by
        /// UpdateControls itself are ignored through isUpdating.
        /// </summary>
        private void InputPathsListBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            UpdateControls();
        }

        /// <summary>
        /// Each option handler below follows the same pattern: ignore refresh-driven events, copy
        /// one control value into the input settings, then refresh so dependent controls, such as
        /// the deprecated-rendering box, follow.
        /// </summary>
        private void OptionsSaveReloadCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            model.GetInputSettings.SaveReload = optionsSaveReloadCheckBox.Checked;
            UpdateControls();
        }

        private void OptionsBookmarksCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            model.GetInputSettings.ApplyBookmarks = optionsBookmarksCheckBox.Checked;
            UpdateControls();
        }

        private void OptionsNewVisualizationsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            model.GetInputSettings.CreateNewVisualizations = optionsNewVisualizationsCheckBox.Checked;
            UpdateControls();
        }

        private void OptionRenderCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            // Turning rendering off also disables the deprecated-rendering box on the next
            // refresh, although its stored value is kept.
            model.GetInputSettings.RenderOriginalVisualizations = optionRenderCheckBox.Checked;
            UpdateControls();
        }

        private void OptionsRenderDeprecatedCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            // Inverted on purpose to match UpdateControls: checking "deprecated" sets the new
            // asynchronous API flag to false.
            model.GetInputSettings.RenderOriginalVisualizationsUsingNewAsynchAPI = !optionsRenderDeprecatedCheckbox.Checked;
            UpdateControls();
        }

        private void OptionsInteractCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            model.GetInputSettings.InteractWithVisualizations = optionsInteractCheckBox.Checked;
            UpdateControls();
        }

        private void OptionsRemoveRenameColumnsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            model.GetInputSettings.RemoveRenameColumns = optionsRemoveRenameColumnsCheckBox.Checked;
            UpdateControls();
        }

        private void TimeoutNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            // The decimal Value is converted with a cast, which drops any fractional part.
            model.GetInputSettings.TimeoutMinutes = (int)timeoutNumericUpDown.Value;
            UpdateControls();
        }

        private void OptionsFilteringCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            model.GetInputSettings.PerformFiltering = optionsFilteringCheckBox.Checked;
            UpdateControls();
        }

        private void OptionsRemoveRenameTablesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            model.GetInputSettings.RemoveRenameTables = optionsRemoveRenameTablesCheckBox.Checked;
            UpdateControls();
        }

        private void DocumentScriptButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Multiselect = false;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The picked file reaches the model through DocumentScriptTextBox_TextChanged;
                    // a cancelled picker leaves text and model unchanged. The other script buttons
                    // work the same way with their own text boxes.
                    documentScriptTextBox.Text = dialog.FileName;
                }
            }
        }

        private void DocumentOutputColumnsScriptButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Multiselect = false;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    documentOutputColumnsScriptTextBox.Text = dialog.FileName;
                }
            }
        }

        private void DocumentScriptTextBox_TextChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            // Script paths are stored exactly as typed, including empty or partial text, since
            // TextChanged fires on every edit.
            model.GetInputSettings.DocumentScriptPath = documentScriptTextBox.Text;
            UpdateControls();
        }

        private void DocumentOutputColumnsScriptTextBox_TextChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            model.GetInputSettings.DocumentOutputColumnsScriptPath = documentOutputColumnsScriptTextBox.Text;
            UpdateControls();
        }

        private void VisualScriptTextBox_TextChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            model.GetInputSettings.VisualScriptPath = visualScriptTextBox.Text;
            UpdateControls();
        }

        private void VisualOutputColumnsScriptTextBox_TextChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            model.GetInputSettings.VisualOutputColumnsScriptPath = visualOutputColumnsScriptTextBox.Text;
            UpdateControls();
        }

        private void VisualScriptButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Multiselect = false;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    visualScriptTextBox.Text = dialog.FileName;
                }
            }
        }

        private void VisualOutputColumnsScriptButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Multiselect = false;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    visualOutputColumnsScriptTextBox.Text = dialog.FileName;
                }
            }
        }

        private void DataTableScriptTextBox_TextChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            model.GetInputSettings.DataTableScriptPath = dataTableScriptTextBox.Text;
            UpdateControls();
        }

        private void DataTableOutputColumnsScriptTextBox_TextChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            model.GetInputSettings.DataTableOutputColumnsScriptPath = dataTableOutputColumnsScriptTextBox.Text;
            UpdateControls();
        }

        private void DataTableScriptButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Multiselect = false;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    dataTableScriptTextBox.Text = dialog.FileName;
                }
            }
        }

        private void DataTableOutputColumnsScriptButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Multiselect = false;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    dataTableOutputColumnsScriptTextBox.Text = dialog.FileName;
                }
            }
        }

        private void MaxTestThreadsNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            // Designer range 1 to 99 keeps the stored thread count at least 1.
            model.GetInputSettings.MaxTestThreads = (int)maxTestThreadsNumericUpDown.Value;
            UpdateControls();
        }

        private void LoadConfigurationToolStripButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // Filter strings take the form "description|pattern", so the resource text is the
                // label and only .xml files are listed.
                dialog.Filter = Properties.Resources.ApplicationProfilerDialog_FileType_ConfigurationXML + "|*.xml";
                dialog.FilterIndex = 1;
                dialog.DefaultExt = "xml";
                dialog.Multiselect = false;
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Loading and applying happen only on OK; any exception from Load or
                    // ApplyConfiguration propagates out of this handler.
                    ApplicationProfilerModel.Configuration newConfig = ApplicationProfilerModel.Configuration.Load(dialog.FileName);
                    model.ApplyConfiguration(newConfig);
                }
            }
            // Runs whether or not a file was chosen, so the dialog always matches the model
            // afterwards.
            UpdateControls();
        }

        private void SaveConfigurationToolStripButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = Properties.Resources.ApplicationProfilerDialog_FileType_ConfigurationXML + "|*.xml";
                dialog.FilterIndex = 1;
                dialog.AddExtension = true;
                dialog.DefaultExt = "xml";

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Saves a copy of the configuration obtained from the model rather than
                    // writing the model's own configuration object.
                    model.GetClonedConfiguration().Save(dialog.FileName);
                }
            }
            UpdateControls();
        }

        private void ResetConfigurationToolStripButton_Click(object sender, EventArgs e)
        {
            // The refresh after Reset copies whatever defaults the model restores into every
            // control.
            model.Reset();
            UpdateControls();
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            // The position is relative to the button: x 0 and y equal to its height place the
            // menu's top left corner just under the button's bottom left corner.
            addContextMenuStrip.Show(addButton, 0, addButton.Size.Height);
            addContextMenuStrip.Focus();
        }

        private void LocalFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    model.AddLocalFolderInput(dialog.SelectedPath);
                    UpdateControls();
                }
            }
        }

        private void LocalFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = Properties.Resources.ApplicationProfilerDialog_FileType_DXP + "|*.dxp";
                dialog.FilterIndex = 1;
                dialog.DefaultExt = "dxp";
                // Several .dxp files can be picked at once; each is added as its own input in the
                // order FileNames returns them.
                dialog.Multiselect = true;
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (var fileName in dialog.FileNames)
                    {
                        model.AddLocalFileInput(fileName);
                    }
                    UpdateControls();
                }
            }
        }

        private void LibrarySearchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Adds a library search input with the pattern "*"; this menu item is hidden on every
            // refresh.
            model.AddLibrarySearchInput("*");
            UpdateControls();
        }

        private void LibraryFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var dialog = new LibraryBrowserDialog();
            dialog.SetItemTypeFilter(LibraryItemType.Folder);
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return; // Cancelled
            }

            // A whitespace-only path is treated as no selection, and the method returns without
            // adding or refreshing.
            if (string.IsNullOrWhiteSpace(dialog.SelectedItem.Path))
            {
                return; // No folder selected
            }

            // Both the library path and the item Id are passed so the model can identify the
            // folder.
            model.AddLibraryFolderInput(dialog.SelectedItem.Path, dialog.SelectedItem.Id);
            UpdateControls();
        }

        private void LibraryFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var dialog = new LibraryBrowserDialog();
            // Same flow as the folder case, but the browser is restricted to analysis items.
            dialog.SetItemTypeFilter(LibraryItemType.Analysis);
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return; // Cancelled
            }

            if (string.IsNullOrWhiteSpace(dialog.SelectedItem.Path))
            {
                return; // No analysis selected
            }

            model.AddLibraryFileInput(dialog.SelectedItem.Path, dialog.SelectedItem.Id);
            UpdateControls();
        }

        private void FilteringEditLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The limit dialog starts from the current limit and its prompt text; only OK stores
            // the new value, where 0 means no limit as shown by the captions in UpdateControls.
            // The bookmark, column and table links below use the same flow with their own limit.
            using (var dialog = new ApplicationProfilerEditLimitDialog(model.GetInputSettings.MaxFilterings, Properties.Resources.LimitMaxFiltersText))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    model.GetInputSettings.MaxFilterings = dialog.Limit;
                }
            }
            // Refreshes even on cancel so the caption always matches the stored limit.
            UpdateControls();
        }

        private void BookmarksEditLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (var dialog = new ApplicationProfilerEditLimitDialog(model.GetInputSettings.MaxBookmarks, Properties.Resources.LimitMaxBookmarksText))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    model.GetInputSettings.MaxBookmarks = dialog.Limit;
                }
            }
            UpdateControls();
        }

        private void ColumnsEditLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (var dialog = new ApplicationProfilerEditLimitDialog(model.GetInputSettings.MaxRemoveRenameColumns, Properties.Resources.LimitMaxColumnsText))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    model.GetInputSettings.MaxRemoveRenameColumns = dialog.Limit;
                }
            }
            UpdateControls();
        }

        private void TablesEditLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (var dialog = new ApplicationProfilerEditLimitDialog(model.GetInputSettings.MaxRemoveRenameTables, Properties.Resources.LimitMaxTablesText))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    model.GetInputSettings.MaxRemoveRenameTables = dialog.Limit;
                }
            }
            UpdateControls();
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Uses the help namespace, navigator and keyword that InitializeComponent loaded from
            // resources for this form.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void AllowDataFunctionScriptsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            // Stored in the input settings like the other options, so it is saved with the
            // configuration and restored by load or reset.
            model.GetInputSettings.AllowDataFunctionScriptsExecution = allowDataFunctionScriptsCheckBox.Checked;
            UpdateControls();
        }

        private void WaitForDebuggerCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            // UpdateControls hides this checkbox on every refresh, yet its value is still loaded
            // from and written to WaitForAttachedDebugger.
            model.GetInputSettings.WaitForAttachedDebugger = waitForDebuggerCheckbox.Checked;
            UpdateControls();
        }
    }
}
