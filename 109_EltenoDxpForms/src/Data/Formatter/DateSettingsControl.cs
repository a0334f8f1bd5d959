using System.Globalization;
using System.Windows.Forms;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Formatter
{
	internal partial class DateSettingsControl : UserControl, IFormatterSettingsControl
	{
		/// <summary>
		/// The control will use Date formatting by default.
		/// </summary>
		private DateSettingsControl()
			: this(FormattingTypes.Date)
		{ 
		}

		/// <summary>
		/// Create a new DateTimeSettingsControl
		/// </summary>
		/// <param name="type">Type to use.</param>
		public DateSettingsControl(FormattingTypes type)
		{
			InitializeComponent();
			// Samples and format list use the current culture at the time the control is created.
			// The list is filled once here.
			DateSettings settings = new DateSettings(type, false, CultureInfo.CurrentCulture);
			Tag = settings;
			UpdateFormatStrings();
		}

		

		public override void Refresh()
		{
			base.Refresh();
			DateSettings settings = (DateSettings)Settings;
			// IndexOf gives -1 when the current FormatString is not in the list, which clears the
			// selection. The handler below ignores -1.
			listBoxTypes.SelectedIndex = settings.FormatStrings.IndexOf(settings.FormatString);
		}

		private void UpdateFormatStrings()
		{
			// Works on a clone so that rendering each sample does not overwrite the live
			// FormatString.
			DateSettings settings = (DateSettings)((DateSettings)Settings).Clone();
			listBoxTypes.Items.Clear();
			foreach(var format in settings.FormatStrings)
			{
				settings.FormatString = format;
				// Item i is the sample for FormatStrings[i]; the selection handler maps the index
				// back the same way.
				listBoxTypes.Items.Add(settings.GetSampleString(false));
			}
		}

		private void listBoxTypes_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// -1 occurs when the selection is cleared, including from Refresh.
			if (listBoxTypes.SelectedIndex == -1)
			{
				return;
			}

			DateSettings settings = (DateSettings)Settings;
			settings.FormatString = settings.FormatStrings[listBoxTypes.SelectedIndex];
			OnSettingsChanged(e);
		}

		#region IFormatterSettingsControl Members

		/// <summary>
		/// Get the display name of this format
		/// </summary>
		public string DisplayName
		{
			get
			{
				string display = Properties.Resources.FormatterSettings_DateCategory;
				// Date is the default name; only Time and DateTime replace it.
				if (Type == FormattingTypes.Time)
				{
					display = Properties.Resources.FormatterSettings_TimeCategory;
				}
				else if(Type == FormattingTypes.DateTime)
				{
					display = Properties.Resources.FormatterSettings_DateTimeCategory;
				}
				return display;
			}
		}

		/// <summary>
		/// Get formatter type
		/// </summary>
		public FormattingTypes Type
		{
			//Type change through settings not permitted.
			get { return ((DateSettings)Settings).Type; }
		}

		/// <summary>
		/// Get or set the settings
		/// </summary>
		public IFormatterSettings Settings
		{
			get { return (DateSettings)Tag; }
			set { Tag = value; }
		}

		/// <summary>
		/// Raised when formatter is changed
		/// </summary>
		public event System.EventHandler SettingsChanged;

		private void OnSettingsChanged(System.EventArgs e)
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
			// The list selection follows the new format only after Refresh is called.
			Settings.SetFormatter(formatter);
		}

		#endregion
	}
}
