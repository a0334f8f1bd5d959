/*
 * Keeps a process-wide map from a mod definition's hash to the PNG bytes of its icon, rendered
 * from the mod's SVG through a small HTML page at 50 by 50 pixels. Callers pass pairs of a mod
 * definition and a callback. For hashes already cached, the callback runs at once on the calling
 * thread. Each uncached hash is rendered once in a background task, stored in the map, and then
 * handed to every callback registered for it through the owner control's BeginInvoke.
 * GetModIconFromCache reads the same map without rendering, and every access takes a lock on the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.WebView
{
	[DoNotUseOutsideAssembly]
	internal static class ModDefinitionIconCache
	{
		/// <summary>
		/// Keyed by ModDefinition.Hash, and entries are never removed here. Render continuations
		/// write to it from background threads, which is why each access locks it.
		/// </summary>
		private static readonly Dictionary<string, byte[]> cachedIcons = new Dictionary<string, byte[]>();

		/// <summary>
		/// Used as both the width and height of the render rectangle and of the img element in
		/// GetIconHtml.
		/// </summary>
		private const int IconSize = 50;

		/// <summary>
		/// Returns null while the hash has no entry; otherwise it builds a new image from the
		/// cached bytes inside the lock.
		/// </summary>
		public static SfImage GetModIconFromCache(ModDefinition modDefinition)
        {
			lock (cachedIcons)
            {
                if (cachedIcons.TryGetValue(modDefinition.Hash, out var iconBytes))
                {
					return iconBytes.ToImage(false);
                }
            }

            return null;
		}

		public static void RenderModIconsAsync(IServiceProvider serviceProvider, Control owner, List<KeyValuePair<ModDefinition, Action<byte[] /*iconBytes*/>>> modItems)
		{
			var modsToFetchIcons = new List<ModDefinition>();

			// same mod hash might appear more than once from different mod references, Create reverse lookup of modhash to updateIconActions
			var updateIconActionsByModHash = new Dictionary<string, List<Action<byte[] /*iconBytes*/>>>();

			foreach (var modItem in modItems)
			{
				var hash = modItem.Key.Hash;
				var updateIconAction = modItem.Value;

				byte[] iconBytes;
				lock (cachedIcons)
				{
					cachedIcons.TryGetValue(hash, out iconBytes);
				}

				if (iconBytes != null)
				{
					updateIconAction(iconBytes);
				}
				else
				{
					// Only the first item with a given hash adds its mod to the fetch list; later
					// items with that hash only append their callback. For example, items with
					// hashes A, B, A and nothing cached give two renders, and both A callbacks run
					// when A finishes.
					if (!updateIconActionsByModHash.TryGetValue(hash, out var updateIconActions))
					{
						modsToFetchIcons.Add(modItem.Key);

						updateIconActions = new List<Action<byte[] /*iconBytes*/>>();
						updateIconActionsByModHash.Add(hash, updateIconActions);
					}

					updateIconActions.Add(updateIconAction);
				}
			}

			// fetch uncached icons
			foreach (var modDefinition in modsToFetchIcons)
			{
				var hash = modDefinition.Hash;
				var updateIconActions = updateIconActionsByModHash[hash];

				var iconHtml = GetIconHtml(modDefinition);
				// Mods without an SVG icon are skipped, so their callbacks are never called.
				if (string.IsNullOrEmpty(iconHtml))
				{
					continue;
				}

				var task = HtmlToImage.CreateRenderTask(
					serviceProvider,
					new Rectangle(0, 0, IconSize, IconSize),
					out var disposables,
					iconHtml,
					CancellationToken.None);

				// The disposables returned with the render task are released on the UI thread
				// inside the BeginInvoke callback, after the image has been saved.
				void Cleanup() => disposables.Dispose();

				task.ContinueWith(t =>
				{
					// The image is encoded as PNG and stored under the hash before the UI thread
					// is notified, so the callbacks read bytes that are already in the cache.
					using (var image = t.Result)
					using (var memoryStream = new ChunkedMemoryStream())
					{
						image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
						lock (cachedIcons)
						{
							cachedIcons[hash] = memoryStream.ToArray();
						}
					}
							
					owner.BeginInvoke(new Action(() => // UI Thread
						{
							Cleanup();
						
							byte[] iconBytes;
							lock (cachedIcons)
							{
								cachedIcons.TryGetValue(hash, out iconBytes); // same mod hash might appear more than once from different mod references
							}

							if (iconBytes != null)
							{
								foreach (var updateIconAction in updateIconActions)
								{
									updateIconAction(iconBytes);
								}
							}
						}));
				});

				// Started only after its continuation has been attached.
				task.Start();
			}
		}

		private static string GetIconHtml(ModDefinition modDefinition)
		{
			var svgIconBytes = modDefinition.GetSvgIconBytes();
			if (svgIconBytes == null)
			{
				return null;
			}

			// Embeds the SVG as a base64 data URI. Printf fills {0} with IconSize and {1} with the
			// encoded bytes, and margins, padding and background are cleared so the image fills
			// the render rectangle.
			return ("<!DOCTYPE html>\r\n" +
				@"                            <html lang=""en"" xmlns=""http://www.w3.org/1999/xhtml\"" style=""overflow:hidden;margin: 0px;padding: 0px; background:transparent;border-style: none"" >
                                <head>
                                    <meta charset=""utf-8""/>
                                    <title></title>
                                </head>
                                <body style=""overflow:hidden;margin: 0px;padding: 0px; background:transparent;border-style: none;"">
                                     <img style=""width:{0}px;height:{0}px;"" src=""data:image/svg+xml;base64,{1}"">
                                </body>
                            </html>").Printf(IconSize, Convert.ToBase64String(svgIconBytes));
		}
	}
}
