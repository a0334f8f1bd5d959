/*
 * Lets the user pick a time hierarchy level for a DatePartSettings object kept in the control's
 * Tag. The combo box lists the localized names of DatePartSettings.Levels in the same order, so a
 * list index maps directly to a level. RefreshAll sets updatingFromModel while it selects the
 * model's level, so the handler ignores that change. The handler writes a new level and raises
 * SettingsChanged only when the level actually differs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Properties;


namespace Elteno.Dxp.Forms.Data.Formatter
{
	internal partial class DatePartSettingsControl : UserControl, IFormatterSettingsControl
	{
		/// <summary>
		/// True only during RefreshAll, where rebinding and selecting would otherwise re-enter the
		/// change handler.
		/// </summary>
		private bool updatingFromModel;


		public DatePartSettingsControl()
		{
			InitializeComponent();
			Tag = new DatePartSettings();
		}

		#region IFormatterSettingsControl Members

		/// <summary>
		/// Raised when settings are changed
		/// </summary>
		public event EventHandler SettingsChanged;

		/// <summary>
		/// Get the display name of this format
		/// </summary>
		public string DisplayName
		{
			get { return Resources.FormatterSettings_DatePartCategory; }
		}

		/// <summary>
		/// Get formatter type
		/// </summary>
		public FormattingTypes Type
		{
			// Reports Number as its formatting type.
			get { return FormattingTypes.Number; }
		}

		/// <summary>
		/// Get and set the formatter settings.
		/// </summary>
		public IFormatterSettings Settings
		{
			get { return (DatePartSettings)Tag; }
			set { Tag = value; }
		}

		private DatePartSettings DatePartSettings
		{
			get { return (DatePartSettings)Settings; }
		}

		/// <summary>
		/// Returns the DataFormatter.
		/// </summary>
		/// <returns></returns>
		public DataFormatterBase GetFormatter()
		{
			return Settings.GetFormatter();
		}


		/// <summary>
		/// Sets a DataFormatter
		/// </summary>
		/// <param name="formatter"></param>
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

		#region UI

		private void RefreshAll(bool populate)
		{
			updatingFromModel = true;
			UpdateTimeLevelComboBox(populate);
			updatingFromModel = false;
		}

		private void OnSettingsChanged(EventArgs e)
		{
			if (SettingsChanged != null)
			{
				SettingsChanged(this, e);
			}
		}

		private void UpdateTimeLevelComboBox(bool populate)
		{
			// Stays 0, the first level, when TimeLevel is not among Levels.
			int selectedItem = 0;
			if (populate)
			{
				List<Object> items = new List<Object>();
				for (int i = 0; i < DatePartSettings.Levels.Count; i++)
				{
					TimeHierarchyLevel level = DatePartSettings.Levels[i];
					items.Add(DatePartSettings.GetLocalizedDatePartLevel(level));					
					if (level == DatePartSettings.TimeLevel)
					{
						selectedItem = i;
					}
				}
				// Binding the list can raise SelectedIndexChanged, which the updatingFromModel
				// flag absorbs.
				timeLevelComboBox.DataSource = items;
			}
			else
			{
				// Without repopulating, the existing items are kept and the code only searches for
				// the index of the current level.
				for (int i = 0; i < DatePartSettings.Levels.Count; i++)
				{
					if (DatePartSettings.Levels[i] == DatePartSettings.TimeLevel)
					{
						selectedItem = i;
						break;
					}
				}
			}
			timeLevelComboBox.SelectedIndex = selectedItem;
		}

		private void TimeLevelComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (updatingFromModel)
			{
				return;
			}

			// Relies on the list order matching Levels. No RefreshAll is needed here, because the
			// list content does not depend on the chosen level.
			TimeHierarchyLevel newTimeLevel = DatePartSettings.Levels[timeLevelComboBox.SelectedIndex];

			if (DatePartSettings.TimeLevel != newTimeLevel)
			{
				DatePartSettings.TimeLevel = newTimeLevel;
				OnSettingsChanged(e);
			}
		}		
		
		#endregion
	}
}
