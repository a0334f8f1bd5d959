using System;
using System.Windows.Forms;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Formatter {
	internal partial class TextSettingsControl : UserControl, IFormatterSettingsControl {
		/// <summary>
		/// There are no editable options here. The control only shows a description and keeps a
		/// TextSettings in Tag.
		/// </summary>
		public TextSettingsControl() {
			InitializeComponent();

			// Initialize settings.
			Tag = new TextSettings();
		}

		#region IFormatterSettingsControl Members

		public string DisplayName {
			get { return Localization.Format(Properties.Resources.FormatterSettings_TextCategory); }
		}

		public FormattingTypes Type {
			get { return FormattingTypes.Text; }
		}

		public NumberFormatCategory Category {
			get { return NumberFormatCategory.General; }
		}

		public IFormatterSettings Settings {
			// Tag must hold a TextSettings. Anything else assigned through Settings makes this
			// cast throw.
			get { return (TextSettings)Tag; }
			set { Tag = value; }
		}

		/// <summary>
		/// Event is raised when the settings has been changed.
		/// </summary>
		public event EventHandler SettingsChanged;

		/// <summary>
		/// Method raises the <see cref="SettingsChanged"/> event if any event listeners are registered.
		/// </summary>
		private void OnSettingsChanged(EventArgs e) {
			if (SettingsChanged != null)
				SettingsChanged(this, e);
		}

		public DataFormatterBase GetFormatter() {
			return Settings.GetFormatter();
		}

		public void SetFormatter(DataFormatterBase formatter) {
			// Nothing on this panel reflects the settings, so nothing needs refreshing.
			Settings.SetFormatter(formatter);
		}

		#endregion
	}
}
