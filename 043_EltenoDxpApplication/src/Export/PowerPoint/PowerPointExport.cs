namespace Elteno.Dxp.Application.Export.PowerPoint
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Threading.Tasks;
	using Export;
	using Filters;
	using Framework;
	using Framework.ApplicationModel;
	using Framework.Preferences;
	using Internal;
	using Internal.Utilities;
	using Elteno.Dxp.Drawing;
	using Properties;
	using Tools;
	using Visuals;

	/// <summary>
	/// Stores settings for exporting pages to a PowerPoint presentation.
	/// </summary>
	internal class PowerPointExport
	{
		private readonly Document document;

		/// <summary>
		/// Initializes a new instance of the <see cref="PowerPointExport"/> class.
		/// </summary>
		/// <param name="document">The document.</param>
		public PowerPointExport(Document document)
		{
			this.document = document;
		}

		/// <summary>
		/// Gets an array of strings with descriptions of the PowerPoint presentations that are currently open.
		/// </summary>
		/// <returns>An array of strings containing the name (or file name if not yet saved) of the PowerPoint presentations.</returns>
		internal static string[] GetOpenPresentations()
		{
			using PowerPointExportComHelper ppt = new PowerPointExportComHelper(true);

			// If the office program is not available, an empty list is returned rather than an
			// error.
			if (ppt.PowerPointOK)
			{
				try
				{
					string[] presentationStrings;
					presentationStrings = new string[ppt.Presentations.Count];
					for (int i = 0; i < ppt.Presentations.Count; i++)
					{
						using PowerPointPresentation presentation = ppt.Presentations.GetPresentation(i);
						presentationStrings[i] = presentation.FullName;
					}

					return presentationStrings;
				}
				catch (TargetInvocationException)
				{
					// If it is not possible to interact with the PowerPoint application (for example 
					// hosted on Citrix or Web Services server)
					return Array.Empty<string>();
				}
				catch (COMException)
				{
					// Caught if no PowerPoint instances are found.
					return Array.Empty<string>();
				}
			}

			return Array.Empty<string>();
		}

		/// <summary>
		/// Export the document according to the given settings.
		/// </summary>
		/// <param name="settings">Settings for the export.</param>
		internal void Export(PptExportSettings settings)
		{
			try
			{
				PptLayoutFormat layout = document.Context.GetService<PreferenceManager>().GetPreference<PptPreferences>().ExportLayout;

				// A target file name takes precedence. When it is present, the settings for a new
				// or existing presentation in the office program are ignored.
				if (!string.IsNullOrEmpty(settings.TargetFileName))
				{
					// Save as a .pptx file.

					var powerpoint = layout == PptLayoutFormat.FullScreen_4_3 ? new PowerPointPresentationXml(720, 540) : new PowerPointPresentationXml(960, 540);
					this.ExportToPowerPoint(powerpoint, settings);
					// The file is created only after the presentation has been fully built in
					// memory. A failure during the export therefore leaves no new file behind.
					using (var stream = new FileStream(settings.TargetFileName, FileMode.Create))
					{
						powerpoint.ExportToPptx(stream, layout);
					}
				}
				else if (!settings.UseExistingPresentation)
				{
					using PowerPointExportComHelper ppt = new PowerPointExportComHelper(false);
					if (ppt.PowerPointOK)
					{
						using PowerPointPresentation presentation = ppt.Presentations.AddPresentation();
						if (presentation != null)
						{
							this.ExportToPowerPoint(presentation, settings);
						}
					}
					else
					{
						throw new ExportToPowerPointException(Resources.PowerPointNotFound);
					}
				}
				else
				{
					using PowerPointExportComHelper ppt = new PowerPointExportComHelper(true);
					if (ppt.PowerPointOK)
					{
						using (PowerPointPresentation presentation = ppt.Presentations.GetPresentationByFullName(settings.ExistingPresentationName))
						{
							// If no open presentation has the given full name, nothing is exported
							// and no error is raised.
							if (presentation != null)
							{
								this.ExportToPowerPoint(presentation, settings);
							}
						}
					}
					else
					{
						throw new ExportToPowerPointException(Resources.PowerPointNotFound);
					}
				}
			}
			catch (COMException ex)
			{
				throw new ExportToPowerPointException(Resources.CouldNotExportToPowerPoint, ex);
			}
		}

		internal IEnumerable<object> Export(ExportResult result, bool useCompatibilityMode)
		{
			var settings = new PptExportSettings { UseCompatibilityMode = useCompatibilityMode };
			PreferenceManager preferences = this.document.Context.GetService<PreferenceManager>();

			string pageFooter = preferences.GetPreference<ApplicationPreferences>().PageFooterForExports;
			PptLayoutFormat layout = preferences.GetPreference<PptPreferences>().ExportLayout;

			if (pageFooter.Length > 0)
			{
				settings.IncludePageFooter = true;
				settings.PageFooter = pageFooter;
			}

			// The settings are yielded before any export work is done. The caller can change them,
			// for example the scope or target, and the export that follows only runs when
			// enumeration resumes.
			yield return settings;

			// When the framework can handle the result, the presentation is built in memory and
			// written into the result. Otherwise the same settings go through the path that uses a
			// file or the office program.
			var result2 = result;
			if (result2.CanFrameworkHandleResult)
			{
				var powerpoint = layout == PptLayoutFormat.FullScreen_4_3 ? new PowerPointPresentationXml(720, 540) : new PowerPointPresentationXml(960, 540);
				this.ExportToPowerPoint(powerpoint, settings);
				powerpoint.ExportToPptx(result2, layout);
			}
			else
			{
				this.Export(settings);
			}
		}

		/// <summary>
		/// Exports a printout to the PowerPoint presentation given, returning either the calculation cost or 0 if not doing the actual export.
		/// </summary>
		/// <param name="presentation">The document to export to.</param>
		/// <param name="page">The page to export.</param>
		/// <param name="settings">The settings to use in the export.</param>
		/// <param name="doExport">Whether to do the actual export or just calculate the cost.</param>
		/// <param name="context">The current export render context.</param>
		/// <returns>The calculated cost (analysis time) of the export, given in 10'th of seconds.</returns>
		private static int ExportPage(IPowerPointPresentation presentation, Page page, PptExportSettings settings, bool doExport, ExportRenderContext context)
		{
			var analysisTimeCost = 0;

			// Cancellation is checked per page in both passes, so a cancel also stops the counting
			// pass.
			ProgressService.CurrentProgress.CheckCancel();
			var layout = new PowerPointLayout(presentation, page, settings);
			// Whole-page scopes cost 1 per page. Per-visualization scopes cost the number of print
			// pages each visual's exporter produces.
			if (settings.Scope == ExportScope.AllPages || settings.Scope == ExportScope.ActivePage)
			{
				analysisTimeCost++;
				if (doExport)
				{
					ProgressService.CurrentProgress.CheckCancel();
					ProgressService.CurrentProgress.TryReportProgress();
					ProgressService.CurrentProgress.ExecuteSubtask(Resources.PptExportToolProgressTitle, () =>
						{
							try
							{
								FormatPresentationSlideForWorksheet(presentation.Slides.AddSlide(layout.PptSlideLayout), page, layout, settings, context);
							}
							catch (TargetInvocationException exception)
							{
								throw new ExportToPowerPointException(Resources.CouldNotExportToPowerPoint, exception);
							}
						});
				}

			}
			else
			{
				var visualsToExport = PrintAndExportHelper.GetVisualsToExportFromPage(page, settings.Scope);
				foreach (var visual in visualsToExport)
				{
					Size renderSize = layout.VisualOriginalSize(visual).ToSize();
					// This 1 by 1 bitmap only gives the exporter a graphics object, so it can
					// count pages; nothing is drawn onto it for the slides.
					using var bitmap = new SfBitmap(1, 1);
					using var graphics = SfGraphics.FromImage(bitmap);
					using PrintAndExportHelper.VisualExporter exporter = PrintAndExportHelper.GetVisualExporter(new PrintAndExportHelper.GraphicsExportContext(graphics), visual, settings.IncludeNonVisibleContent, renderSize);
					analysisTimeCost += exporter.NumberOfPages;
					if (doExport)
					{
						ExportVisualization(presentation, page, exporter, layout, settings, context);
					}
				}
			}

			return analysisTimeCost;
		}

		/// <summary>
		/// When continuously exporting a number of pages for a analysis file compatibility mode can be used.
		/// In compatibility mode, the legacy rendering engine is used to render each page to an image.
		/// This image is afterwards drawn onto a powerpoint slide.
		/// </summary>
		/// <param name="presentation">Target document.</param>
		/// <param name="page">Page with a visualization to export.</param>
		/// <param name="exporter">
		/// Visualization exporter containing rendering information about the visualization since
		/// the visualization can span multiple pages.
		/// </param>
		/// <param name="layout">Powerpoint layout information.</param>
		/// <param name="settings">Powerpoint export settings.</param>
		/// <param name="context">The current export render context.</param>
		private static void ExportVisualization(IPowerPointPresentation presentation, Page page, PrintAndExportHelper.VisualExporter exporter,
												PowerPointLayout layout, PptExportSettings settings, ExportRenderContext context)
		{
			if (settings.UseCompatibilityMode)
			{
				for (var pageNumber = 0; pageNumber < exporter.NumberOfPages; pageNumber++)
				{
					ProgressService.CurrentProgress.CheckCancel();
					ProgressService.CurrentProgress.TryReportProgress();
					ProgressService.CurrentProgress.ExecuteSubtask(Resources.PptExportToolProgressTitle, () =>
						{
							try
							{
								//Add a slide to export to
								IPowerPointSlide slide = presentation.Slides.AddSlide(layout.PptSlideLayout);
								if (slide != null)
								{
									FormatPresentationSlideForSingleVisualizationObsoleteDoNotUse(slide, page, layout, exporter, pageNumber, settings);
								}
							}
							catch (TargetInvocationException exception)
							{
								throw new ExportToPowerPointException(Resources.CouldNotExportToPowerPoint, exception);
							}
						});
				}
			}
			else
			{
				IReportExporter reportExporter = page.Context.GetService<IReportExporter>();
				if (reportExporter == null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to export with no exporter available.");
				}

				Visual visual = exporter.Visual;
				RectangleF bounds = layout.VisualBounds(visual);
				SizeF originalSize = layout.VisualOriginalSize(visual);
				Size renderSize;
				// The visual is rendered at its original height only when that is taller than the
				// target bounds. Otherwise it is rendered at the bounds size. For example, an
				// original height of 400 in bounds of 300 renders at 400, and the picture is then
				// scaled down into the 300.
				if (originalSize.Height > bounds.Height)
				{
					// We render the visualization at its original size
					renderSize = originalSize.ToSize();
				}
				else
				{
					// No need to render at the original size if it is smaller than what the user has manually selected
					// that will also be the target for the image we are producing here.
					// Example: The user has manually selected a vertical size for a visualization that is smaller than the
					// original height of the visualization.
					renderSize = bounds.Size.ToSize();
				}

				CancellationTokenSource tokenSource = new CancellationTokenSource();
				var resultSettings = new RenderResultSettings(renderSize) { Resolution = ImageResolution.High, ExportRenderContext = context };
				var renderSettings = new VisualRenderSettings() { ShowTitle = Visibility.Hidden, ShowAnnotations = settings.IncludeAnnotations ? Visibility.Inherit : Visibility.Hidden };
				IDisposable group = null;

				try
				{
					// With non-visible content included, one render task comes back per unfolded
					// part, and each task fills its own slide. Without it there is exactly one
					// task.
					Task<RenderResult>[] tasks = settings.IncludeNonVisibleContent
													 ? reportExporter.RenderWithUnfold(visual, resultSettings, renderSettings, out group, tokenSource.Token)
													 : new[] { reportExporter.Render(visual, resultSettings, renderSettings, tokenSource.Token) };

					foreach (Task<RenderResult> task in tasks)
					{
						ProgressService.CurrentProgress.CheckCancel();
						ProgressService.CurrentProgress.TryReportProgress();
						ProgressService.CurrentProgress.ExecuteSubtask(Resources.PptExportToolProgressTitle, () =>
							{
								try
								{
									//Add a slide to export to
									IPowerPointSlide slide = presentation.Slides.AddSlide(layout.PptSlideLayout);
									if (slide != null)
									{
										FormatPresentationSlideForSingleVisualizationUsingCefBasedRendering(slide, page, layout, exporter, settings, task);
									}
								}
								catch (TargetInvocationException exception)
								{
									throw new ExportToPowerPointException(Resources.CouldNotExportToPowerPoint, exception);
								}
							});
					}
				}
				finally
				{
					// The group from RenderWithUnfold is disposed, and the token is cancelled even
					// after an error or a cancel. This stops any render tasks that were not waited
					// on yet.
					group?.Dispose();
					tokenSource.Cancel();
				}
			}
		}

		private static void FormatPresentationSlideForSingleVisualizationUsingCefBasedRendering(IPowerPointSlide slide, Page page, PowerPointLayout layout, PrintAndExportHelper.VisualExporter exporter, PptExportSettings settings, Task<RenderResult> renderTask)
		{
			//Visual Title, Description, Filter and Page Footer
			Visual visual = exporter.Visual;
			RectangleF bounds = layout.VisualBounds(visual);

			if (layout.VisualDescriptionBounds(visual) != RectangleF.Empty)
			{
				slide.Shapes.AddTextbox(GetDescription(visual), layout.TextFont.Name, layout.TextFont.Size, layout.VisualDescriptionBounds(visual), Resources.Description, layout.TextFont.Size, bold: true);
			}

			if (layout.VisualFilterBounds(visual) != RectangleF.Empty)
			{
				slide.Shapes.AddTextbox(GetFilterSettingsText(page), layout.TextFont.Name, layout.TextFont.Size, layout.VisualFilterBounds(visual), Resources.FilterSettings, layout.TextFont.Size, bold: true);
			}

			if (layout.SingleVisualFooterDefaultBounds != RectangleF.Empty)
			{
				slide.Shapes.AddTextbox(settings.PageFooter, layout.FooterFont.Name, layout.FooterFont.Size, layout.SingleVisualFooterDefaultBounds);
			}

			//Visual -- Export to PNG to ensure high quality
			SfImageFormat imageFormat = SfImageFormat.Png;
			string pptslideimage = PathUtilities.GetTempFileName("tpp");

			// The task is waited on only after the text boxes are added. The render can therefore
			// run while the slide is being set up.
			renderTask.Wait();
			RenderResult renderedVisual = RenderResult.FromTask(renderTask);

			using (SfImage image = renderedVisual.AsInternalImage())
			{
				// If there is no image, the render error is shown as text. No file is written in
				// that case, so the fallback text below is also added.
				if (image != null)
				{
					image.Save(pptslideimage, imageFormat);
				}
				else
				{
					slide.Shapes.AddTextbox(renderedVisual.Error, layout.TextFont.Name, layout.TextFont.Size, bounds);
				}
			}

			// A picture is added only when the temp file exists and the bounds are not empty. In
			// every other case, a text box naming the temp path is added in its place.
			if (File.Exists(pptslideimage) && bounds != RectangleF.Empty)
			{
				slide.Shapes.AddPicture(pptslideimage, imageFormat, bounds);
			}
			else
			{
				slide.Shapes.AddTextbox($"Could not add image {pptslideimage}", layout.TextFont.Name, layout.TextFont.Size, bounds);
			}

			//Page title and/or single visual title in title/header area
			if (layout.PptSlideLayout == PowerPointSlideLayout.PpLayoutTitleOnly && slide.Shapes != null)
			{
				slide.Shapes.Title.Exists = true;
				slide.Shapes.Title.Height = layout.HeaderHeight;
				slide.Shapes.Title.FontName = layout.HeaderFont.Name;
				slide.Shapes.Title.FontSize = layout.HeaderFont.Size;
				slide.Shapes.Title.FontBold = layout.HeaderFont.Bold;
				// When page titles are on, the page title takes the title placeholder and the
				// visual title goes into its own text box. When page titles are off, the visual
				// title takes the placeholder instead.
				if (settings.IncludePageTitles)
				{
					slide.Shapes.Title.Text = PrintAndExportHelper.TruncateText(page.Title, layout.HeaderFont, layout.HeaderBounds);

					if (settings.IncludeVisualizationTitles)
					{
						string text = PrintAndExportHelper.TruncateText(visual.Title, layout.SingleVisualFont, Rectangle.Ceiling(layout.SingleVisualHeaderBounds));
						slide.Shapes.AddTextbox(text, layout.TextFont.Name, layout.SingleVisualFont.Size, layout.SingleVisualHeaderBounds);
					}
				}
				else if (settings.IncludeVisualizationTitles)
				{
					slide.Shapes.Title.Text = PrintAndExportHelper.TruncateText(visual.Title, layout.HeaderFont, layout.HeaderBounds);
				}
			}

			// Annotations are added as separate shapes only in compatibility mode. In the other
			// mode the renderer already draws them, according to ShowAnnotations in the render
			// settings.
			if (settings.IncludeAnnotations && visual.ShowAnnotations && settings.UseCompatibilityMode)
			{
				// The scale is the target height over the original height. For example, bounds of
				// 300 and an original of 400 give 0.75, and this scale is applied to the
				// annotation sizes.
				var scale = layout.VisualBounds(visual).Height / layout.VisualOriginalSize(visual).Height;
				var visualBoundsIncludingTitle = GetVisualBoundsIncludingTitle(visual, layout, scale);
				visual.ForEachAnnotation((annotation) => AddAnnotationShape(slide, annotation, Rectangle.Round(visualBoundsIncludingTitle), scale));
			}
		}

		private static void FormatPresentationSlideForSingleVisualizationObsoleteDoNotUse(IPowerPointSlide slide, Page page, PowerPointLayout layout, PrintAndExportHelper.VisualExporter exporter, int pageNumber, PptExportSettings settings)
		{
			//Visual, Title, Description, Filter and Page Footer
			Visual visual = exporter.Visual;
			Size renderSize;
			RectangleF bounds = layout.VisualBounds(visual);
			SizeF originalSize = layout.VisualOriginalSize(visual);
			if (originalSize.Height > bounds.Height)
			{
				// We render the visualization at its original size
				renderSize = originalSize.ToSize();
			}
			else
			{
				// No need to render at the original size if it is smaller than what the user has manually selected
				// that will also be the target for the image we are producing here.
				// Example: The user has manually selected a vertical size for a visualization that is smaller than the
				// original height of the visualization.
				renderSize = bounds.Size.ToSize();
			}

			if (layout.VisualDescriptionBounds(visual) != RectangleF.Empty)
			{
				slide.Shapes.AddTextbox(GetDescription(visual), layout.TextFont.Name, layout.TextFont.Size, layout.VisualDescriptionBounds(visual), Resources.Description, layout.TextFont.Size, bold: true);
			}

			if (layout.VisualFilterBounds(visual) != RectangleF.Empty)
			{
				slide.Shapes.AddTextbox(GetFilterSettingsText(page), layout.TextFont.Name, layout.TextFont.Size, layout.VisualFilterBounds(visual), Resources.FilterSettings, layout.TextFont.Size, bold: true);
			}

			if (layout.SingleVisualFooterDefaultBounds != RectangleF.Empty)
			{
				slide.Shapes.AddTextbox(settings.PageFooter, layout.FooterFont.Name, layout.FooterFont.Size, layout.SingleVisualFooterDefaultBounds);
			}

			//Visual
			SfImageFormat imageFormat = (settings.UseVectorGraphics ? SfImageFormat.Emf : SfImageFormat.Png).FallbackToPngIfNotSupported();
			string pptslideimage = PathUtilities.GetTempFileName("tpp");

			PrintAndExportHelper.ExportVisualizationToImage(pptslideimage, imageFormat, exporter, pageNumber, renderSize, false, false, null);
			if (File.Exists(pptslideimage) && bounds != RectangleF.Empty)
			{
				slide.Shapes.AddPicture(pptslideimage, imageFormat, bounds);
			}

			//Page title and/or single visual title in title/header area
			if (layout.PptSlideLayout == PowerPointSlideLayout.PpLayoutTitleOnly && slide.Shapes != null)
			{
				slide.Shapes.Title.Exists = true;
				slide.Shapes.Title.Height = layout.HeaderHeight;
				slide.Shapes.Title.FontName = layout.HeaderFont.Name;
				slide.Shapes.Title.FontSize = layout.HeaderFont.Size;
				slide.Shapes.Title.FontBold = layout.HeaderFont.Bold;
				if (settings.IncludePageTitles)
				{
					slide.Shapes.Title.Text = PrintAndExportHelper.TruncateText(page.Title, layout.HeaderFont, layout.HeaderBounds);

					if (settings.IncludeVisualizationTitles)
					{
						string text = PrintAndExportHelper.TruncateText(visual.Title, layout.SingleVisualFont, Rectangle.Ceiling(layout.SingleVisualHeaderBounds));
						slide.Shapes.AddTextbox(text, layout.TextFont.Name, layout.SingleVisualFont.Size, layout.SingleVisualHeaderBounds);
					}
				}
				else if (settings.IncludeVisualizationTitles)
				{
					slide.Shapes.Title.Text = PrintAndExportHelper.TruncateText(visual.Title, layout.HeaderFont, layout.HeaderBounds);
				}
			}

			if (settings.IncludeAnnotations && visual.ShowAnnotations && settings.UseCompatibilityMode)
			{
				var scale = layout.VisualBounds(visual).Height / layout.VisualOriginalSize(visual).Height;
				var visualBoundsIncludingTitle = GetVisualBoundsIncludingTitle(visual, layout, scale);
				visual.ForEachAnnotation((annotation) => AddAnnotationShape(slide, annotation, Rectangle.Round(visualBoundsIncludingTitle), scale));
			}
		}

		/// <summary>
		/// Returns a new rectangle representing the given visual bounds including the title in addition.
		/// </summary>
		/// <param name="visual">The visual.</param>
		/// <param name="layout">Powerpoint layout information.</param>
		/// <param name="scale">The scale.</param>
		/// <returns>The visual bounds including title.</returns>
		private static Rectangle GetVisualBoundsIncludingTitle(Visual visual, PowerPointLayout layout, float scale)
		{
			Rectangle visualBounds = Rectangle.Round(layout.VisualBounds(visual));
			//VisualTitleHeight is currently a display independent value which we need to scale
			//when we export to powerpoint since the visual will appear on top of the title in the exported slide.
			int visualTitleHeight = Convert.ToInt32(layout.SingleVisualHeaderBounds.Height * scale);
			var visualBoundsIncludingVisualTitle = new Rectangle(visualBounds.X, visualBounds.Y - visualTitleHeight, visualBounds.Width, visualBounds.Height + visualTitleHeight);
			return visualBoundsIncludingVisualTitle;
		}

		private static void AddAnnotationShape(IPowerPointSlide slide, Annotation annotation, Rectangle visualBounds, float scale)
		{
			// Minimized annotations are skipped.
			if (annotation.Minimized)
			{
				return;
			}

			string pptslideimage = PathUtilities.GetTempFileName("tpp");
			(Size size, SfImageFormat imageFormat) = AnnotationsExport.RenderAnnotationToMetafileWithPngFallback(pptslideimage, annotation);
			// The annotation size is scaled the same way as the visual. If either side rounds to
			// zero, the size is empty and no picture is added.
			var scaledSize = new Size(Convert.ToInt32(size.Width * scale), Convert.ToInt32(size.Height * scale));
			if (File.Exists(pptslideimage) && !scaledSize.IsEmpty)
			{
				Point position = annotation.Location.GetPositionOnPage(visualBounds, scaledSize);
				slide.Shapes.AddPicture(pptslideimage, imageFormat, new RectangleF(position.X, position.Y, scaledSize.Width, scaledSize.Height));
			}
		}

		/// <summary>
		/// Helper function to format a PowerPoint Slide as a Worksheet.
		/// </summary>
		/// <param name="slide">The slide to format.</param>
		/// <param name="page">The page to export.</param>
		/// <param name="layout">The layout settings for exporting a page.</param>
		/// <param name="settings">The export options.</param>
		/// <param name="context">The current export render context.</param>
		private static void FormatPresentationSlideForWorksheet(IPowerPointSlide slide, Page page, PowerPointLayout layout, PptExportSettings settings, ExportRenderContext context)
		{
			if (layout.SingleVisualFilterDefaultBounds != RectangleF.Empty)
			{
				slide.Shapes.AddTextbox(GetFilterSettingsText(page), layout.TextFont.Name, layout.TextFont.Size, layout.SingleVisualFilterDefaultBounds, Resources.FilterSettings, layout.TextFont.Size, bold: true);
			}

			if (layout.SingleVisualFooterDefaultBounds != RectangleF.Empty)
			{
				slide.Shapes.AddTextbox(settings.PageFooter, layout.FooterFont.Name, layout.FooterFont.Size, layout.SingleVisualFooterDefaultBounds);
			}

			//**** AddPicture *****
			//Calculate on which position the picture should be placed, consider height and width of picture and the
			//chosen positioning in the layout.

			Rectangle slideBounds = Rectangle.Truncate(layout.SingleVisualDefaultBounds);
			Size originalSize = slideBounds.Size;

			//if the print should no be filling the whole page (cropped)
			if (!settings.UseEntirePage)
			{
				Size worksheetSize = page.ComputeVisualizationAreaSizeForExport(new Size(800, 600));
				slideBounds = PrintAndExportHelper.GetBoundsWithPreservedAspectRatio(slideBounds, worksheetSize);

				// If the fitted height is smaller than the worksheet height, rendering happens at
				// the worksheet size so the image is scaled down rather than up. Otherwise it
				// renders at the slide size.
				if (slideBounds.Height < worksheetSize.Height)
				{
					originalSize = worksheetSize;
				}
			}

			//write page to an image format which can be read by PowerPoint.
			SfImageFormat imageFormat = (settings.UseVectorGraphics ? SfImageFormat.Emf : SfImageFormat.Png).FallbackToPngIfNotSupported();
			string pptslideimage = PathUtilities.GetTempFileName("tp2");

			if (!settings.UseCompatibilityMode)
			{
				var resultSettings = new RenderResultSettings(originalSize)
				{
					Resolution = ImageResolution.High,
					ExportRenderContext = context
				};
				var renderSettings = new PageRenderSettings();
				renderSettings.VisualRenderSettings.ShowAnnotations = settings.IncludeAnnotations ? Visibility.Visible : Visibility.Hidden;
				RenderResult renderResult = page.RenderSync(resultSettings, renderSettings);
				if (renderResult.IsValid)
				{
					using SfImage image = renderResult.AsInternalImage();
					if (image != null)
					{
						image.Save(pptslideimage, imageFormat);
					}
				}
			}
			else
			{
				ExportPageToImage(pptslideimage, imageFormat, page, originalSize, false);
			}

			// The picture is placed at the fitted slideBounds, but the empty check is made on the
			// unfitted default bounds.
			if (File.Exists(pptslideimage) && layout.SingleVisualDefaultBounds != RectangleF.Empty)
			{
				slide.Shapes.AddPicture(pptslideimage, imageFormat, slideBounds);
			}

			//Page title in title/header area
			if (layout.PptSlideLayout == PowerPointSlideLayout.PpLayoutTitleOnly && slide.Shapes != null)
			{
				slide.Shapes.Title.Exists = true;
				slide.Shapes.Title.Height = layout.HeaderHeight;
				slide.Shapes.Title.FontName = layout.HeaderFont.Name;
				slide.Shapes.Title.FontSize = layout.HeaderFont.Size;
				slide.Shapes.Title.FontBold = layout.HeaderFont.Bold;
				slide.Shapes.Title.Text = PrintAndExportHelper.TruncateText(page.Title, layout.HeaderFont, layout.HeaderBounds);
			}

			if (settings.IncludeAnnotations && settings.UseCompatibilityMode)
			{
				// The annotation scale is the slide height over the render height. It is 1 when
				// rendering happened at slide size.
				var scale = (float)slideBounds.Height / (float)originalSize.Height;
				page.ForEachAnnotation((visual, annotation) => AddAnnotationShape(slide, annotation, page.GetVisualBounds(visual, slideBounds), scale));
			}
		}

		private static void ExportPageToImage(string filePath, SfImageFormat targetFileFormat, Page page, Size sourceSize, bool includeAnnotations)
		{
			// With a zero or negative width or height, nothing is drawn and no file is written.
			// The caller then skips adding a picture.
			if (sourceSize.Width > 0 && sourceSize.Height > 0)
			{
				var targetBounds = new RectangleF(new PointF(0, 0), sourceSize);
				if (targetFileFormat == SfImageFormat.Emf)
				{
					using SfMetafile bitmap = PrintAndExportHelper.CreateMetafile(filePath, targetBounds.Size, out SfGraphics graphics);
#pragma warning disable CS0618 // Type or member is obsolete
					page.DrawObsoleteDoNotUse(graphics, targetBounds, includeAnnotations);
#pragma warning restore CS0618 // Type or member is obsolete
					// The metafile graphics are flushed and disposed before the metafile itself is
					// disposed, so the drawing is written to the file.
					graphics.Flush();
					graphics.Dispose();
				}
				else
				{
					var bitmap = new SfBitmap(sourceSize.Width, sourceSize.Height);
					var pixbounds = bitmap.GetPixelBounds();

					using (SfGraphics graph = SfGraphics.FromImage(bitmap))
					{
						// The bitmap is filled with white first, so the areas the page does not
						// draw are not left transparent.
						graph.FillRectangle(SfBrushes.White, bitmap.GetPixelBounds());
#pragma warning disable CS0618 // Type or member is obsolete
						page.DrawObsoleteDoNotUse(graph, pixbounds, includeAnnotations);
#pragma warning restore CS0618 // Type or member is obsolete
					}

					bitmap.Save(filePath, targetFileFormat);
					bitmap.Dispose();
				}
			}
		}

		private static string GetDescription(Visual visual)
		{
			if (visual.InternalContent is Visualization vis)
			{
				return vis.Description;
			}

			return string.Empty;
		}

		/// <summary>
		/// Extracts filter settings for a page and returns a string with information about the filter settings.
		/// </summary>
		/// <param name="page">The page object from which to extract filter settings to export to PowerPoint.</param>
		/// <returns>A string with filter settings.</returns>
		private static string GetFilterSettingsText(Page page)
		{
			List<FilterPrintSetting> settings = PrintAndExportHelper.GetFilterSettings(page);
			string filterSettings = string.Empty;
			bool firstTime = true;
			// Each filter's display text goes on its own line, with no line break after the last
			// one. With no filters the result is empty.
			if (settings.Count >= 1)
			{
				foreach (FilterPrintSetting s in settings)
				{
					if (!firstTime)
					{
						filterSettings += Environment.NewLine;
					}
					else
					{
						firstTime = false;
					}

					filterSettings += s.DisplayText;
				}
			}

			return filterSettings;
		}

		/// <summary>
		/// Creates a PowerPoint presentation from the visualizations on the set of pages for printing.
		/// </summary>
		/// <param name="presentation">The presentation being exported to.</param>
		/// <param name="settings">Detailed information for the export.</param>
		private void ExportToPowerPoint(IPowerPointPresentation presentation,
										PptExportSettings settings)
		{
			List<Page> pages = new List<Page>();
			// Both all-pages scopes export only the visible pages. Every other scope exports just
			// the active page.
			if (settings.Scope == ExportScope.AllPages || settings.Scope == ExportScope.AllPagesOnePagePerVisualization)
			{
				pages.AddRange(this.document.Pages.OnlyVisible);
			}
			else
			{
				pages.Add(this.document.ActivePageReference);
			}

			// Filter descriptions are made valid only when filter settings will be written into
			// the slides.
			if (settings.IncludeFilterSettings)
			{
				CheckBoxHierarchyFilter.EnsureValidFilteringDescriptionsOfPartialCheckBoxHierarchies(this.document, pages);
			}

			int analysisTimeCost = 0;
			ExportRenderContext context = null;
			foreach (var p in pages)
			{
				// One render context is created from the first page and then shared by every page.
				// It stays null when there are no pages, and then no page is exported.
				context = context ?? new ExportRenderContext(p.Context.GetService<ApplicationThread>(), p.Context.GetService<ProgressService>(), OutputFormat.Png);
				// The first pass only sums the cost, with doExport false, so the progress subtask
				// below can be opened with a known total before any slide is added.
				analysisTimeCost += ExportPage(presentation, p, settings, false, context);
			}

			using (ProgressService.CurrentProgress.BeginSubtask(Resources.PptExportToolProgressTitle, analysisTimeCost, Resources.PrinterFriendlyHtmlExportToolProgressDescription))
			{
				foreach (var p in pages)
				{
					// The second pass repeats the same walk over the same pages and settings, so
					// the work done matches the cost counted in the first pass.
					ExportPage(presentation, p, settings, true, context);
				}
			}

			//Actual export done. Log.
			AnalysisApplication.LogAction(AnalysisAction.Export, true, "powerPoint", Enum.GetName(typeof(ExportScope), settings.Scope), null);
		}
	}
}
