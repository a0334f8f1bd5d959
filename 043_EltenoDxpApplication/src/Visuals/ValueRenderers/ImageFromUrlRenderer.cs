using System;
using System.Collections.Generic;
using log4net;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	/// <summary>
	/// Fetches an image from a URL built from the cell value and a template, but only if the result
	/// passes the allow list.
	/// </summary>
	internal class ImageFromUrlRenderer : ValueRenderer
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ValueRenderer));
		/// <summary>
		/// This set is static and shared across threads, as the factory uses a reentrant
		/// threading model, so it is only read and written under a lock on itself. It grows
		/// with each distinct template that is refused.
		/// </summary>
		private static readonly HashSet<string> nonAllowedUrlTemplatesWrittenToLog = new HashSet<string>();

		protected override void RenderCore(ValueRendererSettings rendererSettings, ValueRendererArgs renderingArgs, ValueRendererResult renderingResult)
		{
			using (GraphicsFactory.UseCurrentImplementation())
			{
				var settings = rendererSettings as ImageFromUrlRendererSettings;
				if (settings == null || renderingArgs.DataValue == null || renderingArgs.Height <= 0 || renderingArgs.Width <= 0)
				{
					return;
				}

				var urlTemplate = settings.UrlTemplate;
				var immutablePreferences = Framework.DocumentModel.SessionOverrides.CurrentOverrides.ImmutablePreferences;

				string urlToCheck;
				Uri urlUriToCheck;
				var allowed = IsUrlTemplateValidAndAllowed(urlTemplate, renderingArgs, immutablePreferences, out urlToCheck, out urlUriToCheck);

				if (!allowed)
				{
					// Only write in the log once for each url template not passing the whitelist. To avoid a bloated log.
					lock (nonAllowedUrlTemplatesWrittenToLog)
					{
						if (!string.IsNullOrEmpty(urlTemplate) && urlUriToCheck != null && Logger.IsWarnEnabled && !nonAllowedUrlTemplatesWrittenToLog.Contains(urlTemplate))
						{
							Logger.WarnFormat("Template '{0}' not covered by the whitelist.", urlTemplate);
							nonAllowedUrlTemplatesWrittenToLog.Add(urlTemplate);
						}
					}
					return;
				}

				SfImage image;

				Exception exception;
				// Failures other than an unsupported format render nothing. An unsupported format
				// shows a placeholder image plus an error.
				if (!rendererSettings.Context.GetService<ImageFromUrlService>().TryGetImageFromUrl(urlUriToCheck, out image, out exception))
				{
					var unsupportedImageException = exception as UnsupportedImageFormatException;
					if (unsupportedImageException != null)
					{
						image = UnsupportedImageFormatException.CreateFormatNotSupportedImage();
						renderingResult.SetError(unsupportedImageException.LocalizedMessage);
					}
					else
					{
						return;
					}
				}
				// The fetched image is disposed once a scaled copy has been made from it.
				using (image)
				{
					renderingResult.SetImageInternal(BitmapValueRenderer.ScaleImageWithFixedAspectRatio(renderingArgs, image));
					renderingResult.SetHref(urlToCheck);
					renderingResult.SetTooltip(urlToCheck);
				}
			}
		}
		/// <summary>
		/// Used when conditional formatting are applied in order to set the text representation correctly and
		/// when the renderer is used.
		/// </summary>
		/// <param name="renderingArgs">Arguments with the content</param>
		/// <param name="urlTemplate">Url template to check</param>
		/// <param name="immutablePreferences">Preferences from the page</param>
		/// <param name="url">Url to check and eventually set correctly</param>
		/// <param name="uri">Uri to set if one can be constructed</param>
		/// <returns>True if the url template is allowed</returns>
		public static bool IsUrlTemplateValidAndAllowed(string urlTemplate, ValueRendererArgs renderingArgs, IImmutablePreferences immutablePreferences, out string url, out Uri uri)
		{
			uri = null;
			url = string.Empty;

			if (string.IsNullOrEmpty(urlTemplate))
			{
				return false;
			}

			if (renderingArgs.FormattedValue != null)
			{
				string value = renderingArgs.FormattedValue;
				url = value;
				if (!string.IsNullOrEmpty(urlTemplate))
				{
					// "{$}" is replaced by the cell text and "{$width}"/"{$height}" by the cell
					// size in logical pixels, for example "x?w={$width}" becomes "x?w=120".
					url = urlTemplate.ReplaceOrdinal("{$}", value);
					url = url.ReplaceOrdinal("{$width}", Localization.FormatInvariant("{0}", renderingArgs.Width));
					url = url.ReplaceOrdinal("{$height}", Localization.FormatInvariant("{0}", renderingArgs.Height));

					// allow relative path to remain relative, don't create the uri if something went wrong
					if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
					{
						return false;
					}
					// The URL is normalised to its absolute form, so the link and tooltip show the
					// same URI that was checked.
					url = uri.AbsoluteUri;
				}
			}

			// A null FormattedValue leaves url empty. That parses as a relative URI, and the allow
			// list decides it.
			if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
			{
				return false;
			}

			if (!immutablePreferences.IsAllowedInSecuritySensitiveContext(uri, out _))
			{
				return false;
			}
			return true;
		}
	}
}
