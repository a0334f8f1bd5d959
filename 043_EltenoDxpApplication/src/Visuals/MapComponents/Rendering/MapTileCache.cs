using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Drawing;
using System;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	/// <summary>
	/// Wrapper around <see cref="ImageFromUrlService"/> to make it possible to disable requesting never before cached
	/// images from this cache.
	/// </summary>
	internal class MapTileCache
	{
		private readonly ImageFromUrlService applicationCache;
		private readonly bool useOnlyCachedTiles;

		public MapTileCache(ImageFromUrlService applicationCache, bool useOnlyCachedTiles)
		{
			this.applicationCache = applicationCache;
			this.useOnlyCachedTiles = useOnlyCachedTiles;
		}

		public bool TryGetImageFromUrl(Uri url, out SfBitmap bitmap)
		{
			// When only cached tiles are allowed, an uncached URL is refused before the service is
			// asked, so no new download starts.
			if (!useOnlyCachedTiles || applicationCache.ContainsUrl(url.ToString()))
			{
				if (applicationCache.TryGetImageFromUrl(url, out SfImage image, out _))
				{
					// The cast assumes the service returns a bitmap for tile URLs; another image
					// type throws here.
					bitmap = (SfBitmap)image;
					return true;
				}
				
				bitmap = null;
				return false;
			}

			bitmap = null;
			return false;
		}
	}
}
