/*
 * Wraps an ExportPreview as a compact prompt dialog that fills its space. The constructor
 * registers the preview, passes its Updated strings on to the base Update, and copies settings
 * from its Export event into the prompt model. Initialize writes the client script that links the
 * view to the preview, and Dispose unhooks and releases the preview.
 */
using System;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Export.Tools;

namespace Elteno.Dxp.Web.Export {
	[DoNotUseOutsideAssembly]
	internal sealed class ExportPreviewPromptControl : PromptControl2 {
		private ExportPreview preview;

		public ExportPreviewPromptControl(ExportPreviewPrompt promptModel) {
			preview = new ExportPreview(promptModel);
			preview.Register();
			preview.Updated += PreviewUpdated;

			// The lambda captures promptModel, so the settings chosen in the preview are stored on
			// the model that created this control.
			preview.Export += (sender, settings) => {
				promptModel.Settings = settings;
			};
		}

		public override PromptDialogType DialogType {
			get { return PromptDialogType.Compact; }
		}

		public override Size? InitialSize {
			get { return new Size(1024, 768);  }
		}

		public override string Title {
			get { return WebControlResources.PdfExportToolMenuTooltipText; }
		}

		public override bool Fill {
			get { return true; }
		}

		public override void Initialize(Guid viewId, StringBuilder scriptBuilder) {
			scriptBuilder.
				AppendFormat("Elteno.Export.Preview.initializePrompt('{0}','{1}');", viewId, preview.Id);
		}

		public override void SetImageUrlGeneratorGenerator(UrlGeneratorFactory urlGeneratorFactory) {
			base.SetImageUrlGeneratorGenerator(urlGeneratorFactory);
			preview.ImageUrlGeneratorFactory = urlGeneratorFactory;
		}

		protected override void Dispose(bool disposing) {
			// Setting preview to null makes any later Dispose call skip this cleanup.
			if (disposing && preview != null) {
				preview.Updated -= PreviewUpdated;
				preview.Dispose();
				preview = null;
			}
			base.Dispose(disposing);
		}

		private void PreviewUpdated(object sender, EventArgs<string> e) {
			Update(e.Value);
		}
	}
}
