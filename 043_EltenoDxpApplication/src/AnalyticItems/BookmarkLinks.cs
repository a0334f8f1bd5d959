using System;

using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.AnalyticItems {
	/// <summary>
	/// Methods to generate bookmark links.
	/// </summary>
	[ApiVersion("3.3.0")]
	public sealed class BookmarkLinks {

		#region private fields

		private readonly BookmarkManager manager;

		#endregion

		#region internal constructors

		internal BookmarkLinks(BookmarkManager manager) {
			// Checked here so that the link methods can call the manager without a null check.
			Robustness.ValidateArgumentNotNull("manager", manager);
			this.manager = manager;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Gets the web client redirect uri.
		/// </summary>
		/// <param name="bookmark">The bookmark to get the uri for.</param>
		/// <param name="option">Specifies the uri type to be generated.</param>
		/// <param name="uri">If the try operation returns <code>true</code>, this contains the uri, 
		/// otherwise <code>null</code>.</param>
		/// <returns>
		/// <c>true</c> if the bookmark supports the option; otherwise <c>false</c>.
		/// </returns>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public bool TryGetWebPlayerRedirectUri(Bookmark bookmark, LibraryLinksOption option,  out Uri uri) {
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			Robustness.ValidateArgumentNotNull("option", option);
			MelbeNoLink melbeNoLink;
			// A bookmark with no library link yields false with a null uri, rather than throwing.
			if (!manager.TryGetMelbeNoLink(bookmark, out melbeNoLink)) {
				uri = null;
				return false;
			}
			// The caller's preferred output is combined with UrlEncode by a bitwise OR, so URL
			// encoding is always requested in addition to any other flags the option holds.
			uri = melbeNoLink.GetWebPlayerRedirectUrl(option.PreferredOutput | MelbeNoLink.PreferredOutput.UrlEncode);
			// The link can exist and still produce no URL for the requested output; that case also
			// returns false.
			return uri != null;
		}

		/// <summary>
		/// Gets the web client uri.
		/// </summary>
		/// <param name="bookmark">The bookmark to get the uri for.</param>
		/// <param name="option">Specifies the uri type to be generated.</param>
		/// <param name="uri">If the try operation returns <code>true</code>, this contains the uri, 
		/// otherwise <code>null</code>.</param>
		/// <returns>
		/// <c>true</c> if the bookmark supports the option; otherwise <c>false</c>.
		/// </returns>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public bool TryGetWebPlayerUri(Bookmark bookmark, LibraryLinksOption option, out Uri uri) {
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			Robustness.ValidateArgumentNotNull("option", option);
			MelbeNoLink melbeNoLink;
			if (!manager.TryGetMelbeNoLink(bookmark, out melbeNoLink)) {
				uri = null;
				return false;
			}
			// As with the redirect variant, UrlEncode is always added to the option's preferred
			// output.
			uri = melbeNoLink.GetWebPlayerUrl(option.PreferredOutput | MelbeNoLink.PreferredOutput.UrlEncode);
			return uri != null;
		}

		/// <summary>
		/// Gets the redirect uri.
		/// </summary>
		/// <param name="bookmark">The bookmark to get the uri for.</param>
		/// <param name="option">Specifies the uri type to be generated.</param>
		/// <param name="uri">If the try operation returns <code>true</code>, this contains the uri, 
		/// otherwise <code>null</code>.</param>
		/// <returns>
		/// <c>true</c> if the bookmark supports the option; otherwise <c>false</c>.
		/// </returns>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public bool TryGetRedirectUri(Bookmark bookmark, LibraryLinksOption option, out Uri uri) {
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			Robustness.ValidateArgumentNotNull("option", option);
			MelbeNoLink melbeNoLink;
			if (!manager.TryGetMelbeNoLink(bookmark, out melbeNoLink)) {
				uri = null;
				return false;
			}
			// This redirect variant also forces UrlEncode into the requested outputs.
			uri = melbeNoLink.GetRedirectUrl(option.PreferredOutput | MelbeNoLink.PreferredOutput.UrlEncode);
			return uri != null;
		}

		/// <summary>
		/// Gets the uri.
		/// </summary>
		/// <param name="bookmark">The bookmark to get the uri for.</param>
		/// <param name="option">Specifies the uri type to be generated.</param>
		/// <param name="uri">If the try operation returns <code>true</code>, this contains the uri, 
		/// otherwise <code>null</code>.</param>
		/// <returns>
		/// <c>true</c> if the bookmark supports the option; otherwise <c>false</c>.
		/// </returns>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public bool TryGetUri(Bookmark bookmark, LibraryLinksOption option, out Uri uri) {
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			Robustness.ValidateArgumentNotNull("option", option);
			MelbeNoLink melbeNoLink;
			if (!manager.TryGetMelbeNoLink(bookmark, out melbeNoLink)) {
				uri = null;
				return false;
			}
			// Unlike the other three methods, this one adds LinkEncode rather than UrlEncode to
			// the preferred output, so it always asks for a desktop client link.
			uri = melbeNoLink.GetUri(option.PreferredOutput | MelbeNoLink.PreferredOutput.LinkEncode);
			// Returns false when the link gives no URI for the combined outputs.
			return uri != null;
		}

		#endregion
	}
}
