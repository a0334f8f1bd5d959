using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
	/// <summary>
	/// Export image task.
	/// </summary>
	[XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks"), EltenoInternal]
	public sealed class ExportImage : TaskBase
	{
		/// <summary>
		/// The log instance for this class.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(ExportImage));

		/// <summary>
		/// The min export size in pixels.
		/// </summary>
		public const int MinExportSize = 20;

		/// <summary>
		/// Creates a new <see cref="ExportImage"/> instance.
		/// </summary>
		public ExportImage()
			: base(Resources.ExportImageTitle,
					Resources.ExportImageDescription,
					false)
		{
			// 200 by 200 pixels unless set; sizes under MinExportSize are raised at export time.
			this.Width = 200;
			this.Height = 200;
		}

		/// <summary>
		/// Identifies the visualization to export.
		/// </summary>
		public Guid VisualizationId { get; set; }

		/// <summary>
		/// Destination path
		/// </summary>
		public string DestinationPath { get; set; }

		/// <summary>
		/// Gets or sets the width of the image to export.
		/// </summary>
		public int Width { get; set; }

		/// <summary>
		/// Gets or sets the height of the image to export.
		/// </summary>
		public int Height { get; set; }

		/// <summary>
		/// Gets or sets if the aspect ratio of the image during configuration in the UI, should be maintained or not.
		/// </summary>
		[field: OptionalField]
		public bool MaintainAspectRatioInUi { get; set; }

		#region Methods

		/// <summary>
		/// Exports the visualization as image.
		/// </summary>
		protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
		{
			if (context.Application.Document == null)
			{
				return new TaskExecutionStatus(false, Resources.NoAnalysisLoaded);
			}

			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat("Try to get visual '{0}' from document.", this.VisualizationId);
			}

			if (!Common.TryGetVisualFromDocument(context.Application.Document, this.VisualizationId, out Visual visualization))
				return new TaskExecutionStatus(false, Localization.Format(Resources.VisualizationNotLoadedError, this.VisualizationId));

			var destinationPath = context.ExpandTags(this.DestinationPath);
			// The folder must exist and be writable here, so a bad path fails before any
			// rendering.
			if (!Common.TrySplitOutputPathIntoDirectoryAndFileWithCheck(destinationPath, out var folder, out var fileName, out var errorMessage, false, true, true))
				return new TaskExecutionStatus(false, errorMessage);

			// With no file name given, one is built from the open document's name, e.g.
			// "Sales.dxp" and id g give "Sales_g.png".
			if (string.IsNullOrEmpty(fileName))
			{
				Common.TryGetOpenDocumentFolderAndFileName(context.Application, Common.AcceptedDocumentTypes.All, out _, out var openDocumentFileName);

				// If the document is a DXP, remove it
				if (".DXP".Equals(Path.GetExtension(openDocumentFileName), StringComparison.OrdinalIgnoreCase))
					openDocumentFileName = Path.GetFileNameWithoutExtension(openDocumentFileName);

				fileName += openDocumentFileName + "_" + this.VisualizationId + ".png";
			}

			// Run on both supplied and built names, so the saved file always ends in png.
			fileName = Common.AppendExtensionIfNotCorrectOrEmpty(fileName, "png");

			destinationPath = Path.Combine(folder, fileName);
			// The combined path is checked again since the file name may have changed since the
			// folder check.
			if (!Common.TryValidateCanWriteToFile(destinationPath, out errorMessage))
				return new TaskExecutionStatus(false, errorMessage);

			// This writes the clamped size back into the task, e.g. a stored width of 5 becomes 20
			// for later runs.
			this.Height = Math.Max(this.Height, MinExportSize);
			this.Width = Math.Max(this.Width, MinExportSize);

			try
			{
				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat("Export image for visual '{0}' to '{1}'.", visualization.Title, destinationPath);
				}
				using (var sfBitmap = new SfBitmap(this.Width, this.Height))
				{
					using (var g = SfGraphics.FromImage(sfBitmap))
					{
						if (TraceLogger.IsTraceEnabled(Log))
						{
							TraceLogger.TraceFormat(Log, "Render image for visual '{0}'.", visualization.Title);
						}
						// The render size comes from the bitmap, so it matches the clamped width
						// and height.
						var settings = new RenderResultSettings(new Size(sfBitmap.Width, sfBitmap.Height));
						var renderResult = visualization.RenderSync(settings, new VisualRenderSettings());
						if (!renderResult.IsValid)
						{
							return new TaskExecutionStatus(false, renderResult.Error);
						}

						using (var bitmap = renderResult.AsInternalImage())
						{
							// A null image leaves the bitmap blank, and it is still saved and
							// reported as success.
							if (bitmap != null)
							{
								g.DrawImage(bitmap, System.Drawing.Point.Empty);
							}
						}
					}

					if (TraceLogger.IsTraceEnabled(Log))
					{
						TraceLogger.TraceFormat(Log, "Save image for visual '{0}'.", visualization.Title);
					}
					sfBitmap.Save(destinationPath, SfImageFormat.Png);
				}
			}
			catch (Exception ex)
			{
				// The message carries the whole exception text, stack trace included, and not just
				// its message.
				return new TaskExecutionStatus(false, string.Format("Could not export image for visual '{0}' to {1}. {2}", visualization.Title, destinationPath, ex));
			}

			return new TaskExecutionStatus(true);
		}
		#endregion
	}
}
