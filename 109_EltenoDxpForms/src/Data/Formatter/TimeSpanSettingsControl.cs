/*
 * Shows one sample string per TimeSpan format string in a list and stores the chosen format in the
 * TimeSpanSettings held in the control's Tag. The list is filled once, in the constructor, so list
 * index i corresponds to FormatStrings[i]. Refresh selects the row matching the current
 * FormatString. A user pick writes the format string at that index back into the settings and
 * raises SettingsChanged.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Formatter {
	/// <summary>
	/// Provides UI for setting <see cref="TimeSpanSettings"/> related settings.
	/// </summary>
	internal partial class TimeSpanSettingsControl : UserControl, IFormatterSettingsControl {
		#region Construction
		public TimeSpanSettingsControl() {
			InitializeComponent();

			TimeSpanSettings formatSettings = new TimeSpanSettings();
			Tag = formatSettings;
			// Must run after Tag is set, because it reads the format strings of these default
			// settings.
			UpdateFormatStrings();
		}
		#endregion

		#region Implementation of the IFormatterSettingsControl interface
		/// <summary>
		/// Raised only from the list selection handler, after the new format string has been
		/// stored.
		/// </summary>
		public event EventHandler SettingsChanged;

		/// <inheritdoc/>
		public string DisplayName {
			get { return Localization.Format(Elteno.Dxp.Forms.Properties.Resources.FormatterSettings_TimeSpanCategory); }
		}

		/// <inheritdoc/>
		public FormattingTypes Type {
			get { return FormattingTypes.TimeSpan; }
		}

		/// <inheritdoc/>
		public IFormatterSettings Settings {
			get { return (TimeSpanSettings)Tag; }
			set { Tag = value; }
		}

		/// <inheritdoc/>
		public DataFormatterBase GetFormatter() {
			return Settings.GetFormatter();
		}

		/// <inheritdoc/>
		public void SetFormatter(DataFormatterBase formatter) {
			Settings.SetFormatter(formatter);
		}
		#endregion

		#region Updating
		public override void Refresh() {
			base.Refresh();
			TimeSpanSettings settings = (TimeSpanSettings)Settings;
			// IndexOf returns -1 for an unlisted format string, which clears the selection; the
			// handler ignores -1.
			ListBoxTypes.SelectedIndex = settings.FormatStrings.IndexOf(settings.FormatString);
		}

		/// <summary>
		/// Updates the contents and settings of the type ListBox.
		/// </summary>
		private void UpdateFormatStrings() {
			// Samples are built on a clone, so stepping through every format leaves the real
			// FormatString unchanged.
			TimeSpanSettings workingSettings = (TimeSpanSettings)((TimeSpanSettings)Settings).Clone();

			ListBoxTypes.Items.Clear();
			foreach (string formatString in workingSettings.FormatStrings) {
				workingSettings.FormatString = formatString;
				ListBoxTypes.Items.Add(workingSettings.GetSampleString(false));
			}
		}
		#endregion

		#region Event handling
		private void ListBoxTypes_SelectedIndexChanged(object sender, EventArgs e) {
			if (ListBoxTypes.SelectedIndex == -1) {
				return;
			}

			TimeSpanSettings settings = (TimeSpanSettings)Settings;
			// Relies on the list rows being in FormatStrings order, as filled by
			// UpdateFormatStrings.
			settings.FormatString = settings.FormatStrings[ListBoxTypes.SelectedIndex];
			OnSettingsChanged(e);
		}

		/// <summary>
		/// Raises the <see cref="SettingsChanged"/> event if any event listeners are registered.
		/// </summary>
		/// <param name="e">The event data.</param>
		private void OnSettingsChanged(EventArgs e) {
			if (SettingsChanged != null) {
				SettingsChanged(this, e);
			}
		}
		#endregion
	}
}
