/*
 * Supplies ImageFromUrlRenderer, which builds an image URL from a value's text, for non-binary
 * values, with a reentrant threading model, global caching and a cache key taken from the URL
 * template.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Threading;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	internal class ImageFromUrlRendererFactory : ValueRendererFactory<ImageFromUrlRenderer, ImageFromUrlRendererSettings>
	{
		internal ImageFromUrlRendererFactory()
			: base(ValueRendererTypeIdentifiers.ImageFromUrlRenderer)
		{

		}

		protected override bool SupportsCreateRendererCore
		{
			get { return true; }
		}

		protected override Elteno.Dxp.Framework.Threading.ThreadingModel GetThreadingModelCore()
		{
			return Elteno.Dxp.Framework.Threading.ThreadingModel.CreateReentrantThreadingModel();
		}

		[System.Obsolete("Use CreateRendererCore without parameters instead.")]
		protected override ImageFromUrlRenderer CreateRendererCore(ImageFromUrlRendererSettings rendererSettings)
		{
			return new ImageFromUrlRenderer();
		}

		protected override ImageFromUrlRenderer CreateRendererCore()
		{
			return new ImageFromUrlRenderer();
		}

		protected override object GetModelKeyCore(ImageFromUrlRendererSettings settings)
		{
			// Appending a null template adds nothing, so null and empty templates share the key
			// "".
			var sb = new System.Text.StringBuilder();
			sb.Append(settings.UrlTemplate);
			return sb.ToString();
		}

		protected override ImageFromUrlRendererSettings CreateRendererSettingsCore()
		{
			return new ImageFromUrlRendererSettings();
		}

		/// <summary>
		/// Binary values score 0; the exact, case-sensitive type "text/x-uri" scores 75; any other
		/// non-binary value, including one with no content type, scores 25, below
		/// DefaultValueRendererFactory's 50.
		/// </summary>
		protected override float GetRendererMatchCore(DataValueProperties dataValueProperties)
		{
			string contentType = dataValueProperties.ContentType;
			if (dataValueProperties.DataType == DataType.Binary)
			{
				return 0; // Never match binary.
			}
			
			if (contentType != null && contentType == "text/x-uri")
			{
				return 75;
			}
			return 25;
		}

		protected override CachingBehavior GetCachingBehaviorCore()
		{
			return CachingBehavior.Global;
		}
	}
}
