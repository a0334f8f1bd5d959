/*
 * Renders a document node to a PNG and delivers it either as a part of the framework's export
 * result or as a file the user picks in a save-as prompt. ExecuteCore is an iterator: each prompt
 * model it yields goes to the caller, and execution resumes afterwards to read the prompt's
 * outcome. Subclasses supply the file name, the pixel size and the rendering through the three
 * abstract methods, which ExecuteCore calls in that order. The file name is settled before
 * anything is rendered, so a cancelled prompt ends the export without rendering.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Mime;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export.Tools
{
    [DoNotUseOutsideAssembly]
    internal abstract class ExportImageTool<T> : ExportTool<T>
        where T : DocumentNode
    {
        private readonly Func<string> getLocalizedMenuText;

        protected ExportImageTool(Func<string> getLocalizedMenuText)
            : base(LicensedFeatures.ExportImage)
        {
            this.getLocalizedMenuText = getLocalizedMenuText;
        }

        internal override string MenuText => getLocalizedMenuText();

        internal override bool UseLightTheme => false;

        protected override IEnumerable<object> ExecuteCore(T context, ExportResult result)
        {
            // A null name from the subclass becomes an empty string before sanitizing.
            string fileName = InternalIOUtilities.SanitizeFileName(GetFileName(context) ?? string.Empty, 100);
            // If nothing is left before the extension, for example with an empty title, "Untitled"
            // is used so the suffix step below has a base name.
            if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(fileName)))
            {
                fileName = "Untitled";
            }

            fileName = InternalIOUtilities.EnsureFileSuffix(fileName, "png");

            if (!result.CanFrameworkHandleResult)
            {
                // Remarks: while we'd like to use the savedialog prompt model we don't understand the file extensions and
                // does not allow adding new filters, so we need to do some workarounds, weird

                var filePathPrompt = new SaveAsDialogPromptModel
                {
                    FileName = fileName,
                    Filter = "Portable Network Graphics (*.png)|*.png"
                };

                yield return filePathPrompt;

                if (filePathPrompt.Cancelled)
                {
                    yield break;
                }

                // The path chosen in the prompt replaces the suggested name and is later passed
                // straight to File.Open.
                fileName = filePathPrompt.FileName;    
            }

            var visualizationAreaLayoutService = context.Context.GetService<VisualizationAreaLayoutService>();
            // 800x600 applies only when no layout is current; otherwise the subclass decides, and
            // it may return Size.Empty.
            Size size = new Size(800, 600);
            var layout = visualizationAreaLayoutService.CurrentLayout;
            if (layout != null)
            {
                size = DetermineSize(context, layout);
            }

            var resultSettings = new RenderResultSettings(size)
            {
                Resolution = ImageResolution.Normal
            };
            var visualSettings = new VisualRenderSettings();

            var image = Render(context, resultSettings, visualSettings);

            // An invalid render ends the export without any output: no part is added, no file is
            // written and no action is logged.
            if (!image.IsValid)
            {
                yield break;
            }

            if (result.CanFrameworkHandleResult)
            {
                ExportResultPart part = result.AddPart(
                    fileName,
                    new ContentType("image/png"));

                using (Stream stream = part.GetStream())
                {
                    image.WriteTo(stream);
                }
            }
            else
            {
                Exception exception = null;

                try
                {
                    // FileMode.Create overwrites a file that already exists at the chosen path.
                    using (Stream stream = File.Open(fileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        image.WriteTo(stream);
                    }
                }
                catch (IOException ex)
                {
                    exception = ex;
                }
                catch (UnauthorizedAccessException ex)
                {
                    exception = ex;
                }

                // Only I/O and access errors become an error dialog. Other exceptions propagate.
                // After the dialog, execution continues to the logging call below.
                if (exception != null)
                {
                    yield return new ErrorDialogPromptModel(WebControlResources.CouldNotSaveFile, exception.GetUserMessage(), exception);
                }
            }

            // This runs once the write has been attempted, on both delivery paths.
            AnalysisApplication.LogAction(AnalysisAction.Export, true, "image", "activePage", null);
        }

        /// <summary>
        /// Pixel size of the image. It is called only when a current layout exists.
        /// </summary>
        protected abstract Size DetermineSize(T context, VisualizationAreaLayout layout);

        /// <summary>
        /// May return null, which is treated as an empty name.
        /// </summary>
        protected abstract string GetFileName(T context);

        protected abstract RenderResult Render(T context, RenderResultSettings resultSettings, VisualRenderSettings visualSettings);
    }
}
