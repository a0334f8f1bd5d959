using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Elteno.Dxp.Cef;
using Elteno.Dxp.Forms.Design;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// A web browser control that does not depend on IE.
	/// </summary>
	[DataAccessApi]
	[ToolboxItem(typeof(ComponentToolboxItem))]
	[ComponentToolboxBitmap("CanvasControl.bmp")]
	[DefaultProperty("Name")]
	[Description("A web browser control that does not depend on IE.")]
	public sealed class WebBrowserControl : Control
	{
		/// <summary>
		/// Null when the control is hosted in a designer.
		/// </summary>
		readonly CefBrowserControl browser;

		/// <summary>
		/// Occurs when a new page is loaded and the Document is ready.
		/// </summary>
		public event EventHandler DocumentCompleted
		{
			add { browser.DocumentCompleted += value; }
			remove { browser.DocumentCompleted -= value; }
		}

		/// <summary>
		/// Gets the title of the current HTML page, or null if the page has no title.
		/// </summary>
		[DefaultValue(null)]
		public string DocumentTitle
		{
			get
			{
				// Returns null if the evaluation does not succeed within the 30000 ms allowance.
				var result = browser.Eval("document.title", 30000);
				return result.Success ? result.Result : null;
			}
		}

		/// <inheritdoc />
		[DefaultValue("")]
		[Browsable(true)]
		public new string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}

		/// <summary>
		/// Creates a new instance of the <see cref="WebBrowserControl"/> class.
		/// </summary>
		public WebBrowserControl()
		{
			// Since CefBrowserControl invokes ScriptObject methods synchronous you cannot use it without an application thread,
			// like inside a Designer.
			if (!this.IsDesignerHosted())
			{
				browser = new CefBrowserControl { Dock = DockStyle.Fill };
				browser.NewWindow += OnNewWindow;
				Controls.Add(browser);
			}
		}

		/// <summary>
		/// Loads the document at the specified URL.
		/// </summary>
		/// <param name="target">URL of the document to load.</param>
		public void Navigate(string target)
		{
			browser.Url = target;
		}

		/// <summary>
		/// Sets the contents of a HTML page. Returns true if successful.
		/// Due to underlying framework limitations page size is limited to 2MB.
		/// </summary>
		public bool SetContent(string html)
		{
			var script = new StringBuilder();
			// 'replace' rewrites the current document without adding a history entry.
			script.Append("document.open('text/html', 'replace');");
			// Serializing to JSON turns the HTML into a valid JavaScript string literal, so quotes
			// and line breaks in the HTML cannot break the script.
			script.AppendFormat("document.write({0});", JsonSerializer.Serialize(html));
			script.Append("document.close();");

			var result = browser.Eval(script.ToString(), 30000);
			return result.Success;
		}

		/// <summary>
		/// Halts the current navigation of the browser.
		/// </summary>
		public void Stop()
		{
			browser.Stop();
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			// Navigation is halted before the control is torn down.
			if (browser != null)
			{
				browser.Stop();
			}

			base.Dispose(disposing);
		}

		/// <inheritdoc />
		protected override bool ProcessDialogChar(char charCode)
		{
			// ProcessDialogChar steals all possible shortcut keys, so we only
			// let Alt+shortcuts through to it (should be enough for most cases).
			return ModifierKeys.HasFlag(Keys.Alt) && base.ProcessDialogChar(charCode);
		}

		void OnNewWindow(object sender, NewWindowEventArgs newWindowEventArgs)
		{
			// this is a workaround for the embedded browser not handling mailto tags correctly.
			Uri targetUri;
			// New windows are never opened inside the control. Only absolute http, https and
			// mailto targets are handed to the default browser; all others are dropped.
			if (Uri.TryCreate(newWindowEventArgs.TargetUrl, UriKind.Absolute, out targetUri)
				&& new[] { "http", "https", "mailto" }.Contains(targetUri.Scheme))
			{
				targetUri.OpenInDefaultBrowser();
			}

			newWindowEventArgs.Handled = true;
		}
	}
}
