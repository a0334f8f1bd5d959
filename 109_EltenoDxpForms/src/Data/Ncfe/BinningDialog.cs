/*
 * Lets the user configure a Binning object and then commit it as a new binned column. The user
 * picks a source table and column, one binning method, that method's settings and a destination
 * name. Each radio button's Tag holds its method object, and every handler writes its change
 * straight into the shared binning instance. Two ErrorProviders hold the validation state, and
 * EnableOKButton reads their error strings after each change to decide whether OK is enabled. OK
 * runs binning.Commit under a progress service. On a reported failure or a cancel, the dialog
 * stays open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Ncfe
{
	[
	DoNotUseOutsideAssembly
	]
	internal class BinningDialog : Form
	{
		#region Variables

		/// <summary>
		/// Shared model edited in place by every handler. Cancel only closes the dialog, so edits
		/// already written here are not rolled back.
		/// </summary>
		private readonly Binning binning;
		/// <summary>
		/// Stays true until the limits text first changes. Until then, limitsTextBox_EnabledChanged
		/// does nothing, so Enabled toggles made during construction raise no limits error.
		/// </summary>
		private bool limitTextBoxActivatedForTheFirstTime = true;
		/// <summary>
		/// True while the destination name is generated from the source column. Any key press in
		/// the name box turns it off.
		/// </summary>
		private bool autoColumnName;
		/// <summary>
		/// Result of the most recent successful ParseLimits call. It is a field, so a parse
		/// interrupted by NullReferenceException leaves the previous list in place.
		/// </summary>
		private ArrayList limits;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of BinningDialog.
		/// </summary>
		private BinningDialog()
		{
			// InitializeComponent must run first, because the public constructor reads and resizes
			// the controls it creates.
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new instance of BinningDialog.
		/// </summary>
		public BinningDialog(Binning binning)
			: this()
		{
			Robustness.ValidateArgumentNotNull("binning", binning);
			this.binning = binning;

			DataManager dataManager = binning.SourceTable.Context.GetService<DataManager>();
			// Only non-external tables are offered. The visibility test below counts all tables,
			// so two tables with one of them external still show the selector, holding a single
			// entry.
			tableSelector.Initialize(dataManager.Tables.Where(delegate(DataTable table) { return !table.IsExternal; }));
			var dataTableComboVisible = dataManager.Tables.Count > 1;
			tableSelector.Visible = dataTableComboVisible;
			if (dataTableComboVisible)
			{
				// With more than one table, the selector is still shown only if the binning allows
				// changing the source table.
				tableSelector.Visible = binning.AllowChangeDataTable;
				dataTableComboVisible = binning.AllowChangeDataTable;
			}
			if (!dataTableComboVisible)
			{
				// The form shrinks by the hidden selector's height, so no empty band is left.
				Size = new Size(Size.Width, Size.Height - tableSelector.Height);
			}

			// Even distribution
			numberOfBinsDistribution.Value = binning.EvenDistribution.NumberOfBins;
			// The handler is attached after the value is loaded, so loading the initial value does
			// not write back into the binning.
			numberOfBinsDistribution.ValueChanged += numberOfBinsDistribution_ValueChanged;
			radioDistribution.Tag = binning.EvenDistribution;

			// Even intervals
			numberOfBinsIntervals.Value = binning.EvenIntervals.NumberOfBins;
			numberOfBinsIntervals.ValueChanged += numberOfBinsIntervals_ValueChanged;
			radioIntervals.Tag = binning.EvenIntervals;

			// Standard deviation

			//   Controls
			radioStdDev.Tag = binning.StdDev;
			// The designer set these Tags to strings such as "6". They are replaced with doubles
			// before Checked is assigned, so that if Checked changes and raises
			// StdDev_CheckedChanged, its (double) cast succeeds.
			checkBox05.Tag = 0.5;
			checkBox05.Checked = binning.StdDev.Limits.Contains((double) checkBox05.Tag);
			checkBox1.Tag = 1.0;
			checkBox1.Checked = binning.StdDev.Limits.Contains((double) checkBox1.Tag);
			checkBox2.Tag = 2.0;
			checkBox2.Checked = binning.StdDev.Limits.Contains((double) checkBox2.Tag);
			checkBox3.Tag = 3.0;
			checkBox3.Checked = binning.StdDev.Limits.Contains((double) checkBox3.Tag);
			checkBox6.Tag = 6.0;
			checkBox6.Checked = binning.StdDev.Limits.Contains((double) checkBox6.Tag);

			// Specific limits
			radioLimits.Tag = binning.SpecificLimits;

			// substring
			radioSubstring.Tag = binning.Substring;

			valuesRadioButton.Tag = binning.SpecificValues;

			// The values editor gets the current bins, table, column and null category. It is
			// re-initialised whenever the table or column changes.
			editCherryBinningControl1.Initialize(binning.SpecificValues.Bins, binning.SourceTable, binning.SourceColumnName,
				binning.SpecificValues.NullCategory);

			// The values editor's edits are copied back into SpecificValues at once. OK is
			// re-evaluated because it depends on HasBins.
			editCherryBinningControl1.BinsChanged += delegate
			{
				binning.SpecificValues.Bins = editCherryBinningControl1.Bins;
				binning.SpecificValues.NullCategory = editCherryBinningControl1.NullCategory;
				EnableOKButton();
			};

			// Column name
			if (string.IsNullOrEmpty(binning.DestinationColumnName))
			{
				autoColumnName = true;
				// Setting the suggested name assigns columnNameTextBox.Text, which runs
				// columnNameTextBox_TextChanged to validate and store it.
				WriteNameSuggestion();
			}
			else
			{
				columnNameTextBox.Text = binning.DestinationColumnName;
			}

			// Substring ignore case
			checkBoxIgnoreCase.Checked = binning.Substring.IgnoreCase;
			checkBoxIgnoreCase.CheckedChanged += checkBoxIgnoreCase_CheckedChanged;

			// Initialize column combo box and column format
			columnSelectorCombo.ColumnIncludePredicate = delegate(IDataColumn column)
															  {
																  // Only simple, non-Boolean column types can be
																  // binned.
																  return column.Properties.DataType.IsSimple &&
																		  column.Properties.DataType != DataType.Boolean;
															  };
			// The filter is assigned before the table is selected, so it already applies once the
			// table reaches columnSelectorCombo.DataTable.
			tableSelector.SelectedItem = binning.SourceTable;

			// Select a radio button
			CheckBinMethodButton();

			// We can now determine what methods are valid
			UpdateBinMethodsUI();
			// Each text box is narrowed by the error icon's width plus its padding, so the icon
			// fits beside the box.
			int limitsErrorProviderIconWidth = limitsErrorProvider.Icon.Width +
											   limitsErrorProvider.GetIconPadding(limitsTextBox);
			limitsTextBox.Width -= limitsErrorProviderIconWidth;
			int generalErrorProviderIconWidth = generalErrorProvider.Icon.Width + generalErrorProvider.GetIconPadding(limitsTextBox);
			columnNameTextBox.Width -= generalErrorProviderIconWidth;
		}

		#endregion

		protected override void OnLoad(EventArgs e)
		{
			// Access keys are adjusted before the form first shows.
			AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
			base.OnLoad(e);
		}

		#region UI events

		private void dataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			var selectedDataTable = (DataTable)tableSelector.SelectedItem;
			if (selectedDataTable != null)
			{
				binning.SourceTable = selectedDataTable;
				columnSelectorCombo.DataTable = selectedDataTable;
				DataColumn column;
				// The previous column is reselected only if the new table has a column with the
				// same name. Otherwise the combo's own selection stands.
				if (selectedDataTable.Columns.TryGetValue(binning.SourceColumnName, out column))
				{
					columnSelectorCombo.SelectedColumn = column;
				}
				editCherryBinningControl1.Initialize(binning.SpecificValues.Bins, binning.SourceTable, binning.SourceColumnName,
					binning.SpecificValues.NullCategory);
			}
		}

		/// <summary>
		/// Determines whether to perform case insensitive comparisons or not.
		/// </summary>
		private void checkBoxIgnoreCase_CheckedChanged(object sender, EventArgs e)
		{
			binning.Substring.IgnoreCase = checkBoxIgnoreCase.Checked;
		}

		/// <summary>
		/// Called when the Enabled property changes, not only programmatically, but also when using
		/// the radio buttons.
		/// </summary>
		private void limitsTextBox_EnabledChanged(object sender, EventArgs e)
		{
			// Ignored until the limits text has changed once. ValidateSelectedColumn and the
			// form's TextChanged also call this handler.
			if (limitTextBoxActivatedForTheFirstTime)
			{
				return;
			}
			if (limitsTextBox.Enabled == false)
			{
				// A disabled limits box must not keep an error, or EnableOKButton would block OK
				// for a method that is not chosen.
				limitsErrorProvider.SetError(limitsTextBox, "");
			}
			EnableOKButton();
		}

		/// <summary>
		/// Validates the formula in the text box.
		/// </summary>
		private void limitsTextBox_Validating(object sender, CancelEventArgs e)
		{
			// Nothing is parsed unless the specific-limits method is both chosen and enabled.
			if (ClearLimitsErrorProviderIfNeeded())
			{
				return;
			}

			// Limits are cleared before parsing, so an invalid entry leaves SpecificLimits empty
			// rather than holding stale values.
			binning.SpecificLimits.Limits.Clear();
			try
			{
				limits = ParseLimits(limitsTextBox.Text);
			}
			catch (FormatException)
			{
				limitsErrorProvider.SetError(limitsTextBox, Localization.Format(Elteno.Dxp.Forms.Properties.Resources.BinningLimitsInvalid));
                EnableOKButton();
				return;
			}
			catch (NullReferenceException)
			{
				// NullReferenceException can be thrown at design time.
			}

			if (limits != null)
			{
				limitsErrorProvider.SetError(limitsTextBox, "");
				binning.SpecificLimits.Limits = limits;
			}
			else
			{
				// A null result has two causes. Blank text gets "too few" limits. Any other text,
				// such as ";", which splits into no entries, gets "invalid".
				if (limitsTextBox.Text.Trim().Length==0)
				{
				    limitsErrorProvider.SetError(limitsTextBox, Localization.Format(Elteno.Dxp.Forms.Properties.Resources.BinningLimitsToFew));
				}
				else
				{
					limitsErrorProvider.SetError(limitsTextBox, Localization.Format(Elteno.Dxp.Forms.Properties.Resources.BinningLimitsInvalid));
				}
			}
			EnableOKButton();
		}

		private bool ClearLimitsErrorProviderIfNeeded()
		{
			// Returns true and clears the limits error whenever that error does not apply.
			if (radioLimits.Checked == false || radioLimits.Enabled == false)
			{
				limitsErrorProvider.SetError(limitsTextBox, "");
				return true;
			}
			return false;
		}

		private void limitsTextBox_TextChanged(object sender, EventArgs e)
		{
			if (limitTextBoxActivatedForTheFirstTime)
			{
				limitTextBoxActivatedForTheFirstTime = false;
			}

			// Validation runs on every keystroke, not only when focus leaves, so OK tracks the
			// text live.
			limitsTextBox_Validating(null, null);
			EnableOKButton();
		}

		/// <summary>
		/// Update selected column.
		/// </summary>
		private void columnSelectorCombo_SelectedColumnChanged(object sender, EventArgs e)
		{
			IDataColumn selectedColumn = columnSelectorCombo.SelectedColumn;
			bool selectedColumnState = selectedColumn != null;
			binning.SourceColumnName = selectedColumnState ? selectedColumn.Properties.Name : string.Empty;
			// With no column, the method group, OK, the combo and the name box are all disabled.
			binMethodGroup.Enabled = selectedColumnState;
			btnOK.Enabled = selectedColumnState;
			columnSelectorCombo.Enabled = selectedColumnState;
			columnNameTextBox.Enabled = selectedColumnState;

			if (selectedColumnState)
			{
				// This runs before ValidateSelectedColumn because UpdateBinMethodsUI may switch
				// SelectedBinning to EvenDistribution, and validation must use the method actually
				// selected.
				UpdateBinMethodsUI();
				WriteNameSuggestion();
				ValidateSelectedColumn(binning.SelectedBinning);
				editCherryBinningControl1.Initialize(binning.SpecificValues.Bins, binning.SourceTable, binning.SourceColumnName,
					binning.SpecificValues.NullCategory);
			}
			else
			{
				generalErrorProvider.SetError(columnSelectorCombo,
                                              Localization.Format(Elteno.Dxp.Forms.Properties.Resources.BinningNoValidColumnsAvailable));
			}
		}

		/// <summary>
		/// Changes grouping state.
		/// </summary>
		private void BinRadioButtons_CheckedChanged(object sender, EventArgs e)
		{
			var rb = sender as RadioButton;
			// CheckedChanged fires for both the button being unchecked and the one being checked.
			// Only the newly checked button acts.
			if (rb != null && rb.Checked)
			{
				ClearLimitsErrorProviderIfNeeded();
				// The Tag set in the constructor carries the method object, so no per-button
				// mapping is needed here.
				binning.SelectedBinning = rb.Tag as Binning.BinMethodBase;
				ValidateSelectedColumn(binning.SelectedBinning);
				// limitsTextBox_Validating clears the limits error itself if that method is not
				// chosen, so calling it here also removes an error left from an earlier selection.
				if (radioLimits.Checked || radioLimits.Enabled)
				{
					limitsTextBox_Validating(null, null);
				}
				editCherryBinningControl1.DisabledButtons = !valuesRadioButton.Checked;
			}
		}

		/// <summary>
		/// Check/uncheck standard deviations for grouping.
		/// </summary>
		private void StdDev_CheckedChanged(object sender, EventArgs e)
		{
			var checkBox = (CheckBox)sender;
			var limitValue = (double)checkBox.Tag;
			if (checkBox.Checked)
			{
				// Limits holds the multiples of standard deviation taken from the Tags: 0.5, 1, 2,
				// 3 and 6.
				binning.StdDev.Limits.Add(limitValue);
			}
			else
			{
				binning.StdDev.Limits.Remove(limitValue);
			}
			ValidateCheckBoxes();
		}

		private void checkBox6_EnabledChanged(object sender, EventArgs e)
		{
			// checkBox6 carries the error icon for the whole standard-deviation group. When the
			// group is disabled, that error is cleared so it cannot block OK.
			if (checkBox6.Enabled == false)
			{
				generalErrorProvider.SetError(checkBox6, "");
			}
			else
			{
				ValidateCheckBoxes();
			}
			EnableOKButton();
		}

		private void columnNameTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// The user has explicitly modified the textbox, don't set a new name automatically.
			autoColumnName = false;
		}

		private void columnNameTextBox_TextChanged(object sender, EventArgs e)
		{
			string proposedName = columnNameTextBox.Text.Trim();
			// Only names the binning accepts are stored. An invalid entry leaves the previous
			// DestinationColumnName in place and shows why it was rejected.
			if (binning.IsValidResultName(proposedName))
			{
				generalErrorProvider.SetError(columnNameTextBox, "");
				binning.DestinationColumnName = proposedName;
			}
			else
			{
				if (proposedName.Length == 0)
				{
					generalErrorProvider.SetError(columnNameTextBox,
                                                  Localization.Format(Elteno.Dxp.Forms.Properties.Resources.ColumnNameCannotBeEmpty));
				}
				else
				{
					generalErrorProvider.SetError(columnNameTextBox,
                                                  Localization.Format(Elteno.Dxp.Forms.Properties.Resources.ColumnNameAlreadyExists));
				}
			}
			EnableOKButton();
		}

		private void columnNameTextBox_Validated(object sender, EventArgs e)
		{
			// When the user makes the destination name empty, we assume they want an automatic name.
			if (autoColumnName == false && binning.DestinationColumnName.Length == 0)
			{
				autoColumnName = true;
				WriteNameSuggestion();
				generalErrorProvider.SetError(columnNameTextBox, "");
			}
			EnableOKButton();
		}

		/// <summary>
		/// Opens help for this dialog.
		/// </summary>
		private void btnHelp_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Sets the column and grouping type, closes the dialog.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			IDataColumn column = columnSelectorCombo.SelectedColumn;
			if (column == null)
			{
				// DialogResult is reset to None because btnOK's designer DialogResult would
				// otherwise close the dialog.
				MessageBox.Show(Resources.BinningSelectColumnToBin, Text, MessageBoxButtons.OK, MessageBoxIcon.None,
								MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this));
				DialogResult = DialogResult.None;
				return;
			}
			binning.SourceColumnName = column.Properties.Name;
			try
			{
				// Commit runs inside the progress service. A failure of any caught type below
				// keeps the dialog open with DialogResult None, and a cancel does so without a
				// message. Other exception types propagate.
				binning.SourceTable.Context.GetService<ProgressService>().ExecuteWithProgress(Resources.InsertBinnedColumn_Progress_Title,
																							   Resources.
																								   InsertBinningProgressDescription,
																							   delegate { binning.Commit(); });
				DialogResult = DialogResult.OK;
				Close();
			}
			catch (TargetInvocationException tie)
			{
				string message = tie.Message;
				// When a wrapped inner exception exists, its message is shown instead of the
				// wrapper's.
				if (tie.InnerException != null)
				{
					message = tie.InnerException.Message;
				}
				ShowExceptionMessage(message);
				DialogResult = DialogResult.None;
			}
			catch (InvalidOperationException ioe)
			{
				ShowExceptionMessage(ioe.Message);
				DialogResult = DialogResult.None;
			}
			catch (ArgumentException ae)
			{
				ShowExceptionMessage(ae.Message);
				DialogResult = DialogResult.None;
			}
			catch (ExpressionException ee)
			{
				ShowExceptionMessage(ee.Message);
				DialogResult = DialogResult.None;
			}
			catch (CanceledException)
			{
				DialogResult = DialogResult.None;
			}
		}

		private void ShowExceptionMessage(string message)
		{
			// The failure text is built from a resource format given a line break and the
			// exception message.
			MessageBox.Show(
				Localization.Format(Resources.BinningCommitFailureMessage, Environment.NewLine, message),
				Localization.Format(Resources.BinningCommitFailureCaption),
				MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1,
				MessageBoxUtilities.GetMessageBoxOptions(this));
		}

		/// <summary>
		/// Closes the dialog.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		#endregion

		#region Validation

		/// <summary>
		/// Validates the standard deviation group boxes.
		/// </summary>
		private void ValidateCheckBoxes()
		{
			// At least one standard-deviation limit must be checked.
			if (binning.StdDev.Limits.Count > 0)
			{
				generalErrorProvider.SetError(checkBox6, "");
			}
			else
			{
				generalErrorProvider.SetError(checkBox6, Localization.Format(Elteno.Dxp.Forms.Properties.Resources.ToFewCheckBoxes));
			}
			EnableOKButton();
		}

		/// <summary>
		/// Validates the selected column.
		/// </summary>
		private void ValidateSelectedColumn(Binning.BinMethodBase binMethod)
		{
			// A BinMethodBase is required. Every bin radio button's Tag holds one, and
			// CheckBinMethodButton falls back to EvenIntervals.
			Robustness.ValidateArgumentNotNull("binMethod", binMethod);

			if (string.IsNullOrEmpty(binMethod.SourceColumnName))
			{
				generalErrorProvider.SetError(columnSelectorCombo,
                                              Localization.Format(Elteno.Dxp.Forms.Properties.Resources.
                                                                          BinningNoValidColumnsAvailable));
			}
			else if (!binMethod.IsValidSourceColumnType)
			{
				generalErrorProvider.SetError(columnSelectorCombo,
                                              Localization.Format(Elteno.Dxp.Forms.Properties.Resources.
                                                                          BinningSelectedColumnInvalidErrorProvider));
			}
			else
			{
				generalErrorProvider.SetError(columnSelectorCombo, "");
			}
			// Re-running the limits enabled-state check clears the limits error when the limits
			// box is disabled.
			limitsTextBox_EnabledChanged(null, null);

			EnableOKButton();
		}

		/// <summary>
		/// Evalutes the error state of the OK button and sets the enabled state accordingly
		/// </summary>
		private void EnableOKButton()
		{
			// OK is enabled only when all four error slots are empty and, for the specific-values
			// method, the values editor has at least one bin. For example, a valid name and
			// column, checked std-dev boxes and no limits error with SpecificValues selected but
			// no bins leaves OK disabled.
			btnOK.Enabled = string.IsNullOrEmpty(generalErrorProvider.GetError(columnNameTextBox)) &&
							string.IsNullOrEmpty(generalErrorProvider.GetError(columnSelectorCombo)) &&
							string.IsNullOrEmpty(generalErrorProvider.GetError(checkBox6)) &&
							string.IsNullOrEmpty(limitsErrorProvider.GetError(limitsTextBox)) &&
							(binning.SelectedBinning != binning.SpecificValues || editCherryBinningControl1.HasBins);
		}

		/// <summary>
		/// Parses a text based formula into an <see cref="ArrayList"/> of specific limits.
		/// </summary>
		private ArrayList ParseLimits(string expression)
		{
			// Empty entries are dropped, so "10;;20;" yields two entries. Each trimmed entry is
			// parsed with the source column's formatter.
			string[] braekedStrings = expression.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			ArrayList rawlimits = null;
			Type typeOfLimit = null;
			foreach (string brakedString in braekedStrings)
			{
				object parsedLimit = binning.SourceColumnFormatter.Parse(brakedString.Trim());
				if (typeOfLimit == null)
				{
					// The first parsed value fixes the type expected of all the others. If the
					// limits method rejects that type, the loop stops and null is returned.
					typeOfLimit = parsedLimit.GetType();
					if (!binning.SpecificLimits.IsValidLimitType(typeOfLimit))
					{
						break;
					}
					rawlimits = new ArrayList(braekedStrings.Length);
				}
				else if (typeOfLimit != parsedLimit.GetType())
				{
					// All values have to be of the same type.
					rawlimits = null;
					break;
				}
				rawlimits.Add(parsedLimit);
			}
			// Returns null for text with no entries, for a rejected type, or for mixed types. For
			// example, if "5" parses to one type and a later entry to another, the result is null.
			return rawlimits;
		}

		/// <summary>
		/// Check the binMethodButton based on the selected binning method.
		/// </summary>
		private void CheckBinMethodButton()
		{
			// Checking a radio button raises BinRadioButtons_CheckedChanged, which stores the
			// method and validates the column. Each branch here therefore also runs that
			// validation.
			if (binning.SelectedBinning == binning.SpecificLimits)
			{
				radioLimits.Checked = true;
			}
			else if (binning.SelectedBinning == binning.EvenIntervals)
			{
				radioIntervals.Checked = true;
			}
			else if (binning.SelectedBinning == binning.EvenDistribution)
			{
				radioDistribution.Checked = true;
			}
			else if (binning.SelectedBinning == binning.StdDev)
			{
				radioStdDev.Checked = true;
			}
			else if (binning.SelectedBinning == binning.Substring)
			{
				radioSubstring.Checked = true;
			}
			else if (binning.SelectedBinning == binning.SpecificValues)
			{
				valuesRadioButton.Checked = true;
			}
			else
			{
				// An unrecognised selection falls back to even intervals.
				binning.SelectedBinning = binning.EvenIntervals;
				radioIntervals.Checked = true;
			}
			editCherryBinningControl1.DisabledButtons = !valuesRadioButton.Checked;
		}

		/// <summary>
		/// Select valid radio button after column or column combination is updated.
		/// </summary>
		private void SelectAnotherMethodIfNeeded()
		{
			// Switches to even distribution only when the current method cannot bin the column and
			// even distribution can. Otherwise the invalid selection is kept and reported by
			// ValidateSelectedColumn.
			if (!binning.SelectedBinning.IsValidSourceColumnType && binning.EvenDistribution.IsValidSourceColumnType)
			{
				binning.SelectedBinning = binning.EvenDistribution;
				CheckBinMethodButton();
			}
		}

		/// <summary>
		/// Updates the state of the UI elements based on the current column.
		/// </summary>
		private void UpdateBinMethodsUI()
		{
			bool isValid = binning.SpecificLimits.IsValidSourceColumnType;
			radioLimits.Enabled = isValid;
			// Changing Enabled raises limitsTextBox_EnabledChanged, which clears the limits error
			// when the box becomes disabled.
			limitsTextBox.Enabled = isValid;

			isValid = binning.EvenIntervals.IsValidSourceColumnType;
			radioIntervals.Enabled = isValid;
			labelIntervals.Enabled = isValid;
			numberOfBinsIntervals.Enabled = isValid;

			isValid = binning.EvenDistribution.IsValidSourceColumnType;
			radioDistribution.Enabled = isValid;
			numberOfBinsDistribution.Enabled = isValid;

			isValid = binning.StdDev.IsValidSourceColumnType;
			radioStdDev.Enabled = isValid;
			labelStdDev.Enabled = isValid;
			checkBox05.Enabled = isValid;
			checkBox1.Enabled = isValid;
			checkBox2.Enabled = isValid;
			checkBox3.Enabled = isValid;
			// Toggling checkBox6 raises checkBox6_EnabledChanged, which clears or re-checks the
			// group's error.
			checkBox6.Enabled = isValid;

			isValid = binning.Substring.IsValidSourceColumnType;
			radioSubstring.Enabled = isValid;
			labelCompareFrom.Enabled = isValid;
			radioBeginning.Enabled = isValid;
			radioEnd.Enabled = isValid;
			labelSubString.Enabled = isValid;
			numberOfChars.Enabled = isValid;
			checkBoxIgnoreCase.Enabled = isValid;

			isValid = binning.SpecificValues.IsValidSourceColumnType;
			valuesRadioButton.Enabled = isValid;

			SelectAnotherMethodIfNeeded();
		}

		private void WriteNameSuggestion()
		{
			if (autoColumnName)
			{
				IDataColumn column = columnSelectorCombo.SelectedColumn;
				// The suggestion is made unique within the source table. With no selected column,
				// the column part of the format is empty.
				binning.DestinationColumnName = binning.SourceTable.Columns.CreateUniqueName(
					Localization.Format(Resources.BinningBinnedColumnNameFormattingString, Resources.BinningBinnedColumnNamePrefix,
										column != null ? column.Properties.Name : string.Empty));
				columnNameTextBox.Text = binning.DestinationColumnName;
			}
		}

		#endregion

		#region Substring size and position

		private void substringCompareFromChanged(object sender, EventArgs e)
		{
			// Wired to both radio buttons. Reading radioBeginning in either event gives the same
			// result.
			binning.Substring.FromBeginning = radioBeginning.Checked;
		}

		/// <summary>
		/// Sets number of characters to compare.
		/// </summary>
		private void numberOfChars_ValueChanged(object sender, EventArgs e)
		{
			// The designer sets a minimum of 1 and a default of 3 characters.
			binning.Substring.Positions = (int)numberOfChars.Value;
		}

		#endregion

		private void numberOfBinsDistribution_ValueChanged(object sender, EventArgs e)
		{
			// The designer limits this control to 2 to 1000 bins, so the int cast cannot overflow.
			binning.EvenDistribution.NumberOfBins = (int)numberOfBinsDistribution.Value;
		}

		private void numberOfBinsIntervals_ValueChanged(object sender, EventArgs e)
		{
			binning.EvenIntervals.NumberOfBins = (int)numberOfBinsIntervals.Value;
		}

		#region Components

		/// <summary>
		/// Owns the two ErrorProviders created with it, so both are disposed in Dispose.
		/// </summary>
		private IContainer components;
		private RadioButton radioLimits;
		private RadioButton radioIntervals;
		private RadioButton radioDistribution;
		private RadioButton radioSubstring;
		private Button btnHelp;
		private GroupBox binMethodGroup;
		private NumericUpDown numberOfChars;
		private Label labelSubString;
		private CheckBox checkBoxIgnoreCase;
		private TextBox limitsTextBox;
		private Label labelCompareFrom;
		private Label labelDistribution;
		private Label labelIntervals;
		private NumericUpDown numberOfBinsDistribution;
		private NumericUpDown numberOfBinsIntervals;
		private CheckBox checkBox6;
		private CheckBox checkBox3;
		private CheckBox checkBox2;
		private CheckBox checkBox1;
		private CheckBox checkBox05;
		private Label labelStdDev;
		private RadioButton radioStdDev;
		private Button btnOK;
		private Button btnCancel;
		private Label label4;
		private TextBox columnNameTextBox;
		private Label label1;
		/// <summary>
		/// Holds the errors for the destination name, the source column and the standard-deviation
		/// group. EnableOKButton reads each of these slots.
		/// </summary>
		private ErrorProvider generalErrorProvider;
		/// <summary>
		/// Holds only the limits text box's error, so it can be cleared on its own when that method
		/// is not chosen.
		/// </summary>
		private ErrorProvider limitsErrorProvider;
		private ColumnSelectorComboBox columnSelectorCombo;
		private Panel substringButtonPanel;
		private RadioButton radioBeginning;
		private RadioButton radioEnd;
		private TableSelector tableSelector;
		private Panel panel1;
		private DxpHelpProvider helpProvider;
		private RadioButton valuesRadioButton;
		private EditCherryBinningControl editCherryBinningControl1;

		#endregion

		#region Designer

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					// Disposing the container also disposes the error providers registered with
					// it.
					components.Dispose();
				}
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BinningDialog));
			this.radioLimits = new System.Windows.Forms.RadioButton();
			this.radioIntervals = new System.Windows.Forms.RadioButton();
			this.radioDistribution = new System.Windows.Forms.RadioButton();
			this.radioSubstring = new System.Windows.Forms.RadioButton();
			this.btnHelp = new System.Windows.Forms.Button();
			this.binMethodGroup = new System.Windows.Forms.GroupBox();
			this.editCherryBinningControl1 = new EditCherryBinningControl();
			this.valuesRadioButton = new System.Windows.Forms.RadioButton();
			this.substringButtonPanel = new System.Windows.Forms.Panel();
			this.radioBeginning = new System.Windows.Forms.RadioButton();
			this.radioEnd = new System.Windows.Forms.RadioButton();
			this.checkBoxIgnoreCase = new System.Windows.Forms.CheckBox();
			this.numberOfChars = new System.Windows.Forms.NumericUpDown();
			this.labelSubString = new System.Windows.Forms.Label();
			this.limitsTextBox = new System.Windows.Forms.TextBox();
			this.labelCompareFrom = new System.Windows.Forms.Label();
			this.labelDistribution = new System.Windows.Forms.Label();
			this.labelIntervals = new System.Windows.Forms.Label();
			this.numberOfBinsDistribution = new System.Windows.Forms.NumericUpDown();
			this.numberOfBinsIntervals = new System.Windows.Forms.NumericUpDown();
			this.checkBox6 = new System.Windows.Forms.CheckBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox05 = new System.Windows.Forms.CheckBox();
			this.labelStdDev = new System.Windows.Forms.Label();
			this.radioStdDev = new System.Windows.Forms.RadioButton();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.columnNameTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.generalErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.limitsErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.columnSelectorCombo = new ColumnSelectorComboBox();
			this.tableSelector = new TableSelector();
			this.helpProvider = new DxpHelpProvider();
			this.binMethodGroup.SuspendLayout();
			this.substringButtonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numberOfChars)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numberOfBinsDistribution)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numberOfBinsIntervals)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.limitsErrorProvider)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// radioLimits
			// 
			resources.ApplyResources(this.radioLimits, "radioLimits");
			this.radioLimits.BackColor = System.Drawing.SystemColors.Control;
			this.radioLimits.Name = "radioLimits";
			this.radioLimits.TabStop = true;
			this.radioLimits.UseVisualStyleBackColor = false;
			this.radioLimits.CheckedChanged += new System.EventHandler(this.BinRadioButtons_CheckedChanged);
			// 
			// radioIntervals
			// 
			resources.ApplyResources(this.radioIntervals, "radioIntervals");
			this.radioIntervals.BackColor = System.Drawing.SystemColors.Control;
			this.radioIntervals.Name = "radioIntervals";
			this.radioIntervals.TabStop = true;
			this.radioIntervals.UseVisualStyleBackColor = false;
			this.radioIntervals.CheckedChanged += new System.EventHandler(this.BinRadioButtons_CheckedChanged);
			// 
			// radioDistribution
			// 
			resources.ApplyResources(this.radioDistribution, "radioDistribution");
			this.radioDistribution.BackColor = System.Drawing.SystemColors.Control;
			this.radioDistribution.Name = "radioDistribution";
			this.radioDistribution.TabStop = true;
			this.radioDistribution.UseVisualStyleBackColor = false;
			this.radioDistribution.CheckedChanged += new System.EventHandler(this.BinRadioButtons_CheckedChanged);
			// 
			// radioSubstring
			// 
			resources.ApplyResources(this.radioSubstring, "radioSubstring");
			this.radioSubstring.BackColor = System.Drawing.SystemColors.Control;
			this.radioSubstring.Name = "radioSubstring";
			this.radioSubstring.TabStop = true;
			this.radioSubstring.UseVisualStyleBackColor = false;
			this.radioSubstring.CheckedChanged += new System.EventHandler(this.BinRadioButtons_CheckedChanged);
			// 
			// btnHelp
			// 
			resources.ApplyResources(this.btnHelp, "btnHelp");
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// binMethodGroup
			// 
			resources.ApplyResources(this.binMethodGroup, "binMethodGroup");
			this.binMethodGroup.Controls.Add(this.editCherryBinningControl1);
			this.binMethodGroup.Controls.Add(this.valuesRadioButton);
			this.binMethodGroup.Controls.Add(this.substringButtonPanel);
			this.binMethodGroup.Controls.Add(this.checkBoxIgnoreCase);
			this.binMethodGroup.Controls.Add(this.numberOfChars);
			this.binMethodGroup.Controls.Add(this.labelSubString);
			this.binMethodGroup.Controls.Add(this.limitsTextBox);
			this.binMethodGroup.Controls.Add(this.labelCompareFrom);
			this.binMethodGroup.Controls.Add(this.labelDistribution);
			this.binMethodGroup.Controls.Add(this.labelIntervals);
			this.binMethodGroup.Controls.Add(this.numberOfBinsDistribution);
			this.binMethodGroup.Controls.Add(this.numberOfBinsIntervals);
			this.binMethodGroup.Controls.Add(this.checkBox6);
			this.binMethodGroup.Controls.Add(this.checkBox3);
			this.binMethodGroup.Controls.Add(this.checkBox2);
			this.binMethodGroup.Controls.Add(this.checkBox1);
			this.binMethodGroup.Controls.Add(this.checkBox05);
			this.binMethodGroup.Controls.Add(this.labelStdDev);
			this.binMethodGroup.Controls.Add(this.radioSubstring);
			this.binMethodGroup.Controls.Add(this.radioLimits);
			this.binMethodGroup.Controls.Add(this.radioIntervals);
			this.binMethodGroup.Controls.Add(this.radioDistribution);
			this.binMethodGroup.Controls.Add(this.radioStdDev);
			this.binMethodGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.binMethodGroup.Name = "binMethodGroup";
			this.binMethodGroup.TabStop = false;
			// 
			// editCherryBinningControl1
			// 
			resources.ApplyResources(this.editCherryBinningControl1, "editCherryBinningControl1");
			this.editCherryBinningControl1.Name = "editCherryBinningControl1";
			// 
			// valuesRadioButton
			// 
			resources.ApplyResources(this.valuesRadioButton, "valuesRadioButton");
			this.valuesRadioButton.BackColor = System.Drawing.SystemColors.Control;
			this.valuesRadioButton.Name = "valuesRadioButton";
			this.helpProvider.SetShowHelp(this.valuesRadioButton, ((bool)(resources.GetObject("valuesRadioButton.ShowHelp"))));
			this.valuesRadioButton.TabStop = true;
			this.valuesRadioButton.UseVisualStyleBackColor = false;
			this.valuesRadioButton.CheckedChanged += new System.EventHandler(this.BinRadioButtons_CheckedChanged);
			// 
			// substringButtonPanel
			// 
			this.substringButtonPanel.Controls.Add(this.radioBeginning);
			this.substringButtonPanel.Controls.Add(this.radioEnd);
			resources.ApplyResources(this.substringButtonPanel, "substringButtonPanel");
			this.substringButtonPanel.Name = "substringButtonPanel";
			// 
			// radioBeginning
			// 
			resources.ApplyResources(this.radioBeginning, "radioBeginning");
			this.radioBeginning.Checked = true;
			this.radioBeginning.Name = "radioBeginning";
			this.radioBeginning.TabStop = true;
			this.radioBeginning.CheckedChanged += new System.EventHandler(this.substringCompareFromChanged);
			// 
			// radioEnd
			// 
			resources.ApplyResources(this.radioEnd, "radioEnd");
			this.radioEnd.Name = "radioEnd";
			this.radioEnd.CheckedChanged += new System.EventHandler(this.substringCompareFromChanged);
			// 
			// checkBoxIgnoreCase
			// 
			resources.ApplyResources(this.checkBoxIgnoreCase, "checkBoxIgnoreCase");
			this.checkBoxIgnoreCase.Name = "checkBoxIgnoreCase";
			// 
			// numberOfChars
			// 
			resources.ApplyResources(this.numberOfChars, "numberOfChars");
			this.numberOfChars.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numberOfChars.Name = "numberOfChars";
			this.numberOfChars.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
			this.numberOfChars.ValueChanged += new System.EventHandler(this.numberOfChars_ValueChanged);
			// 
			// labelSubString
			// 
			resources.ApplyResources(this.labelSubString, "labelSubString");
			this.labelSubString.BackColor = System.Drawing.SystemColors.Control;
			this.labelSubString.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelSubString.Name = "labelSubString";
			// 
			// limitsTextBox
			// 
			this.limitsTextBox.AllowDrop = true;
			resources.ApplyResources(this.limitsTextBox, "limitsTextBox");
			this.limitsTextBox.Name = "limitsTextBox";
			this.limitsTextBox.EnabledChanged += new System.EventHandler(this.limitsTextBox_EnabledChanged);
			this.limitsTextBox.TextChanged += new System.EventHandler(this.limitsTextBox_TextChanged);
			this.limitsTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.limitsTextBox_Validating);
			// 
			// labelCompareFrom
			// 
			resources.ApplyResources(this.labelCompareFrom, "labelCompareFrom");
			this.labelCompareFrom.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelCompareFrom.Name = "labelCompareFrom";
			// 
			// labelDistribution
			// 
			resources.ApplyResources(this.labelDistribution, "labelDistribution");
			this.labelDistribution.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelDistribution.Name = "labelDistribution";
			// 
			// labelIntervals
			// 
			resources.ApplyResources(this.labelIntervals, "labelIntervals");
			this.labelIntervals.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelIntervals.Name = "labelIntervals";
			// 
			// numberOfBinsDistribution
			// 
			resources.ApplyResources(this.numberOfBinsDistribution, "numberOfBinsDistribution");
			this.numberOfBinsDistribution.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.numberOfBinsDistribution.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numberOfBinsDistribution.Name = "numberOfBinsDistribution";
			this.numberOfBinsDistribution.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			// 
			// numberOfBinsIntervals
			// 
			resources.ApplyResources(this.numberOfBinsIntervals, "numberOfBinsIntervals");
			this.numberOfBinsIntervals.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.numberOfBinsIntervals.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numberOfBinsIntervals.Name = "numberOfBinsIntervals";
			this.numberOfBinsIntervals.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			// 
			// checkBox6
			// 
			resources.ApplyResources(this.checkBox6, "checkBox6");
			this.checkBox6.BackColor = System.Drawing.SystemColors.Control;
			this.checkBox6.Checked = true;
			this.checkBox6.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox6.Name = "checkBox6";
			this.checkBox6.Tag = "6";
			this.checkBox6.UseVisualStyleBackColor = false;
			this.checkBox6.CheckedChanged += new System.EventHandler(this.StdDev_CheckedChanged);
			this.checkBox6.EnabledChanged += new System.EventHandler(this.checkBox6_EnabledChanged);
			// 
			// checkBox3
			// 
			resources.ApplyResources(this.checkBox3, "checkBox3");
			this.checkBox3.BackColor = System.Drawing.SystemColors.Control;
			this.checkBox3.Checked = true;
			this.checkBox3.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.Tag = "3";
			this.checkBox3.UseVisualStyleBackColor = false;
			this.checkBox3.CheckedChanged += new System.EventHandler(this.StdDev_CheckedChanged);
			// 
			// checkBox2
			// 
			resources.ApplyResources(this.checkBox2, "checkBox2");
			this.checkBox2.BackColor = System.Drawing.SystemColors.Control;
			this.checkBox2.Checked = true;
			this.checkBox2.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Tag = "2";
			this.checkBox2.UseVisualStyleBackColor = false;
			this.checkBox2.CheckedChanged += new System.EventHandler(this.StdDev_CheckedChanged);
			// 
			// checkBox1
			// 
			resources.ApplyResources(this.checkBox1, "checkBox1");
			this.checkBox1.BackColor = System.Drawing.SystemColors.Control;
			this.checkBox1.Checked = true;
			this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Tag = "1";
			this.checkBox1.UseVisualStyleBackColor = false;
			this.checkBox1.CheckedChanged += new System.EventHandler(this.StdDev_CheckedChanged);
			// 
			// checkBox05
			// 
			resources.ApplyResources(this.checkBox05, "checkBox05");
			this.checkBox05.BackColor = System.Drawing.SystemColors.Control;
			this.checkBox05.Checked = true;
			this.checkBox05.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox05.Name = "checkBox05";
			this.checkBox05.Tag = "0.5";
			this.checkBox05.UseVisualStyleBackColor = false;
			this.checkBox05.CheckedChanged += new System.EventHandler(this.StdDev_CheckedChanged);
			// 
			// labelStdDev
			// 
			resources.ApplyResources(this.labelStdDev, "labelStdDev");
			this.labelStdDev.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelStdDev.Name = "labelStdDev";
			// 
			// radioStdDev
			// 
			resources.ApplyResources(this.radioStdDev, "radioStdDev");
			this.radioStdDev.BackColor = System.Drawing.SystemColors.Control;
			this.radioStdDev.Name = "radioStdDev";
			this.radioStdDev.TabStop = true;
			this.radioStdDev.UseVisualStyleBackColor = false;
			this.radioStdDev.CheckedChanged += new System.EventHandler(this.BinRadioButtons_CheckedChanged);
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// columnNameTextBox
			// 
			this.columnNameTextBox.AllowDrop = true;
			resources.ApplyResources(this.columnNameTextBox, "columnNameTextBox");
			this.columnNameTextBox.Name = "columnNameTextBox";
			this.columnNameTextBox.TextChanged += new System.EventHandler(this.columnNameTextBox_TextChanged);
			this.columnNameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.columnNameTextBox_KeyPress);
			this.columnNameTextBox.Validated += new System.EventHandler(this.columnNameTextBox_Validated);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// generalErrorProvider
			// 
			this.generalErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.generalErrorProvider.ContainerControl = this;
			// 
			// limitsErrorProvider
			// 
			this.limitsErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.limitsErrorProvider.ContainerControl = this;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.columnSelectorCombo);
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.btnOK);
			this.panel1.Controls.Add(this.btnHelp);
			this.panel1.Controls.Add(this.binMethodGroup);
			this.panel1.Controls.Add(this.label4);
			this.panel1.Controls.Add(this.columnNameTextBox);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// columnSelectorCombo
			// 
			this.columnSelectorCombo.AllowExpression = false;
			this.columnSelectorCombo.AllowNoneSelection = false;
			resources.ApplyResources(this.columnSelectorCombo, "columnSelectorCombo");
			this.columnSelectorCombo.ColumnIncludePredicate = null;
			this.columnSelectorCombo.Expression = null;
			this.columnSelectorCombo.Name = "columnSelectorCombo";
			this.columnSelectorCombo.SelectedColumnSelectorItem = null;
			this.columnSelectorCombo.SelectedColumnChanged += new System.EventHandler(this.columnSelectorCombo_SelectedColumnChanged);
			// 
			// tableSelector
			// 
			this.tableSelector.BackColor = System.Drawing.SystemColors.ControlDark;
			resources.ApplyResources(this.tableSelector, "tableSelector");
			this.tableSelector.Name = "tableSelector";
			this.tableSelector.SelectedItem = null;
			this.tableSelector.SelectedIndexChanged += new System.EventHandler<EventArgs>(this.dataTableComboBox_SelectedIndexChanged);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// BinningDialog
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.tableSelector);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BinningDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.TextChanged += new System.EventHandler(this.limitsTextBox_EnabledChanged);
			this.binMethodGroup.ResumeLayout(false);
			this.binMethodGroup.PerformLayout();
			this.substringButtonPanel.ResumeLayout(false);
			this.substringButtonPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numberOfChars)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numberOfBinsDistribution)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numberOfBinsIntervals)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.limitsErrorProvider)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		#endregion

	}
}
