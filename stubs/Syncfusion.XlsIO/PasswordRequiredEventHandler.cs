// A stand-in for Syncfusion.XlsIO's password events, written from their callers
// (Excel2DataSourceSettings.OpenWorkbook).
using System;

namespace Syncfusion.XlsIO
{
	/// <summary>Handles a request for the password of a protected workbook.</summary>
	public delegate void PasswordRequiredEventHandler(object sender, PasswordRequiredEventArgs e);

	/// <summary>Arguments of a password request: the handler puts the password in <see cref="NewPassword"/>.</summary>
	public class PasswordRequiredEventArgs : EventArgs
	{
		/// <summary>The password to try; null when the handler has none.</summary>
		public string NewPassword { get; set; }
	}
}
