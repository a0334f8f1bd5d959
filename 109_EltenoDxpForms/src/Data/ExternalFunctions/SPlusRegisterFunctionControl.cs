/*
 * Lets the user view and edit a function definition model through text boxes, a caching check box
 * and two list views of input and output parameters. The constructor copies the model into the
 * widgets. Each text or check change writes straight back to the model and calls NotifyChange.
 * Parameter rows carry their parameter object in Tag, and every add, edit, remove or move changes
 * the list view first. UpdateInputArguments or UpdateOutputResults then rebuilds the model's list
 * from the rows, so the row order becomes the parameter order. Button enabled states follow the
 * first selected row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// A control that displays and allows editing of a FunctionDefinitionModel of type SPlus
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SPlusRegisterFunctionControl : BaseRegisterFunctionControl
	{
		/// <summary>
		/// Key in the model's Settings under which the package text box value is read and stored.
		/// </summary>
		private const string PackageKey = "package";

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage InputArgumentsPage;
		private System.Windows.Forms.TabPage OutputResultsPage;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox FunctionDescriptionTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox FunctionNameTextBox;
		private System.Windows.Forms.ListView InputArgumentsListView;
		private System.Windows.Forms.ColumnHeader InputArgName;
		private System.Windows.Forms.ColumnHeader InputArgEltenoType;
		private System.Windows.Forms.ColumnHeader InputArgRequired;
		private System.Windows.Forms.Button AddInputArgumentButton;
		private System.Windows.Forms.Button RemoveInputArgumentButton;
		private System.Windows.Forms.Button EditInputArgumentButton;
		private System.Windows.Forms.Button OutputResultEditButton;
		private System.Windows.Forms.Button OutputResultRemoveButton;
		private System.Windows.Forms.Button OutputResultAddButton;
		private System.Windows.Forms.ListView OutputResultListView;
		private System.Windows.Forms.ColumnHeader OutputResultName;
		private System.Windows.Forms.ColumnHeader OutputResultEltenoType;
		private System.Windows.Forms.ColumnHeader InputArgDescription;
		private System.Windows.Forms.ColumnHeader OutputResultDescription;
		private System.Windows.Forms.Button InputArgMoveDown;
		private System.Windows.Forms.Button InputArgMoveUpButton;
		private System.Windows.Forms.ColumnHeader InputArgAllowedDataTypes;
		private System.Windows.Forms.ColumnHeader InputDisplayName;
		private System.Windows.Forms.ColumnHeader OutputResultDisplayName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox PackageTextBox;
		private System.Windows.Forms.CheckBox allowCachingCheckBox;
		private System.Windows.Forms.Button OutputArgMoveDown;
		private System.Windows.Forms.Button OutputArgMoveUpButton;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="model"></param>
		public SPlusRegisterFunctionControl(FunctionDefinitionModel model)
			: base(model)
		{
			// Must run before any widget field is touched. The handlers it wires can fire on the
			// assignments below, writing the same values back to the model and calling
			// NotifyChange.
			InitializeComponent();
			FunctionNameTextBox.Text = FunctionDefinitionModel.FunctionName;
			FunctionDescriptionTextBox.Text = FunctionDefinitionModel.Description;
			allowCachingCheckBox.Checked = FunctionDefinitionModel.AllowCaching;
			UpdatePackageTextBox();
			UpdateInputArgumentsListView();
			UpdateOutputResultListView();
			// Runs after the lists are filled; no row is selected yet, so these leave edit, remove
			// and move buttons disabled.
			EnableInputArgsButtons();
			EnableOutputResultsButtons();
		}

		/// <summary>
		/// Builds the widgets only; no model values are loaded and no button states are set.
		/// </summary>
		private SPlusRegisterFunctionControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPlusRegisterFunctionControl));
			tabControl1 = new System.Windows.Forms.TabControl();
			InputArgumentsPage = new System.Windows.Forms.TabPage();
			label1 = new System.Windows.Forms.Label();
			InputArgMoveDown = new System.Windows.Forms.Button();
			InputArgMoveUpButton = new System.Windows.Forms.Button();
			EditInputArgumentButton = new System.Windows.Forms.Button();
			RemoveInputArgumentButton = new System.Windows.Forms.Button();
			AddInputArgumentButton = new System.Windows.Forms.Button();
			InputArgumentsListView = new System.Windows.Forms.ListView();
			InputArgName = new System.Windows.Forms.ColumnHeader();
			InputDisplayName = new System.Windows.Forms.ColumnHeader();
			InputArgEltenoType = new System.Windows.Forms.ColumnHeader();
			InputArgAllowedDataTypes = new System.Windows.Forms.ColumnHeader();
			InputArgDescription = new System.Windows.Forms.ColumnHeader();
			InputArgRequired = new System.Windows.Forms.ColumnHeader();
			OutputResultsPage = new System.Windows.Forms.TabPage();
			OutputArgMoveDown = new System.Windows.Forms.Button();
			OutputArgMoveUpButton = new System.Windows.Forms.Button();
			label4 = new System.Windows.Forms.Label();
			OutputResultEditButton = new System.Windows.Forms.Button();
			OutputResultRemoveButton = new System.Windows.Forms.Button();
			OutputResultAddButton = new System.Windows.Forms.Button();
			OutputResultListView = new System.Windows.Forms.ListView();
			OutputResultName = new System.Windows.Forms.ColumnHeader();
			OutputResultDisplayName = new System.Windows.Forms.ColumnHeader();
			OutputResultEltenoType = new System.Windows.Forms.ColumnHeader();
			OutputResultDescription = new System.Windows.Forms.ColumnHeader();
			label2 = new System.Windows.Forms.Label();
			FunctionNameTextBox = new System.Windows.Forms.TextBox();
			label3 = new System.Windows.Forms.Label();
			FunctionDescriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			label5 = new System.Windows.Forms.Label();
			PackageTextBox = new System.Windows.Forms.TextBox();
			allowCachingCheckBox = new System.Windows.Forms.CheckBox();
			tabControl1.SuspendLayout();
			InputArgumentsPage.SuspendLayout();
			OutputResultsPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			resources.ApplyResources(tabControl1, "tabControl1");
			tabControl1.Controls.Add(InputArgumentsPage);
			tabControl1.Controls.Add(OutputResultsPage);
			tabControl1.Name = "tabControl1";
			tabControl1.SelectedIndex = 0;
			// 
			// InputArgumentsPage
			// 
			InputArgumentsPage.Controls.Add(label1);
			InputArgumentsPage.Controls.Add(InputArgMoveDown);
			InputArgumentsPage.Controls.Add(InputArgMoveUpButton);
			InputArgumentsPage.Controls.Add(EditInputArgumentButton);
			InputArgumentsPage.Controls.Add(RemoveInputArgumentButton);
			InputArgumentsPage.Controls.Add(AddInputArgumentButton);
			InputArgumentsPage.Controls.Add(InputArgumentsListView);
			resources.ApplyResources(InputArgumentsPage, "InputArgumentsPage");
			InputArgumentsPage.Name = "InputArgumentsPage";
			InputArgumentsPage.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// InputArgMoveDown
			// 
			resources.ApplyResources(InputArgMoveDown, "InputArgMoveDown");
			InputArgMoveDown.Name = "InputArgMoveDown";
			InputArgMoveDown.UseVisualStyleBackColor = true;
			InputArgMoveDown.Click += new System.EventHandler(InputArgMoveDown_Click);
			// 
			// InputArgMoveUpButton
			// 
			resources.ApplyResources(InputArgMoveUpButton, "InputArgMoveUpButton");
			InputArgMoveUpButton.Name = "InputArgMoveUpButton";
			InputArgMoveUpButton.UseVisualStyleBackColor = true;
			InputArgMoveUpButton.Click += new System.EventHandler(InputArgMoveUpButton_Click);
			// 
			// EditInputArgumentButton
			// 
			resources.ApplyResources(EditInputArgumentButton, "EditInputArgumentButton");
			EditInputArgumentButton.Name = "EditInputArgumentButton";
			EditInputArgumentButton.UseVisualStyleBackColor = true;
			EditInputArgumentButton.Click += new System.EventHandler(EditInputArgumentButton_Click);
			// 
			// RemoveInputArgumentButton
			// 
			resources.ApplyResources(RemoveInputArgumentButton, "RemoveInputArgumentButton");
			RemoveInputArgumentButton.Name = "RemoveInputArgumentButton";
			RemoveInputArgumentButton.UseVisualStyleBackColor = true;
			RemoveInputArgumentButton.Click += new System.EventHandler(RemoveInputArgumentButton_Click);
			// 
			// AddInputArgumentButton
			// 
			resources.ApplyResources(AddInputArgumentButton, "AddInputArgumentButton");
			AddInputArgumentButton.Name = "AddInputArgumentButton";
			AddInputArgumentButton.UseVisualStyleBackColor = true;
			AddInputArgumentButton.Click += new System.EventHandler(AddInputArgumentButton_Click);
			// 
			// InputArgumentsListView
			// 
			resources.ApplyResources(InputArgumentsListView, "InputArgumentsListView");
			InputArgumentsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { InputArgName, InputDisplayName, InputArgEltenoType, InputArgAllowedDataTypes, InputArgDescription, InputArgRequired });
			InputArgumentsListView.FullRowSelect = true;
			InputArgumentsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			InputArgumentsListView.HideSelection = false;
			InputArgumentsListView.MultiSelect = false;
			InputArgumentsListView.Name = "InputArgumentsListView";
			InputArgumentsListView.ShowGroups = false;
			InputArgumentsListView.ShowItemToolTips = true;
			InputArgumentsListView.UseCompatibleStateImageBehavior = false;
			InputArgumentsListView.View = System.Windows.Forms.View.Details;
			InputArgumentsListView.SelectedIndexChanged += new System.EventHandler(InputArgumentsListView_SelectedIndexChanged);
			InputArgumentsListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(InputArgumentsListView_MouseDoubleClick);
			// 
			// InputArgName
			// 
			resources.ApplyResources(InputArgName, "InputArgName");
			// 
			// InputDisplayName
			// 
			resources.ApplyResources(InputDisplayName, "InputDisplayName");
			// 
			// InputArgEltenoType
			// 
			resources.ApplyResources(InputArgEltenoType, "InputArgEltenoType");
			// 
			// InputArgAllowedDataTypes
			// 
			resources.ApplyResources(InputArgAllowedDataTypes, "InputArgAllowedDataTypes");
			// 
			// InputArgDescription
			// 
			resources.ApplyResources(InputArgDescription, "InputArgDescription");
			// 
			// InputArgRequired
			// 
			resources.ApplyResources(InputArgRequired, "InputArgRequired");
			// 
			// OutputResultsPage
			// 
			OutputResultsPage.BackColor = System.Drawing.Color.Transparent;
			OutputResultsPage.Controls.Add(OutputArgMoveDown);
			OutputResultsPage.Controls.Add(OutputArgMoveUpButton);
			OutputResultsPage.Controls.Add(label4);
			OutputResultsPage.Controls.Add(OutputResultEditButton);
			OutputResultsPage.Controls.Add(OutputResultRemoveButton);
			OutputResultsPage.Controls.Add(OutputResultAddButton);
			OutputResultsPage.Controls.Add(OutputResultListView);
			resources.ApplyResources(OutputResultsPage, "OutputResultsPage");
			OutputResultsPage.Name = "OutputResultsPage";
			OutputResultsPage.UseVisualStyleBackColor = true;
			// 
			// OutputArgMoveDown
			// 
			resources.ApplyResources(OutputArgMoveDown, "OutputArgMoveDown");
			OutputArgMoveDown.Name = "OutputArgMoveDown";
			OutputArgMoveDown.UseVisualStyleBackColor = true;
			OutputArgMoveDown.Click += new System.EventHandler(OutputArgMoveDown_Click);
			// 
			// OutputArgMoveUpButton
			// 
			resources.ApplyResources(OutputArgMoveUpButton, "OutputArgMoveUpButton");
			OutputArgMoveUpButton.Name = "OutputArgMoveUpButton";
			OutputArgMoveUpButton.UseVisualStyleBackColor = true;
			OutputArgMoveUpButton.Click += new System.EventHandler(OutputArgMoveUpButton_Click);
			// 
			// label4
			// 
			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";
			// 
			// OutputResultEditButton
			// 
			resources.ApplyResources(OutputResultEditButton, "OutputResultEditButton");
			OutputResultEditButton.Name = "OutputResultEditButton";
			OutputResultEditButton.UseVisualStyleBackColor = true;
			OutputResultEditButton.Click += new System.EventHandler(OutputResultEditButton_Click);
			// 
			// OutputResultRemoveButton
			// 
			resources.ApplyResources(OutputResultRemoveButton, "OutputResultRemoveButton");
			OutputResultRemoveButton.Name = "OutputResultRemoveButton";
			OutputResultRemoveButton.UseVisualStyleBackColor = true;
			OutputResultRemoveButton.Click += new System.EventHandler(OutputResultRemoveButton_Click);
			// 
			// OutputResultAddButton
			// 
			resources.ApplyResources(OutputResultAddButton, "OutputResultAddButton");
			OutputResultAddButton.Name = "OutputResultAddButton";
			OutputResultAddButton.UseVisualStyleBackColor = true;
			OutputResultAddButton.Click += new System.EventHandler(OutputResultAddButton_Click);
			// 
			// OutputResultListView
			// 
			resources.ApplyResources(OutputResultListView, "OutputResultListView");
			OutputResultListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { OutputResultName, OutputResultDisplayName, OutputResultEltenoType, OutputResultDescription });
			OutputResultListView.FullRowSelect = true;
			OutputResultListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			OutputResultListView.HideSelection = false;
			OutputResultListView.MultiSelect = false;
			OutputResultListView.Name = "OutputResultListView";
			OutputResultListView.ShowItemToolTips = true;
			OutputResultListView.UseCompatibleStateImageBehavior = false;
			OutputResultListView.View = System.Windows.Forms.View.Details;
			OutputResultListView.SelectedIndexChanged += new System.EventHandler(OutputResultListView_SelectedIndexChanged);
			OutputResultListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(OutputResultListView_MouseDoubleClick);
			// 
			// OutputResultName
			// 
			resources.ApplyResources(OutputResultName, "OutputResultName");
			// 
			// OutputResultDisplayName
			// 
			resources.ApplyResources(OutputResultDisplayName, "OutputResultDisplayName");
			// 
			// OutputResultEltenoType
			// 
			resources.ApplyResources(OutputResultEltenoType, "OutputResultEltenoType");
			// 
			// OutputResultDescription
			// 
			resources.ApplyResources(OutputResultDescription, "OutputResultDescription");
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// FunctionNameTextBox
			// 
			resources.ApplyResources(FunctionNameTextBox, "FunctionNameTextBox");
			FunctionNameTextBox.Name = "FunctionNameTextBox";
			FunctionNameTextBox.TextChanged += new System.EventHandler(FunctionNameTextBox_TextChanged);
			// 
			// label3
			// 
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			// 
			// FunctionDescriptionTextBox
			// 
			FunctionDescriptionTextBox.AcceptsReturn = true;
			resources.ApplyResources(FunctionDescriptionTextBox, "FunctionDescriptionTextBox");
			FunctionDescriptionTextBox.Name = "FunctionDescriptionTextBox";
			FunctionDescriptionTextBox.TextChanged += new System.EventHandler(FunctionDescriptionTextBox_TextChanged);
			FunctionDescriptionTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(FunctionDescriptionTextBox_KeyDown);
			// 
			// label5
			// 
			resources.ApplyResources(label5, "label5");
			label5.Name = "label5";
			// 
			// PackageTextBox
			// 
			resources.ApplyResources(PackageTextBox, "PackageTextBox");
			PackageTextBox.Name = "PackageTextBox";
			PackageTextBox.TextChanged += new System.EventHandler(PackageTextBox_TextChanged);
			// 
			// allowCachingCheckBox
			// 
			resources.ApplyResources(allowCachingCheckBox, "allowCachingCheckBox");
			allowCachingCheckBox.Checked = true;
			allowCachingCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			allowCachingCheckBox.Name = "allowCachingCheckBox";
			allowCachingCheckBox.UseVisualStyleBackColor = true;
			allowCachingCheckBox.CheckedChanged += new System.EventHandler(AllowCachingCheckBox_CheckedChanged);
			// 
			// SPlusRegisterFunctionControl
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(allowCachingCheckBox);
			this.Controls.Add(PackageTextBox);
			this.Controls.Add(label5);
			this.Controls.Add(FunctionDescriptionTextBox);
			this.Controls.Add(tabControl1);
			this.Controls.Add(label3);
			this.Controls.Add(label2);
			this.Controls.Add(FunctionNameTextBox);
			this.MinimumSize = new System.Drawing.Size(400, 374);
			this.Name = "SPlusRegisterFunctionControl";
			tabControl1.ResumeLayout(false);
			InputArgumentsPage.ResumeLayout(false);
			InputArgumentsPage.PerformLayout();
			OutputResultsPage.ResumeLayout(false);
			OutputResultsPage.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// Moves the selected rows one place up or down by removing each row and reinserting it at
		/// the neighbouring index, then reselects, focuses and scrolls to the last row moved.
		/// </summary>
		private static void MoveSelection(bool upwards, ListView parametersListView)
		{
			int count = parametersListView.Items.Count;
			int selectedCount = parametersListView.SelectedItems.Count;
			if ((count <= 0) || (selectedCount <= 0))
			{
				return;
			}
			// Indices are copied first because removing and reinserting rows changes the live
			// selection while the loops run.
			int[] selectedIndices = new int[selectedCount];
			parametersListView.SelectedIndices.CopyTo(selectedIndices, 0);
			ListViewItem item = null;
			int newIndex = -1;
			if (upwards)
			{
				// Ascending order for upward moves; a row already at index 0 stays put. Example:
				// moving index 2 up removes it and reinserts it at 1.
				for (int i = 0; i < selectedIndices.Length; i++)
				{
					int index = selectedIndices[i];
					if ((index - 1) < 0)
					{
						continue;
					}
					item = parametersListView.Items[index];
					parametersListView.Items.RemoveAt(index);
					newIndex = index - 1;
					parametersListView.Items.Insert(newIndex, item);
				}
			}
			else
			{
				// Descending order for downward moves; count is taken before the loop, and
				// remove-then-insert keeps it unchanged. Example: with 3 rows, index 2 is skipped
				// since 2 + 1 >= 3, while index 1 is reinserted at 2.
				for (int j = selectedIndices.Length - 1; j >= 0; j--)
				{
					int index = selectedIndices[j];
					if ((index + 1) >= count)
					{
						continue;
					}
					item = parametersListView.Items[index];
					parametersListView.Items.RemoveAt(index);
					newIndex = index + 1;
					parametersListView.Items.Insert(newIndex, item);
				}
			}
			// newIndex holds only the new index of the last row that moved. It stays -1 when every
			// selected row was already at the edge, and then nothing is reselected or scrolled.
			if (newIndex != -1 && parametersListView.Items.Count > newIndex)
			{
				ListViewItem lvi = parametersListView.Items[newIndex];
				if (lvi != null)
				{
					// A reinserted row comes back as a new entry in the list, so selection and
					// focus are set again here.
					lvi.Selected = true;
					parametersListView.FocusedItem = lvi;
				}
			}
			if (newIndex != -1)
			{
				parametersListView.EnsureVisible(newIndex);
			}
			// Focus goes back to the list so keyboard navigation continues after a button click.
			parametersListView.Focus();
		}

		/// <summary>
		/// Builds a row whose text cells follow the column order: name, display name, localized
		/// type, allowed types, description, required. Tag holds the argument itself so the model
		/// can later be rebuilt from the rows.
		/// </summary>
		private static ListViewItem BuildListViewFromInputArgument(InputParameter inputArgument)
		{
			List<string> items = new List<string>();
			if (inputArgument != null)
			{
				items.Add(inputArgument.Name);
				items.Add(inputArgument.DisplayName);
				items.Add(ParameterTypeWrapper.GetLocalizedName(inputArgument.ParameterType));
				if (inputArgument.AllowedDataTypes != null)
				{
					List<DataType> allowedTypes = new List<DataType>(inputArgument.AllowedDataTypes);
					List<string> allowedTypeNames = allowedTypes.ConvertAll(delegate (DataType o)
					{
						return o.ToString();
					});
					// Allowed types are joined with ", "; two types A and B give "A, B".
					string allowedDataTypes = string.Join(", ", allowedTypeNames.ToArray());
					items.Add(allowedDataTypes);
				}
				items.Add(inputArgument.Description);
				// The required column shows Yes when the argument is not optional.
				items.Add(!inputArgument.IsOptional ? Resources.Yes : Resources.No);
			}
			// A null argument yields a row with no text and a null Tag, which UpdateInputArguments
			// leaves out of the model.
			return new ListViewItem(items.ToArray())
			{
				Tag = inputArgument
			};
		}

		/// <summary>
		/// Builds a row with cells for name, display name, localized type and description, keeping
		/// the parameter in Tag.
		/// </summary>
		private static ListViewItem BuildListViewFromOutputResult(OutputParameter outputResult)
		{
			List<string> items = new List<string>();
			if (outputResult != null)
			{
				items.Add(outputResult.Name);
				items.Add(outputResult.DisplayName);
				items.Add(ParameterTypeWrapper.GetLocalizedName(outputResult.ParameterType));
				items.Add(outputResult.Description);
			}
			return new ListViewItem(items.ToArray())
			{
				Tag = outputResult
			};
		}

		private void UpdatePackageTextBox()
		{
			// A missing package key shows as an empty box.
			PackageTextBox.Text = FunctionDefinitionModel.Settings.ContainsKey(PackageKey) ? FunctionDefinitionModel.Settings[PackageKey] : string.Empty;
		}

		private void UpdateInputArgumentsListView()
		{
			// BeginUpdate and EndUpdate keep the list from redrawing while it is cleared and
			// refilled from the model.
			InputArgumentsListView.BeginUpdate();
			InputArgumentsListView.Items.Clear();
			foreach (InputParameter ia in FunctionDefinitionModel.InputParameters)
			{
				ListViewItem itm = BuildListViewFromInputArgument(ia);
				InputArgumentsListView.Items.Add(itm);
			}
			InputArgumentsListView.EndUpdate();
		}

		/// <summary>
		/// Replaces the model's input parameters with the Tags of the rows in their on-screen
		/// order, skipping rows with a null Tag, then notifies listeners.
		/// </summary>
		private void UpdateInputArguments()
		{
			FunctionDefinitionModel.InputParameters.Clear();
			foreach (ListViewItem rw in InputArgumentsListView.Items)
			{
				InputParameter inputArgument = (InputParameter)rw.Tag;
				if (inputArgument != null)
				{
					FunctionDefinitionModel.InputParameters.Add(inputArgument);
				}
			}
			NotifyChange();
		}

		/// <summary>
		/// Same rebuild as UpdateInputArguments, for the output parameters.
		/// </summary>
		private void UpdateOutputResults()
		{
			FunctionDefinitionModel.OutputParameters.Clear();
			foreach (ListViewItem rw in OutputResultListView.Items)
			{
				OutputParameter outputResult = (OutputParameter)rw.Tag;
				if (outputResult != null)
				{
					FunctionDefinitionModel.OutputParameters.Add(outputResult);
				}
			}
			NotifyChange();
		}

		private void UpdateOutputResultListView()
		{
			OutputResultListView.BeginUpdate();
			OutputResultListView.Items.Clear();
			foreach (OutputParameter result in FunctionDefinitionModel.OutputParameters)
			{
				ListViewItem itm = BuildListViewFromOutputResult(result);
				OutputResultListView.Items.Add(itm);
			}
			OutputResultListView.EndUpdate();
		}

		#region Event Handlers.

		private void InputArgumentsListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			EnableInputArgsButtons();
		}

		private void InputArgMoveUpButton_Click(object sender, EventArgs e)
		{
			MoveSelection(true, InputArgumentsListView);
			UpdateInputArguments();
		}

		private void InputArgMoveDown_Click(object sender, EventArgs e)
		{
			MoveSelection(false, InputArgumentsListView);
			UpdateInputArguments();
		}

		private void EnableInputArgsButtons()
		{
			// Both list views have MultiSelect off, so SelectedIndices[0] is the one selected row.
			if (InputArgumentsListView.SelectedItems.Count > 0)
			{
				RemoveInputArgumentButton.Enabled = true;
				// Down is disabled on the last row: with 3 rows and row 2 selected, 2 + 1 equals
				// 3. Up is disabled on row 0, so a single-row list has both disabled.
				InputArgMoveDown.Enabled = (InputArgumentsListView.SelectedIndices[0] + 1) != InputArgumentsListView.Items.Count;
				InputArgMoveUpButton.Enabled = (InputArgumentsListView.SelectedIndices[0] != 0);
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

		private void EnableOutputResultsButtons()
		{
			if (OutputResultListView.SelectedItems.Count > 0)
			{
				OutputResultRemoveButton.Enabled = true;
				OutputResultEditButton.Enabled = true;
				// Same edge rules as the input buttons: no moving down from the last row or up
				// from row 0.
				OutputArgMoveDown.Enabled = (OutputResultListView.SelectedIndices[0] + 1) != OutputResultListView.Items.Count;
				OutputArgMoveUpButton.Enabled = OutputResultListView.SelectedIndices[0] != 0;
			}
			else
			{
				OutputResultRemoveButton.Enabled = false;
				OutputResultEditButton.Enabled = false;
				OutputArgMoveDown.Enabled = false;
				OutputArgMoveUpButton.Enabled = false;
			}
		}

		private void AddInputArgumentButton_Click(object sender, EventArgs e)
		{
			// Passing null asks the dialog for a new argument rather than an edit.
			using (InputArgumentDialog dialog = new InputArgumentDialog(FunctionDefinitionModel, null))
			{
				DialogResult result = dialog.ShowDialog(this);
				if (result == DialogResult.OK)
				{
					// The new row is appended at the end, scrolled into view, and the model is
					// rebuilt from the rows.
					ListViewItem itm = BuildListViewFromInputArgument(dialog.InputArgument);
					InputArgumentsListView.Items.Add(itm);
					if (itm != null)
					{
						InputArgumentsListView.EnsureVisible(itm.Index);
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
			if (OutputResultListView.SelectedItems.Count > 0)
			{
				ListView listView = OutputResultListView;
				int count = listView.Items.Count;
				int selectedCount = listView.SelectedItems.Count;
				if ((count <= 0) || (selectedCount <= 0))
				{
					return;
				}
				// Removes the selected row, then selects the row above it, or the new first row
				// when row 0 was removed. Example: removing row 2 selects row 1.
				int index = listView.SelectedIndices[0];
				listView.Items.RemoveAt(index);
				if (listView.Items.Count > 0)
				{
					if (index > 0)
					{
						listView.Items[index - 1].Selected = true;
					}
					else
					{
						listView.Items[0].Selected = true;
					}
				}
			}
			// Runs even with nothing selected; the model is then rebuilt from unchanged rows and
			// listeners are still notified.
			UpdateOutputResults();
		}

		private void OutputResultEditButton_Click(object sender, EventArgs e)
		{
			EditOutputResult();
		}

		private void OutputResultAddButton_Click(object sender, EventArgs e)
		{
			// A new output result is appended at the end of the list; unlike the input add, the
			// list is not scrolled to it.
			using (OutputResultDialog dialog = new OutputResultDialog(FunctionDefinitionModel, null))
			{
				DialogResult result = dialog.ShowDialog(this);
				if (result == DialogResult.OK)
				{
					ListViewItem itm = BuildListViewFromOutputResult(dialog.OutputResult);
					OutputResultListView.Items.Add(itm);
					UpdateOutputResults();
				}
			}
		}

		private void OutputResultListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			EnableOutputResultsButtons();
		}

		/// <summary>
		/// Shared by the edit button and double-click. It does nothing when no row is selected or
		/// the row's Tag is null.
		/// </summary>
		private void EditInputArgument()
		{
			ListView listView = InputArgumentsListView;
			int count = listView.Items.Count;
			int selectedCount = listView.SelectedItems.Count;
			if ((count <= 0) || (selectedCount <= 0))
			{
				return;
			}
			int index = listView.SelectedIndices[0];
			InputParameter inputArgument = (InputParameter)InputArgumentsListView.Items[index].Tag;
			if (inputArgument != null)
			{
				using (InputArgumentDialog dialog = new InputArgumentDialog(FunctionDefinitionModel, inputArgument))
				{
					DialogResult result = dialog.ShowDialog(this);
					if (result == DialogResult.OK)
					{
						// The row at the same index is replaced with one built from the dialog's
						// argument, keeping its position in the order.
						ListViewItem itm = InputArgumentsListView.Items[index] = BuildListViewFromInputArgument(dialog.InputArgument);
						UpdateInputArguments();
						// The replacement row starts unselected, so it is focused and selected
						// again to keep the buttons enabled.
						InputArgumentsListView.FocusedItem = itm;
						itm.Selected = true;
					}
					// Focus returns to the list whether the dialog was confirmed or cancelled.
					InputArgumentsListView.Focus();
				}
			}
		}

		/// <summary>
		/// Mirrors EditInputArgument for output results, replacing the row in place and rebuilding
		/// the model.
		/// </summary>
		private void EditOutputResult()
		{
			ListView listView = OutputResultListView;
			int count = listView.Items.Count;
			int selectedCount = listView.SelectedItems.Count;
			if ((count <= 0) || (selectedCount <= 0))
			{
				return;
			}
			int index = listView.SelectedIndices[0];
			OutputParameter inputResult = (OutputParameter)OutputResultListView.Items[index].Tag;
			if (inputResult != null)
			{
				using (OutputResultDialog dialog = new OutputResultDialog(FunctionDefinitionModel, inputResult))
				{
					DialogResult result = dialog.ShowDialog(this);
					if (result == DialogResult.OK)
					{
						ListViewItem itm = OutputResultListView.Items[index] = BuildListViewFromOutputResult(dialog.OutputResult);
						UpdateOutputResults();
						OutputResultListView.FocusedItem = itm;
						itm.Selected = true;
					}
					OutputResultListView.Focus();
				}
			}
		}

		/// <summary>
		/// Removes the first selected input row with the same reselect rule as the output remove:
		/// the row above, or row 0 when the first row was removed.
		/// </summary>
		private void RemoveInputArgumentButton_Click(object sender, EventArgs e)
		{
			ListView listView = InputArgumentsListView;
			if ((listView.SelectedItems == null) || (listView.SelectedItems.Count <= 0))
			{
				return;
			}
			int count = listView.Items.Count;
			int selectedCount = listView.SelectedItems.Count;
			if ((count <= 0) || (selectedCount <= 0))
			{
				return;
			}
			int index = listView.SelectedIndices[0];
			listView.Items.RemoveAt(index);
			if (listView.Items.Count > 0)
			{
				if (index > 0)
				{
					listView.Items[index - 1].Selected = true;
				}
				else
				{
					listView.Items[0].Selected = true;
				}
			}
			// Called only after a row was removed; an empty selection returns earlier without
			// touching the model.
			UpdateInputArguments();
		}

		private void FunctionNameTextBox_TextChanged(object sender, EventArgs e)
		{
			// Each keystroke writes the name straight into the model and notifies listeners.
			FunctionDefinitionModel.FunctionName = FunctionNameTextBox.Text;
			NotifyChange();
		}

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
			// Ctrl+A selects the whole description text.
			if (e.Control & (e.KeyCode == Keys.A))
			{
				FunctionDescriptionTextBox.SelectAll();
			}
		}

		private void PackageTextBox_TextChanged(object sender, EventArgs e)
		{
			// Stores the text under PackageKey on every change, including an empty text.
			FunctionDefinitionModel.Settings[PackageKey] = PackageTextBox.Text;
			NotifyChange();
		}

		private void OutputArgMoveUpButton_Click(object sender, EventArgs e)
		{
			// The move changes only row order, which the rebuild then copies into the model's
			// output parameters.
			MoveSelection(true, OutputResultListView);
			UpdateOutputResults();
		}

		private void OutputArgMoveDown_Click(object sender, EventArgs e)
		{
			MoveSelection(false, OutputResultListView);
			UpdateOutputResults();
		}

		#endregion
	}
}
