using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Cache of SVG icons rendered to PNG bytes, keyed by a name given by the caller. Icons are
	/// rendered in the background; every access is guarded by a lock on the dictionary.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SvgIconCache
	{
		private readonly Dictionary<string, byte[]> cachedIcons = new Dictionary<string, byte[]>();
		private readonly HashSet<string> pending = new HashSet<string>();

		/// <summary>
		/// Returns a new image of the cached icon, to be disposed by the caller; null when the
		/// icon has not been rendered (yet).
		/// </summary>
		public Image GetIconFromCache(string key)
		{
			byte[] iconBytes;
			lock (cachedIcons)
			{
				if (key == null || !cachedIcons.TryGetValue(key, out iconBytes))
				{
					return null;
				}
			}

			using (var stream = new MemoryStream(iconBytes))
			using (var image = Image.FromStream(stream))
			{
				return new Bitmap(image);
			}
		}

		/// <summary>
		/// Renders the SVG icon under the key, unless it is cached or being rendered, at size x size
		/// pixels, and calls onRendered with the PNG bytes on the owner's UI thread. A cached icon
		/// calls onRendered at once. No SVG bytes means nothing to render.
		/// </summary>
		public void RenderIconAsync(IServiceProvider serviceProvider, Control owner, int size, string key, Func<byte[]> readSvgBytes, Action<byte[]> onRendered)
		{
			byte[] iconBytes;
			lock (cachedIcons)
			{
				if (cachedIcons.TryGetValue(key, out iconBytes))
				{
					onRendered(iconBytes);
					return;
				}

				if (!pending.Add(key))
				{
					return;
				}
			}

			byte[] svgBytes = readSvgBytes();
			if (svgBytes == null || svgBytes.Length == 0)
			{
				lock (cachedIcons)
				{
					pending.Remove(key);
				}

				return;
			}

			string html = ("<!DOCTYPE html><html style=\"overflow:hidden;margin:0px;padding:0px;background:transparent;border-style:none\">" +
				"<head><meta charset=\"utf-8\"/><title></title></head>" +
				"<body style=\"overflow:hidden;margin:0px;padding:0px;background:transparent;border-style:none;\">" +
				"<img style=\"width:{0}px;height:{0}px;\" src=\"data:image/svg+xml;base64,{1}\"></body></html>").Printf(size, Convert.ToBase64String(svgBytes));
			var task = HtmlToImage.CreateRenderTask(serviceProvider, new Rectangle(0, 0, size, size), out var disposables, html, CancellationToken.None);
			task.ContinueWith(t =>
			{
				byte[] rendered = null;
				if (!t.IsFaulted && t.Result != null)
				{
					using (var image = t.Result)
					using (var memoryStream = new MemoryStream())
					{
						image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
						rendered = memoryStream.ToArray();
					}
				}

				lock (cachedIcons)
				{
					pending.Remove(key);
					if (rendered != null)
					{
						cachedIcons[key] = rendered;
					}
				}

				owner.BeginInvoke(new Action(() =>
				{
					disposables.Dispose();
					if (rendered != null)
					{
						onRendered(rendered);
					}
				}));
			});
			task.Start();
		}
	}
}
