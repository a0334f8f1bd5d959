using System;
using System.Windows.Forms;


using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Forms.Framework;



namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
	/// <summary>
	/// Called when an asynchronous operation has completed.
	/// </summary>
	internal delegate void AsycOperationCompletedEvent(object sender, AsycOperationCompletedEventArgs e);

	/// <summary>
	/// Callback used when enumerating windows.
	/// </summary>
	internal delegate bool EnumWindowProc(IntPtr hWnd, IntPtr parameter);
}
