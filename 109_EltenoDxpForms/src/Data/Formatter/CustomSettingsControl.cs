/*
 * Lets the user type a custom format string into an ICustomizableFormatterSettings object kept in
 * the control's Tag. Every text change, a Return key press and leaving the box all pass the text
 * to TriggerUpdate. TriggerUpdate writes the text into the settings and raises SettingsChanged. If
 * the settings reject the text with a FormatException, it marks the box with an error instead.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Formatter
{
	internal partial class CustomSettingsControl : UserControl, IFormatterSettingsControl
	{
		#region Fields

		/// <summary>
		/// Taken from the settings given to the constructor and kept even if Settings is replaced
		/// later.
		/// </summary>
		private readonly FormattingTypes type;
		/// <summary>
		/// Set by a Return key press so that the Leave which may follow skips a second update;
		/// Leave resets it.
		/// </summary>
		private bool closing;

		#endregion

		#region Constructors

		public CustomSettingsControl()
			: this(new NumberSettings(NumberFormatCategory.Custom))
		{
		}

		/// <summary>
		/// Create a new CustomSettingsControl
		/// </summary>
		/// <param name="settings">Settings to use.</param>
		public CustomSettingsControl(ICustomizableFormatterSettings settings)
		{
			type = settings.Type;
			InitializeComponent();
			Tag = settings;
		}
		#endregion

		private void UpdateSettings()
		{
			// Assigning Text raises TextChanged when the text differs, so loading settings also
			// runs TriggerUpdate and can raise SettingsChanged.
			textBoxFormatString.Text = ((ICustomizableFormatterSettings)Settings).FormatString;
		}

		public override void Refresh()
		{
			base.Refresh();
			UpdateSettings();
		}

		#region IFormatterSettingsControl Members

		/// <summary>
		/// Get the display name of this format
		/// </summary>
		public string DisplayName
		{
			get { return Localization.Format(Resources.FormatterSettings_CustomCategory); }
		}

		/// <summary>
		/// Get formatter type
		/// </summary>
		public FormattingTypes Type
		{
			get { return type; }
		}

		/// <summary>
		/// Get or set the settings
		/// </summary>
		public IFormatterSettings Settings
		{
			get { return (IFormatterSettings)Tag; }
			set { Tag = value; }
		}

		/// <summary>
		/// Raised when formatter is changed
		/// </summary>
		public event EventHandler SettingsChanged;

		private void OnSettingsChanged(EventArgs e)
		{
			if (SettingsChanged != null)
			{
				SettingsChanged(this, e);
			}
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
			UpdateSettings();
		}

		#endregion

		private void TriggerUpdate(EventArgs e)
		{
			refreshTimer.Stop();

			// Cleared first, so a string that is now accepted removes an earlier error mark.
			errorProvider.SetError(textBoxFormatString, null);
			try
			{
				((ICustomizableFormatterSettings)Settings).FormatString = textBoxFormatString.Text;
				OnSettingsChanged(e);
			}
			catch (FormatException)
			{
				// No SettingsChanged is raised for a rejected string, and the mark stays until a
				// later update succeeds.
				errorProvider.SetError(textBoxFormatString, Resources.CustomSettingsControl_InvalidFormatString);
			}
		}

		private void TextBoxFormatStringLeave(object sender, EventArgs e)
		{
			if (closing)
			{
				closing = false;
				return;
			}
			TriggerUpdate(e);
		}

		private void TextBoxFormatStringPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				closing = true;
				TriggerUpdate(e);
			}
		}

		private void TextBoxFormatStringTextChanged(object sender, EventArgs e)
		{
			TriggerUpdate(e);
		}
	}
}
