namespace Elteno.Dxp.Application.Bookmarks
{
	using System;

	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Factory that creates <see cref="ActivePageBookmarkComponent"/> instances.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class ActivePageBookmarkComponentFactory : BookmarkComponentFactory
	{
		/// <summary>
		/// Initializes an instance of the ActivePageBookmarkComponentFactory class.
		/// </summary>
		internal ActivePageBookmarkComponentFactory()
		{
		}

		#region Overrides

		/// <inheritdoc/>
		internal override string DisplayName
		{
			// The name the end user sees for this kind of component.
			get { return Resources.BookmarkActivePageDescription; }
		}

		/// <inheritdoc/>
		internal override BookmarkComponent CreateBookmarkComponent()
		{
			// Every call returns a new component that is not attached, so Update and Apply throw
			// until it is placed in a document.
			return new ActivePageBookmarkComponent();
		}

		#endregion // Overrides
	}
}
