/*
 * Edits a NumberSettings object kept in the control's Tag, created with the Currency category. The
 * user works through a currency list, decimal-place choices, negative-format samples, a
 * thousand-separator box and a short-number scheme list. RefreshAll copies the model into these
 * controls while updatingFromModel is set, so the change handlers ignore the events that this
 * copying raises. Each handler writes the user's choice into the model, then calls RefreshAll,
 * which rebuilds the lists when their sample text depends on the change and otherwise only
 * reselects. It then raises SettingsChanged. SetFormatter loads a formatter into the settings and
 * rebuilds every list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal.Utilities;

using Elteno.Dxp.Web;


namespace Elteno.Dxp.Forms.Data.Formatter
{
	internal partial class CurrencySettingsControl : UserControl, IFormatterSettingsControl
	{
		/// <summary>
		/// Highest digit count offered; the list holds Auto plus the counts 0 to 15, which is 17
		/// entries.
		/// </summary>
		private const int MaxDecimalDigits = 15;
		/// <summary>
		/// Shift between a digit count and its list position, because index 0 is Auto; two digits
		/// sit at index 3.
		/// </summary>
		private const int DecimalDigitsOffset = 1;
		/// <summary>
		/// Set only inside RefreshAll; while it is true, every change handler returns at once, so
		/// pushing the model into the controls never writes back into the model.
		/// </summary>
		private bool updatingFromModel;
		public string DisplayName
		{
			get { return Localization.Format(Properties.Resources.FormatterSettings_CurrencyCategory); }
		}

		public FormattingTypes Type
		{
			get { return FormattingTypes.Number; }
		}

		public IFormatterSettings Settings
		{
			// Reading throws InvalidCastException if a settings object that is not a
			// NumberSettings was assigned.
			get { return (NumberSettings)Tag; }
			set { Tag = value; }
		}

		private NumberSettings NumberSettings
		{
			get { return (NumberSettings)Settings; }
		}

		public event EventHandler SettingsChanged;

		public DataFormatterBase GetFormatter()
		{
			return Settings.GetFormatter();
		}

		public void SetFormatter(DataFormatterBase formatter)
		{
			Settings.SetFormatter(formatter);
			RefreshAll(true);
		}

		public CurrencySettingsControl()
		{
			InitializeComponent();
			NumberSettings numberFormatter = new NumberSettings(NumberFormatCategory.Currency);
			Tag = numberFormatter;

		}

		public override void Refresh()
		{
			base.Refresh();
			RefreshAll(false);
		}

		#region UI

		private void RefreshAll(bool populate)
		{
			updatingFromModel = true;
			UpdateDecimalPlacesComboBox(populate);
			UpdateCurrenciesComboBox(populate);
			UpdateNegativeSamples(populate);
			UpdateShortFormattingSymbolLists(populate);
			checkBoxThousandSeparator.Checked = NumberSettings.UseThousandSeparator;
			shortNumberCheckBox.Checked = NumberSettings.ShortFormattingEnabled;
			shortNumberComboBox.Enabled = NumberSettings.ShortFormattingEnabled;
			updatingFromModel = false;
		}

		private void UpdateDecimalPlacesComboBox(bool populate)
		{
			if (populate)
			{
				List<object> items = new List<object>();
				items.Add(Web.WebControlResources.FormattingControl_Auto);
				for (int i = 0; i <= MaxDecimalDigits; i++)
				{
					items.Add(i);
				}
				numericDecimalPlacesComboBox.DataSource = items;
			}
			if (NumberSettings.DecimalDigitsMode == DecimalDigitsMode.Auto)
			{
				numericDecimalPlacesComboBox.SelectedIndex = 0;
			}
			else
			{
				// Counts beyond the list are clamped to its last entry: DecimalDigits 20 gives
				// min(21, 16) = 16, which shows 15.
				numericDecimalPlacesComboBox.SelectedIndex = Math.Min(NumberSettings.DecimalDigits + DecimalDigitsOffset, MaxDecimalDigits + DecimalDigitsOffset);
			}
		}

		private void UpdateCurrenciesComboBox(bool populate)
		{
			if (populate)
			{
				comboBoxCurrencies.BeginUpdate();
				comboBoxCurrencies.DataSource = new List<Currency>(NumberSettings.Currencies.Values);

				comboBoxCurrencies.DisplayMember = "DisplayName";


				comboBoxCurrencies.EndUpdate();
			}

			// Currencies is keyed by culture name, so the selection follows the model's current
			// currency culture.
			comboBoxCurrencies.SelectedItem = NumberSettings.Currencies[NumberSettings.CurrencyCulture.Name];
		}

		private void UpdateNegativeSamples(bool populate)
		{
			NumberSettings numberSettings = NumberSettings;
			if (populate)
			{
				comboBoxNegativeSamples.Items.Clear();
				NumberFormatNegativePattern currentFormat = numberSettings.NegativeFormat;
				// Each pattern is set on the live settings only to render its sample, and the
				// original format is restored afterwards, so the samples follow the current
				// currency, digit count and separator.
				foreach (NumberFormatNegativePattern pattern in Enum.GetValues(typeof(NumberFormatNegativePattern)))
				{
					numberSettings.NegativeFormat = pattern;
					comboBoxNegativeSamples.Items.Add(numberSettings.GetSampleString(false));
				}
				numberSettings.NegativeFormat = currentFormat;
			}
			// The list position is the enum's integer value, so the list order must match the enum
			// values counted from zero; the negative-samples handler casts the index back the same
			// way.
			comboBoxNegativeSamples.SelectedIndex = (int)numberSettings.NegativeFormat;
		}

		private void UpdateShortFormattingSymbolLists(bool populate)
		{
			if (populate)
			{
				shortNumberComboBox.BeginUpdate();
				shortNumberComboBox.Items.Clear();
				shortNumberComboBox.DisplayMember = "Name";
				shortNumberComboBox.Items.Add(ShortFormattingSymbolScheme.Standard);
				foreach (ShortFormattingSymbolScheme scheme in Elteno.Dxp.Application.FormatterSettings.FormattingPreferenceHelper.GetPreferenceSchemes())
				{
					shortNumberComboBox.Items.Add(scheme);
				}
				shortNumberComboBox.EndUpdate();
			}

			// A scheme is matched by StandardId when the list item has one, otherwise by equality.
			// A scheme that is not in the list is appended and selected, so a loaded custom scheme
			// stays visible. A null scheme selects the first entry, Standard.
			ShortFormattingSymbolScheme scheme2 = NumberSettings.ShortFormattingSymbolScheme;
			if (scheme2 != null)
			{
				bool found = false;
				foreach (ShortFormattingSymbolScheme item in shortNumberComboBox.Items)
				{
					if ((item.StandardId != null && Equals(item.StandardId, scheme2.StandardId)) || Equals(item, scheme2))
					{
						shortNumberComboBox.SelectedItem = item;
						found = true;
						break;
					}
				}

				if (found == false)
				{
					shortNumberComboBox.Items.Add(scheme2);
					shortNumberComboBox.SelectedItem = scheme2;
				}
			}
			else
			{
				shortNumberComboBox.SelectedIndex = 0;
			}
		}

		private void OnSettingsChanged()
		{
			if (SettingsChanged != null)
			{
				SettingsChanged(this, EventArgs.Empty);
			}
		}

		private void numericDecimalPlacesComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (updatingFromModel)
			{
				return;
			}

			// Index 0 means Auto and gives newDigits of -1, which is written only in Specific
			// mode; index 3 gives Specific with 2 digits.
			DecimalDigitsMode newMode = numericDecimalPlacesComboBox.SelectedIndex == 0 ? DecimalDigitsMode.Auto : DecimalDigitsMode.Specific;
			int newDigits = numericDecimalPlacesComboBox.SelectedIndex - DecimalDigitsOffset;

			if (NumberSettings.DecimalDigitsMode != newMode)
			{
				NumberSettings.DecimalDigitsMode = newMode;
			}

			if (newMode == DecimalDigitsMode.Specific && NumberSettings.DecimalDigits != newDigits)
			{
				NumberSettings.DecimalDigits = newDigits;
			}

			// Rebuilds the lists rather than only reselecting, so the sample strings are
			// regenerated from the updated settings.
			RefreshAll(true);
			OnSettingsChanged();
		}

		private void comboBoxCurrencySymbol_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (updatingFromModel)
			{
				return;
			}

			NumberSettings settings = NumberSettings;
			var name = ((Currency)comboBoxCurrencies.SelectedItem).CultureName;
			settings.CurrencyCultureName = name;
			// Choosing a currency also resets the digit count to that culture's
			// CurrencyDecimalDigits, replacing any count chosen earlier.
			settings.DecimalDigits = settings.CurrencyCulture.NumberFormat.CurrencyDecimalDigits;

			RefreshAll(true);
			OnSettingsChanged();
		}

		private void comboBoxNegativeSamples_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (updatingFromModel)
			{
				return;
			}

			NumberSettings.NegativeFormat = (NumberFormatNegativePattern)comboBoxNegativeSamples.SelectedIndex;
			RefreshAll(false);
			OnSettingsChanged();
		}

		private void checkBoxThousandSeparator_CheckedChanged(object sender, EventArgs e)
		{
			if (updatingFromModel)
			{
				return;
			}

			NumberSettings.UseThousandSeparator = checkBoxThousandSeparator.Checked;
			RefreshAll(true);
			OnSettingsChanged();
		}

		private void shortNumberCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (updatingFromModel)
			{
				return;
			}

			NumberSettings.ShortFormattingEnabled = shortNumberCheckBox.Checked;
			// Unchecking clears the scheme to null; checking takes whatever scheme the list
			// currently shows.
			NumberSettings.ShortFormattingSymbolScheme = shortNumberCheckBox.Checked ? shortNumberComboBox.SelectedItem as ShortFormattingSymbolScheme : null;
			RefreshAll(false);
			OnSettingsChanged();
		}

		private void shortNumberComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (updatingFromModel)
			{
				return;
			}

			NumberSettings.ShortFormattingSymbolScheme = shortNumberComboBox.SelectedItem as ShortFormattingSymbolScheme;
			RefreshAll(false);
			OnSettingsChanged();
		}
		#endregion
	}
}
