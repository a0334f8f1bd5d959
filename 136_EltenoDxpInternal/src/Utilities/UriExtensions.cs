using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Extension methods for <see cref="Uri"/>.
	/// </summary>
	internal static class UriExtensions
	{
		/// <summary>
		/// Appends <paramref name="path"/> to the path of <paramref name="uri"/>, with one '/'
		/// between them, e.g. "https://host/realm" and ".well-known/x" give
		/// "https://host/realm/.well-known/x". The query and fragment are dropped.
		/// </summary>
		internal static Uri AppendPath(this Uri uri, string path)
		{
			Robustness.ValidateArgumentNotNull(nameof(uri), uri);
			var builder = new UriBuilder(uri) { Query = string.Empty, Fragment = string.Empty };
			builder.Path = builder.Path.TrimEnd('/') + "/" + (path ?? string.Empty).TrimStart('/');
			return builder.Uri;
		}

		/// <summary>
		/// Opens the address in the user's default web browser; returns at once.
		/// </summary>
		/// <param name="uri">An absolute http or https address.</param>
		internal static void OpenInDefaultBrowser(this Uri uri)
		{
			Robustness.ValidateArgumentNotNull(nameof(uri), uri);
			if (!uri.IsAbsoluteUri || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				throw new ArgumentException(Localization.FormatInvariant("Only http and https addresses can be opened in the browser: {0}", uri), nameof(uri));
			}

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				using (Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true }))
				{
				}
			}
			else
			{
				using (Process.Start(new ProcessStartInfo("xdg-open", "\"" + uri.AbsoluteUri + "\"") { UseShellExecute = false }))
				{
				}
			}
		}
	}
}
