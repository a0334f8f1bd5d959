/*
 * Edits one function definition model (script, package, description, caching flag and the input
 * and output parameter lists) for several script executors. The model constructor loads the model
 * into the widgets and then styles the script editor for its executor. Each edit handler writes
 * its value back into FunctionDefinitionModel and calls NotifyChange. For parameters, the two list
 * views are the working copy: add, edit, remove and move change the list items first, then
 * UpdateInputArguments or UpdateOutputResults rebuilds the model list from the item Tags, so the
 * on-screen order becomes the model order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// This class implements the add/edit external data function user interface.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class SPlusRegisterScriptFunctionControl : BaseRegisterFunctionControl
	{
		#region Constructor

		/// <summary>
		/// Create a new instance
		/// </summary>
		public SPlusRegisterScriptFunctionControl(SPlusScriptFunctionDefinitionModel model)
			: this((FunctionDefinitionModel)model)
		{
		}

		/// <summary>
		/// Create a new instance
		/// </summary>
		public SPlusRegisterScriptFunctionControl(RScriptFunctionDefinitionModel model)
			: this((FunctionDefinitionModel)model)
		{
		}

		/// <summary>
		/// Create a new instance
		/// </summary>
		public SPlusRegisterScriptFunctionControl(SNextScriptFunctionDefinitionModel model)
			: this((FunctionDefinitionModel)model)
		{
		}

		/// <summary>
		/// Create a new instance
		/// </summary>
		public SPlusRegisterScriptFunctionControl(SasScriptFunctionDefinitionModel model)
			: this((FunctionDefinitionModel)model)
		{
			// SAS scripts take no package, so the package box is disabled and its whole top row is
			// hidden.
			this.PackageTextBox.Enabled = false;
			this.topPanel.Visible = false;
		}

		/// <summary>
		/// Create a new instance
		/// </summary>
		public SPlusRegisterScriptFunctionControl(MatlabScriptFunctionDefinitionModel model)
			: this ((FunctionDefinitionModel)model)
		{
			// Matlab scripts likewise take no package; this hides the package row the same way as
			// the SAS constructor.
			this.PackageTextBox.Enabled = false;
			this.topPanel.Visible = false;
		}

		/// <summary>
		/// Create a new instance
		/// </summary>
		private SPlusRegisterScriptFunctionControl(FunctionDefinitionModel model)
			: base(model)
		{
			// Must run first, because every later line touches controls it creates and its event
			// wiring is already active when the values below are assigned.
			this.InitializeComponent();
			// Sets the editor font from the user's expression preferences.
			this.ApplyPreferences();

			// The change handlers are already wired, so these assignments can raise TextChanged or
			// CheckedChanged, which write the same value back into the model and call
			// NotifyChange.
			this.FunctionDescriptionTextBox.Text = this.FunctionDefinitionModel.Description;
			this.allowCachingCheckBox.Checked = this.FunctionDefinitionModel.AllowCaching;

			// Fills every widget from the model; the list views get one row per parameter, in
			// model order.
			this.UpdateScriptTextBox();
			this.UpdatePackageTextBox();
			this.UpdateInputArgumentsListView();
			this.UpdateOutputResultListView();

			// Nothing is selected right after filling the lists, so these leave remove, edit and
			// both move buttons disabled on each page.
			this.EnableInputArgsButtons();
			this.EnableOutputResultsButtons();

			this.ScintillaScriptTextBox.Focus();
			this.ScintillaScriptTextBox.AcceptsTab = true;
			this.ScintillaScriptTextBox.ShowLineNumbers = true;
			this.ScintillaScriptTextBox.SelectionBackColor = SystemColors.Highlight;
			this.ScintillaScriptTextBox.SelectionForeColor = SystemColors.HighlightText;
			this.ScintillaScriptTextBox.BorderStyle = BorderStyle.Fixed3D;
			this.ScintillaScriptTextBox.Scintilla.Margin = new Padding(20);
			// Runs after UpdateScriptTextBox, so an empty or missing script starts with no scroll
			// bars, while any loaded text gets both.
			this.ScintillaScriptTextBox.ScrollBars = (!string.IsNullOrEmpty(this.ScintillaScriptTextBox.Text)) ? ScrollBars.Both : ScrollBars.None;

			// The R, S-PLUS and DALDATRO executors share R syntax highlighting. Every other executor
			// gets plain text.
			if (model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.RScriptExecutor) ||
				model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor) ||
				model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor))
			{
				// R highlighting also enables the fold margin set up in the block below.
				ScintillaScriptTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.R;
				// Margin 2 starts narrow here; the folding block below widens it to 20 and turns
				// it into the fold margin.
				ScintillaScriptTextBox.Scintilla.Margins.Margin2.Width = 10;
			}
			else
			{
				ScintillaScriptTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.None;
			}

			ScintillaScriptTextBox.Font = new Font("Courier New", 8.25f);
			// Adds the insert-parameter entries to the editor's context menu each time that menu
			// is built.
			ScintillaScriptTextBox.ContextMenuPopulated += this.ScintillaScriptTextBox_ContextMenuPopulated;
			this.ScintillaScriptTextBox.Scintilla.Commands.RemoveBinding(Keys.I, Keys.Control, ScintillaNET.BindableCommand.IncrementalSearch);

			if (ScintillaScriptTextBox.SyntaxHighlightLanguage == ScintillaTextBox.Language.R)
			{
				// Code folding and smart indentation are set up only for the R-highlighted
				// executors; plain-text editors keep the defaults.
				ScintillaScriptTextBox.ShowFoldMargin = true;
				ScintillaScriptTextBox.Scintilla.Folding.IsEnabled = true;
				ScintillaScriptTextBox.Scintilla.Folding.UseCompactFolding = true;
				ScintillaScriptTextBox.Scintilla.Folding.MarkerScheme = ScintillaNET.FoldMarkerScheme.BoxPlusMinus;
				ScintillaScriptTextBox.Scintilla.Margins.FoldMarginColor = Color.FromArgb(248, 248, 248);
				ScintillaScriptTextBox.Scintilla.Margins.Margin2.Type = ScintillaNET.MarginType.Symbol;
				ScintillaScriptTextBox.Scintilla.Margins.Margin2.Mask = unchecked((int)0xFE000000);
				ScintillaScriptTextBox.Scintilla.Margins.Margin2.Width = 20;
				ScintillaScriptTextBox.Scintilla.Margins.Margin2.IsFoldMargin = true;
				ScintillaScriptTextBox.Scintilla.Margins.Margin2.IsClickable = true;

				ScintillaScriptTextBox.Scintilla.Indentation.SmartIndentType = ScintillaNET.SmartIndent.Simple;
				ScintillaScriptTextBox.Scintilla.Indentation.TabIndents = true;
				ScintillaScriptTextBox.Scintilla.Indentation.BackspaceUnindents = true;
				// Indentation uses tab characters shown four columns wide, and Tab and Backspace
				// indent or unindent whole levels.
				ScintillaScriptTextBox.Scintilla.Indentation.UseTabs = true;
				ScintillaScriptTextBox.Scintilla.Indentation.TabWidth = 4;

				ScintillaScriptTextBox.StyleScintillaCustomLexerText();
			}
		}

		/// <summary>
		/// Parameterless constructor for the Visual Studio Forms Designer.
		///
		/// <remarks>
		/// This constructor should not be called by any classes outside of the Designer.
		/// </remarks>
		/// </summary>
		private SPlusRegisterScriptFunctionControl()
		{
			// Designer-only path with no model, so no values are loaded, no executor-specific
			// highlighting is applied and Tab is not accepted by the editor.
			this.InitializeComponent();
			this.ScintillaScriptTextBox.AcceptsTab = false;
			this.ScintillaScriptTextBox.ShowLineNumbers = true;
			this.ScintillaScriptTextBox.SelectionBackColor = SystemColors.Highlight;
			this.ScintillaScriptTextBox.SelectionForeColor = SystemColors.HighlightText;
			this.ScintillaScriptTextBox.BorderStyle = BorderStyle.Fixed3D;
			this.ScintillaScriptTextBox.ContextMenuPopulated += this.ScintillaScriptTextBox_ContextMenuPopulated;
			this.ScintillaScriptTextBox.Scintilla.Commands.RemoveBinding(Keys.I, Keys.Control, ScintillaNET.BindableCommand.IncrementalSearch);
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Internal TextBoxChanged event handler.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Event data</param>
		internal void ScriptTextBox_TextChanged(object sender, EventArgs e)
		{
			// Stores the whole editor text under the "script" key, the same key
			// UpdateScriptTextBox reads, then tells listeners the definition changed.
			this.FunctionDefinitionModel.Settings["script"] = this.ScintillaScriptTextBox.Text;
			this.NotifyChange();
		}

		/// <summary>
		/// Internal KeyDown event handler.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Key event data</param>
		internal void ScriptTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control & e.KeyCode == Keys.A)
			{
				this.ScintillaScriptTextBox.SelectAll();
			}
			else if (e.Control & e.KeyCode == Keys.I)
			{
				this.InsertInputParameter();
			}
			else if (e.Control & e.KeyCode == Keys.O)
			{
				this.InsertOutputParameter();
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Moves the selected row one place up or down by removing it and reinserting it, then
		/// reselects and focuses it at its new index. For example, with rows a, b, c and c
		/// selected, moving up gives a, c, b with index 1 selected. A top row moving up or a bottom
		/// row moving down is left in place, index stays -1 and only focus changes. Callers must
		/// rebuild the model afterwards.
		/// </summary>
		private static void MoveSelection(bool upwards, ListView parametersListView)
		{
			ListView list = parametersListView;
			int itemsCount = list.Items.Count;
			int selectedItemsCount = list.SelectedItems.Count;

			if (itemsCount > 0 && selectedItemsCount > 0)
			{
				// Copies the indices before editing, because removing and inserting items changes
				// the live SelectedIndices collection.
				int[] selections = new int[selectedItemsCount];
				list.SelectedIndices.CopyTo(selections, 0);

				ListViewItem item;
				int index = -1;

				if (upwards)
				{
					// Move items up
					for (int i = 0; i < selections.Length; i++)
					{
						var selection = selections[i];
						if (selection - 1 >= 0)
						{
							item = list.Items[selection];
							list.Items.RemoveAt(selection);

							index = selection - 1;
							list.Items.Insert(index, item);
						}
					}
				}
				else
				{
					// Move items down
					for (int i = selections.Length - 1; i >= 0; i--)
					{
						var selection = selections[i];
						// Remove plus insert leaves the item count unchanged, so the count
						// captured before the loop stays a valid bound.
						if (selection + 1 < itemsCount)
						{
							item = list.Items[selection];
							list.Items.RemoveAt(selection);

							index = selection + 1;
							list.Items.Insert(index, item);
						}
					}
				}

				// Selects and focuses the moved row again at its new position, and the scroll
				// below keeps it on screen.
				if (index != -1 && parametersListView.Items.Count > index)
				{
					var itemToSelect = parametersListView.Items[index];

					if (itemToSelect != null)
					{
						itemToSelect.Selected = true;
						parametersListView.FocusedItem = itemToSelect;
					}
				}

				if (index != -1)
				{
					parametersListView.EnsureVisible(index);
				}

				parametersListView.Focus();
			}
		}


		/// <summary>
		/// Builds one row whose columns follow the designer's order: name, display name, localized
		/// type, allowed data types, description and a required flag. The parameter itself goes
		/// into Tag, which UpdateInputArguments later reads back. A null argument yields an empty
		/// row with a null Tag, which the rebuild skips.
		/// </summary>
		private static ListViewItem BuildListViewFromInputArgument(InputParameter inputArgument)
		{
			var subItems = new List<string>();

			if (inputArgument != null)
			{
				subItems.Add(inputArgument.Name);
				subItems.Add(inputArgument.DisplayName);
				subItems.Add(ParameterTypeWrapper.GetLocalizedName(inputArgument.ParameterType));
				if (inputArgument.AllowedDataTypes != null)
				{
					var allowedDataTypes = new List<DataType>(inputArgument.AllowedDataTypes);
					var allowedDataTypesStrings = allowedDataTypes.ConvertAll(o => o.ToString());
					// Joins the allowed types with a comma and a space, so two types show as
					// "first, second".
					string allowedDataTypesString = string.Join(", ", allowedDataTypesStrings.ToArray());
					subItems.Add(allowedDataTypesString);
				}
				subItems.Add(inputArgument.Description);
				// The required column says Yes when the parameter is not optional and No when it
				// is.
				subItems.Add(!inputArgument.IsOptional ? Resources.Yes : Resources.No);
			}

			return new ListViewItem(subItems.ToArray())
				   {
					   Tag = inputArgument
				   };
		}

		/// <summary>
		/// Same scheme as the input rows with four columns: name, display name, localized type and
		/// description; the parameter is kept in Tag for UpdateOutputResults.
		/// </summary>
		private static ListViewItem BuildListViewFromOutputResult(OutputParameter outputResult)
		{
			var subItems = new List<string>();

			if (outputResult != null)
			{
				subItems.Add(outputResult.Name);
				subItems.Add(outputResult.DisplayName);
				subItems.Add(ParameterTypeWrapper.GetLocalizedName(outputResult.ParameterType));
				subItems.Add(outputResult.Description);
			}

			return new ListViewItem(subItems.ToArray())
				   {
					   Tag = outputResult
				   };
		}

		private void ApplyPreferences()
		{
			// Reads the expression preferences through the application's PreferenceManager service
			// and converts their font for the editor.
			ExpressionPreferences prefs = Elteno.Dxp.Framework.ApplicationModel.AnalysisServices.GetService<PreferenceManager>().GetPreference<ExpressionPreferences>();
			this.ScintillaScriptTextBox.Font = prefs.FontInfo.ToCachedFont().ConvertToSystemDrawing();
		}

		private void UpdateInputArgumentsListView()
		{
			// Clears and refills inside BeginUpdate and EndUpdate so the list repaints once
			// instead of once per added row.
			this.InputArgumentsListView.BeginUpdate();
			this.InputArgumentsListView.Items.Clear();

			foreach (var parameter in this.FunctionDefinitionModel.InputParameters)
			{
				ListViewItem item = BuildListViewFromInputArgument(parameter);
				this.InputArgumentsListView.Items.Add(item);
			}
			this.InputArgumentsListView.EndUpdate();
		}

		private void UpdateOutputResultListView()
		{
			this.OutputResultListView.BeginUpdate();
			this.OutputResultListView.Items.Clear();

			foreach (var parameter in this.FunctionDefinitionModel.OutputParameters)
			{
				ListViewItem item = BuildListViewFromOutputResult(parameter);
				this.OutputResultListView.Items.Add(item);
			}
			this.OutputResultListView.EndUpdate();
		}

		private void UpdateScriptTextBox()
		{
			// A model without a "script" setting opens with an empty editor.
			this.ScintillaScriptTextBox.Text = this.FunctionDefinitionModel.Settings.ContainsKey("script")
											 ? this.FunctionDefinitionModel.Settings["script"]
											 : string.Empty;
		}

		private void UpdatePackageTextBox()
		{
			// A model without a "package" setting shows an empty package box.
			this.PackageTextBox.Text = this.FunctionDefinitionModel.Settings.ContainsKey("package")
											 ? this.FunctionDefinitionModel.Settings["package"]
											 : string.Empty;
		}

		private void InputArgumentsListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.EnableInputArgsButtons();
		}

		private void InputArgMoveUpButton_Click(object sender, EventArgs e)
		{
			MoveSelection(true, this.InputArgumentsListView);
			this.UpdateInputArguments();
		}

		private void InputArgMoveDown_Click(object sender, EventArgs e)
		{
			MoveSelection(false, this.InputArgumentsListView);
			this.UpdateInputArguments();
		}

		private void EnableInputArgsButtons()
		{
			if (this.InputArgumentsListView.SelectedItems.Count > 0)
			{
				RemoveInputArgumentButton.Enabled = true;
				// Only the first selected index counts. With 3 rows and index 2 selected, 2 + 1
				// equals 3, so move down is disabled; index 0 disables move up.
				InputArgMoveDown.Enabled = ((this.InputArgumentsListView.SelectedIndices[0] + 1) != this.InputArgumentsListView.Items.Count);
				InputArgMoveUpButton.Enabled = (this.InputArgumentsListView.SelectedIndices[0] != 0);
				RemoveInputArgumentButton.Enabled = true;
				EditInputArgumentButton.Enabled = true;
			}
			else
			{
				this.RemoveInputArgumentButton.Enabled = false;
				InputArgMoveDown.Enabled = false;
				InputArgMoveUpButton.Enabled = false;
				EditInputArgumentButton.Enabled = false;
			}
		}

		private void EnableOutputResultsButtons()
		{
			if (this.OutputResultListView.SelectedItems.Count > 0)
			{
				this.OutputResultRemoveButton.Enabled = true;
				this.OutputResultEditButton.Enabled = true;
				// Same rule as the input page: move down is off on the last row and move up is off
				// on the first.
				OutputArgMoveDown.Enabled = ((this.OutputResultListView.SelectedIndices[0] + 1) != this.OutputResultListView.Items.Count);
				OutputArgMoveUpButton.Enabled = (this.OutputResultListView.SelectedIndices[0] != 0);
			}
			else
			{
				this.OutputResultRemoveButton.Enabled = false;
				this.OutputResultEditButton.Enabled = false;
				OutputArgMoveDown.Enabled = false;
				OutputArgMoveUpButton.Enabled = false;
			}
		}

		private void AddInputArgumentButton_Click(object sender, EventArgs e)
		{
			// A null parameter makes the dialog create a new argument; only an OK result adds the
			// row and pushes it into the model.
			using (var inputArgumentDialog = new InputArgumentDialog(this.FunctionDefinitionModel, null))
			{
				if (inputArgumentDialog.ShowDialog(this) == DialogResult.OK)
				{
					ListViewItem item = BuildListViewFromInputArgument(inputArgumentDialog.InputArgument);
					this.InputArgumentsListView.Items.Add(item);
					if (item != null)
					{
						this.InputArgumentsListView.EnsureVisible(item.Index);
					}
					UpdateInputArguments();
				}
			}
		}

		private void EditInputArgumentButton_Click(object sender, EventArgs e)
		{
			EditInputArgument();
		}

		private void OutputResultRemoveButton_Click(object sender, EventArgs e)
		{
			// Removes the first selected row, then selects the row above it, or the new first row
			// when index 0 was removed. For example, removing index 2 of 3 selects index 1.
			// Emptying the list leaves nothing selected.
			if (this.OutputResultListView.SelectedItems.Count > 0)
			{
				ListView list = this.OutputResultListView;
				int itemsCount = list.Items.Count;
				int selectedItemsCount = list.SelectedItems.Count;

				if (itemsCount > 0 && selectedItemsCount > 0)
				{
					int index = list.SelectedIndices[0];
					list.Items.RemoveAt(index);

					if (list.Items.Count > 0)
					{
						if (index > 0)
						{
							list.Items[index - 1].Selected = true;
						}
						else
						{
							list.Items[0].Selected = true;
						}
					}
				}
				else
				{
					return;
				}
			}

			// Rebuilds the model output list from the remaining rows.
			UpdateOutputResults();
		}

		private void OutputResultEditButton_Click(object sender, EventArgs e)
		{
			EditOutputResult();
		}

		private void UpdateInputArguments()
		{
			// The model list is cleared and refilled from each row's Tag in displayed order, so it
			// always mirrors the list view; rows with a null Tag are dropped.
			this.FunctionDefinitionModel.InputParameters.Clear();
			
			foreach (ListViewItem listViewItem in this.InputArgumentsListView.Items)
			{
				var input = (InputParameter) listViewItem.Tag;
				if (input != null)
				{
					this.FunctionDefinitionModel.InputParameters.Add(input);
				}
			}

			this.NotifyChange();
		}

		private void UpdateOutputResults()
		{
			this.FunctionDefinitionModel.OutputParameters.Clear();

			foreach (ListViewItem listViewItem in this.OutputResultListView.Items)
			{
				var output = (OutputParameter) listViewItem.Tag;
				if (output != null)
				{
					this.FunctionDefinitionModel.OutputParameters.Add(output);
				}
			}

			this.NotifyChange();
		}

		private void OutputResultAddButton_Click(object sender, EventArgs e)
		{
			using (var outputResultDialog = new OutputResultDialog(this.FunctionDefinitionModel, null))
			{
				if (outputResultDialog.ShowDialog(this) == DialogResult.OK)
				{
					ListViewItem item = BuildListViewFromOutputResult(outputResultDialog.OutputResult);
					this.OutputResultListView.Items.Add(item);
					this.UpdateOutputResults();
				}
			}
		}

		private void OutputResultListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.EnableOutputResultsButtons();
		}

		/// <summary>
		/// Opens the dialog on the first selected argument and, on OK, replaces that row at the
		/// same index with one built from the dialog result, rebuilds the model and reselects the
		/// new row. Focus returns to the list whether or not the dialog was accepted.
		/// </summary>
		private void EditInputArgument()
		{
			ListView list = this.InputArgumentsListView;
			int itemsCount = list.Items.Count;
			int selectedItemsCount = list.SelectedItems.Count;

			if (itemsCount > 0 && selectedItemsCount > 0)
			{
				int index = list.SelectedIndices[0];
				var input = (InputParameter) this.InputArgumentsListView.Items[index].Tag;

				if (input != null)
				{
					using (var inputArgumentDialog = new InputArgumentDialog(this.FunctionDefinitionModel, input))
					{
						if (inputArgumentDialog.ShowDialog(this) == DialogResult.OK)
						{
							// The chained assignment yields the newly built row, so itemToSelect
							// is the row now in the list, not the replaced one.
							var itemToSelect =
								this.InputArgumentsListView.Items[index] =
								BuildListViewFromInputArgument(inputArgumentDialog.InputArgument);
							this.UpdateInputArguments();
							this.InputArgumentsListView.FocusedItem = itemToSelect;
							itemToSelect.Selected = true;
						}
						this.InputArgumentsListView.Focus();
					}
				}
			}
		}

		/// <summary>
		/// Same flow as EditInputArgument for the output list: edit the first selected result,
		/// replace its row at the same index, rebuild and reselect.
		/// </summary>
		private void EditOutputResult()
		{
			ListView list = this.OutputResultListView;
			int itemsCount = list.Items.Count;
			int selectedItemsCount = list.SelectedItems.Count;

			if (itemsCount > 0 && selectedItemsCount > 0)
			{
				int index = list.SelectedIndices[0];
				var output = (OutputParameter) this.OutputResultListView.Items[index].Tag;

				if (output != null)
				{
					using (var outputResultDialog = new OutputResultDialog(this.FunctionDefinitionModel, output))
					{
						if (outputResultDialog.ShowDialog(this) == DialogResult.OK)
						{
							var itemToSelect =
								this.OutputResultListView.Items[index] = BuildListViewFromOutputResult(outputResultDialog.OutputResult);
							this.UpdateOutputResults();
							this.OutputResultListView.FocusedItem = itemToSelect;
							itemToSelect.Selected = true;
						}

						this.OutputResultListView.Focus();
					}
				}
			}
		}

		private void RemoveInputArgumentButton_Click(object sender, EventArgs e)
		{
			ListView list = this.InputArgumentsListView;

			if (list.SelectedItems == null || list.SelectedItems.Count <= 0)
			{
				return;
			}

			int itemsCount = list.Items.Count;
			int selectedItemsCount = list.SelectedItems.Count;

			if (itemsCount <= 0 || selectedItemsCount <= 0)
			{
				return;
			}

			// Only the first selected row is removed, and the selection then moves to the row
			// above it or to the new first row.
			int index = list.SelectedIndices[0];
			list.Items.RemoveAt(index);

			if (list.Items.Count > 0)
			{
				if (index > 0)
				{
					list.Items[index - 1].Selected = true;
				}
				else
				{
					list.Items[0].Selected = true;
				}
			}

			// Runs only after a row was actually removed; both guards above return early without
			// touching the model.
			UpdateInputArguments();
		}

		private void FunctionDescriptionTextBox_TextChanged(object sender, EventArgs e)
		{
			// Every keystroke copies the full description into the model and raises a change
			// notification.
			this.FunctionDefinitionModel.Description = this.FunctionDescriptionTextBox.Text;
			this.NotifyChange();
		}

		private void AllowCachingCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Mirrors the check box into the model's caching flag.
			this.FunctionDefinitionModel.AllowCaching = allowCachingCheckBox.Checked;
			this.NotifyChange();
		}

		private void InputArgumentsListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.EditInputArgument();
		}

		private void OutputResultListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.EditOutputResult();
		}

		private void FunctionDescriptionTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Same non-short-circuit test as the script editor; only Ctrl+A is handled here.
			if (e.Control & e.KeyCode == Keys.A)
			{
				this.FunctionDescriptionTextBox.SelectAll();
			}
		}

		private void PackageTextBox_TextChanged(object sender, EventArgs e)
		{
			// Writes the package text under the "package" key that UpdatePackageTextBox reads.
			this.FunctionDefinitionModel.Settings["package"] = this.PackageTextBox.Text;
			this.NotifyChange();
		}

		private void InputParameterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InsertInputParameter();
		}

		private void InsertInputParameter()
		{
			// The selected script text, trimmed, is compared ordinally with existing input names.
			// For example, selecting " x " looks for a parameter named "x". A match opens the
			// dialog on that parameter; no match opens it for a new one.
			string text = this.ScintillaScriptTextBox.SelectedText.Trim();
			InputParameter value = null;

			foreach (InputParameter param in this.FunctionDefinitionModel.InputParameters)
			{
				if (text.EqualsOrdinal(param.Name))
				{
					value = param;
					break;
				}
			}

			using (var dialog = new InputArgumentDialog(this.FunctionDefinitionModel, value))
			{
				// The dialog starts with the selected text as the argument name in both cases.
				dialog.ArgumentName = text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// A new parameter is appended as a new row; an existing one has its row found
					// by reference through Tag and replaced in place.
					if (value == null)
					{
						this.InputArgumentsListView.Items.Add(BuildListViewFromInputArgument(dialog.InputArgument));
					}
					else
					{
						int index = 0;
						foreach (var item in this.InputArgumentsListView.Items)
						{
							if (((ListViewItem) item).Tag == value)
							{
								break;
							}

							index++;
						}

						this.InputArgumentsListView.Items[index] = BuildListViewFromInputArgument(dialog.InputArgument);
					}

					// Pushes the updated rows into the model and raises a change notification.
					this.UpdateInputArguments();
				}
			}
		}

		private void OutputParameterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InsertOutputParameter();
		}

		private void InsertOutputParameter()
		{
			// Mirrors InsertInputParameter for output results: the trimmed selection finds an
			// existing result by ordinal name match or starts a new one named after it.
			string text = this.ScintillaScriptTextBox.SelectedText.Trim();
			OutputParameter value = null;

			foreach (OutputParameter param in this.FunctionDefinitionModel.OutputParameters)
			{
				if (text.EqualsOrdinal(param.Name))
				{
					value = param;
					break;
				}
			}

			using (var dialog = new OutputResultDialog(this.FunctionDefinitionModel, value))
			{
				dialog.ArgumentName = text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					if (value == null)
					{
						this.OutputResultListView.Items.Add(BuildListViewFromOutputResult(dialog.OutputResult));
					}
					else
					{
						// Finds the row whose Tag is the same object as the matched result, then
						// replaces it at that position.
						int index = 0;
						foreach (var item in this.OutputResultListView.Items)
						{
							if (((ListViewItem)item).Tag == value)
							{
								break;
							}

							index++;
						}

						this.OutputResultListView.Items[index] = BuildListViewFromOutputResult(dialog.OutputResult);
					}

					this.UpdateOutputResults();
				}
			}
		}

		private void ScintillaScriptTextBox_ContextMenuPopulated(object sender, CancelEventArgs e)
		{
			var contextMenu = (ContextMenuStrip)sender;

			var inputParamItem = contextMenu.Items.Add(Resources.ScintillaTextBoxAddInputParameter);
			inputParamItem.Enabled = this.ScintillaScriptTextBox.Scintilla.Selection.Length > 0;
			inputParamItem.Click += this.InputParameterToolStripMenuItem_Click;

			var outputParamItem = contextMenu.Items.Add(Resources.ScintillaTextBoxAddOutputParameter);
			outputParamItem.Enabled = this.ScintillaScriptTextBox.Scintilla.Selection.Length > 0;
			outputParamItem.Click += this.OutputParameterToolStripMenuItem_Click;
		}

		private void OutputArgMoveUpButton_Click(object sender, EventArgs e)
		{
			// Moves the selected output row, then rebuilds the model so its output order matches
			// the list.
			MoveSelection(true, this.OutputResultListView);
			this.UpdateOutputResults();
		}

		private void OutputArgMoveDown_Click(object sender, EventArgs e)
		{
			MoveSelection(false, this.OutputResultListView);
			this.UpdateOutputResults();
		}
		#endregion
	}
}
