/*
 * Chooses and configures the image renderer for binary values: GetRendererMatchCore scores a value
 * by its data type and content type, and the factory supplies settings, a reentrant threading
 * model, global caching and a cache key. The renderer keeps no state of its own, so each creation
 * path returns a fresh BitmapValueRenderer.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Threading;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	internal class BitmapValueRendererFactory : ValueRendererFactory<BitmapValueRenderer, BitmapValueRendererSettings>
	{
		internal BitmapValueRendererFactory()
			: base(ValueRendererTypeIdentifiers.BitmapRenderer)
		{

		}

		protected override Elteno.Dxp.Framework.Threading.ThreadingModel GetThreadingModelCore()
		{
			return Elteno.Dxp.Framework.Threading.ThreadingModel.CreateReentrantThreadingModel();
		}

		/// <summary>
		/// The settings argument is not needed here because RenderCore receives the settings on
		/// every call.
		/// </summary>
		[System.Obsolete]
		protected override BitmapValueRenderer CreateRendererCore(BitmapValueRendererSettings rendererSettings)
		{
			return new BitmapValueRenderer();
		}

		protected override BitmapValueRenderer CreateRendererCore()
		{
			return new BitmapValueRenderer();
		}

		protected override bool SupportsCreateRendererCore
		{
			get { return true; }
		}

		/// <summary>
		/// BitmapValueRendererSettings adds no properties, so the key is built from
		/// CacheableObject.Constant for every settings instance.
		/// </summary>
		protected override object GetModelKeyCore(BitmapValueRendererSettings settings)
		{
			return new CacheableObjectWrapper(CacheableObject.Constant);
		}

		protected override BitmapValueRendererSettings CreateRendererSettingsCore()
		{
			return new BitmapValueRendererSettings();
		}

		/// <summary>
		/// Examples: "image/png" or "application/wmf" gives 75, "text/plain" gives 0, and a null or
		/// empty content type gives 25.
		/// </summary>
		protected override float GetRendererMatchCore(DataValueProperties dataValueProperties)
		{
			var contentType = dataValueProperties.ContentType;
			if (dataValueProperties.DataType != DataType.Binary)
			{
				return 0;
			}

			if (!string.IsNullOrEmpty(contentType) && !contentType.StartsWith("image/") && !IsWMFContentType(contentType))
			{
				return 0;
			}

			// Past the check above, any non-empty content type is already an image or WMF type, so
			// this branch always returns 75.
			if (!string.IsNullOrEmpty(contentType))
			{
				if (contentType.StartsWith("image/") || IsWMFContentType(contentType))
				{
					return 75;
				}
			}
			return 25;
		}

		protected override CachingBehavior GetCachingBehaviorCore()
		{
			return CachingBehavior.Global;
		}

		internal static bool IsWMFContentType(string contentType)
		{
			return contentType == "application/x-msmetafile" ||
					contentType == "application/wmf" ||
					contentType == "application/x-wmf" ||
					contentType == "zz-application/zz-winassoc-wmf";
		}
	}
}
