/*
 * Declares a web view controller that shows properties for a given context and is disposable,
 * since it extends IDisposable.
 */
using System;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Application;

namespace Elteno.Dxp.Forms.WebView
{
	[DoNotUseOutsideAssembly]
	internal interface IPropertiesDialogProvider : IWebViewController, IDisposable
	{
		void ShowProperties(PropertyContext context);
	}
}
