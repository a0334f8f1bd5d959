/*
 * Holds six header and footer strings, one each for the left, center and right slots. They are set
 * once at construction and only read afterwards; ExportSheetSettings.ToBundle copies each one into
 * its own JSON key.
 */
using System;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Represents a set of header and/or footer texts and how they should be displayed on their sides.
	/// </summary>
	internal sealed class ExportSheetHeaderFooterSettings
	{
		readonly string headerTextLeft;
		readonly string headerTextCenter;
		readonly string headerTextRight;
		readonly string footerTextLeft;
		readonly string footerTextCenter;
		readonly string footerTextRight;


		/// <summary>
		/// Stores the arguments as given with no null check, so a slot passed as null is returned
		/// as null by its getter.
		/// </summary>
		public ExportSheetHeaderFooterSettings(string headerTextLeft, string headerTextCenter, string headerTextRight,
			string footerTextLeft, string footerTextCenter, string footerTextRight)
		{
			this.headerTextLeft = headerTextLeft;
			this.headerTextCenter = headerTextCenter;
			this.headerTextRight = headerTextRight;
			this.footerTextLeft = footerTextLeft;
			this.footerTextCenter = footerTextCenter;
			this.footerTextRight = footerTextRight;
		}


		/// <summary>
		/// Creates an empty ExportSheetHeaderFooterSettings
		/// </summary>
		public ExportSheetHeaderFooterSettings()
		{
			// Every slot starts as an empty string rather than null, so code reading these texts
			// needs no null checks.
			this.headerTextLeft = String.Empty;
			this.headerTextCenter = String.Empty;
			this.headerTextRight = String.Empty;
			this.footerTextLeft = String.Empty;
			this.footerTextCenter = String.Empty;
			this.footerTextRight = String.Empty;
		}


		public string FooterTextLeft
		{
			get { return footerTextLeft; }
		}


		public string FooterTextCenter
		{
			get { return footerTextCenter; }
		}


		public string FooterTextRight
		{
			get { return footerTextRight; }
		}


		public string HeaderTextLeft
		{
			get { return headerTextLeft; }
		}


		public string HeaderTextCenter
		{
			get { return headerTextCenter; }
		}


		public string HeaderTextRight
		{
			get { return headerTextRight; }
		}
	}
}
