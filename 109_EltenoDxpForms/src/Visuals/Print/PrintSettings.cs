/*
 * Print-specific export settings that add the page and printer settings ExportPrintDocument copies
 * from, defaulting to new objects with margins of 40 hundredths of an inch on every side.
 */
using System.Drawing.Printing;
using Elteno.Dxp.Application.Export;

namespace Elteno.Dxp.Forms.Visuals.Print
{
	internal sealed class PrintSettings : ExportSettings
	{
		private PageSettings pageSettings;
		private PrinterSettings printerSettings;

		public PrintSettings()
		{
			pageSettings = new PageSettings();
			printerSettings = new PrinterSettings();

			int margin = 40;
			pageSettings.Margins = new Margins(margin, margin, margin, margin);
		}

		public PageSettings PageSettings
		{
			set { pageSettings = value; }
			get { return pageSettings; }
		}

		public PrinterSettings PrinterSettings
		{
			set { printerSettings = value; }
			get { return printerSettings; }
		}

		/// <summary>
		/// When the other settings are also PrintSettings, their PageSettings and PrinterSettings
		/// objects are assigned here by reference, so both instances share them; the base then
		/// applies the common export settings.
		/// </summary>
		internal override void ApplySettings(ExportSettings otherSettings)
		{
			var otherPrintSettings = otherSettings as PrintSettings;

			if (otherPrintSettings != null)
			{
				PageSettings = otherPrintSettings.PageSettings;
				PrinterSettings = otherPrintSettings.PrinterSettings;
			}

			base.ApplySettings(otherSettings);
		}
	}
}
