using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// The service that renders pages, visualizations and reports for export. The web part
	/// registers the implementation; callers look it up in the document's context.
	/// </summary>
	internal interface IReportExporter
	{
		/// <summary>
		/// Runs the PDF export tool for a prepared export report; false when it could not run.
		/// </summary>
		bool ExecuteExportTool(PreparedExportReport.PreparedExportReport report);

		/// <summary>
		/// Runs the image export tool for a visualization at the given image size; false when it
		/// could not run.
		/// </summary>
		bool ExecuteExportTool(VisualContent visualContent, Size imageSize);

		/// <summary>
		/// Writes the report as PDF to the stream; on failure returns false with the error message.
		/// </summary>
		bool Export(Report report, Stream outputStream, out string errorMessage);

		/// <summary>
		/// Renders a visualization into an image.
		/// </summary>
		Task<RenderResult> Render(Visual visual, RenderResultSettings resultSettings, VisualRenderSettings visualSettings, CancellationToken token);

		/// <summary>
		/// Renders a page into an image.
		/// </summary>
		Task<RenderResult> Render(Page page, RenderResultSettings resultSettings, PageRenderSettings pageSettings, CancellationToken token);

		/// <summary>
		/// Renders a visualization unfolded over several images (one for each part of a table that
		/// does not fit). The package handle keeps the rendering resources until it is disposed.
		/// </summary>
		Task<RenderResult>[] RenderWithUnfold(Visual visual, RenderResultSettings resultSettings, VisualRenderSettings visualSettings, out IDisposable packageHandle, CancellationToken token);
	}
}
