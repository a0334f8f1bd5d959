using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// An ExportSheetElement that represents text
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExportSheetTextElement : ExportSheetElement<Page>
	{
		readonly bool singleLine;
		readonly string text;
		/// <summary>
		/// The stack is not readonly because Dispose clears it. The element owns the stack and
		/// disposes of it.
		/// </summary>
		ExportSheetContextStack contextStack;


		/// <summary>
		/// Creates a new ExportSheetTextElement with the given text and a new context stack.
		/// </summary>
		public ExportSheetTextElement(Snapshot<Page> page, Box box, string text, bool singleLine)
			: this(page, box, text, singleLine, new ExportSheetContextStack())
		{
		}

		/// <summary>
		/// Creates a new ExportSheetTextElement with the given text and context stack.
		/// </summary>
		public ExportSheetTextElement(Snapshot<Page> page, Box box, string text, bool singleLine, ExportSheetContextStack contextStack)
			: base(page, box)
		{
			this.text = text;
			this.singleLine = singleLine;
			this.contextStack = contextStack;
		}


		/// <summary>
		/// With a context stack present, the text is first processed against the page model. After
		/// disposal the raw text is used.
		/// </summary>
		protected override IWebView CreateSheetContentView(Page model)
		{
			ExportSheetContextStack localContextStack = this.contextStack;
			string processedText = localContextStack != null ? localContextStack.Process(text, model) : text;

            return new ExportSheetTextElementView(model, Box, processedText, singleLine);
		}


		/// <summary>
		/// The stack is disposed only on an explicit dispose and only once, because the field is
		/// set to null afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.contextStack != null)
			{
				this.contextStack.Dispose();
				this.contextStack = null;
			}

			base.Dispose(disposing);
		}
	}
}
