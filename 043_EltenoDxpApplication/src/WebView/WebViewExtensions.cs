using System;

using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Contains helper methods for manipulating <see cref="Guid"/> rendered as DOM Ids.
	/// </summary>
	internal static class WebViewExtensions
	{
		/// <summary>
		/// Parses back the Guid from a DOM id.
		/// </summary>
		/// <param name="domId">The DOM id.</param>
		public static Guid FromDomId(string domId)
		{
			// Reverses GetDomId by dropping the two-character "id" prefix. The rest must be a Guid
			// in any format Guid.Parse accepts, or it throws.
			return Guid.Parse(domId.Remove(0, 2));
		}

		/// <summary>
		/// Gets the DOM id for a view.
		/// </summary>
		/// <param name="view">The view.</param>
		public static string GetDomId(this IWebView view)
		{
			// The "N" format gives 32 hex digits without hyphens. The "id" prefix keeps the DOM id
			// from starting with a digit.
			return "id" + view.Id.ToString("N");
		}
	}
}
