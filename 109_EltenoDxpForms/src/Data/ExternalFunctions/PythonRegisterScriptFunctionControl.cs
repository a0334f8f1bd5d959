using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Forms.Application;
using Color = System.Drawing.Color;
using SystemColors = System.Drawing.SystemColors;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Control that allows the user to register a PythonFunction to Elteno. 
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute()]
	internal class PythonRegisterScriptFunctionControl : BaseRegisterFunctionControl
	{
		/// <summary>
		/// Container for designer components; created in InitializeComponent (the context menu
		/// strip is registered with it) and disposed in Dispose.
		/// </summary>
		private IContainer components;
		private TabControl tabControl1;
		private TabPage InputArgumentsPage;
		private TabPage OutputResultsPage;
		/// <summary>
		/// Rows carry their InputParameter in Tag, and their order is the order that
		/// UpdateInputArguments writes into the model.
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
		/// Rows carry their OutputParameter in Tag, and their order is the order that
		/// UpdateOutputResults writes into the model.
		/// </summary>
		private ListView OutputResultListView;
		private ColumnHeader OutputResultName;
		private ColumnHeader OutputResultEltenoType;
		private ColumnHeader InputArgDescription;
		private ColumnHeader OutputResultDescription;
		private Button InputArgMoveDownButton;
		private Button InputArgMoveUpButton;
		private ColumnHeader InputArgAllowedDataTypes;
		private ColumnHeader InputDisplayName;
		private ColumnHeader OutputResultDisplayName;
		private TabPage ScriptPage;
		/// <summary>
		/// Script editor whose text is mirrored into FunctionDefinitionModel.Settings["script"] by
		/// ScriptTextBox_TextChanged.
		/// </summary>
		private ScintillaTextBox ScintillaScriptTextBox;
		private Label label2;
		private Label label4;
		/// <summary>
		/// Mirrors FunctionDefinitionModel.AllowCaching; the designer checks it by default, so the
		/// handler only fires on load when the model value is false.
		/// </summary>
		private CheckBox allowCachingCheckBox;
		private ContextMenuStrip ScriptContextMenuStrip;
		private Button OutputArgMoveDownButton;
		private Button OutputArgMoveUpButton;
		private Panel descriptionPanel;
		private Label label3;
		private MultilineTextbox FunctionDescriptionTextBox;
		private Panel topOuterPanel;
		/// <summary>
		/// Text is mirrored into FunctionDefinitionModel.Settings["packages"] on every change.
		/// </summary>
		private TextBox PackageTextBox;
		private Label label5;

		/// <summary>
		/// Creates a new <see cref="PythonRegisterScriptFunctionControl"/>
		/// </summary>
		/// <param name="model">The function definition model</param>
		public PythonRegisterScriptFunctionControl(PythonScriptFunctionDefinitionModel model)
			: this((FunctionDefinitionModel)model)
		{
		}

		/// <summary>
		/// The public constructor narrows the accepted model to PythonScriptFunctionDefinitionModel
		/// and forwards it here as the base type the base class takes.
		/// </summary>
		private PythonRegisterScriptFunctionControl(FunctionDefinitionModel model)
			: base(model)
		{
			// Must run first: it creates every control and wires the change handlers that the
			// loading steps below rely on.
			InitializeComponent();

			// Takes the font from the expression preferences; the fixed Courier New font set
			// further down replaces it.
			ApplyPreferences();

			// Assigning the text raises FunctionDescriptionTextBox_TextChanged, which writes the
			// same description back to the model and calls NotifyChange.
			FunctionDescriptionTextBox.Text = FunctionDefinitionModel.Description;
			allowCachingCheckBox.Checked = FunctionDefinitionModel.AllowCaching;
			// Fills each editor from the model; the script and packages come from the Settings
			// dictionary, and a missing key shows as an empty string.
			UpdatePackageTextBox();
			UpdateScriptTextBox();
			UpdateInputArgumentsListView();
			UpdateOutputResultListView();
			// The list views start with no selection, so these calls disable the edit, remove and
			// move buttons until a row is picked.
			EnableInputArgsButtons();
			EnableOutputResultsButtons();

			ScintillaScriptTextBox.Focus();
			ScintillaScriptTextBox.AcceptsTab = true;
			ScintillaScriptTextBox.ShowLineNumbers = true;
			ScintillaScriptTextBox.SelectionBackColor = SystemColors.Highlight;
			ScintillaScriptTextBox.SelectionForeColor = SystemColors.HighlightText;
			ScintillaScriptTextBox.BorderStyle = BorderStyle.Fixed3D;
			ScintillaScriptTextBox.Scintilla.Margin = new Padding(20);

			// Chosen once from the script loaded above: both scrollbars when it is non-empty, none
			// when it is empty. Nothing shown here updates this later.
			ScintillaScriptTextBox.ScrollBars = !String.IsNullOrEmpty(ScintillaScriptTextBox.Text) ? ScrollBars.Both : ScrollBars.None;

			//Configure Python highlighting
			ScintillaScriptTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.Python;
			// Overrides the preference font applied by ApplyPreferences.
			ScintillaScriptTextBox.Font = new System.Drawing.Font("Courier New", 8.25F);
			// Each time the editor builds its context menu, the handler appends the add input and
			// add output parameter items.
			ScintillaScriptTextBox.ContextMenuPopulated += ScintillaScriptTextBox_ContextMenuPopulated;

			//Replace the binding for ctrl+I because we use the same shortcut
			ScintillaScriptTextBox.Scintilla.Commands.RemoveBinding(Keys.I, Keys.Control, ScintillaNET.BindableCommand.IncrementalSearch);

			//Enable the fold margin
			ScintillaScriptTextBox.ShowFoldMargin = true;

			//Enable code folding
			ScintillaScriptTextBox.Scintilla.Folding.IsEnabled = true;
			// Compact folding also folds the trailing blank lines of a block along with it.
			ScintillaScriptTextBox.Scintilla.Folding.UseCompactFolding = true;
			ScintillaScriptTextBox.Scintilla.Folding.MarkerScheme = ScintillaNET.FoldMarkerScheme.BoxPlusMinus;

			//Light gray background for the fold margin
			ScintillaScriptTextBox.Scintilla.Margins.FoldMarginColor = Color.FromArgb(0xF8, 0xF8, 0xF8);

			//Use the third margin as a clickable fold margin showing the folder symbols
			ScintillaScriptTextBox.Scintilla.Margins.Margin2.Type = ScintillaNET.MarginType.Symbol;
			// Limits this margin to the fold marker symbols, so other markers do not draw in it.
			ScintillaScriptTextBox.Scintilla.Margins.Margin2.Mask = unchecked((int)0xFE000000);
			ScintillaScriptTextBox.Scintilla.Margins.Margin2.Width = 20;
			ScintillaScriptTextBox.Scintilla.Margins.Margin2.IsFoldMargin = true;
			ScintillaScriptTextBox.Scintilla.Margins.Margin2.IsClickable = true;

			//Smart indentation
			ScintillaScriptTextBox.Scintilla.Indentation.SmartIndentType = ScintillaNET.SmartIndent.Simple;
			// Tab inserts four spaces rather than a tab character (UseTabs is false), and
			// Backspace inside indentation removes one indentation level.
			ScintillaScriptTextBox.Scintilla.Indentation.TabIndents = false;
			ScintillaScriptTextBox.Scintilla.Indentation.BackspaceUnindents = true;
			ScintillaScriptTextBox.Scintilla.Indentation.UseTabs = false;
			ScintillaScriptTextBox.Scintilla.Indentation.TabWidth = 4;

			//Color the comment style like Python: comment line
			ScintillaScriptTextBox.Scintilla.Styles[1].ForeColor = Color.FromArgb(0x60, 0x60, 0x60);
			// Style slots are indexes defined by the Python lexer; the trailing comments name
			// which kind of text each slot covers.
			ScintillaScriptTextBox.Scintilla.Styles[1].Italic = true;

			// Make the triple quoted strings the same color as the string
			ScintillaScriptTextBox.Scintilla.Styles[6].ForeColor = ScintillaScriptTextBox.Scintilla.Styles[3].ForeColor; // Triple single quotes strings
			// Copies the current string colour from slot 3 at construction time; later changes to
			// slot 3 are not carried over.
			ScintillaScriptTextBox.Scintilla.Styles[7].ForeColor = ScintillaScriptTextBox.Scintilla.Styles[3].ForeColor; // Triple double quotes strings
		}

		/// <summary>
		/// Builds the controls without a model, so nothing is loaded and no preferences are
		/// applied. Unlike the model constructor, Tab is not accepted by the editor here.
		/// </summary>
		private PythonRegisterScriptFunctionControl()
		{
			// Only the basic editor settings are applied; highlighting, folding and indentation
			// are left at the designer defaults.
			InitializeComponent();

			ScintillaScriptTextBox.AcceptsTab = false;
			ScintillaScriptTextBox.ShowLineNumbers = true;
			ScintillaScriptTextBox.SelectionBackColor = SystemColors.Highlight;
			ScintillaScriptTextBox.SelectionForeColor = SystemColors.HighlightText;
			ScintillaScriptTextBox.BorderStyle = BorderStyle.Fixed3D;
			ScintillaScriptTextBox.ContextMenuPopulated += ScintillaScriptTextBox_ContextMenuPopulated;

			//Replace the binding for ctrl+I because we use the same shortcut
			ScintillaScriptTextBox.Scintilla.Commands.RemoveBinding(Keys.I, Keys.Control, ScintillaNET.BindableCommand.IncrementalSearch);
		}

		/// <summary>
		/// A missing "script" key counts as an empty script, so an empty editor does not create the
		/// key or report a change. NotifyChange fires only when the text really differs from the
		/// stored script.
		/// </summary>
		internal void ScriptTextBox_TextChanged(object sender, EventArgs e)
		{
			var text = ScintillaScriptTextBox.Text;

			string oldScript;
			if (!FunctionDefinitionModel.Settings.TryGetValue("script", out oldScript))
				oldScript = String.Empty;

			if (text != oldScript)
			{
				FunctionDefinitionModel.Settings["script"] = text;
				NotifyChange();
			}
		}

		internal void ScriptTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control & e.KeyCode == Keys.A)
			{
				ScintillaScriptTextBox.SelectAll();
			}
			else if (e.Control & e.KeyCode == Keys.I)
			{
				InsertInputParameter();
			}
			else if (e.Control & e.KeyCode == Keys.O)
			{
				InsertOutputParameter();
			}
		}

		/// <summary>
		/// Moves the selected rows one place up or down in the ListView only; callers must then
		/// rebuild the model from the list. Indices are copied first because removing and inserting
		/// items changes SelectedIndices while the loop runs.
		/// </summary>
		static void MoveSelection(bool upwards, ListView parametersListView)
		{
			var mView = parametersListView;
			int total = mView.Items.Count;
			int selectedItemsCount = mView.SelectedItems.Count;

			if (total <= 0 || selectedItemsCount <= 0)
				return;

			int[] selectedIdxs = new int[selectedItemsCount];
			mView.SelectedIndices.CopyTo(selectedIdxs, 0);

			ListViewItem item;
			int lastMovedItemIndex = -1;
			// Upwards walks the selection in ascending order and downwards in descending order, so
			// a moved row never lands on a selected row that has not moved yet. A row already at
			// the top (up) or bottom (down) stays put.
			if (upwards)
			{
				for (int i = 0; i < selectedIdxs.Length; i++)
				{
					int index = selectedIdxs[i];

					if (index - 1 >= 0)
					{
						item = mView.Items[index];
						mView.Items.RemoveAt(index);
						lastMovedItemIndex = index - 1;
						mView.Items.Insert(lastMovedItemIndex, item);
					}
				}
			}
			else
			{
				// Example with three rows and row 1 selected: 1+1 < 3, so row 1 is removed and
				// reinserted at 2, and lastMovedItemIndex becomes 2. With row 2 selected nothing
				// moves and the index stays -1.
				for (int i = selectedIdxs.Length - 1; i >= 0; --i)
				{
					int index = selectedIdxs[i];

					if (index + 1 < total)
					{
						item = mView.Items[index];
						mView.Items.RemoveAt(index);
						lastMovedItemIndex = index + 1;
						mView.Items.Insert(lastMovedItemIndex, item);
					}
				}
			}

			//Select correct items and scroll to visible
			if (lastMovedItemIndex != -1 && parametersListView.Items.Count > lastMovedItemIndex)
			{
				ListViewItem newSelectedItem = parametersListView.Items[lastMovedItemIndex];

				if (newSelectedItem != null)
				{
					newSelectedItem.Selected = true;
					parametersListView.FocusedItem = newSelectedItem;
				}
			}

			// Only called if we have changed the selected items
			if (lastMovedItemIndex != -1)
				parametersListView.EnsureVisible(lastMovedItemIndex);
			// Focus goes back to the list even when nothing moved, so the keyboard selection is
			// kept.
			parametersListView.Focus();
		}

		/// <summary>
		/// Column order must match the header order set in InitializeComponent: name, display name,
		/// type, allowed data types, description, required. A null argument gives an empty row with
		/// a null Tag, and UpdateInputArguments skips such rows.
		/// </summary>
		static ListViewItem BuildListViewFromInputArgument(InputParameter inputArgument)
		{
			List<string> columns = new List<string>();

			if (inputArgument != null)
			{
				columns.Add(inputArgument.Name);
				columns.Add(inputArgument.DisplayName);
				columns.Add(ParameterTypeWrapper.GetLocalizedName(inputArgument.ParameterType));
				if (inputArgument.AllowedDataTypes != null)
				{
					List<DataType> dataTypes = new List<DataType>(inputArgument.AllowedDataTypes);
					List<string> allowedDataTypesStrings = dataTypes.ConvertAll(delegate (DataType o) { return o.ToString(); });
					// For example, allowed types A and B show as "A, B"; null allowed types show
					// as an empty cell.
					string allowedDataTypesVisualString = String.Join(", ", allowedDataTypesStrings.ToArray());
					columns.Add(allowedDataTypesVisualString);
				}
				else
				{
					columns.Add(String.Empty);
				}

				columns.Add(inputArgument.Description);
				// The Required column shows Yes when the parameter is not optional.
				columns.Add(!inputArgument.IsOptional ? Resources.Yes : Resources.No);
			}

			// Tag keeps the parameter object itself, which is what the model gets back when it is
			// rebuilt from the list.
			return new ListViewItem(columns.ToArray()) { Tag = inputArgument };
		}

		/// <summary>
		/// Columns follow the output header order: name, display name, type, description. A null
		/// result gives an empty row with a null Tag.
		/// </summary>
		static ListViewItem BuildListViewFromOutputResult(OutputParameter outputResult)
		{
			List<string> columns = new List<string>();

			if (outputResult != null)
			{
				columns.Add(outputResult.Name);
				columns.Add(outputResult.DisplayName);
				columns.Add(ParameterTypeWrapper.GetLocalizedName(outputResult.ParameterType));
				columns.Add(outputResult.Description);
			}

			return new ListViewItem(columns.ToArray()) { Tag = outputResult };
		}

		void ApplyPreferences()
		{
			// Reads the font from the ExpressionPreferences found through the application's
			// PreferenceManager service.
			ExpressionPreferences expressionPreferences = Elteno.Dxp.Framework.ApplicationModel.AnalysisServices.GetService<PreferenceManager>().GetPreference<ExpressionPreferences>();

			ScintillaScriptTextBox.Font = expressionPreferences.FontInfo.ToCachedFont().ConvertToSystemDrawing();
		}

		private void UpdatePackageTextBox()
		{
			PackageTextBox.Text = FunctionDefinitionModel.Settings.ContainsKey("packages") ? FunctionDefinitionModel.Settings["packages"] : String.Empty;
		}

		/// <summary>
		/// Rebuilds every row from the model. BeginUpdate and EndUpdate keep the list from
		/// redrawing once per added row.
		/// </summary>
		void UpdateInputArgumentsListView()
		{
			InputArgumentsListView.BeginUpdate();

			InputArgumentsListView.Items.Clear();
			foreach (var parameter in FunctionDefinitionModel.InputParameters)
			{
				var item = BuildListViewFromInputArgument(parameter);
				InputArgumentsListView.Items.Add(item);
			}

			InputArgumentsListView.EndUpdate();
		}

		void UpdateOutputResultListView()
		{
			OutputResultListView.BeginUpdate();

			OutputResultListView.Items.Clear();
			foreach (var parameter in FunctionDefinitionModel.OutputParameters)
			{
				var item = BuildListViewFromOutputResult(parameter);
				OutputResultListView.Items.Add(item);
			}

			OutputResultListView.EndUpdate();
		}

		void UpdateScriptTextBox()
		{
			ScintillaScriptTextBox.Text = FunctionDefinitionModel.Settings.ContainsKey("script") ? FunctionDefinitionModel.Settings["script"] : String.Empty;
		}


		private void InputArgumentsListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			EnableInputArgsButtons();
		}

		private void InputArgMoveUpButton_Click(object sender, System.EventArgs e)
		{
			MoveSelection(true, InputArgumentsListView);
			UpdateInputArguments();
		}

		private void InputArgMoveDownButton_Click(object sender, System.EventArgs e)
		{
			MoveSelection(false, InputArgumentsListView);
			UpdateInputArguments();
		}

		/// <summary>
		/// Move buttons follow the first selected index: with four rows and row 3 selected, 3+1
		/// equals 4, so Move Down is disabled; with row 0 selected, Move Up is disabled.
		/// </summary>
		private void EnableInputArgsButtons()
		{
			if (InputArgumentsListView.SelectedItems.Count > 0)
			{
				RemoveInputArgumentButton.Enabled = true;
				InputArgMoveDownButton.Enabled = (InputArgumentsListView.SelectedIndices[0] + 1) != InputArgumentsListView.Items.Count;
				InputArgMoveUpButton.Enabled = InputArgumentsListView.SelectedIndices[0] != 0;
				RemoveInputArgumentButton.Enabled = true;
				EditInputArgumentButton.Enabled = true;
			}
			else
			{
				RemoveInputArgumentButton.Enabled = false;
				InputArgMoveDownButton.Enabled = false;
				InputArgMoveUpButton.Enabled = false;
				EditInputArgumentButton.Enabled = false;
			}

		}

		private void EnableOutputResultsButtons()
		{
			if (OutputResultListView.SelectedItems.Count > 0)
			{
				OutputResultRemoveButton.Enabled = true;
				OutputResultEditButton.Enabled = true;
				OutputArgMoveDownButton.Enabled = (OutputResultListView.SelectedIndices[0] + 1) != OutputResultListView.Items.Count;
				OutputArgMoveUpButton.Enabled = OutputResultListView.SelectedIndices[0] != 0;
			}
			else
			{
				OutputResultRemoveButton.Enabled = false;
				OutputResultEditButton.Enabled = false;
				OutputArgMoveDownButton.Enabled = false;
				OutputArgMoveUpButton.Enabled = false;
			}
		}


		/// <summary>
		/// Passing null to the dialog opens it for a new argument. The new row is appended,
		/// scrolled into view and then copied into the model.
		/// </summary>
		private void AddInputArgumentButton_Click(object sender, EventArgs e)
		{
			using (var inputDialog = new InputArgumentDialog(FunctionDefinitionModel, null))
			{
				if (inputDialog.ShowDialog(this) == DialogResult.OK)
				{
					ListViewItem item = BuildListViewFromInputArgument(inputDialog.InputArgument);

					InputArgumentsListView.Items.Add(item);
					if (item != null)
						InputArgumentsListView.EnsureVisible(item.Index);
					UpdateInputArguments();
				}
			}
		}

		private void EditInputArgumentButton_Click(object sender, EventArgs e)
		{
			EditInputArgument();
		}

		/// <summary>
		/// Removes the first selected row and selects the row above it, or row 0 when the first row
		/// was removed. For example, removing row 2 of four selects row 1. The model is rebuilt and
		/// NotifyChange is called even when nothing was selected.
		/// </summary>
		private void OutputResultRemoveButton_Click(object sender, EventArgs e)
		{
			if (OutputResultListView.SelectedItems.Count > 0)
			{
				var mView = OutputResultListView;
				int total = mView.Items.Count;
				int selectedItemsCount = mView.SelectedItems.Count;

				if (total <= 0 || selectedItemsCount <= 0)
					return;

				int selectedItem = mView.SelectedIndices[0];

				mView.Items.RemoveAt(selectedItem);
				if (mView.Items.Count > 0)
				{
					if (selectedItem > 0)
					{
						mView.Items[selectedItem - 1].Selected = true;
					}
					else
					{
						mView.Items[0].Selected = true;
					}
				}
			}
			UpdateOutputResults();
		}

		private void OutputResultEditButton_Click(object sender, EventArgs e)
		{
			EditOutputResult();
		}

		/// <summary>
		/// The ListView is the authority for order and content: the model's input list is cleared
		/// and refilled from row Tags in display order, and rows with a null Tag are left out.
		/// </summary>
		private void UpdateInputArguments()
		{
			FunctionDefinitionModel.InputParameters.Clear();
			foreach (ListViewItem item in InputArgumentsListView.Items)
			{
				var inputArgument = (InputParameter)item.Tag;
				if (inputArgument != null)
				{
					FunctionDefinitionModel.InputParameters.Add(inputArgument);
				}
			}
			NotifyChange();
		}

		/// <summary>
		/// Same rebuild as UpdateInputArguments, applied to the output results list.
		/// </summary>
		private void UpdateOutputResults()
		{
			FunctionDefinitionModel.OutputParameters.Clear();
			foreach (ListViewItem item in OutputResultListView.Items)
			{
				var outputArgument = (OutputParameter)item.Tag;
				if (outputArgument != null)
				{
					FunctionDefinitionModel.OutputParameters.Add(outputArgument);
				}
			}
			NotifyChange();
		}

		private void OutputResultAddButton_Click(object sender, EventArgs e)
		{
			using (var dialog = new OutputResultDialog(FunctionDefinitionModel, null))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					ListViewItem item = BuildListViewFromOutputResult(dialog.OutputResult);
					OutputResultListView.Items.Add(item);
					UpdateOutputResults();
				}
			}
		}

		private void OutputResultListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			EnableOutputResultsButtons();
		}

		/// <summary>
		/// Edits the first selected argument in its dialog. On OK the row at the same index is
		/// replaced, the model is rebuilt and the new row is reselected. Focus returns to the list
		/// whether or not the dialog was accepted.
		/// </summary>
		private void EditInputArgument()
		{
			var mView = InputArgumentsListView;
			int total = mView.Items.Count;
			int selectedItemsCount = mView.SelectedItems.Count;

			if (total <= 0 || selectedItemsCount <= 0)
				return;

			int selected = mView.SelectedIndices[0];

			var inputArgument = (InputParameter)InputArgumentsListView.Items[selected].Tag;
			if (inputArgument != null)
			{
				using (var dialog = new InputArgumentDialog(FunctionDefinitionModel, inputArgument))
				{
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						// The assignment expression yields the new item, so it can be focused and
						// selected after the model rebuild.
						var item = (InputArgumentsListView.Items[selected] = BuildListViewFromInputArgument(dialog.InputArgument));
						UpdateInputArguments();
						InputArgumentsListView.FocusedItem = item;
						item.Selected = true;
					}
					InputArgumentsListView.Focus();
				}
			}
		}

		/// <summary>
		/// Mirrors EditInputArgument for output results: the row is replaced in place, the model
		/// rebuilt and the row reselected.
		/// </summary>
		private void EditOutputResult()
		{
			var mView = OutputResultListView;
			int total = mView.Items.Count;
			int selectedItemsCount = mView.SelectedItems.Count;

			if (total <= 0 || selectedItemsCount <= 0)
				return;
			int selected = mView.SelectedIndices[0];

			var outputResult = (OutputParameter)OutputResultListView.Items[selected].Tag;
			if (outputResult != null)
			{
				using (var dialog = new OutputResultDialog(FunctionDefinitionModel, outputResult))
				{
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						var item = (OutputResultListView.Items[selected] = BuildListViewFromOutputResult(dialog.OutputResult));
						UpdateOutputResults();
						OutputResultListView.FocusedItem = item;
						item.Selected = true;

					}
					OutputResultListView.Focus();

				}
			}
		}

		/// <summary>
		/// Same removal and reselection rule as OutputResultRemoveButton_Click, but it returns
		/// early when nothing is selected, so the model is only rebuilt after a real removal.
		/// </summary>
		private void RemoveInputArgumentButton_Click(object sender, EventArgs e)
		{
			var mView = InputArgumentsListView;

			if (mView.SelectedItems == null || mView.SelectedItems.Count <= 0) return;
			int total = mView.Items.Count;
			int selectedItemsCount = mView.SelectedItems.Count;

			if (total <= 0 || selectedItemsCount <= 0)
				return;

			int selectedItem = mView.SelectedIndices[0];

			mView.Items.RemoveAt(selectedItem);
			if (mView.Items.Count > 0)
			{
				if (selectedItem > 0)
				{
					mView.Items[selectedItem - 1].Selected = true;
				}
				else
				{
					mView.Items[0].Selected = true;
				}
			}
			UpdateInputArguments();
		}

		/// <summary>
		/// Every keystroke updates the model description and raises NotifyChange.
		/// </summary>
		private void FunctionDescriptionTextBox_TextChanged(object sender, EventArgs e)
		{
			FunctionDefinitionModel.Description = FunctionDescriptionTextBox.Text;
			NotifyChange();
		}

		private void AllowCachingCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			FunctionDefinitionModel.AllowCaching = allowCachingCheckBox.Checked;
			NotifyChange();
		}

		private void InputArgumentsListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			EditInputArgument();
		}

		private void OutputResultListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			EditOutputResult();
		}

		private void FunctionDescriptionTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control & e.KeyCode == Keys.A)
			{
				FunctionDescriptionTextBox.SelectAll();
			}
		}

		private void InputParameterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InsertInputParameter();
		}

		/// <summary>
		/// Insert a new InputParameter based on text selection
		/// </summary>
		private void InsertInputParameter()
		{
			var parameterName = ScintillaScriptTextBox.SelectedText.Trim();

			//Find the input parameter if it exists, use it as a reference to update it
			InputParameter parameter = null;
			foreach (var inputParameter in FunctionDefinitionModel.InputParameters)
			{
				if (parameterName.EqualsOrdinal(inputParameter.Name))
				{
					parameter = inputParameter;
					break;
				}
			}

			using (var dialog = new InputArgumentDialog(FunctionDefinitionModel, parameter))
			{
				dialog.ArgumentName = parameterName;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					if (parameter == null)
					{
						//Add the new input parameter to the list view
						InputArgumentsListView.Items.Add(BuildListViewFromInputArgument(dialog.InputArgument));
					}
					else
					{
						//Find the list item to modify
						int i = 0;
						// The row is found by reference equality between its Tag and the matched
						// parameter, which works because rows keep the model's own objects.
						foreach (ListViewItem item in InputArgumentsListView.Items)
						{
							if (item.Tag == parameter)
								break;
							i++;
						}

						//Replace the list view item
						InputArgumentsListView.Items[i] = BuildListViewFromInputArgument(dialog.InputArgument);
					}

					// The model is rebuilt from the list so it picks up the new or replaced row.
					UpdateInputArguments();
				}
			}
		}

		private void OutputParameterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InsertOutputParameter();
		}

		/// <summary>
		/// Insert a new OutputParameter based on text selection
		/// </summary>
		private void InsertOutputParameter()
		{
			var parameterName = ScintillaScriptTextBox.SelectedText.Trim();

			//Find the output parameter if it exists, use it as a reference to update it
			OutputParameter parameter = null;
			foreach (var outputParameter in FunctionDefinitionModel.OutputParameters)
			{
				if (parameterName.EqualsOrdinal(outputParameter.Name))
				{
					parameter = outputParameter;
					break;
				}
			}

			using (var dialog = new OutputResultDialog(FunctionDefinitionModel, parameter))
			{
				dialog.ArgumentName = parameterName;

				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					if (parameter == null)
					{
						//Add the new output parameter to the list view
						OutputResultListView.Items.Add(BuildListViewFromOutputResult(dialog.OutputResult));
					}
					else
					{
						//Find the list item to modify
						int i = 0;
						foreach (ListViewItem item in OutputResultListView.Items)
						{
							if (item.Tag == parameter)
								break;
							i++;
						}

						//Replace the list view item
						OutputResultListView.Items[i] = BuildListViewFromOutputResult(dialog.OutputResult);
					}

					UpdateOutputResults();
				}
			}
		}

		/// <summary>
		/// Runs each time the editor fills its context menu, so the two items are added to that
		/// menu anew each time. Both are enabled only when some text is selected, since the
		/// selection becomes the parameter name.
		/// </summary>
		private void ScintillaScriptTextBox_ContextMenuPopulated(object sender, CancelEventArgs e)
		{
			var menu = (ContextMenuStrip)sender;

			//Add an option to add an input parameter with the selected text as it's value
			var inputItem = menu.Items.Add(Resources.ScintillaTextBoxAddInputParameter);
			inputItem.Enabled = ScintillaScriptTextBox.Scintilla.Selection.Length > 0;
			inputItem.Click += new EventHandler(InputParameterToolStripMenuItem_Click);

			//Add an option to add an output parameter with the selected text as it's value
			var outputItem = menu.Items.Add(Resources.ScintillaTextBoxAddOutputParameter);
			outputItem.Enabled = ScintillaScriptTextBox.Scintilla.Selection.Length > 0;
			outputItem.Click += new EventHandler(OutputParameterToolStripMenuItem_Click);
		}

		private void OutputArgMoveUpButton_Click(object sender, EventArgs e)
		{
			MoveSelection(true, OutputResultListView);
			UpdateOutputResults();
		}

		private void OutputArgMoveDownButton_Click(object sender, EventArgs e)
		{
			MoveSelection(false, OutputResultListView);
			UpdateOutputResults();
		}

		/// <summary>
		/// Writes the packages text to the model on every change, creating the key if it is absent.
		/// </summary>
		private void PackageTextBox_TextChanged(object sender, EventArgs e)
		{
			FunctionDefinitionModel.Settings["packages"] = PackageTextBox.Text;
			NotifyChange();
		}

		/// <summary>
		/// Disposes the designer container along with its components before the base control is
		/// disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: it creates the controls, applies localized text and layout from the
		/// control's resources, and wires every event handler. It must run before any code reads
		/// these fields.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PythonRegisterScriptFunctionControl));
			this.tabControl1 = new TabControl();
			this.ScriptPage = new TabPage();
			this.ScintillaScriptTextBox = new ScintillaTextBox();
			this.InputArgumentsPage = new TabPage();
			this.label2 = new Label();
			this.InputArgMoveDownButton = new Button();
			this.InputArgMoveUpButton = new Button();
			this.EditInputArgumentButton = new Button();
			this.RemoveInputArgumentButton = new Button();
			this.AddInputArgumentButton = new Button();
			this.InputArgumentsListView = new ListView();
			this.InputArgName = new ColumnHeader();
			this.InputDisplayName = new ColumnHeader();
			this.InputArgEltenoType = new ColumnHeader();
			this.InputArgAllowedDataTypes = new ColumnHeader();
			this.InputArgDescription = new ColumnHeader();
			this.InputArgRequired = new ColumnHeader();
			this.OutputResultsPage = new TabPage();
			this.OutputArgMoveDownButton = new Button();
			this.OutputArgMoveUpButton = new Button();
			this.label4 = new Label();
			this.OutputResultEditButton = new Button();
			this.OutputResultRemoveButton = new Button();
			this.OutputResultAddButton = new Button();
			this.OutputResultListView = new ListView();
			this.OutputResultName = new ColumnHeader();
			this.OutputResultDisplayName = new ColumnHeader();
			this.OutputResultEltenoType = new ColumnHeader();
			this.OutputResultDescription = new ColumnHeader();
			this.ScriptContextMenuStrip = new ContextMenuStrip(this.components);
			this.allowCachingCheckBox = new CheckBox();
			this.descriptionPanel = new Panel();
			this.label3 = new Label();
			this.FunctionDescriptionTextBox = new MultilineTextbox();
			this.topOuterPanel = new Panel();
			this.label5 = new Label();
			this.PackageTextBox = new TextBox();
			this.tabControl1.SuspendLayout();
			this.ScriptPage.SuspendLayout();
			this.InputArgumentsPage.SuspendLayout();
			this.OutputResultsPage.SuspendLayout();
			this.descriptionPanel.SuspendLayout();
			this.topOuterPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add(this.ScriptPage);
			this.tabControl1.Controls.Add(this.InputArgumentsPage);
			this.tabControl1.Controls.Add(this.OutputResultsPage);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// ScriptPage
			// 
			this.ScriptPage.BackColor = Color.Transparent;
			this.ScriptPage.Controls.Add(this.ScintillaScriptTextBox);
			resources.ApplyResources(this.ScriptPage, "ScriptPage");
			this.ScriptPage.Name = "ScriptPage";
			this.ScriptPage.UseVisualStyleBackColor = true;
			// 
			// ScintillaScriptTextBox
			// 
			this.ScintillaScriptTextBox.AcceptsReturn = true;
			this.ScintillaScriptTextBox.AcceptsTab = true;
			resources.ApplyResources(this.ScintillaScriptTextBox, "ScintillaScriptTextBox");
			this.ScintillaScriptTextBox.BackColor = SystemColors.Window;
			this.ScintillaScriptTextBox.BorderStyle = BorderStyle.None;
			this.ScintillaScriptTextBox.CurrentPos = 0;
			this.ScintillaScriptTextBox.HideSelection = false;
			this.ScintillaScriptTextBox.IsReadOnly = false;
			this.ScintillaScriptTextBox.Name = "ScintillaScriptTextBox";
			this.ScintillaScriptTextBox.ScrollBars = ScrollBars.None;
			this.ScintillaScriptTextBox.SelectionBackColor = Color.Empty;
			this.ScintillaScriptTextBox.SelectionForeColor = Color.Empty;
			this.ScintillaScriptTextBox.SelectionLength = 0;
			this.ScintillaScriptTextBox.SelectionStart = 0;
			this.ScintillaScriptTextBox.ShowFoldMargin = false;
			this.ScintillaScriptTextBox.ShowLineNumbers = false;
			this.ScintillaScriptTextBox.ShowMarkerMargin = false;
			this.ScintillaScriptTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.None;
			this.ScintillaScriptTextBox.WordWrap = false;
			this.ScintillaScriptTextBox.KeyDown += new KeyEventHandler(this.ScriptTextBox_KeyDown);
			this.ScintillaScriptTextBox.TextChanged += new EventHandler(this.ScriptTextBox_TextChanged);
			// 
			// InputArgumentsPage
			// 
			this.InputArgumentsPage.Controls.Add(this.label2);
			this.InputArgumentsPage.Controls.Add(this.InputArgMoveDownButton);
			this.InputArgumentsPage.Controls.Add(this.InputArgMoveUpButton);
			this.InputArgumentsPage.Controls.Add(this.EditInputArgumentButton);
			this.InputArgumentsPage.Controls.Add(this.RemoveInputArgumentButton);
			this.InputArgumentsPage.Controls.Add(this.AddInputArgumentButton);
			this.InputArgumentsPage.Controls.Add(this.InputArgumentsListView);
			resources.ApplyResources(this.InputArgumentsPage, "InputArgumentsPage");
			this.InputArgumentsPage.Name = "InputArgumentsPage";
			this.InputArgumentsPage.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// InputArgMoveDownButton
			// 
			resources.ApplyResources(this.InputArgMoveDownButton, "InputArgMoveDownButton");
			this.InputArgMoveDownButton.Name = "InputArgMoveDownButton";
			this.InputArgMoveDownButton.UseVisualStyleBackColor = true;
			this.InputArgMoveDownButton.Click += new EventHandler(this.InputArgMoveDownButton_Click);
			// 
			// InputArgMoveUpButton
			// 
			resources.ApplyResources(this.InputArgMoveUpButton, "InputArgMoveUpButton");
			this.InputArgMoveUpButton.Name = "InputArgMoveUpButton";
			this.InputArgMoveUpButton.UseVisualStyleBackColor = true;
			this.InputArgMoveUpButton.Click += new EventHandler(this.InputArgMoveUpButton_Click);
			// 
			// EditInputArgumentButton
			// 
			resources.ApplyResources(this.EditInputArgumentButton, "EditInputArgumentButton");
			this.EditInputArgumentButton.Name = "EditInputArgumentButton";
			this.EditInputArgumentButton.UseVisualStyleBackColor = true;
			this.EditInputArgumentButton.Click += new EventHandler(this.EditInputArgumentButton_Click);
			// 
			// RemoveInputArgumentButton
			// 
			resources.ApplyResources(this.RemoveInputArgumentButton, "RemoveInputArgumentButton");
			this.RemoveInputArgumentButton.Name = "RemoveInputArgumentButton";
			this.RemoveInputArgumentButton.UseVisualStyleBackColor = true;
			this.RemoveInputArgumentButton.Click += new EventHandler(this.RemoveInputArgumentButton_Click);
			// 
			// AddInputArgumentButton
			// 
			resources.ApplyResources(this.AddInputArgumentButton, "AddInputArgumentButton");
			this.AddInputArgumentButton.Name = "AddInputArgumentButton";
			this.AddInputArgumentButton.UseVisualStyleBackColor = true;
			this.AddInputArgumentButton.Click += new EventHandler(this.AddInputArgumentButton_Click);
			// 
			// InputArgumentsListView
			// 
			resources.ApplyResources(this.InputArgumentsListView, "InputArgumentsListView");
			this.InputArgumentsListView.Columns.AddRange(new ColumnHeader[] {
				this.InputArgName,
				this.InputDisplayName,
				this.InputArgEltenoType,
				this.InputArgAllowedDataTypes,
				this.InputArgDescription,
				this.InputArgRequired});
			this.InputArgumentsListView.FullRowSelect = true;
			this.InputArgumentsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.InputArgumentsListView.HideSelection = false;
			this.InputArgumentsListView.MultiSelect = false;
			this.InputArgumentsListView.Name = "InputArgumentsListView";
			this.InputArgumentsListView.ShowItemToolTips = true;
			this.InputArgumentsListView.UseCompatibleStateImageBehavior = false;
			this.InputArgumentsListView.View = View.Details;
			this.InputArgumentsListView.SelectedIndexChanged += new EventHandler(this.InputArgumentsListView_SelectedIndexChanged);
			this.InputArgumentsListView.MouseDoubleClick += new MouseEventHandler(this.InputArgumentsListView_MouseDoubleClick);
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
			this.OutputResultsPage.Controls.Add(this.OutputArgMoveDownButton);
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
			// OutputArgMoveDownButton
			// 
			resources.ApplyResources(this.OutputArgMoveDownButton, "OutputArgMoveDownButton");
			this.OutputArgMoveDownButton.Name = "OutputArgMoveDownButton";
			this.OutputArgMoveDownButton.UseVisualStyleBackColor = true;
			this.OutputArgMoveDownButton.Click += new EventHandler(this.OutputArgMoveDownButton_Click);
			// 
			// OutputArgMoveUpButton
			// 
			resources.ApplyResources(this.OutputArgMoveUpButton, "OutputArgMoveUpButton");
			this.OutputArgMoveUpButton.Name = "OutputArgMoveUpButton";
			this.OutputArgMoveUpButton.UseVisualStyleBackColor = true;
			this.OutputArgMoveUpButton.Click += new EventHandler(this.OutputArgMoveUpButton_Click);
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
			this.OutputResultEditButton.Click += new EventHandler(this.OutputResultEditButton_Click);
			// 
			// OutputResultRemoveButton
			// 
			resources.ApplyResources(this.OutputResultRemoveButton, "OutputResultRemoveButton");
			this.OutputResultRemoveButton.Name = "OutputResultRemoveButton";
			this.OutputResultRemoveButton.UseVisualStyleBackColor = true;
			this.OutputResultRemoveButton.Click += new EventHandler(this.OutputResultRemoveButton_Click);
			// 
			// OutputResultAddButton
			// 
			resources.ApplyResources(this.OutputResultAddButton, "OutputResultAddButton");
			this.OutputResultAddButton.Name = "OutputResultAddButton";
			this.OutputResultAddButton.UseVisualStyleBackColor = true;
			this.OutputResultAddButton.Click += new EventHandler(this.OutputResultAddButton_Click);
			// 
			// OutputResultListView
			// 
			resources.ApplyResources(this.OutputResultListView, "OutputResultListView");
			this.OutputResultListView.Columns.AddRange(new ColumnHeader[] {
				this.OutputResultName,
				this.OutputResultDisplayName,
				this.OutputResultEltenoType,
				this.OutputResultDescription});
			this.OutputResultListView.FullRowSelect = true;
			this.OutputResultListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.OutputResultListView.HideSelection = false;
			this.OutputResultListView.MultiSelect = false;
			this.OutputResultListView.Name = "OutputResultListView";
			this.OutputResultListView.ShowItemToolTips = true;
			this.OutputResultListView.UseCompatibleStateImageBehavior = false;
			this.OutputResultListView.View = View.Details;
			this.OutputResultListView.SelectedIndexChanged += new EventHandler(this.OutputResultListView_SelectedIndexChanged);
			this.OutputResultListView.MouseDoubleClick += new MouseEventHandler(this.OutputResultListView_MouseDoubleClick);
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
			// ScriptContextMenuStrip
			// 
			this.ScriptContextMenuStrip.Name = "ScriptContextMenuStrip";
			resources.ApplyResources(this.ScriptContextMenuStrip, "ScriptContextMenuStrip");
			// 
			// allowCachingCheckBox
			// 
			resources.ApplyResources(this.allowCachingCheckBox, "allowCachingCheckBox");
			this.allowCachingCheckBox.Checked = true;
			this.allowCachingCheckBox.CheckState = CheckState.Checked;
			this.allowCachingCheckBox.Name = "allowCachingCheckBox";
			this.allowCachingCheckBox.UseVisualStyleBackColor = true;
			this.allowCachingCheckBox.CheckedChanged += new EventHandler(this.AllowCachingCheckBox_CheckedChanged);
			// 
			// descriptionPanel
			// 
			resources.ApplyResources(this.descriptionPanel, "descriptionPanel");
			this.descriptionPanel.Controls.Add(this.label3);
			this.descriptionPanel.Controls.Add(this.FunctionDescriptionTextBox);
			this.descriptionPanel.Name = "descriptionPanel";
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
			this.FunctionDescriptionTextBox.TextChanged += new EventHandler(this.FunctionDescriptionTextBox_TextChanged);
			this.FunctionDescriptionTextBox.KeyDown += new KeyEventHandler(this.FunctionDescriptionTextBox_KeyDown);
			// 
			// topOuterPanel
			// 
			resources.ApplyResources(this.topOuterPanel, "topOuterPanel");
			this.topOuterPanel.Controls.Add(this.label5);
			this.topOuterPanel.Controls.Add(this.PackageTextBox);
			this.topOuterPanel.Controls.Add(this.descriptionPanel);
			this.topOuterPanel.Name = "topOuterPanel";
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
			this.PackageTextBox.TextChanged += new EventHandler(this.PackageTextBox_TextChanged);
			// 
			// PythonRegisterScriptFunctionControl
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.topOuterPanel);
			this.Controls.Add(this.allowCachingCheckBox);
			this.Controls.Add(this.tabControl1);
			this.Name = "PythonRegisterScriptFunctionControl";
			this.tabControl1.ResumeLayout(false);
			this.ScriptPage.ResumeLayout(false);
			this.InputArgumentsPage.ResumeLayout(false);
			this.InputArgumentsPage.PerformLayout();
			this.OutputResultsPage.ResumeLayout(false);
			this.OutputResultsPage.PerformLayout();
			this.descriptionPanel.ResumeLayout(false);
			this.descriptionPanel.PerformLayout();
			this.topOuterPanel.ResumeLayout(false);
			this.topOuterPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
