/*
 * Presents a go-to-visual operation as a localized label and an icon. The label falls back to a
 * not-available text when the visual reference is null. The icon is taken from the mod's cached
 * icon when the visual is a mod visualization, otherwise from the factory registered for the
 * visual's type, and finally from a generic unknown-visual image.
 */
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Application.Mods;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	internal class GotoVisualDocumentOperationView : DocumentOperationView
	{
		private GotoVisualDocumentOperation operation;

		public GotoVisualDocumentOperationView(GotoVisualDocumentOperation operation)
		{
			this.operation = operation;
		}

		public override string DisplayName
		{
			get 
			{
				string visualName = string.Empty;
				if (operation.VisualReference == null)
				{
					visualName = Elteno.Dxp.Forms.Properties.Resources.VisualNotAvailable;
				}
				else
				{
					visualName = operation.VisualReference.Title;
				}

				return Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.GotoVisual, visualName);
			}
		}

		public override System.Drawing.Image Image
		{
			get 
			{
				System.Drawing.Image image;
				var visualReference = operation.VisualReference;
				// A null reference, a visual that is not a mod visualization, or a missing mod
				// reference all give null here and lead to the registry lookup.
				ModDefinition modDef = visualReference?.As<ModVisualization>()?.ModReference?.ModDefinition;
				if (modDef is not null)
				{
					image = ModDefinitionIconCache.GetModIconFromCache(modDef).ConvertToSystemDrawing(true);
				}
				else
				{
					// If the reference is null or no factory is registered for its TypeId, the
					// result is null and the unknown image is used.
					image = visualReference?.Context.GetService<VisualRegistry>().LookupFactory(visualReference.TypeId)?.GetIcon();
				}

				if (image is null)
				{
					image = Resources.UnknownVisual;
				}
				// The overlay is applied after the fallback, so even the unknown image shows as
				// broken when needed.
				if (operation.IsBroken)
				{
					return ImageUtility.OverlayImage(
						image,
						Resources.BrokenOverlay_16x16, 
						System.Drawing.ContentAlignment.BottomRight);
				}
				return image;
			}
		}
	}
}
