using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// A container of methods to create links to library items.
	///
	/// The links generated use a specified option to create the link, this can for example be the id or the path to the item.
	/// </summary>
	[ApiVersion("3.3.0")]
	public sealed class LibraryLinks
	{
		/// <summary>
		/// All link lookups go through the manager that owns this instance.
		/// </summary>
		private readonly LibraryManager manager;

		/// <summary>
		/// Created only by LibraryManager, one instance per manager.
		/// </summary>
		internal LibraryLinks(LibraryManager manager)
		{
			Robustness.ValidateArgumentNotNull("manager", manager);
			this.manager = manager;
		}

		/// <summary>
		/// Try to get an url for the web player page that takes redirect to the library item.
		/// If item is not a dxp or an information link null will be returned.
		/// </summary>
		/// <param name="item">The library item to get the url to.</param>
		/// <param name="option">Specify which option is to be used to uniquely identify the library item in the link.  For example if Id is specified, the link will contain the id to the item.</param>
		/// <param name="uri">The url to the WebPlayer redirect page.
		/// If item is not a digtally renderable item like a dxp or an information links url will be null.</param>
		/// <returns>True if a url was found; otherwise false.</returns>
		[ApiVersion("3.3.0")]
		public bool TryGetWebPlayerRedirectUri(LibraryItem item, LibraryLinksOption option, out Uri uri)
		{
			Robustness.ValidateArgumentNotNull("item", item);
			Robustness.ValidateArgumentNotNull("option", option);

			MelbeNoLink link;
			// Fails for items the link builder cannot represent. The out value is set to null
			// before returning so callers never see a stale value.
			if (!manager.TryGetMelbeNoLink(item, out link))
			{
				uri = null;
				return false;
			}

			// UrlEncode is always added to the caller's option flags. The same goes for the two
			// methods below.
			uri = link.GetWebPlayerRedirectUrl(option.PreferredOutput | MelbeNoLink.PreferredOutput.UrlEncode);
			// The builder may still return null, for example for a type that has no redirect page.
			// That case also yields false.
			return uri != null;
		}

		/// <summary>
		/// Try to get an url for the web player definition of the library item.
		/// </summary>
		/// <param name="item">the library item to get the url to.</param>
		/// <param name="option">Specify which option is to be used to uniquely identify the library item in the link.  For example if Id is specified, the link will contain the id to the item.</param>
		/// <param name="uri">the url to the webplayer definition.
		/// If item is not a digtally renderable item like a dxp or an information links url will be null.</param>
		/// <returns>True if a url was found; otherwise false.</returns>
		[ApiVersion("3.3.0")]
		public bool TryGetWebPlayerUri(LibraryItem item, LibraryLinksOption option, out Uri uri)
		{
			Robustness.ValidateArgumentNotNull("item", item);
			Robustness.ValidateArgumentNotNull("option", option);

			MelbeNoLink link;
			if (!manager.TryGetMelbeNoLink(item, out link))
			{
				uri = null;
				return false;
			}

			// A null URL from the builder yields false, even though a link object was created.
			uri = link.GetWebPlayerUrl(option.PreferredOutput | MelbeNoLink.PreferredOutput.UrlEncode);
			return uri != null;
		}

		/// <summary>
		/// Try to get an url for the Elteno Server redirect page for the Library item.
		/// </summary>
		/// <param name="item">the library item to get the url to.</param>
		/// <param name="option">Specify which option is to be used to uniquely identify the library item in the link.  For example if Id is specified, the link will contain the id to the item.</param>
		/// <param name="uri">the url to the webplayer definition.</param>
		/// <returns>True if a url was found; otherwise false.</returns>
		[ApiVersion("3.3.0")]
		public bool TryGetRedirectUri(LibraryItem item, LibraryLinksOption option, out Uri uri)
		{
			Robustness.ValidateArgumentNotNull("item", item);
			Robustness.ValidateArgumentNotNull("option", option);

			MelbeNoLink link;
			if (!manager.TryGetMelbeNoLink(item, out link))
			{
				uri = null;
				return false;
			}

			// Same flag handling as the web player methods: the option's flags plus UrlEncode.
			uri = link.GetRedirectUrl(option.PreferredOutput | MelbeNoLink.PreferredOutput.UrlEncode);
			return uri != null;
		}

		/// <summary>
		/// Try to get an url for the the Library item.
		/// </summary>
		/// <param name="item">the library item to get the url to.</param>
		/// <param name="option">Specify which option is to be used to uniquely identify the library item in the link.  For example if Id is specified, the link will contain the id to the item.</param>
		/// <param name="uri">the url to the library item.</param>
		/// <returns>True if a url was found; otherwise false.</returns>
		[ApiVersion("3.3.0")]
		public bool TryGetUri(LibraryItem item, LibraryLinksOption option, out Uri uri)
		{
			Robustness.ValidateArgumentNotNull("item", item);
			Robustness.ValidateArgumentNotNull("option", option);

			MelbeNoLink link;
			if (!manager.TryGetMelbeNoLink(item, out link))
			{
				uri = null;
				return false;
			}

			//For uri's the path needs to be link escaped, since when a uri path is returned "/" is a "%2F", and the other way around "/" is translated to "%2F" when the uri.path getter is called.
			uri = link.GetUri(option.PreferredOutput | MelbeNoLink.PreferredOutput.LinkEncode);
			// Returns false when the builder produced no URI for this output choice.
			return uri != null;
		}
	}
}
