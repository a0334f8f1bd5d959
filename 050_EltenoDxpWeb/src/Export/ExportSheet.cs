/*
 * Represents one page of an export: a CSS JSON string, sheet settings, an ordered list of elements
 * and a context stack, with a new Guid for each sheet. Render turns each element into a web view
 * for a single call to the renderer, and Dispose releases the elements and the context stack the
 * sheet holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Export;
using PreparedExportReport = Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export
{
	[Internal.DoNotUseOutsideAssembly]
	internal sealed class ExportSheet : IDisposable
	{
		private readonly List<ExportSheetElement> elements;
		private readonly ExportSheetSettings sheetSettings;

		private PreparedExportReport.ExportSheetContextStack contextStack;
		private DisposeTracker disposeTracker;

		/// <summary>
		/// Gives the sheet a newly created context stack of its own.
		/// </summary>
		public ExportSheet(string cssJson, ExportSheetSettings sheetSettings, params ExportSheetElement[] elements)
			: this(cssJson, sheetSettings, new PreparedExportReport.ExportSheetContextStack(), elements)
		{
		}

		public ExportSheet(string cssJson, ExportSheetSettings sheetSettings, PreparedExportReport.ExportSheetContextStack contextStack, params ExportSheetElement[] elements)
		{
			Robustness.ValidateArgumentNotNull("cssJson", cssJson);
			Robustness.ValidateArgumentNotNull("sheetSettings", sheetSettings);

			this.Id = Guid.NewGuid();
			this.CssJson = cssJson;
			this.sheetSettings = sheetSettings;
			// The elements are copied into a list, so later changes to the passed array don't
			// reach the sheet.
			this.elements = elements.ToList();
			this.contextStack = contextStack;

			this.disposeTracker = DisposeTrackerLog<ExportSheet>.CreateDisposeTracker();
		}

		public string CssJson { get; private set; }
		public IEnumerable<ExportSheetElement> Elements { get { return this.elements; } }
		public PreparedExportReport.ExportSheetContextStack ContextStack { get { return this.contextStack; } }
		public Guid Id { get; private set; }
		public ExportSheetSettings SheetSettings { get { return this.sheetSettings; } }

		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);

			foreach (var disposable in this.elements.OfType<IDisposable>())
			{
				disposable.Dispose();
			}

			// Nulling the stack makes a repeated Dispose skip it.
			if (this.contextStack != null)
			{
				this.contextStack.Dispose();
				this.contextStack = null;
			}
		}

		/// <summary>
		/// Views are created in element order and live only for this call: the finally block
		/// disposes every view created so far, also when CreateView or the renderer throws, so the
		/// renderer must not keep them after it returns.
		/// </summary>
		public RenderSheetResult Render(ExportRenderer renderer, ExportRenderContext renderContext)
		{
			var views = new List<Application.WebView.IWebView>();
			try
			{
				foreach (var element in this.elements)
				{
					views.Add(element.CreateView());
				}

				return renderer.Render(renderContext, this, views.ToArray());
			}
			finally
			{
				foreach (var view in views)
				{
					view.Dispose();
				}
			}
		}
	}
}
