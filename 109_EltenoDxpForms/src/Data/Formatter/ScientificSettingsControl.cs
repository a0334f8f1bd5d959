/*
 * Edits the decimal-digit count of scientific number formatting through a drop-down of 0 to 15.
 * The NumberSettings object lives in the control's Tag and is read through Settings. SetFormatter
 * loads a formatter into it and fills the list, while Refresh only reselects the current count, so
 * the list must have been filled first. The updatingFromModel flag keeps these programmatic
 * selections from writing back into the settings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Forms.Data.Formatter
{
	internal partial class ScientificSettingsControl : UserControl, IFormatterSettingsControl
	{
		private const int MaxDecimalDigits = 15;
		/// <summary>
		/// True only while RefreshAll sets the selection from the model.
		/// </summary>
		bool updatingFromModel = false;

		public ScientificSettingsControl()
		{
			InitializeComponent();
			Tag = new NumberSettings(NumberFormatCategory.Scientific);
		}

		#region IFormatterSettingsControl

		public string DisplayName
		{
			get
			{
				return Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.FormatterSettings_ScientificCategory);
			}
		}

		public FormattingTypes Type
		{
			get
			{
				return FormattingTypes.Number;
			}
		}

		public IFormatterSettings Settings
		{
			get
			{
				// A value assigned through the setter must be a NumberSettings, or this cast
				// throws on the next read.
				return (NumberSettings)Tag;
			}
			set
			{
				Tag = value;
			}
		}

		private NumberSettings NumberSettings
		{
			get
			{
				return (NumberSettings)Settings;
			}
		}

		/// <summary>
		/// Event is raised when the settings has been changed.
		/// </summary>
		public event EventHandler SettingsChanged;

		/// <summary>
		/// Method raises the <see cref="SettingsChanged"/> event if any event listeners are registered.
		/// </summary>
		private void OnSettingsChanged(EventArgs e)
		{
			SettingsChanged?.Invoke(this, e);
		}

		public DataFormatterBase GetFormatter()
		{
			return Settings.GetFormatter();
		}

		public void SetFormatter(DataFormatterBase formatter)
		{
			Settings.SetFormatter(formatter);
			RefreshAll(true);
		}
		#endregion

		public override void Refresh()
		{
			base.Refresh();
			RefreshAll(false);
		}

		private void RefreshAll(bool populate)
		{
			updatingFromModel = true;
			UpdateDecimalPlacesComboBox(populate);
			updatingFromModel = false;
		}

		private void UpdateDecimalPlacesComboBox(bool populate)
		{
			if (populate)
			{
				List<object> choises = new List<object>();
				for (int i = 0; i <= ScientificSettingsControl.MaxDecimalDigits; i++)
				{
					choises.Add(i);
				}
				numericDecimalPlacesComboBox.DataSource = choises;
			}
			// Items are 0 to 15, so the index equals the digit count. A count above the cap, such
			// as 20, selects index 15 and shows 15.
			numericDecimalPlacesComboBox.SelectedIndex = Math.Min(NumberSettings.DecimalDigits, ScientificSettingsControl.MaxDecimalDigits);
		}

		private void numericDecimalPlacesComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (updatingFromModel)
			{
				return;
			}
			// The data source holds boxed ints, so SelectedValue unboxes straight to the digit
			// count.
			int value = (int)numericDecimalPlacesComboBox.SelectedValue;
			// Reselecting the current count leaves the settings untouched and raises no event.
			if (NumberSettings.DecimalDigits != value)
			{
				// Picking a value sets the mode to Specific before the new digit count is stored.
				NumberSettings.DecimalDigitsMode = DecimalDigitsMode.Specific;
				NumberSettings.DecimalDigits = value;
				OnSettingsChanged(e);
			}
		}
	}
}
