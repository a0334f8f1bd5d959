/*
 * Edits a FunctionDefinitionModel through a form: function name, description, caching flag, a
 * package value kept in the model's Settings, and two ordered lists of input and output
 * parameters. The constructor copies the model into the controls. From then on, each change
 * handler writes straight back into the model and calls NotifyChange. Each list row keeps its
 * parameter object in Tag. After every add, edit, remove or move, the matching model list is
 * cleared and rebuilt from the rows, so the on-screen order is the order the model keeps. New and
 * changed parameters come from InputArgumentDialog and OutputResultDialog, which are opened
 * modally with the model and either null or the existing parameter.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    /// <summary>
    /// Control for the 'Register External Function' that holds the UI and logical elements.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RRegisterFunctionControl : BaseRegisterFunctionControl
    {
        /// <summary>
        /// Key under which the package text is read from and written to
        /// FunctionDefinitionModel.Settings; UpdatePackageTextBox reads it and
        /// PackageTextBox_TextChanged writes it.
        /// </summary>
        private const string PackageKey = "package";

        /// <summary>
        /// Designer component container; Dispose releases it only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Builds the controls first, because InitializeComponent creates every control read below
        /// and wires their change handlers, then loads the model values into them.
        /// </summary>
        public RRegisterFunctionControl(FunctionDefinitionModel model)
            : base(model)
        {
            InitializeComponent();
            
            // Setting Text and Checked here fires the wired TextChanged and CheckedChanged
            // handlers whenever the value differs from the designer default, so those handlers
            // write the same value back into the model and call NotifyChange during construction.
            FunctionNameTextBox.Text = FunctionDefinitionModel.FunctionName;
            FunctionDescriptionTextBox.Text = FunctionDefinitionModel.Description;
            allowCachingCheckBox.Checked = FunctionDefinitionModel.AllowCaching;

            // The lists are filled before the button state is computed; right after filling
            // nothing is selected, so both Enable calls turn off Edit, Remove and both move
            // buttons on each tab.
            UpdatePackageTextBox();
            UpdateInputArgumentsListView();
            UpdateOutputResultListView();
            EnableInputArgsButtons();
            EnableOutputResultsButtons();
        }

        /// <summary>
        /// Required for Form visual inheritance
        /// </summary>
        private RRegisterFunctionControl()
        {
            // Designer-only path: creates the controls but loads no model values and wires nothing
            // beyond what InitializeComponent does.
            InitializeComponent();
        }

        /// <summary>
        /// Move the selected row(s) up or down
        /// </summary>
        /// <param name="upwards">Flag that denotes whether to move in upwards direction</param>
        /// <param name="parametersListView">The List View to sort</param>
        private static void MoveSelection(bool upwards, ListView parametersListView)
        {
            ListView listView = parametersListView;
            int itemsCount = listView.Items.Count;
            int selectedItemsCount = listView.SelectedItems.Count;

            // With an empty list or no selection there is nothing to move, and focus is left where
            // it was.
            if (itemsCount <= 0 || selectedItemsCount <= 0)
            {
                return;
            }

            // Takes a snapshot of the selected indices, because the loops below remove and
            // reinsert items, which changes the list view's live selection while iterating.
            int[] indices = new int[selectedItemsCount];
            listView.SelectedIndices.CopyTo(indices, 0);

            ListViewItem itemToMove = null;
            int newSelectedIndex = -1;
            // Moving up walks the indices in ascending order so an item never jumps over another
            // selected one; a row already at index 0 fails the guard and stays put. Example: rows
            // A,B,C,D with B (1) selected gives B,A,C,D and newSelectedIndex 0.
            if (upwards)
            {
                for (int i = 0; i < indices.Length; i++)
                {
                    int selectedIndex = indices[i];
                    if (selectedIndex - 1 >= 0)
                    {
                        itemToMove = listView.Items[selectedIndex];
                        listView.Items.RemoveAt(selectedIndex);
                        newSelectedIndex = selectedIndex - 1;
                        listView.Items.Insert(newSelectedIndex, itemToMove);
                    }
                }
            }
            else
            {
                // Moving down walks the indices from last to first for the same reason; the guard
                // keeps the last row in place. Example: three rows with index 2 selected moves
                // nothing, so newSelectedIndex stays -1.
                for (int i = indices.Length - 1; i >= 0; i--)
                {
                    int selectedIndex = indices[i];
                    if (selectedIndex + 1 < itemsCount)
                    {
                        itemToMove = listView.Items[selectedIndex];
                        listView.Items.RemoveAt(selectedIndex);
                        newSelectedIndex = selectedIndex + 1;
                        listView.Items.Insert(newSelectedIndex, itemToMove);
                    }
                }
            }

            // Only the final moved row's new position is selected, focused and scrolled to. With
            // MultiSelect off in the designer, that row is the single moved one. Selecting it
            // raises SelectedIndexChanged, which refreshes the move buttons for its new position.
            if (newSelectedIndex != -1 && parametersListView.Items.Count > newSelectedIndex)
            {
                ListViewItem item = parametersListView.Items[newSelectedIndex];
                if (item != null)
                {
                    item.Selected = true;
                    parametersListView.FocusedItem = item;
                }
            }

            if (newSelectedIndex != -1)
            {
                parametersListView.EnsureVisible(newSelectedIndex);
            }

            // Focus returns from the clicked button to the list view, even when nothing moved.
            parametersListView.Focus();
        }

        /// <summary>
        /// Create a ListViewItem from an InputParameter
        /// </summary>
        /// <param name="inputArgument">InputParameter to create a ListViewItem from</param>
        /// <returns>Returns a finished ListViewItem</returns>
        private static ListViewItem BuildListViewFromInputArgument(InputParameter inputArgument)
        {
            // Subitem strings are added in the order of the six input columns built by the
            // designer: name, display name, localized type, allowed data types, description,
            // required.
            var itemarr = new List<string>();

            if (inputArgument != null)
            {
                itemarr.Add(inputArgument.Name);
                itemarr.Add(inputArgument.DisplayName);
                itemarr.Add(ParameterTypeWrapper.GetLocalizedName(inputArgument.ParameterType));

                if (inputArgument.AllowedDataTypes != null)
                {
                    // Each allowed DataType is turned into text with ToString and joined with ",
                    // ", so two types appear as "A, B" and an empty collection gives an empty
                    // string.
                    List<DataType> allowTypes = new List<DataType>(inputArgument.AllowedDataTypes);
                    List<string> allowedNames = allowTypes.ConvertAll(o => o.ToString());
                    string returnTypes = string.Join(", ", allowedNames.ToArray());

                    itemarr.Add(returnTypes);
                }

                itemarr.Add(inputArgument.Description);
                // The Required column is the inverse of IsOptional: a non-optional argument shows
                // the localized Yes resource, and an optional one shows No.
                itemarr.Add(!inputArgument.IsOptional ? Elteno.Dxp.Forms.Properties.Resources.Yes : Elteno.Dxp.Forms.Properties.Resources.No);
            }

            // Tag holds the parameter object itself so UpdateInputArguments can rebuild the model
            // from the rows. A null argument gives a row with no text and a null Tag, which that
            // rebuild skips.
            return new ListViewItem(itemarr.ToArray())
            {
                Tag = inputArgument,
            };
        }

        /// <summary>
        /// Create a ListViewItem from an OutputResult
        /// </summary>
        /// <param name="outputResult">OutputResult to make ListViewItem from</param>
        /// <returns>Returns a finished ListViewItem</returns>
        private static ListViewItem BuildListViewFromOutputResult(OutputParameter outputResult)
        {
            // Four subitems in the order of the four output columns; as with inputs, the
            // OutputParameter rides in Tag and a null one yields an empty row with a null Tag.
            var itemarr = new List<string>();
            if (outputResult != null)
            {
                itemarr.Add(outputResult.Name);
                itemarr.Add(outputResult.DisplayName);
                itemarr.Add(ParameterTypeWrapper.GetLocalizedName(outputResult.ParameterType));
                itemarr.Add(outputResult.Description);
            }

            return new ListViewItem(itemarr.ToArray())
            {
                Tag = outputResult,
            };
        }

        /// <summary>
        /// Update the Package TextBox
        /// </summary>
        private void UpdatePackageTextBox()
        {
            // A missing key shows an empty box. Because the box is still empty at that point,
            // TextChanged does not fire, and the key is not written until the user types.
            PackageTextBox.Text = FunctionDefinitionModel.Settings.ContainsKey(PackageKey)
                               ? FunctionDefinitionModel.Settings[PackageKey]
                               : string.Empty;
        }

        /// <summary>
        /// Update the InputArguments ListView from the DataFunctionDefinition
        /// </summary>
        private void UpdateInputArgumentsListView()
        {
            // BeginUpdate and EndUpdate suspend redrawing while the rows are cleared and rebuilt
            // in the model's order.
            InputArgumentsListView.BeginUpdate();
            InputArgumentsListView.Items.Clear();

            foreach (var inputArgument in FunctionDefinitionModel.InputParameters)
            {
                var newItem = BuildListViewFromInputArgument(inputArgument);
                InputArgumentsListView.Items.Add(newItem);
            }

            InputArgumentsListView.EndUpdate();
        }

        /// <summary>
        /// Update the model from the InputArguments ListView
        /// </summary>
        private void UpdateInputArguments()
        {
            // Clears the model list and refills it from the rows in their displayed order, so a
            // move in the list view becomes a reorder in the model; rows whose Tag is null are
            // dropped.
            FunctionDefinitionModel.InputParameters.Clear();
            foreach (ListViewItem item in InputArgumentsListView.Items)
            {
                var argument = (InputParameter)item.Tag;

                if (argument != null)
                {
                    FunctionDefinitionModel.InputParameters.Add(argument);
                }
            }

            NotifyChange();
        }

        /// <summary>
        /// Update the model from the OutputResultsListView
        /// </summary>
        private void UpdateOutputResults()
        {
            // Same rebuild as for inputs: the model's output list is refilled from the rows in
            // display order, skipping null Tags.
            FunctionDefinitionModel.OutputParameters.Clear();

            foreach (ListViewItem item in OutputResultListView.Items)
            {
                var argument = (OutputParameter)item.Tag;
                if (argument != null)
                {
                    FunctionDefinitionModel.OutputParameters.Add(argument);
                }
            }

            NotifyChange();
        }

        /// <summary>
        /// Update the OutputResultsList from the DataFunctionDefinition
        /// </summary>
        private void UpdateOutputResultListView()
        {
            OutputResultListView.BeginUpdate();
            OutputResultListView.Items.Clear();

            foreach (var outputResult in FunctionDefinitionModel.OutputParameters)
            {
                var newItem = BuildListViewFromOutputResult(outputResult);
                OutputResultListView.Items.Add(newItem);
            }

            OutputResultListView.EndUpdate();
        }

        #region Events

        /// <summary>
        /// Event Handler for the InputArgument SelectedItemChanged event
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void InputArgumentsListView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            EnableInputArgsButtons();
        }

        /// <summary>
        /// Event handler for InputArgument MoveUp button
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void InputArgMoveUpButton_Click(object sender, System.EventArgs e)
        {
            MoveSelection(true, InputArgumentsListView);
            UpdateInputArguments();
        }

        /// <summary>
        /// Event Handler for InputArgument MoveDown button
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void InputArgMoveDown_Click(object sender, System.EventArgs e)
        {
            MoveSelection(false, InputArgumentsListView);
            UpdateInputArguments();
        }

        /// <summary>
        /// Enable or disable InputArgument buttons depending on current selection
        /// </summary>
        private void EnableInputArgsButtons()
        {
            // Button state follows the first selected index. Example with three rows: index 2
            // disables move-down (2+1 == 3), index 0 disables move-up, and a single row disables
            // both.
            if (InputArgumentsListView.SelectedItems.Count > 0)
            {
                RemoveInputArgumentButton.Enabled = true;
                InputArgMoveDown.Enabled = InputArgumentsListView.SelectedIndices[0] + 1 == InputArgumentsListView.Items.Count ? false : true;
                InputArgMoveUpButton.Enabled = InputArgumentsListView.SelectedIndices[0] == 0 ? false : true;
                RemoveInputArgumentButton.Enabled = true;
                EditInputArgumentButton.Enabled = true;
            }
            else
            {
                RemoveInputArgumentButton.Enabled = false;
                InputArgMoveDown.Enabled = false;
                InputArgMoveUpButton.Enabled = false;
                EditInputArgumentButton.Enabled = false;
            }
        }

        /// <summary>
        /// Enable or disable OutputResult buttons depending on current selection
        /// </summary>
        private void EnableOutputResultsButtons()
        {
            // Same selection rule as for input arguments, applied to the output list and its four
            // buttons.
            if (OutputResultListView.SelectedItems.Count > 0)
            {
                OutputResultRemoveButton.Enabled = true;
                OutputResultEditButton.Enabled = true;
                OutputArgMoveDown.Enabled = OutputResultListView.SelectedIndices[0] + 1 == OutputResultListView.Items.Count ? false : true;
                OutputArgMoveUpButton.Enabled = OutputResultListView.SelectedIndices[0] == 0 ? false : true;
            }
            else
            {
                OutputResultRemoveButton.Enabled = false;
                OutputResultEditButton.Enabled = false;
                OutputArgMoveDown.Enabled = false;
                OutputArgMoveUpButton.Enabled = false;
            }
        }

        /// <summary>
        /// Event Handler for InputArgument Add button.  Open AddInputArgumentDialog and Add to ListView.
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void AddInputArgumentButton_Click(object sender, System.EventArgs e)
        {
            // Passing null asks the dialog for a new argument, whereas EditInputArgument passes
            // the existing one. The using block disposes the dialog whichever way it closes.
            using (var dialog = new InputArgumentDialog(FunctionDefinitionModel, null))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // On OK the new row is appended at the end and the model is then rebuilt, so
                    // the new parameter becomes the last entry of InputParameters.
                    var newItem = BuildListViewFromInputArgument(dialog.InputArgument);
                    InputArgumentsListView.Items.Add(newItem);
                    if (newItem != null)
                    {
                        // Scrolls the list so the appended row is visible.
                        InputArgumentsListView.EnsureVisible(newItem.Index);
                    }

                    UpdateInputArguments();
                }
            }
        }

        /// <summary>
        /// Event Handler for the InputArgument Edit button
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void EditInputArgumentButton_Click(object sender, System.EventArgs e)
        {
            EditInputArgument();
        }

        /// <summary>
        /// Event handler for OutputResult Remove button
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void OutputResultRemoveButton_Click(object sender, System.EventArgs e)
        {
            // Removes only the first selected row, then selects the row above it, or the new first
            // row if the removed one was at index 0. Example with rows 0–3: removing 2 selects 1,
            // and removing 0 selects the former row 1, now at 0.
            if (OutputResultListView.SelectedItems.Count > 0)
            {
                ListView listView = OutputResultListView;

                int itemsCount = listView.Items.Count;
                int selectedItemsCount = listView.SelectedItems.Count;
                if (itemsCount <= 0 || selectedItemsCount <= 0)
                {
                    return;
                }

                int selectedIndex = listView.SelectedIndices[0];
                listView.Items.RemoveAt(selectedIndex);

                if (listView.Items.Count > 0)
                {
                    if (selectedIndex > 0)
                    {
                        listView.Items[selectedIndex - 1].Selected = true;
                    }
                    else
                    {
                        listView.Items[0].Selected = true;
                    }
                }
            }

            // The model's output list is rebuilt and NotifyChange is raised even when no row was
            // selected.
            UpdateOutputResults();
        }

        /// <summary>
        /// Event Handler for OutputResult Edit button
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void OutputResultEditButton_Click(object sender, System.EventArgs e)
        {
            EditOutputResult();
        }

        /// <summary>
        /// Event Handler for the OutputResult Add button
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void OutputResultAddButton_Click(object sender, System.EventArgs e)
        {
            // On OK the dialog's OutputResult is appended as the last row, and the model list is
            // rebuilt to include it at the end.
            using (var dialog = new OutputResultDialog(FunctionDefinitionModel, null))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    var newItem = BuildListViewFromOutputResult(dialog.OutputResult);
                    OutputResultListView.Items.Add(newItem);

                    UpdateOutputResults();
                }
            }
        }

        /// <summary>
        /// Event Handler for OutputResult ListView selection changed
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void OutputResultListView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            EnableOutputResultsButtons();
        }

        /// <summary>
        /// Edit InputArgument: Called by Edit button and double-click in ListView
        /// </summary>
        private void EditInputArgument()
        {
            ListView listView = InputArgumentsListView;

            int itemsCount = listView.Items.Count;
            int selectedItemsCount = listView.SelectedItems.Count;
            if (itemsCount <= 0 || selectedItemsCount <= 0)
            {
                return;
            }

            // The parameter in the first selected row is handed to the dialog for editing; a row
            // whose Tag is null is not opened.
            var selectedIndex = listView.SelectedIndices[0];
            var argument = (InputParameter)InputArgumentsListView.Items[selectedIndex].Tag;
            if (argument != null)
            {
                using (var dialog = new InputArgumentDialog(FunctionDefinitionModel, argument))
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        // The row at the same index is replaced with one built from whatever the
                        // dialog returns, and the model is rebuilt so that object keeps the same
                        // position. The fresh item is then focused and selected, since a newly
                        // built row starts unselected.
                        var item = InputArgumentsListView.Items[selectedIndex] = BuildListViewFromInputArgument(dialog.InputArgument);
                        UpdateInputArguments();
                        InputArgumentsListView.FocusedItem = item;
                        item.Selected = true;
                    }

                    // Focus returns to the list whether the dialog was confirmed or cancelled.
                    InputArgumentsListView.Focus();
                }
            }
        }

        /// <summary>
        /// Edit OutputResult. This is called when the 'Edit' button is clicked in the OutputResult Tab
        /// and also on double click on the ListView
        /// </summary>
        private void EditOutputResult()
        {
            ListView listView = OutputResultListView;
            int itemsCount = listView.Items.Count;
            int selectedItemsCount = listView.SelectedItems.Count;

            if (itemsCount <= 0 || selectedItemsCount <= 0)
            {
                return;
            }

            // Same edit flow as EditInputArgument, for outputs: first selected row, its Tag passed
            // to OutputResultDialog, and the row replaced in place on OK.
            var selectedIndex = listView.SelectedIndices[0];
            var argument = (OutputParameter)OutputResultListView.Items[selectedIndex].Tag;
            if (argument != null)
            {
                using (var dialog = new OutputResultDialog(FunctionDefinitionModel, argument))
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        var item = OutputResultListView.Items[selectedIndex] = BuildListViewFromOutputResult(dialog.OutputResult);
                        UpdateOutputResults();
                        OutputResultListView.FocusedItem = item;
                        item.Selected = true;
                    }

                    OutputResultListView.Focus();
                }
            }
        }

        /// <summary>
        /// Event handler for InputArgument Remove button
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void RemoveInputArgumentButton_Click(object sender, System.EventArgs e)
        {
            ListView listView = InputArgumentsListView;
            // Returns early when nothing is selected, so the model is not rebuilt in that case,
            // unlike the output Remove handler.
            if (listView.SelectedItems == null || listView.SelectedItems.Count <= 0)
            {
                return;
            }

            int itemsCount = listView.Items.Count;
            int selectedItemsCount = listView.SelectedItems.Count;
            if (itemsCount <= 0 || selectedItemsCount <= 0)
            {
                return;
            }

            // Removes the first selected row and then selects the row above it, or row 0 if the
            // first row was removed; the new selection raises SelectedIndexChanged, which
            // refreshes the buttons.
            int selectedIndex = listView.SelectedIndices[0];
            listView.Items.RemoveAt(selectedIndex);
            if (listView.Items.Count > 0)
            {
                if (selectedIndex > 0)
                {
                    listView.Items[selectedIndex - 1].Selected = true;
                }
                else
                {
                    listView.Items[0].Selected = true;
                }
            }

            UpdateInputArguments();
        }

        /// <summary>
        /// Event handler to FunctionName TextBox text changed
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void FunctionNameTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Every keystroke copies the whole text into the model and raises NotifyChange; this
            // handler does no validation.
            FunctionDefinitionModel.FunctionName = FunctionNameTextBox.Text;
            NotifyChange();
        }

        /// <summary>
        /// Event Handler to FunctionDesctiption TextBox text changed
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void FunctionDescriptionTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Same write-through as the name box: the full description text goes into the model on
            // each change.
            FunctionDefinitionModel.Description = FunctionDescriptionTextBox.Text;
            NotifyChange();
        }

        /// <summary>
        /// The event handler for the allow caching checkbox.
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void AllowCachingCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // The checkbox starts checked in the designer, so this handler first runs during
            // construction only when the model's AllowCaching is false.
            this.FunctionDefinitionModel.AllowCaching = allowCachingCheckBox.Checked;
            this.NotifyChange();
        }

        /// <summary>
        /// Event Handler for double click in the InputArguments ListView
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void InputArgumentsListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            EditInputArgument();
        }

        /// <summary>
        /// Event Handler for double click in the OutputResult ListView
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void OutputResultListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            EditOutputResult();
        }

        /// <summary>
        /// Event Handler for key presses in the FunctionDescription TextBox; Ctrl+A selects all text
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void FunctionDescriptionTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl+A is acted on, selecting the whole description; other keys are left to the
            // text box as usual.
            if (e.Control && e.KeyCode == Keys.A)
            {
                FunctionDescriptionTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Event handler to Package TextBox text changed
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void PackageTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Stores the current text, empty included, under PackageKey, then notifies.
            FunctionDefinitionModel.Settings[PackageKey] = PackageTextBox.Text;
            NotifyChange();
        }

        /// <summary>
        /// Event handler for OutputResult MoveUp button
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void OutputArgMoveUpButton_Click(object sender, System.EventArgs e)
        {
            // The move is followed by a rebuild of the model's output list, so the new order is
            // kept in the model.
            MoveSelection(true, OutputResultListView);
            UpdateOutputResults();
        }

        /// <summary>
        /// Event handler for OutputResult MoveDown button
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Original Event arguments</param>
        private void OutputArgMoveDown_Click(object sender, System.EventArgs e)
        {
            // Moves the output row down, then rebuilds the model list in the new order.
            MoveSelection(false, OutputResultListView);
            UpdateOutputResults();
        }
        #endregion events

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Dispose Flag</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the component container only on an explicit dispose and only if it exists;
            // the base class is disposed in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with
        /// the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RRegisterFunctionControl));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.InputArgumentsPage = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.InputArgMoveDown = new System.Windows.Forms.Button();
            this.InputArgMoveUpButton = new System.Windows.Forms.Button();
            this.EditInputArgumentButton = new System.Windows.Forms.Button();
            this.RemoveInputArgumentButton = new System.Windows.Forms.Button();
            this.AddInputArgumentButton = new System.Windows.Forms.Button();
            this.InputArgumentsListView = new System.Windows.Forms.ListView();
            this.InputArgName = new System.Windows.Forms.ColumnHeader();
            this.InputDisplayName = new System.Windows.Forms.ColumnHeader();
            this.InputArgEltenoType = new System.Windows.Forms.ColumnHeader();
            this.InputArgAllowedDataTypes = new System.Windows.Forms.ColumnHeader();
            this.InputArgDescription = new System.Windows.Forms.ColumnHeader();
            this.InputArgRequired = new System.Windows.Forms.ColumnHeader();
            this.OutputResultsPage = new System.Windows.Forms.TabPage();
            this.OutputArgMoveDown = new System.Windows.Forms.Button();
            this.OutputArgMoveUpButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.OutputResultEditButton = new System.Windows.Forms.Button();
            this.OutputResultRemoveButton = new System.Windows.Forms.Button();
            this.OutputResultAddButton = new System.Windows.Forms.Button();
            this.OutputResultListView = new System.Windows.Forms.ListView();
            this.OutputResultName = new System.Windows.Forms.ColumnHeader();
            this.OutputResultDisplayName = new System.Windows.Forms.ColumnHeader();
            this.OutputResultEltenoType = new System.Windows.Forms.ColumnHeader();
            this.OutputResultDescription = new System.Windows.Forms.ColumnHeader();
            this.label2 = new System.Windows.Forms.Label();
            this.FunctionNameTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.FunctionDescriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.label5 = new System.Windows.Forms.Label();
            this.PackageTextBox = new System.Windows.Forms.TextBox();
            this.allowCachingCheckBox = new System.Windows.Forms.CheckBox();
            this.tabControl1.SuspendLayout();
            this.InputArgumentsPage.SuspendLayout();
            this.OutputResultsPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.InputArgumentsPage);
            this.tabControl1.Controls.Add(this.OutputResultsPage);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // InputArgumentsPage
            // 
            this.InputArgumentsPage.Controls.Add(this.label1);
            this.InputArgumentsPage.Controls.Add(this.InputArgMoveDown);
            this.InputArgumentsPage.Controls.Add(this.InputArgMoveUpButton);
            this.InputArgumentsPage.Controls.Add(this.EditInputArgumentButton);
            this.InputArgumentsPage.Controls.Add(this.RemoveInputArgumentButton);
            this.InputArgumentsPage.Controls.Add(this.AddInputArgumentButton);
            this.InputArgumentsPage.Controls.Add(this.InputArgumentsListView);
            resources.ApplyResources(this.InputArgumentsPage, "InputArgumentsPage");
            this.InputArgumentsPage.Name = "InputArgumentsPage";
            this.InputArgumentsPage.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // InputArgMoveDown
            // 
            resources.ApplyResources(this.InputArgMoveDown, "InputArgMoveDown");
            this.InputArgMoveDown.Name = "InputArgMoveDown";
            this.InputArgMoveDown.UseVisualStyleBackColor = true;
            this.InputArgMoveDown.Click += new System.EventHandler(this.InputArgMoveDown_Click);
            // 
            // InputArgMoveUpButton
            // 
            resources.ApplyResources(this.InputArgMoveUpButton, "InputArgMoveUpButton");
            this.InputArgMoveUpButton.Name = "InputArgMoveUpButton";
            this.InputArgMoveUpButton.UseVisualStyleBackColor = true;
            this.InputArgMoveUpButton.Click += new System.EventHandler(this.InputArgMoveUpButton_Click);
            // 
            // EditInputArgumentButton
            // 
            resources.ApplyResources(this.EditInputArgumentButton, "EditInputArgumentButton");
            this.EditInputArgumentButton.Name = "EditInputArgumentButton";
            this.EditInputArgumentButton.UseVisualStyleBackColor = true;
            this.EditInputArgumentButton.Click += new System.EventHandler(this.EditInputArgumentButton_Click);
            // 
            // RemoveInputArgumentButton
            // 
            resources.ApplyResources(this.RemoveInputArgumentButton, "RemoveInputArgumentButton");
            this.RemoveInputArgumentButton.Name = "RemoveInputArgumentButton";
            this.RemoveInputArgumentButton.UseVisualStyleBackColor = true;
            this.RemoveInputArgumentButton.Click += new System.EventHandler(this.RemoveInputArgumentButton_Click);
            // 
            // AddInputArgumentButton
            // 
            resources.ApplyResources(this.AddInputArgumentButton, "AddInputArgumentButton");
            this.AddInputArgumentButton.Name = "AddInputArgumentButton";
            this.AddInputArgumentButton.UseVisualStyleBackColor = true;
            this.AddInputArgumentButton.Click += new System.EventHandler(this.AddInputArgumentButton_Click);
            // 
            // InputArgumentsListView
            // 
            resources.ApplyResources(this.InputArgumentsListView, "InputArgumentsListView");
            this.InputArgumentsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.InputArgName,
            this.InputDisplayName,
            this.InputArgEltenoType,
            this.InputArgAllowedDataTypes,
            this.InputArgDescription,
            this.InputArgRequired});
            this.InputArgumentsListView.FullRowSelect = true;
            this.InputArgumentsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.InputArgumentsListView.HideSelection = false;
            this.InputArgumentsListView.MultiSelect = false;
            this.InputArgumentsListView.Name = "InputArgumentsListView";
            this.InputArgumentsListView.ShowItemToolTips = true;
            this.InputArgumentsListView.UseCompatibleStateImageBehavior = false;
            this.InputArgumentsListView.View = System.Windows.Forms.View.Details;
            this.InputArgumentsListView.SelectedIndexChanged += new System.EventHandler(this.InputArgumentsListView_SelectedIndexChanged);
            this.InputArgumentsListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.InputArgumentsListView_MouseDoubleClick);
            // 
            // InputArgName
            // 
            resources.ApplyResources(this.InputArgName, "InputArgName");
            // 
            // InputDisplayName
            // 
            resources.ApplyResources(this.InputDisplayName, "InputDisplayName");
            // 
            // InputArgEltenoType
            // 
            resources.ApplyResources(this.InputArgEltenoType, "InputArgEltenoType");
            // 
            // InputArgAllowedDataTypes
            // 
            resources.ApplyResources(this.InputArgAllowedDataTypes, "InputArgAllowedDataTypes");
            // 
            // InputArgDescription
            // 
            resources.ApplyResources(this.InputArgDescription, "InputArgDescription");
            // 
            // InputArgRequired
            // 
            resources.ApplyResources(this.InputArgRequired, "InputArgRequired");
            // 
            // OutputResultsPage
            // 
            this.OutputResultsPage.BackColor = System.Drawing.Color.Transparent;
            this.OutputResultsPage.Controls.Add(this.OutputArgMoveDown);
            this.OutputResultsPage.Controls.Add(this.OutputArgMoveUpButton);
            this.OutputResultsPage.Controls.Add(this.label4);
            this.OutputResultsPage.Controls.Add(this.OutputResultEditButton);
            this.OutputResultsPage.Controls.Add(this.OutputResultRemoveButton);
            this.OutputResultsPage.Controls.Add(this.OutputResultAddButton);
            this.OutputResultsPage.Controls.Add(this.OutputResultListView);
            resources.ApplyResources(this.OutputResultsPage, "OutputResultsPage");
            this.OutputResultsPage.Name = "OutputResultsPage";
            this.OutputResultsPage.UseVisualStyleBackColor = true;
            // 
            // OutputArgMoveDown
            // 
            resources.ApplyResources(this.OutputArgMoveDown, "OutputArgMoveDown");
            this.OutputArgMoveDown.Name = "OutputArgMoveDown";
            this.OutputArgMoveDown.UseVisualStyleBackColor = true;
            this.OutputArgMoveDown.Click += new System.EventHandler(this.OutputArgMoveDown_Click);
            // 
            // OutputArgMoveUpButton
            // 
            resources.ApplyResources(this.OutputArgMoveUpButton, "OutputArgMoveUpButton");
            this.OutputArgMoveUpButton.Name = "OutputArgMoveUpButton";
            this.OutputArgMoveUpButton.UseVisualStyleBackColor = true;
            this.OutputArgMoveUpButton.Click += new System.EventHandler(this.OutputArgMoveUpButton_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // OutputResultEditButton
            // 
            resources.ApplyResources(this.OutputResultEditButton, "OutputResultEditButton");
            this.OutputResultEditButton.Name = "OutputResultEditButton";
            this.OutputResultEditButton.UseVisualStyleBackColor = true;
            this.OutputResultEditButton.Click += new System.EventHandler(this.OutputResultEditButton_Click);
            // 
            // OutputResultRemoveButton
            // 
            resources.ApplyResources(this.OutputResultRemoveButton, "OutputResultRemoveButton");
            this.OutputResultRemoveButton.Name = "OutputResultRemoveButton";
            this.OutputResultRemoveButton.UseVisualStyleBackColor = true;
            this.OutputResultRemoveButton.Click += new System.EventHandler(this.OutputResultRemoveButton_Click);
            // 
            // OutputResultAddButton
            // 
            resources.ApplyResources(this.OutputResultAddButton, "OutputResultAddButton");
            this.OutputResultAddButton.Name = "OutputResultAddButton";
            this.OutputResultAddButton.UseVisualStyleBackColor = true;
            this.OutputResultAddButton.Click += new System.EventHandler(this.OutputResultAddButton_Click);
            // 
            // OutputResultListView
            // 
            resources.ApplyResources(this.OutputResultListView, "OutputResultListView");
            this.OutputResultListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.OutputResultName,
            this.OutputResultDisplayName,
            this.OutputResultEltenoType,
            this.OutputResultDescription});
            this.OutputResultListView.FullRowSelect = true;
            this.OutputResultListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.OutputResultListView.HideSelection = false;
            this.OutputResultListView.MultiSelect = false;
            this.OutputResultListView.Name = "OutputResultListView";
            this.OutputResultListView.UseCompatibleStateImageBehavior = false;
            this.OutputResultListView.View = System.Windows.Forms.View.Details;
            this.OutputResultListView.SelectedIndexChanged += new System.EventHandler(this.OutputResultListView_SelectedIndexChanged);
            this.OutputResultListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OutputResultListView_MouseDoubleClick);
            // 
            // OutputResultName
            // 
            resources.ApplyResources(this.OutputResultName, "OutputResultName");
            // 
            // OutputResultDisplayName
            // 
            resources.ApplyResources(this.OutputResultDisplayName, "OutputResultDisplayName");
            // 
            // OutputResultEltenoType
            // 
            resources.ApplyResources(this.OutputResultEltenoType, "OutputResultEltenoType");
            // 
            // OutputResultDescription
            // 
            resources.ApplyResources(this.OutputResultDescription, "OutputResultDescription");
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // FunctionNameTextBox
            // 
            resources.ApplyResources(this.FunctionNameTextBox, "FunctionNameTextBox");
            this.FunctionNameTextBox.Name = "FunctionNameTextBox";
            this.FunctionNameTextBox.TextChanged += new System.EventHandler(this.FunctionNameTextBox_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // FunctionDescriptionTextBox
            // 
            this.FunctionDescriptionTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.FunctionDescriptionTextBox, "FunctionDescriptionTextBox");
            this.FunctionDescriptionTextBox.Name = "FunctionDescriptionTextBox";
            this.FunctionDescriptionTextBox.TextChanged += new System.EventHandler(this.FunctionDescriptionTextBox_TextChanged);
            this.FunctionDescriptionTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FunctionDescriptionTextBox_KeyDown);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // PackageTextBox
            // 
            resources.ApplyResources(this.PackageTextBox, "PackageTextBox");
            this.PackageTextBox.Name = "PackageTextBox";
            this.PackageTextBox.TextChanged += new System.EventHandler(this.PackageTextBox_TextChanged);
            // 
            // allowCachingCheckBox
            // 
            resources.ApplyResources(this.allowCachingCheckBox, "allowCachingCheckBox");
            this.allowCachingCheckBox.Checked = true;
            this.allowCachingCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.allowCachingCheckBox.Name = "allowCachingCheckBox";
            this.allowCachingCheckBox.UseVisualStyleBackColor = true;
            this.allowCachingCheckBox.CheckedChanged += new System.EventHandler(this.AllowCachingCheckBox_CheckedChanged);
            // 
            // RRegisterFunctionControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.allowCachingCheckBox);
            this.Controls.Add(this.PackageTextBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.FunctionDescriptionTextBox);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.FunctionNameTextBox);
            this.MinimumSize = new System.Drawing.Size(400, 374);
            this.Name = "RRegisterFunctionControl";
            this.tabControl1.ResumeLayout(false);
            this.InputArgumentsPage.ResumeLayout(false);
            this.InputArgumentsPage.PerformLayout();
            this.OutputResultsPage.ResumeLayout(false);
            this.OutputResultsPage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private TabControl tabControl1;
        private TabPage InputArgumentsPage;
        private TabPage OutputResultsPage;
        private Label label2;
        /// <summary>
        /// Declared as TextBox but assigned a MultilineTextbox in InitializeComponent, with
        /// AcceptsReturn set so Enter adds new lines.
        /// </summary>
        private TextBox FunctionDescriptionTextBox;
        private Label label3;
        private TextBox FunctionNameTextBox;
        /// <summary>
        /// Single-select, full-row list whose rows carry InputParameter objects in Tag; its six
        /// columns must stay in the order BuildListViewFromInputArgument adds subitems.
        /// </summary>
        private ListView InputArgumentsListView;
        private ColumnHeader InputArgName;
        private ColumnHeader InputArgEltenoType;
        private ColumnHeader InputArgRequired;
        private Button AddInputArgumentButton;
        private Button RemoveInputArgumentButton;
        private Button EditInputArgumentButton;
        private Button OutputResultEditButton;
        private Button OutputResultRemoveButton;
        private Button OutputResultAddButton;
        /// <summary>
        /// Single-select list whose rows carry OutputParameter objects in Tag; its four columns
        /// match the subitem order of BuildListViewFromOutputResult.
        /// </summary>
        private ListView OutputResultListView;
        private ColumnHeader OutputResultName;
        private ColumnHeader OutputResultEltenoType;
        private ColumnHeader InputArgDescription;
        private ColumnHeader OutputResultDescription;
        /// <summary>
        /// Enabled and disabled by EnableInputArgsButtons according to where the selected row sits.
        /// </summary>
        private Button InputArgMoveDown;
        private Button InputArgMoveUpButton;
        private ColumnHeader InputArgAllowedDataTypes;
        private ColumnHeader InputDisplayName;
        private ColumnHeader OutputResultDisplayName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Mirrors FunctionDefinitionModel.Settings[PackageKey] in both directions.
        /// </summary>
        private System.Windows.Forms.TextBox PackageTextBox;
        private System.Windows.Forms.CheckBox allowCachingCheckBox;
        /// <summary>
        /// Enabled by EnableOutputResultsButtons; disabled when the selected output row is last or
        /// nothing is selected.
        /// </summary>
        private Button OutputArgMoveDown;
        private Button OutputArgMoveUpButton;
        #endregion Component Designer generated code
    }
}
