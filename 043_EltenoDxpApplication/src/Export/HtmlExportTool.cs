/*
 * Builds a printable HTML export of an analysis: one index page plus a sibling folder holding a
 * stylesheet, two scripts and PNG files for annotations. ExecuteCore is an iterator. It first
 * yields the export settings to its caller and only then reads the output path and scope, so those
 * must be filled in before enumeration resumes. It walks the chosen pages twice with ExportPage,
 * once to count output pages and once to render them into one StringBuilder, and the count sizes
 * the progress subtask and marks the last page. It then saves the parts to disk unless the
 * framework handles the result. Both menu visibility and enablement depend on the EnableHtmlExport
 * preference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Mime;
using System.Reflection;
using System.Text;

using log4net;

using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// Provides HTML export functionality.
	/// </summary>
	internal sealed class HtmlExportTool : ExportTool
	{
		#region private variables

	    /// <summary>
	    /// Used only to log a failure to open the exported file in the web browser.
	    /// </summary>
	    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(HtmlExportTool));

	    /// <summary>
	    /// Both delegates are called each time MenuText or MenuTooltipText is read, so the text
	    /// follows the current localization rather than the one in effect at construction.
	    /// </summary>
	    private readonly Func<string> getLocalizedMenuText;
	    private readonly Func<string> getLocalizedMenuToolTipText;

	    /// <summary>
	    /// A single shared 8-point Arial font, assigned as the axis title font of line, bar,
	    /// scatter and 3D scatter charts before they are measured and rendered.
	    /// </summary>
	    private static readonly SfFont niceFont = Drawing.FontCache.GetFont(Drawing.FontGlobals.Arial, 8, SfFontStyle.Regular, SfGraphicsUnit.Point);

        #endregion

		#region Construction and override members

        /// <summary>
        /// Creates a new instance of <see cref="HtmlExportTool"/>
        /// </summary>
        public HtmlExportTool(Func<string> getLocalizedMenuText, Func<string> getLocalizedMenuToolTipText)
            : base(LicensedFeatures.Print)
        {
            this.getLocalizedMenuToolTipText = getLocalizedMenuToolTipText;
            this.getLocalizedMenuText = getLocalizedMenuText;
        }

        internal override string ProgressTitle
        {
            get { return Resources.ExportToHTML; }
        }

        internal override string MenuText
        {
            get 
            {
                return this.getLocalizedMenuText();
            }
        }

        internal override string MenuTooltipText
        {
            get 
            {
                return this.getLocalizedMenuToolTipText();
            }
        }

	    internal override ushort MenuPriority
	    {
	        get { return 5; }
	    }

	    /// <summary>
	    /// Picks a display name in this order: the title of the library item used by the last save,
	    /// then the title of the library item the document was loaded from, then the loaded file
	    /// name without extension, then the document origin path without extension. For example, a
	    /// document loaded from C:\work\Sales.dat with no library item gives "Sales". The result
	    /// can be empty or null, and the caller handles that.
	    /// </summary>
	    private static string GetAnalysisName(AnalysisApplication analysisApplication)
	    {
	        LibraryItem item = analysisApplication.DocumentMetadata.LibraryItemUsedBySave ?? analysisApplication.DocumentMetadata.LoadedFromLibraryItem;
	        if (item != null)
	        {
	            return item.Title;
	        }
	        if (!string.IsNullOrEmpty(analysisApplication.DocumentMetadata.LoadedFromFileName))
	        {
                return Path.GetFileNameWithoutExtension(analysisApplication.DocumentMetadata.LoadedFromFileName);
	        }
	        return Path.GetFileNameWithoutExtension(analysisApplication.DocumentManager.DocumentOrigin.Path);
	    }
		
		#endregion General Methods

		#region Export actions

        /// <summary>
        /// Exports an HTML representation of the analysis.
        /// </summary>
        /// <param name="document">
        /// The context to print or export.
        /// </param>
        /// <param name="result">
        /// The result of the tool.
        /// </param>
        protected override IEnumerable<object> ExecuteCore(Document document, ExportResult result)
        {
            // Starts from default settings. The footer and suggested file name are filled in here,
            // and the rest is left for whoever consumes the yielded settings.
            HtmlExportSettings settings = new HtmlExportSettings();

            // Set preferences
            String footer = document.Context.GetService<PreferenceManager>().GetPreference<ApplicationPreferences>().PageFooterForExports;
            // The footer is enabled only when the preference text is non-empty. An empty
            // preference leaves the defaults untouched.
            if (footer.Length > 0)
            {
                settings.IncludePageFooter = true;
                settings.PageFooter = footer;
            }

            AnalysisApplication application = document.Context.GetService<AnalysisApplication>();
            string analysisName = GetAnalysisName(application);
            // For example, "Sales" gives "Sales.html". An empty or null name gives the localized
            // untitled text plus ".html".
            settings.SuggestedFileName = (string.IsNullOrEmpty(analysisName) ? Resources.Untitled : analysisName) + ".html";

            // Hands the settings to the caller and pauses. Everything after this reads
            // IndexFilePath, Scope, IsWysiwyg and the other options, so they must be final when
            // the next MoveNext runs.
            yield return settings;
            
            // Start with creating all files.
            string directoryName = Path.GetFileName(settings.IndexFilePath);
            // Despite its name, directoryName holds the index file name. For example,
            // IndexFilePath C:\out\Sales.html gives "Sales.html" and a resource folder named
            // "Sales_Files", and every other part path is relative to the index file.
            string filesFolderName = Path.GetFileNameWithoutExtension(directoryName) + "_Files";
            // The charset matches the meta tag written in the head. StreamWriter's default
            // encoding is UTF-8, so the bytes agree with both.
            ExportResultPart html = result.AddPart(directoryName, new ContentType("text/html") { CharSet = "UTF-8" });
            // The stylesheet and script parts are created before the HTML is built, because the
            // head links to them through their Uri.
            ExportResultPart css = result.AddPart(filesFolderName + "/style.css", new ContentType("text/css"));
            ExportResultPart compatibilityScript = result.AddPart(filesFolderName + "/compatibility.js", new ContentType("text/javascript"));
            ExportResultPart tableTextScript = result.AddPart(filesFolderName + "/TableText.js", new ContentType("text/javascript"));

            // Each resource is copied verbatim. Disposing the writer flushes it and closes the
            // part stream.
            using (StreamWriter writer = new StreamWriter(css.GetStream()))
            {
                String cssText = GetEmbeddedResourceString("Elteno.Dxp.Application.Resources.PrintTool.css");
                writer.Write(cssText);
            }

            using (StreamWriter writer = new StreamWriter(compatibilityScript.GetStream()))
            {
                String cssText = GetEmbeddedResourceString("Elteno.Dxp.Application.Resources.PrintTool.js");
                writer.Write(cssText);
            }
            using (StreamWriter writer = new StreamWriter(tableTextScript.GetStream()))
            {
                String cssText = GetEmbeddedResourceString("Elteno.Dxp.Application.Resources.TableText.js");
                writer.Write(cssText);
            }

            // All markup is built in a StringBuilder and written in one call once both passes and
            // the closing tags are done.
            using (StreamWriter writer = new StreamWriter(html.GetStream()))
            {
                StringBuilder sb = new StringBuilder();
                CreateHtmlDocument(analysisName, css, compatibilityScript, tableTextScript, sb);

                List<Page> pages = new List<Page>();
                // Both all-page scopes take every page of the document, and any other scope takes
                // only the active page. Which visuals of a page are exported is decided later,
                // inside ExportPage.
                if (settings.Scope == ExportScope.AllPages || settings.Scope == ExportScope.AllPagesOnePagePerVisualization)
                {
                    pages.AddRange(document.Pages);
                }
                else
                {
                    pages.Add(document.ActivePageReference);
                }

                if (settings.IncludeFilterSettings)
                {
                    // Runs before ExportPage reads each page's filter settings, so the
                    // descriptions it prepares are the ones that get printed.
                    CheckBoxHierarchyFilter.EnsureValidFilteringDescriptionsOfPartialCheckBoxHierarchies(document, pages);
                }

                // First pass with doExport false: nothing is rendered, and each page reports how
                // many output pages it will produce. For example, with two pages whose visuals
                // split into 3 and 2 pages, count ends at 5.
                int count = 0;
                foreach (Page page in pages)
                {
                    count += ExportPage(result, page, settings, sb, filesFolderName, false, 0);
                }

                // The second pass renders. The subtask is sized by the total from the first pass.
                using (IDisposable reporter = ProgressService.CurrentProgress.BeginSubtask(Resources.PrinterFriendlyHtmlExportToolProgressTitle, count, Resources.PrinterFriendlyHtmlExportToolProgressDescription))
                {
                    foreach (Page page in pages)
                    {
                        ProgressService.CurrentProgress.CheckCancel();
                        // count is passed as the number of output pages still to come and reduced
                        // by what each page produced. Continuing the example: page one gets 5 and
                        // returns 3, leaving 2. Page two gets 2, and its second output page
                        // matches it, so only that page is marked last.
                        int exportedPageCount = ExportPage(result, page, settings, sb, filesFolderName, true, count);
                        count -= exportedPageCount;
                    }
                }

                // Opening the print dialog on load is added only when the framework takes over the
                // result instead of it being saved here.
                if (result.CanFrameworkHandleResult)
                {
                    sb.AppendLine("<script>window.onload = function() { window.print(); }</script>");
                }

                CloseHtmlDocument(sb);
                writer.Write(sb.ToString());
            }

            // The parts are written under the directory of the index file, keeping the relative
            // "_Files" links valid.
            if (!result.CanFrameworkHandleResult)
            {
                // Only I/O and access-denied failures are caught. They become a warning prompt,
                // enumeration ends, and the browser is not opened.
                Exception saveException = null;
                try
                {
                    result.Save(Path.GetDirectoryName(settings.IndexFilePath));
                }
                catch (IOException ex)
                {
                    saveException = ex;
                }
                catch (UnauthorizedAccessException ex)
                {
                    saveException = ex;
                }

                if (saveException != null)
                {
                    yield return new ErrorDialogPromptModel(Resources.CouldNotSaveFile,
                                                            ExceptionHelper.GetUserMessage(saveException),
                                                            saveException, ErrorDialogPromptModel.Severity.Warning);
                    yield break;
                }
                
                // A failure to launch the browser is only logged, because the export itself has
                // already been saved.
                if (settings.OpenInWebBrowser)
                {
                    try
                    {
                        WebLink.Open(settings.IndexFilePath);
                    }
                    catch (Win32Exception ex)
                    {
                        Logger.Warn(Localization.FormatInvariant("Failed to open link '{0}'", settings.IndexFilePath), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Resource names are resolved in the assembly that defines TableLayoutInternal. If the
        /// name is not found, the stream is null and the StreamReader constructor throws
        /// ArgumentNullException.
        /// </summary>
        private static String GetEmbeddedResourceString(String name)
        {
            using (Stream stream = Assembly.GetAssembly(typeof(TableLayoutInternal)).GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Writes the doctype and the whole head, with the HTML-encoded title and links to the
        /// stylesheet and scripts through their part Uris, then opens the body. CloseHtmlDocument
        /// must be called later to close it.
        /// </summary>
        private static void CreateHtmlDocument(String analysisName, ExportResultPart css, ExportResultPart compatibilityScript,
                                               ExportResultPart tableTextScript, StringBuilder sb)
        {
                sb.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\">");
                sb.AppendLine("<html>");
                sb.AppendLine("<head>");
                sb.AppendFormat("<title>{0}</title>", System.Web.HttpUtility.HtmlEncode(analysisName));
                sb.AppendFormat("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" />", css.Uri);
                sb.AppendFormat("<script src=\"{0}\"></script>", compatibilityScript.Uri);
                sb.AppendFormat("<script src=\"{0}\"></script>", tableTextScript.Uri);
                sb.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
                sb.AppendLine("</head>");
                sb.AppendLine("<body>");
        }

        private static void CloseHtmlDocument(StringBuilder sb)
        {
                sb.AppendLine("</body>");
                sb.AppendLine("</html>");
        }

        /// <summary>
        /// Serves both passes. With doExport false it only counts, and with true it also renders.
        /// It returns the number of output pages the page produces. pageCount is the number of
        /// output pages remaining from this call onward, so the local running count equals it
        /// exactly at the final output page. Text styles, layout and exporters are rebuilt on each
        /// call, so both passes must compute the same sizes for the counts to match.
        /// </summary>
        private static int ExportPage(ExportResult result, Page page, HtmlExportSettings settings, StringBuilder sb,
                                      string filesFolderName, bool doExport,
                                      int pageCount)
        {
            int count = 0;
            bool tooManyFilters;
            List<FilterPrintSetting> filterSettings = PrintAndExportHelper.GetFilterSettingsForPage(page, out tooManyFilters);
            
            // The layout rectangle has the settings' page size and its origin at 0,0. Every bounds
            // value the layout returns is in this page space.
            Size pageSize = new Size(settings.PageSize.Width, settings.PageSize.Height);
            Rectangle exportRectangle = new Rectangle(new Point(0, 0), pageSize);
            using (TextStyle visualHeadingTextStyle = new TextStyle(Drawing.FontGlobals.Arial, 18, SfFontStyle.Bold, SfGraphicsUnit.Pixel, Color.Black, 30))
            using (TextStyle pageHeadingTextStyle = new TextStyle(Drawing.FontGlobals.Arial, 16, SfFontStyle.Bold, SfGraphicsUnit.Pixel, Color.Black, 24))
            using (TextStyle filterTextStyle = new TextStyle(Drawing.FontGlobals.Arial, 8, SfFontStyle.Bold, Color.Black))
            using (TextStyle footerTextStyle = new TextStyle(Drawing.FontGlobals.Arial, 8, SfFontStyle.Regular, Color.Black))
            using (ExportPageLayout layout = new ExportPageLayout(page, exportRectangle, settings, filterSettings, tooManyFilters, false, visualHeadingTextStyle, pageHeadingTextStyle, filterTextStyle, footerTextStyle))
            using (SfBitmap dummyImage = new SfBitmap(1, 1))
            using (SfGraphics g = SfGraphics.FromImage(dummyImage))
            {
                var graphicsExportContext = new PrintAndExportHelper.GraphicsExportContext(g);

                // In WYSIWYG mode the whole page becomes exactly one output page, whatever its
                // visuals contain.
                if (settings.IsWysiwyg)
                {
                    count++;
                    if (doExport)
                    {
                        ExportPageWithLayout(graphicsExportContext, page, sb, result, layout, settings, filterSettings, filesFolderName, 0, pageCount == count);
                    }
                }
                else
                {
                    // Otherwise each exported visual gets its own output pages, and a visual's
                    // exporter may split it across several.
                    IList<Visual> visuals = PrintAndExportHelper.GetVisualsToExportFromPage(page, settings.Scope);
                    foreach (Visual visual in visuals)
                    {
                        // Use default X and Y axis fonts in the printer friendly html export
                        SetPrinterFriendlyAxisFont(visual);
                        
                        // The exporter is sized to the visual's layout bounds, so NumberOfPages
                        // depends on this size and on the axis font set just above, in both
                        // passes.
                        Rectangle visualBounds = layout.GetVisualBounds(visual);
                        using (PrintAndExportHelper.VisualExporter visualExporter = PrintAndExportHelper.GetVisualExporter(graphicsExportContext, visual, settings.IncludeNonVisibleContent, visualBounds.Size))
                        {
                            count += visualExporter.NumberOfPages;
                            if (doExport)
                            {
                                ExportVisual(page, settings, sb, layout, visualExporter, filterSettings, result, filesFolderName, 0, pageCount == count);
                            }

                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Emits one page div per page of the exporter. Each div holds the page header, that page's
        /// slice of the visual, its description, the filters, the footer and the visual's
        /// annotations, in that order. Cancellation is checked before each page.
        /// </summary>
        private static void ExportVisual(Page page, HtmlExportSettings settings, StringBuilder sb, ExportPageLayout layout,
                                         PrintAndExportHelper.VisualExporter exporter, ICollection<FilterPrintSetting> filterSettings,
                        ExportResult result, string filesFolderName, int pageBorder, bool isLastExport)
        {
            int pageIndex = 0;
	        while (pageIndex < exporter.NumberOfPages)
            {
                ProgressService.CurrentProgress.CheckCancel();
                ProgressService.CurrentProgress.TryReportProgress();
	            // For example, with three exporter pages and isLastExport true, only pageIndex 2
	            // gets the last-page class.
	            bool isLastPage = isLastExport && pageIndex == exporter.NumberOfPages - 1;
                ProgressService.CurrentProgress.ExecuteSubtask(Resources.PrinterFriendlyHtmlExportToolProgressTitle, () =>
                    {
                        AddPage(sb, layout, isLastPage, pageBorder);
                        RenderPageHeader(page.Title, sb, layout);
                        RenderVisualContent(sb, layout, exporter, settings, result, filesFolderName, pageIndex);
                        RenderFilterSettings(sb, layout, filterSettings);
                        RenderPageFooter(sb, layout, settings);
                        // Annotation positions are anchored to the visual's bounds including its
                        // title, not just the image area.
                        var visualBounds = layout.GetVisualBoundsIncludingTitle(exporter.Visual, false);
                        if (settings.IncludeAnnotations && exporter.Visual.ShowAnnotations)
                        {
                            // Annotations are added after the other blocks of the page. Among
                            // positioned elements without z-index, later ones paint on top.
                            exporter.Visual.ForEachAnnotation(annotation => RenderAnnotation(sb, visualBounds, annotation, result, filesFolderName));
                        }
                        ClosePage(sb);
                    });
                pageIndex++;
            }
        }

        /// <summary>
        /// Used only by the per-visual path. The WYSIWYG path renders the header and image itself
        /// and has no description block.
        /// </summary>
        private static void RenderVisualContent(StringBuilder sb, ExportPageLayout layout, PrintAndExportHelper.VisualExporter exporter,
                                       HtmlExportSettings settings, ExportResult result, string filesFolderName, int pageIndex)
        {
            RenderVisualHeader(sb, layout, exporter, settings);
            RenderVisual(sb, layout, exporter, settings, result, filesFolderName, pageIndex);
            RenderDescription(layout, sb, exporter.Visual);
        }
                        
        /// <summary>
        /// Renders a whole document page as one output page. Every visual on the page is placed at
        /// its layout bounds, with exporter page 0 and non-visible content excluded. Annotations
        /// come from all visuals through the page, and the visual's ShowAnnotations flag is not
        /// consulted here.
        /// </summary>
        private static void ExportPageWithLayout(PrintAndExportHelper.GraphicsExportContext graphicsExportContext, Page page, StringBuilder sb,
                                 ExportResult result,
                                 ExportPageLayout layout, HtmlExportSettings settings, ICollection<FilterPrintSetting> filterSettings,
                                 string filesFolderName, int pageBorder, bool isLastExport)
        {
            ProgressService.CurrentProgress.CheckCancel();
            ProgressService.CurrentProgress.TryReportProgress();

            ProgressService.CurrentProgress.ExecuteSubtask(Resources.PrinterFriendlyHtmlExportToolProgressTitle, () =>
                {
                    AddPage(sb, layout, isLastExport, pageBorder);
                    RenderPageHeader(page.Title, sb, layout);

                    foreach (Visual visual in page.Visuals)
                    {
                        SetPrinterFriendlyAxisFont(visual);
                        Size visualSize = layout.GetVisualBounds(visual).Size;
                        using (PrintAndExportHelper.VisualExporter visualExporter = PrintAndExportHelper.GetVisualExporter(graphicsExportContext, visual, false, visualSize))
                        {
                            RenderVisualHeader(sb, layout, visualExporter, settings);
                            RenderVisual(sb, layout, visualExporter, settings, result, filesFolderName, 0);
                        }
                    }

                    RenderFilterSettings(sb, layout, filterSettings);
                    RenderPageFooter(sb, layout, settings);

                    if (settings.IncludeAnnotations)
                    {
                        page.ForEachAnnotation((visual, annotation) =>
                            {
                                Rectangle visualBounds = layout.GetVisualBoundsIncludingTitle(visual, false);
                                RenderAnnotation(sb, visualBounds, annotation, result, filesFolderName);
                            });
                    }

                    ClosePage(sb);
                });
        }

        private static void AddPage(StringBuilder sb, ExportPageLayout layout, bool isLastPage, int pageBorder)
        {
            // Opens a relatively positioned div sized to the page bounds. The absolutely
            // positioned blocks inside it are placed relative to it. ClosePage supplies the
            // matching end tag.
            HtmlAreaWithBorder area = new HtmlAreaWithBorder(pageBorder, 0, 0, layout.PageBounds.Width, layout.PageBounds.Height);
            sb.AppendLine(area.GetRelativePositionedDiv(isLastPage ? "lastPage" : "page"));
        }

        private static void ClosePage(StringBuilder sb)
        {
               sb.Append("</div>"); // page
        }

        /// <summary>
        /// The block's area is the filter header bounds joined with each filter's bounds, up to the
        /// first filter that gets empty bounds. GetFilterSettingsDiv stops at the same filter, so
        /// the area matches the text written.
        /// </summary>
        private static void RenderFilterSettings(StringBuilder sb, ExportPageLayout layout, ICollection<FilterPrintSetting> filterSettings)
        {
            if (filterSettings.Count > 0 && layout.DrawFilterSettings)
            {
                Rectangle filterBounds = layout.FilterHeaderBounds;
                foreach (FilterPrintSetting setting in filterSettings)
                {
                    Rectangle bounds = layout.GetFilterBounds(setting);
                    // Empty bounds mark filters the layout could not place. No later filter is
                    // included either.
                    if (bounds == Rectangle.Empty)
                    {
                        break;
                    }		
                    filterBounds = Rectangle.Union(filterBounds, bounds);
                }

                HtmlAreaWithBorder area = new HtmlAreaWithBorder(0, filterBounds);
                sb.Append(HtmlHelper.GetFilterSettingsDiv(filterSettings, layout, area, "filterSettings"));
            }
        }

        private static void RenderDescription(ExportPageLayout layout, StringBuilder sb, Visual visual)
        {
            // Written only when the layout reserves space and the visual is a Visualization whose
            // description is not blank after trimming.
            if (layout.DrawDescription)
            {
                Visualization visualization = visual.As<Visualization>();
                if (visualization != null && !String.IsNullOrEmpty(visualization.Description.Trim()))
                {
                    // The block spans the description header and body, but the text is truncated
                    // to the body bounds alone.
                    Rectangle descriptionBounds = Rectangle.Union(layout.GetDescriptionBounds(visual), layout.GetDescriptionHeaderBounds(visual));
                    HtmlAreaWithBorder area = new HtmlAreaWithBorder(0, descriptionBounds);
                    string description = PrintAndExportHelper.TruncateText(visualization.Description, layout.DescriptionTextStyle.Font, layout.GetDescriptionBounds(visual));
                    sb.Append(HtmlHelper.GetDescriptionDiv(description, area, "description"));
                }
            }
        }
        
        private static void RenderPageHeader(string pageTitle, StringBuilder sb, ExportPageLayout layout)
        {
        if (layout.DrawPageHeader)
        {
            // The header band starts at the page's top-left corner, spans the full page width, and
            // takes its height from the layout.
            HtmlAreaWithBorder area = new HtmlAreaWithBorder(0, 0, 0, layout.PageBounds.Width, layout.PageHeaderBounds.Height);
            sb.AppendFormat(Localization.InvariantCulture, area.GetAbsolutePositionedDiv("pageHeading"));
            string title = PrintAndExportHelper.TruncateText(pageTitle, layout.PageHeadingTextStyle.Font, layout.PageHeaderBounds);
            sb.AppendFormat(Localization.InvariantCulture, "<h1>{0}</h1>", System.Web.HttpUtility.HtmlEncode(title));
            sb.AppendLine("</div>");
        }
        }
        
        private static void RenderPageFooter(StringBuilder sb, ExportPageLayout layout, ExportSettings settings)
        {
            // Both the include flag and non-empty text are required. The band spans the full page
            // width at the layout's footer position.
            if (settings.IncludePageFooter && settings.PageFooter.Length > 0)
            {
                HtmlAreaWithBorder area = new HtmlAreaWithBorder(0, layout.PageFooterBounds.Left, layout.PageFooterBounds.Top, layout.PageBounds.Width, layout.PageFooterBounds.Height);
                sb.AppendFormat(area.GetAbsolutePositionedDiv("pageFooter"));
                string footer = PrintAndExportHelper.TruncateText(settings.PageFooter, layout.PageFooterTextStyle.Font, layout.PageFooterBounds);
                sb.AppendFormat("<h2>{0}</h2>", System.Web.HttpUtility.HtmlEncode(footer));
                sb.AppendLine("</div>");
            }
        }

        private static void RenderVisual(StringBuilder sb, ExportPageLayout layout, PrintAndExportHelper.VisualExporter visualExporter, HtmlExportSettings settings,
                                  ExportResult result, string filesFolderName, int pageIndex)
        {
            // The div is placed at the visual's layout bounds, and the exporter writes the slice
            // for pageIndex inside it. It may also add parts under filesFolderName.
            Rectangle visualBounds = layout.GetVisualBounds(visualExporter.Visual);
            HtmlAreaWithBorder area = new HtmlAreaWithBorder(0, visualBounds.Left, visualBounds.Top, visualBounds.Width, visualBounds.Height);
            sb.Append(area.GetAbsolutePositionedDiv("visualImage"));
            visualExporter.RenderToHtml(result, sb, visualBounds, filesFolderName,
                                        pageIndex, settings);
            sb.AppendLine("</div>");
        }
                                
        private static void RenderVisualHeader(StringBuilder sb, ExportPageLayout layout, PrintAndExportHelper.VisualExporter visualExporter, ExportSettings settings)
        {
            // In WYSIWYG mode each visual's own ShowTitle decides. Otherwise the
            // IncludeVisualizationTitles setting applies to all visuals.
            if (visualExporter.Visual != null && (settings.IsWysiwyg ? visualExporter.Visual.ShowTitle : settings.IncludeVisualizationTitles))
            {
                Rectangle visualHeaderBounds = layout.GetVisualHeaderBounds(visualExporter.Visual);
                HtmlAreaWithBorder area = new HtmlAreaWithBorder(0, visualHeaderBounds.Left, visualHeaderBounds.Top, visualHeaderBounds.Width, visualHeaderBounds.Height);
                sb.Append(area.GetAbsolutePositionedDiv("visualHeading"));
                string title = PrintAndExportHelper.TruncateText(visualExporter.Visual.Title, layout.VisualHeadingTextStyle.Font, visualHeaderBounds);
                sb.AppendFormat("<h3>{0}</h3>",System.Web.HttpUtility.HtmlEncode(title));
                sb.AppendLine("</div>");
            }
        }

        private static void RenderAnnotation(StringBuilder sb, Rectangle visualBounds, Annotation annotation, ExportResult result, string filesFolderName)
        {
            // Minimized annotations produce neither a file nor markup.
            if (annotation.Minimized)
            {
                return;
            }
            Size annotationSize;
            var contentType = new ContentType("image/png");
            // The file is named from the node id in "N" format, 32 hex digits without hyphens, so
            // each annotation gets its own file.
            var annotationResource = result.AddPart(filesFolderName + "/" + annotation.DocumentNodeId.ToString("N") + ".png", contentType);
            using (var image = AnnotationsExport.RenderAnnotation(annotation, RenderPurpose.Export))
            {
                if (image != null)
                {
                    using (var stream = annotationResource.GetStream())
                    {
                        image.Save(stream, SfImageFormat.Png);
                    }
                    annotationSize = new Size(image.Width, image.Height);
                }
                else
                {
                    annotationSize = Size.Empty;
                }
            }

            // Markup is written only when an image was rendered. The position comes from the
            // annotation's location, resolved against the visual bounds and the image size.
            if (!annotationSize.IsEmpty)
            {
                Point location = annotation.Location.GetPositionOnPage(visualBounds, annotationSize);
                sb.AppendFormat(Localization.InvariantCulture,
                        "<div style=\"position: absolute; border-style: none; left: {0}px; top: {1}px; overflow: visible;\">",
                        location.X, location.Y);
                sb.AppendFormat("<img src=\"{0}\" />", annotationResource.Uri);
                sb.AppendFormat(Localization.InvariantCulture,
                        "</div>");
            }
        }

        /// <summary>
        /// Builds self-contained div fragments with HTML-encoded text, which the render methods
        /// append to the page.
        /// </summary>
        private static class HtmlHelper
        {
            internal static string GetDescriptionDiv(string description, HtmlAreaWithBorder area, string cssClassName)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(area.GetAbsolutePositionedDiv(cssClassName));
                sb.AppendFormat(Localization.InvariantCulture, "<b>{0}</b><br/>", System.Web.HttpUtility.HtmlEncode(Resources.Description));
                // Each line becomes its own encoded text followed by <br/>. Only
                // Environment.NewLine splits lines. For example, with "\r\n" as the newline,
                // "a\r\nb" gives "a<br/>b<br/>".
                foreach (string s in description.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                {
                    sb.Append(System.Web.HttpUtility.HtmlEncode(s));
                    sb.Append("<br/>");
                }
                sb.AppendFormat(Localization.InvariantCulture, "</div>");
                return sb.ToString();
            }

            /// <summary>
            /// Header entries are written as plain text lines, and each run of following non-header
            /// entries is wrapped in one &lt;ul&gt;. For example, H1, a, b, H2, c gives H1
            /// &lt;ul&gt;&lt;li&gt;a&lt;/li&gt;&lt;li&gt;b&lt;/li&gt;&lt;/ul&gt; H2
            /// &lt;ul&gt;&lt;li&gt;c&lt;/li&gt;&lt;/ul&gt;. An empty collection gives an empty
            /// string.
            /// </summary>
            internal static string GetFilterSettingsDiv(ICollection<FilterPrintSetting> filterSettings, ExportPageLayout layout, HtmlAreaWithBorder area, string cssClassName)
            {
                if (filterSettings.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();

                    sb.Append(area.GetAbsolutePositionedDiv(cssClassName));
                    sb.AppendFormat("<b>{0}</b><br/>", System.Web.HttpUtility.HtmlEncode(Resources.FilterSettings));
                    sb.AppendLine();

                        // Despite its name, the flag means "no list is open". It starts true so
                        // the first non-header entry opens a list, and false means a <ul> is
                        // waiting for its end tag.
                        bool isTableHeader = true;
                    foreach (FilterPrintSetting setting in filterSettings)
                    {
                        if (setting.IsTableHeader)
                        {
                            if (!isTableHeader)
                            {
                                sb.AppendLine("</ul>");
                            }

                            Rectangle bounds = layout.GetFilterBounds(setting);
                            if (bounds == Rectangle.Empty)
                            {
                                // As in RenderFilterSettings, the first filter without layout
                                // space ends the output. The code after the loop still closes an
                                // open list.
                                break;
                            }
			
                            string text = PrintAndExportHelper.TruncateText(setting.Text, layout.FilterTextStyle.Font, bounds);

                            sb.AppendLine(System.Web.HttpUtility.HtmlEncode(text));
                            isTableHeader = true;
                        }
                        else
                        {
                            if (isTableHeader)
                            {
                                sb.AppendLine("<ul>");
                            }

                            Rectangle bounds = layout.GetFilterBounds(setting);
                            if (bounds == Rectangle.Empty)
                            {
                                break;
                            }
			
                            string text = PrintAndExportHelper.TruncateText(setting.Text, layout.FilterTextStyle.Font, bounds);

                            sb.AppendFormat("<li>{0}</li>", System.Web.HttpUtility.HtmlEncode(text));
                            sb.AppendLine();
                            isTableHeader = false;
                        }
                    }

                    //Ending list if list was not already closed.
                    if (!isTableHeader)
                    {
                        sb.AppendLine("</ul>");
                    }

                    sb.AppendLine("</div>");
                    return sb.ToString();
                }

                return String.Empty;
            }
        }
        
        #endregion Export actions

        /// <summary>
        /// Checks the four chart kinds in turn. The first match gets the shared font on both axis
        /// titles, and other visuals are left as they are. It runs before each exporter is created,
        /// in both passes, so the font affects the sizes used for counting and rendering alike.
        /// </summary>
        private static void SetPrinterFriendlyAxisFont(Visual visual)
        {
            LineChart lineChart = visual.As<LineChart>();
            if (lineChart != null)
            {
                lineChart.XAxis.TitleFontInternal = niceFont;
                lineChart.YAxis.TitleFontInternal = niceFont;
                return;
            }

            BarChart barChart = visual.As<BarChart>();
            if (barChart != null)
            {
                barChart.XAxis.TitleFontInternal = niceFont;
                barChart.YAxis.TitleFontInternal = niceFont;
                return;
            }

            ScatterPlot scatterPlot = visual.As<ScatterPlot>();
            if (scatterPlot != null)
            {
                scatterPlot.XAxis.TitleFontInternal = niceFont;
                scatterPlot.YAxis.TitleFontInternal = niceFont;
                return;
            }

            ScatterPlot3D scatterPlot3D = visual.As<ScatterPlot3D>();
            if (scatterPlot3D != null)
            {
                scatterPlot3D.XAxis.TitleFontInternal = niceFont;
                scatterPlot3D.YAxis.TitleFontInternal = niceFont;
                return;
            }
        }

        /// <summary>
        /// The HTML export preference is checked before the base rules, so a disabled preference
        /// overrides them.
        /// </summary>
        protected override Boolean IsEnabledCore(Document document)
        {
            if (!IsHtmlExportEnabled(document))
            {
                return false;
            }

            return base.IsEnabledCore(document);
        }

        /// <summary>
        /// Visibility follows the same preference gate as enablement.
        /// </summary>
        protected override Boolean IsVisibleCore(Document document)
        {
            if (!IsHtmlExportEnabled(document))
            {
                return false;
            }

            return base.IsVisibleCore(document);
        }

	    private static bool IsHtmlExportEnabled(Document context)
	    {
	        // With no document, the preference manager is taken from the global services. A
	        // missing manager or missing preferences counts as disabled.
	        PreferenceManager preferenceManager = context == null ? AnalysisServices.GetService<PreferenceManager>() : context.Context.GetService<PreferenceManager>();
	        ApplicationPreferences preferences = preferenceManager == null ? null : preferenceManager.GetPreference<ApplicationPreferences>();
	        return preferences != null && preferences.EnableHtmlExport;
	    }
	}
}
